/*
 * Inner result whose info is the Device holding the door and elevator lists.
 */
namespace Model
{
    public class resultDeviceModel
    {
        public int code { get; set; }

        public Device info { get; set; }

        public string msg { get; set; }
    }
}
