/*
 * Bundles one capture report from four parts: device identity, capture metadata, face data and
 * comparison result. Nothing here creates them, so any part may be null.
 */
namespace Model.Face
{
    /* 模型说明
     ***************************************************************************************
     * CaptureInfoRequest 模型用于向服务器上报报警信息
     * 在调用 CaptureInfo 函数时，SDK 将填充该模型中的所有数据字段，并传递给被调用者。
     * 用于 CaptureInfo 函数回调
     ***************************************************************************************/
    public class CaptureInfoRequest
    {
        public DeviceInfo DeviceInfo { get; set; }

        public CaptureInfo CaptureInfo { get; set; }

        public FaceInfo FaceInfo { get; set; }

        public CompareInfo CompareInfo { get; set; }
    }
}
