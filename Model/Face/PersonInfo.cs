namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * PersonInfo 模型用于表示人员数据信息
 * 用于 CFaceRequest 模型
 **************************************************************************************/
    public class PersonInfo
    {
        /*用户id*/

        /* ********************************人员信息*********************************
            * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
            **************************************************************************** */
        public string PersonId { get; set; }

        /*用户姓名*/
        public string PersonName { get; set; }

        /*性别*/
        public int Sex { get; set; }

        /*证件号码*/
        public string IDCard { get; set; }

        /*限制类型*/
        public int LimitTime { get; set; }

        /*存储时间*/
        public string SaveTime { get; set; }

        /*起始时间*/
        public string StartTime { get; set; }

        /*截至*/
        public string EndTime { get; set; }

        /// <summary>
        /// Optional extra attributes for the person.
        /// </summary>
        public PersonExtension PersonExtension { get; set; }
        /*人脸图片数据*/
        public string PersonPhoto { get; set; }
    }
}
