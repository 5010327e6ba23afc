/*
 * Per-device entry nested in ElevatorMessageAPI.deviceList, holding ids, a name, a mac, an integer
 * type and two IP strings.
 */
using System;

namespace Model
{
    [Serializable]
    public class EquipmentMessageAPI
    {
        public int dtid { get; set; }

        public string dtname { get; set; }

        public string mac { get; set; }

        public int type { get; set; }

        public string UFaceIP { get; set; }

        public string CFaceIP { get; set; }

        public int dt_mac_id { get; set; }
    }
}
