namespace FaceEnum
{
    /// <summary>
    /// 监听指定端口类型
    /// </summary>
    public enum ListenerTypeEnum
    {
        /// <summary>
        /// Numbered like HttpListenerTypeEnum, so the two can be matched by their integer values.
        /// </summary>
        通行记录 = 1,
        设备心跳 = 2
    }
}
