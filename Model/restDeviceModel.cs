/*
 * Non-generic response envelope whose result is fixed to resultDeviceModel.
 */
namespace Model
{
    public class restDeviceModel
    {
        public string ret { get; set; }

        public resultDeviceModel result { get; set; }

        public string msg { get; set; }
    }
}
