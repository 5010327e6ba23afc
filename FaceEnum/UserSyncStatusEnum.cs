/*
 * User sync stages numbered one to three, plus zero as unknown.
 */
namespace FaceEnum
{
    public enum UserSyncStatusEnum
    {
        /// <summary>
        /// 不按状态筛选
        /// </summary>
        未知 = 0,
        用户写入成功 = 1,
        人脸写入成功 = 2,
        通行权限写入成功 = 3
    }
}
