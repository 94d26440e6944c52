/*
 * Holds a labelled list of flight-sim events. Equality and ordering look only at the label, so two
 * groups with the same label are equal whatever events they hold.
 */
using System;
using System.Collections.Generic;

namespace TormeLia.SimConnectDefinitions {
    public class FlightSimEventGroup : IComparable<FlightSimEventGroup>, IEquatable<FlightSimEventGroup> {
        public string Label;
        public List<FlightSimEvent> events;

        public FlightSimEventGroup(string label) {
            Label = label;
            events = new List<FlightSimEvent>();
        }

        #region Comparer
        public override bool Equals(object obj) {
            return (obj is FlightSimEventGroup) && (Label.Equals(((FlightSimEventGroup)obj).Label));
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Orders by string.CompareTo on the labels; a null other, or a group whose Label is null,
        /// throws here.
        /// </summary>
        int IComparable<FlightSimEventGroup>.CompareTo(FlightSimEventGroup other) {
            return Label.CompareTo(other.Label);
        }

        bool IEquatable<FlightSimEventGroup>.Equals(FlightSimEventGroup other) {
            return Label.Equals(other.Label);
        }
        #endregion
    }
}
