/*
 * Builds seven flight-control axes (ailerons, elevator, cyclic lateral and longitudinal, rudder,
 * throttle, spoilers) as GlobalAxis objects and binds each one to a SimConnectWrapper. The two
 * BindAllAxis overloads do the same work for different targets. One names key events with a -16383
 * to 16383 range and takes MainWindow.EVENTS ids. The other names DataRef paths with ratio ranges
 * and takes MainWindow.DEFINITIONS ids. Every axis goes through the same steps in the same order:
 * construct, InitializeValueStack, Bind, then set CurrentValue, and each call replaces all seven
 * fields.
 */
using SharpDX.DirectInput;
using TormeLia;


namespace TormeLia.SimConnectDefinitions
{
    public class MouseAxis
    {
        /// <summary>
        /// These fields stay null until one of the BindAllAxis overloads runs, and calling either
        /// overload again discards the earlier objects.
        /// </summary>
        public GlobalAxis ailerons;
        public GlobalAxis elevator;
        public GlobalAxis cyclicLateral;
        public GlobalAxis cyclicLonginal;
        public GlobalAxis rudder;
        public GlobalAxis throttle;
        public GlobalAxis spoilers;
        /// <summary>
        /// Hands out ids in sequence from currentEventId, one per axis, and returns the next unused
        /// id so the caller can keep numbering from there. For example, with currentEventId = E,
        /// ailerons is bound with E and elevator with E+1, and so on until spoilers gets E+6; the
        /// method then returns E+7.
        /// </summary>
        public MainWindow.EVENTS BindAllAxis(SimConnectWrapper Sim, MainWindow.EVENTS currentEventId)
        {

            var retVal = currentEventId;
            ailerons = new GlobalAxis(new FlightSimAxis("Aileron", "AXIS_AILERONS_SET", -16383, 16383), "",System.Guid.Empty,"",-1, -1,-1,null,1);
            ailerons.InitializeValueStack();
            // retVal++ passes the current id to Bind and only then advances it, so no two axes
            // share an id.
            ailerons.assignedAxis.Bind(Sim, retVal++);
            // The four stick and rudder axes start at 32767, while throttle and spoilers below
            // start at 0.
            ailerons.CurrentValue = 32767;

            elevator = new GlobalAxis(new FlightSimAxis("Elevator", "AXIS_ELEVATOR_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            elevator.InitializeValueStack();
            elevator.assignedAxis.Bind(Sim, retVal++);
            elevator.CurrentValue = 32767;

            cyclicLateral = new GlobalAxis(new FlightSimAxis("Cyclic Lat", "AXIS_CYCLIC_LATERAL_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            cyclicLateral.InitializeValueStack();
            cyclicLateral.assignedAxis.Bind(Sim, retVal++);
            cyclicLateral.CurrentValue = 32767;

            cyclicLonginal = new GlobalAxis(new FlightSimAxis("Cyclic Lon", "AXIS_CYCLIC_LONGITUDINAL_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            cyclicLonginal.InitializeValueStack();
            cyclicLonginal.assignedAxis.Bind(Sim, retVal++);
            cyclicLonginal.CurrentValue = 32767;

            rudder = new GlobalAxis(new FlightSimAxis("Rudder", "AXIS_RUDDER_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            rudder.InitializeValueStack();
            rudder.assignedAxis.Bind(Sim, retVal++);
            rudder.CurrentValue = 32767;

            throttle = new GlobalAxis(new FlightSimAxis("Throttle", "AXIS_THROTTLE_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            throttle.InitializeValueStack();
            throttle.assignedAxis.Bind(Sim, retVal++);
            throttle.CurrentValue = 0;

            spoilers = new GlobalAxis(new FlightSimAxis("Spoilers", "AXIS_SPOILER_SET", -16383, 16383), "", System.Guid.Empty, "", -1, -1, -1, null, 1);
            spoilers.InitializeValueStack();
            spoilers.assignedAxis.Bind(Sim, retVal++);
            spoilers.CurrentValue = 0;

            return retVal;
        }
        /// <summary>
        /// Runs the same sequence as the event overload but is chosen by the DEFINITIONS id type.
        /// Each axis names a DataRef path instead of an event, so seven definition ids are used and
        /// currentDefId + 7 is returned.
        /// </summary>
        public MainWindow.DEFINITIONS BindAllAxis(SimConnectWrapper Sim, MainWindow.DEFINITIONS currentDefId)
        {

            var retVal = currentDefId;
            ailerons = new GlobalAxis(new FlightSimAxis("Aileron", "sim/cockpit2/controls/yoke_roll_ratio", "DataRef", -1.0, 1.0), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            ailerons.InitializeValueStack();
            ailerons.assignedAxis.Bind(Sim, retVal++);
            ailerons.CurrentValue = 32767;

            elevator = new GlobalAxis(new FlightSimAxis("Elevator", "sim/cockpit2/controls/yoke_pitch_ratio", "DataRef", -1.0, 1.0), "", System.Guid.Empty, "", -1, -1, -1, null, 1);
            elevator.InitializeValueStack();
            elevator.assignedAxis.Bind(Sim, retVal++);
            elevator.CurrentValue = 32767;

            cyclicLateral = new GlobalAxis(new FlightSimAxis("Cyclic Lat", "sim/aircraft/vtolcontrols/acf_cyclic_ailn", "DataRef", -1.0, 1.0), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            cyclicLateral.InitializeValueStack();
            cyclicLateral.assignedAxis.Bind(Sim, retVal++);
            cyclicLateral.CurrentValue = 32767;

            cyclicLonginal = new GlobalAxis(new FlightSimAxis("Cyclic Lon", "sim/aircraft/vtolcontrols/acf_cyclic_elev", "DataRef", -1.0, 1.0), "", System.Guid.Empty, "", -1, -1, -1, null,1);
            cyclicLonginal.InitializeValueStack();
            cyclicLonginal.assignedAxis.Bind(Sim, retVal++);
            cyclicLonginal.CurrentValue = 32767;

            rudder = new GlobalAxis(new FlightSimAxis("Rudder", "sim/cockpit2/controls/yoke_heading_ratio", "DataRef", -1.0, 1.0), "", System.Guid.Empty, "", -1, -1, -1, null, 1);
            rudder.InitializeValueStack();
            rudder.assignedAxis.Bind(Sim, retVal++);
            rudder.CurrentValue = 32767;

            // Throttle and spoilers use a 0 to 1 range here while the other five use -1 to 1, yet
            // the starting CurrentValue values are the same 32767 and 0 as in the event overload.
            throttle = new GlobalAxis(new FlightSimAxis("Throttle", "sim/cockpit2/engine/actuators/throttle_ratio_all", "DataRef", 0, 1), "", System.Guid.Empty, "", -1, -1, -1, null, 1);
            throttle.InitializeValueStack();
            throttle.assignedAxis.Bind(Sim, retVal++);
            throttle.CurrentValue = 0;

            spoilers = new GlobalAxis(new FlightSimAxis("Spoilers", "sim/cockpit2/controls/speedbrake_ratio", "DataRef", 0, 1), "", System.Guid.Empty, "", -1, -1, -1, null, 1);
            spoilers.InitializeValueStack();
            spoilers.assignedAxis.Bind(Sim, retVal++);
            spoilers.CurrentValue = 0;

            return retVal;
        }

    }
}
