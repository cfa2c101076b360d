/*
 * Operation codes, each of which fits the one byte at offset 3 of a frame.
 */
namespace JYModel
{
    /// <summary>
    /// 报文操作码，请求与应答相同
    /// </summary>
    public enum CEnumEquipOpr : byte
    {
        cGetSysParam = 1,
        cSetSysParam = 2,
        cGetWiFiParam = 3,
        cSetWiFiParam = 4,
        cSetStaticNetwork = 5,
        cSetDHCPNetwork = 6,
        cResetEqup = 7
    }
}
