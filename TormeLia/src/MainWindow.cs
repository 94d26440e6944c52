/*
 * Turns configured bindings into synthetic output, applies and merges aircraft templates and
 * configurations, and sets up game controllers and MIDI devices for the main window. Press and
 * release helpers send the same binding to the vJoy device, the ViGEm wrapper, mouse events and
 * keyboard events in turn, and release undoes what press did in reverse order. The template and
 * configuration handlers call Unbind, change or replace currentConfig inside profile.configDb, set
 * profile.configChanged, and then call InitActiveJoysticks. ScanJoysticks fills allJoysticks from
 * DirectInput and XInput, using a marker file and the profile blacklist to drop devices that fail.
 * StartMidi registers MIDI inputs that feed _InputEventQueue and MIDI outputs kept by device ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

using NAudio.Midi;
using Newtonsoft.Json;

using SharpDX.DirectInput;


namespace TormeLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Presses every output mapped to a hotkey: the vJoy button or POV, the ViGEm button, the
        /// mouse action, then the keyboard modifiers and keys. All of them can fire for one hotkey,
        /// except that the special mouse actions (double click, move, wheel) return early and skip
        /// the keyboard part.
        /// </summary>
        private void SendVirtualKeys(GlobalHotkey ghk)
        {
            // vJoy is used only when the hotkey maps to a vJoy button and a vJoy device was
            // opened; failures are swallowed so the other outputs still fire.
            if (ghk.vButton != null && this.vJoystick != null)
            {
                try
                {
                    // A BUTTON type sets a button; any other type drives a discrete POV to the
                    // stored povVal, which ReleaseVirtualKeys later resets to -1.
                    if (ghk.vButton.type == vJoySdk.VJOY_BUTTON_TYPE.BUTTON)
                        this.vJoystick.SetBtn(true, (int)ghk.vButton.deviceId, (uint)ghk.vButton.buttonId);
                    else
                        this.vJoystick.SetDiscPov(ghk.vButton.povVal, (int)ghk.vButton.deviceId, (uint)ghk.vButton.buttonId);
                }
                catch { }
            }
            // ViGEm gets the same treatment: a missing wrapper or an exception in it skips only
            // this output.
            if (ghk.vGEmButton != null && this.viGemWrapper != null)
            {
                try
                {
                    this.viGemWrapper.SetButton(ghk.vGEmButton, true);
                }
                catch { }
            }
            if (ghk.vMouseButton != null)
            {
                // Left down is the default, so any button text not matched below produces a plain
                // left press.
                Helpers.MouseClicks keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                if (ghk.vMouseButton.button.Equals("Middle"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_MIDDLEDOWN;
                else if (ghk.vMouseButton.button.Equals("Right"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_RIGHTDOWN;
                else if (ghk.vMouseButton.button.Equals("LeftDouble"))
                {
                    // A double click is a full down-up-down-up sequence sent at once, so the later
                    // release has nothing pending for it; returning here also skips the keyboard
                    // keys.
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("MoveLeft"))
                {
                    // Move actions shift the pointer by scale units along one axis; negative X
                    // goes left and negative Y goes up. For example a scale of 5 with MoveUp sends
                    // a move of 0, -5.
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, -1 * ghk.vMouseButton.scale, 0, 0);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("MoveRight"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 1 * ghk.vMouseButton.scale, 0, 0);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("MoveUp"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 0, -1 * ghk.vMouseButton.scale, 0);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("MoveDown"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 0, 1 * ghk.vMouseButton.scale, 0);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("WheelUp"))
                {
                    // Wheel amounts are multiples of 120, the standard Windows amount for one
                    // notch, so a scale of 3 sends 360 for WheelUp and -360 for WheelDown.
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_WHEEL, 120 * ghk.vMouseButton.scale);
                    return;
                }
                else if (ghk.vMouseButton.button.Equals("WheelDown"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_WHEEL, -120 * ghk.vMouseButton.scale);
                    return;
                }
                // Only plain Left, Middle and Right presses reach this point; the matching up
                // event is sent by ReleaseVirtualKeys.
                Helpers.MouseHook.SendKeyEvent(keyToSend);
            }
            // Modifiers go down before the main keys so that the target sees, for example, Ctrl
            // held when the key arrives.
            foreach (VirtualKey vk in ghk.GetVirtualModifiers())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYDOWN);
            }
            foreach (VirtualKey vk in ghk.GetVirtualKeys())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYDOWN);
            }
        }

        /// <summary>
        /// Releases what SendVirtualKeys pressed for the same hotkey, in reverse order for the
        /// keyboard so the modifiers stay down until the main keys are up.
        /// </summary>
        private void ReleaseVirtualKeys(GlobalHotkey ghk)
        {
            if (ghk.vButton != null && this.vJoystick != null)
            {
                try
                {
                    if (ghk.vButton.type == vJoySdk.VJOY_BUTTON_TYPE.BUTTON)
                        this.vJoystick.SetBtn(false, (int)ghk.vButton.deviceId, (uint)ghk.vButton.buttonId);
                    else
                        this.vJoystick.SetDiscPov(-1, (int)ghk.vButton.deviceId, (uint)ghk.vButton.buttonId);
                }
                catch { }
            }
            if (ghk.vGEmButton != null && this.viGemWrapper != null)
            {
                try
                {
                    this.viGemWrapper.SetButton(ghk.vGEmButton, false);
                }
                catch { }
            }
            if (ghk.vMouseButton != null)
            {
                // Left up is the default, so any button text other than Middle or Right, including
                // the double click, move and wheel actions, ends with a left up event.
                Helpers.MouseClicks keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                if (ghk.vMouseButton.button.Equals("Middle"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_MIDDLEUP;
                // This is a separate if rather than else-if; because the texts differ, Middle
                // keeps its middle-up value.
                if (ghk.vMouseButton.button.Equals("Right"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_RIGHTUP;
                Helpers.MouseHook.SendKeyEvent(keyToSend);
            }
            // Main keys are released first and modifiers last, the reverse of the press order.
            foreach (VirtualKey vk in ghk.GetVirtualKeys())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYUP);
            }
            foreach (VirtualKey vk in ghk.GetVirtualModifiers())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYUP);
            }
        }

        /// <summary>
        /// Axis-triggered version of the hotkey press. Unlike the hotkey overload, a vJoy mapping
        /// ends the method, and any mouse mapping also ends it, so keyboard keys are sent only when
        /// neither vJoy nor a mouse action applies.
        /// </summary>
        private void SendVirtualKeys(SimConnectDefinitions.FlightSimAxis fsa)
        {
            if (fsa.vButton != null && this.vJoystick != null)
            {
                try
                {
                    if (fsa.vButton.type == vJoySdk.VJOY_BUTTON_TYPE.BUTTON)
                        this.vJoystick.SetBtn(true, (int)fsa.vButton.deviceId, (uint)fsa.vButton.buttonId);
                    else
                        this.vJoystick.SetDiscPov(fsa.vButton.povVal, (int)fsa.vButton.deviceId, (uint)fsa.vButton.buttonId);
                }
                catch { }
                // Returns even if the vJoy call threw, so ViGEm, mouse and keyboard outputs are
                // not reached for an axis with a vJoy button while a vJoy device exists.
                return;
            }
            // A ViGEm mapping does not return, so the mouse or keyboard outputs of the same axis
            // still follow.
            if (fsa.vGEmButton != null && this.viGemWrapper != null)
            {
                try
                {
                    this.viGemWrapper.SetButton(fsa.vGEmButton, true);
                }
                catch { }
            }
            if (fsa.vMouseButton != null)
            {
                Helpers.MouseClicks keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                if (fsa.vMouseButton.button.Equals("Middle"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_MIDDLEDOWN;
                else if (fsa.vMouseButton.button.Equals("Right"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_RIGHTDOWN;
                else if (fsa.vMouseButton.button.Equals("LeftDouble"))
                {
                    // Sends the whole double click at once and returns.
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                    Helpers.MouseHook.SendKeyEvent(keyToSend);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("MoveLeft"))
                {
                    // Relative move by scale units, same sign rules as the hotkey version.
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, -1 * fsa.vMouseButton.scale, 0, 0);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("MoveRight"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 1 * fsa.vMouseButton.scale, 0, 0);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("MoveUp"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 0, -1 * fsa.vMouseButton.scale, 0);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("MoveDown"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_MOVE, 0, 1 * fsa.vMouseButton.scale, 0);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("WheelUp"))
                {
                    // One wheel notch is 120, multiplied by scale.
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_WHEEL, 120 * fsa.vMouseButton.scale);
                    return;
                }
                else if (fsa.vMouseButton.button.Equals("WheelDown"))
                {
                    Helpers.MouseHook.SendKeyEvent(Helpers.MouseClicks.MOUSEEVENTF_WHEEL, -120 * fsa.vMouseButton.scale);
                    return;
                }
                Helpers.MouseHook.SendKeyEvent(keyToSend);
                // Unlike the hotkey version, a plain mouse press also skips the keyboard keys.
                return;
            }
            foreach (VirtualKey vk in fsa.GetVirtualModifiers())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYDOWN);
            }
            foreach (VirtualKey vk in fsa.GetVirtualKeys())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYDOWN);
            }
        }

        /// <summary>
        /// Mirror of the axis press: the same early returns for vJoy and mouse keep release paths
        /// matched to the outputs the press sent.
        /// </summary>
        private void ReleaseVirtualKeys(SimConnectDefinitions.FlightSimAxis fsa)
        {
            if (fsa.vButton != null && this.vJoystick != null)
            {
                try
                {
                    if (fsa.vButton.type == vJoySdk.VJOY_BUTTON_TYPE.BUTTON)
                        this.vJoystick.SetBtn(false, (int)fsa.vButton.deviceId, (uint)fsa.vButton.buttonId);
                    else
                        this.vJoystick.SetDiscPov(-1, (int)fsa.vButton.deviceId, (uint)fsa.vButton.buttonId);
                }
                catch { }
                // Returns after vJoy, matching the press path, so nothing else of this axis is
                // released.
                return;
            }
            if (fsa.vGEmButton != null && this.viGemWrapper != null)
            {
                try
                {
                    this.viGemWrapper.SetButton(fsa.vGEmButton, false);
                }
                catch { }
            }
            if (fsa.vMouseButton != null)
            {
                // Left up unless the text is Middle or Right; every other mouse action also ends
                // in a left up.
                Helpers.MouseClicks keyToSend = Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                if (fsa.vMouseButton.button.Equals("Middle"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_MIDDLEUP;
                if (fsa.vMouseButton.button.Equals("Right"))
                    keyToSend = Helpers.MouseClicks.MOUSEEVENTF_RIGHTUP;
                Helpers.MouseHook.SendKeyEvent(keyToSend);
                // Keyboard keys are skipped for a mouse mapping, matching the press path.
                return;
            }
            // Keys come up before their modifiers.
            foreach (VirtualKey vk in fsa.GetVirtualKeys())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYUP);
            }
            foreach (VirtualKey vk in fsa.GetVirtualModifiers())
            {
                Helpers.KeyboardHook.SendKeyEvent(vk, Helpers.KeyboardMessages.WM_KEYUP);
            }
        }

        /// <summary>
        /// Opens the template dialog for the current aircraft; nothing happens without a
        /// configuration or when it is set to load from the master.
        /// </summary>
        private void BApplyTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentConfig == null || this.currentConfig.loadFromMaster)
                return;
            Templates.ApplyTemplate cfgDlg = new Templates.ApplyTemplate(currentConfig, true);
            cfgDlg.OnApplyAcTemplate += CfgDlg_OnApplyAcTemplate;
            cfgDlg.Owner = this;
            cfgDlg.ShowDialog();
        }

        #region OnApply Ac Template / Merge Template

        /// <summary>
        /// Handles the template dialog result. Overwrite replaces the whole configuration with a
        /// clone of the template under the current aircraft ID, keeping the old airFileId.
        /// Otherwise a merge selector opens for the template and MergeSel_OnActionsChosen does the
        /// work.
        /// </summary>
        private void CfgDlg_OnApplyAcTemplate(Templates.ApplyTemplateCommObj trns)
        {
            // Both IDs are read before the configuration is removed, because currentConfig is
            // replaced below.
            string acId = currentConfig.aircraftId;
            string airFileId = currentConfig.airFileId;
            if (trns.overwrite)
            {
                // Bindings are released before the configuration they belong to is removed from
                // the database.
                Unbind();
                this.profile.configDb.acConfigs.Remove(this.currentConfig);
                // GetTemplate's result is cloned to the current aircraft ID, so the stored
                // template is not shared with the aircraft.
                this.currentConfig = this.profile.GetTemplate(trns.templateName).CloneTo(acId);
                this.currentConfig.airFileId = airFileId;
                this.profile.configDb.acConfigs.Add(this.currentConfig);
                this.profile.configChanged = true;
                // Rebuilds the active joystick state from the new configuration.
                this.InitActiveJoysticks();
            }
            else
            {
                AircraftConfiguration templ = this.profile.GetTemplate(trns.templateName);
                // A missing template silently does nothing.
                if (templ != null)
                {
                    Templates.MergeSelector mtSel = new Templates.MergeSelector(templ);
                    mtSel.OnActionsChosen += MergeSel_OnActionsChosen;
                    mtSel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mtSel.Owner = this;
                    mtSel.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Adds clones of everything in the chosen template to the current configuration instead of
        /// replacing it, so existing bindings stay and template items are added after them.
        /// </summary>
        private void MergeSel_OnActionsChosen(AircraftConfiguration templ)
        {
            Unbind();
            string acId = currentConfig.aircraftId;
            string airFileId = currentConfig.airFileId;
            // Every item is cloned so later edits of the aircraft do not change the template.
            foreach (GlobalHotkey ghk in templ.AllButtons)
                this.currentConfig.AddButton(ghk.Clone());
            foreach (GlobalAxis ga in templ.AllAxis)
                this.currentConfig.AddAxis(ga.Clone());
            foreach (string s in templ.AllOverrideSaitekPanelInMidiMode)
                this.currentConfig.AddOverrideSaitekPanelInMidiMode(s == null ? "" : s);
            foreach (SaitekPanels.SaitekVariable sa in templ.AllOverrideSaitekVariables)
                this.currentConfig.AddOverrideSaitekVariable(sa.Clone());
            foreach (SaitekPanels.SaitekEvent se in templ.AllOverrideSaitekEvents)
                this.currentConfig.AddOverrideSaitekEvent(se.Clone());
            foreach (Scripting.AutoScript aus in templ.AllAutoScripts)
                this.currentConfig.AddOverrideAutoScript(aus.Clone());
            // Gauge and web template links are taken from the template only when it sets one; an
            // empty GUID leaves the aircraft's current link.
            if (!templ.desktopGaugesTemplateGuid.Equals(Guid.Empty))
                this.currentConfig.desktopGaugesTemplateGuid = templ.desktopGaugesTemplateGuid;
            if (!templ.webGaugesTemplateGuid.Equals(Guid.Empty))
                this.currentConfig.webGaugesTemplateGuid = templ.webGaugesTemplateGuid;
            if (!templ.desktopWebsTemplateGuid.Equals(Guid.Empty))
                this.currentConfig.desktopWebsTemplateGuid = templ.desktopWebsTemplateGuid;
            // Marks the profile as changed and rebinds, as the overwrite path does.
            this.profile.configChanged = true;
            this.InitActiveJoysticks();
        }

        #endregion

        #region Save Template

        /// <summary>
        /// Opens the dialog that saves the current configuration as a new template; without a
        /// configuration it does nothing.
        /// </summary>
        private void BSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentConfig == null)
                return;
            Templates.NewTemplate cfgDlg = new Templates.NewTemplate(currentConfig);
            cfgDlg.Owner = this;
            cfgDlg.ShowDialog();
        }

        #endregion

        #region OnApply Ac Config

        /// <summary>
        /// Opens the dialog that copies another aircraft configuration onto this one, passing the
        /// current aircraft ID.
        /// </summary>
        private void BApplyConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentConfig == null)
                return;
            Templates.ApplyConfig cfgDlg = new Templates.ApplyConfig(currentConfig.aircraftId);
            cfgDlg.OnApplyAcConfig += CfgDlg_OnApplyAcConfig;
            cfgDlg.Owner = this;
            cfgDlg.ShowDialog();
        }

        /// <summary>
        /// Replaces the current configuration with a clone of the named one under this aircraft's
        /// ID. Unlike the template overwrite path, airFileId comes from the cloned configuration
        /// rather than the old one.
        /// </summary>
        private void CfgDlg_OnApplyAcConfig(string configName)
        {
            // Bindings are released before the old configuration leaves the database.
            Unbind();
            string acId = this.currentConfig.aircraftId;
            this.profile.configDb.acConfigs.Remove(this.currentConfig);
            this.currentConfig = this.profile.GetConfig(configName).CloneTo(acId);
            this.profile.configDb.acConfigs.Add(this.currentConfig);
            this.profile.configChanged = true;
            this.InitActiveJoysticks();
        }

        #endregion

        #region Joystick initialization 

        /// <summary>
        /// Builds allJoysticks from attached DirectInput devices and XInput pads and then acquires
        /// them. Each device's ID and name is written to currentDeviceErrorFile before it is probed
        /// and deleted afterwards, so a file found at the start was left by a scan that stopped
        /// during a probe, and that device is blacklisted. Devices that throw while being probed or
        /// acquired are also blacklisted, so later scans skip them.
        /// </summary>
        private void ScanJoysticks()
        {

            string[] args = Environment.GetCommandLineArgs();

            // With -blacklistall as the first argument, every attached non-mouse, non-keyboard
            // device not already listed is blacklisted, so the scan below finds none of them.
            if (args.Length >= 2 && args[1] != null && args[1].Equals("-blacklistall"))
            {
                foreach (DeviceType dt in Enum.GetValues(typeof(DeviceType)))
                {
                    if (dt == DeviceType.Mouse || dt == DeviceType.Keyboard)
                        continue;
                    foreach (DeviceInstance deviceInstance in this.directInput.GetDevices(dt, DeviceEnumerationFlags.AttachedOnly))
                    {
                        try
                        {
                            if (this.profile.IsOnBlacklist(deviceInstance.InstanceGuid))
                                continue;
                            this.profile.BlacklistDevice(deviceInstance.InstanceGuid, deviceInstance.InstanceName);
                        }
                        catch { }
                    }
                }
            }

            // The marker holds "guid|name"; the device it names is blacklisted and the marker
            // removed before scanning.
            if (File.Exists(this.profile.currentDeviceErrorFile))
            {
                string[] data = File.ReadAllText(this.profile.currentDeviceErrorFile).Split(new char[] { '|' });
                Guid guid = Guid.Parse(data[0]);
                this.profile.BlacklistDevice(guid, data[1]);
                File.Delete(this.profile.currentDeviceErrorFile);
                this.profile.StartupLog("Blacklisted device " + data[1] + " " + data[0]);
            }

            // XInput user slots still free; each XInput device found takes the first connected one
            // and removes it from the list.
            this.allJoysticks.Clear();
            List<SharpDX.XInput.UserIndex> xInputIndexes = new List<SharpDX.XInput.UserIndex>();
            xInputIndexes.Add(SharpDX.XInput.UserIndex.One);
            xInputIndexes.Add(SharpDX.XInput.UserIndex.Two);
            xInputIndexes.Add(SharpDX.XInput.UserIndex.Three);
            xInputIndexes.Add(SharpDX.XInput.UserIndex.Four);
            this.profile.InitXInputCheck();
            // Instance GUIDs already seen, because the same device can be returned for more than
            // one device type.
            List<Guid> all = new List<Guid>();
            foreach (DeviceType deviceType in Enum.GetValues(typeof(DeviceType)))
            {
                // ignore known USB input devices
                if (deviceType == DeviceType.Mouse || deviceType == DeviceType.Keyboard)
                    continue;
                try
                {
                    foreach (DeviceInstance deviceInstance in this.directInput.GetDevices(deviceType, DeviceEnumerationFlags.AttachedOnly))
                    {
                        try
                        {
                            if (this.profile.IsOnBlacklist(deviceInstance.InstanceGuid) || all.Contains(deviceInstance.InstanceGuid))
                                continue;
                            all.Add(deviceInstance.InstanceGuid);
                            // The marker is written before the device is touched, so it points at
                            // this device if the probe never finishes.
                            File.WriteAllText(this.profile.currentDeviceErrorFile, deviceInstance.InstanceGuid.ToString() + "|" + deviceInstance.InstanceName);
                            // Devices named as keyboards or receivers are skipped after being
                            // recorded, and stay out of allJoysticks.
                            if (deviceInstance.InstanceName.Contains("USB-HID Keyboard") || deviceInstance.InstanceName.Contains("USB Receiver"))
                                continue;
                            this.profile.StartupLog("Found " + deviceType.ToString() + " " + deviceInstance.InstanceName + " " + deviceInstance.InstanceGuid.ToString());

                            // The vendor and product IDs are read as hex from the product GUID
                            // text: a GUID starting "12345678-" gives vendor 0x5678 and product
                            // 0x1234.
                            string VidAndPid = deviceInstance.ProductGuid.ToString();
                            ushort VendorId = UInt16.Parse(VidAndPid.Substring(4, 4), System.Globalization.NumberStyles.HexNumber);
                            ushort ProductId = UInt16.Parse(VidAndPid.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

                            // Pads that the profile reports as XInput devices are read through
                            // XInput instead of DirectInput.
                            if (this.profile.IsXInputDevice(VendorId, ProductId))
                            {
                                foreach (SharpDX.XInput.UserIndex idx in xInputIndexes)
                                {
                                    // Only a connected slot is used; the device's product GUID is
                                    // stored on the pad entry.
                                    ActiveJoystick ajoy = this.GetGamepad(idx);
                                    if (ajoy != null)
                                    {
                                        ajoy.gamePadGuid = deviceInstance.ProductGuid;
                                        this.allJoysticks.Add(ajoy);
                                        // Removing from the list being enumerated is followed at
                                        // once by break, so enumeration does not continue.
                                        xInputIndexes.Remove(idx);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Builds an upper-case "VID_xxxx&PID_yyyy" string matched against
                                // the known panel IDs and used as the vidpid key.
                                string vidpidcup = ("VID_" + VidAndPid.Substring(4, 4) + "&PID_" + VidAndPid.Substring(0, 4)).ToUpper();
                                Joystick newStick = new Joystick(this.directInput, deviceInstance.InstanceGuid);
                                // Devices without any POV, axis or button are ignored.
                                if (newStick.Capabilities.PovCount + newStick.Capabilities.AxeCount + newStick.Capabilities.ButtonCount > 0)
                                {
                                    // Despite its name, true here means the device is added; only
                                    // a known panel ID sets it to false so the panel is kept out
                                    // of allJoysticks.
                                    bool skipDevice = true;
                                    Guid gg = newStick.Information.ProductGuid;
                                    if (Definitions.SaitekPanelVIDs.Contains(vidpidcup))
                                    {
                                        // blacklist saitek panels for joystick usage...
                                        skipDevice = false;
                                    }
                                    else if (!this.vidpid.ContainsKey(vidpidcup) && newStick.Information.InstanceName != null)
                                    {
                                        // Remembers the name of each new VID/PID pair for devices
                                        // that are not known panels.
                                        this.vidpid.Add(vidpidcup, newStick.Information.InstanceName);
                                    }
                                    if (skipDevice)
                                    {
                                        this.allJoysticks.Add(new ActiveJoystick(newStick));
                                        if (newStick.Information != null)
                                            this.profile.StartupLog("Added " + deviceType.ToString() + " " + newStick.Information.InstanceName + " " + newStick.Information.InstanceGuid.ToString());
                                    }
                                }
                                // Removes the marker once the DirectInput device is probed; for
                                // XInput pads and skipped names the deletion after the loop
                                // removes it.
                                File.Delete(this.profile.currentDeviceErrorFile);
                            }
                        }
                        catch
                        {
                            // Any exception while probing a device logs it and blacklists it so
                            // later scans skip it.
                            this.profile.StartupLog("Error initializing device " + deviceInstance.InstanceGuid.ToString());
                            this.profile.BlacklistDevice(deviceInstance.InstanceGuid, deviceInstance.InstanceName);
                        }
                    }
                }
                catch { }
                // Runs after each device type so no marker is left behind by a completed type.
                File.Delete(this.profile.currentDeviceErrorFile);
            }

            // try to acquire devices!
            this.profile.StartupLog("Acquiring devices now");
            // Failed devices are collected and removed after the loop, because allJoysticks cannot
            // change while it is enumerated.
            List<ActiveJoystick> problemHolder = new List<ActiveJoystick>();
            foreach (ActiveJoystick ajoy1 in this.allJoysticks)
            {
                try
                {
                    if (ajoy1.joystick != null)
                    {
                        // A 128-entry buffer is set before Acquire, since DirectInput accepts
                        // buffer size changes only while the device is not acquired.
                        ajoy1.joystick.Properties.BufferSize = 128;
                        ajoy1.joystick.Acquire();
                        this.profile.StartupLog("Initialized " + ajoy1.joystick.Information.InstanceName + ";" + ajoy1.joystick.Information.InstanceGuid.ToString());
                    }
                    else if (ajoy1.gamepad != null)
                    {
                        // For pads, reading the state once is the acquisition check; a throw marks
                        // the pad as a problem.
                        ajoy1.gamepad.GetState();
                        this.profile.StartupLog("Initialized gamepad " + ajoy1.gamepad.UserIndex.ToString() + ";" + ajoy1.gamePadGuid.ToString());
                    }
                }
                catch
                {
                    problemHolder.Add(ajoy1);
                }
            }
            // remove and blacklist problematic devices
            foreach (ActiveJoystick dev in problemHolder)
            {
                this.allJoysticks.Remove(dev);
                try
                {
                    // For a pad entry joystick is null, so this line throws and the catch skips
                    // logging, blacklisting and disposing; the pad is still removed from
                    // allJoysticks.
                    this.profile.StartupLog("Device inoperable " + dev.joystick.Information.InstanceName + ";" + dev.joystick.Information.InstanceGuid.ToString());
                    this.profile.BlacklistDevice(dev.joystick.Information.InstanceGuid, dev.joystick.Information.InstanceName);
                    dev.joystick.Dispose();
                }
                catch { }
            }
            this.profile.StartupLog("Device acquisition completed");
        }

        /// <summary>
        /// Wraps the XInput controller in a slot only if one is connected there; otherwise returns
        /// null so the caller tries the next slot.
        /// </summary>
        private ActiveJoystick GetGamepad(SharpDX.XInput.UserIndex idx)
        {
            SharpDX.XInput.Controller c = new SharpDX.XInput.Controller(idx);
            if (c.IsConnected)
                return new ActiveJoystick(c);
            return null;
        }

        #endregion

        #region MIDI Input

        /// <summary>
        /// Turns a SysEx message from a registered input into a press event for the shared input
        /// queue, tagged with the device ID StartMidi gave that input. Messages from inputs not in
        /// activeMidiInputs are dropped.
        /// </summary>
        private void MidiInput_SysExDataReceived(object sender, MidiInSysexMessageEventArgs e)
        {
            try
            {
                int midiDeviceId;
                if (this.activeMidiInputs.TryGetValue((MidiIn)sender, out midiDeviceId))
                {
                    try
                    {
                        MidiEvent me = new MidiEvent(midiDeviceId, e.SysexBytes);
                        _InputEventQueue.Enqueue(me);
                        // A SysEx message has no release message: its UP is queued right after
                        // it, so each message presses and releases its button once.
                        _InputEventQueue.Enqueue(new MidiEvent(midiDeviceId, e.SysexBytes) { action = BUTTON_ACTION.UP });
                    }
                    catch (Exception ex)
                    {
                        // Errors building the event are logged with the device ID instead of
                        // escaping the MIDI callback.
                        this.profile.logIt("MIDI SysEx message error from device " + midiDeviceId.ToString() + " " + ex.Message);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Logs MIDI errors with their timestamp, raw message as eight hex digits and parsed event;
        /// logging failures are swallowed.
        /// </summary>
        private void MidiInput_ErrorReceived(object sender, MidiInMessageEventArgs e)
        {
            try
            {
                this.profile.logIt("MIDI error received: " + string.Format("Time {0} Message 0x{1:X8} Event {2}", e.Timestamp, e.RawMessage, e.MidiEvent));
            }
            catch { }
        }

        /// <summary>
        /// Toggles MIDI from the stored profile flag, then stores the checkbox state as the new
        /// flag.
        /// </summary>
        private void BEnableMidi_Click(object sender, RoutedEventArgs e)
        {
            if (this.profile.EnableMidi)
                StopMidi();
            else
                StartMidi();
            this.profile.EnableMidi = this.bEnableMidi.IsChecked;
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch below also handle corrupted-state
        /// exceptions such as access violations from the MIDI driver layer.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void StartMidi()
        {
            try
            {
                int manualDevId = 1;
                // All lists and maps are cleared first, so a restart builds them again from the
                // devices found now.
                this.midiInputDevices.Clear();
                this.activeMidiInputs.Clear();
                this.midiOutputDevices.Clear();
                this.activeMidiOutputs.Clear();
                for (int i = 0; i < MidiIn.NumberOfDevices; i++)
                {
                    MidiInCapabilities dev = MidiIn.DeviceInfo(i);
                    MidiDeviceInfo info = new MidiDeviceInfo(manualDevId++, dev.ProductName);
                    this.profile.StartupLog("MIDI IN device found " + info.DeviceId.ToString() + " " + info.Name);
                    if (this.profile.IsOnBlacklist(info.DeviceId, info.Name))
                    {
                        this.profile.StartupLog("--> blacklisted, ignored");
                        continue;
                    }
                    MidiIn midiInput = new MidiIn(i);
                    midiInput.MessageReceived += MidiInput_MessageReceived;
                    midiInput.ErrorReceived += MidiInput_ErrorReceived;
                    // SysEx needs its own buffers, here 8 buffers of 1024 bytes, before the input
                    // starts.
                    midiInput.CreateSysexBuffers(1024, 8);
                    midiInput.SysexMessageReceived += MidiInput_SysExDataReceived;
                    try
                    {
                        // The input is recorded only after Start succeeds, so a device that fails
                        // to start gets no ID entry and is not listed.
                        midiInput.Start();
                        this.activeMidiInputs.Add(midiInput, info.DeviceId);
                        this.profile.StartupLog("MIDI IN device initialized " + info.DeviceId.ToString() + " " + info.Name);
                        this.midiInputDevices.Add(info);
                    }
                    catch (Exception msg)
                    {
                        this.profile.StartupLog("MIDI IN device failed to initialize " + info.DeviceId.ToString() + " " + msg.Message);
                    }
                }
                for (int i = 0; i < MidiOut.NumberOfDevices; i++)
                {
                    MidiOutCapabilities dev = MidiOut.DeviceInfo(i);
                    MidiDeviceInfo info = new MidiDeviceInfo(manualDevId++, dev.ProductName);
                    this.profile.StartupLog("MIDI OUT device found " + info.DeviceId.ToString() + " " + info.Name);
                    if (this.profile.IsOnBlacklist(info.DeviceId, info.Name))
                    {
                        this.profile.StartupLog("--> blacklisted, ignored");
                        continue;
                    }
                    // Outputs are opened but not started; the try covers only the bookkeeping,
                    // where a duplicate ID key would throw.
                    MidiOut midiOut = new MidiOut(i);
                    try
                    {
                        this.activeMidiOutputs.Add(info.DeviceId, midiOut);
                        this.midiOutputDevices.Add(info);
                        this.profile.StartupLog("MIDI OUT device initialized " + info.DeviceId.ToString() + " " + info.Name);
                    }
                    catch (Exception msg)
                    {
                        this.profile.StartupLog("MIDI OUT device failed to initialize " + info.DeviceId.ToString() + " " + msg.Message);
                    }
                }
            }
            catch
            {
                // Any failure outside the per-device handling stops the rest of MIDI setup,
                // keeping devices already registered.
                this.profile.StartupLog("MIDI initialization failed");
            }
        }

        #endregion
    }
}
