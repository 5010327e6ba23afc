/*
 * Zero means no limit; larger values widen recognition, up to four metres.
 */
namespace FaceEnum
{
    /// <summary>
    /// 识别距离限制
    /// </summary>
    public enum identifyDistanceEnum
    {
        无限制 = 0,
        识别半米以内 = 1,
        识别一米以内 = 2,
        识别一米半以内 = 3,
        识别两米以内 = 4,
        识别三米以内 = 5,
        识别四米以内 = 6
    }
}
