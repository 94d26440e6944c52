using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Generic;


namespace TormeLia.SimConnectDefinitions
{
    public partial class FlightSimEventList
    {
        #region Singleton

        private static FlightSimEventList instance;

        public static FlightSimEventList Instance // singleton var
        {
            get
            {
                // Built on first read, so the catalogue is filled only when something first asks
                // for it.
                if (instance == null)
                {
                    instance = new FlightSimEventList();
                }


                return instance;
            }
        }
        #endregion

        public List<FlightSimEvent> simEvents = new List<FlightSimEvent>();
        public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();
        /// <summary>
        /// Private, so Instance is the only way to obtain the shared catalogue.
        /// </summary>
        private FlightSimEventList() //constructor private
        {

            Reset();
        }

        /// <summary>
        /// Rebuilds the catalogue: the user's custom events (profile.custEvtDb), the virtual events
        /// (flagged, so CallKeyAction hands them to ProcessAaoVirtualEvent), then every simulator
        /// event name of GaugesH that is not there yet, then sorts and groups them.
        /// </summary>
        public void Reset()
        {
            simEvents.Clear();
            groupedEvents.Clear();
            CustomEventDatabase custDb = Definitions.Instance.custEvtDb;
            if (custDb != null && custDb.customEvents != null)
            {
                simEvents.AddRange(custDb.customEvents);
            }
            foreach (AAO_VIRTUAL_EVENT v in System.Enum.GetValues(typeof(AAO_VIRTUAL_EVENT)))
                simEvents.Add(new FlightSimEvent("Virtual events", v.ToString(), "", true));
            GaugesH.MergeEvents(simEvents);
            SortLists();
        }

        /// <summary>
        /// Sorts the events and rebuilds the groups from them.
        /// </summary>
        public void SortLists()
        {
            simEvents.Sort();
            groupedEvents.Clear();
            foreach (FlightSimEvent simEvent in simEvents)
            {
                FlightSimEventGroup group = groupedEvents.Find(g => g.Label.Equals(simEvent.Group));
                if (group == null)
                {
                    group = new FlightSimEventGroup(simEvent.Group);
                    groupedEvents.Add(group);
                }
                group.events.Add(simEvent);
            }
            groupedEvents.Sort();
        }

        /// <summary>
        /// True when an event of that name (case ignored) is in the catalogue.
        /// </summary>
        public bool IsEvent(string evtStr)
        {
            foreach (FlightSimEvent evt in simEvents)
            {
                if (evt.SimulatorEventName != null && evt.SimulatorEventName.Equals(evtStr, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
