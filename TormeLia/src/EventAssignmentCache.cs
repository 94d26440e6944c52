using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Generic;

namespace TormeLia
{
    /// <summary>
    /// The main window's counterpart of Scripting.EventAssignmentCache: its own connection maps its
    /// own client event ids, so the two sides never hand each other ids or clear each other's names.
    /// </summary>
    public class EventAssignmentCache
    {
        private static EventAssignmentCache _instance;
        private Dictionary<string, MainWindow.EVENTS> eventCache = new Dictionary<string, MainWindow.EVENTS>();

        public MainWindow.EVENTS BindEvent(SimConnect simconnect, string eventKey, MainWindow.EVENTS eventId)
        {
            // A key already bound returns its stored id.
            if (eventCache.TryGetValue(eventKey, out MainWindow.EVENTS assignedEventId))
            {
                return assignedEventId;
            }
            if (simconnect != null)
            {
                simconnect.MapClientEventToSimEvent(eventId, eventKey);
            }
            eventCache.Add(eventKey, eventId);
            return eventId;
        }

        public static EventAssignmentCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EventAssignmentCache();
                }
                return _instance;
            }
        }

        public void ClearCache()
        {
            eventCache.Clear();
        }
    }
}
