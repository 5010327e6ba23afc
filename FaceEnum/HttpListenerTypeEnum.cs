namespace FaceEnum
{
    /// <summary>
    /// 监听指定端口类型
    /// </summary>
    public enum HttpListenerTypeEnum
    {
        /// <summary>
        /// face记录
        /// </summary>
        FaceRecord = 1,
        /// <summary>
        /// 设备心跳
        /// </summary>
        HeartBeat = 2
    }
}
