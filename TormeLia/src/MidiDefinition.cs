/*
 * Shared enumerations for input, output, simulator and voice settings. None assign explicit
 * values, so each member's number is its position from zero, e.g. BUTTON_TYPE.NONE is 5 and
 * SIMULATOR.MSFS is 8; reordering members would change the integers any stored or compared value
 * relies on.
 */
namespace TormeLia
{
	public enum OUTPUT_TYPE { FLOAT, INT };

	public enum AXIS_TYPE { JOYSTICK, MIDI };

	public enum BUTTON_TYPE { KEYBOARD, JOYSTICK, MIDI, VOICE, HOTKEY, NONE, EVENT, UNKNOWN };

	public enum BUTTON_ACTION { DOWN, UP };

	public enum AAO_MODULES { SCRIPT_HANDLER, WEB_API, SAITEK_PANEL_HANDLER };

	public enum MidiEncoderType { NONE, CLICK, TURN_LEFT, TURN_RIGHT, WEBAPI_DO_NOT_USE, MOUSE_CLICK, MOUSE_WHEEL_UP, MOUSE_WHEEL_DOWN };

    public enum MidiEventType {SYSEX, NOTE_CC, MOUSE};

	public enum SIMULATOR { FSX, FSX_SE, P3D_V1, P3D_V2, P3D_V3, P3D_V4, P3D_V5, P3D_V6, MSFS, XPLANE };

	public enum VOICE_REC_ENGINE { WINDOWS, AZURE, CORTANA };

	public enum TRIGGER_DIRECTION { NONE, BOTH, UP, DOWN }

	public enum TRIGGER_REPEAT { NONE, SLOW, MEDIUM, FAST, PROGRESSIVE }

	public enum MOUSE_YOKE_TRIM { EVENT, BUTTON }

	public enum MOUSE_YOKE_CURSOR { DEFAULT, HIDDEN, CROSS }

	public enum TCASRES { NONE, TA, RA }

	public enum COOP_MODE { DEFAULT, EXCLUSIVE, BACKGROUND }

	public enum FILTER_SOURCE { VARIABLETREE, EVENTTREE, AAOCMDTREE, RPNCMDTREE }
}
