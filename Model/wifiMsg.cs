namespace Model
{
    public class wifiMsg
    {
        /// <summary>
        /// 无线名称 
        /// </summary>
        public string ssId { get; set; }
        /// <summary>
        /// 密码 
        /// </summary>
        public string pwd { get; set; }
        /// <summary>
        /// 动态获得ip 
        /// </summary>
        public bool isDHCPMod { get; set; }
        /// <summary>
        /// IP地址 
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 网关 
        /// </summary>
        public string gateway { get; set; }
        /// <summary>
        /// dns 
        /// </summary>
        public string dns { get; set; }
    }
}
