/*
 * Runs the core end to end against two CJYDevice objects on loopback. The static constructor runs
 * once: it starts the devices, sets the display hooks to counters or a Debug log, and starts
 * SysRun. Each test lists the devices with Search and queues commands by name with
 * SysRun.AddOprParam. It then polls with Wait until the counters, the Debug lines or the device
 * models show the result. All of this state is static and shared by the tests, which run one at a
 * time because of the assembly attribute in UdpClientInfoTests.
 */
using JYDevice;
using JYModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace JYCommon.Tests
{
    /// <summary>
    /// Each command through SysRun as a UI joins it, against two devices of the stand-in.
    /// </summary>
    public class NetworkTests
    {
        private const string Group = "239.255.0.1";
        /// <summary>
        /// Must stay in ascending order, because Search compares it with the sorted list of UNIDs.
        /// </summary>
        private static readonly string[] Units = { "A1", "B2" };
        private static readonly List<string> Debug = new List<string>();
        private static int tree;
        private static int detail;
        private static int wifi;

        static NetworkTests()
        {
            foreach (string unid in Units)
            {
                // Each device keeps listening on background threads for the rest of the run.
                new CJYDevice(Group, unid);
            }
            CJYDelegateThread.EquipTreeThread = () => tree++;
            // Locked because the hook may run on another thread while Send clears the list.
            CJYDelegateThread.ShowDebugThread = text => { lock (Debug) Debug.Add(text); };
            CJYDelegateThread.SimpleInfoThread = () => detail++;
            CJYDelegateThread.BasicInfoThread = () => detail++;
            CJYDelegateThread.NetInfoThread = () => detail++;
            CJYDelegateThread.SerialInfoThread = () => detail++;
            CJYDelegateThread.ShowParamWiFiInfoThread = () => wifi++;
            SysRun.InitEvent();
        }

        /// <summary>
        /// Waits up to ten seconds for done, closing any MessageBox as a user clicks OK.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 100; i++)
            {
                // Any exception, such as Dev's First before a device is listed, just counts as not
                // done yet.
                try
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // BeginInvoke runs Close on the thread that owns the form.
                        form.BeginInvoke(new Action(form.Close));
                    }
                    if (done())
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }
            // After 100 tries 100 ms apart, one last check turns a timeout into a test failure.
            Assert.True(done());
        }

        private static UdpClientInfo Dev(string unid)
        {
            return CEquipInfos.DicUdpClientInfo.Values.First(info => info.UNID == unid);
        }

        private static string Key(string unid)
        {
            return Dev(unid).ipEndPoint.ToString();
        }

        private static void Search(int mode, string gip)
        {
            SysRun.InitSearchMode(mode);
            // Reset before queuing, so that only a tree refresh after this search counts.
            tree = 0;
            SysRun.AddOprParam("Init", "127.0.0.1", gip);
            SysRun.AddOprParam("Refrush");
            Wait(() => tree > 0 && CEquipInfos.DicUdpClientInfo.Values.Select(info => info.UNID).OrderBy(u => u).SequenceEqual(Units));
        }

        /// <summary>
        /// Queues the command and waits until count replies have shown the message.
        /// </summary>
        private static void Send(string opr, string sn, string message, int count)
        {
            lock (Debug)
            {
                Debug.Clear();
            }
            SysRun.AddOprParam(opr, sn);
            // Waits for exactly count matches, for example 2 when a command goes to both devices.
            Wait(() => Debug.Count(text => text.EndsWith(message)) == count);
        }

        /// <summary>
        /// Empties the device's model, reads it with RParam and waits for check to hold.
        /// </summary>
        private static void ReadBack(string unid, Func<CEquipModel, bool> check)
        {
            // A new model has a null unid, so check can pass only once the read has filled it in.
            Dev(unid).model = new CEquipModel();
            SysRun.AddOprParam("RParam", Key(unid));
            Wait(() => Dev(unid).model.BasicConfig.unid == unid && check(Dev(unid).model));
        }

        [Fact]
        public void InitAndRefreshListEveryDevice()
        {
            Search(0, Group);
        }

        [Fact]
        public void UnicastModesSearchTheGivenOrTheSubnetBroadcast()
        {
            Search(2, "127.255.255.255");
            Search(1, "127.0.0.1");
        }

        [Fact]
        public void ReadParamRunsTheDetailHooksForTheSelectedDeviceOnly()
        {
            Search(0, Group);
            SysRun.SelEquip = Key("A1");
            detail = 0;
            // B2 is not the selected device, so reading it must leave detail at 0.
            ReadBack("B2", model => model.BasicNetConfig.mask == "255.0.0.0");
            Assert.Equal(0, detail);
            Send("RParam", Key("A1"), "设备读取成功", 1);
            // The 4 comes from one increment each by the simple, basic, net and serial hooks; the
            // WiFi hook counts in wifi instead.
            Assert.Equal(4, detail);
        }

        [Fact]
        public void WrittenSettingsAreReadBack()
        {
            Search(0, Group);
            Dev("A1").model.SerialConfig[4].baudrate = 9600;
            // A snapshot of what is written, compared as JSON with the read-back, so list lengths
            // are checked too.
            string sent = JsonConvert.SerializeObject(Dev("A1").model);
            Send("WParam", Key("A1"), "设备配置成功", 1);
            ReadBack("A1", model => JsonConvert.SerializeObject(model) == sent);

            foreach (string unid in Units)
            {
                Dev(unid).model.BasicConfig.name = "all" + unid;
            }
            // Written to both devices, each with its own name, so two success lines are awaited.
            Send("WALLParam", "", "设备配置成功", 2);
            foreach (string unid in Units)
            {
                ReadBack(unid, model => model.BasicConfig.name == "all" + unid);
            }
        }

        [Fact]
        public void WrittenWiFiSettingsAreReadBack()
        {
            Search(0, Group);
            SysRun.SelEquip = Key("B2");
            wifi = 0;
            Dev("B2").model.WiFiConfig = new WiFiConfig { ssid = "net", password = "pw" };
            Send("WiFiWParam", Key("B2"), "设备WiFi配置成功", 1);
            // Cleared so that the later password check can pass only through WiFiRParam.
            Dev("B2").model.WiFiConfig = new WiFiConfig();
            SysRun.AddOprParam("WiFiRParam", Key("B2"));
            // wifi == 1 expects the WiFi hook to run once, for the selected B2.
            Wait(() => Dev("B2").model.WiFiConfig.password == "pw" && wifi == 1);
        }

        [Fact]
        public void DhcpAndStaticSwitchEveryDevice()
        {
            Search(0, Group);
            // The order is true then false, so the last read-back shows that the second switch
            // undid the first.
            foreach (bool dhcp in new[] { true, false })
            {
                Send(dhcp ? "DHCPEN" : "STATICEN", "", dhcp ? "DHCP配置成功" : "静态IP配置成功", 2);
                foreach (string unid in Units)
                {
                    ReadBack(unid, model => model.BasicNetConfig.dhcp == dhcp);
                }
            }
        }

        [Fact]
        public void ResetRestoresTheFirstSettings()
        {
            Search(0, Group);
            Dev("A1").model.BasicConfig.name = "changed";
            Send("WParam", Key("A1"), "设备配置成功", 1);
            // CJYDevice sends no answer to a reset, so success is checked by reading back the
            // first name, "JY-A1".
            SysRun.AddOprParam("ResetEqup", Key("A1"));
            ReadBack("A1", model => model.BasicConfig.name == "JY-A1");
        }
    }
}
