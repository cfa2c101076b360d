/*
 * Owns the UDP socket used to find devices and command them. Init opens the socket on the local ip
 * and fixes the search endpoint. RefushEquip empties the shared device list and sends a
 * get-parameters frame to that endpoint. dealDriver, called repeatedly, takes the answers and
 * lists each new sender in CEquipInfos.DicUdpClientInfo under its endpoint string. The command
 * methods then send one frame to each listed entry whose key matches; Init has to run before
 * RefushEquip or any command, since they use client.
 */
using JYCommon;
using JYModel;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace JYMethord
{
    /// <summary>
    /// 单播模式：向广播地址搜索设备，向设备应答的端点发送命令
    /// </summary>
    public class AsyncUdpSever
    {
        /// <summary>
        /// 设备监听的端口
        /// </summary>
        public const int EquipPort = 48600;

        /// <summary>
        /// True searches the directed broadcast of the local IP's subnet instead of gip.
        /// </summary>
        public bool IsMask;

        /// <summary>
        /// Protected so that a subclass can set socket options after base Init.
        /// </summary>
        protected UdpClient client;
        private IPEndPoint searchPoint;

        /// <summary>
        /// Closes any earlier socket and opens one on ip with broadcast on.
        /// </summary>
        public virtual void Init(string ip, string gip)
        {
            // Lets Init be called again with another ip or gip.
            if (client != null)
            {
                client.Close();
            }
            IPAddress local = IPAddress.Parse(ip);
            // Port 0 lets the system pick a free port, and answers come back to it.
            client = new UdpClient(new IPEndPoint(local, 0));
            client.EnableBroadcast = true;
            IPAddress search = IPAddress.Parse(gip);
            if (IsMask)
            {
                // First throws InvalidOperationException when ip is on no local interface.
                IPAddress mask = NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .First(u => u.Address.Equals(local)).IPv4Mask;
                search = new IPAddress(BitConverter.ToUInt32(local.GetAddressBytes(), 0) | ~BitConverter.ToUInt32(mask.GetAddressBytes(), 0));
            }
            searchPoint = new IPEndPoint(search, EquipPort);
        }

        public void RefushEquip()
        {
            // Emptied before the search, so only devices that answer this search are listed again.
            CEquipInfos.DicUdpClientInfo.Clear();
            // A null payload gives a bare 6-byte frame.
            byte[] frame = CEquipProtocol.CPackprotocol(CEnumEquipOpr.cGetSysParam, null);
            client.Send(frame, frame.Length, searchPoint);
        }

        public void ReadParam(string sn)
        {
            Send(sn, CEnumEquipOpr.cGetSysParam, info => null);
        }

        public void WriteParam(string sn)
        {
            // payload is called once per entry, so with "ALL" each device is sent its own model.
            Send(sn, CEnumEquipOpr.cSetSysParam, info => info.model);
        }

        public void WiFiReadParam(string sn)
        {
            Send(sn, CEnumEquipOpr.cGetWiFiParam, info => null);
        }

        public void WiFiWriteParam(string sn)
        {
            Send(sn, CEnumEquipOpr.cSetWiFiParam, info => info.model.WiFiConfig);
        }

        public void DHCPEqup(string sn)
        {
            Send(sn, CEnumEquipOpr.cSetDHCPNetwork, info => null);
        }

        public void STATICEqup(string sn)
        {
            Send(sn, CEnumEquipOpr.cSetStaticNetwork, info => null);
        }

        public void ResetEqup(string sn)
        {
            Send(sn, CEnumEquipOpr.cResetEqup, info => null);
        }

        /// <summary>
        /// Sends to the device listed under sn, or to every listed device when sn is "ALL".
        /// </summary>
        private void Send(string sn, CEnumEquipOpr opr, Func<UdpClientInfo, object> payload)
        {
            foreach (var item in CEquipInfos.DicUdpClientInfo)
            {
                if (sn == "ALL" || item.Key == sn)
                {
                    byte[] frame = CEquipProtocol.CPackprotocol(opr, payload(item.Value));
                    client.Send(frame, frame.Length, item.Value.ipEndPoint);
                }
            }
        }

        /// <summary>
        /// Hands every waiting datagram to its device's dealRcv, listing new senders, then lets
        /// each device age out a stale partial frame.
        /// </summary>
        public void dealDriver()
        {
            if (client == null)
            {
                return;
            }
            // Checking Available > 0 first keeps Receive from blocking.
            while (client.Available > 0)
            {
                IPEndPoint from = null;
                byte[] data = client.Receive(ref from);
                UdpClientInfo info;
                // The key is from.ToString(), the same form the commands take as sn.
                if (!CEquipInfos.DicUdpClientInfo.TryGetValue(from.ToString(), out info))
                {
                    info = new UdpClientInfo();
                    info.ipEndPoint = from;
                    CEquipInfos.DicUdpClientInfo.Add(from.ToString(), info);
                }
                info.dealRcv(data, 0, data.Length);
            }
            foreach (UdpClientInfo info in CEquipInfos.DicUdpClientInfo.Values)
            {
                info.dealRcv(null, 0, 0);
            }
        }
    }
}
