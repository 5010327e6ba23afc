/*
 * Access-log row: a long id, the ltype unlock kind, the mac, dtid and dtmacid, a position, a
 * second integer type ltype2, a time kept as an unparsed string, and CountNum.
 */
namespace Model.db
{
    public class AccessRecords
    {
        public long id { get; set; }
        /// <summary>
        /// 开锁类型
        ///  1是蓝牙主设备
        ///  2是单元蓝牙辅助设备
        ///  3是中心机远程开锁
        ///  4是靠近主设备开锁
        ///  5是靠近辅助设备开锁
        ///  6是手机客服端
        ///  7是门禁指纹机
        /// </summary>
        public int ltype { get; set; }

        public string mac { get; set; }

        public int dtid { get; set; }

        public int dtmacid { get; set; }

        public int pos { get; set; }

        public int ltype2 { get; set; }

        public string time { get; set; }

        public int CountNum { get; set; }
    }
}
