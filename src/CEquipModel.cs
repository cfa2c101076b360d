/*
 * Holds a device's parameters, which travel as JSON in frames and in saved files. The constructor
 * gives fixed counts of 4 socket and 5 serial entries. WiFiUpdate replaces the WiFi part from an
 * incoming frame.
 */
using System.Collections.Generic;
using System.Text;

namespace JYModel
{
    /// <summary>
    /// 设备参数
    /// </summary>
    public class CEquipModel
    {
        public BasicConfig BasicConfig = new BasicConfig();
        public BasicNetConfig BasicNetConfig = new BasicNetConfig();
        public List<SocketModel> SocketModel = new List<SocketModel>();
        public List<SerialConfig> SerialConfig = new List<SerialConfig>();
        public WiFiConfig WiFiConfig = new WiFiConfig();

        /// <summary>
        /// Fills 4 socket and 5 serial entries; LoadInfo removes exactly these counts.
        /// </summary>
        public CEquipModel()
        {
            // By default Json.NET adds to lists that an object already holds, which is why
            // CEquiprotocol deserializes with ObjectCreationHandling.Replace: without it, a frame
            // with 4 sockets would give these 4 defaults plus those 4.
            for (int i = 0; i < 4; i++)
            {
                SocketModel.Add(new SocketModel());
            }
            for (int i = 0; i < 5; i++)
            {
                SerialConfig.Add(new SerialConfig());
            }
        }

        /// <summary>
        /// Reads the JSON payload of a frame, from offset to the checksum, into WiFiConfig.
        /// </summary>
        public void WiFiUpdate(byte[] src, int offset)
        {
            // The 2 bytes cut from the end are the checksum and 0x5A: a 40-byte frame read at
            // offset 4 gives 34 bytes of JSON.
            WiFiConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<WiFiConfig>(Encoding.UTF8.GetString(src, offset, src.Length - offset - 2));
        }
    }

    public class BasicConfig
    {
        public string unid;
        public string name;
    }

    public class BasicNetConfig
    {
        public string ip;
        public string mask;
        public string gateway;
        public bool dhcp;
    }

    public class SocketModel
    {
        public string protocol;
        public int localport;
        public string remoteip;
        public int remoteport;
    }

    public class SerialConfig
    {
        public int baudrate;
        public int databits;
        public int stopbits;
        public string parity;
    }

    public class WiFiConfig
    {
        public string ssid;
        public string password;
    }
}
