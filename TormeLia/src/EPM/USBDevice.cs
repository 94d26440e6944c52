/*
 * Holds one device's label, its EPM flag as read at load time, and the writable registry key that
 * Apply writes to.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TormeLia.EPM
{
	public class USBDevice
	{
		public string DisplayString;
		public bool EPMEnabled;
		public RegistryKey rk;

		public USBDevice(RegistryKey rk, string dispStr)
		{
			this.rk = rk;
			this.DisplayString = dispStr;

		}
	}
}
