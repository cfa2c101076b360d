/*
 * Tests UdpClientInfo on its own: saving and loading a model file, and rebuilding frames in
 * dealRcv from split, corrupt and junk input. The assembly attribute runs all tests one at a time,
 * which the static devices and hooks of NetworkTests need.
 */
using JYCommon;
using JYMethord;
using JYModel;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JYCommon.Tests
{
    public class UdpClientInfoTests
    {
        [Fact]
        public void SaveThenLoadGivesTheSameModel()
        {
            UdpClientInfo saved = new UdpClientInfo();
            UdpClientInfo loaded = new UdpClientInfo();
            saved.model.BasicConfig.name = "dev";
            // Setting the last socket and serial entries checks that loading keeps all 4 and all 5
            // of them.
            saved.model.SocketModel[3].remoteport = 502;
            saved.model.SerialConfig[4].baudrate = 115200;
            saved.model.WiFiConfig.ssid = "net";
            string file = Path.GetTempFileName();
            Assert.Equal("保存成功", saved.SaveInfo(file));
            Assert.Equal("加载成功", loaded.LoadInfo(file));
            Assert.Equal(JsonConvert.SerializeObject(saved.model), JsonConvert.SerializeObject(loaded.model));

            File.WriteAllText(file, JsonConvert.SerializeObject(saved.model));
            // A file of plain model JSON, not in the saved form, is expected to be refused.
            Assert.Equal("加载异常", loaded.LoadInfo(file));
            File.Delete(file);
            Assert.Equal("文件不存在", loaded.LoadInfo(file));
        }

        private static byte[] Frame(string unid)
        {
            CEquipModel model = new CEquipModel();
            model.BasicConfig.unid = unid;
            return CEquipProtocol.CPackprotocol(CEnumEquipOpr.cGetSysParam, model);
        }

        [Fact]
        public void DealRcvJoinsSplitFramesAndSkipsJunkAndBadChecksums()
        {
            UdpClientInfo info = new UdpClientInfo();
            info.ipEndPoint = new IPEndPoint(IPAddress.Loopback, 1);
            byte[] frame = Frame("U1");
            // The 10 bytes hold the 4 header bytes and only part of the JSON, so no frame is
            // complete yet.
            info.dealRcv(frame, 0, 10);
            Assert.Equal("", info.UNID);
            info.dealRcv(frame, 10, frame.Length - 10);
            Assert.Equal("U1", info.UNID);

            frame = Frame("U2");
            // Only the checksum byte changes, so CBasicprotocol gives -3 and U1 stays.
            frame[frame.Length - 2]++;
            info.dealRcv(frame, 0, frame.Length);
            Assert.Equal("U1", info.UNID);

            // The first byte, 1, is not 0xA5, which gives -1; from 0xA5 on, the length field
            // 0x0003 is under 6, which gives -2; U3 must still be read after it.
            byte[] junk = { 1, 0xA5, 0, 3, 1, 0x5A };
            info.dealRcv(junk, 0, junk.Length);
            frame = Frame("U3");
            info.dealRcv(frame, 0, frame.Length);
            Assert.Equal("U3", info.UNID);
        }
    }
}
