using System.Collections.Generic;

namespace DataFace.Model
{
    /// <summary>
    /// 识别记录查询的应答
    /// </summary>
    public class ResultRecordsInfo : ResultInfo<RecordsPage>
    {
    }

    /// <summary>
    /// 一页识别记录
    /// </summary>
    public class RecordsPage
    {
        /// <summary>
        /// 分页信息
        /// </summary>
        public PageInfo pageinfo { get; set; }

        /// <summary>
        /// 本页记录
        /// </summary>
        public List<RecordInfo> records { get; set; }
    }

    /// <summary>
    /// 分页信息
    /// </summary>
    public class PageInfo
    {
        /// <summary>
        /// 页码(从0开始)
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public int size { get; set; }

        /// <summary>
        /// 记录总数
        /// </summary>
        public int total { get; set; }
    }

    /// <summary>
    /// 一条识别记录
    /// </summary>
    public class RecordInfo
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        public string personId { get; set; }

        /// <summary>
        /// 识别时间:自1970-01-01 08:00起的毫秒数(终端本地时间)
        /// </summary>
        public long time { get; set; }
    }
}
