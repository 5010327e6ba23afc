/*
 * User record in which every field, ids and times included, is a string, so parsing and validation
 * fall to the code that reads it.
 */
namespace Model.MQTT
{
    public class UserMsg
    {
        public string UserID { get; set; }

        public string Xqid { get; set; }

        public string Dtid { get; set; }

        public string UserName { get; set; }

        public string Lcqx { get; set; }

        public string PassTime { get; set; }

        public string ActiveTime { get; set; }

        public string FaceUrl { get; set; }
    }
}
