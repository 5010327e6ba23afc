namespace Model
{
    /// <summary>
    /// Settings pushed to a face terminal. The int fields hold mode codes and thresholds whose
    /// meaning is defined by the terminal.
    /// </summary>
    public class EquipmentCofing
    {
        /// <summary>
        /// 公司名
        /// </summary>
        public string companyName { get; set; }

        /// <summary>
        /// 识别距离
        /// </summary>
        public int identifyDistance { get; set; }

        /// <summary>
        /// 认证比对阈值
        /// </summary>
        public int identifyScores { get; set; }

        /// <summary>
        /// 识别闭锁时间
        /// </summary>
        public int saveIdentifyTime { get; set; }

        /// <summary>
        /// 日志回调方式
        /// </summary>
        public int ttsModType { get; set; }

        /// <summary>
        /// 日志回调Tcp地址
        /// </summary>
        public string ttsModContent { get; set; }

        /// <summary>
        /// 图片数据回调方式
        /// </summary>
        public int displayModType { get; set; }

        /// <summary>
        /// 图片数据回调Tcp地址
        /// </summary>
        public string displayModContent { get; set; }

        /// <summary>
        /// 普通通行模式
        /// </summary>
        public int comModType { get; set; }

        /// <summary>
        /// 普通模式传输假名称
        /// </summary>
        public string comModContent { get; set; }

        /// <summary>
        /// 韦根协议
        /// </summary>
        public string Wg { get; set; }

        /// <summary>
        /// 标语
        /// </summary>
        public string slogan { get; set; }

        /// <summary>
        /// 型号
        /// </summary>
        public string intro { get; set; }

        /// <summary>
        /// 识别陌生人模式
        /// </summary>
        public int recStrangerType { get; set; }

        /// <summary>
        /// 继续抓照片时间
        /// </summary>
        public int recStrangerTimesThreshold { get; set; }

        /// <summary>
        /// 陌生者推送类型
        /// </summary>
        public int ttsModStrangerType { get; set; }

        /// <summary>
        /// 陌生者推送路径
        /// </summary>
        public string ttsModStrangerContent { get; set; }

        /// <summary>
        /// 检测画面内的人脸数量
        /// </summary>
        public int multiplayerDetection { get; set; }

        /// <summary>
        /// 是否开启人脸排序
        /// </summary>
        public int recRank { get; set; }
    }
}
