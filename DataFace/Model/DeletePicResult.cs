namespace DataFace.Model
{
    /// <summary>
    /// 删除人员的结果
    /// </summary>
    public class DeletePicResult
    {
        /// <summary>
        /// 已删除的人员ID(逗号分隔)
        /// </summary>
        public string effective { get; set; }

        /// <summary>
        /// 终端中不存在的人员ID(逗号分隔)
        /// </summary>
        public string invalid { get; set; }
    }
}
