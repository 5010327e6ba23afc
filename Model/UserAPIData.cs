/*
 * Pairs a total count with a UserMessageAPI list; total isn't computed from the list.
 */
using System.Collections.Generic;

namespace Model
{
    public class UserAPIData
    {
        public int total { get; set; }
        public List<UserMessageAPI> list { get; set; }
    }
}
