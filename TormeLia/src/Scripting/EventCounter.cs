/*
 * Counts repeated occurrences of one event and keeps its latest value. Construction records the
 * first occurrence, and each Count call adds one, stores the new value and raises PropertyChanged.
 * The constructor used picks one of two formats: type 0 carries an id, and type 1 marks an input
 * event with no id. IgnoreKey and ToString build text in the format that matches the type. Two
 * counters are equal when their keys match.
 */
using System;
using System.ComponentModel;

namespace TormeLia.Scripting
{
    public class EventCounter : IEquatable<EventCounter>, INotifyPropertyChanged
    {
        private string eventId;
        private string eventKey;
        private string eventValue;
        private int type;
        /// <summary>
        /// Starts at 1 because construction records the first occurrence, so after two Count calls
        /// Counter reads 3.
        /// </summary>
        private int eventCount = 1;

        public EventCounter(string eventId, string eventKey, string eventValue)
        {
            this.eventId = eventId;
            this.eventKey = eventKey;
            this.eventValue = eventValue;
            this.type = 0;
        }

        public EventCounter(string inputEvent, string eventValue)
        {
            this.eventKey = inputEvent;
            this.eventValue = eventValue;
            // eventId stays null here, so every string builder must take the type 1 branch, which
            // never reads it.
            this.type = 1;
        }

        public bool Equals(EventCounter other)
        {
            // Only the key is compared, ignoring id, value, type and count; a null eventKey or a
            // null other throws.
            return eventKey.Equals(other.eventKey);
        }

        public void Count(string newVal)
        {
            eventCount++;
            eventValue = newVal;
            // Listeners get the name "all" rather than Counter or ScriptString, so handlers that
            // filter by property name must accept it.
            NotifyPropertyChanged("all");
        }

        public string Key
        {
            get
            {
                return eventKey;
            }
        }

        public int Counter
        {
            get
            {
                return eventCount;
            }
        }

        public string ScriptString
        {
            get
            {
                // Always uses the ">K:" form, even for type 1 counters.
                return eventValue + " (>K:" + eventKey + ")";
            }
        }

        #region Ignore
        public string IgnoreKey()
        {
            if (this.type == 1)
            {
                // For example, key "A" and value "v" give "[A]: v (>IE:A)".
                return "[" + eventKey + "]: " + eventValue + " (>IE:" + eventKey + ")";
            }
            else
            {
                return "[#" + eventId + "]: " + eventValue + " (>K:" + eventKey + ")";
            }

        }
        #endregion


        #region Display
        public override string ToString()
        {
            if (this.type == 1)
            {
                // This is IgnoreKey's text with the count and a colon in front, for example "3:
                // [A]: v (>IE:A)".
                return eventCount + ": [" + eventKey + "]: " + eventValue + " (>IE:" + eventKey + ")";
            }
            else
            {
                return eventCount + ": [#" + eventId + "]: " + eventValue + " (>K:" + eventKey + ")";
            }
        }
        #endregion

        #region Observer
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
