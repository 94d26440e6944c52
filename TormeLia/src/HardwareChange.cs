/*
 * Lets the user move, detach or delete stored device bindings when hardware changes. The
 * constructor builds two sorted lists. The left one holds devices present now: joysticks,
 * gamepads, and MIDI inputs and outputs. The right one holds devices referenced by aircraft
 * configurations, templates and MIDI-out scripts, and it marks in red those with no match on the
 * left. While the window is open, a 250 ms timer highlights in blue whichever present device the
 * user is operating, which helps identify physical units. Replace, Clear and Delete walk every
 * axis, hotkey and combined key of every configuration and template, editing matching bindings in
 * place. doneSomething tracks edits until Save writes the database or Close leaves.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TormeLia.Scripting;
using NAudio.Midi;
using SharpDX.DirectInput;
using Device = SharpDX.DirectInput.Device;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for HardwareChange.xaml
    /// </summary>
    public partial class HardwareChange : Window
    {
        /// <summary>
        /// Drives the blue highlight; it is created in the Loaded handler and stopped in the
        /// Closing handler, so Closing relies on Loaded having run.
        /// </summary>
        private System.Windows.Forms.Timer joystickDefTimer;
        /// <summary>
        /// Set by Replace, Clear and Delete and reset by Save; while it is true, Close asks for
        /// confirmation before leaving.
        /// </summary>
        private bool doneSomething = false;
        /// <summary>
        /// Running counter the constructor hands out so each axis, hotkey and combined key gets its
        /// own number; it carries on from the configurations into the templates instead of
        /// restarting.
        /// </summary>
        private int localHashcode = 0;
        /// <summary>
        /// Devices referenced by stored bindings and MIDI-out scripts, bound to the right-hand
        /// list; List.Contains and IndexOf use Equals, so entries that ConfiguredJoystick considers
        /// equal are merged into one.
        /// </summary>
        private ItemsChangeObservableCollection<ConfiguredJoystick> confJoysticks = new ItemsChangeObservableCollection<ConfiguredJoystick>();
        /// <summary>
        /// Devices present now, bound to the left-hand list: one entry per active joystick or
        /// gamepad and one per MIDI input or output device.
        /// </summary>
        private ItemsChangeObservableCollection<AvailableJoystick> availJoysticks = new ItemsChangeObservableCollection<AvailableJoystick>();
        private List<ActiveJoystick> allJoysticks;
        /// <summary>
        /// User scripts holding at least one "&gt;MIDI:" marker; Replace rewrites device ids only
        /// inside these.
        /// </summary>
        private List<Script> midiOutScripts = new List<Script>();
        private List<MidiDeviceInfo> midiInputDevices;
        /// <summary>
        /// Shared profile; Replace, Clear and Delete change its configuration objects directly, so
        /// edits are live before any save.
        /// </summary>
        Definitions profile = Definitions.Instance;
        public HardwareChange(List<ActiveJoystick> allJoysticks, List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices)
        {
            InitializeComponent();
            this.allJoysticks = allJoysticks;
            this.midiInputDevices = midiInputDevices;
            // The polling timer is created in the Loaded handler, after the window has loaded, not
            // here.
            this.Loaded += HardwareChange_Loaded;
            this.Closing += HardwareChange_Closing;
            // Follows the global bring-to-front setting.
            this.Topmost = Definitions.Instance.BringToFront;

            // create and fill observable collection for available joysticks
            foreach (ActiveJoystick aj in allJoysticks)
                availJoysticks.Add(new AvailableJoystick(aj));
            // MIDI inputs and outputs share the list with joysticks, tagged "IN" or "OUT".
            foreach (MidiDeviceInfo m in midiInputDevices)
                availJoysticks.Add(new AvailableJoystick(m,"IN"));
            foreach (MidiDeviceInfo m in midiOutputDevices)
                availJoysticks.Add(new AvailableJoystick(m, "OUT"));
            // Sorting goes through the default collection view, so the collection keeps insertion
            // order while the list box shows entries by DisplayText.
            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(availJoysticks);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayText", System.ComponentModel.ListSortDirection.Ascending));
            lbExistingJoysticks.ItemsSource = view;

            // create and fill observable collection for already configured joysticks
            localHashcode = 0;
            // For every axis: number it, route its combined key (if any) through
            // AddButtonToConfig, then add the axis's own device entry; axes are listed whatever
            // their type, while hotkeys go through the type filter in AddButtonToConfig.
            foreach(AircraftConfiguration acfg in profile.configDb.acConfigs)
            {
                foreach (GlobalAxis ga in acfg.axis)
                {
                    ga.SetHashcode(localHashcode++);
                    if(ga.combinedKey != null)
                    {
                        ga.combinedKey.SetHashcode(localHashcode++);
                        AddButtonToConfig(acfg, ga.combinedKey);
                    }
                    ConfiguredJoystick tmp = new ConfiguredJoystick(ga);
                    if (!confJoysticks.Contains(tmp))
                        confJoysticks.Add(tmp);
                    // After the Contains check the entry is certain to be present, so IndexOf
                    // returns the merged instance and the configuration is recorded there, not on
                    // the temporary. Example: two configurations binding the same stick yield one
                    // entry carrying both configurations.
                    confJoysticks[confJoysticks.IndexOf(tmp)].AddAircraftCfg(acfg);
                }
                foreach (GlobalHotkey ghk in acfg.buttons)
                {
                    ghk.SetHashcode(localHashcode++);
                    AddButtonToConfig(acfg, ghk);
                    if (ghk.combinedKey != null)
                    {
                        ghk.combinedKey.SetHashcode(localHashcode++);
                        AddButtonToConfig(acfg, ghk.combinedKey);
                    }
                }
            }
            // Templates are walked exactly like configurations, so devices used only by templates
            // still appear; the counter continues where the configurations stopped.
            foreach (AircraftConfiguration acfg in profile.configDb.templates)
            {
                foreach (GlobalAxis ga in acfg.axis)
                {
                    ga.SetHashcode(localHashcode++);
                    if (ga.combinedKey != null)
                    {
                        ga.combinedKey.SetHashcode(localHashcode++);
                        AddButtonToConfig(acfg, ga.combinedKey);
                    }
                    ConfiguredJoystick tmp = new ConfiguredJoystick(ga);
                    if (!confJoysticks.Contains(tmp))
                        confJoysticks.Add(tmp);
                    confJoysticks[confJoysticks.IndexOf(tmp)].AddAircraftCfg(acfg);
                }
                foreach (GlobalHotkey ghk in acfg.buttons)
                {
                    ghk.SetHashcode(localHashcode++);
                    AddButtonToConfig(acfg, ghk);
                    if (ghk.combinedKey != null)
                    {
                        ghk.combinedKey.SetHashcode(localHashcode++);
                        AddButtonToConfig(acfg, ghk.combinedKey);
                    }
                }
            }
            // A ">MIDI:" marker is followed by a device id and a colon. Example: with the marker
            // at index 10 in "...>MIDI:3:...", the digits start at 16 and the next colon is at 17,
            // so Substring(16, 17 - 10 - 6 = 1) yields "3".
            foreach (Script s in profile.scriptDB.userScripts)
            {
                int pos = s.script.IndexOf(">MIDI:");
                // The script is recorded once, however many markers it holds.
                if (pos > 0)
                {
                    midiOutScripts.Add(s);
                }
                while (pos > 0)
                {
                    // analyze ALL the MIDI OUT scripts
                    try
                    {
                        // With no later colon, IndexOf returns -1 and Substring gets a negative
                        // length; that and a non-numeric id both throw, and the catch skips that
                        // marker only.
                        int nextMidiEnd = s.script.IndexOf(":", pos + 6);
                        // Script references create entries from the id alone, without any
                        // configuration attached.
                        ConfiguredJoystick tmp = new ConfiguredJoystick(Int32.Parse(s.script.Substring(pos + 6, nextMidiEnd - pos - 6)));
                        if (!confJoysticks.Contains(tmp))
                            confJoysticks.Add(tmp);
                    }
                    catch
                    {
                        // do nothing
                    }
                    // Searching from pos + 1 steps past the current marker, so each one is read
                    // once and the loop ends when IndexOf returns -1.
                    pos = s.script.IndexOf(">MIDI:", pos + 1);
                }
            }

            // red scheme for not connected joysticks
            foreach (ConfiguredJoystick cj in confJoysticks)
            {
                // An entry counts as connected when its GUID string equals that of an available
                // device, when its nonzero MIDI id matches, or when its MIDI id is negative;
                // otherwise it turns red. Example: an entry with id -1 never turns red.
                bool found = false;
                foreach (AvailableJoystick aj in availJoysticks)
                {
                    if ((aj.InstanceGuid != null && cj.InstanceGuid != null && aj.InstanceGuid.Equals(cj.InstanceGuid)) ||(aj.midiDeviceId != 0 && aj.midiDeviceId == cj.midiDeviceId) || cj.midiDeviceId < 0)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    cj.SetRed();
            }
            // Sorted the same way as the left-hand list.
            System.ComponentModel.ICollectionView view2 = System.Windows.Data.CollectionViewSource.GetDefaultView(confJoysticks);
            view2.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayText", System.ComponentModel.ListSortDirection.Ascending));
            lbDatabaseJoysticks.ItemsSource = view2;
        }

        // add only main button to configured joysticks (secondary buttons added if they are different)
        private void AddButtonToConfig(AircraftConfiguration acfg, GlobalHotkey ghk)
        {
            // Hotkeys of type EVENT or VOICE never produce a device entry; MIDI ids below -1 are
            // skipped too, while -1 still yields one.
            if(ghk.ButtonType != BUTTON_TYPE.EVENT && ghk.ButtonType != BUTTON_TYPE.VOICE)
            {
                if (ghk.midiDeviceId < -1)
                    return;
                ConfiguredJoystick tmp = new ConfiguredJoystick(ghk);
                if (!confJoysticks.Contains(tmp))
                    confJoysticks.Add(tmp);
                confJoysticks[confJoysticks.IndexOf(tmp)].AddAircraftCfg(acfg);
            }
        }

        private void HardwareChange_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the ticks so polling ends with the window.
            joystickDefTimer.Stop();
        }

        private void HardwareChange_Loaded(object sender, RoutedEventArgs e)
        {
            // A Windows Forms timer raises Tick on the thread that started it, here the UI thread,
            // so the handler can recolor bound items directly.
            joystickDefTimer = new System.Windows.Forms.Timer();
            joystickDefTimer.Interval = 250;
            joystickDefTimer.Tick += JoystickDefTimer_Tick;
            joystickDefTimer.Start();
        }

        // blue scheme when joystick moving
        private void JoystickDefTimer_Tick(object sender, EventArgs e)
        {
            // Each tick checks every active joystick and gamepad for a press, then drains the
            // shared input queue for MIDI events.
            InputEvent inputEvent;
            foreach (ActiveJoystick aj in allJoysticks)
            {
                AvailableJoystick availableJoy = null;
                foreach (AvailableJoystick cj in availJoysticks)
                {
                    // Every available entry is reset to white while searching for the one whose
                    // GUID string equals this device's DirectInput instance GUID or gamepad GUID;
                    // the reset repeats for each active device.
                    cj.SetWhite();
                    if (cj.InstanceGuid != null && ((aj.joystick != null && cj.InstanceGuid.Equals(aj.joystick.Information.InstanceGuid.ToString())) || (aj.gamepad != null && cj.InstanceGuid.Equals(aj.gamePadGuid.ToString()))))
                        availableJoy = cj;
                }
                if (availableJoy != null)
                {
                    // Any exception while reading a device is swallowed, so the tick moves on to
                    // the next device.
                    try
                    {
                        if (aj.joystick != null)
                        {
                            JoystickState state = new JoystickState();
                            aj.joystick.GetCurrentState(ref state);
                            // The returned indices are used against state.Buttons, and only
                            // buttons now held count, so a release does not highlight.
                            List<int> tmpbuttons = aj.GetChangedButtons(state);
                            foreach (int bstates in tmpbuttons)
                            {
                                if (state.Buttons[bstates])
                                {
                                    availableJoy.SetBlue();
                                    // Returning ends the whole tick at the first active control,
                                    // so later devices and the MIDI queue wait for the next tick.
                                    return;
                                }
                            }
                            for (int i = 0; i < aj.joystick.Capabilities.PovCount; i++)
                            {
                                // DirectInput reports a centered hat as -1, so any value from 0 up
                                // means a direction is held.
                                if (state.PointOfViewControllers[i] >= 0)
                                {
                                    availableJoy.SetBlue();
                                    return;
                                }
                            }
                        }
                        else if (aj.gamepad != null)
                        {
                            SharpDX.XInput.State state = aj.gamepad.GetState();
                            // A gamepad highlights when any button is pressed.
                            if (aj.GetPressedButtons(state.Gamepad).Count > 0)
                            {
                                availableJoy.SetBlue();
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
            inputEvent = null;
            // TryDequeue removes every queued event, and non-MIDI events are dropped here; a MIDI
            // event lights the first available entry with the same device id, whether it is tagged
            // IN or OUT.
            while (MainWindow._InputEventQueue.TryDequeue(out inputEvent))
            {
                if (inputEvent is TormeLia.MidiEvent)
                {
                    MidiEvent midiEvent = (MidiEvent)inputEvent;
                    foreach (AvailableJoystick cj in availJoysticks)
                        if (cj.midiDeviceId == midiEvent.deviceId)
                        {
                            cj.SetBlue();
                            break;
                        }
                }
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            // The prompt appears only with unsaved edits, and any answer other than Yes keeps the
            // window open.
            if (doneSomething && AaoMessageBox.Show(this, "There are unsaved changes!\nDo you really want to exit?", "Pending changes detected", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            // Edits change the profile's objects in place, and ReadDatabaseXML runs on every exit,
            // including after a save or with nothing changed.
            profile.ReadDatabaseXML();
            this.Close();
        }

        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            // configChanged is set before WriteXML runs.
            profile.configChanged = true;
            profile.WriteXML();
            // With the flag cleared, a later Close does not warn.
            doneSomething = false;
            AaoMessageBox.Show(this, "Database written", "Hardware Change", MessageBoxButton.OK);
        }

        private void BReplace_Click(object sender, RoutedEventArgs e)
        {
            // Check selection, return if empty
            if (lbDatabaseJoysticks.SelectedItem != null && lbExistingJoysticks.SelectedItem != null)
            {
                // The casts hold because the left list is bound to AvailableJoystick items and the
                // right one to ConfiguredJoystick items.
                AvailableJoystick aj = (AvailableJoystick)lbExistingJoysticks.SelectedItem;
                ConfiguredJoystick cj = (ConfiguredJoystick)lbDatabaseJoysticks.SelectedItem;
                // A configured entry with a GUID is a joystick and cannot take a GUID-less MIDI
                // device; the reverse pairing is not blocked here.
                if (cj.InstanceGuid != null && aj.InstanceGuid == null)
                {
                    AaoMessageBox.Show(this, "A joystick can only be replaced by another joystick!");
                    return;
                }
                string msg = "Do you really want to replace\n";
                msg += cj.DisplayText + "\n";
                msg += "with\n";
                msg += aj.DisplayText + "?\n";
                if(AaoMessageBox.Show(this,msg,"Replace device",MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;
                // A joystick axis is rewritten only when both its name and its GUID string match
                // the selected entry; a MIDI axis is rewritten when its device id matches, and
                // only when the selected entry has no GUID.
                foreach (AircraftConfiguration ac in profile.configDb.acConfigs)
                {
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        if(ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                {
                                    ga.joystickName = aj.InstanceName;
                                    // Guid.Parse needs a GUID on the available entry, which the
                                    // check above ensures for joystick bindings.
                                    ga.joystickGuid = Guid.Parse(aj.InstanceGuid);
                                }
                            }
                        }
                        else if(ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId == cj.midiDeviceId)
                            ga.midiDeviceId = aj.midiDeviceId;
                        // Every axis's combined key is checked, even when the axis itself did not
                        // match.
                        if (ga.combinedKey != null)
                            ReplaceButton(aj, cj, ga.combinedKey);
                    }
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        ReplaceButton(aj, cj, ghk);
                        if (ghk.combinedKey != null)
                            ReplaceButton(aj, cj, ghk.combinedKey);
                    }
                }
                // Templates get the same rewrite as configurations.
                foreach (AircraftConfiguration ac in profile.configDb.templates)
                {
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        if (ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                {
                                    ga.joystickName = aj.InstanceName;
                                    ga.joystickGuid = Guid.Parse(aj.InstanceGuid);
                                }
                            }
                        }
                        else if (ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId == cj.midiDeviceId)
                            ga.midiDeviceId = aj.midiDeviceId;

                        if (ga.combinedKey != null)
                            ReplaceButton(aj, cj, ga.combinedKey);
                    }
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        ReplaceButton(aj, cj, ghk);
                        if (ghk.combinedKey != null)
                            ReplaceButton(aj, cj, ghk.combinedKey);
                    }
                }
                // The text is swapped with both colons included. Example: with old id 2 and new id
                // 5, ">MIDI:2:" becomes ">MIDI:5:", while ">MIDI:23:" is untouched.
                foreach (Script s in midiOutScripts)
                {
                    s.script = s.script.Replace("MIDI:" + cj.midiDeviceId.ToString() + ":", "MIDI:" + aj.midiDeviceId.ToString() + ":");
                }
                // update the configured joysticks observable collection
                foreach (ConfiguredJoystick ccj in confJoysticks)
                {
                    // cj was taken from this collection, so Equals finds it; the entry takes the
                    // new device's name, GUID and id and turns blue.
                    if (ccj.Equals(cj))
                    {
                        ccj.InstanceName = aj.InstanceName;
                        ccj.InstanceGuid = aj.InstanceGuid;
                        ccj.midiDeviceId = aj.midiDeviceId;
                        ccj.SetBlue();
                        ccj.NotifyOnly();
                        break;
                    }
                }
                doneSomething = true;
                TimedMessageBox.Show(this, "Device replaced", 2);
                return;
            }
            {
                AaoMessageBox.Show(this, "You must select one device in each list!");
                return;
            }
        }

        private void ReplaceButton(AvailableJoystick sourceJoy, ConfiguredJoystick targetJoy, GlobalHotkey ghk)
        {
            // Joystick bindings change only when the selected entry has a GUID and both the name
            // and the GUID string match; MIDI bindings change only when it has none and the ids
            // match; other button types are never touched.
            if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && targetJoy.InstanceGuid != null)
            { 
                if (ghk.joystickName.Equals(targetJoy.InstanceName))
                {
                    if(ghk.GetJoystickGuid().ToString().Equals(targetJoy.InstanceGuid))
                    {
                        ghk.joystickName = sourceJoy.InstanceName;
                        ghk.joystickGuid = Guid.Parse(sourceJoy.InstanceGuid);
                    }
                }
                return;
            }
            if (ghk.ButtonType == BUTTON_TYPE.MIDI && targetJoy.InstanceGuid == null)
            {
                if(ghk.midiDeviceId == targetJoy.midiDeviceId)
                    ghk.midiDeviceId = sourceJoy.midiDeviceId;
                return;
            }
        }

        private void BClear_Click(object sender, RoutedEventArgs e)
        {
            // Check selection, return if empty
            if (lbDatabaseJoysticks.SelectedItem != null)
            {
                // Clear keeps the bindings but detaches them: joystick bindings get the name
                // "Cleared" and an empty GUID, and MIDI bindings call Clear.
                ConfiguredJoystick cj = (ConfiguredJoystick)lbDatabaseJoysticks.SelectedItem;
                string msg = "Do you really want to clear\n";
                msg += cj.DisplayText + "?\n";
                if (AaoMessageBox.Show(this, msg, "Clear device", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;
                foreach (AircraftConfiguration ac in profile.configDb.acConfigs)
                {
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        // Same matching as Replace: name plus GUID string for joystick axes,
                        // device id for MIDI axes when the selected entry has no GUID.
                        if (ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                {
                                    ga.joystickName = "Cleared";
                                    ga.joystickGuid = Guid.Empty;
                                }
                            }
                        }
                        else if (ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId.Equals(cj.midiDeviceId))
                            ga.Clear();

                        // Combined keys are cleared through ClearButton on every axis, matched or
                        // not.
                        if (ga.combinedKey != null)
                            ClearButton(cj, ga.combinedKey);
                    }
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        ClearButton(cj, ghk);
                        if (ghk.combinedKey != null)
                            ClearButton(cj, ghk.combinedKey);
                    }
                }
                // Templates are cleared the same way.
                foreach (AircraftConfiguration ac in profile.configDb.templates)
                {
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        if (ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                {
                                    ga.joystickName = "Cleared";
                                    ga.joystickGuid = Guid.Empty;
                                }
                            }
                        }
                        else if (ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId.Equals(cj.midiDeviceId))
                            ga.Clear();

                        if (ga.combinedKey != null)
                            ClearButton(cj, ga.combinedKey);
                    }
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        ClearButton(cj, ghk);
                        if (ghk.combinedKey != null)
                            ClearButton(cj, ghk.combinedKey);
                    }
                }
                // update the configured joysticks observable collection
                foreach (ConfiguredJoystick ccj in confJoysticks)
                {
                    if (ccj.Equals(cj))
                    {
                        ccj.InstanceName = "Cleared";
                        // Afterwards the entry carries a non-null GUID string, so a later Replace,
                        // Clear or Delete on it takes the joystick branches, matching bindings
                        // named "Cleared" with the empty GUID. Example: Clear, then Replace with a
                        // connected stick, moves all cleared joystick bindings onto that stick.
                        ccj.InstanceGuid = Guid.Empty.ToString();
                        ccj.midiDeviceId = -1;
                        ccj.NotifyOnly();
                        break;
                    }
                }
                doneSomething = true;
                TimedMessageBox.Show(this, "Device cleared", 2);
                return;
            }
            {
                AaoMessageBox.Show(this, "You must select a device in the list to the right!");
                return;
            }
        }

        private void ClearButton(ConfiguredJoystick targetJoy, GlobalHotkey ghk)
        {
            // Matches exactly as ReplaceButton does but detaches instead of rewriting; the early
            // returns keep the MIDI test from running on joystick bindings.
            if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && targetJoy.InstanceGuid != null)
            {
                if (ghk.joystickName.Equals(targetJoy.InstanceName))
                {
                    if (ghk.GetJoystickGuid().ToString().Equals(targetJoy.InstanceGuid))
                    {
                        ghk.joystickName = "Cleared";
                        ghk.joystickGuid = Guid.Empty;
                    }
                }
                return;
            }
            if (ghk.ButtonType == BUTTON_TYPE.MIDI && targetJoy.InstanceGuid == null)
            {
                if(ghk.midiDeviceId.Equals(targetJoy.midiDeviceId))
                    ghk.Clear();
                return;
            }
        }
        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            // Check selection, return if empty
            if (lbDatabaseJoysticks.SelectedItem != null)
            {
                ConfiguredJoystick cj = (ConfiguredJoystick)lbDatabaseJoysticks.SelectedItem;
                string msg = "Do you really want to delete\n";
                msg += cj.DisplayText + "?\n";
                if (AaoMessageBox.Show(this, msg, "Delete device assignments", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;
                foreach (AircraftConfiguration ac in profile.configDb.acConfigs)
                {
                    // Matches are collected first and removed after the loop, since removing from
                    // a List inside its own foreach throws InvalidOperationException.
                    List<GlobalAxis> deletables = new List<GlobalAxis>();
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        if (ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                    deletables.Add(ga);
                            }
                        }
                        else if (ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId.Equals(cj.midiDeviceId))
                            deletables.Add(ga);

                        // A combined key bound to the selected device is dropped by nulling it,
                        // checked for every axis, including axes about to be removed.
                        if (ga.combinedKey != null)
                        {
                            if (DeleteButton(cj, ga.combinedKey))
                                ga.combinedKey = null;
                        }
                    }
                    foreach (GlobalAxis ga in deletables)
                        ac.axis.Remove(ga);
                    // Hotkeys use the same collect-then-remove pattern and the same matching
                    // rules.
                    List<GlobalHotkey> deletable = new List<GlobalHotkey>();
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ghk.joystickName.Equals(cj.InstanceName))
                            {
                                if (ghk.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                    deletable.Add(ghk);
                            }
                        }
                        else if (ghk.ButtonType == BUTTON_TYPE.MIDI && cj.InstanceGuid == null && ghk.midiDeviceId.Equals(cj.midiDeviceId))
                            deletable.Add(ghk);

                        if (ghk.combinedKey != null)
                        {
                            if (DeleteButton(cj, ghk.combinedKey))
                                ghk.combinedKey = null;
                        }
                    }
                    foreach (GlobalHotkey ghk in deletable)
                        ac.buttons.Remove(ghk);
                }
                // Templates lose the same bindings as configurations.
                foreach (AircraftConfiguration ac in profile.configDb.templates)
                {
                    List<GlobalAxis> deletables = new List<GlobalAxis>();
                    foreach (GlobalAxis ga in ac.axis)
                    {
                        if (ga.AxisType == AXIS_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ga.GetJoystickName().Equals(cj.InstanceName))
                            {
                                if (ga.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                    deletables.Add(ga);
                            }
                        }
                        else if (ga.AxisType == AXIS_TYPE.MIDI && cj.InstanceGuid == null && ga.midiDeviceId.Equals(cj.midiDeviceId))
                            deletables.Add(ga);

                        if (ga.combinedKey != null)
                        {
                            if (DeleteButton(cj, ga.combinedKey))
                                ga.combinedKey = null;
                        }
                    }
                    foreach (GlobalAxis ga in deletables)
                        ac.axis.Remove(ga);
                    List<GlobalHotkey> deletable = new List<GlobalHotkey>();
                    foreach (GlobalHotkey ghk in ac.buttons)
                    {
                        if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && cj.InstanceGuid != null)
                        {
                            if (ghk.joystickName.Equals(cj.InstanceName))
                            {
                                if (ghk.GetJoystickGuid().ToString().Equals(cj.InstanceGuid))
                                    deletable.Add(ghk);
                            }
                        }
                        else if (ghk.ButtonType == BUTTON_TYPE.MIDI && cj.InstanceGuid == null && ghk.midiDeviceId.Equals(cj.midiDeviceId))
                            deletable.Add(ghk);

                        if (ghk.combinedKey != null)
                        {
                            if (DeleteButton(cj, ghk.combinedKey))
                                ghk.combinedKey = null;
                        }
                    }
                    foreach (GlobalHotkey ghk in deletable)
                        ac.buttons.Remove(ghk);
                }
                // now remove it from the configured joysticks observable collection
                foreach (ConfiguredJoystick ccj in confJoysticks)
                {
                    if (ccj.Equals(cj))
                    {
                        // Breaking right after Remove keeps the foreach from advancing over the
                        // modified collection.
                        confJoysticks.Remove(ccj);
                        break;
                    }
                }
                doneSomething = true;
                TimedMessageBox.Show(this, "Device referenced deleted", 2);
                return;
            }
            {
                AaoMessageBox.Show(this, "You must select a device in the list to the right!");
                return;
            }
        }

        /// <summary>
        /// Returns true when the hotkey is bound to the selected device, using the rules
        /// ReplaceButton uses; the caller decides what to remove.
        /// </summary>
        private bool DeleteButton(ConfiguredJoystick targetJoy, GlobalHotkey ghk)
        {
            if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK && targetJoy.InstanceGuid != null)
            {
                if (ghk.joystickName.Equals(targetJoy.InstanceName))
                {
                    if (ghk.GetJoystickGuid().ToString().Equals(targetJoy.InstanceGuid))
                        return true;
                }
            }
            else if (ghk.ButtonType == BUTTON_TYPE.MIDI && targetJoy.InstanceGuid == null)
            {
                if (ghk.midiDeviceId.Equals(targetJoy.midiDeviceId))
                    return true;
            }
            return false;
        }
        public void ListBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shows the double-clicked configured entry in a modal dialog owned by this window.
            ConfiguredJoystickDetails window = new ConfiguredJoystickDetails((ConfiguredJoystick)((ListBoxItem)sender).Content);
            window.Owner = this;
            window.ShowDialog();
        }

        private void OnItemMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (sender is ListBoxItem)
                {
                    // Copies the GUID of a right-clicked available device; for entries without a
                    // GUID, or when the clipboard cannot be opened, the exception is swallowed and
                    // nothing is copied.
                    Clipboard.SetText(((AvailableJoystick)((ListBoxItem)sender).Content).InstanceGuid.ToString());
                }
            }
            catch
            {
                // do nothing
            }
        }
    }
}
