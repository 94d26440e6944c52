using System;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// This is a data class that combines the generic Saitek panel event (ie. DOWN_ACTIVATE) with a Flight Simulator event.....
    /// This combination is then used for assigning flight sim actions to hardware controls.
    /// </summary>
    public class SaitekEvent : IComparable<SaitekEvent>, IEquatable<SaitekEvent>
    {
        //down event is needed for the combobox binding on startup.....
        public SAITEK_EVENTS sevent;
        /// <summary>
        /// Can be null, which Clone and ToString both allow for.
        /// </summary>
        public SaitekFlightSimEvent downEvent;
        public int uVal; //For most cases uVal will be '0', but sometimes using 'direct output' mode we must pass an actual value....

        public SaitekEvent() { } //needed for deserialization

        public SaitekEvent(SAITEK_EVENTS evt, SaitekFlightSimEvent fsEvent)
        {
            sevent = evt;
            downEvent = fsEvent;
        }

        public SaitekEvent(SAITEK_EVENTS evt)
        {
            sevent = evt;
        }

        public SaitekEvent(SAITEK_EVENTS evt, int value)
        {
            sevent = evt;
            uVal = value;
        }
      
        /// <summary>
        /// Ordering and equality look only at the panel event, so two bindings for the same control
        /// compare equal whatever simulator action they carry.
        /// </summary>
        public int CompareTo(SaitekEvent other)
        {
            return sevent.CompareTo(other.sevent);
        }

        /// <summary>
        /// A null downEvent comes back as an empty SaitekFlightSimEvent, so the copy never has a
        /// null action. uVal is not carried into the copy.
        /// </summary>
        public SaitekEvent Clone()
        {   
            if (downEvent != null)
            {
                return new SaitekEvent(sevent, downEvent.clone());
            }
            else
            {
                return new SaitekEvent(sevent, new SaitekFlightSimEvent());
            }
        }

        public override string ToString()
        {
            string simEvtName = "None";
            if(downEvent != null) {
                simEvtName = downEvent.SimulatorEventName;
            }

            // A null action shows as "None", but a null name on an existing action shows as an
            // empty string.
            return sevent.ToString() + " -> " + (simEvtName != null ? simEvtName : ""); //displayed in the list box combo in UI so user can see what's assigned
        }

        //--- IEquatable<> -------
        public bool Equals(SaitekEvent other)
        {
            // Throws if other is null.
            return sevent.Equals(other.sevent);
        }

    } //*** END CLASS ****//-----

} //*** END NAMESPACE ***//-----
