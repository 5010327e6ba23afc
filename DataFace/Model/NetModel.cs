namespace DataFace.Model.NetModel
{
    /// <summary>
    /// 终端HTTP接口
    /// </summary>
    public static class DeviceNet
    {
        /// <summary>
        /// 终端HTTP接口端口
        /// </summary>
        public const int Port = 8090;
    }
}
