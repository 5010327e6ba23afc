/*
 * Serializable record with an integer id, several string fields and a nested deviceList of
 * EquipmentMessageAPI. The nested type is also marked [Serializable], which binary serialization
 * needs for every nested object.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    [Serializable]
    public class ElevatorMessageAPI
    {
        public int id { get; set; }

        public string lx { get; set; }

        public string xiaoqu_id { get; set; }

        public string dt_number { get; set; }

        public string cm { get; set; }

        public string unit { get; set; }

        public string name { get; set; }

        public List<EquipmentMessageAPI> deviceList { get; set; }
    }
}
