namespace DataFace.Model
{
    /// <summary>
    /// 终端接口的应答:{"success":..,"msg":..,"data":..}
    /// </summary>
    public class ResultInfo<T>
    {
        /// <summary>
        /// 是否成功(终端无应答时为false)
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// 说明(失败原因)
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T data { get; set; }
    }
}
