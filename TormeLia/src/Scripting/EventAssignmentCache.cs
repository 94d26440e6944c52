/*
 * Keeps one shared map from event-name strings to EVENTS ids so each name is mapped to a
 * SimConnect client event once; BindEvent fills it, and GetEvent reads it back, giving NO_EVENT
 * for names never bound.
 */
using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Generic;

namespace TormeLia.Scripting
{
    public class EventAssignmentCache
    {
        private static EventAssignmentCache _instance;
        private Dictionary<string, ScriptHandlerWorker.EVENTS> eventCache;

        private EventAssignmentCache()
        {
            eventCache = new Dictionary<string, ScriptHandlerWorker.EVENTS>();
        }

        public ScriptHandlerWorker.EVENTS BindEvent(SimConnect simconnect, string eventKey, ScriptHandlerWorker.EVENTS eventId)
        {
            // A name already bound returns its first id; the eventId passed now is ignored and no
            // second mapping is made.
            if (eventCache.TryGetValue(eventKey, out ScriptHandlerWorker.EVENTS assignedEventId))
            {
                return assignedEventId;
            }   

            //map to the sim event
            if (simconnect != null)
            {
                // With no connection the mapping is skipped but the name is still cached, so a
                // later call with a live connection returns early without mapping it.
                simconnect.MapClientEventToSimEvent(eventId, eventKey);
            }


            //cache the event assignment
            eventCache.Add(eventKey, eventId);
            return eventId;
        }

        public ScriptHandlerWorker.EVENTS GetEvent(string eventKey)
        {
            if (eventCache.TryGetValue(eventKey, out ScriptHandlerWorker.EVENTS assignedEventId))
            {
                return assignedEventId;
            }
            return ScriptHandlerWorker.EVENTS.NO_EVENT;
        }

        public static EventAssignmentCache Instance
        {
            get
            {
                // The single instance is created on the first read of Instance.
                if (_instance == null)
                {
                    _instance = new EventAssignmentCache();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only the dictionary is emptied, so later BindEvent calls send names to SimConnect again.
        /// </summary>
        public void ClearCache()
        {
            eventCache.Clear();
        }
    }
}
