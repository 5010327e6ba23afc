/*
 * Serializable record of one operation: message text, a type string and a DateTime timestamp.
 */
using System;

namespace Model.db
{
    [Serializable]
    public class OptionMessage
    {
        public int Id { get; set; }

        public string OptionMsg { get; set; }

        public string OptionType { get; set; }

        public DateTime OptionTime { get; set; }
    }
}
