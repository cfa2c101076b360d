/*
 * The device list all parts share: RefushEquip empties it, dealDriver adds senders to it and the
 * commands read it.
 */
using System.Collections.Generic;

namespace JYCommon
{
    /// <summary>
    /// 已发现的设备，键为设备应答的IPEndPoint.ToString()
    /// </summary>
    public static class CEquipInfos
    {
        public static Dictionary<string, UdpClientInfo> DicUdpClientInfo = new Dictionary<string, UdpClientInfo>();
    }
}
