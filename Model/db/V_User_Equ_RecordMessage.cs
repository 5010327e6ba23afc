/*
 * Display row with a user name, a unit, an equipment code, an online status and a record time.
 */
namespace Model.db
{
    public class V_User_Equ_RecordMessage
    {
        public int Id { get; set; }

        public string True_Name { get; set; }

        public string UnitName { get; set; }

        public string MacCode { get; set; }

        private string _OnlineStatus;
        public string OnlineStatus
        {
            get
            {
                // Only "0" reads as "断开" (disconnected); any other stored value, null included,
                // reads as "在线" (online).
                return _OnlineStatus == "0" ? "断开" : "在线";
            }
            set { _OnlineStatus = value; }
        }

        public string RecordTime { get; set; }
    }
}
