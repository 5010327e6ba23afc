/*
 * Pairs the DtList and DoorList collections and is the info payload of resultDeviceModel.
 */
using System.Collections.Generic;

namespace Model
{
    public class Device
    {
        public List<DtList> dtList { get; set; }

        public List<DoorList> doorList { get; set; }
    }
}
