/*
 * Bundles an IP and password, an equipment id, one UserMessage or a list of them, and an
 * EquipmentMessage from Model.db.
 */
using Model.db;
using System.Collections.Generic;

namespace Model
{
    public class PullUserMessge
    {
        public string IP { get; set; }

        public string Pwd { get; set; }

        public string EquipmentID { get; set; }

        public UserMessage User { get; set; }

        public List<UserMessage> Users { get; set; }

        public EquipmentMessage Equipment { get; set; }
    }
}
