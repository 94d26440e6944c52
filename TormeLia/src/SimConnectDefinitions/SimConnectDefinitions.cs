/*
 * Enumerations for simulator interaction: FS_EVENT_TYPE classifies a FlightSimEvent as a single
 * simulator event, script, HTML, Lvar or Bvar, X-Plane command or dataref, input event, RPN or
 * integer Lvar. MOUSE_ACTION names the control a mouse drives, and AAO_VIRTUAL_EVENT names the
 * application's own events.
 */
using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia.SimConnectDefinitions
{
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
        /// <summary>
        /// Sits last with implicit value 9, after RPN at 8, so it adds no shift to the earlier
        /// members.
        /// </summary>
        LVARINT
    }

    public enum MOUSE_ACTION
	{
		/// <summary>
		/// NONE is 0, the default of any MOUSE_ACTION field that was never assigned.
		/// </summary>
		NONE,
        YOKE,
        CYCLIC,
        RUDDER,
        THROTTLE,
        SPOILERS
	}

    /// <summary>
    /// Names of the AAO virtual events that are compared by name (FlightSimEvent.SimulatorEventName),
    /// as MainWindow.ProcessAaoVirtualEvent handles them; FlightSimEventList lists them as their own
    /// group. The layer _SET events take the layer number from the event's value.
    /// </summary>
    public enum AAO_VIRTUAL_EVENT
    {
        AAO_VOICEREC_ON,
        AAO_VOICEREC_TOGGLE,
        AAO_VOICEREC_OFF, AAO_VOICEREC_RESET, AAO_VOICEREC_ICON_ON, AAO_VOICEREC_ICON_OFF,
        AAO_BUTTON_LAYER_UP, AAO_BUTTON_LAYER_DOWN, AAO_BUTTON_LAYER_SET,
        AAO_AXIS_LAYER_UP, AAO_AXIS_LAYER_DOWN, AAO_AXIS_LAYER_SET,
        AAO_CL_CHECKED, AAO_CL_STOP, AAO_CL_PAUSE_TOGGLE,
        AAO_MOUSE_YOKE_TOGGLE, AAO_MOUSE_CYCLIC_TOGGLE, AAO_MOUSE_RUDDER_TOGGLE, AAO_MOUSE_THROTTLES_TOGGLE, AAO_MOUSE_SPOILERS_TOGGLE, AAO_MOUSE_CENTER,
        AAO_RECORDING_ON, AAO_RECORDING_OFF, AAO_RECORDING_TOGGLE,
        AAO_HIGH_SENSITIVITY_ON, AAO_HIGH_SENSITIVITY_OFF, AAO_HIGH_SENSITIVITY_TOGGLE,
        AAO_TILLER_ON, AAO_TILLER_OFF, AAO_TILLER_TOGGLE,
        AAO_DICTATION_START, AAO_DICTATION_STOP, AAO_DICTATION_PARSE, AAO_DICTATION_END,
        AAO_NEXT_WEB_LAYOUT, AAO_NEXT_DESK_LAYOUT, AAO_NEXT_DESKWEB_LAYOUT,
        AAO_PREVIOUS_WEB_LAYOUT, AAO_PREVIOUS_DESK_LAYOUT, AAO_PREVIOUS_DESKWEB_LAYOUT,
        AAO_RELOAD_DESK_LAYOUT, AAO_RELOAD_WEB_LAYOUT, AAO_RELOAD_DESKWEB_LAYOUT, AAO_REFRESH_WEB_FIPS,
        AAO_TOGGLE_FIPS, AAO_MINIMIZE_FIPS, AAO_MAXIMIZE_FIPS, AAO_TOGGLE_APPWEBS, AAO_MINIMIZE_APPWEBS, AAO_MAXIMIZE_APPWEBS,
        AAO_EXPORT_BUTTON_LABELS, AAO_EXPORT_AXIS_LABELS,
        AAO_VRI_TOGGLE_PAGE, AAO_VRI_TOGGLE_RADIO
    }
}
