using System;

namespace Model.db
{
    /// <summary>
    /// Unit row. Control and DtType are numbers stored as strings.
    /// </summary>
    [Serializable]
    public class UnitMessage
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int DtId { get; set; }
        /// <summary>
        /// 楼栋号
        /// </summary>
        public string BuildingNum { get; set; }
        /// <summary>
        /// 单元号
        /// </summary>
        public string UnitNum { get; set; }
        /// <summary>
        /// 从开锁时间（默认15秒）
        /// </summary>
        public string Control { get; set; }
        /// <summary>
        /// 小区Id
        /// </summary>
        public int XqId { get; set; }
        /// <summary>
        /// 控制方式(0:韦根 1：RS485)
        /// </summary>
        public string DtType { get; set; }
    }
}
