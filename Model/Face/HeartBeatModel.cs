namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * HeartBeatModel 模型用于向服务器上报心跳信息
 * 在调用 Heartbeat 函数时，SDK 将填充该模型中的所有数据字段，并传递给被调用者。
 * 用于 Heartbeat 函数回调
 ***************************************************************************************/
    public class HeartBeatModel
    {
        /// <summary>
        /// Identifies which terminal sent the heartbeat.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        /*HTTP 协议版本*/
        public string HTTPVersion { get; set; }

        /*HTTP 协议时间*/
        public string HTTPDate { get; set; }

        /*心跳次数*/
        public int HeartbeatCount { get; set; }

        /*抓拍数量*/
        public int CaptureCount { get; set; }
    }
}
