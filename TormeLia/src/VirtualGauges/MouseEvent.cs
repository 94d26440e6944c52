/*
 * Pairs an area Guid with a simulator event id, plus a value to set that starts at 1 and a repeat
 * flag that starts off.
 */
using System;
using System.Net.Cache;

namespace TormeLia.VirtualGauges
{
    public class MouseEvent
    {
        public Guid mAreaGuid;
        public String SimulatorEvent;
        public double ValueToSet;
        public bool repeat;

        public MouseEvent(Guid mAreaGuid, String eventId)
        {
            this.mAreaGuid = mAreaGuid;
            this.SimulatorEvent = eventId;
            ValueToSet = 1;
            repeat = false;
        }

    }
}
