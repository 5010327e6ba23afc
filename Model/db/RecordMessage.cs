/*
 * Serializable unlock record. RecordTime normalises whatever string was stored into one fixed text
 * layout each time it is read.
 */
using System;

namespace Model.db
{
    [Serializable]
    public class RecordMessage
    {
        /// <summary>
        /// 主键自动增长
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        private string _RecordTime;
        /// <summary>
        /// 开锁时间
        /// </summary>
        public string RecordTime
        {
            // The stored string is parsed with the current culture on every read, not when it is
            // set. Null yields the text of DateTime.MinValue, and unparsable text throws a
            // FormatException here instead of in the setter.
            get { return Convert.ToDateTime(_RecordTime).ToString("yyyy-MM-dd HH:mm:ss"); }
            set { _RecordTime = value; }
        }
        /// <summary>
        /// 机器ID
        /// </summary>
        public int DtmacId { get; set; }
        /// <summary>
        /// 上传状态
        /// </summary>
        public int UploadState { get; set; }

        public string MacCode { get; set; }
    }
}
