namespace Model
{
    /// <summary>
    /// One door unit inside the device info reply.
    /// </summary>
    public class DoorList
    {
        /// <summary>
        /// 门号
        /// </summary>
        public int mjNumber { get; set; }
        /// <summary>
        /// 设备名
        /// </summary>
        public string dtname { get; set; }
        /// <summary>
        /// 接口id
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 指纹接口
        /// </summary>
        public string finger_mac { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public string type { get; set; }
    }
}
