/*
 * Holds an empty static int-to-string table for EventIdList, plus a type that collects
 * FlightSimVariable entries under a label, with equality, hashing and ordering based only on that
 * label.
 */
using System;
using System.Collections.Generic;

namespace TormeLia.SimConnectDefinitions
{
    public partial class EventIdList
    {

        /// <summary>
        /// Starts empty and is keyed by integer ID.
        /// </summary>
        private static Dictionary<int, string> evtDefs = new Dictionary<int, string>();
    }

    public class FlightSimVariableGroup : IComparable<FlightSimVariableGroup>, IEquatable<FlightSimVariableGroup>
    {
        public String Label;
        /// <summary>
        /// Its contents never affect equality or ordering.
        /// </summary>
        public List<FlightSimVariable> variables;

        public FlightSimVariableGroup(String label)
        {
            this.Label = label;
            this.variables = new List<FlightSimVariable>();
        }

        public override bool Equals(Object obj)
        {
            return obj is FlightSimVariableGroup && this.Label.Equals(((FlightSimVariableGroup)obj).Label);
        }
        public override int GetHashCode()
        {
            // A null label hashes to 0.
            return this.Label != null ? this.Label.GetHashCode() : 0;
        }

        int IComparable<FlightSimVariableGroup>.CompareTo(FlightSimVariableGroup other)
        {
            // This is a culture-sensitive string comparison, so sorted groups follow label order.
            return this.Label.CompareTo(other.Label);
        }

        bool IEquatable<FlightSimVariableGroup>.Equals(FlightSimVariableGroup other)
        {
            return this.Label.Equals(other.Label);
        }
    }
}
