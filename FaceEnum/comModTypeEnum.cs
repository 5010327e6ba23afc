/*
 * Starts at one, so default zero matches no named mode.
 */
namespace FaceEnum
{
    /// <summary>
    /// 识别成功后发送类型
    /// </summary>
    public enum comModTypeEnum
    {
        开门 = 1,
        不输出 = 2,
        输出人员id = 3,
        输出身份证号或IC卡号 = 4,
    }
}
