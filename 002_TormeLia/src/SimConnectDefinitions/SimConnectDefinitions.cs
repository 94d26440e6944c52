using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// Defines how an event entry is dispatched; the underlying numbers depend on member order.
    /// </summary>
    public enum FS_EVENT_TYPE
    {
        SINGLE,
        SCRIPT,
        HTML,
        LVAR,
        BVAR,
        XPLANE_COMMAND,
        XPLANE_DATAREF,
        INPUT_EVENT,
        RPN,
        LVARINT
    }

    /// <summary>
    /// Role given to mouse input; NONE means no mapping.
    /// </summary>
    public enum MOUSE_ACTION
	{
		NONE,
        YOKE,
        CYCLIC,
        RUDDER,
        THROTTLE,
        SPOILERS
	}

    /// <summary>
    /// Names of the AAO virtual events that are compared by name (FlightSimEvent.SimulatorEventName).
    /// </summary>
    public enum AAO_VIRTUAL_EVENT
    {
        AAO_VOICEREC_ON,
        AAO_VOICEREC_TOGGLE
    }
}
