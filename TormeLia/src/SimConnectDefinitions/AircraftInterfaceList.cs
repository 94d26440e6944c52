/*
 * Builds one shared catalogue of simulator events and variables for several aircraft add-ons,
 * keeps it in flat lists, and derives grouped views from them. Reset fills the flat lists from
 * per-aircraft event list classes, reflected data structs, a fixed set of mouse entries and the
 * SDK modules in Definitions. It then calls SortLists, which sorts the flat lists and rebuilds the
 * grouped lists from them. IsEvent looks up event names in the flat event list.
 */
using System;
using System.Collections.Generic;
using TormeLia.PMDG;
using TormeLia.LeonardoSH;
using TormeLia.TFDi;

namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// Stores a consolidated list of supported Sim Events and Variables for supported aircraft in this class.
    /// </summary>
    public class AircraftInterfaceList
    {
        /// <summary>
        /// Created on first read of Instance. Every caller then shares this object and its lists.
        /// </summary>
        private static AircraftInterfaceList instance;

        /// <summary>
        /// The flat lists are the source data. groupedEvents and groupedVars are rebuilt from them
        /// only by SortLists, so call SortLists again after changing a flat list directly.
        /// </summary>
        public List<FlightSimEvent> simEvents=new List<FlightSimEvent>();
        public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();
        public List<FlightSimVariable> simVars = new List<FlightSimVariable>();
        public List<FlightSimVariableGroup> groupedVars = new List<FlightSimVariableGroup>();

        /// <summary>
        /// Private, so Instance is the only way in. Running Reset here means the lists are already
        /// filled on first access.
        /// </summary>
        private AircraftInterfaceList()
        {
            Reset();
        }

        /// <summary>
        /// The first read builds the catalogue, and that build reads
        /// Definitions.Instance.acSdkModulesDb, so those definitions must be loadable by then.
        /// </summary>
        public static AircraftInterfaceList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AircraftInterfaceList();
                }
                return instance;
            }
        }

        /// <summary>
        /// Clears all existing definitions and rebuild using new definitions.
        /// </summary>
        public void Reset()
        {
            // Clearing first lets Reset be called again without adding every entry a second time.
            simEvents.Clear();
            groupedEvents.Clear();
            simVars.Clear();
            groupedVars.Clear();

            // PMDG 737 and 777
            AddFieldsFromStruct(new Pmdg737MSFSEventList.PMDG_Datastruct(), "PMDG737MSFS", "PMDG:");
            AddFieldsFromStruct(new Pmdg777MSFSEventList.PMDG_Datastruct(), "PMDG777MSFS", "PMDG:");
            Pmdg737MSFSEventList pmdg = new Pmdg737MSFSEventList();
            this.simEvents.AddRange(pmdg.simEvents);

            Pmdg777MSFSEventList pmdg777 = new Pmdg777MSFSEventList();
            this.simEvents.AddRange(pmdg777.simEvents);

            //  Leonardo Sim
            LshMDMSFSEventList lsh = new LshMDMSFSEventList();
            this.simEvents.AddRange(lsh.simEvents);
            this.simVars.AddRange(lsh.simVars);

            //  TFDi
            TFDiMD11MSFSEventList tfdi = new TFDiMD11MSFSEventList();
            this.simEvents.AddRange(tfdi.simEvents);
            this.simVars.AddRange(tfdi.simVars);

            // PMDG Mouse
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "2147483648", "MOUSE_RIGHTSINGLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "1073741824", "MOUSE_MIDDLESINGLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "536870912", "MOUSE_LEFTSINGLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "268435456", "MOUSE_RIGHTDOUBLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "134217728", "MOUSE_MIDDLEDOUBLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "67108864", "MOUSE_LEFTDOUBLE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "33554432", "MOUSE_RIGHTDRAG (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "16777216", "MOUSE_MIDDLEDRAG (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "8388608", "MOUSE_LEFTDRAG (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "4194304", "MOUSE_MOVE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "2097152", "MOUSE_DOWN_REPEAT (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "524288", "MOUSE_RIGHTRELEASE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "262144", "MOUSE_MIDDLERELEASE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "131072", "MOUSE_LEFTRELEASE (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "65536", "MOUSE_WHEEL_FLIP (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "32768", "MOUSE_WHEEL_SKIP (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "16384", "MOUSE_WHEEL_UP (RPN script)", false));
            this.simEvents.Add(new FlightSimEvent("PMDG Mouse", "8192", "MOUSE_WHEEL_DOWN (RPN script)", false));

            // Each module's events and variables are copied as new objects that carry the module's
            // ModuleId. Variables also get "Y" as their last argument.
            foreach(AircraftInterfaces.AircraftSdkModule module in Definitions.Instance.acSdkModulesDb.Modules) {
                foreach(FlightSimEvent e in module.Events) {
                    simEvents.Add(new FlightSimEvent(module.ModuleId, e.SimulatorEventName, e.Description));
                }
                foreach(FlightSimVariable v in module.Variables) {
                    simVars.Add(new FlightSimVariable(module.ModuleId, v.SimulatorVariableName, v.SimulatorVariableUnit, v.Description, "Y"));
                }

            }


            // Sort final lists
            SortLists();
        }

        /// <summary>
        /// Sorts Sim Events and Variables based on Event/Var Name.
        /// </summary>
        public void SortLists()
        {
            // Sorting before grouping means each group fills in the sorted order. List.Sort uses
            // the default comparison of FlightSimEvent.
            simEvents.Sort();

            // Rebuild grouped
            groupedEvents.Clear();

            foreach (var simEvent in simEvents)
            {
                bool found = false;
                // The scan does not stop at a match, but a group is only created when none is
                // found, so labels stay unique and each event lands in exactly one group. For
                // example, groups A, B, A give two groups, with A holding two events.
                foreach (var group in groupedEvents)
                {
                    // string.Equals is case-sensitive, so "PMDG" and "pmdg" would become separate
                    // groups.
                    if (group.Label.Equals(simEvent.Group))
                    {
                        found = true;
                        group.events.Add(simEvent);
                    }
                }
                if (!found)
                {
                    FlightSimEventGroup newGroup = new FlightSimEventGroup(simEvent.Group);
                    newGroup.events.Add(simEvent);
                    groupedEvents.Add(newGroup);
                }
            }
            // The groups are ordered first, then the events inside each group.
            groupedEvents.Sort();
            foreach (FlightSimEventGroup group in groupedEvents)
            {
                group.events.Sort();
            }


            simVars.Sort();

            // Rebuild grouped vars                       
            groupedVars.Clear();

            // Same grouping as for events. Members are not re-sorted per group, but they are
            // appended in the already sorted order of simVars.
            foreach (var simVar in simVars)
            {
                bool found = false;
                foreach (var group in groupedVars)
                {
                    if (group.Label.Equals(simVar.Group))
                    {
                        found = true;
                        group.variables.Add(simVar);

                    }
                }
                if (!found)
                {
                    FlightSimVariableGroup newGroup = new FlightSimVariableGroup(simVar.Group);
                    newGroup.variables.Add(simVar);
                    groupedVars.Add(newGroup);
                }
            }

            groupedVars.Sort();
        }

        /// <summary>
        /// Checks the loaded list of Sim Events for the given string, ignoring case. Returns true if an event using the stored name is found, 
        /// false otherwise.
        /// </summary>
        public bool IsEvent(string evtStr)
        {
            // This is a linear scan that lowercases both sides, so "Ab" matches "aB". On an empty
            // list it returns false without touching evtStr. Otherwise a null evtStr throws a
            // NullReferenceException at ToLower.
            foreach(FlightSimEvent evt in simEvents)
            {
                if(evt.SimulatorEventName.ToLower().Equals(evtStr.ToLower()))
                {                 
                    return true;
                }
            }
            return false;
        }

        private void AddFieldsFromStruct(object chk, string header, string fsname)
        {
            // GetFields() with no arguments returns the public fields. Each one adds a variable
            // carrying the field's name and its CLR type name, such as Boolean, with empty strings
            // in two other slots.
            foreach(System.Reflection.FieldInfo f in chk.GetType().GetFields())
            {
                this.simVars.Add(new FlightSimVariable(header, fsname, f.Name, "", f.FieldType.Name, ""));

            }

        }



    }
}
