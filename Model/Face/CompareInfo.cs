namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * Compare 模型用于表示与识别相关的附加信息
 * 用于 CaptureInfoRequest 模型
 **************************************************************************************/
    public class CompareInfo
    {
        /* ********************************识别事件类型*********************************
          * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
          **************************************************************************** */
        public int AlarmEvent { get; set; }

        /* ********************************活体检测*********************************
             * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
             **************************************************************************** */
        public int Liveness { get; set; }

        /// <summary>
        /// Face attributes. Each uses -1 when unknown.
        /// </summary>
        public CompareAttribute Attribute { get; set; }

        /// <summary>
        /// Time of the comparison, kept as a string.
        /// </summary>
        public string CompareTime { get; set; }

        /* ********************************人员类型*********************************
         * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
         **************************************************************************** */
        public int PersonType { get; set; }

        /* ********************************来访者次数*********************************
         * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
         **************************************************************************** */
        public int VisitsCount { get; set; }

        /* ********************************相似度*********************************
         * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
         **************************************************************************** */
        public string Similarity { get; set; }

        /// <summary>
        /// The matched person, when a match was made.
        /// </summary>
        public PersonInfo PersonInfo { get; set; }
    }
}
