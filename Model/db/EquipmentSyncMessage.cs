using System;

namespace Model.db
{
    [Serializable]
    public class EquipmentSyncMessage
    {
        /// <summary>
        /// One sync row per device and owner pair.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public int EquipmentId { get; set; }

        /// <summary>
        /// 业主ID
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// 同步状态
        /// </summary>
        public int SyncStatus { get; set; }

        /// <summary>
        /// 同步时间
        /// </summary>
        public DateTime SyncTime { get; set; }

        /// <summary>
        /// Id that the terminal assigned to the synced face.
        /// </summary>
        public string FaceID { get; set; }
    }
}
