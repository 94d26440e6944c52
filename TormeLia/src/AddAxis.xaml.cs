/*
 * Lets the user build one axis mapping by moving a physical control, choosing what it drives in
 * the simulator, and hands the result to listeners of OnAxisAdd. A Windows Forms timer polls every
 * DirectInput and XInput device and drains the shared MIDI queue, writing the first detected input
 * into currentAxis. The section the user last activated (activeInput) decides whether input
 * becomes the main axis or the combo key, and which target combo box or text box is shown. The
 * target handlers clear the other target selections, so the Add button sees one target plus one
 * input source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;

namespace TormeLia
{
    /// <summary>
    /// Interaktionslogik für AddAxis.xaml
    /// </summary>
    public partial class AddAxis : Window
    {
        /// <summary>
        /// Own copy of the device list handed in by the caller; the poll timer walks it in order,
        /// so the earliest device with a detected change wins each tick.
        /// </summary>
        private List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        private List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
        /// <summary>
        /// Every distinct MIDI control seen while the window is open; a repeat event is merged into
        /// its stored entry instead of being added again.
        /// </summary>
        private List<MidiEvent> midiEventList = new List<MidiEvent>();
        
        /// <summary>
        /// Assigned strings of controls the user marked to skip; the poll builds the same string
        /// through dummyAxis and compares, so the text format must match exactly.
        /// </summary>
        private List<string> ignoredAxis = new List<string>();  
        /// <summary>
        /// Device display texts to skip. Joysticks are matched by DisplayText and MIDI devices
        /// through IsMidiEventFromDevice.
        /// </summary>
        private List<string> ignoredDevices = new List<string>();       

        /// <summary>
        /// Drives JoystickDefTimer_Tick, the single place where device, gamepad and MIDI input is
        /// turned into an assignment.
        /// </summary>
        private System.Windows.Forms.Timer joystickDefTimer;
        /// <summary>
        /// The mapping under construction; it is what OnAxisAdd receives, so every UI handler
        /// writes straight into it.
        /// </summary>
        private GlobalAxis currentAxis;
        /// <summary>
        /// Scratch axis, reused to compute the Assigned string of a moved control so it can be
        /// checked against ignoredAxis without touching currentAxis.
        /// </summary>
        private GlobalAxis dummyAxis;
        private System.Windows.Forms.Timer logTimer;
        /// <summary>
        /// Combo box that the event tree writes its choice into; set just before the tree window
        /// opens or on a right click.
        /// </summary>
        private ComboBox selectedBox;
        /// <summary>
        /// Which section is active. It steers the poll (combo key or main axis), the keyboard hook
        /// and the LED images.
        /// </summary>
        private INPUT_TYPE activeInput;
        /// <summary>
        /// Display text of the device the poll is locked to, or null to accept every device;
        /// "Keyboard" is also a valid lock value.
        /// </summary>
        private string isolatedJoystick;

        public delegate void AddAxisDelegate(GlobalAxis _args);
        /// <summary>
        /// Raised once from bKeyAdd_Click with currentAxis after validation, just before the window
        /// closes.
        /// </summary>
        public event AddAxisDelegate OnAxisAdd;

        /// <summary>
        /// The device lists are copied, and polling starts here, before the window has loaded.
        /// </summary>
        public AddAxis(List<ActiveJoystick> allJoysticks, List<MidiDeviceInfo> midiInputDevices)
        {
            InitializeComponent();
            this.Loaded += AddAxis_Loaded;
            this.Closing += AddAxis_Closing;

            // AddRange copies only the references into this window's own lists, so the caller can
            // change its lists without changing which devices are polled here.
            this.allJoysticks.AddRange(allJoysticks);
            this.midiInputDevices.AddRange(midiInputDevices);   

            joystickDefTimer = new System.Windows.Forms.Timer();
            // 10 ms between ticks; each tick records at most one joystick or gamepad change.
            joystickDefTimer.Interval = 10;
            joystickDefTimer.Tick += JoystickDefTimer_Tick;
            joystickDefTimer.Start();

            // Per-second device state logging runs only when device tracking is switched on;
            // logTimer stays null otherwise, which AddAxis_Closing checks.
            if (Definitions.TrackDevices)
            {
                logTimer = new System.Windows.Forms.Timer();
                logTimer.Interval = 1000 * 1;
                logTimer.Tick += LogTimer_Tick;
                logTimer.Start();
            }

            dummyAxis = new GlobalAxis();
            // Starts with no target, an empty GUID and -1 for the numeric source fields;
            // bKeyAdd_Click treats an empty GUID with a negative MIDI channel as "no input yet".
            currentAxis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
        }


        /// <summary>
        /// Restores the saved window position, fills the three combo boxes with their placeholder
        /// entries, hooks the keyboard and starts in main-axis mode.
        /// </summary>
        private void AddAxis_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                // If reading or applying the saved position throws, the window falls back to
                // centring on its owner.
                this.Left = Properties.Settings.Default.AddAxisWindowLocationLeft;
                this.Top = Properties.Settings.Default.AddAxisWindowLocationTop;
            }
            catch
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            // 650 with a zero-height trigger row is the compact layout; event and virtual-key
            // modes switch to 740 with a 90-high row.
            mainGrid.Height = 650;
            rowTrigger.Height = new GridLength(0);  

            // Index 0 of cbActions is this "None" entry; CbActions_SelectionChanged ignores index
            // 0, so selecting it does nothing.
            GlobalAxis ga = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
            ga.Action = "None";
            cbActions.Items.Add(ga);

            foreach (GlobalAxis k in Definitions.Instance.axisDefinitions)
            {
                cbActions.Items.Add(k);
            }

            // Placeholder at index 0 of cbEvents, skipped by CbEvents_SelectionChanged for the
            // same reason.
            cbEvents.Items.Add(new SimConnectDefinitions.FlightSimEvent("NONE", "NONE", "None"));
            cbJoysticks.Items.Clear();
            // "-" at index 0 means no device; bLockDevice_Click refuses to lock onto it.
            cbJoysticks.Items.Add("-");
            cbJoysticks.Items.Add("Keyboard");
            // The keyboard is not polled by the timer; key presses reach KeyboardHook_OnKeyAction
            // through this hook instead.
            Helpers.KeyboardHook.Start();
            Helpers.KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;
            cbJoysticks.SelectedIndex = 0;

            activeInput = INPUT_TYPE.MAIN_AXIS;
            HandleLeds();

        }

        /// <summary>
        /// Saves the position, detaches from the keyboard hook and stops both timers so no tick
        /// touches the closed window.
        /// </summary>
        private void AddAxis_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                Properties.Settings.Default.AddAxisWindowLocationLeft = this.Left;
                Properties.Settings.Default.AddAxisWindowLocationTop = this.Top;
                Properties.Settings.Default.Save();
            }
            catch { }
            // Without this the hook would keep calling into this window after it closes.
            Helpers.KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;

            if (logTimer != null)
            {
                logTimer.Stop();
            }

            joystickDefTimer.Stop();
        }

        /// <summary>
        /// Runs every 10 ms. Joysticks and gamepads are checked first; the first button, POV or
        /// axis change found is written to currentAxis and the method returns. Only if none is
        /// found is the MIDI queue drained, so a busy device delays MIDI processing to a later
        /// tick. Ignored devices and controls are skipped with continue.
        /// </summary>
        private void JoystickDefTimer_Tick(object sender, EventArgs e)
        {
            // Combo mode needs a key object to write into; BClearCombo_Click may have set it to
            // null, so it is recreated here on the next tick.
            if (activeInput == INPUT_TYPE.COMBO_BUTTON && currentAxis != null)
            {
                if (currentAxis.combinedKey == null)
                {
                    currentAxis.combinedKey = new GlobalHotkey(true);
                }
            }

            foreach (ActiveJoystick joy in allJoysticks)
            {
                // A device passes only if nothing is locked or it is the locked one, and it is not
                // on the ignore list.
                if ((isolatedJoystick == null || joy.DisplayText.Equals(isolatedJoystick)) && !ignoredDevices.Contains(joy.DisplayText))
                {
                    if (joy.joystick != null)
                    {
                        try
                        {
                            // DirectInput path. Any exception while reading this device is
                            // swallowed and the loop moves to the next device.
                            SharpDX.DirectInput.JoystickState state = new SharpDX.DirectInput.JoystickState();
                            joy.joystick.GetCurrentState(ref state);

                            if (activeInput == INPUT_TYPE.COMBO_BUTTON && currentAxis != null)
                            {
                                // check for pressed joystick buttons
                                List<int> changedButtons = joy.GetChangedButtons(state);

                                foreach (int button in changedButtons)
                                {
                                    // GetChangedButtons also reports releases; only a button that
                                    // is now down is taken as the combo key.
                                    if (state.Buttons[button])
                                    {
                                        // A keyboard hotkey is unregistered and any other earlier
                                        // assignment cleared before switching to a joystick
                                        // button; an existing joystick assignment is overwritten
                                        // without a clear.
                                        if (currentAxis.combinedKey.ButtonType == BUTTON_TYPE.HOTKEY)
                                        {
                                            currentAxis.combinedKey.Unregister();
                                        }
                                        if (currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
                                        {
                                            currentAxis.combinedKey.Clear();
                                        }
                                        currentAxis.combinedKey.SetJoystick(joy.joystick.Information.InstanceGuid, joy.joystick.Information.InstanceName, button, false);

                                        tbShiftJoyControl.Text = currentAxis.combinedKey.Assigned;
                                        // Returning here means the axis check and MIDI queue wait
                                        // for a later tick.
                                        return;
                                    }
                                }

                                // without pressed button, check the POV controllers
                                for (int i = 0; i < joy.joystick.Capabilities.PovCount; i++)
                                {
                                    // POV readings are checked only when no button was newly
                                    // pressed; a negative reading is skipped and the first
                                    // non-negative one is stored with its POV index.
                                    int povCrossing = state.PointOfViewControllers[i];
                                    if (povCrossing >= 0)
                                    {
                                        if (currentAxis.combinedKey.ButtonType == BUTTON_TYPE.HOTKEY)
                                        {
                                            currentAxis.combinedKey.Unregister();
                                        }
                                        if (currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
                                        {
                                            currentAxis.combinedKey.Clear();
                                        }
                                        currentAxis.combinedKey.SetJoystick(joy.joystick.Information.InstanceGuid, joy.joystick.Information.InstanceName, i, povCrossing, false);

                                        tbShiftJoyControl.Text = currentAxis.combinedKey.Assigned;
                                        return;
                                    }
                                }
                            }

                            // if before an axis movement, nothing has been found, check for axis
                            AxisValue axisMoved = joy.GetChangedAxis(state, isolatedJoystick != null);

                            // The true flag is passed whenever a device is locked, so the axis
                            // change detection can behave differently for an isolated device.
                            if (axisMoved != null)
                            {
                                // Builds the Assigned string for this control in dummyAxis; if the
                                // user ignored it, the next device is tried rather than stopping
                                // the tick.
                                if (ignoredAxis.Count > 0)
                                {
                                    dummyAxis.Clear();
                                    dummyAxis.SetJoystick(joy.joystick.Information.InstanceGuid, joy.joystick.Information.InstanceName, axisMoved.property);
                                    if (ignoredAxis.Contains(dummyAxis.Assigned))
                                    {
                                        continue;
                                    }
                                }

                                // Shows the raw axis value as a whole number with invariant
                                // formatting, e.g. 32767.4 becomes "32767".
                                lbAxVal.Content = axisMoved.value.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);

                                // The moved axis replaces whatever input was assigned before, and
                                // the device and control boxes are refreshed to match.
                                currentAxis.SetJoystick(joy.joystick.Information.InstanceGuid, joy.joystick.Information.InstanceName, axisMoved.property);
                                SetAssignedBoxes(currentAxis);

                                if (currentAxis.assignedAxis == null)
                                {
                                    // With no target chosen yet, a placeholder target is created
                                    // so the device range below has somewhere to live.
                                    currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis("Dummy", null, 0, 1);
                                }
                                // DirectInput and XInput axes are reported on a 16-bit range here:
                                // minimum 0, centre 32767, maximum 65535.
                                currentAxis.assignedAxis.deviceMin = 0;
                                currentAxis.assignedAxis.deviceCenter = 32767;
                                currentAxis.assignedAxis.deviceMax = 65535;
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }
                    else if (joy.gamepad != null) // XInput
                    {
                        SharpDX.XInput.State state;
                        try
                        {
                            // XInput path; if the gamepad cannot be read this tick, it is skipped
                            // and the next device is checked.
                            state = joy.gamepad.GetState();
                        }
                        catch
                        {
                            continue;
                        }

                        if (activeInput == INPUT_TYPE.COMBO_BUTTON && currentAxis != null)
                        {
                            // check for pressed Gamepad buttons
                            List<int> pressedButtons = joy.GetPressedButtons(state.Gamepad);

                            // For gamepads the currently pressed buttons are used, so holding a
                            // button keeps reassigning it; the first one wins.
                            foreach (int button in pressedButtons)
                            {
                                if (currentAxis.combinedKey.ButtonType == BUTTON_TYPE.HOTKEY)
                                {
                                    currentAxis.combinedKey.Unregister();
                                }
                                if (currentAxis.combinedKey.ButtonType != BUTTON_TYPE.JOYSTICK)
                                {
                                    currentAxis.combinedKey.Clear();
                                }
                                currentAxis.combinedKey.SetJoystick(joy.gamePadGuid, joy.DisplayText, button, false);

                                tbShiftJoyControl.Text = currentAxis.combinedKey.Assigned;
                                return;
                            }
                        }

                        // Same handling as the DirectInput axis path, using the gamepad GUID and
                        // display text as the source.
                        AxisValue axisMoved = joy.GetChangedAxis(state.Gamepad);

                        if (axisMoved != null)
                        {
                            if (ignoredAxis.Count > 0)
                            {
                                dummyAxis.Clear();
                                dummyAxis.SetJoystick(joy.gamePadGuid, joy.DisplayText, axisMoved.property);
                                if (ignoredAxis.Contains(dummyAxis.Assigned))
                                {
                                    continue;
                                }
                            }

                            lbAxVal.Content = axisMoved.value.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);

                            currentAxis.SetJoystick(joy.gamePadGuid, joy.DisplayText, axisMoved.property);
                            SetAssignedBoxes(currentAxis);

                            if (currentAxis.assignedAxis == null)
                            {
                                currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis("Dummy", null, 0, 1);
                            }
                            currentAxis.assignedAxis.deviceMin = 0;
                            currentAxis.assignedAxis.deviceCenter = 32767;
                            currentAxis.assignedAxis.deviceMax = 65535;
                            return;
                        }
                    }
                }
            }  // foreach

            // check for incoming MIDI events
            InputEvent evt = null;

            // Drains every queued event from the shared queue, so events not used here are
            // consumed and lost to other readers.
            while (MainWindow._InputEventQueue.TryDequeue(out evt))    // get MIDI event from queue
            {
                if (evt is MidiEvent)
                {
                    MidiEvent _me = (MidiEvent)evt;
                    // When a device is locked, only MIDI events that IsMidiEventFromDevice
                    // attributes to it are considered.
                    if (isolatedJoystick == null || IsMidiEventFromDevice(isolatedJoystick, _me.deviceId))
                    {
                        // Only NOTE_CC events can be assigned; other MIDI event types are dequeued
                        // and dropped.
                        if (_me.eventType == MidiEventType.NOTE_CC)
                        {
                            bool ignore = false;
                            // Any match against the ignored device list drops the event.
                            foreach (string s in ignoredDevices)
                            {
                                if (IsMidiEventFromDevice(s, _me.deviceId))
                                {
                                    ignore = true;
                                    break;
                                }
                            }

                            if (!ignore)
                            {
                                // update existing or add new event to internal midi event list
                                bool found = false;
                                // Equals identifies the same control; its stored entry is updated
                                // and used from here on so later fields reflect the merged state.
                                foreach (MidiEvent _meL in midiEventList)
                                {
                                    if (_meL.Equals(_me))
                                    {
                                        found = true;
                                        _meL.Update(_me, false);
                                        _me = _meL;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    midiEventList.Add(_me);
                                }


                                // Same ignore check as for joysticks, using the MIDI device,
                                // channel and event ID; continue moves to the next queued event.
                                if (ignoredAxis.Count > 0)
                                {
                                    dummyAxis.Clear();
                                    dummyAxis.SetMidiEvent(_me.deviceId, _me.midiChannel, _me.eventId);
                                    if (ignoredAxis.Contains(dummyAxis.Assigned))
                                    {
                                        continue;
                                    }
                                }

                                // In combo mode the event becomes the combo key and the main axis
                                // is left untouched. combinedKey exists here because the top of
                                // the tick creates it in this mode.
                                if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                                {
                                    currentAxis.combinedKey.SetMidiEvent(_me.deviceId, _me.midiChannel, _me.eventId, _me.encoderType, false, false);
                                    tbShiftJoyControl.Text = currentAxis.combinedKey.Assigned;
                                }
                                else
                                {
                                    // Shows the event's data value as a whole number, the same way
                                    // joystick axis values are shown.
                                    lbAxVal.Content = _me.eventData.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);

                                    currentAxis.SetMidiEvent(_me.deviceId, _me.midiChannel, _me.eventId);
                                    if (currentAxis.assignedAxis == null)
                                    {
                                        currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis("Dummy", null, 0, 1);
                                    }
                                    // MIDI axes get no deadzone; joystick axes keep whatever
                                    // deadzone their target had.
                                    currentAxis.assignedAxis.deadzone = 0;

                                    if (evt is MidiAxisEvent)
                                    {
                                        // Axis events carry their own range; the centre is taken
                                        // as half the maximum, ignoring deviceMin.
                                        currentAxis.assignedAxis.deviceMin = ((MidiAxisEvent)evt).deviceMin;
                                        currentAxis.assignedAxis.deviceMax = ((MidiAxisEvent)evt).deviceMax;
                                        currentAxis.assignedAxis.deviceCenter = currentAxis.assignedAxis.deviceMax / 2;
                                    }
                                    else
                                    {
                                        // if controller is a button, set to 7 Bit 
                                        currentAxis.assignedAxis.deviceMin = 0;
                                        // Anything else is treated as a 7-bit control: 0 to 127
                                        // with 63 as centre.
                                        currentAxis.assignedAxis.deviceCenter = 63;
                                        currentAxis.assignedAxis.deviceMax = 127;
                                    }
                                    SetAssignedBoxes(currentAxis);
                                }
                            }
                        }                        
                    }
                }
            }  // while incoming events
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds the mapping only if it has both a target and an input source; otherwise the click
        /// does nothing and the window stays open.
        /// </summary>
        private void bKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            // check if input is valid:
            // Action is set and assigned Key isnt empty
            if (currentAxis != null && currentAxis.assignedAxis != null)
            {
                // The target can be a simulator event, simulator variable, script variable,
                // virtual event or input event; any one is enough.
                if (currentAxis.assignedAxis.SimulatorEventName != null ||
                    currentAxis.assignedAxis.SimulatorVariableName != null ||
                    currentAxis.assignedAxis.ScriptVariableName != null ||
                    currentAxis.assignedAxis.AssignedVirtualEvent != "None" ||
                    currentAxis.assignedAxis.MsfsInputEventName != null)
                {
                    // An input source is a non-empty device GUID from a joystick or gamepad, or a
                    // MIDI channel of 0 or more.
                    if (!(currentAxis.joystickGuid.Equals(Guid.Empty)) || currentAxis.midiChannel >= 0)
                    {
                        // Radio buttons and min/max text are copied into the target only now, so
                        // edits made earlier in the dialog are read at this point.
                        SetRadioButtonsToAxis();

                        if (OnAxisAdd != null)
                        {
                            OnAxisAdd(currentAxis);
                        }
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads each radio button group into the target. Later checks overwrite earlier ones, so
        /// rbNone sets repeat to NONE first and any checked repeat button then replaces it.
        /// </summary>
        private void SetRadioButtonsToAxis()
        {
            if (rbNone.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.NONE;
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.NONE;
            }

            if (rbBoth.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.BOTH;
            }
            if (rbUp.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.UP;
            }
            if (rbDown.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerDir = TRIGGER_DIRECTION.DOWN;
            }

            // Repeat speed is set only by whichever repeat button is checked; if none is, the
            // value from rbNone or the clone stays.
            if (rbRepeatOff.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.NONE;
            }
            if (rbRepeatSlow.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.SLOW;
            }
            if (rbRepeatMedium.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.MEDIUM;
            }
            if (rbRepeatFast.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.FAST;
            }
            if (rbRepeatProgressive.IsChecked.Value)
            {
                currentAxis.assignedAxis.triggerRepeat = TRIGGER_REPEAT.PROGRESSIVE;
            }

            // onChangeOnly false sends the value continuously, true only when it changes.
            if (rbContinuously.IsChecked.Value)
            {
                currentAxis.assignedAxis.onChangeOnly = false;
            }
            if (rbOnChange.IsChecked.Value)
            {
                currentAxis.assignedAxis.onChangeOnly = true;
            }            

            // If neither output type is checked, the target keeps the type it already had.
            if (rbFloat.IsChecked.Value)
            {
                currentAxis.assignedAxis.outputType = OUTPUT_TYPE.FLOAT;
            }
            if (rbInt.IsChecked.Value)
            {
                currentAxis.assignedAxis.outputType = OUTPUT_TYPE.INT;
            }

            try
            {
                // Parsed with invariant culture, so "0.5" works and "0,5" throws; the exception is
                // swallowed. If only Max fails, the new Min has already been stored.
                currentAxis.assignedAxis.MinValue = double.Parse(tbAxisMin.Text, System.Globalization.CultureInfo.InvariantCulture);
                currentAxis.assignedAxis.MaxValue = double.Parse(tbAxisMax.Text, System.Globalization.CultureInfo.InvariantCulture); ;
            }
            catch { }
        }

        /// <summary>
        /// Picks a predefined axis as target. The definition is cloned so that edits in this dialog
        /// leave the shared definitions list unchanged, and the other target choices are cleared.
        /// </summary>
        private void CbActions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the "None" placeholder; a null selection gives -1, so both are ignored.
            if (cbActions.SelectedIndex > 0)
            {
                activeInput = INPUT_TYPE.MAIN_AXIS;
                HandleLeds();

                GlobalAxis ga = (GlobalAxis)cbActions.SelectedItem;

                if (currentAxis == null)
                {
                    // Only reached if currentAxis was set to null; the constructor and other
                    // handlers always create it.
                    currentAxis = new GlobalAxis(ga.assignedAxis, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
                }

                if (ga.assignedAxis == null)
                {
                    currentAxis.assignedAxis = null;
                }
                else
                {
                    // For a MIDI source the clone gets the 0, 63, 127 values that the poll uses
                    // for a 7-bit control range.
                    if (currentAxis.midiChannel >= 0)
                    {
                        currentAxis.assignedAxis = ga.assignedAxis.CloneTo(0, 63, 127);
                    }
                    else
                    {
                        currentAxis.assignedAxis = ga.assignedAxis.Clone();
                    }
                    // The action shown for the mapping follows the label of the chosen target.
                    currentAxis.Action = currentAxis.assignedAxis.Label;
                }

                // Predefined axes use the compact layout with the trigger row hidden.
                mainGrid.Height = 650;
                rowTrigger.Height = new GridLength(0);
                cbEvents.SelectedItem = null;
                cbEvents.ToolTip = null;
                // Clears any virtual key so the chosen action is the only target; the null
                // arguments work because the handler ignores them.
                BClearVirtual_Click(null, null);
                tbScriptVar.Text = null;

                if (currentAxis != null && currentAxis.assignedAxis != null)
                {
                    // Picks float or int output from the target's range before showing the min and
                    // max values.
                    SetMinMaxPrecision();

                    tbAxisMax.Text = currentAxis.assignedAxis.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
                    tbAxisMin.Text = currentAxis.assignedAxis.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
                }
            }
        }

        /// <summary>
        /// Ranges no wider than 2 are treated as fractional and switch to float output; e.g. -1 to
        /// 1 gives float, 0 to 16383 gives int.
        /// </summary>
        private void SetMinMaxPrecision()
        {
            if (Math.Abs(currentAxis.assignedAxis.MaxValue - currentAxis.assignedAxis.MinValue) <= 2)
            {
                tbAxisMax.OverridePrecision = true;
                tbAxisMin.OverridePrecision = true;
                rbFloat.IsChecked = true;
            }
            else
            {
                tbAxisMax.OverridePrecision = false;
                tbAxisMin.OverridePrecision = false;
                rbInt.IsChecked = true;
            }
        }


        /// <summary>
        /// Picks a simulator event as target, builds a new axis from the event's name, range and
        /// type, switches to the tall layout with the trigger options shown, and clears the other
        /// targets.
        /// </summary>
        private void CbEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            // A null selection or the "NONE" placeholder at index 0 is ignored, so clearing the
            // box from other handlers does not re-trigger this.
            if (cbEvents.SelectedItem != null && cbEvents.SelectedIndex > 0)
            {
                activeInput = INPUT_TYPE.EVENT_AXIS;
                HandleLeds();

                SimConnectDefinitions.FlightSimEvent fse = (SimConnectDefinitions.FlightSimEvent)cbEvents.SelectedItem;

                // The event name fills both name arguments of the new axis.
                SimConnectDefinitions.FlightSimAxis fsa = new SimConnectDefinitions.FlightSimAxis(
                    fse.SimulatorEventName, fse.SimulatorEventName, 
                    fse.MinValue, 
                    fse.MaxValue, 
                    fse.type
                    );

                if (currentAxis == null)
                {
                    currentAxis = new GlobalAxis(fsa, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
                }

                // A MIDI source gets a copy with the 0, 63, 127 range; other sources use the new
                // axis as is.
                if (currentAxis.midiDeviceId >= 0)
                {
                    currentAxis.assignedAxis = fsa.CloneTo(0, 63, 127);
                }
                else
                {
                    currentAxis.assignedAxis = fsa;
                }
                
                currentAxis.Action = fsa.Label;

                cbEvents.ToolTip = fsa.Label;

                // Events show the trigger row (90 high) for direction and repeat settings, so the
                // window grows to 740.
                mainGrid.Height = 740;
                rowTrigger.Height = new GridLength(90);

                // Clearing cbActions raises its selection handler, which ignores a null selection.
                cbActions.SelectedItem = null;
                cbActions.Text = "";
                BClearVirtual_Click(null, null);
                tbScriptVar.Text = null;

                if (currentAxis.assignedAxis != null)
                {
                    SetMinMaxPrecision();

                    tbAxisMax.Text = currentAxis.assignedAxis.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
                    tbAxisMin.Text = currentAxis.assignedAxis.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
                }   
            }
        }
        
        /// <summary>
        /// Removes the combo key; if combo mode is still active, the next tick creates an empty one
        /// again.
        /// </summary>
        private void BClearCombo_Click(object sender, RoutedEventArgs e)
        {
            currentAxis.combinedKey = null;
            tbShiftJoyControl.Text = "None";
        }

        /// <summary>
        /// Logs every device's state once a second. Any exception, e.g. from an entry that has no
        /// DirectInput device, is logged together with the device text instead of being raised.
        /// </summary>
        private void LogTimer_Tick(object sender, EventArgs e)
        {
            foreach (ActiveJoystick aj in allJoysticks)
            {
                try
                {
                    SharpDX.DirectInput.JoystickState state = new SharpDX.DirectInput.JoystickState();
                    aj.joystick.GetCurrentState(ref state);

                    Definitions.Instance.logIt(aj.StateString);
                }
                catch (Exception exc)
                {
                    Definitions.Instance.logIt(aj.DisplayText + " Ex: " + exc.Message);
                }
            }
        }


        /// <summary>
        /// Right click resets the box to its placeholder at index 0 and remembers it as the box the
        /// event tree fills.
        /// </summary>
        private void CbKeyEvt_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            selectedBox = (ComboBox)sender;
            selectedBox.SelectedIndex = 0;
        }

        private void EventTree_Closed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Takes the item chosen in the event tree and puts the matching event into selectedBox.
        /// Simulator events are searched first, then aircraft interface events; if neither matches
        /// and the item is an input event, a new event is built.
        /// </summary>
        private void EventTree_OnItemSelected(EventTreeSelection _args)
        {
            foreach (SimConnectDefinitions.FlightSimEvent fse in SimConnectDefinitions.FlightSimEventList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fse))
                {
                    // SetMinMax to -16kto16k for scripts
                    if (Definitions.Instance.IsScript(fse.SimulatorEventName))
                    {
                        // Script events get a range of -16384 to 16384. This changes the shared
                        // list entry itself, so the range stays for later uses.
                        fse.MinValue = -16 * 1024;
                        fse.MaxValue = 16 * 1024;
                    }

                    // Adding only when missing keeps the list free of duplicates; selecting it
                    // raises the box's selection handler, which builds the target.
                    if (!selectedBox.Items.Contains(fse))
                    {
                        selectedBox.Items.Add(fse);
                    }
                    selectedBox.SelectedItem = fse;
                    BClearVirtual_Click(null, null);
                    return;
                }
            }
            // Aircraft interface events are matched the same way but keep their own range.
            foreach (SimConnectDefinitions.FlightSimEvent fse in SimConnectDefinitions.AircraftInterfaceList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fse))
                {
                    if (!selectedBox.Items.Contains(fse))
                    {
                        selectedBox.Items.Add(fse);
                    }
                    selectedBox.SelectedItem = fse;
                    BClearVirtual_Click(null, null);
                    return;
                }
            }

            // inputEvents entry not found -> build new Event
            if (_args.group.Equals(Definitions.IE_GROUP) || _args.header.Contains("IE:"))
            {
                // Input events not found in either list get a new event whose description and name
                // are the tree's event ID.
                SimConnectDefinitions.FlightSimEvent fse = new SimConnectDefinitions.FlightSimEvent();
                fse.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                fse.type = SimConnectDefinitions.FS_EVENT_TYPE.INPUT_EVENT;
                fse.Description = _args.eventId;
                fse.SimulatorEventName = _args.eventId;

                // carry out MinMax from last entry
                if (currentAxis.assignedAxis != null)
                {
                    // The previous target's range is carried over; Convert.ToInt32 rounds to
                    // nearest with ties to even, so 2.5 becomes 2.
                    fse.MinValue = Convert.ToInt32(this.currentAxis.assignedAxis.MinValue);
                    fse.MaxValue = Convert.ToInt32(this.currentAxis.assignedAxis.MaxValue);
                }

                // Added without a duplicate check, so picking the same new input event twice
                // leaves two entries.
                selectedBox.Items.Add(fse);
                selectedBox.SelectedItem = fse;
                BClearVirtual_Click(null, null);
            }
        }

        /// <summary>
        /// The toggle option needs a combo key; without one the tick box is unticked again.
        /// </summary>
        private void CbShiftToggle_Click(object sender, RoutedEventArgs e)
        {
            if (currentAxis != null && currentAxis.combinedKey != null)
            {
                currentAxis.combinedKey.comboIsToggle = cbShiftToggle.IsChecked.Value;
            }
            else
            {
                cbShiftToggle.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as the toggle option: without a combo key the tick box cannot stay ticked.
        /// </summary>
        private void CbShiftSuppress_Click(object sender, RoutedEventArgs e)
        {
            if (currentAxis != null && currentAxis.combinedKey != null)
            {
                currentAxis.combinedKey.comboSuppressesEvent = cbShiftSuppress.IsChecked.Value;
            }
            else
            {
                cbShiftSuppress.IsChecked = false;
            }
        }

        /// <summary>
        /// Replaces the normal drop-down with the modal event tree, which writes its choice back
        /// through EventTree_OnItemSelected into this box.
        /// </summary>
        private void CbEvents_DropDownOpened(object sender, EventArgs e)
        {
            // Closes the list first so only the tree window appears.
            cbEvents.IsDropDownOpen = false;
            selectedBox = (ComboBox)sender;

            // ShowDialog blocks until the tree closes, so the selection handler runs while this
            // window is waiting.
            EventTree evtT = new EventTree(null, false, false, false, false, true, true);
            evtT.OnItemSelected += EventTree_OnItemSelected;
            evtT.Closed += EventTree_Closed;
            evtT.Owner = this;
            evtT.ShowDialog();
        }
               

        /// <summary>
        /// Switches to combo recording; the tick and keyboard hook then write the next button, POV,
        /// key or MIDI event into the combo key.
        /// </summary>
        private void ICombo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.COMBO_BUTTON;
            HandleLeds();
            tbShiftJoyControl.Focus();
        }

        /// <summary>
        /// Shows the on or off image on one LED; OnLoad reads the image fully during EndInit so the
        /// file is not kept open.
        /// </summary>
        private void HandleLed(Image img, bool val)
        {
            if (val)
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(Definitions.iconLedOn);
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                img.Source = bitmapImage;
            }
            else
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(Definitions.iconDisConnected);
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                img.Source = bitmapImage;
            }
        }


        /// <summary>
        /// Records keyboard keys as combo keys only. Keys are ignored while a custom label is typed
        /// or when another device is locked; in the other modes nothing happens.
        /// </summary>
        private void KeyboardHook_OnKeyAction(Helpers.KeyArgs _args)
        {
            // Without this, typing a label would also be recorded as a combo key.
            if (activeInput == INPUT_TYPE.CUSTOM_LABEL || (isolatedJoystick != null && !(isolatedJoystick.Equals("Keyboard"))))
                return;

            // shift button enabled as dedicated record button
            else if (activeInput == INPUT_TYPE.COMBO_BUTTON && currentAxis != null)
            {
                // The hook can fire before the next tick has created the combo key, so it is
                // created here too.
                if (currentAxis.combinedKey == null)
                {
                    currentAxis.combinedKey = new GlobalHotkey(true);
                }

                GlobalHotkey ghk = currentAxis.combinedKey;

                // Any non-hotkey assignment (joystick, POV, MIDI) is cleared before the key is
                // stored; an existing hotkey is simply replaced by SetKey.
                if (ghk.ButtonType != BUTTON_TYPE.HOTKEY)
                {
                    ghk.Clear();
                }

                ghk.SetKey((System.Windows.Forms.Keys)_args.key);
                tbShiftJoyControl.Text = ghk.Assigned;
            }
        }


        /// <summary>
        /// Choosing a different device in axis or event mode removes the current input, since the
        /// old control does not belong to the new device.
        /// </summary>
        private void CbJoysticks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbJoysticks.SelectedItem != null && currentAxis != null)
            {
                if (activeInput == INPUT_TYPE.MAIN_AXIS || activeInput == INPUT_TYPE.EVENT_AXIS)
                {
                    // SetAssignedBoxes selects the current device itself; because the names match,
                    // that selection does not clear the axis.
                    if (!(currentAxis.AssignedDevice.Equals(cbJoysticks.SelectedItem.ToString())))
                    {

                        currentAxis.Clear();
                        tbJoyControl.Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Resets the lock and then toggles it, so closing the list locks onto the chosen device,
        /// or stays unlocked when "-" is chosen.
        /// </summary>
        private void cbJoysticks_DropDownClosed(object sender, EventArgs e)
        {
            isolatedJoystick = null;
            bLockDevice_Click(null, null);
        }

        /// <summary>
        /// Mirrors the text into the tooltip unless it is empty or "none" in any case; in those
        /// cases the previous tooltip stays.
        /// </summary>
        private void TbKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (!(tb.Text == string.Empty) && !(tb.Text.ToLower().Equals("none")))
            {
                tb.ToolTip = tb.Text;                
            }
        }

        /// <summary>
        /// Makes sure a target exists, switches to virtual-key mode with the trigger row shown,
        /// clears the other targets and opens the virtual key dialog on the target.
        /// </summary>
        private void IVirtualKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentAxis == null)
            {
                currentAxis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
            }

            // A new "Virtual" target with range 0 to 1 is created when none exists.
            if (currentAxis.assignedAxis == null)
            {
                currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis("Virtual", null, 0, 1);
            }
            else if (currentAxis.assignedAxis.AssignedVirtualEvent.Equals("None"))
            {
                // A target without a virtual event is replaced, so a previous simulator target is
                // not reused for a virtual key.
                currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis("");
            }            

            activeInput = INPUT_TYPE.VIRTUAL_KEY;
            HandleLeds();
            mainGrid.Height = 740;
            rowTrigger.Height = new GridLength(90);
            cbEvents.SelectedItem = null;
            cbEvents.Text = "";
            cbActions.SelectedItem = null;
            cbActions.Text = "";
            tbScriptVar.Text = null;

            // The dialog edits the target object passed in; Vassi_Closed then reads the result
            // from currentAxis.
            Hotkeys.VKeyAssignAxis vassi = new Hotkeys.VKeyAssignAxis(currentAxis.assignedAxis);
            vassi.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            vassi.Closed += Vassi_Closed; ;
            vassi.Owner = this;
            vassi.ShowDialog();
        }

        /// <summary>
        /// Copies the label and virtual event from the target the dialog edited back into the
        /// action and text box.
        /// </summary>
        private void Vassi_Closed(object sender, EventArgs e)
        {
            currentAxis.Action = currentAxis.assignedAxis.Label;
            tbVirtualKey.Text = currentAxis.assignedAxis.AssignedVirtualEvent;
        }


        /// <summary>
        /// Six images for six modes; since activeInput holds exactly one mode, exactly one LED is
        /// lit.
        /// </summary>
        private void HandleLeds()
        {
            HandleLed(iSimVariable, (activeInput == INPUT_TYPE.MAIN_AXIS));
            HandleLed(iSimEvent, (activeInput == INPUT_TYPE.EVENT_AXIS));
            HandleLed(iCombo, (activeInput == INPUT_TYPE.COMBO_BUTTON));
            HandleLed(iVirtualKey, (activeInput == INPUT_TYPE.VIRTUAL_KEY));
            HandleLed(iCustomLabel, (activeInput == INPUT_TYPE.CUSTOM_LABEL));
            HandleLed(iScriptVar, (activeInput == INPUT_TYPE.SCRIPT_VARIABLE));
        }


        /// <summary>
        /// Shared reset used by the other target handlers with null arguments; removes the virtual
        /// key and its button and axis links from the target.
        /// </summary>
        private void BClearVirtual_Click(object sender, RoutedEventArgs e)
        {
            if (currentAxis != null && currentAxis.assignedAxis != null)
            {
                currentAxis.assignedAxis.ClearVirtualKey();
                currentAxis.assignedAxis.vButton = null;
                currentAxis.assignedAxis.vAxis = null;
            }
            this.tbVirtualKey.Text = "None";
        }
              

        /// <summary>
        /// Only switches mode and layout; the target changes when an event is actually chosen.
        /// </summary>
        private void iSimEvent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.EVENT_AXIS;
            mainGrid.Height = 740;
            rowTrigger.Height = new GridLength(90);
            HandleLeds();
            cbEvents.Focus();
        }

        /// <summary>
        /// Switches back to the compact layout with the trigger row hidden.
        /// </summary>
        private void iSimVariable_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.MAIN_AXIS;
            mainGrid.Height = 650;
            rowTrigger.Height = new GridLength(0);
            HandleLeds();
            cbActions.Focus();
        }

        /// <summary>
        /// Same right-click reset as CbKeyEvt_MouseRightButtonUp, for the actions box.
        /// </summary>
        private void cbActions_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            selectedBox = (ComboBox)sender;
            selectedBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Toggles the device lock. Locking needs a real device (index above 0) and turns the
        /// button red; unlocking turns it green and selects "-".
        /// </summary>
        private void bLockDevice_Click(object sender, RoutedEventArgs e)
        {
            if (isolatedJoystick == null)
            {                                
                // Index 0 is "-", so nothing is locked when no device is selected.
                if (cbJoysticks.SelectedIndex > 0)
                {
                    isolatedJoystick = cbJoysticks.SelectedItem.ToString();
                    bLockDevice.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);

                    // activate keyboardhook to register ->BackSpace
                    if (isolatedJoystick.Equals("Keyboard"))
                    {
                        // The keyboard hook runs only while the keyboard is the locked device and
                        // is stopped for any other lock.
                        Helpers.KeyboardHook.Start();
                    }
                    else
                    {
                        Helpers.KeyboardHook.Stop();
                    }
                }
            }
            else
            {
                // Selecting index 0 raises CbJoysticks_SelectionChanged, which may clear the
                // current input in axis modes.
                isolatedJoystick = null;
                bLockDevice.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Green);

                cbJoysticks.SelectedIndex = 0;                
            }
        }

        /// <summary>
        /// Left click adds the selected device to the ignore list and turns the button red; right
        /// click empties the list and turns it orange.
        /// </summary>
        private void bIgnoreDevice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                string input = cbJoysticks.SelectedItem.ToString();

                if (!ignoredDevices.Contains(input))
                {
                    ignoredDevices.Add(input);
                    bIgnoreDevice.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                }
            }
            // Both checks run independently, but a single press has only one changed button.
            if(e.ChangedButton == MouseButton.Right)
            {
                ignoredDevices.Clear();
                bIgnoreDevice.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Orange);
            }
        }

        /// <summary>
        /// Left click ignores the currently assigned control from now on and clears it so another
        /// one can be moved; right click forgets all ignored controls.
        /// </summary>
        private void bIgnoreJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (tbJoyControl.Text != null && currentAxis != null && tbJoyControl.Text.Length > 0)
                {
                    // Storing the Assigned string matches the comparison the poll makes through
                    // dummyAxis.
                    if (!ignoredAxis.Contains(currentAxis.Assigned))
                    {
                        ignoredAxis.Add(currentAxis.Assigned);
                        bIgnoreJoyControl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    }
                    if (currentAxis != null)
                    {
                        // Clearing lets the next tick pick up a different control instead of
                        // keeping the ignored one.
                        currentAxis.Clear();
                    }
                    tbJoyControl.Text = "";
                }
            }

            if (e.ChangedButton == MouseButton.Right)
            {
                ignoredAxis.Clear();
                bIgnoreJoyControl.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Orange);
            }
        }

        /// <summary>
        /// Shows the source device and control of the given axis, adding the device name to the
        /// list when it is new.
        /// </summary>
        private void SetAssignedBoxes(GlobalAxis refObj)
        {
            // Devices seen for the first time, e.g. MIDI or gamepads, get added to the list so
            // they can be selected.
            if (!cbJoysticks.Items.Contains(refObj.AssignedDevice))
            {
                cbJoysticks.Items.Add(refObj.AssignedDevice);
            }
            cbJoysticks.SelectedItem = refObj.AssignedDevice;

            tbJoyControl.Text = refObj.AssignedAxis;           
        }

        
        /// <summary>
        /// Tells whether a MIDI device ID belongs to a device entry. Entries ending in "# [n]"
        /// match ID n, "Mouse" matches only -9999, and "WebAPI" matches any non-negative ID; null
        /// or other text never matches.
        /// </summary>
        private bool IsMidiEventFromDevice(string deviceString, int deviceId)
        {
            if (deviceString != null)
            {
                if (deviceString.Contains("# ["))
                {
                    // Skips the three characters of "# [" and drops the last character; e.g. "X #
                    // [3]" gives index 5 and a length of 1, parsing "3". Non-numeric text there
                    // makes int.Parse throw.
                    int index = deviceString.IndexOf("# [") + 3;
                    int numDevice = int.Parse(deviceString.Substring(index, deviceString.Length - index - 1));
                    if (deviceId == numDevice)
                    {
                        return true;
                    }
                }
                else
                {
                    if (deviceString.Equals("Mouse"))
                    {
                        // The ID -9999 is the one this check maps to the "Mouse" entry.
                        if (deviceId == -9999)
                        {
                            return true;
                        }
                    }
                    else if (deviceString.Equals("WebAPI") && deviceId >= 0)
                    {
                        // Any non-negative ID is counted as a "WebAPI" match, with no device
                        // number check.
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Drops the input source but keeps the target and its settings.
        /// </summary>
        private void BClearJoyControl_Click(object sender, RoutedEventArgs e)
        {
            currentAxis.Clear();
            tbJoyControl.Text = "";
        }

        /// <summary>
        /// Label mode makes the keyboard hook ignore keys so typing the label is not recorded.
        /// </summary>
        private void ICustomLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.CUSTOM_LABEL;
            HandleLeds();
            tbLabel.Focus();
        }

        /// <summary>
        /// Keeps the label in step with the text box; an empty box stores null instead of an empty
        /// string.
        /// </summary>
        private void TbLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(currentAxis == null)
            {
                currentAxis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
            }

            if (tbLabel.Text != null && tbLabel.Text.Length > 0)
            {
                currentAxis.Label = tbLabel.Text;
            }
            else
            {
                if (tbLabel.Text != null && tbLabel.Text.Length > 0)
                {
                    currentAxis.Label = tbLabel.Text;
                }
                else
                {
                    currentAxis.Label = null;
                }
            }
        }

        /// <summary>
        /// Clears the box and the label; the TextChanged handler also runs and stores null.
        /// </summary>
        private void BClearLabel_Click(object sender, RoutedEventArgs e)
        {
            tbLabel.Text = "";
            currentAxis.Label = null;
        }

        /// <summary>
        /// Switches to script-variable mode with the compact layout and clears the action, event
        /// and virtual targets so the script variable is the only one.
        /// </summary>
        private void iScriptvar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.SCRIPT_VARIABLE;
            mainGrid.Height = 650;
            rowTrigger.Height = new GridLength(0);
            HandleLeds();
            tbScriptVar.Focus();

            // Clearing these raises their selection handlers, which ignore a null selection.
            cbActions.SelectedItem = null;
            cbEvents.SelectedItem = null;
            BClearVirtual_Click(null, null);
        }

        private void VarTree_Closed(object sender, EventArgs e)
        {
            
        }

        private void VarTree_OnItemSelected(EventTreeSelection _args)
        {            
            // Removes the characters "(", ")" and ">" from the ID, e.g. "(abc)>" becomes "abc".
            tbScriptVar.Text = _args.eventId.Replace("(", "").Replace(")", "").Replace(">", "");
        }

        /// <summary>
        /// Turns the typed script variable into the target and refreshes the min/max display.
        /// Clearing the text keeps the previous target.
        /// </summary>
        private void tbScriptVar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(currentAxis == null)
            {
                currentAxis = new GlobalAxis(null, "", Guid.Empty, "", -1, -1, -1, null, 1, null);
            }
            if (currentAxis != null && tbScriptVar.Text != null && tbScriptVar.Text != string.Empty)
            {                
                // The same characters are removed here and "·" becomes a space, so typed and
                // selected names give the same target name.
                currentAxis.assignedAxis = new SimConnectDefinitions.FlightSimAxis(tbScriptVar.Text.Replace("(", "").Replace(")", "").Replace(">", "").Replace("·", " "));
                currentAxis.Action = currentAxis.assignedAxis.Label;

                // quickfix to hide infotext on events/actions cbox
                cbActions.ToolTip = null;
                cbActions.SelectedItem = null;
                cbActions.Text = "";
                cbEvents.ToolTip = null;
                cbEvents.SelectedItem = null;
                cbEvents.Text = "";
            }
            // Runs even when the text is empty, so the min/max boxes keep showing the range of
            // whatever target remains.
            if (currentAxis.assignedAxis != null)
            {
                SetMinMaxPrecision();

                tbAxisMax.Text = currentAxis.assignedAxis.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
                tbAxisMin.Text = currentAxis.assignedAxis.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";
            }
        }

        /// <summary>
        /// Clicking the text box switches to script-variable mode.
        /// </summary>
        private void tbScriptVar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            iScriptvar_MouseDown(null, null);
        }

        private void bClearScriptVar_Click(object sender, MouseButtonEventArgs e)
        {
            tbScriptVar.Text = null;
        }

        /// <summary>
        /// Switches to script-variable mode, then opens the variable tree modally; its choice
        /// arrives through VarTree_OnItemSelected.
        /// </summary>
        private void bSelectScriptVar_Click(object sender, RoutedEventArgs e)
        {
            iScriptvar_MouseDown(null, null);

            VariableTree evtT = new VariableTree(true, true, false, true, true, true, true, false);
            evtT.OnItemSelected += VarTree_OnItemSelected;
            evtT.Closed += VarTree_Closed;
            evtT.Owner = this;
            evtT.ShowDialog();
        }

        /// <summary>
        /// The preview handler runs before the text box handles the click itself, so the mode
        /// switch happens first.
        /// </summary>
        private void tbScriptVar_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            iScriptvar_MouseDown(null, null);
        }

        /// <summary>
        /// Colours a bound dark red when it lies outside the target's default range. It compares
        /// the stored values, which change from the text only when Add runs SetRadioButtonsToAxis.
        /// </summary>
        private void UpdateMinMax()
        {
            if (currentAxis != null && currentAxis.assignedAxis != null)
            {
                // Above the default maximum turns red; equal or below stays black.
                if (currentAxis.assignedAxis.MaxValue > currentAxis.assignedAxis.DefMaxValue)
                {
                    tbAxisMax.Foreground = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
                }
                else
                {
                    tbAxisMax.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
                if (currentAxis.assignedAxis.MinValue < currentAxis.assignedAxis.DefMinValue)
                {
                    tbAxisMin.Foreground = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
                }
                else
                {
                    tbAxisMin.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                }
            }
        }

        /// <summary>
        /// Refreshes the colours after an edit; if that throws, the box is emptied.
        /// </summary>
        private void tbAxisMin_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // With no target there is nothing to compare, so edits made before a target is
                // chosen are not coloured.
                if (currentAxis == null || currentAxis.assignedAxis == null)
                {
                    return;
                }

                UpdateMinMax();                
            }
            catch
            {
                ((TextBox)sender).Text = "";
            }
        }        

        /// <summary>
        /// Same handling as the minimum box.
        /// </summary>
        private void tbAxisMax_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (currentAxis == null || currentAxis.assignedAxis == null)
                {
                    return;
                }

                UpdateMinMax();
            }
            catch
            {
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// Shows the layer of the current axis: layer 0 is shown as "Default" on dark grey, others
        /// use that layer's colours and index from ControlLayerList.
        /// </summary>
        public void LayerChange()
        {
            if (currentAxis != null)
            {
                // Layer 0 does not use the list entry's colours.
                if (currentAxis.ControlLayer == 0)
                {
                    reLayer.Stroke = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    reLayer.Fill= new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    lbLayer.Foreground = System.Windows.Media.Brushes.AntiqueWhite;
                    lbLayer.Content = "Default";
                }

                else
                {
                    // ControlLayer is used as an index into ControlLayers, so it must stay below
                    // Count; reLayer_PreviewMouseUp keeps it there.
                    reLayer.Stroke = ControlLayerList.ControlLayers[currentAxis.ControlLayer].border;
                    reLayer.Fill = ControlLayerList.ControlLayers[currentAxis.ControlLayer].border;
                    lbLayer.Foreground = ControlLayerList.ControlLayers[currentAxis.ControlLayer].foreground;
                    lbLayer.Content = ControlLayerList.ControlLayers[currentAxis.ControlLayer].index.ToString();
                }
            }
        }

        /// <summary>
        /// Each click moves to the next layer and wraps to 0 at the end; with a Count of 4 the
        /// order is 0, 1, 2, 3, 0.
        /// </summary>
        private void reLayer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentAxis != null)
            {
                currentAxis.ControlLayer++;
                if (currentAxis.ControlLayer >= ControlLayerList.ControlLayers.Count)
                {
                    currentAxis.ControlLayer = 0;
                }
                LayerChange();
            }
        }


        /// <summary>
        /// Which section receives input. Only COMBO_BUTTON changes what the poll and keyboard hook
        /// record; the others set the layout, the LEDs and whether keys are ignored.
        /// </summary>
        private enum INPUT_TYPE
        {
            MAIN_AXIS,
            EVENT_AXIS,
            CUSTOM_LABEL,
            COMBO_BUTTON,
            VIRTUAL_KEY,
            SCRIPT_VARIABLE,
        }
    }
}
