/*
 * Plain record listed in Device.dtList, with three integer numbers or ids, a name, a mac and two
 * finger_mac strings.
 */
namespace Model
{
    public class DtList
    {
        public int dtNumber { get; set; }

        public int dtId { get; set; }

        public int dt_mac_id { get; set; }

        public string dtname { get; set; }

        public string mac { get; set; }

        public string finger_mac1 { get; set; }

        public string finger_mac2 { get; set; }
    }
}
