namespace DataFace.Model
{
    /// <summary>
    /// 终端中人员的一张人脸
    /// </summary>
    public class FaceInfo
    {
        /// <summary>
        /// 人脸ID
        /// </summary>
        public string faceId { get; set; }
    }
}
