/*
 * Tells a ViGEm axis apart from a slider.
 */
namespace TormeLia.ViGEmSdk
{
	public enum VIGEM_AXIS_TYPE
	{
		AXIS,
		SLIDER
	}
}
