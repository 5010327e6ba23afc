/*
 * Describes the reporting device. It is shared by CaptureInfoRequest, HeartBeatModel and
 * RegisterModel, so changing a property here changes all three payloads.
 */
namespace Model.Face
{
    /* 模型说明
     ***************************************************************************************
     * DeviceInfo 模型用于表示设备相关信息
     * 用于 CaptureInfoRequest 模型
     **************************************************************************************/

    public class DeviceInfo
    {
        /* ********************************设备相关信息*********************************
        * FIELD : 字段   DESCRIPTION : 说明   REQUIRE : 是否为必选   TYPE : 数据类型
        **************************************************************************** */
        public string DeviceId { get; set; }

        public string DeviceUUID { get; set; }

        public string DeviceMac { get; set; }

        public string DeviceIP { get; set; }

        /// <summary>
        /// DeviceType and ChannelNum read 0 when unset. The other fields are strings that stay null
        /// until assigned, and nothing checks their format.
        /// </summary>
        public int DeviceType { get; set; }

        public int ChannelNum { get; set; }

        public string WebVersion { get; set; }

        public string CoreViersion { get; set; }

        public string VersionDate { get; set; }
    }
}
