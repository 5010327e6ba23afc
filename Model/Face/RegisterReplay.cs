/*
 * Reply model with two strings, a session and a server version. Both are null until set, and
 * nothing here checks them.
 */
namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * RegisterReplay 用于向服务器上报注册回复信息
 * 服务器将读取为该模型填充的数据，并根据需要进行处理。
 * 用于 Register 函数返回
 ***************************************************************************************/
    public class RegisterReplay
    {
        /*返回会话ID*/
        public string Session { get; set; }

        public string ServerVersion { get; set; }
    }
}
