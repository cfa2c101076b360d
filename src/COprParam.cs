/*
 * One queued command: an operation name, a device key and one more argument; the shorter
 * constructors pass "" for what they lack to the three-argument one.
 */
namespace JYModel
{
    /// <summary>
    /// 界面下发的一条命令
    /// </summary>
    public class COprParam
    {
        public string OprType;
        public string SN;
        public string Info;

        public COprParam(string oprtype)
            : this(oprtype, "", "")
        {
        }

        public COprParam(string oprtype, string sn)
            : this(oprtype, sn, "")
        {
        }

        public COprParam(string oprtype, string sn, string info)
        {
            OprType = oprtype;
            SN = sn;
            Info = info;
        }
    }
}
