namespace FaceEnum
{
    /// <summary>
    /// 识别成功后语音模式
    /// </summary>
    public enum ttsModTypeEnum
    {
        /// <summary>
        /// Numbering starts at 1; 0 matches no named mode.
        /// </summary>
        关闭语音播报 = 1,
        播报名字 = 2
    }
}
