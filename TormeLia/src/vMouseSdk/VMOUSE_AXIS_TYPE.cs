/*
 * Names the two virtual mouse axes, X (0) and Y (1).
 */
namespace TormeLia.vMouseSdk
{
	public enum VMOUSE_AXIS_TYPE
	{
		X,
		Y
	}
}
