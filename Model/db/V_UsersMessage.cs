/*
 * Display row for the users view. Call_Method turns a stored code into a label, and FaceOption
 * returns a fixed caption.
 */
namespace Model.db
{
    /// <summary>
    /// 视图：用户信息V_UsersMessage
    /// </summary>
    public class V_UsersMessage
    {
        public int Id { get; set; }

        public int XqId { get; set; }

        public int Dtid { get; set; }

        public string UserId { get; set; }

        public string FaceUrl { get; set; }

        public string True_Name { get; set; }

        public string Unit { get; set; }

        public string Lcqx { get; set; }

        public string ActiveDate { get; set; }

        public string ActiveTime { get; set; }

        private string _Call_Method;
        public string Call_Method
        {
            get
            {
                // Only "1" shows "手动" (manual); null, "0" or anything else shows "自动" (automatic).
                return _Call_Method == "1" ? "手动" : "自动";
            }
            set { _Call_Method = value; }
        }

        /// <summary>
        /// It has a getter and no setter, so every row shows "查看人脸图片" (view face picture) and
        /// nothing can change it.
        /// </summary>
        public string FaceOption
        {
            get { return "查看人脸图片"; }
        }

        public int State { get; set; }
    }
}
