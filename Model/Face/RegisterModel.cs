namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * RegisterModel 模型用于向服务器上报注册信息
 * 在调用 Register 函数时，SDK 将填充该模型中的所有数据字段，并传递给被调用者。
 * 用于 Register 函数回调
 ***************************************************************************************/
    public class RegisterModel
    {
        /// <summary>
        /// Identifies the terminal that is registering.
        /// </summary>
        public DeviceInfo DeviceInfo { get; set; }

        /*HTTP 协议版本*/
        public string HTTPVersion { get; set; }

        /*HTTP 协议时间*/
        public string HTTPDate { get; set; }
    }
}
