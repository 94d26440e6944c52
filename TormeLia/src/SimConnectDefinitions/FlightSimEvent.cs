/*
 * Describes one entry of the simulator event list, a simulator event, an internally handled event
 * or an RPN script, with its group, description, value settings and bound SimConnect event id.
 * Constructors fill in defaults, Bind maps the name to an id through the shared event cache,
 * ToString and DisplayString format the name with a type prefix, and CompareTo and Equals define
 * sorting and lookup by name.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SimConnectDefinitions
{
    public class FlightSimEvent : IComparable<FlightSimEvent>, IEquatable<FlightSimEvent>
    {
        public string Group;
        public string Description;
        public string SimulatorEventName;
        public Int64 MinValue;
        public Int64 MaxValue;
        /// <summary>
        /// Value sent with the event; DisplayString shows it only when it is above 1 or below 0.
        /// </summary>
        public Int64 ValueToSet;
        public Int32 RollMultiplier;
        /// <summary>
        /// Events with this flag are never bound to SimConnect.
        /// </summary>
        public bool IsAaoVirtualEvent; //Indicate if this is a simulator event or AAO implemented one
        public FS_EVENT_TYPE type;
        /// <summary>
        /// Shown after the name in DisplayString when above zero.
        /// </summary>
        public UInt32 Index = 0;

        [XmlIgnore()]
        public MainWindow.EVENTS attachedEvent { get { return (MainWindow.EVENTS)simEvent; } set { simEvent = (int)value; } }
        // Held as int so the event (and the profile holding it) loads without the WPF assemblies, as under Mono in the tests.
        private int simEvent;

        public FlightSimEvent()
        {

        }

        public FlightSimEvent(string group, string simulatorEventName, string description, int minValue, int maxValue)
        {
            Description = description;
            Group = group;
            SimulatorEventName = simulatorEventName;
            MinValue = minValue;
            MaxValue = maxValue;
            ValueToSet = 0;
            RollMultiplier = 1;
            type = FS_EVENT_TYPE.SINGLE;
        }

        public FlightSimEvent(string group, string simulatorEventName, string description, FS_EVENT_TYPE type)
        {
            Description = description;
            Group = group;
            SimulatorEventName = simulatorEventName;
            IsAaoVirtualEvent = false;
            ValueToSet = 0;
            RollMultiplier = 1;
            this.type = type;
        }

        public FlightSimEvent(string group, string simulatorEventName, string description, bool isAaoVirtualEvent)
        {
            Description = description;
            Group = group;
            SimulatorEventName = simulatorEventName;
            IsAaoVirtualEvent = isAaoVirtualEvent;
            ValueToSet = 0;
            RollMultiplier = 1;
            type = FS_EVENT_TYPE.SINGLE;
        }

        public FlightSimEvent(string group, string simulatorEventName, string description)
        {
            Description = description;
            Group = group;
            SimulatorEventName = simulatorEventName;
            ValueToSet = 0;
            RollMultiplier = 1;
            type = FS_EVENT_TYPE.SINGLE;
        }

        /// <summary>
        /// Builds a numeric name: id 66 becomes "#00066"; names that start with "#" sort by
        /// Description.
        /// </summary>
        public FlightSimEvent(string group, int simulatorEventId, string description)
        {
            Description = description;
            Group = group;
            SimulatorEventName = "#" + simulatorEventId.ToString("D5");
            ValueToSet = 0;
            RollMultiplier = 1;
            type = FS_EVENT_TYPE.SINGLE;
        }

        public FlightSimEvent(Scripting.Script scr)
        {
            // Changes the passed script as well: an empty group is set to "Scripts" on it before
            // being copied.
            if (scr.group == null || scr.group.Length == 0)
                scr.group = "Scripts"; //Place in Scripts
            Group = scr.group;
            SimulatorEventName = scr.scriptId;
            Description = "RPN";
            RollMultiplier = 1;
            type = FS_EVENT_TYPE.SCRIPT;
        }

        public void Bind(SimConnectWrapper Sim, MainWindow.EVENTS eventToBind)
        {
            // Offline or virtual events are left unbound and keep their current id.
            if (IsAaoVirtualEvent || Sim is SimConnectWrapperOffline)
                return;

            attachedEvent = EventAssignmentCache.Instance.BindEvent(Sim.Connect, SimulatorEventName, eventToBind);

            //Only register for notification in case this is a new assignment
            if (attachedEvent == eventToBind)
            {
                Sim.Connect.AddClientEventToNotificationGroup(MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP, attachedEvent, /* maskable = */ false);
            }
        }

        public void Unbind(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect)
        {
            if (IsAaoVirtualEvent)
                return;
        }

        public void UnHook(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect)
        {
            if (IsAaoVirtualEvent)
                return;
        }

        /// <summary>
        /// Prefixes the name by type ("H:", "B:", "L:" for both LVAR kinds, "script:") and adds the
        /// description in parentheses; other types get no prefix.
        /// </summary>
        public override string ToString()
        {
            String prefix = "";
            switch (type)
            {
                case FS_EVENT_TYPE.HTML:
                    prefix = "H:";
                    break;
                case FS_EVENT_TYPE.BVAR:
                    prefix = "B:";
                    break;
                case FS_EVENT_TYPE.LVAR:
                case FS_EVENT_TYPE.LVARINT:
                    prefix = "L:";
                    break;
                case FS_EVENT_TYPE.SCRIPT:
                    prefix = "script:";
                    break;
            }
            return prefix + SimulatorEventName + " (" + Description + ")";
        }

        [XmlIgnore()]
        public String DisplayString
        {
            get {
                String prefix = "";
                switch (type)
                {
                    case FS_EVENT_TYPE.HTML:
                        prefix = "H:";
                        break;
                    case FS_EVENT_TYPE.BVAR:
                        prefix = "B:";
                        break;
                    case FS_EVENT_TYPE.LVAR:
                    case FS_EVENT_TYPE.LVARINT:
                        prefix = "L:";
                        break;
                    case FS_EVENT_TYPE.SCRIPT:
                        prefix = "script:";
                        break;
                }
                // Example: an LVAR named "X" with Index 2 and ValueToSet 5 gives "L:X:2 5"; with
                // ValueToSet 0 or 1 the value part is left off.
                return prefix + SimulatorEventName + (Index>0 ? ":" + Index.ToString(): "") + ((ValueToSet > 1 || ValueToSet < 0) ? " " + ValueToSet.ToString() : "");
            }
        }

        /// <summary>
        /// Copies the display and value settings; MinValue, MaxValue and the bound event id are not
        /// copied.
        /// </summary>
        public FlightSimEvent clone()
        {
            return new FlightSimEvent()
            {
                Group = Group,
                Description = Description,
                SimulatorEventName = SimulatorEventName,
                ValueToSet = ValueToSet,
                IsAaoVirtualEvent = IsAaoVirtualEvent,
                type = type,
                RollMultiplier = RollMultiplier,
                Index = Index

            };
        }

        public int CompareTo(FlightSimEvent other)
        {
            // Only when both names start with "#" are events sorted by Description; otherwise the
            // names are compared, which throws on a null name of this event.
            if (SimulatorEventName.StartsWith("#") && other.SimulatorEventName.StartsWith("#"))
            {
                //Sorting for internal events
                return (Description.CompareTo(other.Description));
            }
            else
            {
                return SimulatorEventName.CompareTo(other.SimulatorEventName);
            }
        }

        public bool Equals(FlightSimEvent other)
        {
            // Equality uses only the event name, so two entries with the same name but different
            // type or value compare equal.
            return SimulatorEventName.Equals(other.SimulatorEventName);
        }
    }
}
