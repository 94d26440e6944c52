/*
 * vJoy helper enums for axis and button kinds; VJOY_HID_USAGES holds the HID usage codes as
 * consecutive values from 0x30 to 0x39.
 */
namespace TormeLia.vJoySdk
{
	public enum VJOY_AXIS_TYPE
	{
		AXIS,
		POV
	}

	public enum VJOY_BUTTON_TYPE
	{
		BUTTON,
		POV
	}

	public enum VJOY_HID_USAGES
	{
		HID_USAGE_X				= 0x30,
		HID_USAGE_Y				= 0x31,
		HID_USAGE_Z				= 0x32,
		HID_USAGE_RX			= 0x33,
		HID_USAGE_RY			= 0x34,
		HID_USAGE_RZ			= 0x35,
		HID_USAGE_SL0			= 0x36,
		HID_USAGE_SL1			= 0x37,
		HID_USAGE_WHL			= 0x38,
		HID_USAGE_POV			= 0x39
	}
}
