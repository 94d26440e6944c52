/*
 * Handles Saitek HID panels and FIP displays for the main window, along with MIDI shutdown,
 * simulator process lookup, user-script startup and several dialogs. ScanSaitek finds the
 * connected panels, wraps each one in a panel object and pairs it with a stored or new hardware
 * configuration. It also records the presence flags that decide which controls stay usable. Each
 * handler window (panels, hardware FIPs, desktop FIPs, web FIPs) runs modally on its own thread.
 * Its click handler starts it by creating that thread, and stops it by queuing true into the
 * handler's _stop queue. In offline mode the handler click queues the aircraft id, and the new
 * thread reads it when it starts. The window's close event clears the handler and thread fields,
 * so the next enable creates a fresh thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using HidLibrary;
using TormeLia.EPM;
using TormeLia.Plugins;
using TormeLia.SaitekPanels;
using TormeLia.Scripting;
using TormeLia.Templates;
using TormeLia.VirtualGauges;
using Microsoft.FlightSimulator.SimConnect;
using NAudio.Midi;
using Nefarius.ViGEm.Client;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using Rectangle = System.Drawing.Rectangle;

namespace TormeLia
{
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Stop all MIDI devices
        /// </summary>
		private void StopMidi()
		{
			// Event handlers are detached before Stop and Dispose so no further callbacks arrive,
			// and each device has its own try so one failure does not skip the rest. The four
			// collections are cleared only after every device has been handled.
			foreach (MidiIn midiIn in activeMidiInputs.Keys)
			{
				try
				{
					midiIn.MessageReceived -= MidiInput_MessageReceived;
					midiIn.ErrorReceived -= MidiInput_ErrorReceived;
					midiIn.SysexMessageReceived -= MidiInput_SysExDataReceived;
					midiIn.Stop();
					midiIn.Dispose();
				}
				catch { }
			}
			foreach (MidiOut midiOut in activeMidiOutputs.Values)
			{
				try
				{
					midiOut.Dispose();
				}
				catch { }
			}
			activeMidiInputs.Clear();
			activeMidiOutputs.Clear();
			midiInputDevices.Clear();
			midiOutputDevices.Clear();
		}

        /// <summary>
        /// Saitek INIT
        /// </summary>
		private void ScanSaitek()
		{
			// A rescan starts from nothing: running FIP handlers are stopped and panel lists and
			// presence flags reset, so the flags reflect only devices found in this scan.
			StopSaitekFips();
			activeSaitekPanels.Clear();
			biplist.Clear();
			fipsPresent = false;
			panelsPresent = false;
			profile.saitekGearPresent = false;

			// Find panels
			List<HidDevice> saitekHidPanels = new List<HidDevice>();
			int[] ProductIds = new int[] { 3333, 3431, 41646, 2894, 3334 };  // Radio Panel, Switch Panel, FIP, BIP, Multi Panel
			// Enumerate matches vendor 1699 against any of the listed product IDs; with no match
			// the list stays empty, saitekGearPresent stays false and the loop below does nothing.
			saitekHidPanels.AddRange(HidDevices.Enumerate(1699, ProductIds));
			if (saitekHidPanels.Count > 0)
			{
				// Sorting by DevicePath fixes the processing order, so default channel numbers are
				// handed out in a repeatable order across scans.
				saitekHidPanels.Sort((a, b) => (a.DevicePath.CompareTo(b.DevicePath)));
				profile.saitekGearPresent = true;
			}
			// Channel handed to the next panel whose configuration has channel 0; the
			// post-increment below gives consecutive numbers, e.g. a return of 3 gives a new Radio
			// Panel 3 and a new Multi Panel after it 4.
			int defaultChannel = profile.PrepSaitekConfigurations();

			foreach (HidDevice panel in saitekHidPanels)
			{
				// Each device has its own try, so an error is logged and the remaining devices are
				// still processed; a panel added to activeSaitekPanels before the failure stays
				// there.
				try
				{
					profile.StartupLog("Found Saitek device " + panel.Attributes.ProductId.ToString() + " " + panel.Description + " " + panel.DevicePath);
					if (panel.Attributes.ProductId == 3333)
					{
						panelsPresent = true;
						profile.StartupLog("Saitek RadioPanel version " + panel.Attributes.Version.ToString());
						RadioPanel p = new RadioPanel(panel, true, true);
						activeSaitekPanels.Add(p);
						if (!vidpid.ContainsKey("VID_06A3&PID_0D05"))
							vidpid.Add("VID_06A3&PID_0D05", "Saitek Radio Panel");
						// Stored configurations are matched by DevicePath. A found one supplies
						// the single-click setting for both encoders. A new one is created,
						// registered with the profile, and the panel keeps its own default
						// SingleClickEncoders.
						SaitekHardwareConfiguration shc = profile.GetSaitekConfiguration(panel.DevicePath);
						if (shc != null)
						{
							shc.deviceIsConnected = true;
							p.SingleClickEncoders[0] = shc.SingleClickEncoderOne;
							p.SingleClickEncoders[1] = shc.SingleClickEncoderTwo;
						}
						else
						{
							shc = new SaitekHardwareConfiguration();
							shc.deviceIsConnected = true;
							shc.DeviceType = "Radio Panel";
							shc.DevicePath = panel.DevicePath;
							profile.AddOrUpdateSaitekConfiguration(shc);  // CONFIG DIFF
						}
						// Default events are filled in only when the list is null, so a stored
						// empty list stays empty; variables below are refilled when null or empty.
						if (shc.saitekEvents == null)
						{
							shc.saitekEvents = new List<SaitekEvent>();
							shc.saitekEvents.AddRange(p.GetDefaultAssignments());
						}
						if (shc.saitekVariables == null || shc.saitekVariables.Count == 0)
						{
							shc.saitekVariables = new List<SaitekVariable>();
							shc.saitekVariables.AddRange(p.GetAvailableVariables());
						}
						// Channel 0 counts as unassigned; a stored non-zero channel is kept.
						if (shc.channel == 0)
							shc.channel = defaultChannel++;
						shc.DeviceVersion = panel.Attributes.Version.ToString() ?? "";
						// The configuration is attached only after events, variables, channel and
						// version are all filled in.
						p.myConfig = shc;	// #CONFIG DIFF
					}
					// Same steps as the Radio Panel, with its own DeviceType; the product ID
					// checks are separate ifs but a device matches at most one.
					if (panel.Attributes.ProductId == 3431)
					{
						panelsPresent = true;
						profile.StartupLog("Saitek SwitchPanel version " + panel.Attributes.Version.ToString());
						SwitchPanel p = new SwitchPanel(panel, true, true);
						activeSaitekPanels.Add(p);
						if (!vidpid.ContainsKey("VID_06A3&PID_0D67"))
							vidpid.Add("VID_06A3&PID_0D67", "Saitek Switch Panel");
						SaitekHardwareConfiguration shc = profile.GetSaitekConfiguration(panel.DevicePath);
						if (shc != null)
						{
							shc.deviceIsConnected = true;
							p.SingleClickEncoders[0] = shc.SingleClickEncoderOne;
							p.SingleClickEncoders[1] = shc.SingleClickEncoderTwo;
						}
						else
						{
							shc = new SaitekHardwareConfiguration();
							shc.deviceIsConnected = true;
							shc.DeviceType = "Switch Panel";
							shc.DevicePath = panel.DevicePath;
							profile.AddOrUpdateSaitekConfiguration(shc);  // CONFIG DIFF
						}
						if (shc.saitekEvents == null)
						{
							shc.saitekEvents = new List<SaitekEvent>();
							shc.saitekEvents.AddRange(p.GetDefaultAssignments());
						}
						if (shc.saitekVariables == null || shc.saitekVariables.Count == 0)
						{
							shc.saitekVariables = new List<SaitekVariable>();
							shc.saitekVariables.AddRange(p.GetAvailableVariables());
						}
						if (shc.channel == 0)
							shc.channel = defaultChannel++;
						shc.DeviceVersion = panel.Attributes.Version.ToString() ?? "";
						p.myConfig = shc;  //// #CONFIG DIFF
					}
					// A FIP gets no hardware configuration and sets only fipsPresent, not
					// panelsPresent.
					if (panel.Attributes.ProductId == 41646)
					{
						fipsPresent = true;
						profile.StartupLog("Saitek FlightInformationPanel version " + panel.Attributes.Version.ToString());
						activeSaitekPanels.Add(new FlightInformationPanel(panel, Definitions.loadedDir + @"\DefaultPlugin"));
						if (!vidpid.ContainsKey("VID_06A3&PID_A2AE"))
							vidpid.Add("VID_06A3&PID_A2AE", "Saitek Flight Information Panel");
					}
					// The backlit panel gets no hardware configuration; it is kept in biplist as
					// well as in activeSaitekPanels.
					if (panel.Attributes.ProductId == 2894)
					{
						panelsPresent = true;
						profile.StartupLog("Saitek Backlit Information Panel version " + panel.Attributes.Version.ToString());
						BacklitPanel bip = new BacklitPanel(panel, true, false);
						activeSaitekPanels.Add(bip);
						if (!vidpid.ContainsKey("VID_06A3&PID_0B4E"))
							vidpid.Add("VID_06A3&PID_0B4E", "Saitek Backlit Information Panel");
						biplist.Add(bip);
					}
					// Same steps as the Radio Panel, with DeviceType "Multi Panel".
					if (panel.Attributes.ProductId == 3334)
					{
						panelsPresent = true;
						profile.StartupLog("Saitek MultiPanel version " + panel.Attributes.Version.ToString());
						MultiPanel p = new MultiPanel(panel, true, true);
						activeSaitekPanels.Add(p);
						if (!vidpid.ContainsKey("VID_06A3&PID_0D06"))
							vidpid.Add("VID_06A3&PID_0D06", "Saitek Multi Panel");
						SaitekHardwareConfiguration shc = profile.GetSaitekConfiguration(panel.DevicePath);
						if (shc != null)
						{
							shc.deviceIsConnected = true;
							p.SingleClickEncoders[0] = shc.SingleClickEncoderOne;
							p.SingleClickEncoders[1] = shc.SingleClickEncoderTwo;
						}
						else
						{
							shc = new SaitekHardwareConfiguration();
							shc.deviceIsConnected = true;
							shc.DevicePath = panel.DevicePath;
							shc.DeviceType = "Multi Panel";
							profile.AddOrUpdateSaitekConfiguration(shc);   // CONFIG DIFF
						}
						if (shc.saitekEvents == null)
						{
							shc.saitekEvents = new List<SaitekEvent>();
							shc.saitekEvents.AddRange(p.GetDefaultAssignments());
						}
						if (shc.saitekVariables == null || shc.saitekVariables.Count == 0)
						{
							shc.saitekVariables = new List<SaitekVariable>();
							shc.saitekVariables.AddRange(p.GetAvailableVariables());
						}
						if (shc.channel == 0)
							shc.channel = defaultChannel++;
						shc.DeviceVersion = panel.Attributes.Version.ToString() ?? "";
						p.myConfig = shc; //// #CONFIG DIFF
					}
				}
				catch (Exception ex)
				{
					profile.StartupLog("Error initializing: " + ex.Message);
				}
			}
			// Called once after the loop, when every connected panel's configuration has
			// deviceIsConnected set.
			profile.CleanSaitekConfigurations();   // CONFIGDIFF
			// When no radio, switch, multi or backlit panel was found, the panel controls are
			// disabled and the saved setting switched off; FIP controls are handled the same way,
			// independently.
			if (!panelsPresent)
			{
				bEnableSaitek.IsEnabled = false;
				bEnableSaitek.IsChecked = false;
				bElectricalSaitek.IsEnabled = false;
				bSaitekHardware.IsEnabled = false;
				profile.EnableSaitekPanels = false;
			}
			if (!fipsPresent)
			{
				bEnableSaitekFips.IsEnabled = false;
				bEnableSaitekFips.IsChecked = false;
				bSaitekFipSetup.IsEnabled = false;
				profile.EnableSaitekFips = false;
			}
		}

        /// <summary>
        /// Start/Stop Saitek Panels
        /// </summary>
		private void BEnableSaitek_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is bool?; the explicit cast throws if it is ever null, so this relies on a
			// two-state checkbox.
			profile.EnableSaitekPanels = (bool)bEnableSaitek.IsChecked!;
			if (profile.EnableSaitekPanels)
			{
				// Disable while Saitek panels are initializing
				bElectricalSaitek.IsEnabled = false;
				bSaitekHardware.IsEnabled = false;
				// An existing handler is asked to stop and both references cleared, so the thread
				// check below creates a new thread rather than reusing the old one.
				if (panelHandler != null)   // Prev. enabled, was disabled before SimConnect start, then stopped with SimConnect! Will have no PH yet
				{
					panelHandler._stop.Enqueue(true);
					panelHandler = null;
					panelHandlerThread = null;
				}
				// Starting needs panels, a simulator connection and an aircraft configuration;
				// otherwise only the setting is stored and the two buttons stay disabled.
				if (panelsPresent && Sim != null && currentConfig != null)
				{
					// In offline mode the aircraft id is queued for the new thread, which keeps
					// only the last queued entry.
					if (Sim is SimConnectWrapperOffline)  // Leave time for forms to stop
					{
						_offlineModeOnSaitekPanels.Enqueue(currentConfig!.aircraftId);
						Thread.Sleep(500);
					}
					_signal.Set();
					if (panelHandlerThread == null)
					{
						panelHandlerThread = new Thread(ThreadProcPanels);
						panelHandlerThread.Start();
					}
				}
			}
			else
			{
				if (panelHandler != null)
				{
					panelHandler._stop.Enqueue(true);
					panelHandler = null;
					panelHandlerThread = null;
				}
				bElectricalSaitek.IsEnabled = true;
				bSaitekHardware.IsEnabled = true;
			}
		}

		/// <summary>
		/// ShowDialog blocks this thread until the form closes. The queue drain leaves offlineAc
		/// null when nothing was queued, which is the online case, and "" only if a null was
		/// queued.
		/// </summary>
		private void ThreadProcFips()
		{
			string? offlineAc = null;
			while (_offlineModeOnSaitekFips.TryDequeue(out string? s))
			{
				offlineAc = s ?? "";
			} // Remove all but last
			fipHandler = new FIPHandler(offlineAc);
			// FormClosed clears fipHandler and fipHandlerThread, which is what lets the next
			// enable start a new thread.
			fipHandler.FormClosed += FipHandler_FormClosed;
			fipHandler.ShowDialog();
		}

		private void FipHandler_FormClosed(object? sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			fipHandler = null;
			fipHandlerThread = null;
		}

		private void ThreadProcPanels()
		{
			string? offlineAc = null;
			while (_offlineModeOnSaitekPanels.TryDequeue(out string? s))
			{
				offlineAc = s ?? "";
			} // Remove all but last
			// Same drain as the FIP thread: null means online, otherwise the last queued aircraft
			// id is passed to the handler.
			panelHandler = new PanelHandler(offlineAc);
			panelHandler.Closed += PanelHandler_Closed;
			panelHandler.ShowDialog();
		}

		private void PanelHandler_Closed(object? sender, EventArgs e)
		{
			panelHandler = null;
			panelHandlerThread = null;
		}

		private void PanelHandler_FormClosed(object? sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			panelHandler = null;
			panelHandlerThread = null;
		}

        /// <summary>
        /// Options/Advanced/Manage EPM Database
        /// </summary>
		private void BEpm_Click(object sender, RoutedEventArgs e)
		{
			// vidpid holds the device names added during ScanSaitek and is handed to the dialog.
			EPMManager dlg = new EPMManager(vidpid);
			dlg.SettingsChanged += MngDlg_SettingsChanged;
			dlg.Owner = this;
			dlg.ShowDialog();
		}
		private void MngDlg_SettingsChanged(object? sender, EventArgs e)
		{
			// A live connection is dropped first, then the user is told the changes take effect
			// only after a restart.
			if (Sim != null)
			{
				ButtonDisconnect_Click(null, null);
			}
			AaoMessageBox.Show(this, "EPM changes will only have an effect after your computer has been restarted!", "AAO", MessageBoxButton.OK);
		}

        /// <summary>
        /// Ingnore ungrounded power changed
        /// </summary>
        private void BElectricalSaitek_Click(object sender, RoutedEventArgs e)
		{
			profile.SaitekIgnorePower = (bool)bElectricalSaitek.IsChecked!;
		}

        /// <summary>
        /// CONFIG DIFF : Manage configurations
        /// </summary>
		private void BSaitekHardware_Click(object sender, RoutedEventArgs e)
		{
			// The dialog receives the current aircraft configuration only while connected,
			// otherwise null.
			ManageConfigurations cfgDlg = new ManageConfigurations(Sim != null ? currentConfig : null);
			cfgDlg.Closed += SaitekCfgDlg_Closed;
			cfgDlg.Owner = this;
			cfgDlg.ShowDialog();
		}
		/// <summary>
		/// After the dialog closes, the single-click settings are re-read for every active panel
		/// that has a configuration. The current refresh rate is then queued to whichever handlers
		/// are running, and they read it on their own threads.
		/// </summary>
		private void SaitekCfgDlg_Closed(object? sender, EventArgs e)
		{
			// re-assign Single Click mode
			foreach (SaitekPanel p in activeSaitekPanels)
			{
				SaitekHardwareConfiguration? shc = profile.GetSaitekConfiguration(p.device.DevicePath);
				if (shc != null)
				{
					p.SingleClickEncoders[0] = shc.SingleClickEncoderOne;
					p.SingleClickEncoders[1] = shc.SingleClickEncoderTwo;
				}
			}
			if (panelHandler != null)
			{
				panelHandler._refreshRateRequest.Enqueue(profile.SimConnectRefreshRateHz);
			}
			if (fipHandler != null)
			{
				fipHandler._refreshRateRequest.Enqueue(profile.SimConnectRefreshRateHz);
			}
		}

		private void ButtonSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				profile.configChanged = true;
				profile.WriteXML();
				TimedMessageBox.Show(this, "Database saved", 0.5);
			}
			catch (Exception ex)
			{
				TimedMessageBox.Show(this, "Error saving database: " + ex.Message, 3);
			}
		}

        /// <summary>
        /// Saitek FIPs on/off
        /// </summary>
		private void BEnableSaitekFips_Click(object sender, RoutedEventArgs e)
		{
			// The setting is stored even without an aircraft configuration, but nothing starts or
			// stops in that case.
			profile.EnableSaitekFips = (bool)bEnableSaitekFips.IsChecked!;
			if (currentConfig == null)
				return;
			if (profile.EnableSaitekFips)
			{
				// Disable while Saitek panels are initializing
				bRestoreFipGauges.IsEnabled = false;
				bSaitekFipSetup.IsEnabled = false;
				// Only fipHandler is cleared here; fipHandlerThread stays set until
				// FipHandler_FormClosed runs, and until then no new thread is started below.
				if (fipHandler != null)
				{
					fipHandler._stop.Enqueue(true);
					fipHandler = null;
				} // Stop previous
				if (fipsPresent && Sim != null)
				{
					_signal.Set();
					if (fipHandlerThread == null)
					{
						// The offline aircraft id is queued only when a new thread is about to be
						// created to read it.
						if (Sim is SimConnectWrapperOffline)  // Leave time for forms to stop
						{
							_offlineModeOnSaitekFips.Enqueue(currentConfig!.aircraftId);
							Thread.Sleep(500);
						}
						fipHandlerThread = new Thread(ThreadProcFips);
						fipHandlerThread.Start();
					}
				}
			}
			else
			{
				if (fipHandler != null)
				{
					fipHandler._stop.Enqueue(true);
					fipHandler = null;
				}
				bRestoreFipGauges.IsEnabled = true;
				bSaitekFipSetup.IsEnabled = true;
			}
		}

		private void StopSaitekPanels()
		{
			// Only the panel handler depends on panelsPresent; the two buttons are re-enabled in
			// every case.
			if (panelsPresent)
			{
				if (panelHandler != null)
				{
					panelHandler._stop.Enqueue(true);
					panelHandler = null;
					panelHandlerThread = null;
				}
			}
			bSaitekHardware.IsEnabled = true;
			bElectricalSaitek.IsEnabled = true;
		}

		private void StopSaitekFips()
		{
			// The desktop FIP, web FIP and desktop web handlers below are stopped whether or not
			// hardware FIPs are present.
			if (fipsPresent && fipHandler != null)
			{
				fipHandler._stop.Enqueue(true);
				fipHandler = null;
				fipHandlerThread = null;
			}
			bRestoreFipGauges.IsEnabled = true;
			bSaitekFipSetup.IsEnabled = true;
			if (desktopFipHandler != null)
			{
				desktopFipHandler._stop.Enqueue(true);
				desktopFipHandler = null;
				desktopFipHandlerThread = null;
			}
			if (webFipHandler != null)
			{
				webFipHandler._stop.Enqueue(true);
				webFipHandler = null;
				webFipHandlerThread = null;
			}
			if (desktopWebHandler != null)
			{
				desktopWebHandler._stop.Enqueue(true);
				desktopWebHandler = null;
				desktopWebHandlerThread = null;
			}
		}

        /// <summary>
        /// Configure for Sakitek FIPS
        /// </summary>
		private void BSaitekFipSetup_Click(object sender, RoutedEventArgs e)
		{
			SaitekFipManagement dlg = new SaitekFipManagement();
			dlg.Owner = this;
			dlg.ShowDialog();
		}

		private void BRestoreFipGauges_Click(object sender, RoutedEventArgs e)
		{
			// Per-user local application data folder; configDirSuffix is appended to the FipGauges
			// name, so each configuration directory has its own gauge folder.
			string tdir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar + "MELBETRA_SI" + Path.DirectorySeparatorChar + "TormeLia";
			tdir = tdir + Path.DirectorySeparatorChar + "FipGauges" + Definitions.configDirSuffix;
			// The whole folder tree is deleted; a missing folder does nothing and any delete error
			// is ignored.
			if (Directory.Exists(tdir))
			{
				try
				{
					Directory.Delete(tdir, true);
				}
				catch { }
			}
		}

		/// <summary>
		/// Desktop FIPs on/off
		/// </summary>
		private void BDesktopFips_Click(object sender, RoutedEventArgs e)
		{
			// Without an aircraft configuration the checkbox is reverted and the stored setting
			// left unchanged.
			if (currentConfig == null)
			{
				bDesktopFips.IsChecked = false;
				return;
			}
			profile.EnableDektopFIPs = (bool)bDesktopFips.IsChecked!;
			if (profile.EnableDektopFIPs)
			{
				if (Sim != null)
				{
					if (Sim is SimConnectWrapperOffline)  // Leave time for forms to stop
					{
						_offlineModeOnDeskFips.Enqueue(currentConfig!.aircraftId);
						Thread.Sleep(500);
					}
					_signal.Set();
					if (desktopFipHandlerThread == null)
					{
						desktopFipHandlerThread = new Thread(ThreadProcDesktopFips);
						// The handler is a WPF window with its own dispatcher, and WPF requires
						// the thread that creates windows to be STA.
						desktopFipHandlerThread.SetApartmentState(ApartmentState.STA);
						desktopFipHandlerThread.Start();
					}
				}
			}
			else
			{
				// Only a stop request: desktopFipHandler and its thread are cleared in
				// DesktopFipHandler_Closed, so re-enabling starts a new thread only after the
				// window has closed.
				if (desktopFipHandler != null)
				{
					desktopFipHandler._stop.Enqueue(true);
				}
			}
		}

		/// <summary>
		/// Same offline-id drain as the other handler threads; the Closed event clears both
		/// references when the window closes.
		/// </summary>
		private void ThreadProcDesktopFips()
		{
			string? offlineAc = null;
			while (_offlineModeOnDeskFips.TryDequeue(out string? s))
			{
				offlineAc = s ?? "";
			}

			desktopFipHandler = new DesktopFIPHandler(offlineAc);
			desktopFipHandler.Closed += DesktopFipHandler_Closed;
			desktopFipHandler.ShowDialog();
		}

		private void ThreadProcWebFips()
		{
			string? offlineAc = null;
			while (_offlineModeOnWebFips.TryDequeue(out string? s))
			{
				offlineAc = s ?? "";
			}
			webFipHandler = new WebFIPHandler(offlineAc);
			webFipHandler.Closed += WebFipHandler_Closed;
			webFipHandler.ShowDialog();
		}

		private void DesktopFipHandler_Closed(object? sender, EventArgs e)
		{
			desktopFipHandler = null;
			desktopFipHandlerThread = null;
		}
		private void WebFipHandler_Closed(object? sender, EventArgs e)
		{
			webFipHandler = null;
			webFipHandlerThread = null;
		}

		private void BMouseSens_Click(object sender, RoutedEventArgs e)
		{
			MouseSensitivity ms = new MouseSensitivity();
			ms.Owner = this;
			ms.ShowDialog();
		}

		private void BWebFips_Click(object sender, RoutedEventArgs e)
		{
			// Same flow as desktop FIPs: reverted without a configuration, STA thread to start,
			// and a stop request that leaves cleanup to WebFipHandler_Closed.
			if (currentConfig == null)
			{
				bWebFips.IsChecked = false;
				return;
			}
			profile.EnableWebFIPs = (bool)bWebFips.IsChecked!;
			if (profile.EnableWebFIPs)
			{
				if (Sim != null)
				{
					if (Sim is SimConnectWrapperOffline)  // Leave time for forms to stop
					{
						_offlineModeOnWebFips.Enqueue(currentConfig!.aircraftId);
						Thread.Sleep(500);
					}
					_signal.Set();
					if (webFipHandlerThread == null)
					{
						webFipHandlerThread = new Thread(ThreadProcWebFips);
						webFipHandlerThread.SetApartmentState(ApartmentState.STA);
						webFipHandlerThread.Start();
					}
				}
			}
			else
			{
				if (webFipHandler != null)
				{
					webFipHandler._stop.Enqueue(true);
				}
			}
		}

		private bool IsSimulatorRunning()
		{
			// A networked simulator runs on another machine, so no local process can be checked;
			// true is returned without looking.
			if (profile.SimConnectNetworked)  // Always on external computer
				return true;
			try
			{
				// Any process with the configured name counts as running; a lookup error is
				// treated as not running.
				if (Process.GetProcessesByName(Definitions.processName).Length > 0)
				{
					return true;
				}
			}
			catch { }
			return false;
		}

		private void GetSimulatorProcess()
		{
			try
			{
				// The first matching process is cached in SimProc; with no match an earlier cached
				// value is left as it was.
				Process[] sims = Process.GetProcessesByName(Definitions.processName);
				if (sims.Length > 0)
					SimProc = sims[0];
			}
			catch { }
		}

		/// <summary>
		/// Finds the simulator window by its main window title and returns its rectangle. Otherwise
		/// it falls back to the primary screen size, e.g. 1920x1080 gives (0, 0, 1920, 1080). An
		/// exception also re-centres the last mouse position, here to 960, 540.
		/// </summary>
		private Rectangle GetSimulatorWindow()
		{
			try
			{
				if (SimProc == null)
					GetSimulatorProcess();
				if (SimProc != null)
				{
					simulatorhWnd = FindWindow(null, SimProc.MainWindowTitle);

					if (simulatorhWnd != IntPtr.Zero)
					{
						GetWindowRect(simulatorhWnd, out Rectangle rect);
						return rect;
					}
				}
			}
			catch
			{
				lastMouseX = System.Windows.SystemParameters.PrimaryScreenWidth / 2;
				lastMouseY = System.Windows.SystemParameters.PrimaryScreenHeight / 2;
			}
			return new Rectangle(0, 0, Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenWidth), Convert.ToInt32(System.Windows.SystemParameters.PrimaryScreenHeight));
		}

		/// <summary>
		/// Start assignments for user scripts
		/// </summary>
		public void InitUserScripts()
		{
			// Nothing is enabled or started unless a simulator connection exists.
			if (Definitions.TrackStartup)
				Console.WriteLine($"InitUserScripts");
			if (Sim != null)
			{
				bAutoScripts.IsEnabled = true;
				bRunScripts.IsEnabled = true;
				bRunScriptFiles.IsEnabled = true;
				bClearChkLst.IsEnabled = true;
				bRecordScripts.IsEnabled = true;
				bImportScript.IsEnabled = false;
				bWatchVars.IsEnabled = true;
				bObserverCAN.IsEnabled = true;
				bWatchScript.IsEnabled = true;
				bGetLVars.IsEnabled = true;
				bGetEvents.IsEnabled = true;
				bGetHtmlVars.IsEnabled = false;
				// Script setup is sent only when the script handler thread exists; the buttons
				// above are enabled either way.
				if (scriptHandlerThread != null)
				{
					ScriptHandler.Instance.RemoteInitScripts(currentConfig);
					if (profile.AutoHideIngamePanel)
					{
						// The int and string concatenate, so the script sent is "1
						// (>L:AAO_PANEL_HIDDEN, Number)".
						ScriptHandler.Instance.ExecuteRemoteScriptCode(1 + " (>L:AAO_PANEL_HIDDEN, Number)");
						ScriptHandler.Instance.ExecuteRemoteScriptCode(1 + " (>L:AAO_PANEL_TWO_HIDDEN, Number)");   // obsolete
					}
					if (profile.AutoHideIngamePanelBorder)
					{
						ScriptHandler.Instance.ExecuteRemoteScriptCode(1 + " (>L:AAO_PANEL_BORDER_HIDDEN, Number)");
						ScriptHandler.Instance.ExecuteRemoteScriptCode(1 + " (>L:AAO_PANEL_TWO_BORDER_HIDDEN, Number)");  // obsolete
					}
					double ipzoom = profile.IngamePanelZoom;
					// Invariant culture with F2 writes the zoom with a period whatever the user's
					// locale, e.g. 1.5 becomes "1.50 (>L:AAO_PANEL_ZOOM, Number)".
					ScriptHandler.Instance.ExecuteRemoteScriptCode(ipzoom.ToString("F2", CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_ZOOM, Number)");
					ScriptHandler.Instance.ExecuteRemoteScriptCode(ipzoom.ToString("F2", CultureInfo.InvariantCulture) + " (>L:AAO_PANEL_TWO_ZOOM, Number)");      // obsolete
				}
				bEditWtConfig.IsEnabled = true;
				// The wear-and-tear handler is always stopped first and restarted only for a
				// configuration that has one and is not disabled.
				StopWearAndTearHandler();
				if (currentConfig!.wearTearConfig != null && !currentConfig.wearTearConfig.disabled)
				{
					StartWearAndTearHandler(currentConfig.wearTearConfig);
					profile.configChanged = true;
				}
			}
		}   // InitUserScripts

        private void BEditScript_Click(object sender, RoutedEventArgs e)
        {
            // Only one modeless editor exists at a time; a second click brings the open one into
            // view instead of opening another.
            if (editDialog == null)
            {
                editDialog = new EditScripts(Sim != null);
                editDialog.Closed += EditDialog_Closed;
                editDialog.Owner = this;
                editDialog.Show();
            }
            else
            {
                editDialog.BringIntoView();
            }
        }
        /// <summary>
        /// Clearing editDialog lets the next click open a new editor.
        /// </summary>
        private void EditDialog_Closed(object? sender, EventArgs e)
        {
            editDialog = null;

            // #REFRESH
            if (currentConfig != null)
            {
                // Both timers are stopped while scripts and joystick assignments are rebuilt, then
                // restarted, so neither ticks during the rebuild.
                joystickTimer.Stop();
                processingTimer.Stop();
                InitUserScripts();
                InitActiveJoysticks();
                joystickTimer.Start();
                processingTimer.Start();
            }

            this.Activate();
            this.BringIntoView();
        }

		private void BExportScript_Click(object sender, RoutedEventArgs e)
		{
			ScriptExporter dlg = new ScriptExporter();
			dlg.Owner = this;
			dlg.ShowDialog();
		}

		private void BImportScript_Click(object sender, RoutedEventArgs e)
		{
			ScriptImporter dlg = new ScriptImporter();
			dlg.Owner = this;
			dlg.ShowDialog();
		}

		private void BAutoScripts_Click(object sender, RoutedEventArgs e)
		{
			// The dialog opens only with both an aircraft configuration and a simulator
			// connection.
			if (currentConfig != null && Sim != null)
			{
				ManageAutoScripts mscriptDlg = new ManageAutoScripts(currentConfig!);
				mscriptDlg.Closed += MscrDialog_Closed;
				mscriptDlg.Owner = this;
				mscriptDlg.ShowDialog();
			}
		}
		private void MscrDialog_Closed(object? sender, EventArgs e)
		{
			// Scripts are re-initialised from the current configuration after the dialog closes,
			// whatever was changed in it.
			ScriptHandler.Instance.RemoteInitScripts(currentConfig);
		}

		private void BExportTemplate_Click(object sender, RoutedEventArgs e)
		{
			// The MIDI device lists are the ones StopMidi clears, so after StopMidi they are
			// passed empty.
			TemplateExporter exportt = new TemplateExporter(midiInputDevices, midiOutputDevices, allJoysticks);
			exportt.Owner = this;
			exportt.ShowDialog();
		}

		private void BImportTemplate_Click(object sender, RoutedEventArgs e)
		{
			TemplateImporter import = new TemplateImporter(midiInputDevices, midiOutputDevices, allJoysticks);
			import.Owner = this;
			import.ShowDialog();
		}

		private void BDeleteConfig_Click(object sender, RoutedEventArgs e)
		{
			if (currentConfig == null) return;
			if (AaoMessageBox.Show(this, "Do you really want to delete all assignments for this aircraft?", "Clear configuration", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
			{
				return;
			}
			// The current configuration is removed from the database only after the user confirms
			// with Yes.
			if (profile.configDb.acConfigs.Contains(currentConfig))   // remove from list
				profile.configDb.acConfigs.Remove(currentConfig);
			// In offline mode the same refresh as after script editing is run and the method ends.
			if (Sim is SimConnectWrapperOffline)
			{
				EditDialog_Closed(null, null);
				return;
			}
			// When connected, the aircraft data is requested once for the user object, and the
			// reply arrives through the SimConnect data callback.
			Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
		} // BDeleteConfig_click


	}//endof_class
}
