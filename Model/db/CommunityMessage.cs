using System;

namespace Model.db
{
    /// <summary>
    /// Community settings. Flags are stored as ints.
    /// </summary>
    [Serializable]
    public class CommunityMessage
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 小区ID
        /// </summary>
        public int XqId { get; set; }
        /// <summary>
        /// 小区名称
        /// </summary>
        public string XqName { get; set; }
        /// <summary>
        /// 小区开门密码
        /// </summary>
        public string XqPwd { get; set; }
        /// <summary>
        /// 小区Logo
        /// </summary>
        public string LogoUrl { get; set; }
        /// <summary>
        /// 白名单
        /// </summary>
        public int isNew { get; set; }
        /// <summary>
        /// 人脸比对方式
        /// 0本地比对
        /// 1云端比对
        /// </summary>
        public int isUFace { get; set; }
        /// <summary>
        /// 是否启用远程
        /// </summary>
        public int Isenables { get; set; }
        /// <summary>
        /// 是否启用二维码开门
        /// </summary>
        public int Isqrcode { get; set; }
    }
}
