namespace FaceEnum
{
    /// <summary>
    /// Codes are hex-style strings, not numbers, so compare them as text with their leading zeros
    /// kept.
    /// </summary>
    public static class WifiModelCodeEnum
    {
        /// <summary>
        /// 通用人脸识别模块
        /// </summary>
        public const string Uface_M5201_W = "00F0";
        /// <summary>
        /// 红外人脸识别模块
        /// </summary>
        public const string Uface_M5201_IR_W = "00F4";
        /// <summary>
        /// 人脸+身份证识别模块
        /// </summary>
        public const string Uface_M5201_ID_W = "00F2";

    }
}
