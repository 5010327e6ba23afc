/*
 * Picks recognising all detected faces or only the largest one.
 */
namespace FaceEnum
{
    /// <summary>
    /// 多人检测
    /// </summary>
    public enum multiplayerDetectionEnum
    {
        检测多个人脸并识别 = 1,
        只检测多个人脸中最大的人脸并识别 = 2
    }
}
