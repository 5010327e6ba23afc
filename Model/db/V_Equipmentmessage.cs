/*
 * Display row for the equipment view. OnlineStatus and UnitType store raw code strings, but their
 * getters return Chinese labels, so the raw codes can't be read back.
 */
namespace Model.db
{
    /// <summary>
    /// 视图：设备信息V_Equipmentmessage
    /// </summary>
    public class V_Equipmentmessage
    {
        public int Id { get; set; }
        public string UnitName { get; set; }

        public string IPAddress { get; set; }

        public string MacCode { get; set; }

        private string _OnlineStatus;
        public string OnlineStatus
        {
            get
            {
                // Only "0" maps to "不在线" (offline); null, empty or any other value shows "在线"
                // (online).
                return _OnlineStatus == "0" ? "不在线" : "在线";
            }
            set { _OnlineStatus = value; }
        }
        public string Option { get; set; }
        public int DtId { get; set; }
        public int InitStatus { get; set; }
        public string UpdateTime { get; set; }

        private string _UnitType;
        public string UnitType
        {
            get
            {
                // Only "1" maps to "电梯" (elevator); any other value, null and "0" included, shows
                // "门禁" (access control).
                return _UnitType == "1" ? "电梯" : "门禁";
            }
            set { _UnitType = value; }
        }
        public string EquipmentType { get; set; }

        public string Session { get; set; }

        public string UserName { get; set; }

        public string PassWord { get; set; }
    }
}
