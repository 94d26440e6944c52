/*
 * Describes one simulator variable (prefix, name, unit, group, description, settable flag) that
 * can be registered with SimConnect as a single FLOAT64 data definition and cleared again. Bind
 * stores the definition id it used, and Unbind clears that stored id, so Unbind only clears the
 * right definition after Bind. Sorting and equality go by SimulatorVariableName alone.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Xml.Serialization;

namespace TormeLia.SimConnectDefinitions {
    public class FlightSimVariable : IComparable<FlightSimVariable>, IEquatable<FlightSimVariable> {
        public string Group;
        public string Header;
        public string Description;
        public string SimulatorVariableName;
        public string SimulatorVariableUnit;
        public string Settable;  // Y if the variable can be set

        /// <summary>
        /// XmlIgnore keeps this enum wrapper out of XML output, and the private int behind it is
        /// not written by XmlSerializer either, so a bound definition is not part of saved data.
        /// </summary>
        [XmlIgnore]
        public MainWindow.DEFINITIONS attachedDefinition { get { return (MainWindow.DEFINITIONS)definition; } set { definition = (int)value; } }
        // Held as int so the variable (and the profile holding it) loads without the WPF assemblies, as under Mono in the tests.
        private int definition;

        public FlightSimVariable() {
        }

        /// <summary>
        /// Variables made with this overload always get the "A:" prefix; the six-argument overload
        /// takes the prefix from the caller, for example "L:" from the CSV import.
        /// </summary>
        public FlightSimVariable(string group, string simulatorVariableName, string simulatorVariableUnit, string description, string settable) {
            Header = "A:";
            Group = group;
            Description = description;
            SimulatorVariableName = simulatorVariableName;
            SimulatorVariableUnit = simulatorVariableUnit;
            Settable = settable;
        }

        public FlightSimVariable(string group, string header, string simulatorVariableName, string simulatorVariableUnit, string description, string settable) {
            Header = header;
            Group = group;
            Description = description;
            SimulatorVariableName = simulatorVariableName;
            SimulatorVariableUnit = simulatorVariableUnit;
            Settable = settable;
        }

        /// <summary>
        /// Adds the variable as the only field of the definition, typed FLOAT64 with epsilon 0,
        /// then registers axisValueStruct as the layout that data for this definition is read into.
        /// </summary>
        public void Bind(SimConnect simconnect, MainWindow.DEFINITIONS defToBind) {
            attachedDefinition = defToBind;
            simconnect.AddToDataDefinition(defToBind, SimulatorVariableName, SimulatorVariableUnit, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
            simconnect.RegisterDataDefineStruct<MainWindow.axisValueStruct>(defToBind);
        }

        public void Unbind(SimConnect simconnect) {
            simconnect.ClearDataDefinition(attachedDefinition);
        }

        public override string ToString() {
            return SimulatorVariableName + " (" + Description + ")";
        }

        /// <summary>
        /// Ordering ignores the Header prefix, so "A:X" and "L:X" sort as equal.
        /// </summary>
        public int CompareTo(FlightSimVariable other) {
            return SimulatorVariableName.CompareTo(other.SimulatorVariableName);
        }

        /// <summary>
        /// Two variables with the same name but different prefixes or units count as equal.
        /// List.Remove and Contains use this.
        /// </summary>
        public bool Equals(FlightSimVariable other) {
            return SimulatorVariableName.Equals(other.SimulatorVariableName);
        }
    }
}
