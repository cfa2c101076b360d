/*
 * Wires the core's display hooks to console output, starts the core with SysRun.InitEvent, then
 * reads commands from standard input, one a line, until the input ends. The words "mode", "sel",
 * "save" and "load" are handled here at once. Any other first word is queued with
 * SysRun.AddOprParam along with up to two arguments. The hooks print objects as JSON and read the
 * selected device through Sel.
 */
using JYCommon;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace JYExample
{
    /// <summary>
    /// Does the UI's part: sets the hooks, starts the core and queues the commands typed, one a line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The device under SysRun.SelEquip; the Dictionary indexer throws KeyNotFoundException
        /// while that key is not listed.
        /// </summary>
        private static UdpClientInfo Sel
        {
            get { return CEquipInfos.DicUdpClientInfo[SysRun.SelEquip]; }
        }

        private static void Print(object value)
        {
            Console.WriteLine(JsonConvert.SerializeObject(value));
        }

        public static void Main()
        {
            CJYDelegateThread.EquipTreeThread = () =>
            {
                foreach (var item in CEquipInfos.DicUdpClientInfo)
                {
                    Console.WriteLine("{0} {1}", item.Key, item.Value.UNID);
                }
            };
            CJYDelegateThread.ShowDebugThread = Console.WriteLine;
            CJYDelegateThread.SimpleInfoThread = () => Print(new { key = SysRun.SelEquip, Sel.UNID, Sel.model.BasicNetConfig.ip });
            CJYDelegateThread.BasicInfoThread = () => Print(Sel.model.BasicConfig);
            CJYDelegateThread.NetInfoThread = () => Print(new { Sel.model.BasicNetConfig, Sel.model.SocketModel });
            CJYDelegateThread.SerialInfoThread = () => Print(Sel.model.SerialConfig);
            CJYDelegateThread.PingThread = () => Console.WriteLine("Ping");
            CJYDelegateThread.ShowParamWiFiInfoThread = () => Print(Sel.model.WiFiConfig);
            // Called after every hook above is set, so the hooks are in place before the core
            // starts.
            SysRun.InitEvent();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A blank line splits to no words and is skipped, and runs of spaces give no empty
                // words.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                UdpClientInfo info = null;
                if (words.Length == 0)
                {
                    continue;
                }
                if (words[0] == "mode")
                {
                    SysRun.InitSearchMode(int.Parse(words[1]));
                }
                else if (words[0] == "sel")
                {
                    SysRun.SelEquip = words[1];
                }
                else if (words[0] != "save" && words[0] != "load")
                {
                    // Missing arguments are passed as "", so "Refrush" alone queues ("Refrush",
                    // "", "").
                    SysRun.AddOprParam(words[0], words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
                }
                else if (!CEquipInfos.DicUdpClientInfo.TryGetValue(words[1], out info))
                {
                    Console.WriteLine("设备不存在: " + words[1]);
                }
                else
                {
                    Console.WriteLine(words[0] == "save" ? info.SaveInfo(words[2]) : info.LoadInfo(words[2]));
                }
            }
            // An empty queue only means every command was taken, so the extra second gives the
            // last one time to finish before Main returns.
            while (SysRun.qOprParam.Count != 0)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(1000);
        }
    }
}
