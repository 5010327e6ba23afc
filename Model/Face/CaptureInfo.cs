/*
 * Capture metadata nested in CaptureInfoRequest: send and capture times as strings, a capture
 * count and three picture strings.
 */
namespace Model.Face
{
    /* 模型说明
     ***************************************************************************************
     * CaptureInfo 模型用于表示与图片相关的附加信息
     * 用于 CaptureInfoRequest 模型
     **************************************************************************************/
    public class CaptureInfo
    {
        /* ********************************图片信息*********************************
          * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
            *******************************************************************************/
        public string SendTime { get; set; }

        public string CaptureTime { get; set; }

        public int CaptureCount { get; set; }

        /// <summary>
        /// Picture content is held as a plain string, so this class neither encodes nor decodes
        /// images, and an unset picture stays null.
        /// </summary>
        public string FacePicture { get; set; }

        public string BodyPicture { get; set; }

        public string BackgroundPicture { get; set; }
    }
}
