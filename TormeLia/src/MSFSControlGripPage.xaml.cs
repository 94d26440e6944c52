/*
 * Holds a group, an optional header and an event id, and matches them against a simulator event by
 * group and event name.
 */
using System.Timers;
using System.Windows.Controls;
using System.Windows.Interop;

namespace TormeLia
{
    // Utility class
    public class EventTreeSelection
    {
        public string group;
        public string header;
        public string eventId;

        public EventTreeSelection(string grp, string evt)
        {
            this.group = grp;
            this.eventId = evt;
        }

        public EventTreeSelection(string grp, string hdr, string evt)
        {
            this.group = grp;
            this.header = hdr;
            this.eventId = evt;
        }

        /// <summary>
        /// Header plays no part in the match, and both string comparisons are exact and
        /// case-sensitive; the two-argument constructor leaves header null.
        /// </summary>
        public bool EqualsEvent(SimConnectDefinitions.FlightSimEvent fse)
        {
            return this.group.Equals(fse.Group) && this.eventId.Equals(fse.SimulatorEventName);
        }
    }

}
