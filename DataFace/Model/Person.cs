namespace DataFace.Model
{
    /// <summary>
    /// 终端中的人员
    /// </summary>
    public class Person
    {
        /// <summary>
        /// 人员ID
        /// </summary>
        public string personId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 楼层权限指令(识别后终端发给梯控)
        /// </summary>
        public string lcqx { get; set; }
    }
}
