/*
 * Holds integer counters turns, number, total and remaining plus an EndTime string; nothing here
 * links or derives them.
 */
namespace Model.db
{
    public class QrCodeRecords
    {
        public int turns { get; set; }

        public int number { get; set; }

        public int total { get; set; }

        public int remaining { get; set; }

        public string EndTime { get; set; }
    }
}
