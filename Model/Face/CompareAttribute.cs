namespace Model.Face
{
    /*
 * 识别事件属性
 * ***/

    public class CompareAttribute
    {
        /*年龄
         * -1：未知
         * */
        public int Age { get; set; }
        /// <summary>
        /// 性别
        /// -1 未知
        /// 0 女
        /// 1 男
        /// </summary>
        public int Gender { get; set; }
        /// <summary>
        /// 眼镜
        /// -1 未知
        /// 0 不戴
        /// 1 戴
        /// </summary>
        public int Glasses { get; set; }
        /// <summary>
        /// 口罩
        /// -1 未知
        /// 0 不戴
        /// 1 戴
        /// </summary>
        public int Mask { get; set; }
        /// <summary>
        /// 种族
        /// -1 未知
        /// 0 黄种人
        /// 1 白种人
        /// 2 黑种人
        /// </summary>
        public int Race { get; set; }
        /// <summary>
        /// 胡须
        /// -1 未知
        /// 0 不蓄
        /// 1 蓄
        /// </summary>
        public int Beard { get; set; }
    }
}
