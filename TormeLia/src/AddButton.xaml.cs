/*
 * Builds one input binding in a WPF dialog and hands it to subscribers of OnButtonAdd when the add
 * button is pressed. The input can be a joystick or gamepad button, a POV hat, a MIDI or mouse
 * event, a key, or typed voice text, and it can trigger down/up simulator events or a virtual key.
 * A 10 ms timer polls the joysticks and gamepads, then drains MainWindow's input queue; the
 * keyboard hook sets keys directly, and the mouse hook feeds that queue. activeInput decides
 * whether a captured input goes to currentHotkey or to its combinedKey. currentHotkey is created
 * lazily by whichever handler needs it first. Isolated and ignored devices and buttons filter what
 * can be captured, and Closing detaches both hooks and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Speech.Recognition;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TormeLia.Helpers;
using TormeLia.Hotkeys;
using TormeLia.Scripting;
using TormeLia.Properties;
using TormeLia.SimConnectDefinitions;
using NAudio.Midi;
using SharpDX.DirectInput;
using SharpDX.XInput;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using MouseButton = System.Windows.Input.MouseButton;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using RadioButton = System.Windows.Controls.RadioButton;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Windows.Forms.Timer;

namespace TormeLia
{
    public partial class AddButton : Window
    {
        /// <summary>
        /// Signature of OnButtonAdd; the argument is the finished hotkey that bKeyAdd_Click has
        /// just filled from the dialog's controls.
        /// </summary>
        public delegate void AddButtonDelegate(GlobalHotkey _args);
        /// <summary>
        /// Raised from bKeyAdd_Click right before Close; the null-conditional invoke means a dialog
        /// with no subscriber simply closes.
        /// </summary>
        public event AddButtonDelegate? OnButtonAdd;
        /// <summary>
        /// Selects which slot receives captured input: MAIN_BUTTON writes to currentHotkey,
        /// COMBO_BUTTON to currentHotkey.combinedKey. Under CUSTOM_LABEL the keyboard handler
        /// returns early, and the timer leaves toProcess on its previous target.
        /// </summary>
        private enum INPUT_TYPE
        {
            MAIN_BUTTON,
            COMBO_BUTTON,
            CUSTOM_LABEL
        }
        /// <summary>
        /// The output mode a user last picked; in the shown code it only decides which of the three
        /// output LEDs HandleLeds lights.
        /// </summary>
        private enum OUTPUT_TYPE
        {
            DOWN_EVENT,
            UP_EVENT,
            VIRTUAL_EVENT
        }

        // Allocation once
        private List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        /// <summary>
        /// Mirrors tbDownValue. The mouse wheel steps it by 1 or 100 and tbDownValue_TextChanged
        /// reparses it, but bKeyAdd_Click reads the text box, not this field.
        /// </summary>
        private long downValue = 1;
        /// <summary>
        /// Roll multiplier shown in tbDownRoll; the wheel handler keeps it between 1 and 9.
        /// </summary>
        private int downRoll = 1;
        private long upValue = 1;
        private int upRoll = 1;


        /// <summary>
        /// Copy of the MIDI device list passed to the constructor.
        /// </summary>
        private List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
        /// <summary>
        /// Cache of every distinct MIDI event seen since the dialog opened. A new event equal to a
        /// cached one updates the cached instance, and that instance is then used for capture, so
        /// encoder state builds up across events.
        /// </summary>
        public List<MidiEvent> midiEventList = new List<MidiEvent>();
        /// <summary>
        /// Polls devices every 10 ms from the constructor until Closing stops it.
        /// </summary>
        private System.Windows.Forms.Timer? joystickDefTimer;
        /// <summary>
        /// The hotkey being edited. Most handlers create it on demand with GlobalHotkey(true), so
        /// no single handler has to run first.
        /// </summary>
        private GlobalHotkey? currentHotkey = null;
        /// <summary>
        /// Capture target chosen on each timer tick: currentHotkey in main mode, its combinedKey in
        /// combo mode. It is also read by the device-change and ignore-button handlers.
        /// </summary>
        private GlobalHotkey? toProcess = null;
        /// <summary>
        /// Scratch hotkey used only to build the Assigned string for a candidate input, so it can
        /// be compared with ignoredButtons without touching toProcess.
        /// </summary>
        private GlobalHotkey dummyHotkey;
        /// <summary>
        /// Mirrors tbSkipActuations through the wheel handler, range 0 to 9; bKeyAdd_Click parses
        /// the text box instead.
        /// </summary>
        private int skipActuations = 0;
        /// <summary>
        /// Assigned strings of inputs the user has told the dialog to skip. Any candidate whose
        /// dummyHotkey.Assigned matches one is passed over.
        /// </summary>
        private List<String> ignoredButtons = new List<string>();
        /// <summary>
        /// cbJoysticks item texts to skip; this includes "Keyboard", which makes the keyboard
        /// handler return early.
        /// </summary>
        private List<String> ignoredDevices = new List<string>();
        /// <summary>
        /// True while the event picker opened from a combo's drop-down is in use; while set, key
        /// presses are not captured.
        /// </summary>
        private bool comboboxOpen = false;
        /// <summary>
        /// The combo box (cbKeyDown or cbKeyUp) that should receive the event chosen in EventTree
        /// or InputCustomEvent.
        /// </summary>
        private ComboBox? selectedComboBox = null;
        private INPUT_TYPE activeInput = INPUT_TYPE.MAIN_BUTTON;
        private OUTPUT_TYPE activeOutput= OUTPUT_TYPE.DOWN_EVENT;
        /// <summary>
        /// When not null, only the device with this display text is polled and only its MIDI events
        /// are accepted. The value "Mouse" is also what lets the mouse hook forward clicks.
        /// </summary>
        private string? isolatedJoystick = null;
        /// <summary>
        /// Copies the device lists and test-reads each DirectInput joystick. Devices that throw are
        /// removed and disposed, so the timer starts with a device list it can read.
        /// </summary>
        public AddButton(List<ActiveJoystick> allJoysticks, List<MidiDeviceInfo> midiInputDevices)
        {
            InitializeComponent();
            Loaded += AddAxisButton_Loaded;
            Closing += AddAxisButton_Closing;

            // AddRange copies the entries so the removals below do not change the caller's list.
            this.allJoysticks.AddRange(allJoysticks);
            this.midiInputDevices.AddRange(midiInputDevices);

            List<ActiveJoystick> removeables = new List<ActiveJoystick>();
            foreach (ActiveJoystick aj in this.allJoysticks)
            {
                if (aj.joystick != null)
                {
                    try
                    {
                        // The empty loop only makes GetChangedButtons run on a fresh state; a
                        // throw from the state read or from that call puts the device on the
                        // removal list.
                        JoystickState state = new JoystickState();
                        aj.joystick.GetCurrentState(ref state);
                        foreach (int butt in aj.GetChangedButtons(state)) { }
                    }
                    catch
                    {
                        removeables.Add(aj);
                    }
                }
            }
            // Removal happens after the probe loop because a List cannot be changed while foreach
            // walks it.
            foreach(ActiveJoystick aj in removeables)
            {
                this.allJoysticks.Remove(aj);
                try
                {
                    // Dispose is wrapped as well, since the device has already failed once.
                    aj.joystick.Dispose();
                }
                catch { }
            }


            // A Windows Forms timer raises Tick through the UI thread's message loop, so the tick
            // handler can update WPF controls directly; 10 ms is the polling period for button
            // presses.
            joystickDefTimer = new Timer();
            joystickDefTimer.Interval = 10;
            joystickDefTimer.Tick += JoystickDefTimer_Tick;
            joystickDefTimer.Start();

            // Both value boxes start at the field defaults of 1.
            tbDownValue.Text = downValue.ToString();
            tbUpValue.Text = upValue.ToString();

            // dummyHotkey is created once and reused through Clear on each comparison.
            dummyHotkey = new GlobalHotkey();
        }

        /// <summary>
        /// Runs only while the dialog is locked to "Mouse". It turns the hook callback into a
        /// MidiEvent with device id -9999 and queues it, so clicks and wheel turns reach the
        /// timer's queue loop like MIDI. A wheel message with negative mAction becomes
        /// MOUSE_WHEEL_UP, any other wheel value MOUSE_WHEEL_DOWN, and every other mouse message
        /// MOUSE_CLICK.
        /// </summary>
        private void MouseHook_OnMouseAction(MouseArgs _args)
        {
            if(isolatedJoystick == null ||  !isolatedJoystick.Equals("Mouse")) { return; }
            // Device id -9999 is the value IsMidiEventFromDevice accepts for the "Mouse" device
            // string.
            MidiEvent m = new MidiEvent(-9999, _args.mCode, _args.mAction, 1);
            m.eventType = MidiEventType.MOUSE;
            if (_args.mCode==(int)LLMouseMessages.WM_MOUSEHWHEEL || _args.mCode == (int)LLMouseMessages.WM_MOUSEWHEEL)
            {
                if (_args.mAction < 0) m.encoderType= MidiEncoderType.MOUSE_WHEEL_UP; else m.encoderType = MidiEncoderType.MOUSE_WHEEL_DOWN;
            } else
            {
                m.encoderType = MidiEncoderType.MOUSE_CLICK;
            }
            MainWindow.Instance.EnqueueMIDIEvent(m);
        }

        /// <summary>
        /// Restores the saved window position and falls back to centring on the owner if reading it
        /// throws. It then fills the event, device and type combos, attaches both hooks, and lights
        /// the default LEDs.
        /// </summary>
        private void AddAxisButton_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = Properties.Settings.Default.AddButtonWindowLocationLeft;
                this.Top = Properties.Settings.Default.AddButtonWindowLocationTop;
            }
            catch
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // The "NONE" event sits at index 0 of both event combos. Setting SelectedIndex to 0
            // elsewhere clears the matching down or up event through the SelectionChanged
            // handlers.
            cbKeyDown.Items.Add(new FlightSimEvent("NONE", "NONE", "None"));
            cbKeyUp.Items.Add(new FlightSimEvent("NONE", "NONE", "None"));
            cbKeyDown.SelectedIndex = 0;
            cbKeyUp.SelectedIndex = 0;
            cbEndless.IsChecked = false;
            cbSimKey.IsChecked = false;
            cbRockerMode.IsChecked = false;
            cbIsOnOff.IsChecked = false;

            cbJoysticks.Items.Clear();
            // "Any" is index 0; bLockDevice_Click only locks when SelectedIndex is above 0, so
            // "Any" never isolates a device.
            cbJoysticks.Items.Add("Any");
            cbJoysticks.Items.Add("Keyboard");
            cbJoysticks.Items.Add("Mouse");
            cbJoysticks.Items.Add("Voice");
            cbJoysticks.SelectedIndex = 0;

            // Static hook events: Closing detaches them. Whether the hooks actually run is
            // switched in bLockDevice_Click.
            MouseHook.OnMouseAction += MouseHook_OnMouseAction;
            KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;
            SetIndexPanelVisibility();

            // The order here gives the indices clDownEvent_SelectionChanged uses: 0 K:, 1 L:, 2
            // B:, 3 H:, 4 RPN. The text of the chosen item is matched by tbVarNameDown_LostFocus.
            cbTypeDown.Items.Add("K:");
            cbTypeDown.Items.Add("L:");
            cbTypeDown.Items.Add("B:");
            cbTypeDown.Items.Add("H:");
            cbTypeDown.Items.Add("RPN");
            // Same order for the up combo, matched by clUpEvent_SelectionChanged and
            // tbVarNameUp_LostFocus.
            cbTypeUp.Items.Add("K:");
            cbTypeUp.Items.Add("L:");
            cbTypeUp.Items.Add("B:");
            cbTypeUp.Items.Add("H:");
            cbTypeUp.Items.Add("RPN");

            HandleLeds();
        }

        /// <summary>
        /// Saves the position while ignoring settings errors. It detaches from the static hook
        /// events so they stop calling into a closed window, and stops polling.
        /// </summary>
        private void AddAxisButton_Closing(object? sender, CancelEventArgs e)
        {
            try
            {
                Properties.Settings.Default.AddButtonWindowLocationLeft = this.Left;
                Properties.Settings.Default.AddButtonWindowLocationTop = this.Top;
                Properties.Settings.Default.Save();
            }
            catch { }

            MouseHook.OnMouseAction -= MouseHook_OnMouseAction;
            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;
            joystickDefTimer.Stop();
        }

        /// <summary>
        /// Picks the capture target from activeInput, then checks each usable device. The first
        /// newly pressed DirectInput button, deflected POV hat or pressed gamepad button is written
        /// into the target and ends the tick. If none is found, it drains the shared input queue
        /// and applies every MIDI or mouse event that passes the filters.
        /// </summary>
        private void JoystickDefTimer_Tick(object? sender, EventArgs e)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            // In combo mode the combined key is created on demand, so capture can start without a
            // prior main binding.
            if (activeInput==INPUT_TYPE.COMBO_BUTTON)
            {
                if(currentHotkey.combinedKey == null)
                {
                    currentHotkey.combinedKey = new GlobalHotkey(true);
                }
                toProcess = currentHotkey.combinedKey;
            }
            if(activeInput == INPUT_TYPE.MAIN_BUTTON)
            {
                toProcess = currentHotkey;
            }

            foreach (ActiveJoystick aj in allJoysticks)
            {
                try
                {
                    // With a lock in place, every device whose DisplayText differs is skipped.
                    if (isolatedJoystick != null && !aj.DisplayText.Equals(isolatedJoystick))
                    {
                        continue;
                    } // isolated joystick
                    if (ignoredDevices.Contains(aj.DisplayText)) continue;
                    if (aj.joystick != null)
                    {
                        JoystickState state = new JoystickState();
                        aj.joystick.GetCurrentState(ref state);
                        // Only buttons whose state changed since the last read are checked, and
                        // the test on state.Buttons keeps presses and drops releases.
                        List<int> changedButtons = aj.GetChangedButtons(state);

                        foreach (int butt in changedButtons)
                        {
                            if (state.Buttons[butt])
                            {
                                if (ignoredButtons.Count > 0)
                                {
                                    // The candidate is built in dummyHotkey so its Assigned text
                                    // can be checked against the ignore list before anything is
                                    // overwritten.
                                    dummyHotkey.Clear();
                                    dummyHotkey.SetJoystick(aj.joystick.Information.InstanceGuid, aj.joystick.Information.InstanceName, (int)butt, cbIsOnOff.IsChecked??false);
                                        if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                                }
                                // A keyboard binding is unregistered before it is replaced. Clear
                                // runs only when the type changes, so a joystick target is simply
                                // overwritten by SetJoystick.
                                if (toProcess.ButtonType == BUTTON_TYPE.KEYBOARD)
                                {
                                    toProcess.Unregister();
                                }
                                if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK) { toProcess.Clear(); }
                                toProcess.SetJoystick(aj.joystick.Information.InstanceGuid, aj.joystick.Information.InstanceName, (int)butt, cbIsOnOff.IsChecked ?? false);
                                // Combo mode only updates the combo text box; main mode also syncs
                                // the device combo through SetAssignedBoxes.
                                if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                                {
                                    tbShiftJoyControl.Text = toProcess.Assigned;
                                }
                                if (activeInput == INPUT_TYPE.MAIN_BUTTON)
                                {
                                    SetAssignedBoxes(toProcess);
                                }
                                // The first accepted button wins and ends the tick. Queued MIDI
                                // events wait for a later tick that has no joystick press.
                                return;
                            }
                        }
                        // DirectInput reports -1 for a centred hat and an angle in hundredths of a
                        // degree otherwise, so value >= 0 means deflected, e.g. 9000 for right.
                        // The hat index and angle are both stored, so each direction is its own
                        // binding.
                        for (int i = 0; i < aj.joystick.Capabilities.PovCount; i++)
                        {
                            int value = state.PointOfViewControllers[i];
                            if (value >= 0)
                            {
                                if (ignoredButtons.Count > 0)
                                {
                                    dummyHotkey.Clear();
                                    dummyHotkey.SetJoystick(aj.joystick.Information.InstanceGuid, aj.joystick.Information.InstanceName, i, (int)value, cbIsOnOff.IsChecked ?? false);
                                    // An ignored hat direction moves on to the next hat rather
                                    // than the next device.
                                    if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                                }
                                if (toProcess.ButtonType == BUTTON_TYPE.KEYBOARD)
                                {
                                    toProcess.Unregister();
                                }
                                if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK) { toProcess.Clear(); }
                                toProcess.SetJoystick(aj.joystick.Information.InstanceGuid, aj.joystick.Information.InstanceName, i, (int)value, cbIsOnOff.IsChecked ?? false);
                                if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                                {
                                    tbShiftJoyControl.Text = toProcess.Assigned;
                                }
                                if (activeInput == INPUT_TYPE.MAIN_BUTTON)
                                {
                                    SetAssignedBoxes(toProcess);
                                }
                                return;
                            }
                        }
                    }
                    else if (aj.gamepad != null)
                    {
                        // XInput gamepads are read with GetPressedButtons instead of a change
                        // list, so a held button is offered again on every tick. They are
                        // identified by gamePadGuid and DisplayText, not by DirectInput instance
                        // data.
                        State state = aj.gamepad.GetState();
                        foreach (int butt in aj.GetPressedButtons(state.Gamepad))
                        {
                            if (ignoredButtons.Count > 0)
                            {
                                dummyHotkey.Clear();
                                dummyHotkey.SetJoystick(aj.gamePadGuid, aj.DisplayText, (int)butt, cbIsOnOff.IsChecked ?? false);
                                if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                            }
                            if (toProcess.ButtonType == BUTTON_TYPE.KEYBOARD)
                            {
                                toProcess.Unregister();
                            }
                            if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK) { toProcess.Clear(); }
                            toProcess.SetJoystick(aj.gamePadGuid, aj.DisplayText, (int)butt, cbIsOnOff.IsChecked ?? false);
                            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                            {
                                tbShiftJoyControl.Text = toProcess.Assigned;
                            }
                            if (activeInput == INPUT_TYPE.MAIN_BUTTON)
                            {
                                SetAssignedBoxes(toProcess);
                            }
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }

            // Unlike the device loop, queue draining does not stop at the first match: every event
            // is applied, so the last accepted one in this tick stays assigned.
            InputEvent? ie = null;
            while (MainWindow._InputEventQueue.TryDequeue(out ie))
            {
               
                // Axis events are dequeued here only so they do not pile up; nothing is assigned
                // from them.
                if (ie is MidiAxisEvent mae)
                {
                    // Axes not used on this dialog
                } else if (ie is MidiEvent me)
                {
                    if (isolatedJoystick != null)
                    {
                        // With a lock, events from other sources are skipped; a lock on "Keyboard"
                        // or a joystick name matches no MIDI event at all.
                        if (!IsMidiEventFromDevice(isolatedJoystick, me.deviceId)) continue;
                    }
                    bool ignore = false;
                    // The event is dropped if any ignored device string claims its device id, for
                    // example "WebAPI" claims every id of 0 or more.
                    foreach (String iD in ignoredDevices)
                    {
                        if (IsMidiEventFromDevice(iD, me.deviceId))
                        {
                            ignore = true;
                        }
                    }
                    if (ignore) continue;

                    bool found = false;
                    foreach (MidiEvent m in midiEventList)
                    {
                        // A matching cached event absorbs the new one through Update, which also
                        // gets the current rocker mode, and the cached instance is used from here
                        // on.
                        if (m.Equals(me))
                        {
                            found = true;
                            m.Update(me,(currentHotkey != null?currentHotkey.rockerMode:false));
                            me = m;
                            break;
                        }
                    }
                    if (!found)
                    {
                        midiEventList.Add(me);
                    }
                    if (ignoredButtons.Count > 0)
                    {
                        dummyHotkey.Clear();
                        // The endless and rocker check boxes are part of the candidate, so the
                        // same control with different settings builds a different Assigned string.
                        dummyHotkey.SetMidiEvent(me.deviceId, me.midiChannel, me.eventId, me.encoderType, (bool)cbEndless.IsChecked, (bool)cbRockerMode.IsChecked);
                        if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                    }
                    if (toProcess.ButtonType == BUTTON_TYPE.KEYBOARD)
                    {
                        toProcess.Unregister();
                    }
                    // Clear runs only when switching from a non-MIDI type, so an existing MIDI
                    // target is overwritten in place.
                    if (toProcess.ButtonType != BUTTON_TYPE.MIDI) { toProcess.Clear(); }
                    toProcess.SetMidiEvent(me.deviceId, me.midiChannel, me.eventId, me.encoderType, (bool)cbEndless.IsChecked, (bool)cbRockerMode.IsChecked);
                    if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                    {
                        tbShiftJoyControl.Text = toProcess.Assigned;
                    }
                    if (activeInput == INPUT_TYPE.MAIN_BUTTON)
                    {
                        SetAssignedBoxes(toProcess);
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a MIDI-queue event with deviceId belongs to the device described by
        /// deviceString. "Name # [n]" matches id n, "Mouse" matches -9999, "WebAPI" matches any id
        /// of 0 or more, and any other string or null matches nothing.
        /// </summary>
        private bool IsMidiEventFromDevice(string deviceString, int deviceId)
        {
            if (deviceString == null) return false;

            if (deviceString.Contains("# ["))
            {
                int indexStart = deviceString.IndexOf("# [") + 3;
                // This works out to Length - 1, so the last character is left out. For "Dev #
                // [12]", indexStart is 7, indexEnd is 9, and Substring(7, 2) gives "12".
                int indexEnd = indexStart + (deviceString.Length - indexStart)-1;
                int id = Int32.Parse(deviceString.Substring(indexStart, indexEnd-indexStart));
                if (deviceId == id)
                {
                    return true;
                }
            } else if (deviceString.Equals("Mouse"))
            {
                if (deviceId == -9999)
                {
                    return true;
                }
            } else if(deviceString.Equals("WebAPI"))
            {
                if (deviceId >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a pressed key into the main hotkey or the combined key. It does nothing while an
        /// event picker is open, in label mode, or when "Keyboard" is ignored. It uses a local
        /// target rather than the field the timer uses.
        /// </summary>
        private void KeyboardHook_OnKeyAction(KeyArgs _args)
        {
            if (comboboxOpen) return;
            if (activeInput == INPUT_TYPE.CUSTOM_LABEL) return;
            if (this.ignoredDevices.Contains("Keyboard")) return;
            GlobalHotkey? toProcess = null;
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            if (activeInput == INPUT_TYPE.MAIN_BUTTON)
            {
                toProcess = currentHotkey;
            }
            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
            {
                if (currentHotkey.combinedKey == null)
                {
                    currentHotkey.combinedKey = new GlobalHotkey(true);
                }
                toProcess = currentHotkey.combinedKey;
            }
            if (toProcess.ButtonType != BUTTON_TYPE.KEYBOARD) { toProcess.Clear(); }
            // The hook's key code is cast to the Windows Forms Keys enum that SetKey takes.
            toProcess.SetKey((System.Windows.Forms.Keys)_args.key);
            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
            {
                tbShiftJoyControl.Text = toProcess.Assigned;
            }
            if (activeInput == INPUT_TYPE.MAIN_BUTTON)
            {
                SetAssignedBoxes(toProcess);
            }            
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Finishes the hotkey only when it has an assigned input and either an action or a virtual
        /// key. It copies value, roll and index into any down and up events, then repeat, skip and
        /// frequency settings, drops a combined key that shows "None", and applies voice text. Last
        /// it raises OnButtonAdd and closes.
        /// </summary>
        private void bKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {                
                if (currentHotkey.Assigned != string.Empty && (currentHotkey.Action != null || currentHotkey.HasVirtualKey()))
                {
                    if (currentHotkey.downEvent != null)
                    {
                        // A parse failure is swallowed, but it also skips the fields after it: a
                        // bad value leaves roll and index at their old settings.
                        try
                        {
                            currentHotkey.downEvent.ValueToSet = Int64.Parse(tbDownValue.Text);
                            currentHotkey.downEvent.RollMultiplier = Int32.Parse(tbDownRoll.Text);
                            currentHotkey.downEvent.Index = uint.Parse(tbDownIndex.Text);
                        }
                        catch { }
                    }
                    if (currentHotkey.upEvent != null)
                    {
                        try
                        {
                            currentHotkey.upEvent.ValueToSet = Int64.Parse(tbUpValue.Text);
                            currentHotkey.upEvent.RollMultiplier = Int32.Parse(tbUpRoll.Text);
                            currentHotkey.upEvent.Index = uint.Parse(tbUpIndex.Text);
                        }
                        catch { }
                    }
                    currentHotkey.IsSimKey = cbSimKey.IsChecked ?? false;
                    // A checked repeat box stores 0; otherwise the NOREPEAT constant.
                    currentHotkey.repeat = (cbRepeat.IsChecked ?? false) ? 0 : HotkeyConstants.NOREPEAT;

                    // This parse and the long-click one below are not guarded like the value
                    // fields above.
                    currentHotkey.skipActuations = Int32.Parse(tbSkipActuations.Text);
                    currentHotkey.adaptiveRepeat = (bool)cbAdaptive.IsChecked;
                    // The radio buttons map to repeat frequencies High 1, Medium 4, Low 8; if none
                    // is checked, repeatFrequency keeps its current value.
                    if (rbHigh.IsChecked ?? false) currentHotkey.repeatFrequency = 1;
                    if (rbMedium.IsChecked ?? false) currentHotkey.repeatFrequency = 4;
                    if (rbLow.IsChecked ?? false) currentHotkey.repeatFrequency = 8;

                    if (currentHotkey.combinedKey != null && currentHotkey.combinedKey.Assigned.Equals("None"))
                    {
                        currentHotkey.combinedKey = null;
                    }
                    if (currentHotkey.longClick)
                    {
                        currentHotkey.longClickTimeoutMs = long.Parse(tbLongClickTimeout.Text);
                    }
                    // For voice bindings, Clear removes any captured device input first, and the
                    // typed phrase is set afterwards so it survives the Clear.
                    if (cbJoysticks.SelectedItem!=null && cbJoysticks.SelectedItem.ToString().Equals("Voice"))
                    {
                        currentHotkey.Clear();
                        currentHotkey.voiceCommand = tbJoyControl.Text;
                    }
                    OnButtonAdd?.Invoke(this.currentHotkey);
                    Close();
                }
            }
            
        }

        /// <summary>
        /// Stores the chosen down event: the "NONE" entry sets downEvent to null and resets the
        /// manual fields; any other entry stores fe.clone() and shows its description as tooltip.
        /// It also refreshes the index panel and marks the picker as closed, which re-enables key
        /// capture.
        /// </summary>
        private void CbKeyDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            FlightSimEvent fe = (FlightSimEvent)cbKeyDown.SelectedItem;
                       
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);                
            }
            if (fe.SimulatorEventName.Equals("NONE"))
            {
                currentHotkey.downEvent = null;
                tbVarNameDown.Text = "";
                cbTypeDown.SelectedIndex = 0;
            }
            else
            {
                // The clone is stored, not the list entry, so later edits to value, roll and index
                // go to the hotkey's own object.
                currentHotkey.downEvent = fe.clone();
                cbKeyDown.ToolTip = fe.Description;
            }            

            SetIndexPanelVisibility();
            comboboxOpen = false;
        }

        /// <summary>
        /// Same as the down handler, for the up event and its manual fields.
        /// </summary>
        private void CbKeyUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlightSimEvent fe = (FlightSimEvent)cbKeyUp.SelectedItem;
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);                
            }
            if (fe.SimulatorEventName.Equals("NONE"))
            {
                currentHotkey.upEvent = null;
                tbVarNameUp.Text = "";
                cbTypeUp.SelectedIndex = 0;
            }
            else
            {
                currentHotkey.upEvent = fe.clone();
                cbKeyUp.ToolTip = fe.Description;
            }
            SetIndexPanelVisibility();
            comboboxOpen = false;
        }

        /// <summary>
        /// Wheel over the value box: the right half steps by 1 and the left half by 100, e.g. 5
        /// becomes 105 after one notch up on the left. The box is set read-only so typed text and
        /// wheel steps do not mix, and nothing changes while no down event is selected.
        /// </summary>
        private void TbDownValue_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Point mousePos = System.Windows.Input.Mouse.GetPosition(textBox);
            if (!textBox.IsReadOnly) { textBox.IsReadOnly = true; }
            if ((FlightSimEvent)(cbKeyDown.SelectedItem) == null) return;
            if (e.Delta > 0)
            {
                if (mousePos.X > (textBox.Width / 2))
                {
                    downValue += 1;
                }
                else
                {
                    downValue += 100;
                } 
            }
            else
            {
                if (mousePos.X > (textBox.Width / 2))
                {
                    downValue -=1;
                }
                else
                {
                    downValue -=100;
                } 
            }
            tbDownValue.Text = downValue.ToString();
        }

        /// <summary>
        /// Same stepping as the down box: the right half steps by 1, the left half by 100, and it
        /// only runs while an up event is selected.
        /// </summary>
        private void TbUpValue_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Point mousePos = System.Windows.Input.Mouse.GetPosition(textBox);
            if (!textBox.IsReadOnly) { textBox.IsReadOnly = true; }
            if ((FlightSimEvent)(cbKeyUp.SelectedItem) == null) return;
            if (e.Delta > 0)
            {
                if (mousePos.X > (textBox.Width / 2))
                {
                    upValue += 1;
                }
                else
                {
                    upValue += 100;
                } 
            }
            else
            {
                if (mousePos.X > (textBox.Width / 2))
                {
                    upValue -=1;
                }
                else
                {
                    upValue -=100;
                } 
            }
            tbUpValue.Text = upValue.ToString();
        }

        /// <summary>
        /// The up-event combo is only usable with the sim key box checked; unchecking it selects
        /// "NONE", which clears upEvent through its SelectionChanged handler.
        /// </summary>
        private void CbSimKey_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)cbSimKey.IsChecked)
            {
                cbKeyUp.IsEnabled = true;
            }
            else
            {
                cbKeyUp.IsEnabled = false;
                cbKeyUp.SelectedIndex = 0;
            }
        }

        private void CbKeyDown_DropDownClosed(object sender, EventArgs e)
        {
            comboboxOpen = false;
        }

        /// <summary>
        /// Closes the native drop-down at once and opens the EventTree dialog in its place. It
        /// first switches the output LED to the matching side, records which combo should receive
        /// the result, and clears any virtual key. ShowDialog blocks until the tree closes; the
        /// chosen event arrives through the OnItemSelected or OnBackToDialog callbacks.
        /// </summary>
        private void CbKeyDown_DropDownOpened(object sender, EventArgs e)
        {
            comboboxOpen = true;            
            cbKeyDown.IsDropDownOpen = false;
            selectedComboBox = (ComboBox)sender;
            if(sender == cbKeyDown)
            {
                iDownEvent_MouseDown(null, null);
            } else if(sender == cbKeyUp)
            {
                iUpEvent_MouseDown(null, null);
            }
            FlightSimEvent? prevCBValue = (selectedComboBox.SelectedItem != null) ? (FlightSimEvent)selectedComboBox.SelectedItem : null; // to refresh the list
            // For the up combo with nothing or "None" chosen, the tree is seeded with the down
            // event instead.
            if (prevCBValue == null || prevCBValue.Description=="None")
            {
                if (sender == cbKeyUp)
                {
                    prevCBValue = (cbKeyDown.SelectedItem != null) ? (FlightSimEvent)cbKeyDown.SelectedItem : null; // to refresh the list
                }
            }
            BClearVirtual_Click(null, null);
            EventTree imp = new EventTree(prevCBValue, false,true,true,false,false,true);
            imp.OnItemSelected += EventTree_OnItemSelected;
            imp.OnBackToDialog += EventTree_OnBackToDialog;
            imp.Closed += EventTree_Closed;
            imp.Owner = this;
            imp.ShowDialog();
        }
        /// <summary>
        /// Opens manual entry from the tree. Its result goes through ImpDlg_OnInputFinished into
        /// the same combo that opened the tree.
        /// </summary>
        private void EventTree_OnBackToDialog()
        {            
            InputCustomEvent impDlg = new InputCustomEvent(false);
            impDlg.OnInputFinished += ImpDlg_OnInputFinished;
            impDlg.Owner = this;
            impDlg.ShowDialog();
        }

        /// <summary>
        /// Adds the event to the combo if it is not there yet and selects it, which stores it on
        /// the hotkey through SelectionChanged. The target is then cleared so a later callback
        /// cannot reuse it.
        /// </summary>
        private void ImpDlg_OnInputFinished(FlightSimEvent acev)
        {
            if (!selectedComboBox.Items.Contains(acev)) selectedComboBox.Items.Add(acev);
            selectedComboBox.SelectedItem = acev;
            selectedComboBox = null;
        }

        /// <summary>
        /// Removes any virtual key from the hotkey and shows "None"; several mode switches call it
        /// with null arguments.
        /// </summary>
        private void BClearVirtual_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey != null)
            {
                currentHotkey.ClearVirtualKey();
                currentHotkey.vButton = null;
            }
            tbVirtualKey.Text = "None";
        }

        private void CbEndless_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey != null)
            {
                currentHotkey.endless = cbEndless.IsChecked ?? false;
            }
        }

        /// <summary>
        /// Drops the combined key entirely; the label shows "None" to match.
        /// </summary>
        private void BClearCombo_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.combinedKey = null;
            tbShiftJoyControl.Text = "None";
        }

        private void EventTree_Closed(object? sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Selects the event picked in the tree. It first looks for an equal entry in
        /// FlightSimEventList, then in AircraftInterfaceList, and selects the first match.
        /// Otherwise it creates a new L, B, H or input event from the group or header text. The
        /// four creation checks are separate ifs, so when several match, each adds an item and the
        /// last one stays selected.
        /// </summary>
        private void EventTree_OnItemSelected(EventTreeSelection _args)
        {
            foreach(FlightSimEvent fse in FlightSimEventList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fse))
                {
                    if (!selectedComboBox.Items.Contains(fse)) selectedComboBox.Items.Add(fse);
                    this.selectedComboBox.SelectedItem = fse;
                    return;
                }
            }
            foreach (FlightSimEvent fse in AircraftInterfaceList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fse))
                {
                    if (!selectedComboBox.Items.Contains(fse)) selectedComboBox.Items.Add(fse);
                    this.selectedComboBox.SelectedItem = fse;
                    return;
                }
            }
            if (_args.group.Equals(Definitions.LVAR_GROUP)||_args.header.Contains("L:"))
            {
                // A new variable event has no attached simulator event; its id is both the
                // description and the simulator name.
                FlightSimEvent newEvent = new FlightSimEvent();
                newEvent.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                newEvent.type = FS_EVENT_TYPE.LVAR;
                newEvent.Description = _args.eventId;
                newEvent.SimulatorEventName = _args.eventId;
                selectedComboBox.Items.Add(newEvent);
                this.selectedComboBox.SelectedItem = newEvent;
            }
            if (_args.group.Equals(Definitions.BVAR_GROUP) || _args.header.Contains("B:"))
            {
                FlightSimEvent newEvent = new FlightSimEvent();
                newEvent.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                newEvent.type = FS_EVENT_TYPE.BVAR;
                newEvent.Description = _args.eventId;
                newEvent.SimulatorEventName = _args.eventId;
                selectedComboBox.Items.Add(newEvent);
                this.selectedComboBox.SelectedItem = newEvent;
            }
            if (_args.group.Equals(Definitions.HVAR_GROUP) || _args.header.Contains("H:"))
            {
                FlightSimEvent newEvent = new FlightSimEvent();
                newEvent.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                newEvent.type = FS_EVENT_TYPE.HTML;
                newEvent.Description = _args.eventId;
                newEvent.SimulatorEventName = _args.eventId;
                selectedComboBox.Items.Add(newEvent);
                this.selectedComboBox.SelectedItem = newEvent;
            }
            if (_args.group.Equals(Definitions.IE_GROUP) || _args.header.Contains("IE:"))
            {
                FlightSimEvent newEvent = new FlightSimEvent();
                newEvent.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                newEvent.type = FS_EVENT_TYPE.INPUT_EVENT;
                newEvent.Description = _args.eventId;
                newEvent.SimulatorEventName = _args.eventId;
                selectedComboBox.Items.Add(newEvent);
                this.selectedComboBox.SelectedItem = newEvent;
            }
        }


        /// <summary>
        /// The toggle option belongs to the combined key; without one, the box is unchecked again
        /// so it shows the real state.
        /// </summary>
        private void CbShiftToggle_Click(object sender, RoutedEventArgs e)
        {
           if (currentHotkey != null && currentHotkey.combinedKey != null)
            {
                currentHotkey.combinedKey.comboIsToggle = cbShiftToggle.IsChecked ?? false;
            } else
            {
                cbShiftToggle.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as the toggle box: the suppress flag is stored on the combined key, and the
        /// box snaps back to unchecked without one.
        /// </summary>
        private void CbShiftSuppress_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null && currentHotkey.combinedKey != null)
            {
                currentHotkey.combinedKey.comboSuppressesEvent = cbShiftSuppress.IsChecked ?? false;
            } else
            {
                cbShiftSuppress.IsChecked = false;
            }
        }

        /// <summary>
        /// Empty text sets the label to null instead of an empty string.
        /// </summary>
        private void TbLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            if(tbLabel.Text != null && tbLabel.Text.Length > 0)
            {
                currentHotkey.Label= tbLabel.Text;
            } else
            {
                currentHotkey.Label = null;
            }
        }

        private void BClearLabel_Click(object sender, RoutedEventArgs e)
        {
            tbLabel.Text = "";
            currentHotkey.Label = null;
        }

        /// <summary>
        /// Lights exactly one input LED and one output LED from the two mode fields.
        /// </summary>
        private void HandleLeds()
        {
            HandleLed(iJoyControl, activeInput == INPUT_TYPE.MAIN_BUTTON);
            HandleLed(iCombo, activeInput == INPUT_TYPE.COMBO_BUTTON);
            HandleLed(iCustomLabel, activeInput == INPUT_TYPE.CUSTOM_LABEL);
            HandleLed(iDownEvent, activeOutput == OUTPUT_TYPE.DOWN_EVENT);
            HandleLed(iUpEvent, activeOutput == OUTPUT_TYPE.UP_EVENT);
            HandleLed(iVirtualEvent, activeOutput == OUTPUT_TYPE.VIRTUAL_EVENT);
        }

        /// <summary>
        /// Shows the "on" or "off" icon. OnLoad caching makes WPF read the whole image during
        /// EndInit and not keep the source file open.
        /// </summary>
        private void HandleLed(Image  img, bool val)
        {
            if (val)
            {
                System.Windows.Media.Imaging.BitmapImage src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.UriSource = new Uri(Definitions.iconLedOn);
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.EndInit();
                img.Source = src;
            } else
            {
                System.Windows.Media.Imaging.BitmapImage src = new System.Windows.Media.Imaging.BitmapImage();
                src.BeginInit();
                src.UriSource = new Uri(Definitions.iconDisConnected);
                src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                src.EndInit();
                img.Source = src;
            }
        }

        /// <summary>
        /// Switches to label mode, which stops key capture, so typing in the label box is not read
        /// as a binding.
        /// </summary>
        private void ICustomLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.CUSTOM_LABEL;
            HandleLeds();
            tbLabel.Focus();
        }

        /// <summary>
        /// Switches to virtual-key output, which also resets both event combos, then opens
        /// VKeyAssign modally on the same hotkey object.
        /// </summary>
        private void IVirtualKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            iVirtualEvent_MouseDown(null, null);
            VKeyAssign vassi = new VKeyAssign(this.currentHotkey);
            vassi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            vassi.Closed += Vassi_Closed;
            vassi.Owner = this;
            vassi.ShowDialog();

        }

        /// <summary>
        /// After VKeyAssign closes, both event combos are reset again, the virtual key text is
        /// shown, and input capture goes back to main mode.
        /// </summary>
        private void Vassi_Closed(object? sender, EventArgs e)
        {
            cbKeyDown.SelectedIndex = 0;
            cbKeyUp.SelectedIndex = 0;
            tbVirtualKey.Text = currentHotkey.AssignedVirtualEvent;
            IJoyControl_MouseDown(null, null);
        }

        private void IJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.MAIN_BUTTON;
            HandleLeds();
            tbJoyControl.Focus();
        }

        /// <summary>
        /// Combo mode routes captured input into currentHotkey.combinedKey; the combo text box is
        /// enabled for display.
        /// </summary>
        private void ICombo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.COMBO_BUTTON;
            tbShiftJoyControl.IsEnabled = true;
            HandleLeds();
            tbShiftJoyControl.Focus();
        }

        /// <summary>
        /// Clears the main binding; the device combo is left as it is.
        /// </summary>
        private void BClearJoyControl_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey!=null)currentHotkey.Clear();
            tbJoyControl.Text = "";
        }

        /// <summary>
        /// Switching devices in main mode clears a binding that came from a different device.
        /// Choosing "Voice" makes the control box editable so the phrase can be typed; every other
        /// choice keeps it read-only.
        /// </summary>
        private void CbJoysticks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(cbJoysticks.SelectedItem!=null)
            {
                // SetAssignedBoxes selects exactly AssignedDevice, so a capture that changes the
                // combo does not clear itself here.
                if(toProcess!=null && activeInput == INPUT_TYPE.MAIN_BUTTON && !toProcess.AssignedDevice.Equals(cbJoysticks.SelectedItem.ToString()))
                {
                    toProcess.Clear();
                    tbJoyControl.Text = "";
                }                                
                if(cbJoysticks.SelectedItem.ToString().Equals("Voice"))
                {
                    tbJoyControl.IsReadOnly = false;
                } else
                {
                    tbJoyControl.IsReadOnly = true;
                }
                
            }
        }

        /// <summary>
        /// Resets the lock and then runs the lock toggle. Because isolatedJoystick is now null,
        /// picking any entry but "Any" locks to it, and "Any" leaves the dialog unlocked.
        /// </summary>
        private void cbJoysticks_DropDownClosed(object sender, EventArgs e)
        {
            isolatedJoystick = null;
            bLockDevice_Click(null, null);
        }

        /// <summary>
        /// Shows the text as tooltip unless it is empty or "none" in any case. In voice mode it
        /// also copies the control box text into voiceCommand while typing.
        /// </summary>
        private void TbKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = ((TextBox)sender);
            if(!(tb.Text==String.Empty || tb.Text.ToLower().Equals("none")))
            {
                tb.ToolTip = tb.Text;
            } else
            {
                tb.ToolTip = "";
            }
            if(cbJoysticks!=null && currentHotkey!=null)
            {
                if(cbJoysticks.SelectedItem != null && cbJoysticks.SelectedItem.ToString().Equals("Voice"))
                {
                    currentHotkey.voiceCommand = this.tbJoyControl.Text;
                }
            }
        }
                

        /// <summary>
        /// Each notch adds or removes 10 ms from the fast-turn timeout. It only lowers values above
        /// 20, so 30 stops at 20, while 25 can still drop to 15.
        /// </summary>
        private void tbFastTurnTimeout_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            long timeout = Int64.Parse(tbFastTurnTimeout.Text);
            if (e.Delta > 0)
            {
                timeout += 10;
            }
            else
            {
                if(timeout > 20)
                {
                    timeout -= 10;
                }
            }
            currentHotkey.timeoutMs = timeout;
            tbFastTurnTimeout.Text = currentHotkey.timeoutMs.ToString();
        }

        /// <summary>
        /// Turning fast turn on copies the timeout currently in the box onto the hotkey.
        /// </summary>
        private void cbFastTurn_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey==null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            currentHotkey.fastTurn = cbFastTurn.IsChecked ?? false;
            if(currentHotkey.fastTurn)
            {
                currentHotkey.timeoutMs = Int64.Parse(tbFastTurnTimeout.Text);
            }
        }

        /// <summary>
        /// Right-click resets the combo to "NONE", which clears the event; iVirtualEvent_MouseDown
        /// reuses it with null arguments.
        /// </summary>
        private void cbKeyDown_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            cbKeyDown.SelectedIndex = 0;
        }

        private void cbKeyUp_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            cbKeyUp.SelectedIndex = 0;
        }

        /// <summary>
        /// Switches long-click mode and swaps the two event combos, since their labels become Long
        /// Click and Short Click. Example: down A and up "NONE" become down "NONE" and up A. A side
        /// counts as empty only with no selection at all, so "NONE" is swapped like any other
        /// entry.
        /// </summary>
        private void cbLongClick_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey!=null)
            {
                currentHotkey.longClick = (bool)cbLongClick.IsChecked;
                currentHotkey.longClickTimeoutMs = Int64.Parse(tbLongClickTimeout.Text);
                SetUDLabels();
                FlightSimEvent? fse = null;
                FlightSimEvent? fseUp = null;
                if(cbKeyDown.SelectedIndex >= 0)
                {
                    fse = (FlightSimEvent)cbKeyDown.SelectedItem;
                }
                if (cbKeyUp.SelectedIndex >= 0)
                {
                    fseUp = (FlightSimEvent)cbKeyUp.SelectedItem;
                }
                if (fse != null)
                {
                    if (!cbKeyUp.Items.Contains(fse)) cbKeyUp.Items.Add(fse);
                    this.cbKeyUp.SelectedItem = fse;
                    if (fseUp == null)
                    {
                        cbKeyDown.SelectedIndex = 0;
                    }
                }
                if (fseUp != null)
                {
                    if (!cbKeyDown.Items.Contains(fseUp)) cbKeyDown.Items.Add(fseUp);
                    this.cbKeyDown.SelectedItem = fseUp;
                    if (fse == null)
                    {
                        cbKeyUp.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Relabels the two event rows to match long-click mode.
        /// </summary>
        private void SetUDLabels()
        {
            if(currentHotkey.longClick)
            {
                lbDownEvent.Content = "Long Click:";
                lbUpEvent.Content = "Short Click:";
            } else
            {
                lbDownEvent.Content = "Key Down Event:";
                lbUpEvent.Content = "Key Up Event:";
            }
        }

        /// <summary>
        /// Each notch changes the long-click timeout by 10 ms, and only values above 50 are
        /// lowered, so 60 stops at 50.
        /// </summary>
        private void tbLongClickTimeout_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            long timeout = Int64.Parse(tbLongClickTimeout.Text);
            if (e.Delta > 0)
            {
                timeout += 10;
            }
            else
            {
                if (timeout > 50)
                {
                    timeout -= 10;
                }
            }
            currentHotkey.longClickTimeoutMs = timeout;
            tbLongClickTimeout.Text = currentHotkey.longClickTimeoutMs.ToString();
        }

        /// <summary>
        /// Toggles the device lock. Locking needs a device other than "Any", turns the button red,
        /// starts only the mouse hook for "Mouse" and only the keyboard hook for "Keyboard", and
        /// stops the other hook. Unlocking turns it green and selects "Any", and leaves both hooks
        /// in their current state.
        /// </summary>
        private void bLockDevice_Click(object sender, RoutedEventArgs e)
        {
            if (isolatedJoystick == null)
            {
                if (cbJoysticks.SelectedIndex > 0)
                {
                    isolatedJoystick = cbJoysticks.SelectedItem.ToString();
                    bLockDevice.Foreground = new SolidColorBrush(Colors.Red);
                    if (isolatedJoystick.Equals("Mouse"))
                    {
                        MouseHook.Start();
                    } else
                    {
                        MouseHook.Stop();
                    }
                    if (isolatedJoystick.Equals("Keyboard"))
                    {
                        KeyboardHook.Start();
                    }
                    else
                    {
                        KeyboardHook.Stop();
                    }
                }
            }
            else
            {
                isolatedJoystick = null;
                bLockDevice.Foreground = new SolidColorBrush(Colors.Green);
                cbJoysticks.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Left-click adds the selected device to the ignore list and marks the button red;
        /// right-click empties the list and marks it orange.
        /// </summary>
        private void bIgnoreDevice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                String val = cbJoysticks.SelectedItem.ToString();
                if(!ignoredDevices.Contains(val))
                {
                    ignoredDevices.Add(val);
                    bIgnoreDevice.Foreground = new SolidColorBrush(Colors.Red);
                }
            }
            if (e.ChangedButton == MouseButton.Right)
            {
                ignoredDevices.Clear();
                bIgnoreDevice.Foreground = new SolidColorBrush(Colors.Orange);
            }
        }

        /// <summary>
        /// Left-click adds the current capture to the ignore list and clears it, so the next press
        /// of another control can be captured. Right-click empties the list.
        /// </summary>
        private void bIgnoreJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (tbJoyControl.Text != null && toProcess != null && tbJoyControl.Text.Length > 0)
                {
                    if (!ignoredButtons.Contains(toProcess.Assigned))
                    {
                        ignoredButtons.Add(toProcess.Assigned);
                        bIgnoreJoyControl.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    if (toProcess != null) toProcess.Clear();
                    tbJoyControl.Text = "";
                }
            }
            if (e.ChangedButton == MouseButton.Right)
            {
                ignoredButtons.Clear();
                bIgnoreJoyControl.Foreground = new SolidColorBrush(Colors.Orange);
            }
        }

        /// <summary>
        /// Shows a capture in the main boxes. A joystick or MIDI device name is added to the device
        /// combo if needed and selected. Mouse or keyboard only change the combo while it shows
        /// "Any", so a locked selection stays in place.
        /// </summary>
        private void SetAssignedBoxes(GlobalHotkey refObj)
        {
            if (!(refObj.AssignedDevice.Contains("Mouse")||refObj.AssignedDevice.Contains("Keyboard")))
            {
                if (!cbJoysticks.Items.Contains(refObj.AssignedDevice)) cbJoysticks.Items.Add(refObj.AssignedDevice);
                cbJoysticks.SelectedItem = refObj.AssignedDevice;
            } else
            {
                if (cbJoysticks.SelectedIndex <= 0)
                {
                    if (refObj.AssignedDevice.Contains("Mouse")) cbJoysticks.SelectedItem = "Mouse";
                    if (refObj.AssignedDevice.Contains("Keyboard")) cbJoysticks.SelectedItem = "Keyboard";
                }
            }
            tbJoyControl.Text = refObj.AssignedButton;
            
        }

        /// <summary>
        /// The wheel keeps the down roll multiplier between 1 and 9.
        /// </summary>
        private void TbDownRoll_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (downRoll < 9)
                {
                    downRoll += 1;
                }
            }
            else
            {
                if (downRoll > 1)
                {
                    downRoll -= 1;
                }
            }
            tbDownRoll.Text = downRoll.ToString();
        }

        /// <summary>
        /// Same 1 to 9 range for the up roll multiplier.
        /// </summary>
        private void TbUpoll_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (upRoll < 9)
                {
                    upRoll += 1;
                }
            }
            else
            {
                if (upRoll > 1)
                {
                    upRoll -= 1;
                }
            }
            tbUpRoll.Text = upRoll.ToString();
        }

        /// <summary>
        /// A double-click unlocks the value box for typing; Enter or losing focus locks it again.
        /// </summary>
        private void tbValue_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            ((TextBox)sender).IsReadOnly = false;
        }

        /// <summary>
        /// Enter ends editing and moves focus to the down-event combo.
        /// </summary>
        private void tbValue_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {                       
            if (e.Key == System.Windows.Input.Key.Return)
            {                                
                ((TextBox)sender).IsReadOnly = true;
                cbKeyDown.Focus();
            }            
        }

        private void tbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).IsReadOnly = true;
        }

        /// <summary>
        /// Typed characters that do not match Definitions.intRegex are marked handled and never
        /// reach the box.
        /// </summary>
        private void tbValue_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !Definitions.intRegex.IsMatch(e.Text);            
        }

        /// <summary>
        /// A lone "-" is left as is so a negative number can be typed. Text that fails to parse
        /// clears the box, and downValue keeps its last good value.
        /// </summary>
        private void tbDownValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if(((TextBox)sender).Text.Equals("-"))
                {
                    return;
                }
                downValue = Int64.Parse(((TextBox)sender).Text);
            }
            catch
            {
                ((TextBox)sender).Text = "";
            }            
        }

        /// <summary>
        /// Same parsing rules as the down box: "-" is kept, text that fails to parse clears the
        /// box, and upValue keeps its last good value.
        /// </summary>
        private void tbUpValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (((TextBox)sender).Text.Equals("-"))
                {
                    return;
                }
                upValue = Int64.Parse(((TextBox)sender).Text);
            }
            catch
            {
                ((TextBox)sender).Text = "";
            }
        }

        /// <summary>
        /// The wheel keeps the skip count between 0 and 9.
        /// </summary>
        private void tbSkipActuations_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (skipActuations < 9)
                {
                    skipActuations += 1;
                }
            }
            else
            {
                if (skipActuations > 0)
                {
                    skipActuations -= 1;
                }
            }
            tbSkipActuations.Text = skipActuations.ToString();
        }

        private void cbRockerMode_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey!=null)
            {
                currentHotkey.rockerMode = (bool)cbRockerMode.IsChecked;
            }
        }
            

        private void cbIsOnOff_Click(object sender, RoutedEventArgs e)
        {
            if(currentHotkey != null)
            {
                currentHotkey.isOnOffSwitch = (bool)cbIsOnOff.IsChecked;
            }
        }

        /// <summary>
        /// Shows the hotkey's control layer. Layer 0 is a fixed dark grey labelled "Default"; any
        /// other layer takes its colours and index text from ControlLayerList.ControlLayers.
        /// </summary>
        public void LayerChange()
        {
            if(currentHotkey != null)
            {
                if (currentHotkey.ControlLayer == 0)
                {
                    reLayer.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    reLayer.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    lbLayer.Foreground = Brushes.AntiqueWhite;
                    lbLayer.Content = "Default";
                } else
                {
                    reLayer.Stroke = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].border;
                    reLayer.Fill = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].border;
                    lbLayer.Foreground = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].foreground;
                    lbLayer.Content = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].index.ToString();
                }
            }
        }

        /// <summary>
        /// Each click moves to the next layer and wraps to 0 at the list size, e.g. with 4 layers
        /// it goes 3 to 0.
        /// </summary>
        private void reLayer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.ControlLayer++;
                if(currentHotkey.ControlLayer >= ControlLayerList.ControlLayers.Count)
                {
                    currentHotkey.ControlLayer = 0;
                }
                LayerChange();
            }
        }

        /// <summary>
        /// Switches the down row between list picking (value 1) and manual entry. In manual mode an
        /// existing down event fills the type combo and name box; an LVAR gets ", Number" appended,
        /// and a type outside the mapping leaves the fields unchanged. Any virtual key is cleared
        /// first.
        /// </summary>
        private void clDownEvent_SelectionChanged(int value)
        {
            BClearVirtual_Click(null, null);
            if(value==1)
            {
                grdManualDown.Visibility = Visibility.Hidden;
                bDownTest.Visibility = Visibility.Hidden;
                cbKeyDown.Visibility = Visibility.Visible;
                spDownIndex.Visibility = Visibility.Visible;
            } else
            {
                grdManualDown.Visibility = Visibility.Visible;
                bDownTest.Visibility = Visibility.Visible;
                cbKeyDown.Visibility = Visibility.Hidden;
                spDownIndex.Visibility = Visibility.Hidden;
                if (currentHotkey != null && currentHotkey.downEvent != null)
                {
                    bool found = true;
                    switch (currentHotkey.downEvent.type)
                    {
                        case FS_EVENT_TYPE.SINGLE: cbTypeDown.SelectedIndex = 0; break;
                        case FS_EVENT_TYPE.LVAR:
                        case FS_EVENT_TYPE.LVARINT: cbTypeDown.SelectedIndex = 1; break;
                        case FS_EVENT_TYPE.BVAR: cbTypeDown.SelectedIndex = 2; break;
                        case FS_EVENT_TYPE.HTML: cbTypeDown.SelectedIndex = 3; break;
                        case FS_EVENT_TYPE.RPN: cbTypeDown.SelectedIndex = 4; break;
                        default: found= false; break;
                    }
                    if (found)
                    {
                        tbVarNameDown.Text = currentHotkey.downEvent.SimulatorEventName;
                        if(currentHotkey.downEvent.type == FS_EVENT_TYPE.LVAR)
                        {
                            tbVarNameDown.Text = tbVarNameDown.Text + ", Number";
                        }
                    }
                }
            }
            SetIndexPanelVisibility();
        }

        /// <summary>
        /// Up-side version of the same switch, using the same type-to-index mapping.
        /// </summary>
        private void clUpEvent_SelectionChanged(int value)
        {
            BClearVirtual_Click(null, null);
            if (value == 1)
            {
                grdManualUp.Visibility = Visibility.Hidden;
                bUpTest.Visibility = Visibility.Hidden;
                cbKeyUp.Visibility = Visibility.Visible;
                spUpIndex.Visibility = Visibility.Visible;
            }
            else
            {
                grdManualUp.Visibility = Visibility.Visible;
                bUpTest.Visibility = Visibility.Visible;
                cbKeyUp.Visibility = Visibility.Hidden;
                spUpIndex.Visibility = Visibility.Hidden;
                if (currentHotkey != null && currentHotkey.upEvent != null)
                {
                    bool found = true;
                    switch (currentHotkey.upEvent.type)
                    {
                        case FS_EVENT_TYPE.SINGLE: cbTypeUp.SelectedIndex = 0; break;
                        case FS_EVENT_TYPE.LVAR:
                        case FS_EVENT_TYPE.LVARINT: cbTypeUp.SelectedIndex = 1; break;
                        case FS_EVENT_TYPE.BVAR: cbTypeUp.SelectedIndex = 2; break;
                        case FS_EVENT_TYPE.HTML: cbTypeUp.SelectedIndex = 3; break;
                        case FS_EVENT_TYPE.RPN: cbTypeUp.SelectedIndex = 4; break;
                        default: found = false; break;
                    }
                    if (found)
                    {
                        tbVarNameUp.Text = currentHotkey.upEvent.SimulatorEventName;
                        if (currentHotkey.upEvent.type == FS_EVENT_TYPE.LVAR)
                        {
                            tbVarNameUp.Text = tbVarNameUp.Text + ", Number";
                        }
                    }
                }
            }
            SetIndexPanelVisibility();
        }

        /// <summary>
        /// Builds a one-line RPN assignment from the manual fields and runs it. For example, value
        /// 1, type "L:" and name "X" give "1 (&gt;L:X)".
        /// </summary>
        private void bDownTest_Click(object sender, RoutedEventArgs e)
        {
            string infix = tbDownValue.Text + " (>" + cbTypeDown.Text + tbVarNameDown.Text + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(infix);
            
        }
        private void bUpTest_Click(object sender, RoutedEventArgs e)
        {
            string infix = tbUpValue.Text + " (>" + cbTypeUp.Text + tbVarNameUp.Text + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(infix);
        }
        /// <summary>
        /// The index spinner is only shown for events of type SINGLE, with a range of 0 to 999 in
        /// steps of 1; every other case hides it.
        /// </summary>
        private void SetIndexPanelVisibility()
        {
            if (currentHotkey != null && currentHotkey.downEvent != null)
            {
                if (currentHotkey.downEvent.type == FS_EVENT_TYPE.SINGLE)
                {
                    spDownIndex.Visibility = Visibility.Visible;
                    tbDownIndex.Text = currentHotkey.downEvent.Index.ToString();
                    tbDownIndex.Min = 0;
                    tbDownIndex.Max = 999;
                    tbDownIndex.LargeIncrement = 1;
                    tbDownIndex.SmallIncrement = 1;
                } else
                {
                    spDownIndex.Visibility = Visibility.Hidden;
                }
            } else
            {
                spDownIndex.Visibility = Visibility.Hidden;
            }
            if (currentHotkey != null && currentHotkey.upEvent != null)
            {
                if(currentHotkey.upEvent.type == FS_EVENT_TYPE.SINGLE)
                {
                    spUpIndex.Visibility = Visibility.Visible;
                    tbUpIndex.Text = currentHotkey.upEvent.Index.ToString();
                    tbUpIndex.Min = 0;
                    tbUpIndex.Max = 999;
                    tbUpIndex.LargeIncrement = 1;
                    tbUpIndex.SmallIncrement = 1;
                } else
                {
                    spUpIndex.Visibility = Visibility.Hidden;
                }
            } else
            {
                spUpIndex.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// When the manual grid is visible and a name was typed, it builds a new down event from
        /// it. Middle dots become spaces, and the type prefix chosen sets the event type. Manual
        /// "L:" entries become LVARINT.
        /// </summary>
        private void tbVarNameDown_LostFocus(object sender, RoutedEventArgs e)
        {
            if (grdManualDown.IsVisible)
            {
                String type = cbTypeDown.Text;
                String name = tbVarNameDown.Text;
                if (name != null && name.Length > 0)
                {
                    name = name.Replace("·", " ");
                    tbVarNameDown.Text = name;
                    currentHotkey.downEvent = new FlightSimEvent();
                    currentHotkey.downEvent.SimulatorEventName = name;
                    switch (type)
                    {
                        case "K:":currentHotkey.downEvent.type = FS_EVENT_TYPE.SINGLE; break;
                        case "L:":currentHotkey.downEvent.type = FS_EVENT_TYPE.LVARINT; break;
                        case "B:":currentHotkey.downEvent.type = FS_EVENT_TYPE.BVAR; break;
                        case "H:":currentHotkey.downEvent.type = FS_EVENT_TYPE.HTML; break;
                        case "CMD:":currentHotkey.downEvent.type = FS_EVENT_TYPE.XPLANE_COMMAND; break;
                        case "DREF:": currentHotkey.downEvent.type = FS_EVENT_TYPE.XPLANE_DATAREF; break;
                        case "RPN":currentHotkey.downEvent.type = FS_EVENT_TYPE.RPN; break;
                    }
                }
            }
        }


        /// <summary>
        /// Up-side counterpart: the typed name and prefix replace upEvent with a new event while
        /// the manual grid is visible.
        /// </summary>
        private void tbVarNameUp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (grdManualUp.IsVisible)
            {
                String type = cbTypeUp.Text;
                String name = tbVarNameUp.Text;
                if (name != null && name.Length > 0)
                {
                    name = name.Replace("·", " ");
                    tbVarNameUp.Text = name;
                    currentHotkey.upEvent = new FlightSimEvent();
                    currentHotkey.upEvent.SimulatorEventName = name;
                    switch (type)
                    {
                        case "K:": currentHotkey.upEvent.type = FS_EVENT_TYPE.SINGLE; break;
                        case "L:": currentHotkey.upEvent.type = FS_EVENT_TYPE.LVARINT; break;
                        case "B:": currentHotkey.upEvent.type = FS_EVENT_TYPE.BVAR; break;
                        case "H:": currentHotkey.upEvent.type = FS_EVENT_TYPE.HTML; break;
                        case "CMD:": currentHotkey.upEvent.type = FS_EVENT_TYPE.XPLANE_COMMAND; break;
                        case "DREF:": currentHotkey.upEvent.type = FS_EVENT_TYPE.XPLANE_DATAREF; break;
                        case "RPN": currentHotkey.upEvent.type = FS_EVENT_TYPE.RPN; break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets down-event output mode, clears any virtual key and focuses the down combo.
        /// </summary>
        private void iDownEvent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            activeOutput = OUTPUT_TYPE.DOWN_EVENT;
            BClearVirtual_Click(null, null);
            HandleLeds();
            cbKeyDown.Focus();
        }

        private void iUpEvent_MouseDown(object? sender, MouseButtonEventArgs? e)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            activeOutput = OUTPUT_TYPE.UP_EVENT;
            BClearVirtual_Click(null, null);
            HandleLeds();
            cbKeyUp.Focus();
        }

        /// <summary>
        /// Virtual-key output resets both event combos to "NONE" through the right-click handlers,
        /// so the hotkey ends up with no down or up event.
        /// </summary>
        private void iVirtualEvent_MouseDown(object? sender, MouseButtonEventArgs? e)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            activeOutput = OUTPUT_TYPE.VIRTUAL_EVENT;
            cbKeyDown_MouseRightButtonUp(null, null);
            cbKeyUp_MouseRightButtonUp(null, null);
            HandleLeds();
            tbVirtualKey.Focus();
        }

        /// <summary>
        /// Selecting index 0 picks "NONE", which clears the down event.
        /// </summary>
        private void bDownClear_Click(object sender, RoutedEventArgs e)
        {
            cbKeyDown.SelectedIndex = 0;
        }

        private void bUpClear_Click(object sender, RoutedEventArgs e)
        {
            cbKeyUp.SelectedIndex = 0;
        }
    }
}
