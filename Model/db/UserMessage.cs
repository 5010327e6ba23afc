using System;

namespace Model.db
{
    /// <summary>
    /// Owner row held locally for syncing to devices.
    /// </summary>
    [Serializable]
    public class UserMessage
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 业主ID
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 业主姓名
        /// </summary>
        public string True_Name { get; set; }
        /// <summary>
        /// 人脸照片URL
        /// </summary>
        public string FaceUrl { get; set; }
        /// <summary>
        /// 小区ID
        /// </summary>
        public int XqId { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int DtId { get; set; }
        /// <summary>
        /// 楼层
        /// </summary>
        public string Lcqx { get; set; }
        private string _ActiveDate;

        /// <summary>
        /// 激活日期
        /// </summary>
        public string ActiveDate
        {
            // Reformats on every read. Null reads as 0001-01-01 00:00:00. Text that cannot be
            // parsed throws here.
            get { return Convert.ToDateTime(_ActiveDate).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { _ActiveDate = value; }
        }
        /// <summary>
        /// 激活时间
        /// </summary>
        public string ActiveTime_Star { get; set; }
        /// <summary>
        /// 失效日期
        /// </summary>
        public string ActiveTime_End { get; set; }
        /// <summary>
        /// 开通天数
        /// </summary>
        public string PassTime { get; set; }
        /// <summary>
        /// 呼叫方式(0:自动通行 1：手动通行)
        /// </summary>
        public int Call_Method { get; set; }
        /// <summary>
        /// 访客状态(0:不开启1：开启)
        /// </summary>
        public int IsVisit { get; set; }
        /// <summary>
        /// 访客二维码ID
        /// </summary>
        public string VisiterGuid { get; set; }
        /// <summary>
        /// 用户状态(0为正常 1为挂失 2 为冻结)
        /// </summary>
        public int State { get; set; }
    }
}
