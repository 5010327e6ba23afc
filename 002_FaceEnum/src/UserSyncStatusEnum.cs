namespace FaceEnum
{
    /// <summary>
    /// Steps are numbered in order: create the user, then the face, then permissions.
    /// </summary>
    public enum UserSyncStatusEnum
    {
        创建用户 = 1,
        同步人脸 = 2,
        同步权限 = 3
    }
}
