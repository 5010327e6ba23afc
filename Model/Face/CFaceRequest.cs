/*
 * Holds an action string, a person type and id, and integer flags for getting and changing the
 * photo, along with a result code and a nested PersonInfo. Unset ints read 0 and PersonInfo reads
 * null.
 */
namespace Model.Face
{
    /* 模型说明
     ***************************************************************************************
     * CFaceRequest 模型用于向服务器上报人员信息
     * 在调用 CFaceInfo 函数时，SDK 将填充该模型中的所有数据字段，并传递给被调用者。
     * 用于 CFaceInfo 函数回调
     ***************************************************************************************/
    public class CFaceRequest
    {
        public string Action { get; set; }

        public int PersonType { get; set; }

        public string PersonId { get; set; }

        public int GetPhoto { get; set; }

        public PersonInfo PersonInfo { get; set; }

        public int Result { get; set; }

        public int ChangePhoto { get; set; }
    }
}
