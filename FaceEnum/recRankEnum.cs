/*
 * Higher ranks trade recognition speed for accuracy, one to three.
 */
namespace FaceEnum
{
    /// <summary>
    /// 识别等级
    /// </summary>
    public enum recRankEnum
    {
        识别速度最快精确率最低 = 1,
        识别速度较快精确率较高 = 2,
        识别速度最慢精确率最高 = 3
    }
}
