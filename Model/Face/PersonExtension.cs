/*
 * Extra person data nested in PersonInfo: three code strings, a reserve name, five integer params
 * and five data strings. These are generic slots, and nothing here gives any of them a fixed
 * meaning.
 */
namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * PersonExtension 模型用于表示人员附加信息
 * 用于 PersonInfo 模型
 **************************************************************************************/
    public class PersonExtension
    {
        /* ********************************人员扩展信息*********************************
            * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
            **************************************************************************** */
        public string PersonCode1 { get; set; }

        public string PersonCode2 { get; set; }

        public string PersonCode3 { get; set; }

        public string PersonReserveName { get; set; }

        /// <summary>
        /// Integer params default to 0, so an unset param reads the same as an explicit 0. The
        /// string slots default to null instead, so for them a missing value and an empty one can
        /// be told apart.
        /// </summary>
        public int PersonParam1 { get; set; }

        public int PersonParam2 { get; set; }

        public int PersonParam3 { get; set; }

        public int PersonParam4 { get; set; }

        public int PersonParam5 { get; set; }

        public string PersonData1 { get; set; }

        public string PersonData2 { get; set; }

        public string PersonData3 { get; set; }

        public string PersonData4 { get; set; }

        public string PersonData5 { get; set; }
    }
}
