namespace FaceEnum
{
    /// <summary>
    /// Values start at 1, so a default of 0 matches no named member.
    /// </summary>
    public enum AlertMessageTypeEnum
    {
        /// <summary>
        /// 提示
        /// </summary>
        Alert = 1,
        /// <summary>
        /// 错误
        /// </summary>
        Error = 2,
        /// <summary>
        /// 警告
        /// </summary>
        Warnning = 3,
        /// <summary>
        /// 成功
        /// </summary>
        Success = 4
    }
}
