/*
 * Runs device operations for the UI. AddOprParam only enqueues requests. A background thread
 * started by InitEvent wakes every 100 ms, drains the queue, and routes each command to the
 * multicast server or the unicast server according to searchmode, then lets both servers do their
 * pending work. Each UdpClientInfo collects one device's received bytes, cuts them into frames
 * with CEquipProtocol, and turns each frame into model updates and callbacks from
 * CJYDelegateThread. UdpClientInfo can also save its model to an encrypted JSON file and load it
 * back.
 */
using JYMethord;
using JYModel;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;

namespace JYCommon
{
    /// <summary>
    /// 运行类，包含主要的设备变量
    /// </summary>
    public static class SysRun
    {
        /// <summary>
        /// Modes 1 and 2 both select the unicast server (searchmode false) and differ only in its
        /// IsMask flag. Any other value, such as 0, selects the multicast server. searchmode is
        /// read when each command is dispatched, so a change applies to the next dequeued command.
        /// </summary>
        public static void InitSearchMode(int mode)
        {
            if (mode == 1)
            {
                searchmode = false;
                EquipServer2.IsMask = true;
            }
            else if (mode == 2)
            {
                searchmode = false;
                EquipServer2.IsMask = false;
            }
            else
            {
                searchmode = true;
            }
        }
        /// <summary>
        /// Each overload only enqueues the request. The device is contacted later on the
        /// EquipTiming thread, so the caller returns first.
        /// </summary>
        public static void AddOprParam(string oprtype)
        {
            qOprParam.Enqueue(new COprParam(oprtype));
        }

        public static void AddOprParam(string oprtype, string sn)
        {
            qOprParam.Enqueue(new COprParam(oprtype, sn));
        }

        public static void AddOprParam(string oprtype, string sn, string info)
        {
            qOprParam.Enqueue(new COprParam(oprtype, sn, info));
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="ip">本地IP</param>
        /// <param name="gip">广播IP</param>
        private static void Initializer(string ip, string gip)
        {
            // The device table is cleared before both servers are initialized with the new local
            // and broadcast addresses, so devices known under the old settings are dropped.
            CEquipInfos.DicUdpClientInfo.Clear();
            EquipServer.Init(ip, gip);
            EquipServer2.Init(ip, gip);
        }
        /// <summary>
        /// Starts the single worker thread that runs EquipTiming and returns 1, or returns 0 if
        /// creating or starting it throws. The thread is a background thread, so it does not keep
        /// the process alive once the UI exits.
        /// </summary>
        public static int InitEvent()
        {
            try
            {
                Thread thread = new Thread(EquipTiming);
                thread.IsBackground = true;
                thread.Start();
                return 1;
            }
            catch (Exception)
            {
            }
            return 0;
        }


        /// <summary>
        /// 对界面交换机交互队列的处理
        /// </summary>
        /// <param name="code"></param>
        private static void DealOprCodeQueue(COprParam code)
        {
            // OprType must match a case string exactly; any other value is dropped without effect.
            // For Init, SN carries the local IP and Info the broadcast IP. DHCPEN, STATICEN and
            // WALLParam pass "ALL" instead of an SN.
            switch (code.OprType)
            {
                case "Init":
                    Initializer(code.SN, code.Info);
                    // Init has just emptied the device table, so the tree is redrawn right away.
                    if (CJYDelegateThread.EquipTreeThread != null)
                        CJYDelegateThread.EquipTreeThread();
                    break;
                case "Refrush":
                    if (searchmode)
                        EquipServer.RefushEquip();
                    else
                        EquipServer2.RefushEquip();
                    if (CJYDelegateThread.EquipTreeThread != null)
                        CJYDelegateThread.EquipTreeThread();
                    break;
                case "WiFiRParam":
                    if (searchmode)
                        EquipServer.WiFiReadParam(code.SN);
                    else
                        EquipServer2.WiFiReadParam(code.SN);

                    break;
                case "WiFiWParam":
                    if (searchmode)
                        EquipServer.WiFiWriteParam(code.SN);
                    else
                        EquipServer2.WiFiWriteParam(code.SN);
                    break;
                case "RParam":
                    if (searchmode)
                        EquipServer.ReadParam(code.SN);
                    else
                        EquipServer2.ReadParam(code.SN);
                    break;
                case "WParam":
                    if (searchmode)
                        EquipServer.WriteParam(code.SN);
                    else
                        EquipServer2.WriteParam(code.SN);
                    break;
                case "DHCPEN":
                    if (searchmode)
                        EquipServer.DHCPEqup("ALL");
                    else
                        EquipServer2.DHCPEqup("ALL");
                    break;
                case "STATICEN":
                    if (searchmode)
                        EquipServer.STATICEqup("ALL");
                    else
                        EquipServer2.STATICEqup("ALL");
                    break;
                case "WALLParam":
                    if (searchmode)
                        EquipServer.WriteParam("ALL");
                    else
                        EquipServer2.WriteParam("ALL");
                    break;
                case "ResetEqup":
                    if (searchmode)
                        EquipServer.ResetEqup(code.SN);
                    else
                        EquipServer2.ResetEqup(code.SN);
                    break;
            }

        }


        public static AsyncUdpMulticast EquipServer = new AsyncUdpMulticast();//组播模式
        public static AsyncUdpSever EquipServer2 = new AsyncUdpSever();//单播模式
        /// <summary>
        /// dealrcv compares this value against the replying device's endpoint text (address and
        /// port) to decide whether to refresh the detail panels.
        /// </summary>
        public static string SelEquip = "";//选中设备的UNID
        public static string PCIp = "";
        /// <summary>
        /// Filled by AddOprParam from the UI and drained by EquipTiming on another thread, so it is
        /// a thread-safe queue.
        /// </summary>
        public static ConcurrentQueue<COprParam> qOprParam = new ConcurrentQueue<COprParam>();//命令缓存
        /// <summary>
        /// When true, commands go to EquipServer; when false, to EquipServer2. InitSearchMode sets
        /// it.
        /// </summary>
        public static bool searchmode = true;


        /// <summary>
        /// 轮训数据
        /// </summary>

        public static void EquipTiming()
        {
            // Each cycle sleeps 100 ms, then handles every queued command in arrival order, then
            // runs both servers. All device commands therefore run one at a time on this thread.
            while (true)
            {
                Thread.Sleep(100);
                while (qOprParam.TryDequeue(out COprParam code))
                {
                    DealOprCodeQueue(code);
                }
                // dealDriver runs for both servers on every cycle, whichever one searchmode
                // selects.
                EquipServer.dealDriver();
                EquipServer2.dealDriver();

            }
        }

    }

    /// <summary>
    /// web远程访问设备类
    /// </summary>
    public class UdpClientInfo
    {
        /// <summary>
        /// 数据收集器
        /// </summary>
        public DynamicBufferManager buff = new DynamicBufferManager(BufferSize);

        /// <summary>
        /// 设备唯一ID
        /// </summary>
        public string UNID = "";

        /// <summary>
        /// model holds the parameters last read from the device. LoadInfo replaces it and SaveInfo
        /// writes it out.
        /// </summary>
        public CEquipModel model = new CEquipModel();
        public CEquipModel wmodel = new CEquipModel();
        public System.Net.IPEndPoint ipEndPoint;


        /// <summary>
        /// Refreshed on every non-empty receive. dealRcv uses it to discard a partial frame after
        /// one second with no new data.
        /// </summary>
        public DateTime LastRcvTime = DateTime.Now;
        public const int BufferSize = 4096;

        public int counter = 0;


        /// <summary>
        /// Appends the incoming bytes to this device's buffer, then handles as many complete frames
        /// as the buffer holds. A call with null or a count of 0 adds nothing but still re-checks
        /// the buffered data, so a stale fragment can still time out.
        /// </summary>
        public void dealRcv(byte[] info, int offset, int count)
        {
            if (info != null && count > 0)
            {
                LastRcvTime = DateTime.Now;
                if (buff == null)
                {
                    buff = new DynamicBufferManager(BufferSize);
                }
                buff.WriteBuffer(info, offset, count);
            }

            // CBasicprotocol returns 0 for an incomplete frame, a negative value when the bytes do
            // not start a valid frame, and otherwise the frame length. For example, with 30 bytes
            // buffered and a 20-byte frame first, Clear(20) leaves 10 bytes, the frame is handled,
            // and the loop checks the remaining 10.
            while (buff.DataCount > 5)//内存缓冲区报文不完整时轮训直到完整
            {
                byte[] temp = buff.GetBytes();
                int frameLength = CEquipProtocol.CBasicprotocol(temp);

                if (frameLength == 0)//报文不完整
                {
                    // A fragment older than one second is treated as lost. Dropping one byte lets
                    // the next pass look for a new frame start instead of waiting forever.
                    if (this.LastRcvTime.AddSeconds(1.0) < DateTime.Now)
                    {
                        this.buff.Clear(1);
                    }
                    break;//跳出内存缓冲区轮训
                }
                else if (frameLength < 0)
                {
                    // Discarding one byte at a time moves the search forward to the next possible
                    // frame start.
                    buff.Clear(1);
                }
                else
                {
                    try
                    {
                        // The frame is removed from the buffer before it is handled, so an
                        // exception inside dealrcv does not cause the same frame to be handled
                        // again.
                        buff.Clear(frameLength);
                        dealrcv(temp, frameLength);
                    }
                    catch (Exception)
                    {
                    }

                }

            }
        }

        /// <summary>
        /// Dispatches one complete frame on its operation byte at index 3; operation bytes with no
        /// case are ignored. frame holds a copy of the first count bytes, and the parsers read from
        /// it.
        /// </summary>
        public void dealrcv(byte[] src, int count)
        {
            string showmsg = "";
            byte[] frame = new byte[count];
            Array.Copy(src, 0, frame, 0, count);
            switch (src[3])
            {
                case (byte)CEnumEquipOpr.cSetSysParam:
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   设备配置成功", ipEndPoint.ToString(), UNID);
                    System.Windows.Forms.MessageBox.Show(showmsg);

                    if (CJYDelegateThread.ShowDebugThread != null)
                        CJYDelegateThread.ShowDebugThread(showmsg);
                    break;
                case (byte)CEnumEquipOpr.cGetSysParam:
                    CEquipModel received = CEquipProtocol.CEquiprotocol(frame);


                    if (model == null)
                    {
                        model = new CEquipModel();
                    }
                    // Only these four sections are copied into the existing model, so anything
                    // WiFiUpdate stored there survives a parameter read.
                    model.BasicConfig = received.BasicConfig;
                    model.BasicNetConfig = received.BasicNetConfig;
                    model.SocketModel = received.SocketModel;
                    model.SerialConfig = received.SerialConfig;
                    this.UNID = model.BasicConfig.unid;

                    if (CJYDelegateThread.EquipTreeThread != null)
                        CJYDelegateThread.EquipTreeThread();

                    // The detail panels refresh only for the selected device. The tree and the
                    // debug log update for every device.
                    if (ipEndPoint.ToString() == SysRun.SelEquip)
                    {
                        if (CJYDelegateThread.SimpleInfoThread != null)
                            CJYDelegateThread.SimpleInfoThread();
                        if (CJYDelegateThread.BasicInfoThread != null)
                            CJYDelegateThread.BasicInfoThread();
                        if (CJYDelegateThread.NetInfoThread != null)
                            CJYDelegateThread.NetInfoThread();
                        if (CJYDelegateThread.SerialInfoThread != null)
                            CJYDelegateThread.SerialInfoThread();
                    }
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   设备读取成功", ipEndPoint.ToString(), UNID);
                    if (CJYDelegateThread.ShowDebugThread != null)
                        CJYDelegateThread.ShowDebugThread(showmsg);
                    break;
                case (byte)CEnumEquipOpr.cSetWiFiParam:
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   设备WiFi配置成功", ipEndPoint.ToString(), UNID);
                    System.Windows.Forms.MessageBox.Show(showmsg);
                    if (CJYDelegateThread.ShowDebugThread != null)
                        CJYDelegateThread.ShowDebugThread(showmsg);
                    break;
                case (byte)CEnumEquipOpr.cGetWiFiParam:
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   设备WiFi读取成功", ipEndPoint.ToString(), UNID);
                    System.Windows.Forms.MessageBox.Show(showmsg);
                    if (model == null)
                    {
                        model = new CEquipModel();
                    }

                    // Parsing starts at index 4, right after the operation byte.
                    model.WiFiUpdate(frame, 4);
                    this.UNID = model.BasicConfig.unid;

                    if (CJYDelegateThread.EquipTreeThread != null)
                        CJYDelegateThread.EquipTreeThread();
                    if (ipEndPoint.ToString() == SysRun.SelEquip)
                    {
                        if (CJYDelegateThread.ShowParamWiFiInfoThread != null)
                            CJYDelegateThread.ShowParamWiFiInfoThread();
                    }

                    break;
                case (byte)CEnumEquipOpr.cSetStaticNetwork:
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   静态IP配置成功", ipEndPoint.ToString(), UNID);
                    System.Windows.Forms.MessageBox.Show(showmsg);
                    if (CJYDelegateThread.ShowDebugThread != null)
                        CJYDelegateThread.ShowDebugThread(showmsg);
                    break;
                case (byte)CEnumEquipOpr.cSetDHCPNetwork:
                    showmsg = String.Format("{0}\r\n    【{1}】\r\n   DHCP配置成功", ipEndPoint.ToString(), UNID);
                    System.Windows.Forms.MessageBox.Show(showmsg);
                    if (CJYDelegateThread.ShowDebugThread != null)
                        CJYDelegateThread.ShowDebugThread(showmsg);
                    break;

            }
        }

        /// <summary>
        /// Returns a status text instead of throwing: file missing, load succeeded, or load failed
        /// on any read, decrypt or parse error. The file must be in SaveInfo's format, because its
        /// text is decrypted with CDESEncrypt before JSON parsing.
        /// </summary>
        public string LoadInfo(string filename)
        {
            try
            {

                if (!File.Exists(filename))
                {
                    return "文件不存在";
                }
                string info = File.ReadAllText(filename);
                model = Newtonsoft.Json.JsonConvert.DeserializeObject<CEquipModel>(CDESEncrypt.Decrypt(info));
                // Removes the first 4 SocketModel and the first 5 SerialConfig entries. Under
                // Json.NET's default settings, items read into a list that the constructor already
                // filled are appended after the existing items.
                model.SocketModel.RemoveRange(0, 4);
                model.SerialConfig.RemoveRange(0, 5);
                return "加载成功";
            }
            catch (Exception)
            {
            }
            return "加载异常";
        }

        /// <summary>
        /// Writes model as JSON encrypted with CDESEncrypt, which is the format LoadInfo reads
        /// back. Any error returns the failure text instead of an exception.
        /// </summary>
        public string SaveInfo(string filename)
        {
            try
            {
                string info = Newtonsoft.Json.JsonConvert.SerializeObject(model);
                File.WriteAllText(filename, CDESEncrypt.Encrypt(info));
                return "保存成功";
            }
            catch (Exception)
            {
            }
            return "保存异常";
        }
    }
}
