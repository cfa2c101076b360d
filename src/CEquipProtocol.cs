using JYModel;
using Newtonsoft.Json;
using System;
using System.Text;

namespace JYMethord
{
    /// <summary>
    /// 报文格式：0xA5，长度(2字节，大端)，操作码，JSON，校验和，0x5A
    /// </summary>
    public static class CEquipProtocol
    {
        /// <summary>
        /// 0 while the frame at the head is incomplete, negative when the head is no valid frame,
        /// else the frame's length.
        /// </summary>
        public static int CBasicprotocol(byte[] buf)
        {
            if (buf.Length > 0 && buf[0] != 0xA5)
            {
                return -1;
            }
            if (buf.Length < 3)
            {
                return 0;
            }
            int len = (buf[1] << 8) | buf[2];
            if (len < 6)
            {
                return -2;
            }
            if (buf.Length < len)
            {
                return 0;
            }
            if (buf[len - 2] != CheckSum(buf, len - 2) || buf[len - 1] != 0x5A)
            {
                return -3;
            }
            return len;
        }

        /// <summary>
        /// The cGetSysParam payload as a model whose lists hold just the frame's entries.
        /// </summary>
        public static CEquipModel CEquiprotocol(byte[] frame)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            return JsonConvert.DeserializeObject<CEquipModel>(Encoding.UTF8.GetString(frame, 4, frame.Length - 6), settings);
        }

        /// <summary>
        /// Packs a frame of the code, with payload as JSON or empty when it is null.
        /// </summary>
        public static byte[] CPackprotocol(CEnumEquipOpr opr, object payload)
        {
            byte[] body = payload == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
            int len = body.Length + 6;
            byte[] frame = new byte[len];
            frame[0] = 0xA5;
            frame[1] = (byte)(len >> 8);
            frame[2] = (byte)len;
            frame[3] = (byte)opr;
            Array.Copy(body, 0, frame, 4, body.Length);
            frame[len - 2] = CheckSum(frame, len - 2);
            frame[len - 1] = 0x5A;
            return frame;
        }

        private static byte CheckSum(byte[] buf, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += buf[i];
            }
            return sum;
        }
    }
}
