namespace Model.Face
{
    /* 模型说明
 ***************************************************************************************
 * FaceInfo 模型用于表示与人脸相关的附加信息
 * 用于 CaptureInfoRequest 模型
 **************************************************************************************/
    public class FaceInfo
    {
        /* ********************************人脸信息*********************************
           * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
           **************************************************************************** */
        public int FaceId { get; set; }

        /// <summary>
        /// Quality score given by the terminal.
        /// </summary>
        public int FaceQuality { get; set; }

        /// <summary>
        /// Face position, kept as a string.
        /// </summary>
        public string FacePosition { get; set; }
    }
}
