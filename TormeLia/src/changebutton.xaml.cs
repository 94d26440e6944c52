/*
 * A WPF dialog that edits a copy of one GlobalHotkey. It sets which physical input fires the
 * hotkey (joystick button, POV hat, gamepad button, MIDI or mouse event, keyboard key, or typed
 * voice text), an optional combo input, and the simulator down/up events or virtual event it
 * sends. A 10 ms WinForms timer polls the DirectInput and XInput devices and then drains
 * MainWindow's shared input queue. The first new input it finds is written into the main or combo
 * target, whichever the input LEDs select, after isolated and ignored devices and buttons are
 * filtered out. Output events come from an EventTree dialog or are typed by hand as a type prefix
 * plus a name. Add raises OnButtonChange with the edited copy and closes; Loaded and Closing
 * attach and detach the static hooks and start and stop the timer.
 */
using TormeLia.Helpers;
using TormeLia.Hotkeys;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using Microsoft.Win32;
using SharpDX.DirectInput;
using SharpDX.XInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using TextBox = System.Windows.Controls.TextBox;
using MouseButton = System.Windows.Input.MouseButton;
using Application = System.Windows.Application;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using MouseButtonEventHandler = System.Windows.Input.MouseButtonEventHandler;
using MouseWheelEventHandler = System.Windows.Input.MouseWheelEventHandler;
using System.Windows.Threading;
using NAudio.Midi;
using Microsoft.CognitiveServices.Speech.Audio;
using Microsoft.CognitiveServices.Speech;
using SharpDX.Multimedia;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for ChangeButton.xaml
    /// </summary>
    public partial class ChangeButton : Window
    {
        #region delegates

        /// <summary>
        /// Signature of OnButtonChange; the argument is this dialog's working clone, currentHotkey,
        /// not the hotkey given to the constructor.
        /// </summary>
        public delegate void ChangeButtonDelegate(GlobalHotkey _args);

        /// <summary>
        /// Raised only from bKeyAdd_Click, once, with currentHotkey, just before the window closes.
        /// A subscriber that wants the edits must take them from this argument, because the
        /// constructor's hotkey is not written to in this class.
        /// </summary>
        public event ChangeButtonDelegate OnButtonChange;
        /// <summary>
        /// Raised only by the Cancel button. Closing the window any other way runs
        /// AddAxisButton_Closing, which raises neither this event nor OnButtonChange.
        /// </summary>
        public event EventHandler Cancelled;
        #endregion

        /// <summary>
        /// This dialog's own list of devices, filled from the constructor argument. Devices whose
        /// state read throws in the constructor are removed from this list and disposed; the
        /// caller's list is not changed.
        /// </summary>
        List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        #region window

        /// <summary>
        /// Polling timer created in the constructor and started at the end of Loaded. A WinForms
        /// timer raises Tick on the thread that created it, so JoystickDefTimer_Tick can touch WPF
        /// controls directly.
        /// </summary>
        private System.Windows.Forms.Timer joystickDefTimer;
        /// <summary>
        /// Working copy of the hotkey under edit. Every control handler writes into it, and it is
        /// the object passed to OnButtonChange.
        /// </summary>
        private GlobalHotkey currentHotkey;
        /// <summary>
        /// Target of joystick, POV, gamepad and MIDI capture in the timer: either currentHotkey or
        /// its combinedKey, chosen again on each tick from activeInput. It stays null until the
        /// first tick, which is why the device-selection and ignore handlers test it for null.
        /// </summary>
        private GlobalHotkey toProcess;
        /// <summary>
        /// Scratch hotkey used only to build the Assigned text a candidate input would get. That
        /// text can then be checked against ignoredButtons without touching toProcess.
        /// </summary>
        private GlobalHotkey dummyHotkey;

        /// <summary>
        /// Mirrors of the value and roll text boxes for the down event. The wheel handlers change
        /// these and rewrite the text, and the TextChanged handler parses the text back.
        /// bKeyAdd_Click reads the text boxes, not these fields.
        /// </summary>
        private long downValue = 1;
        private int downRoll = 1;
        /// <summary>
        /// Same pair for the up event, kept in step with tbUpValue and tbUpRoll in the same way.
        /// </summary>
        private long upValue = 1;
        private int upRoll = 1;
        /// <summary>
        /// Number of actuations to skip, held between 0 and 9 by tbSkipActuations_MouseWheel;
        /// bKeyAdd_Click parses the text box instead.
        /// </summary>
        private int skipActuations = 0;

        /// <summary>
        /// True from the moment an event combo box opens its EventTree until a selection is made or
        /// the dropdown closes. While it is set, KeyboardHook_OnKeyAction ignores keys, so typing
        /// in the tree does not overwrite the assigned input.
        /// </summary>
        private bool comboboxOpen = false;
        /// <summary>
        /// The down or up combo box that opened the EventTree; the tree and custom-input callbacks
        /// add their chosen event to this box. ImpDlg_OnInputFinished sets it back to null.
        /// </summary>
        private System.Windows.Controls.ComboBox selectedBox;
        /// <summary>
        /// Which capture target is active. The default is MAIN_BUTTON, the first enum member, so
        /// capture goes to the main input until another LED is clicked.
        /// </summary>
        private INPUT_TYPE activeInput;
        /// <summary>
        /// Which output row is marked; the default is DOWN_EVENT. It only drives the LEDs in this
        /// class.
        /// </summary>
        private OUTPUT_TYPE activeOutput;

        /// <summary>
        /// Display text of the device the user locked capture to, or null when no lock is set.
        /// Joysticks are compared with it by DisplayText, and MIDI events are checked against it
        /// through IsMidiEventFromDevice.
        /// </summary>
        private string isolatedJoystick;
        /// <summary>
        /// While true, the timer and both hook handlers ignore all input. Loaded sets it from
        /// ProtectChangeDlgs, and only bControlLock_Click clears it.
        /// </summary>
        private bool controlLock;
        #endregion

        #region Midi Device, Event

        /// <summary>
        /// Copy of the MIDI input device list passed to the constructor.
        /// </summary>
        List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();

        /// <summary>
        /// MIDI events seen while the dialog is open. When an incoming event Equals a stored one,
        /// the stored instance is updated and used instead. That stored instance keeps its state
        /// across messages and is the one whose fields get assigned.
        /// </summary>
        public List<MidiEvent> midiEventList = new List<MidiEvent>();

        #endregion
        #region ignore
        /// <summary>
        /// Assigned texts of inputs the user chose to skip. A candidate whose dummy-built Assigned
        /// text is in this list is passed over, so the next input on that device can be captured. A
        /// right-click on the ignore button empties the list.
        /// </summary>
        private List<string> ignoredButtons = new List<string>();
        /// <summary>
        /// Device strings to skip: DirectInput and XInput devices are matched by DisplayText, MIDI
        /// events through IsMidiEventFromDevice.
        /// </summary>
        private List<string> ignoredDevices = new List<string>();

        #endregion

        #region main

        /// <summary>
        /// Copies both device lists, then probes each DirectInput joystick with one state read and
        /// drops and disposes any whose read throws. Gamepads have a null joystick and are not
        /// probed. It then creates the 10 ms timer without starting it, clones the hotkey, and
        /// fills the fixed combo box items that other handlers depend on by index.
        /// </summary>
        public ChangeButton(List<ActiveJoystick> allJoysticks, List<MidiDeviceInfo> midiInputDevices, GlobalHotkey buttonToChange)
        {

            InitializeComponent();

            // Both handlers are attached after InitializeComponent, so every named control exists
            // by the time they run.
            Loaded += AddAxisButton_Loaded; ;

            Closing += AddAxisButton_Closing;

            this.allJoysticks.AddRange(allJoysticks);
            this.midiInputDevices.AddRange(midiInputDevices);

            //Checking for 0 axis - device that are disconnected
            List<ActiveJoystick> toRemove = new List<ActiveJoystick>();
            // A device that is no longer connected makes GetCurrentState (or GetChangedButtons)
            // throw. The catch below is how such a device is detected; the result of the read is
            // not used.
            foreach (ActiveJoystick aj in this.allJoysticks)
            {
                if (aj.joystick != null)
                {
                    try
                    {
                        JoystickState state = new JoystickState();
                        aj.joystick.GetCurrentState(ref state);
                        var buttons = aj.GetChangedButtons(state);
                        foreach (var b in buttons)
                        {

                        }
                    }
                    catch
                    {
                        toRemove.Add(aj);
                    }
                }
            }

            // Removal is done after the loop because removing from allJoysticks while enumerating
            // it would throw. A failing Dispose is swallowed so the remaining devices are still
            // handled.
            foreach (ActiveJoystick aj in toRemove)
            {
                this.allJoysticks.Remove(aj);
                try
                {
                    aj.joystick.Dispose();
                }
                catch { }
            }

            // Ticks every 10 ms once started in Loaded; Closing stops it.
            joystickDefTimer = new System.Windows.Forms.Timer();
            joystickDefTimer.Interval = 10;
            joystickDefTimer.Tick += JoystickDefTimer_Tick;

            // All edits go to this clone. The argument itself is not written to again anywhere in
            // this class.
            currentHotkey = buttonToChange.Clone();

            // The order of these prefixes is relied on elsewhere. clDownEvent_SelectionChanged
            // selects by index (0 K:, 1 L:, 2 B:, 3 H:, 4 RPN), and tbVarNameDown_LostFocus
            // switches on the item text.
            cbTypeDown.Items.Add("K:");
            cbTypeDown.Items.Add("L:");
            cbTypeDown.Items.Add("B:"); 
            cbTypeDown.Items.Add("H:");
            cbTypeDown.Items.Add("RPN");

            // Must keep the same order as the down list for the same reasons, through
            // clUpEvent_SelectionChanged and tbVarNameUp_LostFocus.
            cbTypeUp.Items.Add("K:");
            cbTypeUp.Items.Add("L:");
            cbTypeUp.Items.Add("B:");
            cbTypeUp.Items.Add("H:");
            cbTypeUp.Items.Add("RPN");

            // Fixed entries at indexes 0 to 3. bLockDevice_Click needs SelectedIndex above 0, so
            // "Any" can never be isolated. SetAssignedBoxes appends real device names after these
            // entries.
            cbJoysticks.Items.Add("Any");
            cbJoysticks.Items.Add("Keyboard");
            cbJoysticks.Items.Add("Mouse");
            cbJoysticks.Items.Add("Voice");

            // The NONE placeholder at index 0 of each list. Selecting index 0 is how other
            // handlers clear an event, because the SelectionChanged handlers turn
            // SimulatorEventName "NONE" into a null event.
            cbKeyDown.Items.Add(new FlightSimEvent("NONE", "NONE", "None"));
            cbKeyUp.Items.Add(new FlightSimEvent("NONE", "NONE", "None"));

            // Reused for every ignore check; it is cleared before each use.
            dummyHotkey = new GlobalHotkey();
        }

        /// <summary>
        /// Restores the saved window position and loads every hotkey field into the controls. For
        /// each output row it picks list or manual editing, then applies the control lock, attaches
        /// the hooks and finally starts the timer. The timer starts last, so its first tick reads
        /// checkboxes such as cbIsOnOff that have already been set.
        /// </summary>
        private void AddAxisButton_Loaded(object sender, RoutedEventArgs e)
        {
            // If reading or applying the saved position throws, the window falls back to centring
            // on its owner.
            try
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.ChangeButtonWindowLocationLeft;
                Top = Properties.Settings.Default.ChangeButtonWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // The labels follow longClick, so a hotkey loaded with long click on shows "Long
            // Click:" and "Short Click:" from the start.
            SetUDLabels();

            // The event is added as an item and selected, which raises CbKeyDown_SelectionChanged.
            // That handler then sets downEvent to fsEvent.clone() of this same item.
            if (currentHotkey.downEvent != null)
            {
                downValue = currentHotkey.downEvent.ValueToSet;
                // A roll of 0 is stored as 1 so the roll box starts inside the 1 to 9 range that
                // TbDownRoll_MouseWheel keeps.
                if (currentHotkey.downEvent.RollMultiplier == 0) currentHotkey.downEvent.RollMultiplier = 1;
                downRoll = currentHotkey.downEvent.RollMultiplier;

                cbKeyDown.Items.Add(currentHotkey.downEvent);
                cbKeyDown.SelectedItem = currentHotkey.downEvent;

                // Events of any type outside these five, for example LVARINT, BVAR, HTML or RPN,
                // switch the down row to manual entry. clDownEvent is set to 0 and its handler is
                // called directly, which shows the name grid and fills in the prefix and name.
                if (currentHotkey.downEvent.type != FS_EVENT_TYPE.SINGLE &&
                    currentHotkey.downEvent.type != FS_EVENT_TYPE.LVAR &&
                    currentHotkey.downEvent.type != FS_EVENT_TYPE.SCRIPT &&
                    currentHotkey.downEvent.type != FS_EVENT_TYPE.XPLANE_COMMAND &&
                    currentHotkey.downEvent.type != FS_EVENT_TYPE.XPLANE_DATAREF)
                {
                    clDownEvent.Value = 0;
                    clDownEvent_SelectionChanged(0);
                }
            }
            else cbKeyDown.SelectedIndex = 0;

            if (currentHotkey.upEvent != null)
            {
                upValue = currentHotkey.upEvent.ValueToSet;
                if (currentHotkey.upEvent.RollMultiplier == 0) currentHotkey.upEvent.RollMultiplier = 1;
                upRoll = currentHotkey.upEvent.RollMultiplier;

                cbKeyUp.Items.Add(currentHotkey.upEvent);
                cbKeyUp.SelectedItem = currentHotkey.upEvent;

                // Same rule as for the down row: types outside the five listed move the up row to
                // manual entry.
                if (currentHotkey.upEvent.type != FS_EVENT_TYPE.SINGLE &&
                    currentHotkey.upEvent.type != FS_EVENT_TYPE.LVAR &&
                    currentHotkey.upEvent.type != FS_EVENT_TYPE.SCRIPT &&
                    currentHotkey.upEvent.type != FS_EVENT_TYPE.XPLANE_COMMAND &&
                    currentHotkey.upEvent.type != FS_EVENT_TYPE.XPLANE_DATAREF)
                {
                    clUpEvent.Value = 0;
                    clUpEvent_SelectionChanged(0);
                }
            }
            else cbKeyUp.SelectedIndex = 0;


            // Writing these texts raises the value TextChanged handlers, which parse the same
            // numbers back into downValue and upValue.
            tbDownValue.Text = downValue + "";
            tbUpValue.Text = upValue + "";
            tbDownRoll.Text = downRoll + "";
            tbUpRoll.Text = upRoll + "";
            skipActuations = currentHotkey.skipActuations;
            tbSkipActuations.Text = skipActuations + "";

            tbVirtualKey.Text = currentHotkey.AssignedVirtualEvent ?? "";

            cbEndless.IsChecked = currentHotkey.endless;
            cbSimKey.IsChecked = currentHotkey.IsSimKey;
            cbRockerMode.IsChecked = currentHotkey.rockerMode;
            cbIsOnOff.IsChecked = currentHotkey.isOnOffSwitch;
            // In the hotkey's repeat field, 0 means repeating. bKeyAdd_Click writes 0 when this
            // box is checked and HotkeyConstants.NOREPEAT when it is not.
            cbRepeat.IsChecked = currentHotkey.repeat == 0;

            tbRepLim.Text = currentHotkey.repeatLimit + "";


            cbAdaptive.IsChecked = currentHotkey.adaptiveRepeat;

            cbLongClick.IsChecked = currentHotkey.longClick;
            // A timeout of 0 or less leaves the box with the text the XAML gives it; the
            // long-click handlers parse that text later.
            if (currentHotkey.longClickTimeoutMs > 0)
            {
                tbLongClickTimeout.Text = currentHotkey.longClickTimeoutMs +"";
            }

            // Repeat frequencies 1, 4 and 8 map to High, Medium and Low. Any other value checks
            // none of the three radios here, and bKeyAdd_Click then leaves repeatFrequency
            // unchanged unless one gets checked.
            if (currentHotkey.repeatFrequency == 1)
            {
                rbHigh.IsChecked = true;
            }
            if (currentHotkey.repeatFrequency == 4)
            {
                rbMedium.IsChecked = true;
            }
            if (currentHotkey.repeatFrequency == 8)
            {
                rbLow.IsChecked = true;
            }

            // The combo input's text and its toggle and suppress flags are shown only when a combo
            // exists; otherwise the XAML defaults stay.
            if (currentHotkey.combinedKey != null)
            {
                tbShiftJoyControl.Text = currentHotkey.combinedKey.Assigned;
                cbShiftToggle.IsChecked = currentHotkey.combinedKey.comboIsToggle;
                cbShiftSuppress.IsChecked = currentHotkey.combinedKey.comboSuppressesEvent;
            }
            if (currentHotkey.Label != null)
            {
                tbLabel.Text = currentHotkey.Label;
            }

            // As with long click, a timeout of 0 or less keeps the XAML text.
            // tbFastTurnTimeout_MouseWheel and cbFastTurn_Click parse that text.
            if (currentHotkey.timeoutMs > 0)
            {
                tbFastTurnTimeout.Text = currentHotkey.timeoutMs + "";
            }
            cbFastTurn.IsChecked = currentHotkey.fastTurn;

            // Selects the hotkey's device in cbJoysticks and shows its button. At this point
            // toProcess is still null, so the device SelectionChanged handler clears nothing.
            SetAssignedBoxes(currentHotkey);

            SetIndexPanelVisibility();

            // With protection on, no input is captured until the lock button is clicked. Otherwise
            // the button is hidden, since there is nothing for it to release.
            if (Definitions.Instance.ProtectChangeDlgs)
            {
                controlLock = true;
            }
            else
            {
                controlLock = false;
                bControlLock.Visibility = Visibility.Collapsed;
            }

            // These hooks are static events. They must be detached in Closing, or they would keep
            // this window reachable and its handlers running after it closes.
            MouseHook.OnMouseAction += MouseHook_OnMouseAction;
            KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;

            // Lights the LEDs for the defaults, MAIN_BUTTON and DOWN_EVENT, and shows the hotkey's
            // layer colour.
            HandleLeds();
            LayerChange();

            joystickDefTimer.Start();
        }

        /// <summary>
        /// Saves the position, detaches from the static hooks, and stops the timer so no more
        /// capture happens for a closed window.
        /// </summary>
        private void AddAxisButton_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Settings failures are swallowed so they cannot stop the window from closing.
            try
            {
                Properties.Settings.Default.ChangeButtonWindowLocationLeft = Left;
                Properties.Settings.Default.ChangeButtonWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch { }

            MouseHook.OnMouseAction -= MouseHook_OnMouseAction;
            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;

            joystickDefTimer.Stop();
        }
        #endregion

        #region defining Joystick/Key


        /// <summary>
        /// Each tick picks the capture target, then polls every device and returns after the first
        /// new press it assigns. Only a tick with no device press reaches the queue drain below, so
        /// MIDI and mouse events wait while a button is held.
        /// </summary>
        private void JoystickDefTimer_Tick(object sender, EventArgs e)
        {
            // The combo target is created on demand, the first time capture runs with the combo
            // LED active.
            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
            {
                if (currentHotkey.combinedKey == null) currentHotkey.combinedKey = new GlobalHotkey (true);
                toProcess = currentHotkey.combinedKey;
            }
            // For CUSTOM_LABEL neither branch runs, so toProcess keeps whichever target was active
            // before the label LED was clicked.
            if (activeInput == INPUT_TYPE.MAIN_BUTTON)
            {
                toProcess = currentHotkey;
            }
            foreach (ActiveJoystick aj in allJoysticks)
            {
                try
                {
                    // When locked, every device is skipped. Below, queued events are still
                    // dequeued but then dropped, so nothing received while locked is replayed
                    // later.
                    if (controlLock) continue;

                    // Isolation compares the device's DisplayText with the locked string, the same
                    // text cbJoysticks shows.
                    if (isolatedJoystick != null)
                    {
                        //device is set before isolating so we do not have to call it here
                        if (!aj.DisplayText.Equals(isolatedJoystick)) continue;
                    }

                    if (ignoredDevices.Contains(aj.DisplayText)) continue;

                    if (aj.joystick != null)
                    {
                        JoystickState state = new JoystickState();
                        aj.joystick.GetCurrentState(ref state);
                        // Only entries returned by GetChangedButtons that are also down in this
                        // state are used, so releasing a button never assigns it.
                        var buttons = aj.GetChangedButtons(state);
                        foreach (var b in buttons)
                        {
                            if (state.Buttons[b])
                            {
                                // The dummy is built with the same guid, name, button and on/off
                                // flag that toProcess would get. Its Assigned text therefore
                                // matches entries that bIgnoreJoyControl_MouseDown stored from
                                // toProcess.
                                if (ignoredButtons.Count > 0)
                                {
                                    dummyHotkey.Clear();
                                    dummyHotkey.SetJoystick(aj.joystick.Information.InstanceGuid,
                                                    aj.joystick.Information.InstanceName,
                                                    b, (bool)cbIsOnOff.IsChecked);
                                    if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                                }

                                // A target with no input yet is unregistered, and a target holding
                                // any other input type is reset before the new joystick input is
                                // written.
                                if (toProcess.ButtonType == BUTTON_TYPE.NONE)
                                {
                                    toProcess.Unregister();
                                    toProcess.Clear();
                                }
                                if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK)
                                {
                                    toProcess.Clear();
                                }

                                // The on/off checkbox is read at capture time and becomes part of
                                // the assignment.
                                toProcess.SetJoystick(aj.joystick.Information.InstanceGuid,
                                                aj.joystick.Information.InstanceName,
                                                b, (bool)cbIsOnOff.IsChecked);
                                // Only one of the two displays is updated: a combo writes its text
                                // box directly, while the main input goes through SetAssignedBoxes
                                // so the device list follows it.
                                if (activeInput == INPUT_TYPE.COMBO_BUTTON)
                                {
                                    tbShiftJoyControl.Text = toProcess.Assigned;
                                }

                                if (activeInput == INPUT_TYPE.MAIN_BUTTON)
                                {
                                    SetAssignedBoxes(toProcess);
                                }
                                // One input is assigned per tick; the other devices and the queue
                                // are left for later ticks.
                                return;
                            }
                        }

                        //check if the PointOfViewControllers are actuated Buttons["PointOfViewControllers0"]
                        for (int i = 0; i < aj.joystick.Capabilities.PovCount; i++)
                        {
                            // A negative POV reading is skipped. Any other reading is assigned
                            // together with the hat index, and since this reads the current state
                            // rather than a change list, a hat held across several ticks is
                            // written again on each of them.
                            int povDegree = state.PointOfViewControllers[i];
                            if (povDegree < 0) continue;

                            if (ignoredButtons.Count > 0)
                            {
                                dummyHotkey.Clear();
                                dummyHotkey.SetJoystick(aj.joystick.Information.InstanceGuid,
                                                aj.joystick.Information.InstanceName,
                                                i, povDegree, (bool)cbIsOnOff.IsChecked);
                                if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                            }

                            // Here a NONE target is only unregistered; the next test still clears
                            // it, because NONE is not JOYSTICK.
                            if (toProcess.ButtonType == BUTTON_TYPE.NONE)
                            {
                                toProcess.Unregister();
                            }
                            if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK)
                            {
                                toProcess.Clear();
                            }


                            toProcess.SetJoystick(aj.joystick.Information.InstanceGuid,
                                                aj.joystick.Information.InstanceName,
                                                i, povDegree, (bool)cbIsOnOff.IsChecked);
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
                    else if (aj.gamepad != null)
                    {
                        // XInput path: every button that GetPressedButtons returns for this state
                        // is a candidate, taken in the order returned.
                        State state = aj.gamepad.GetState();
                        var buttons = aj.GetPressedButtons(state.Gamepad);
                        foreach (var b in buttons)
                        {
                            if (ignoredButtons.Count > 0)
                            {
                                dummyHotkey.Clear();
                                // Gamepads have no DirectInput information, so the gamepad guid
                                // and the display text stand in as the device identity.
                                dummyHotkey.SetJoystick(aj.gamePadGuid,
                                                aj.DisplayText,
                                                b, (bool)cbIsOnOff.IsChecked);
                                if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                            }


                            if (toProcess.ButtonType == BUTTON_TYPE.NONE)
                            {
                                toProcess.Unregister();
                            }
                            if (toProcess.ButtonType != BUTTON_TYPE.JOYSTICK)
                            {
                                toProcess.Clear();
                            }

                            toProcess.SetJoystick(aj.gamePadGuid,
                                                aj.DisplayText,
                                                b, (bool)cbIsOnOff.IsChecked);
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

                catch
                {
                    // An exception from one device skips it for this tick only; it stays in
                    // allJoysticks and is read again on the next tick.
                    continue;
                }
            }

            InputEvent evt;

            // Shared static queue, also fed by MouseHook_OnMouseAction through
            // MainWindow.Instance.EnqueueMIDIEvent. Each dequeued event is consumed here and not
            // put back, whether it is assigned, filtered or skipped.
            while (MainWindow._InputEventQueue.TryDequeue(out evt))
            {
                if (controlLock) continue;

                // Axis events are dropped; only button-like MIDI and mouse events can be assigned
                // here.
                if (evt is MidiAxisEvent) continue;
                if (evt is MidiEvent)
                {
                    var midiEvent = evt as MidiEvent;
                    bool force = false;
                    // With a lock set, only events from the locked device pass. A "Mouse" lock
                    // matches only the mouse events this window enqueues, which carry device id
                    // -9999.
                    if (isolatedJoystick != null)
                    {
                        //device is set before isolating so we do not have to call it here
                        force = IsMidiEventFromDevice(isolatedJoystick, midiEvent.deviceId);
                        if (!force) continue;
                    }

                    // Each ignored device string is tested with the same matcher used for the
                    // lock, so a MIDI device ignored by its "# [n]" text drops every event
                    // carrying device id n.
                    bool ignore = false;
                    foreach (var ignored in ignoredDevices)
                    {
                        if (IsMidiEventFromDevice(ignored, midiEvent.deviceId))
                        {
                            ignore = true;
                            break;
                        }
                    }
                    if (ignore) continue;

                    bool found = false;
                    // Equality decides whether this is the same control as an earlier event. If it
                    // is, the stored event absorbs the new message with the current rocker flag
                    // and replaces midiEvent from here on.
                    foreach (var me in midiEventList)
                    {
                        if (me.Equals(midiEvent))
                        {
                            found = true;
                            me.Update(midiEvent, currentHotkey == null ? false : currentHotkey.rockerMode);
                            midiEvent = me;
                            break;
                        }
                    }
                    if (!found)
                    {
                        midiEventList.Add(midiEvent);
                    }

                    if (ignoredButtons.Count > 0)
                    {
                        dummyHotkey.Clear();
                        // The dummy uses the same endless and rocker flags as the real assignment
                        // below, so its Assigned text lines up with the stored ignore entries.
                        dummyHotkey.SetMidiEvent(midiEvent.deviceId, midiEvent.midiChannel, midiEvent.eventId, midiEvent.encoderType,
                                                       cbEndless.IsChecked.Value, cbRockerMode.IsChecked.Value);
                        if (ignoredButtons.Contains(dummyHotkey.Assigned)) continue;
                    }

                    if (toProcess.ButtonType == BUTTON_TYPE.NONE)
                    {
                        toProcess.Unregister();
                    }
                    if (toProcess.ButtonType != BUTTON_TYPE.MIDI)
                    {
                        toProcess.Clear();
                    }

                    // The endless and rocker checkbox values at the moment of capture become part
                    // of the MIDI assignment.
                    toProcess.SetMidiEvent(midiEvent.deviceId, midiEvent.midiChannel, midiEvent.eventId, midiEvent.encoderType,
                                                       cbEndless.IsChecked.Value, cbRockerMode.IsChecked.Value);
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
        /// Decides whether a MIDI-style event's device id belongs to a device string, in three
        /// forms. A string containing "# [" compares the text between that marker and the last
        /// character as an integer. For example, "Pad # [12]" gives start 7 and length 10 - 7 - 1 =
        /// 2, so "12" and id 12. "Mouse" matches only id -9999, the id MouseHook_OnMouseAction
        /// gives its events, and "WebAPI" matches any id of 0 or more. Null and every other string
        /// return false.
        /// </summary>
        bool IsMidiEventFromDevice(string deviceString, int deviceId)
        {
            if (deviceString != null)
            {
                if (deviceString.Contains("# ["))
                {
                    var pos1 = deviceString.IndexOf("# [") + 3;
                    var pos2 = deviceString.Length - pos1 - 1;
                    var id = Int32.Parse(deviceString.Substring(pos1, pos2));
                    if (deviceId == id) return true;
                }
                else if (deviceString.Equals("Mouse"))
                {
                    if (deviceId == -9999) return true;
                }
                else if (deviceString.Equals("WebAPI"))
                {
                    if (deviceId >= 0) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns a keyboard key to the main or combo target. It is ignored while locked, while an
        /// event tree is open, or while the label LED is active, so typing a label does not replace
        /// the input. The hook's key value is cast to the WinForms Keys enum before being stored.
        /// </summary>
        private void KeyboardHook_OnKeyAction(KeyArgs _args)
        {
            if (controlLock) return;
            if (comboboxOpen) return;
            if (activeInput == INPUT_TYPE.CUSTOM_LABEL) return;

            GlobalHotkey toHandle = null;
            // Guards against a null working copy; currentHotkey is also set in the constructor.
            if (currentHotkey == null) currentHotkey = new GlobalHotkey(true);

            if (activeInput == INPUT_TYPE.MAIN_BUTTON) toHandle = currentHotkey;
            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
            {
                if (currentHotkey.combinedKey == null) currentHotkey.combinedKey = new GlobalHotkey(true);
                toHandle = currentHotkey.combinedKey;
            }

            // Unlike the timer, any existing input on the target is cleared, including another
            // key, before the new key is set.
            if (toHandle.ButtonType != BUTTON_TYPE.NONE)
            {
                toHandle.Clear();
            }


            toHandle.SetKey((System.Windows.Forms.Keys)_args.key);
            if (activeInput == INPUT_TYPE.COMBO_BUTTON)
            {
                tbShiftJoyControl.Text = toHandle.Assigned;
            }
            if (activeInput == INPUT_TYPE.MAIN_BUTTON)
            {
                SetAssignedBoxes(toHandle);
            }

        }

        #endregion

        #region event selector for simulator

        /// <summary>
        /// Notifies listeners and closes without raising OnButtonChange, so no edits are handed
        /// back.
        /// </summary>
        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            Cancelled?.Invoke(this, e);

            Close();
        }
        /// <summary>
        /// Does nothing while no input is assigned (Assigned is empty). Otherwise it copies the
        /// text box values into the down and up events and sets the repeat, skip and combo
        /// settings. It then handles voice, raises OnButtonChange and closes.
        /// </summary>
        private void bKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                if (currentHotkey.Assigned != string.Empty)
                {
                    if (currentHotkey.downEvent != null)
                    {
                        // Parsing happens in order inside one try. If the value parses but the
                        // roll does not, the new value is kept while the roll and index keep their
                        // old values.
                        try
                        {
                            // For example, value "-5", roll "3" and index "2" store ValueToSet -5,
                            // RollMultiplier 3 and Index 2.
                            currentHotkey.downEvent.ValueToSet = Int64.Parse(tbDownValue.Text);
                            currentHotkey.downEvent.RollMultiplier = Int32.Parse(tbDownRoll.Text);
                            currentHotkey.downEvent.Index = UInt32.Parse(tbDownIndex.Text);
                        }
                        catch { }
                    }

                    if (currentHotkey.upEvent != null)
                    {
                        try
                        {
                            currentHotkey.upEvent.ValueToSet = Int64.Parse(tbUpValue.Text);
                            currentHotkey.upEvent.RollMultiplier = Int32.Parse(tbUpRoll.Text);
                            currentHotkey.upEvent.Index = UInt32.Parse(tbUpIndex.Text);
                        }
                        catch { }
                    }

                    if (currentHotkey.longClick)
                    {
                        // The timeout is written only when long click is enabled; otherwise the
                        // hotkey keeps its previous long-click timeout.
                        currentHotkey.longClickTimeoutMs = Int64.Parse(tbLongClickTimeout.Text);
                    }

                    currentHotkey.IsSimKey = (bool)cbSimKey.IsChecked;
                    currentHotkey.repeat = (bool)cbRepeat.IsChecked ? 0 : HotkeyConstants.NOREPEAT;
                    currentHotkey.skipActuations = Int32.Parse(tbSkipActuations.Text);
                    currentHotkey.adaptiveRepeat = (bool)cbAdaptive.IsChecked;
                    // Radio to frequency: High 1, Medium 4, Low 8. When no radio is checked,
                    // repeatFrequency keeps the value it was loaded with.
                    if ((bool)rbHigh.IsChecked)
                    {
                        currentHotkey.repeatFrequency = 1;
                    }
                    if ((bool)rbMedium.IsChecked)
                    {
                        currentHotkey.repeatFrequency = 4;
                    }
                    if ((bool)rbLow.IsChecked)
                    {
                        currentHotkey.repeatFrequency = 8;
                    }

                    if (currentHotkey.combinedKey != null)
                    {
                        // A combo whose Assigned text is "None" is removed, so the saved hotkey
                        // has no combo. Otherwise its toggle and suppress flags are copied from
                        // the checkboxes.
                        if (currentHotkey.combinedKey.Assigned.Equals("None"))
                        {
                            currentHotkey.combinedKey = null;
                        }

                        else
                        {
                            currentHotkey.combinedKey.comboIsToggle = (bool)cbShiftToggle.IsChecked;
                            currentHotkey.combinedKey.comboSuppressesEvent = (bool)cbShiftSuppress.IsChecked;
                        }
                    }

                    // For Voice, the device input is cleared and the text box content becomes the
                    // voice command. The Assigned check above was made before this Clear, so it
                    // was tested against the previous input.
                    if (cbJoysticks.SelectedItem != null && cbJoysticks.SelectedItem.ToString().Equals("Voice"))
                    {
                        currentHotkey.Clear();
                        currentHotkey.voiceCommand = tbJoyControl.Text;
                    }

                    OnButtonChange?.Invoke(currentHotkey);

                    Close();
                }
            }
        }

        /// <summary>
        /// The NONE placeholder clears downEvent and resets the manual name and type. Any other
        /// item is stored as fsEvent.clone(), not as the list item, so later value, roll and index
        /// writes go to the copy. Resetting comboboxOpen here lets keyboard capture resume after a
        /// pick.
        /// </summary>
        private void CbKeyDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlightSimEvent fsEvent = (FlightSimEvent)cbKeyDown.SelectedItem;
            if (fsEvent.SimulatorEventName.Equals("NONE"))
            {
                currentHotkey.downEvent = null;
                tbVarNameDown.Text = "";
                cbTypeDown.SelectedIndex = 0;
            }
            else
            {
                currentHotkey.downEvent = fsEvent.clone();
                cbKeyDown.ToolTip = fsEvent.Description;
            }

            SetIndexPanelVisibility();
            comboboxOpen = false;
        }

        /// <summary>
        /// Mirror of CbKeyDown_SelectionChanged for the up event and its manual fields.
        /// </summary>
        private void CbKeyUp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FlightSimEvent fsEvent = (FlightSimEvent)cbKeyUp.SelectedItem;
            if (fsEvent.SimulatorEventName.Equals("NONE"))
            {
                currentHotkey.upEvent = null;
                tbVarNameUp.Text = "";
                cbTypeUp.SelectedIndex = 0;
            }
            else
            {
                currentHotkey.upEvent = fsEvent.clone();
                cbKeyUp.ToolTip = fsEvent.Description;
            }

            SetIndexPanelVisibility();
            comboboxOpen = false;
        }

        /// <summary>
        /// The wheel steps the down value by 1 over the right half of the box and by 100 over the
        /// left half. For example, 250 with the wheel turned down over the left half becomes 150.
        /// Nothing changes while no down event is selected.
        /// </summary>
        private void TbDownValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Point relativePoint = Mouse.GetPosition(textBox);

            if (cbKeyDown.SelectedItem == null) return;

            if (e.Delta > 0)
            {
                if (relativePoint.X > (textBox.Width / 2))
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
                if (relativePoint.X > (textBox.Width / 2))
                {
                    downValue -= 1;
                }
                else
                {
                    downValue -= 100;
                }
            }

            // Writing the text raises tbDownValue_TextChanged, which parses the same number back
            // into downValue.
            tbDownValue.Text = downValue + "";

        }

        /// <summary>
        /// Same stepping as the down box: 1 on the right half and 100 on the left half, applied to
        /// upValue.
        /// </summary>
        private void TbUpValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            Point relativePoint = Mouse.GetPosition(textBox);

            if (cbKeyUp.SelectedItem == null) return;

            if (e.Delta > 0)
            {
                if (relativePoint.X > (textBox.Width / 2))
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
                if (relativePoint.X > (textBox.Width / 2))
                {
                    upValue -= 1;
                }
                else
                {
                    upValue -= 100;
                }
            }

            tbUpValue.Text = upValue + "";

        }

        /// <summary>
        /// Unchecking disables the up list and selects NONE, which through CbKeyUp_SelectionChanged
        /// also sets upEvent to null.
        /// </summary>
        private void CbSimKey_Click(object sender, RoutedEventArgs e)
        {
            if (cbSimKey.IsChecked.Value)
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
            // Keyboard capture resumes once the dropdown is closed.
            comboboxOpen = false;
        }

        /// <summary>
        /// Shared by both event boxes, with the sender telling which one. The native dropdown is
        /// shut at once and an EventTree dialog is shown in its place. When the up box is empty or
        /// on None, the tree starts from the down box's event so both can be picked close together.
        /// </summary>
        private void CbKeyDown_DropDownOpened(object sender, EventArgs e)
        {
            comboboxOpen = true;
            cbKeyDown.IsDropDownOpen = false;
            selectedBox = (System.Windows.Controls.ComboBox)sender;
            FlightSimEvent fsEvent;
            if (selectedBox.SelectedItem != null)
            {
                fsEvent = (FlightSimEvent)selectedBox.SelectedItem;
            }
            else
            {
                fsEvent = null;
            }

            if (fsEvent == null || fsEvent.Description == "None")
            {
                if (sender == cbKeyUp)
                {
                    if (cbKeyDown.SelectedItem != null)
                    {
                        fsEvent = (FlightSimEvent)cbKeyDown.SelectedItem;
                    }
                    else
                    {
                        fsEvent = null;
                    }
                }
            }

            EventTree vassi = new EventTree(fsEvent, false, true, true, false, false, true);
            // Any virtual key is cleared before an event is picked, so the hotkey is not left with
            // both a virtual output and a simulator event.
            BClearVirtual_Click(null, null);
            vassi.OnItemSelected += EventTree_OnItemSelected;
            vassi.OnBackToDialog += EventTree_OnBackToDialog;
            vassi.Closed += EventTree_Closed;
            vassi.Owner = this;
            // ShowDialog blocks until the tree closes; any pick arrives through OnItemSelected
            // while it is still open.
            vassi.ShowDialog();

        }
        /// <summary>
        /// Opens the manual custom-event input; the event it returns is put into selectedBox by
        /// ImpDlg_OnInputFinished.
        /// </summary>
        private void EventTree_OnBackToDialog()
        {
            InputCustomEvent impDlg = new InputCustomEvent(false);
            impDlg.Owner = this;
            impDlg.OnInputFinished += ImpDlg_OnInputFinished;
            impDlg.ShowDialog();
        }
        /// <summary>
        /// Adds the event if the box lacks it and selects it, which raises that box's
        /// SelectionChanged handler and stores a clone in the hotkey. selectedBox is then set to
        /// null, so a second callback before the next dropdown would have no box to use.
        /// </summary>
        private void ImpDlg_OnInputFinished(FlightSimEvent acev)
        {
            if (!selectedBox.Items.Contains(acev))
            {
                selectedBox.Items.Add(acev);
            }
            selectedBox.SelectedItem = acev;
            selectedBox = null;
        }

        /// <summary>
        /// Clears the virtual key on the hotkey and shows "None". The event-row handlers call it so
        /// that choosing a simulator event removes any virtual output.
        /// </summary>
        private void BClearVirtual_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.ClearVirtualKey();
                currentHotkey.vButton = null;
            }
            tbVirtualKey.Text = "None";
        }

        /// <summary>
        /// The endless flag goes straight onto the hotkey and is also read by the timer when
        /// building MIDI assignments.
        /// </summary>
        private void CbEndless_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.endless = (bool)cbEndless.IsChecked;
            }
        }

        /// <summary>
        /// Removes the combo at once; the text "None" it shows is the same text bKeyAdd_Click
        /// treats as no combo.
        /// </summary>
        private void BClearCombo_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.combinedKey = null;
            tbShiftJoyControl.Text = "None";
        }

        private void EventTree_Closed(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Looks the selection up in FlightSimEventList first, then AircraftInterfaceList, and uses
        /// the first match, reusing the existing item when the box already has it. With no match it
        /// builds a new event from the group or header prefix. Those four tests are separate ifs,
        /// so a selection matching more than one adds one item per match, with the last one
        /// selected.
        /// </summary>
        private void EventTree_OnItemSelected(EventTreeSelection _args)
        {
            foreach (FlightSimEvent fsev in FlightSimEventList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fsev))
                {
                    if (!selectedBox.Items.Contains(fsev))
                    {
                        selectedBox.Items.Add(fsev);
                    }
                    selectedBox.SelectedItem = fsev;
                    return;
                }
            }

            foreach (FlightSimEvent fsev in AircraftInterfaceList.Instance.simEvents)
            {
                if (_args.EqualsEvent(fsev))
                {
                    if (!selectedBox.Items.Contains(fsev))
                    {
                        selectedBox.Items.Add(fsev);
                    }
                    selectedBox.SelectedItem = fsev;
                    return;
                }
            }

            // Variables picked from the tree get type LVAR, whereas typing "L:" in the manual grid
            // creates LVARINT.
            if (_args.group.Equals(Definitions.LVAR_GROUP) || _args.header.Contains("L:"))
            {
                FlightSimEvent fsev = new FlightSimEvent();
                fsev.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                fsev.type = FS_EVENT_TYPE.LVAR;
                fsev.Description = _args.eventId;
                fsev.SimulatorEventName = fsev.Description;
                selectedBox.Items.Add(fsev);
                selectedBox.SelectedItem = fsev;
            }

            // B: selections become BVAR events named by the event id, and are added without a
            // duplicate check.
            if (_args.group.Equals(Definitions.BVAR_GROUP) || _args.header.Contains("B:"))
            {

                FlightSimEvent fsev = new FlightSimEvent();
                fsev.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                fsev.type = FS_EVENT_TYPE.BVAR;
                fsev.Description = _args.eventId;
                fsev.SimulatorEventName = fsev.Description;
                selectedBox.Items.Add(fsev);
                selectedBox.SelectedItem = fsev;
            }

            // H: selections are stored with type HTML.
            if (_args.group.Equals(Definitions.HVAR_GROUP) || _args.header.Contains("H:"))
            {

                FlightSimEvent fsev = new FlightSimEvent();
                fsev.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                fsev.type = FS_EVENT_TYPE.HTML;
                fsev.Description = _args.eventId;
                fsev.SimulatorEventName = fsev.Description;
                selectedBox.Items.Add(fsev);
                selectedBox.SelectedItem = fsev;
            }

            // IE: selections become INPUT_EVENT; this type has no manual prefix, so
            // clDownEvent_SelectionChanged finds no match for it.
            if (_args.group.Equals(Definitions.IE_GROUP) || _args.header.Contains("IE:"))
            {

                FlightSimEvent fsev = new FlightSimEvent();
                fsev.attachedEvent = MainWindow.EVENTS.NO_EVENT;
                fsev.type = FS_EVENT_TYPE.INPUT_EVENT;
                fsev.Description = _args.eventId;
                fsev.SimulatorEventName = fsev.Description;
                selectedBox.Items.Add(fsev);
                selectedBox.SelectedItem = fsev;
            }

        }

        /// <summary>
        /// Without a combo input the flag has nowhere to go, so the checkbox snaps back to
        /// unchecked.
        /// </summary>
        private void CbShiftToggle_Click(object sender, RoutedEventArgs e)
        {
            if ((currentHotkey != null) && (currentHotkey.combinedKey != null))
            {
                currentHotkey.combinedKey.comboIsToggle = (bool)cbShiftToggle.IsChecked;
            }
            else
            {
                cbShiftToggle.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as the toggle: the suppress checkbox only stays checked while a combo exists.
        /// </summary>
        private void CbShiftSuppress_Click(object sender, RoutedEventArgs e)
        {
            if ((currentHotkey != null) && (currentHotkey.combinedKey != null))
            {
                currentHotkey.combinedKey.comboSuppressesEvent = (bool)cbShiftSuppress.IsChecked;
            }
            else
            {
                cbShiftSuppress.IsChecked = false;
            }
        }

        /// <summary>
        /// Any non-empty text becomes the label; empty text stores null, so no blank label is
        /// saved.
        /// </summary>
        private void TbLabel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((tbLabel.Text != null) && (tbLabel.Text.Length > 0))
            {
                currentHotkey.Label = tbLabel.Text;
            }
            else if ((tbLabel.Text != null) && (tbLabel.Text.Length > 0))
            {
                currentHotkey.Label = tbLabel.Text;
            }
            else
            {
                currentHotkey.Label = null;
            }
        }

        /// <summary>
        /// Setting the text to empty also runs TbLabel_TextChanged, which sets Label to null as
        /// well.
        /// </summary>
        private void BClearLabel_Click(object sender, RoutedEventArgs e)
        {
            tbLabel.Text = "";
            currentHotkey.Label = null;
        }

        /// <summary>
        /// Lights exactly one LED in each group: input (main, combo, label) from activeInput, and
        /// output (down, up, virtual) from activeOutput.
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
        /// A new BitmapImage is built on every call. OnLoad caching reads the whole file during
        /// EndInit, so the file is not kept open afterwards.
        /// </summary>
        private void HandleLed(System.Windows.Controls.Image img, bool val)
        {
            if (val)
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(Definitions.iconLedOn);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                img.Source = bi;
            }
            else
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(Definitions.iconDisConnected);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.EndInit();
                img.Source = bi;
            }
        }

        /// <summary>
        /// The label LED stops keyboard capture, but the timer keeps writing device input into the
        /// previous target.
        /// </summary>
        private void ICustomLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.CUSTOM_LABEL;
            HandleLeds();
            tbLabel.Focus();

        }

        /// <summary>
        /// Switches the output to virtual first, which resets both event boxes to NONE and clears
        /// both events. It then opens VKeyAssign on currentHotkey as a modal dialog.
        /// </summary>
        private void IVirtualKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            iVirtualEvent_MouseDown(null, null);

            VKeyAssign vassi = new VKeyAssign(currentHotkey);
            vassi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            vassi.Closed += Vassi_Closed;
            vassi.Owner = this;
            vassi.ShowDialog();
        }

        /// <summary>
        /// After VKeyAssign closes, both event boxes go back to NONE, the assigned virtual event is
        /// shown, and capture is pointed back at the main input.
        /// </summary>
        private void Vassi_Closed(object sender, EventArgs e)
        {
            cbKeyDown.SelectedIndex = 0;
            cbKeyUp.SelectedIndex = 0;
            tbVirtualKey.Text = currentHotkey.AssignedVirtualEvent;

            IJoyControl_MouseDown(null, null);
        }

        /// <summary>
        /// Makes the timer and key hook write into currentHotkey itself.
        /// </summary>
        private void IJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.MAIN_BUTTON;
            HandleLeds();
            tbJoyControl.Focus();
        }

        /// <summary>
        /// Makes the timer and key hook write into combinedKey, creating it on first capture.
        /// </summary>
        private void ICombo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeInput = INPUT_TYPE.COMBO_BUTTON;
            HandleLeds();
            tbShiftJoyControl.Focus();

        }

        /// <summary>
        /// Clears the main input; the device list selection is left as it is.
        /// </summary>
        private void BClearJoyControl_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.Clear();
            tbJoyControl.Text = "";
        }

        /// <summary>
        /// Picking a different device while capturing the main input clears an input that belongs
        /// to another device, so the shown device and the assigned input agree. Choosing Voice
        /// makes the control text editable so the command can be typed.
        /// </summary>
        private void CbJoysticks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbJoysticks.SelectedItem != null)
            {
                if ((toProcess != null) && 
                    (activeInput == INPUT_TYPE.MAIN_BUTTON))
                {
                    //cancel defintion of input if device does not match
                    if (!toProcess.AssignedDevice.Equals(cbJoysticks.SelectedItem.ToString()))
                    {
                        toProcess.Clear();
                        tbJoyControl.Text = "";
                    }
                }

                if (cbJoysticks.SelectedItem.ToString().Equals("Voice"))
                {
                    tbJoyControl.IsReadOnly = false;
                }
                else
                {
                    tbJoyControl.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// The tooltip shows the full text unless the text is empty or equals "none" in any case.
        /// In Voice mode the main control text is copied to voiceCommand on every change.
        /// </summary>
        private void TbKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text != string.Empty && !textBox.Text.ToLower().Equals("none"))
            {
                textBox.ToolTip = textBox.Text;
            }
            else
            {
                textBox.ToolTip = "";
            }

            if ((cbJoysticks != null) && (currentHotkey != null) && (cbJoysticks.SelectedItem != null) && (cbJoysticks.SelectedItem.ToString().Equals("Voice")))
            {
                currentHotkey.voiceCommand = tbJoyControl.Text;
            }
        }

        /// <summary>
        /// Forwards mouse actions only while the dialog is unlocked and isolated to "Mouse". Each
        /// action is wrapped as a MidiEvent with device id -9999, which IsMidiEventFromDevice maps
        /// to "Mouse", and queued for the next timer tick. Codes 522 and 526 become wheel events,
        /// with a negative action meaning MOUSE_WHEEL_UP; every other code becomes MOUSE_CLICK.
        /// </summary>
        private void MouseHook_OnMouseAction(MouseArgs _args)
        {
            if (controlLock) return;
            if (isolatedJoystick == null) return;
            if (!isolatedJoystick.Equals("Mouse")) return;

            MidiEvent midiEvent = new MidiEvent(-9999, _args.mCode, _args.mAction, 1);
            midiEvent.eventType = MidiEventType.MOUSE;
            if (((_args.mCode == 522) || (_args.mCode == 526)))
            {
                if (_args.mAction < 0)
                {
                    midiEvent.encoderType = MidiEncoderType.MOUSE_WHEEL_UP;
                }
                else
                {
                    midiEvent.encoderType = MidiEncoderType.MOUSE_WHEEL_DOWN;
                }
            }
            else
            {
                midiEvent.encoderType = MidiEncoderType.MOUSE_CLICK;
            }

            MainWindow.Instance.EnqueueMIDIEvent(midiEvent);
        }

        /// <summary>
        /// Steps the fast-turn timeout by 10, but only steps down while it is above 20. So 30 goes
        /// to 20 and then stops, while 25 goes to 15. The new value is written to the hotkey
        /// whether or not fast turn is checked.
        /// </summary>
        private void tbFastTurnTimeout_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            long timeout = Int64.Parse(tbFastTurnTimeout.Text);
            if (e.Delta > 0)
            {
                timeout += 10;
            }
            else
            {
                if (timeout > 20)
                {
                    timeout -= 10;
                }
            }
            
            
            currentHotkey.timeoutMs = timeout;
            tbFastTurnTimeout.Text = currentHotkey.timeoutMs + "";
        }

        /// <summary>
        /// Turning fast turn on also takes the timeout from the box, so a value typed without the
        /// wheel is picked up.
        /// </summary>
        private void cbFastTurn_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.fastTurn = (bool)cbFastTurn.IsChecked;
            if (currentHotkey.fastTurn)
            {
                currentHotkey.timeoutMs = Int64.Parse(tbFastTurnTimeout.Text);
            }
        }

        /// <summary>
        /// A right-click selects NONE, which clears the down event through its SelectionChanged
        /// handler.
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
        /// Toggling long click swaps the down and up assignments, because the rows are relabelled
        /// as long click and short click. Each row's current content is read first: the manual type
        /// and name if its grid is visible, otherwise the selected list item. Each is then written
        /// into the other row, switching that row to list or manual mode to match. Manual content
        /// is only copied as text; the row's event object is rebuilt when its name box loses focus.
        /// </summary>
        private void cbLongClick_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.longClick = (bool)cbLongClick.IsChecked;
                currentHotkey.longClickTimeoutMs = Int64.Parse(tbLongClickTimeout.Text);

                SetUDLabels();

                FlightSimEvent fse = null;
                string longType = null;
                string longName = null;
                if ((grdManualDown.Visibility == Visibility.Visible))
                {
                    longType = cbTypeDown.Text;
                    longName = tbVarNameDown.Text;
                }
                else
                {
                    if (cbKeyDown.SelectedIndex >= 0)
                        fse = (FlightSimEvent)cbKeyDown.SelectedItem;
                }

                FlightSimEvent fse2 = null;
                string downType = null;
                string downName = null;
                if ((grdManualUp.Visibility == Visibility.Visible))
                {
                    downType = cbTypeUp.Text;
                    downName = tbVarNameUp.Text;
                }
                else
                {
                    if (cbKeyUp.SelectedIndex >= 0)
                        fse2 = (FlightSimEvent)cbKeyUp.SelectedItem;
                }  

                // The down row's list event moves to the up list. It is added there if missing and
                // selected, which sets upEvent to a clone through CbKeyUp_SelectionChanged.
                if (fse != null)
                {
                    clUpEvent.Value = 1;
                    clUpEvent_SelectionChanged(1);
                    if (!cbKeyUp.Items.Contains(fse))
                    {
                        cbKeyUp.Items.Add(fse);
                    }
                    cbKeyUp.SelectedItem = fse;
                }
                else if (longType != null)
                {
                    clUpEvent.Value = 0;
                    clUpEvent_SelectionChanged(0);
                    cbTypeUp.Text = longType;
                    tbVarNameUp.Text = longName;
                }

                // The up row's content moves to the down row in the same way. Both sources were
                // read before either row changed, so the swap does not overwrite its own input.
                if (fse2 != null)
                {
                    clDownEvent.Value = 1;
                    clDownEvent_SelectionChanged(1);
                    if (!cbKeyDown.Items.Contains(fse2))
                    {
                        cbKeyDown.Items.Add(fse2);
                    }
                    cbKeyDown.SelectedItem = fse2;
                }
                else if (downType != null)
                {
                    clDownEvent.Value = 0;
                    clDownEvent_SelectionChanged(0);
                    cbTypeDown.Text = downType;
                    tbVarNameDown.Text = downName;
                }
            }
        }

        /// <summary>
        /// The row labels follow longClick, so the same two rows read as long and short click when
        /// it is set.
        /// </summary>
        private void SetUDLabels()
        {
            if (currentHotkey.longClick)
            {
                lbDownEvent.Content = "Long Click:";
                lbUpEvent.Content = "Short Click:";
            }
            else
            {
                lbDownEvent.Content = "Key Down Event:";
                lbUpEvent.Content = "Key Up Event:";
            }
        }

        /// <summary>
        /// Same 10-step wheel as the fast-turn box, but it only steps down while above 50. So 60
        /// goes to 50 and then stops.
        /// </summary>
        private void tbLongClickTimeout_MouseWheel(object sender, MouseWheelEventArgs e)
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
            tbLongClickTimeout.Text = currentHotkey.longClickTimeoutMs + "";
        }
        /// <summary>
        /// Toggles the device lock. Locking takes the current selection unless it is "Any" or
        /// nothing, turns the button red, runs the mouse hook only for "Mouse" and the keyboard
        /// hook only for "Keyboard", and stops the other. Unlocking turns the button green and
        /// selects "Any", which raises CbJoysticks_SelectionChanged.
        /// </summary>
        private void bLockDevice_Click(object sender, RoutedEventArgs e)
        {
            //mouse hook axis and devices starting
            if (isolatedJoystick == null)
            {
                if (cbJoysticks.SelectedIndex > 0)
                {
                    isolatedJoystick = cbJoysticks.SelectedItem.ToString();
                    bLockDevice.Foreground = new SolidColorBrush(Colors.Red);
                    if (isolatedJoystick.Equals("Mouse"))
                    {
                        MouseHook.Start();
                    }
                    else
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
        /// A left click adds the selected device string to the ignore list and turns the button
        /// red. A right click empties the list and turns it orange. Ignored devices stay skipped
        /// until the dialog closes or the list is emptied.
        /// </summary>
        private void bIgnoreDevice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                string str = cbJoysticks.SelectedItem.ToString();
                if (!ignoredDevices.Contains(str))
                {
                    ignoredDevices.Add(str);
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
        /// A left click records the current capture's Assigned text as ignored and clears the
        /// target, so the next press on that device can be captured instead. It needs a shown
        /// control and a capture target. A right click forgets all ignored inputs.
        /// </summary>
        private void bIgnoreJoyControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if ((tbJoyControl.Text != null) && (toProcess != null) && (tbJoyControl.Text.Length > 0))
                {
                    if (!ignoredButtons.Contains(toProcess.Assigned))
                    {
                        ignoredButtons.Add(toProcess.Assigned);
                        bIgnoreJoyControl.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    if (toProcess != null)
                        toProcess.Clear();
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
        /// Mirrors an input's device and button into the device list and control text. Other
        /// devices are added to the list if new and selected. Given toProcess, that selection
        /// equals its AssignedDevice, so the SelectionChanged handler leaves it alone. Mouse or
        /// keyboard inputs change the selection only while it is on "Any" or nothing.
        /// </summary>
        private void SetAssignedBoxes(GlobalHotkey refObj)
        {
            if ((!refObj.AssignedDevice.Contains("Mouse")) && (!refObj.AssignedDevice.Contains("Keyboard")))
            {
                if (!cbJoysticks.Items.Contains(refObj.AssignedDevice))
                {
                    cbJoysticks.Items.Add(refObj.AssignedDevice);
                }
                cbJoysticks.SelectedItem = refObj.AssignedDevice;
            }
            else
            {
                if (cbJoysticks.SelectedIndex <= 0)
                {
                    if (refObj.AssignedDevice.Contains("Mouse"))
                    {
                        cbJoysticks.SelectedItem = "Mouse";
                    }

                    if (refObj.AssignedDevice.Contains("Keyboard"))
                    {
                        cbJoysticks.SelectedItem = "Keyboard";
                    }
                }
            }

            tbJoyControl.Text = refObj.AssignedButton;
        }

        /// <summary>
        /// One-way unlock: once clicked, capture stays enabled and the button stays hidden for the
        /// life of the dialog.
        /// </summary>
        private void bControlLock_Click(object sender, RoutedEventArgs e)
        {
            bControlLock.Visibility = Visibility.Collapsed;
            controlLock = false;
        }

        /// <summary>
        /// Roll multiplier stays between 1 and 9. For example, 9 with the wheel turned up stays 9,
        /// and 1 turned down stays 1.
        /// </summary>
        private void TbDownRoll_MouseWheel(object sender, MouseWheelEventArgs e)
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

            tbDownRoll.Text = downRoll + "";
        }

        /// <summary>
        /// Up-event roll with the same 1 to 9 bounds.
        /// </summary>
        private void TbUpoll_MouseWheel(object sender, MouseWheelEventArgs e)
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

            tbUpRoll.Text = upRoll + "";
        }

        /// <summary>
        /// Clearing the lock first makes bLockDevice_Click take its locking branch. So closing the
        /// device list isolates the device just chosen, unless it is "Any".
        /// </summary>
        private void cbJoysticks_DropDownClosed(object sender, EventArgs e)
        {
            isolatedJoystick = null;
            bLockDevice_Click(null, null);
        }

        /// <summary>
        /// Value boxes are read-only until double-clicked. Enter or leaving the box makes them
        /// read-only again, and Enter also moves focus to the down event box.
        /// </summary>
        private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.IsReadOnly = false;
        }

        private void tbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = (TextBox)sender;
                textBox.IsReadOnly = true;
                cbKeyDown.Focus();
            }
        }

        private void tbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.IsReadOnly = true;
        }

        /// <summary>
        /// Each piece of typed text must match Definitions.intRegex, or it is swallowed before
        /// reaching the box.
        /// </summary>
        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Definitions.intRegex.IsMatch(e.Text);
        }

        /// <summary>
        /// Parses on every change. A lone "-" is let through as the start of a negative number.
        /// Text that does not parse is emptied and downValue keeps its last good value.
        /// </summary>
        private void tbDownValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            try
            {
                if (textBox.Text.Equals("-")) return;
                downValue = Int64.Parse(textBox.Text);
            }
            catch
            {
                textBox.Text = "";
            }
        }

        /// <summary>
        /// Same parsing rules for the up value: a lone "-" is allowed, unparsable text is emptied,
        /// and upValue keeps its last good value.
        /// </summary>
        private void tbUpValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            try
            {
                if (textBox.Text.Equals("-")) return;
                upValue = Int64.Parse(textBox.Text);
            }
            catch
            {
                textBox.Text = "";
            }
        }

        /// <summary>
        /// Skip count stays between 0 and 9; bKeyAdd_Click reads it from the text box.
        /// </summary>
        private void tbSkipActuations_MouseWheel(object sender, MouseWheelEventArgs e)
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

            tbSkipActuations.Text = skipActuations + "";
        }

        /// <summary>
        /// The rocker flag is written to the hotkey at once, and the timer passes it to
        /// MidiEvent.Update for repeated events.
        /// </summary>
        private void cbRockerMode_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.rockerMode = cbRockerMode.IsChecked.Value;
            }
        }

        /// <summary>
        /// The repeat limit has no upper bound but never goes below 0; it is written to the hotkey
        /// at once.
        /// </summary>
        private void TbRepLim_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (currentHotkey != null)
            {
                if (e.Delta > 0)
                {
                    currentHotkey.repeatLimit = currentHotkey.repeatLimit + 1; ;
                }
                else
                {
                    if (currentHotkey.repeatLimit > 0)
                    {
                        currentHotkey.repeatLimit = currentHotkey.repeatLimit - 1; ;
                    }
                }
                tbRepLim.Text = currentHotkey.repeatLimit + "";
            }
        }

        /// <summary>
        /// The hotkey flag changes here, while the timer reads the checkbox itself for each
        /// joystick capture.
        /// </summary>
        private void cbIsOnOff_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.isOnOffSwitch = (bool)cbIsOnOff.IsChecked;
            }
        }

        /// <summary>
        /// Layer 0 is shown as "Default" in fixed grey. Any other layer takes its colours and index
        /// text from ControlLayerList at that position.
        /// </summary>
        public void LayerChange()
        {
            if (currentHotkey != null)
            {
                if (currentHotkey.ControlLayer == 0)
                {
                    reLayer.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    reLayer.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"));
                    lbLayer.Foreground = Brushes.AntiqueWhite;
                    lbLayer.Content = "Default";
                }
                else
                {
                    reLayer.Stroke = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].border;
                    reLayer.Fill = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].border;
                    lbLayer.Foreground = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].foreground;
                    lbLayer.Content = ControlLayerList.ControlLayers[currentHotkey.ControlLayer].index.ToString();
                }
            }
        }

        /// <summary>
        /// Each click moves to the next layer and wraps to 0. With three layers that goes 0, 1, 2,
        /// 0.
        /// </summary>
        private void reLayer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.ControlLayer++;
                if (currentHotkey.ControlLayer >= ControlLayerList.ControlLayers.Count)
                {
                    currentHotkey.ControlLayer = 0;
                }
                LayerChange();
            }
        }

        /// <summary>
        /// A value of 1 shows the event list and index panel. Any other value shows the manual grid
        /// and test button and fills the prefix and name from the current down event. Types map to
        /// prefix indexes 0 to 4; LVAR names get ", Number" appended while LVARINT names do not.
        /// Other types leave the manual fields untouched.
        /// </summary>
        private void clDownEvent_SelectionChanged(int value)
        {
            BClearVirtual_Click(null, null);
            if (value == 1)
            {
                grdManualDown.Visibility = Visibility.Hidden;
                bDownTest.Visibility = Visibility.Hidden;
                cbKeyDown.Visibility = Visibility.Visible;
                spDownIndex.Visibility = Visibility.Visible;
            }
            else
            {
                grdManualDown.Visibility = Visibility.Visible;
                bDownTest.Visibility = Visibility.Visible;
                cbKeyDown.Visibility = Visibility.Hidden;
                spDownIndex.Visibility = Visibility.Hidden;

                if (currentHotkey != null)
                {
                    if (currentHotkey.downEvent != null)
                    {
                        bool found = true;
                        switch (currentHotkey.downEvent.type)
                        {
                            case FS_EVENT_TYPE.SINGLE:
                                cbTypeDown.SelectedIndex = 0;
                                break;
                            case FS_EVENT_TYPE.LVAR:
                            case FS_EVENT_TYPE.LVARINT:
                                cbTypeDown.SelectedIndex = 1;
                                break;
                            case FS_EVENT_TYPE.BVAR:
                                cbTypeDown.SelectedIndex = 2;
                                break;
                            case FS_EVENT_TYPE.HTML:
                                cbTypeDown.SelectedIndex = 3;
                                break;
                            case FS_EVENT_TYPE.RPN:
                                cbTypeDown.SelectedIndex = 4;
                                break;
                            default:
                                found = false;
                                break;
                        }

                        if (found)
                        {
                            tbVarNameDown.Text = currentHotkey.downEvent.SimulatorEventName;
                            if (currentHotkey.downEvent.type == FS_EVENT_TYPE.LVAR)
                            {
                                tbVarNameDown.Text += ", Number";
                            }
                        }
                    }
                }
            }

            // Runs last, so it can hide the index panel the list branch just showed when the event
            // is not of type SINGLE.
            SetIndexPanelVisibility();
        }

        /// <summary>
        /// Mirror of clDownEvent_SelectionChanged for the up row, using the same prefix indexes and
        /// the same ", Number" suffix for LVAR.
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

                if (currentHotkey != null)
                {
                    if (currentHotkey.upEvent != null)
                    {
                        bool found = true;
                        switch (currentHotkey.upEvent.type)
                        {
                            case FS_EVENT_TYPE.SINGLE:
                                cbTypeUp.SelectedIndex = 0;
                                break;
                            case FS_EVENT_TYPE.LVAR:
                            case FS_EVENT_TYPE.LVARINT:
                                cbTypeUp.SelectedIndex = 1;
                                break;
                            case FS_EVENT_TYPE.BVAR:
                                cbTypeUp.SelectedIndex = 2;
                                break;
                            case FS_EVENT_TYPE.HTML:
                                cbTypeUp.SelectedIndex = 3;
                                break;
                            case FS_EVENT_TYPE.RPN:
                                cbTypeUp.SelectedIndex = 4;
                                break;
                            default:
                                found = false;
                                break;
                        }

                        if (found)
                        {
                            tbVarNameUp.Text = currentHotkey.upEvent.SimulatorEventName;
                            if (currentHotkey.upEvent.type == FS_EVENT_TYPE.LVAR)
                            {
                                tbVarNameUp.Text += ", Number";
                            }
                        }
                    }
                }
            }
            SetIndexPanelVisibility();
        }

        /// <summary>
        /// Sends the manual entry straight to the script handler as "value (&gt;prefix name)". For
        /// example, value 1, prefix "L:" and name "X" give "1 (&gt;L:X)". The hotkey itself is not
        /// changed.
        /// </summary>
        private void bDownTest_Click(object sender, RoutedEventArgs e)
        {
            string code = tbDownValue.Text + " (>" + cbTypeDown.Text + tbVarNameDown.Text + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(code);

        }

        /// <summary>
        /// Same test for the up row, built from the up value, prefix and name.
        /// </summary>
        private void bUpTest_Click(object sender, RoutedEventArgs e)
        {
            string code = tbUpValue.Text + " (>" + cbTypeUp.Text + tbVarNameUp.Text + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(code);
        }

        /// <summary>
        /// Index boxes are shown only for events of type SINGLE. The index is loaded from the
        /// event, limited to 0 to 999 and stepped by 1. With no hotkey or no event the panels are
        /// hidden.
        /// </summary>
        private void SetIndexPanelVisibility()
        {
            if (currentHotkey != null)
            {
                if (currentHotkey.downEvent != null)
                {
                    if (currentHotkey.downEvent.type == FS_EVENT_TYPE.SINGLE)
                    {
                        spDownIndex.Visibility = Visibility.Visible;
                        tbDownIndex.Text = currentHotkey.downEvent.Index + "";
                        tbDownIndex.Min = 0;
                        tbDownIndex.Max = 999;
                        tbDownIndex.LargeIncrement = 1;
                        tbDownIndex.SmallIncrement = 1;
                    }
                    else
                    {
                        spDownIndex.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    spDownIndex.Visibility = Visibility.Hidden;
                }

                if (currentHotkey.upEvent != null)
                {
                    if (currentHotkey.upEvent.type == FS_EVENT_TYPE.SINGLE)
                    {
                        spUpIndex.Visibility = Visibility.Visible;
                        tbUpIndex.Text = currentHotkey.upEvent.Index + "";
                        tbUpIndex.Min = 0;
                        tbUpIndex.Max = 999;
                        tbUpIndex.LargeIncrement = 1;
                        tbUpIndex.SmallIncrement = 1;
                    }
                    else
                    {
                        spUpIndex.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    spUpIndex.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                spDownIndex.Visibility = Visibility.Hidden;
                spUpIndex.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// When the manual grid is shown and the name is not empty, the down event is replaced by a
        /// new FlightSimEvent named by the text, with "·" turned into spaces. The type comes from
        /// the prefix text. "L:" gives LVARINT, and a prefix matching no case leaves the type at
        /// the FlightSimEvent default. The constructor fills the list with five prefixes only; CMD:
        /// and DREF: are not among them.
        /// </summary>
        private void tbVarNameDown_LostFocus(object sender, RoutedEventArgs e)
        {
            if (grdManualDown.IsVisible)
            {
                string type = cbTypeDown.Text;
                string name = tbVarNameDown.Text;
                if ((name != null) && (name.Length > 0))
                {
                    name = name.Replace("·", " ");
                    tbVarNameDown.Text = name;
                    currentHotkey.downEvent = new FlightSimEvent();
                    currentHotkey.downEvent.SimulatorEventName = name;

                    switch (type)
                    {
                        case "K:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.SINGLE;
                            break;
                        case "L:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.LVARINT;
                            break;
                        case "B:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.BVAR;
                            break;
                        case "H:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.HTML;
                            break;
                        case "CMD:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.XPLANE_COMMAND;
                            break;
                        case "DREF:":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.XPLANE_DATAREF;
                            break;
                        case "RPN":
                            currentHotkey.downEvent.type = FS_EVENT_TYPE.RPN;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Same rebuilding for the up event from its own prefix and name boxes.
        /// </summary>
        private void tbVarNameUp_LostFocus(object sender, RoutedEventArgs e)
        {
            if (grdManualUp.IsVisible)
            {
                string type = cbTypeUp.Text;
                string name = tbVarNameUp.Text;
                if ((name != null) && (name.Length > 0))
                {
                    name = name.Replace("·", " ");
                    tbVarNameUp.Text = name;
                    currentHotkey.upEvent = new FlightSimEvent();
                    currentHotkey.upEvent.SimulatorEventName = name;
                    switch (type)
                    {
                        case "K:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.SINGLE;
                            break;
                        case "L:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.LVARINT;
                            break;
                        case "B:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.BVAR;
                            break;
                        case "H:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.HTML;
                            break;
                        case "CMD:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.XPLANE_COMMAND;
                            break;
                        case "DREF:":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.XPLANE_DATAREF;
                            break;
                        case "RPN":
                            currentHotkey.upEvent.type = FS_EVENT_TYPE.RPN;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the down row as the active output and clears any virtual key so it does not sit
        /// beside a simulator event.
        /// </summary>
        private void iDownEvent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentHotkey == null) currentHotkey = new GlobalHotkey(true);

            activeOutput = OUTPUT_TYPE.DOWN_EVENT;
            BClearVirtual_Click(null, null);
            HandleLeds();
            cbKeyDown.Focus();
        }

        /// <summary>
        /// Marks the up row as the active output and clears any virtual key, as for the down row.
        /// </summary>
        private void iUpEvent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentHotkey == null) currentHotkey = new GlobalHotkey(true);

            activeOutput = OUTPUT_TYPE.UP_EVENT;
            BClearVirtual_Click(null, null);
            HandleLeds();
            cbKeyUp.Focus();
        }

        /// <summary>
        /// Choosing the virtual output selects NONE in both event boxes, which sets both events to
        /// null, so only the virtual event remains.
        /// </summary>
        private void iVirtualEvent_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (currentHotkey == null) currentHotkey = new GlobalHotkey(true);

            activeOutput = OUTPUT_TYPE.VIRTUAL_EVENT;
            cbKeyDown_MouseRightButtonUp(null, null);
            cbKeyUp_MouseRightButtonUp(null, null);
            HandleLeds();
            tbVirtualKey.Focus();
        }

        /// <summary>
        /// Selecting the NONE placeholder is what clears the down event.
        /// </summary>
        private void bDownClear_Click(object sender, RoutedEventArgs e)
        {
            cbKeyDown.SelectedIndex = 0;
        }

        /// <summary>
        /// Selecting the NONE placeholder is what clears the up event.
        /// </summary>
        private void bUpClear_Click(object sender, RoutedEventArgs e)
        {
            cbKeyUp.SelectedIndex = 0;
        }

        /// <summary>
        /// Capture target chosen by the input LEDs. MAIN_BUTTON is first, so it is the default
        /// value of activeInput.
        /// </summary>
        private enum INPUT_TYPE
        {
            MAIN_BUTTON, COMBO_BUTTON, CUSTOM_LABEL
        }

        /// <summary>
        /// Output row marked by the output LEDs; DOWN_EVENT is first and so the default.
        /// </summary>
        private enum OUTPUT_TYPE
        {
            DOWN_EVENT, UP_EVENT, VIRTUAL_EVENT
        }



        #endregion
    }
}
