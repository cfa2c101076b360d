// Stand-in for the network serial/WiFi modules, which can't be had here: each simulated device
// hears searches on the device port of 127.0.0.1 and answers with the project's own frames.
using JYMethord;
using JYModel;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JYDevice
{
    /// <summary>
    /// One simulated device: a search socket on the device port, joined to the group, and its own
    /// endpoint that answers and hears requests sent to it alone.
    /// </summary>
    public class CJYDevice
    {
        private readonly string unid;
        private readonly UdpClient own = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private CEquipModel model;

        public CJYDevice(string group, string unid)
        {
            this.unid = unid;
            model = FirstModel();
            UdpClient search = new UdpClient();
            search.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            search.Client.Bind(new IPEndPoint(IPAddress.Any, AsyncUdpSever.EquipPort));
            search.JoinMulticastGroup(IPAddress.Parse(group), IPAddress.Loopback);
            Listen(search);
            Listen(own);
        }

        private CEquipModel FirstModel()
        {
            CEquipModel first = new CEquipModel();
            first.BasicConfig.unid = unid;
            first.BasicConfig.name = "JY-" + unid;
            first.BasicNetConfig.ip = "127.0.0.1";
            first.BasicNetConfig.mask = "255.0.0.0";
            return first;
        }

        private void Listen(UdpClient udp)
        {
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] frame = udp.Receive(ref from);
                    if (CEquipProtocol.CBasicprotocol(frame) == frame.Length)
                    {
                        lock (this)
                        {
                            Answer(frame, from);
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Answer(byte[] frame, IPEndPoint from)
        {
            CEnumEquipOpr opr = (CEnumEquipOpr)frame[3];
            object reply = null;
            switch (opr)
            {
                case CEnumEquipOpr.cGetSysParam:
                    reply = model;
                    break;
                case CEnumEquipOpr.cSetSysParam:
                    model = CEquipProtocol.CEquiprotocol(frame);
                    model.BasicConfig.unid = unid;
                    break;
                case CEnumEquipOpr.cGetWiFiParam:
                    reply = model.WiFiConfig;
                    break;
                case CEnumEquipOpr.cSetWiFiParam:
                    model.WiFiUpdate(frame, 4);
                    break;
                case CEnumEquipOpr.cSetStaticNetwork:
                case CEnumEquipOpr.cSetDHCPNetwork:
                    model.BasicNetConfig.dhcp = opr == CEnumEquipOpr.cSetDHCPNetwork;
                    break;
                case CEnumEquipOpr.cResetEqup:
                    model = FirstModel();
                    break;
                default:
                    return;
            }
            Console.WriteLine("{0} {1} {2}", unid, opr, from);
            if (opr != CEnumEquipOpr.cResetEqup)
            {
                byte[] answer = CEquipProtocol.CPackprotocol(opr, reply);
                own.Send(answer, answer.Length, from);
            }
        }

        /// <summary>
        /// JYDevice GROUP UNID...: one device per UNID, until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                new CJYDevice(args[0], args[i]);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
