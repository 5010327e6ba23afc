using System;

namespace Model.db
{
    /// <summary>
    /// Device row. Login and Wi-Fi details are stored with it.
    /// </summary>
    [Serializable]
    public class EquipmentMessage
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 小区ID
        /// </summary>
        public int DtId { get; set; }
        /// <summary>
        /// 设备ID(0为电梯，1-16)
        /// </summary>
        public int DtMacID { get; set; }
        /// <summary>
        /// 设备类型(0电梯1门禁)
        /// </summary>
        public int UnitType { get; set; }
        /// <summary>
        /// 测温设备IP地址
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 测温设备管理码
        /// </summary>
        public string MacCode { get; set; }
        /// <summary>
        /// 监控状态(0：未监控 1：监控中) 
        /// </summary>
        public string OnlineStatus { get; set; }
        /// <summary>
        /// 初始化状态
        /// </summary>
        public int InitStatus { get; set; }
        /// <summary>
        /// 设备状态(0:关闭 1：正常开关)
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public int EquipmentType { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// sessiono
        /// </summary>
        public string Session { get; set; }

        /// <summary>
        /// DNS地址
        /// </summary>
        public string DNS { get; set; }

        /// <summary>
        /// 网关
        /// </summary>
        public string Gateway { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; }

        /// <summary>
        /// ssid
        /// </summary>
        public string SSID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string UnitName { get; set; }
    }
}
