/*
 * Holds one static callback slot per UI refresh action. Device-handling code checks each slot for
 * null and invokes it when the device tree, a selected device's detail panels or the debug log
 * need updating. The UI assigns the handlers it wants and can leave the rest null.
 */
namespace JYCommon
{
    public  static class CJYDelegateThread
    {
        public delegate void EquipTreeDelegate();

        public delegate void ShowDebugInfoDelegate(string info);

        public delegate void SimpleInfoDelegate();
        public delegate void BasicInfoDelegate();
        public delegate void NetInfoDelegate();
        public delegate void SerialInfoDelegate();

        public delegate void PingDelegate();

        public delegate void ShowParamWiFiInfoDelegate();

        public static EquipTreeDelegate EquipTreeThread = null;
        public static ShowDebugInfoDelegate ShowDebugThread = null;
        public static SimpleInfoDelegate SimpleInfoThread = null;
        public static BasicInfoDelegate BasicInfoThread = null;
        public static NetInfoDelegate NetInfoThread = null;
        public static SerialInfoDelegate SerialInfoThread = null;

        public static PingDelegate PingThread = null;
        public static ShowParamWiFiInfoDelegate ShowParamWiFiInfoThread = null;



    }
}
