namespace DataFace.Model
{
    /// <summary>
    /// 终端当前的参数(设置参数后终端返回)
    /// </summary>
    public class DeviceConfig
    {
        /// <summary>
        /// 公司名
        /// </summary>
        public string companyName { get; set; }

        /// <summary>
        /// 标语
        /// </summary>
        public string slogan { get; set; }
    }
}
