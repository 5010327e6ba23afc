/*
 * Database-side device row, separate from Model.Device. Here ltype is a string and DtMacID is an
 * integer.
 */
namespace Model.db
{
    public class Device
    {
        public int id { get; set; }
        public int num { get; set; }
        public string name { get; set; }
        public string bluetoothmac { get; set; }
        public string fingermac1 { get; set; }
        public string fingermac2 { get; set; }
        public string ltype { get; set; }
        public int DtMacID { get; set; }
    }
}
