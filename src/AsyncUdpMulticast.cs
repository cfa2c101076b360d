/*
 * After the base socket setup, sends multicast out through the interface that holds ip, so
 * searches to gip leave by that interface.
 */
using System.Net;
using System.Net.Sockets;

namespace JYMethord
{
    /// <summary>
    /// 组播模式：向组播地址搜索设备，只经本地IP所在的网卡发送
    /// </summary>
    public class AsyncUdpMulticast : AsyncUdpSever
    {
        public override void Init(string ip, string gip)
        {
            base.Init(ip, gip);
            client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Parse(ip).GetAddressBytes());
        }
    }
}
