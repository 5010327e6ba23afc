namespace DataFace.Model
{
    /// <summary>
    /// 终端有线网络设置
    /// </summary>
    public class DHCPMsg
    {
        /// <summary>
        /// DNS
        /// </summary>
        public string DNS { get; set; }

        /// <summary>
        /// 网关
        /// </summary>
        public string gateway { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 1 动态获取  2 静态IP
        /// </summary>
        public int isDHCPMod { get; set; }

        /// <summary>
        /// 终端密码
        /// </summary>
        public string pass { get; set; }

        /// <summary>
        /// 子网掩码
        /// </summary>
        public string subnetMask { get; set; }
    }
}
