/*
 * Lists the USB devices in the 32-bit registry view under HKLM\SYSTEM\CurrentControlSet\Enum\USB
 * that carry an EnhancedPowerManagementEnabled value, one checkbox row per device. The registry is
 * scanned when the window loads. A device takes its label from the supplied dictionary when its
 * VID subkey name is found there; otherwise the label is FriendlyName, or DeviceDesc with the VID
 * and PID added. Apply writes every checkbox state back to its device's registry key and closes
 * the window. SettingsChanged is raised on close only after Apply.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;

namespace TormeLia.EPM
{
	/// <summary>
	/// Interaction logic for EPMManager.xaml
	/// </summary>
	public partial class EPMManager : Window
	{
		RegistryKey usbDevices;
		/// <summary>
		/// Keyed by the exact subkey name under Enum\USB; a hit supplies the device label directly.
		/// </summary>
		Dictionary<string, string> deviceNames;
		public event EventHandler SettingsChanged;
		/// <summary>
		/// Set only by Apply, so closing through Cancel or the window frame raises no
		/// SettingsChanged.
		/// </summary>
		bool changed = false;
		public EPMManager(Dictionary<string, string> dn)
		{
			InitializeComponent();
			Topmost = Definitions.Instance.BringToFront;
			this.deviceNames = dn;
			this.Loaded += EPMManager_Loaded;
			this.Closed += EPMManager_Closed;
		}

		private void EPMManager_Closed(object sender, EventArgs e)
		{
			if (changed)
			{
				SettingsChanged?.Invoke(this, e);
			}

		}

		private void EPMManager_Loaded(object sender, RoutedEventArgs e)
		{
			List<USBdeviceControl> usbDeviceControls = new List<USBdeviceControl>();
			RegistryKey localMachineHive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			usbDevices = localMachineHive.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB");
			// If the USB key cannot be opened, the panel stays empty.
			if (usbDevices != null)
			{
				foreach (string usbDevKey in usbDevices.GetSubKeyNames())
				{
					// Only subkeys whose name begins with "VID" are examined; all other entries
					// are skipped.
					if (usbDevKey.StartsWith("VID"))
					{
						RegistryKey keyKey = usbDevices.OpenSubKey(usbDevKey);
						// Each child of the VID key is searched on its own, so one VID entry can
						// yield several rows.
						foreach (string keyKeyStr in keyKey.GetSubKeyNames())
						{
							RegistryKey epmDevKey = HandleVIDrecursive(keyKey.OpenSubKey(keyKeyStr));
							if (epmDevKey != null)
							{
								// Named devices go into the panel at once; unnamed ones are
								// collected and appended after the scan, so named devices are
								// listed first.
								if (deviceNames.TryGetValue(usbDevKey, out string nm))
								{
									USBDevice usbDev = new USBDevice(epmDevKey, nm);
									object o = epmDevKey.GetValue("EnhancedPowerManagementEnabled");
									if (o != null)
									{
										// The stored value is parsed from its string form; 1 means
										// on, and any other number shows as off.
										int val = Int32.Parse(o.ToString());
										//0 means "off", 1 means "on"
										usbDev.EPMEnabled = val == 1;
										USBdeviceControl udc = new USBdeviceControl(usbDev);
										devicesPanel.Children.Add(udc);
									}
								}
								else
								{
									string[] usbids = usbDevKey.Replace("_", "").Split('&');
									// The name search starts at the VID key, not the instance key,
									// so all instances under one VID take the same name.
									string fn = GetFnRecursive(keyKey);
									if (fn == null)
									{
										fn = GetDescRecursive(keyKey);
										if (fn != null)
										{
											// Only the text after the last ';' is kept; a
											// description without ';' stays whole.
											string[] tmp = fn.Split(';');
											fn = tmp[tmp.Length - 1];
										}
										else
										{
											fn = "";
										}
										// The VID/PID suffix is added only when no FriendlyName
										// was found.
										fn = fn + " (" + usbids[0].Replace("VID", "VID:") + " " + usbids[1].Replace("PID", "PID:") + ")";
									}
									USBDevice usbDev = new USBDevice(epmDevKey, fn);
									object o = epmDevKey.GetValue("EnhancedPowerManagementEnabled");
									if (o != null)
									{
										int val = Int32.Parse(o.ToString());
										usbDev.EPMEnabled = val == 1;
										USBdeviceControl udc = new USBdeviceControl(usbDev);
										usbDeviceControls.Add(udc);
									}
								}
							}
						}
					}

				}
				foreach (USBdeviceControl udc in usbDeviceControls)
				{
					devicesPanel.Children.Add(udc);

				}
			}
		}
		/// <summary>
		/// Returns the first subkey in the tree holding the EPM value. It searches depth-first; when
		/// a branch holds no match or throws, the next sibling is tried. The returned key is opened
		/// writable so Apply can set the value.
		/// </summary>
		private RegistryKey HandleVIDrecursive(RegistryKey masterKey)
		{
			foreach (string keyStr in masterKey.GetSubKeyNames())
			{
				try
				{
					// Opened writable; if that throws, for example on access denied, the catch
					// moves on to the next sibling.
					RegistryKey currentKey = masterKey.OpenSubKey(keyStr, true);
					if (currentKey.GetValue("EnhancedPowerManagementEnabled") != null)
					{
						//found the value, return the key
						return currentKey;
					}
					else
					{
						//recursive call to find value in subkeys
						RegistryKey found = HandleVIDrecursive(masterKey.OpenSubKey(keyStr));
						// A null result means this branch has no match, so the loop goes on to the
						// next sibling.
						if (found != null)
						{
							return found;
						}
					}
				}
				catch { continue; }
			}
			return null;
		}
		/// <summary>
		/// First-branch search, for DeviceDesc.
		/// </summary>
		private string GetDescRecursive(RegistryKey masterKey)
		{
			// The first child that opens decides the result, because its branch is returned even
			// when it yields null; only an exception moves on to a later sibling.
			foreach (string keyStr in masterKey.GetSubKeyNames())
			{
				try
				{
					object o = masterKey.OpenSubKey(keyStr, true).GetValue("DeviceDesc");
					if (o != null)
					{
						return o.ToString();
					}
					else
					{
						return GetDescRecursive(masterKey.OpenSubKey(keyStr));
					}
				}
				catch { continue; }
			}
			return null;
		}
		/// <summary>
		/// Same first-branch search as GetDescRecursive, reading FriendlyName instead.
		/// </summary>
		private string GetFnRecursive(RegistryKey masterKey)
		{
			foreach (string keyStr in masterKey.GetSubKeyNames())
			{
				try
				{
					object o = masterKey.OpenSubKey(keyStr, true).GetValue("FriendlyName");
					if (o != null)
					{
						return o.ToString();
					}
					else
					{
						return GetFnRecursive(masterKey.OpenSubKey(keyStr));
					}
				}
				catch { continue; }
			}
			return null;
		}

		private void BCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void BApply_Click(object sender, RoutedEventArgs e)
		{
			// Every row in the panel is written, whether or not its checkbox was changed.
			foreach (UIElement ue in devicesPanel.Children)
			{
				if (ue is USBdeviceControl usd)
				{
					int newVal = usd.cbEPMOn.IsChecked.Value ? 1 : 0;
					try
					{
						// A failed write is ignored, and that device keeps its old registry value.
						usd.device.rk.SetValue("EnhancedPowerManagementEnabled", newVal);
					}
					catch { }
				}
			}
			// Set even if every write failed, so subscribers are still notified.
			changed = true;
			this.Close();
		}
	}
}
