/*
 * A WPF dialog edits the output bindings of one FlightSimAxis object. The possible outputs are a
 * captured keyboard key with modifiers, a vJoy button or POV direction, a vJoy axis or continuous
 * POV, a ViGEm button, stick axis or trigger, and a virtual mouse axis or action. The constructor
 * attaches to the global KeyboardHook, and Closing detaches from it. Loaded fills every combo box
 * and preselects the bindings the axis already has. After that, each selection handler writes
 * straight into the axis object and calls the clear handlers of other output kinds. Those handlers
 * null a binding and reset its combo to the "-" entry at index 0, which raises SelectionChanged
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;
using TormeLia.ViGEmSdk;
using TormeLia.vJoySdk;
using TormeLia.vMouseSdk;

namespace TormeLia.Hotkeys
{
    public partial class VKeyAssignAxis : Window
    {
        /// <summary>
        /// The axis object being edited. All handlers change it in place, so nothing is copied back
        /// when the window closes.
        /// </summary>
        private FlightSimAxis currentAxis;
        /// <summary>
        /// The vJoy device last picked in either device combo. The button, POV and axis handlers
        /// read its deviceId, so a device must be chosen before their lists have any entries to
        /// pick.
        /// </summary>
        private VJoyDevice currentDevice;
        /// <summary>
        /// True only when the hook was not running at construction. Closing then stops the hook
        /// this window started and leaves a hook started elsewhere running.
        /// </summary>
        private bool stopHook;
        /// <summary>
        /// One-shot flag shared by the ViGEm axis and trigger combos. When one of them resets the
        /// other to index 0, the other's handler sees the flag, clears it and returns without
        /// acting.
        /// </summary>
        private bool suppressChange;

        /// <summary>
        /// Sets up the dialog for the given axis and starts listening to the keyboard hook. The
        /// subscription is removed only in VKeyInput_Closing.
        /// </summary>
        public VKeyAssignAxis(FlightSimAxis glax)
        {
            InitializeComponent();
            Loaded += VKeyAssign_Loaded;
            Closing += VKeyInput_Closing;

            currentAxis = glax;
            // Records whether the hook had to be started here, so Closing knows whether to stop
            // it.
            stopHook = !KeyboardHook.Started();
            if (stopHook)
                KeyboardHook.Start();
            KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;
        }

        #region "non-control methodes"

        /// <summary>
        /// Fills every combo box and selects the entries matching the axis's current bindings.
        /// Assigning SelectedItem or SelectedIndex here raises each combo's SelectionChanged like a
        /// user pick would.
        /// </summary>
        private void VKeyAssign_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows the current key assignment text before any new key is captured.
            tbVirtualKey.Text = currentAxis.AssignedVirtualKey;

            cbVDevice.Items.Clear();
            cbVDevice.Items.Add("-");

            cbVDeviceAxis.Items.Clear();
            cbVDeviceAxis.Items.Add("-");
            // A device is listed for buttons if it has buttons or discrete POVs, and for axes if
            // it has axes or continuous POVs, so one device can appear in both combos. Ids are
            // stored as strings and parsed back with uint.Parse in the handlers.
            foreach (var d in VJoyWrapper.vJoyDevices)
            {
                if (d.nButtons > 0 || d.nDiscPov > 0)
                {
                    cbVDevice.Items.Add(d.deviceId + "");
                    if (currentAxis.vButton != null && currentAxis.vButton.deviceId == d.deviceId)
                        cbVDevice.SelectedItem = d.deviceId + "";
                }

                if (d.axis.Count > 0 || d.nContPov > 0)
                {
                    cbVDeviceAxis.Items.Add(d.deviceId + "");
                    if (currentAxis.vAxis != null && currentAxis.vAxis.deviceId == d.deviceId)
                        cbVDeviceAxis.SelectedItem = d.deviceId + "";
                }
            }

            cbViGEmButton.Items.Clear();
            if (Definitions.Instance.ViGEmEnabled)
            {
                cbViGEmButton.Items.Add("-");
                cbViGEmButton.Items.Add("Y");
                cbViGEmButton.Items.Add("X");
                cbViGEmButton.Items.Add("B");
                cbViGEmButton.Items.Add("A");
                cbViGEmButton.Items.Add("Up");
                cbViGEmButton.Items.Add("Down");
                cbViGEmButton.Items.Add("Right");
                cbViGEmButton.Items.Add("Left");
                cbViGEmButton.Items.Add("RightShoulder");
                cbViGEmButton.Items.Add("LeftShoulder");
                cbViGEmButton.Items.Add("RightThumb");
                cbViGEmButton.Items.Add("LeftThumb");
                cbViGEmButton.Items.Add("Back");
                cbViGEmButton.Items.Add("Start");
                cbViGEmButton.Items.Add("Guide");

                // Index 0 is "-", so the stored id is shifted by one. For example, buttonId 3
                // selects "A" at index 4. cbViGEmButton_SelectionChanged subtracts the one again.
                if (currentAxis.vGEmButton != null)
                    cbViGEmButton.SelectedIndex = currentAxis.vGEmButton.buttonId + 1;
            }

            cbViGemAxis.Items.Clear();
            cbViGemSlider.Items.Clear();
            if (Definitions.Instance.ViGEmEnabled)
            {
                cbViGemAxis.Items.Add("-");
                cbViGemAxis.Items.Add("LeftThumbX");
                cbViGemAxis.Items.Add("LeftThumbY");
                cbViGemAxis.Items.Add("RightThumbX");
                cbViGemAxis.Items.Add("RightThumbY");

                cbViGemSlider.Items.Add("-");
                cbViGemSlider.Items.Add("LeftTrigger");
                cbViGemSlider.Items.Add("RightTrigger");

                // An AXIS type selects the stick combo, and any other type selects the trigger
                // combo. For example, axisId 0 selects "LeftThumbX" at index 1, and sliderId 1
                // selects "RightTrigger" at index 2.
                if (currentAxis.vGEmAxis != null)
                {
                    if (currentAxis.vGEmAxis.type == VIGEM_AXIS_TYPE.AXIS)
                        cbViGemAxis.SelectedIndex = currentAxis.vGEmAxis.axisId + 1;
                    else
                        cbViGemSlider.SelectedIndex = currentAxis.vGEmAxis.sliderId + 1;
                }
            }

            cbMouseScale.Items.Clear();
            cbMouseScale.Items.Add("1");
            cbMouseScale.Items.Add("2");
            cbMouseScale.Items.Add("5");
            cbMouseScale.Items.Add("10");
            cbMouseScale.Items.Add("20");
            cbMouseScale.Items.Add("40");
            cbMouseScale.Items.Add("80");

            if (currentAxis.vMouseButton != null)
            {
                // A stored scale of 0 is rewritten to 1 on the axis itself before matching. The
                // match is by string, so a scale of 20 selects the item "20".
                if (currentAxis.vMouseButton.scale == 0)
                {
                    currentAxis.vMouseButton.scale = 1;
                }
                cbMouseScale.SelectedItem = currentAxis.vMouseButton.scale + "";
            }
            else
            {
                // Without a mouse binding the scale starts at "1". This is the value
                // cbMouseAction_SelectionChanged will parse when an action is first chosen.
                cbMouseScale.SelectedItem = "1";
            }

            cbMouseAction.Items.Clear();
            cbMouseAction.Items.Add("-");
            cbMouseAction.Items.Add("Left");
            cbMouseAction.Items.Add("LeftDouble");
            cbMouseAction.Items.Add("Middle");
            cbMouseAction.Items.Add("Right");
            cbMouseAction.Items.Add("MoveLeft");
            cbMouseAction.Items.Add("MoveRight");
            cbMouseAction.Items.Add("MoveUp");
            cbMouseAction.Items.Add("MoveDown");
            cbMouseAction.Items.Add("WheelUp");
            cbMouseAction.Items.Add("WheelDown");

            // The match is by name. cbMouseAction_SelectionChanged stores these same strings, so
            // the list text and the stored names must stay identical.
            if (currentAxis.vMouseButton != null)
                cbMouseAction.SelectedItem = currentAxis.vMouseButton.button;

            cbMouseAxis.Items.Clear();
            cbMouseAxis.Items.Add("-");
            cbMouseAxis.Items.Add("X");
            cbMouseAxis.Items.Add("Y");

            if (currentAxis.vMouseAxis != null)
            {
                // X selects index 1, and any other type selects "Y" at index 2.
                if (currentAxis.vMouseAxis.type == VMOUSE_AXIS_TYPE.X)
                    cbMouseAxis.SelectedIndex = 1;
                else
                    cbMouseAxis.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Unsubscribes first, so no key event reaches the closing window. The hook is stopped only
        /// if this window started it.
        /// </summary>
        private void VKeyInput_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;
            if (stopHook)
                KeyboardHook.Stop();
        }

        /// <summary>
        /// Ctrl, Shift, left or right Alt, and the value the code treats as Win are added as
        /// modifiers. Every other key becomes the main key. After that, all six other output kinds
        /// are cleared, so a captured key replaces any joystick, gamepad or mouse binding.
        /// </summary>
        void KeyboardHook_OnKeyAction(KeyArgs _args)
        {
            switch (_args.key)
            {
                // Control
                case 0x11: // VK_CONTROL
                case 0xA2: // VK_LCONTROL
                case 0xA3: // VK_RCONTROL
                // Shift
                case 0x10: // VK_SHIFT
                case 0xA0: // VK_LSHIFT
                case 0xA1: // VK_RSHIFT
                // Alt / Alt Gr
                case 0xA4: // VK_LMENU
                case 0xA5: // VK_RMENU
                // Win
                case 0x40000: // Fake Win virtual key
                    currentAxis.AddVirtualModifier(_args);
                    break;
                default:
                    currentAxis.AddVirtualKey(_args);
                    break;
            }

            ///reset all others
            bClearVJoyAxis_Click(null, null);
            bClearVJoy_Click(null, null);
            bClearViGemAxis_Click(null, null);
            bClearMouseAction_Click(null, null);
            bClearViGEm_Click(null, null);
            bClearMouseAxis_Click(null, null);

            // Refreshes the text from the axis, so it shows the combined modifiers and key that
            // the two Add methods produced.
            tbVirtualKey.Text = currentAxis.AssignedVirtualKey;
        }

        #endregion

        #region " EVENTS "

        /// <summary>
        /// Only closes the window. Every selection was already written into the axis, so cancelling
        /// does not undo earlier picks.
        /// </summary>
        private void bCancelKeyMod_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Removes only the keyboard binding. Many selection handlers call it to make a new output
        /// replace the key.
        /// </summary>
        private void BClearVirtual_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (currentAxis != null)
                currentAxis.ClearVirtualKey();
            tbVirtualKey.Text = "None";
        }

        #endregion

        // VJOY 
        private void cbVDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is "-". The check also skips -1, which occurs while the items are cleared.
            if (cbVDevice.SelectedIndex > 0)
            {
                var id = uint.Parse(cbVDevice.SelectedItem.ToString());
                foreach (var d in VJoyWrapper.vJoyDevices)
                {
                    if (d.deviceId == id)
                    {
                        currentDevice = d;
                        // Resetting the axis-device combo to "-" raises its handler only when it
                        // was on a device. That handler then nulls vAxis and empties its lists.
                        cbVDeviceAxis.SelectedIndex = 0;
                        BClearVirtual_Click(null, null);
                        bClearViGemAxis_Click(null, null);
                        bClearViGEm_Click(null, null);
                        bClearMouseAxis_Click(null, null);
                        bClearMouseAction_Click(null, null);

                        cbVButtons.Items.Clear();
                        cbVButtons.Items.Add("-");
                        cbVPOvs.Items.Clear();
                        cbVPOvs.Items.Add("-");
                        // Buttons are numbered from 1, matching the stored buttonId. The stored
                        // button is reselected only when its type is BUTTON.
                        for (int i = 1; i <= d.nButtons; i++)
                        {
                            cbVButtons.Items.Add(i + "");
                            if (currentAxis.vButton != null && currentAxis.vButton.type == VJOY_BUTTON_TYPE.BUTTON && (long)currentAxis.vButton.buttonId == i)
                                cbVButtons.SelectedItem = i + "";
                        }

                        for (int i = 1; i <= d.nDiscPov; i++)
                        {
                            cbVPOvs.Items.Add(i + "");
                            if (currentAxis.vButton != null && currentAxis.vButton.type == VJOY_BUTTON_TYPE.POV && (long)currentAxis.vButton.buttonId == i)
                            {
                                // The direction is set before the POV is selected. Selecting the
                                // POV raises cbVPOvs_SelectionChanged, which copies
                                // cbVDirs.SelectedIndex into povVal, and the direction would be
                                // lost if the order were swapped.
                                cbVDirs.SelectedIndex = currentAxis.vButton.povVal;
                                cbVPOvs.SelectedItem = i + "";
                            }
                        }

                        break;
                    }
                }
            }
            else
            {

                // Choosing "-" empties both lists and drops the vJoy button binding.
                cbVButtons.Items.Clear();
                cbVButtons.Items.Add("-");
                cbVPOvs.Items.Clear();
                cbVPOvs.Items.Add("-");
                currentAxis.vButton = null; 
            }
        }

        /// <summary>
        /// Reuses an existing binding object or creates one, then makes it a plain button on the
        /// current device.
        /// </summary>
        private void cbVButtons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVButtons.SelectedIndex > 0)
            {
                if (currentAxis.vButton == null)
                    currentAxis.vButton = new vJoyButton();
                currentAxis.vButton.deviceId = currentDevice.deviceId;
                currentAxis.vButton.buttonId = uint.Parse(cbVButtons.SelectedItem.ToString());
                currentAxis.vButton.type = VJOY_BUTTON_TYPE.BUTTON;
                // Resetting the POV combo keeps button and POV selection exclusive. The POV
                // handler ignores index 0.
                cbVPOvs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Turns the binding into a POV on the current device. The direction is taken from cbVDirs
        /// as it stands at this moment.
        /// </summary>
        private void cbVPOvs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVPOvs.SelectedIndex > 0)
            {
                if (currentAxis.vButton == null)
                    currentAxis.vButton = new vJoyButton();
                currentAxis.vButton.deviceId = currentDevice.deviceId;
                currentAxis.vButton.buttonId = uint.Parse(cbVPOvs.SelectedItem.ToString());
                currentAxis.vButton.povVal = cbVDirs.SelectedIndex;
                currentAxis.vButton.type = VJOY_BUTTON_TYPE.POV;
                // Resetting the button combo keeps button and POV selection exclusive.
                cbVButtons.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Direction changes update povVal on whatever vJoy button binding exists, whether its type
        /// is POV or BUTTON.
        /// </summary>
        private void cbVDirs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentAxis != null && currentAxis.vButton != null)
                currentAxis.vButton.povVal = cbVDirs.SelectedIndex;
        }

        /// <summary>
        /// Resetting the device combo to "-" raises cbVDevice_SelectionChanged when a device was
        /// selected, and that handler empties the button and POV lists.
        /// </summary>
        private void bClearVJoy_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vButton = null;
            cbVDevice.SelectedIndex = 0;
        }

        //VJOY AXIS
        private void cbVDeviceAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Mirrors cbVDevice_SelectionChanged for the axis side. It fills the axis and
            // continuous POV lists for the chosen device.
            if (cbVDeviceAxis.SelectedIndex > 0)
            {
                var id = uint.Parse(cbVDeviceAxis.SelectedItem.ToString());
                foreach (var d in VJoyWrapper.vJoyDevices)
                {
                    if (d.deviceId == id)
                    {
                        currentDevice = d;
                        // Resetting the button-device combo to "-" nulls vButton through its
                        // handler when a device was selected there.
                        cbVDevice.SelectedIndex = 0;
                        BClearVirtual_Click(null, null);
                        bClearViGemAxis_Click(null, null);
                        bClearViGEm_Click(null, null);
                        bClearMouseAxis_Click(null, null);
                        bClearMouseAction_Click(null, null);

                        cbVAxis.Items.Clear();
                        cbVAxis.Items.Add("-");
                        cbVPOvsAxis.Items.Clear();
                        cbVPOvsAxis.Items.Add("-");
                        for (int i = 0; i < d.axis.Count; i++)
                        {
                            // The first 10 characters of the enum name are dropped for display.
                            // cbVAxis_SelectionChanged strips the same 10 characters to map the
                            // text back, so the two must stay in step.
                            cbVAxis.Items.Add(d.axis[i].ToString().Substring(10));
                            if (currentAxis.vAxis != null && currentAxis.vAxis.type == VJOY_AXIS_TYPE.AXIS && currentAxis.vAxis.axis == d.axis[i])
                                cbVAxis.SelectedItem = d.axis[i].ToString().Substring(10);
                        }

                        // Continuous POVs are numbered from 1, matching the stored povId.
                        for (int i = 1; i <= d.nContPov; i++)
                        {
                            cbVPOvsAxis.Items.Add(i + "");
                            if (currentAxis.vAxis != null && currentAxis.vAxis.type == VJOY_AXIS_TYPE.POV && (long)currentAxis.vAxis.povId == i)
                                cbVPOvsAxis.SelectedItem = i + "";
                        }

                        break;
                    }
                }
            }
            else
            {

                // Choosing "-" empties both lists and drops the vJoy axis binding.
                cbVAxis.Items.Clear();
                cbVAxis.Items.Add("-");
                cbVPOvsAxis.Items.Clear();
                cbVPOvsAxis.Items.Add("-");
                currentAxis.vAxis = null; 
            }
        }

        /// <summary>
        /// Finds the device axis whose shortened name equals the selected text. If none matches,
        /// the axis keeps its previous value while the type becomes AXIS.
        /// </summary>
        private void cbVAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVAxis.SelectedIndex > 0)
            {
                if (currentAxis.vAxis == null)
                    currentAxis.vAxis = new vJoyAxis();

                currentAxis.vAxis.deviceId = currentDevice.deviceId;
                foreach (VJOY_HID_USAGES hid in currentDevice.axis)
                {
                    if (hid.ToString().Substring(10).Equals(cbVAxis.SelectedItem.ToString()))
                    {
                        currentAxis.vAxis.axis = hid;
                        break;
                    }
                }
                currentAxis.vAxis.type = VJOY_AXIS_TYPE.AXIS;
                // Resetting the POV combo keeps axis and POV selection exclusive.
                cbVPOvsAxis.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Turns the binding into a continuous POV on the current device. The POV number is parsed
        /// from the item text.
        /// </summary>
        private void cbVPOvsAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVPOvsAxis.SelectedIndex > 0)
            {
                if (currentAxis.vAxis == null)
                    currentAxis.vAxis = new vJoyAxis();

                currentAxis.vAxis.deviceId = currentDevice.deviceId;
                currentAxis.vAxis.povId = uint.Parse(cbVPOvsAxis.SelectedItem.ToString());
                currentAxis.vAxis.type = VJOY_AXIS_TYPE.POV;
                cbVAxis.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Nulls the binding and resets the device combo, whose handler then empties the axis and
        /// POV lists.
        /// </summary>
        private void bClearVJoyAxis_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vAxis = null;
            cbVDeviceAxis.SelectedIndex = 0;
        }

        // VIGEM
        private void cbViGEmButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the key, vJoy and ViGEm axis bindings and the mouse action, then stores the
            // gamepad button.
            if (cbViGEmButton.SelectedIndex > 0)
            {
                BClearVirtual_Click(null, null);
                bClearVJoyAxis_Click(null, null);
                bClearVJoy_Click(null, null);
                bClearViGemAxis_Click(null, null);
                bClearMouseAction_Click(null, null);

                if (currentAxis.vGEmButton == null)
                    currentAxis.vGEmButton = new viGEmButton();

                // This reverses the Loaded mapping. For example, "Up" at index 5 is stored as
                // buttonId 4.
                currentAxis.vGEmButton.buttonId = cbViGEmButton.SelectedIndex - 1;
            }
        }

        /// <summary>
        /// Picking a stick axis resets the trigger combo, and the trigger handler does the same in
        /// reverse.
        /// </summary>
        private void cbViGemAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressChange)
            {
                suppressChange = false;
                return;
            }

            if (cbViGemAxis.SelectedIndex > 0)
            {
                //force axis change even if the axis number remains the same.
                suppressChange = cbViGemSlider.SelectedIndex != 0;
                cbViGemSlider.SelectedIndex = 0;

                BClearVirtual_Click(null, null);
                bClearVJoyAxis_Click(null, null);
                bClearVJoy_Click(null, null);
                bClearViGEm_Click(null, null);
                bClearMouseAxis_Click(null, null);

                if (currentAxis.vGEmAxis == null)
                    currentAxis.vGEmAxis = new viGEmAxis();

                currentAxis.vGEmAxis.type = VIGEM_AXIS_TYPE.AXIS;
                // The axis id is the list position minus "-". For example, "RightThumbX" at index
                // 3 gives axisId 2.
                currentAxis.vGEmAxis.axisId = cbViGemAxis.SelectedIndex - 1;
            }
        }

        private void cbViGemSlider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (suppressChange)
            {
                suppressChange = false;
                return;
            }

            // Symmetric to the stick-axis handler. Only the stick combo is checked before setting
            // the flag.
            if (cbViGemSlider.SelectedIndex > 0)
            {
                //force axis change even if the axis number remains the same.
                suppressChange = cbViGemAxis.SelectedIndex != 0;
                cbViGemAxis.SelectedIndex = 0;

                BClearVirtual_Click(null, null);
                bClearVJoyAxis_Click(null, null);
                bClearVJoy_Click(null, null);
                bClearViGEm_Click(null, null);
                bClearMouseAxis_Click(null, null);

                if (currentAxis.vGEmAxis == null)
                    currentAxis.vGEmAxis = new viGEmAxis();

                currentAxis.vGEmAxis.type = VIGEM_AXIS_TYPE.SLIDER;
                // The trigger id is the list position minus "-". For example, "RightTrigger" at
                // index 2 gives sliderId 1.
                currentAxis.vGEmAxis.sliderId = cbViGemSlider.SelectedIndex - 1;
            }
        }

        /// <summary>
        /// Both combos are reset, so the axis and trigger handlers may each run once with index 0
        /// and do nothing.
        /// </summary>
        private void bClearViGemAxis_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vGEmAxis = null;
            cbViGemAxis.SelectedIndex = 0;
            cbViGemSlider.SelectedIndex = 0;
        }

        /// <summary>
        /// Nulls the gamepad button binding and shows "-".
        /// </summary>
        private void bClearViGEm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vGEmButton = null;
            cbViGEmButton.SelectedIndex = 0;
        }

        // VMOUSE
        private void cbMouseAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears every other output kind, including the mouse action. Index 1 maps to X and
            // index 2 to Y.
            if (cbMouseAxis.SelectedIndex > 0)
            {
                BClearVirtual_Click(null, null);
                bClearVJoyAxis_Click(null, null);
                bClearVJoy_Click(null, null);
                bClearViGEm_Click(null, null);
                bClearViGemAxis_Click(null, null);
                bClearMouseAction_Click(null, null);

                if (currentAxis.vMouseAxis == null)
                    currentAxis.vMouseAxis = new vMouseAxis();

                if (cbMouseAxis.SelectedIndex == 1)
                    currentAxis.vMouseAxis.type = VMOUSE_AXIS_TYPE.X;
                else if (cbMouseAxis.SelectedIndex == 2)
                    currentAxis.vMouseAxis.type = VMOUSE_AXIS_TYPE.Y;
            }
        }

        /// <summary>
        /// Nulls the mouse axis binding and shows "-".
        /// </summary>
        private void bClearMouseAxis_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vMouseAxis = null;
            cbMouseAxis.SelectedIndex = 0;
        }

        /// <summary>
        /// Clears every other output kind, including the mouse axis. It then stores the scale
        /// currently shown in cbMouseScale together with the chosen action.
        /// </summary>
        private void cbMouseAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbMouseAction.SelectedIndex > 0)
            {
                BClearVirtual_Click(null, null);
                bClearVJoyAxis_Click(null, null);
                bClearVJoy_Click(null, null);
                bClearViGEm_Click(null, null);
                bClearViGemAxis_Click(null, null);
                bClearMouseAxis_Click(null, null);

                if (currentAxis.vMouseButton == null)
                    currentAxis.vMouseButton = new vMouseButton();

                currentAxis.vMouseButton.scale = int.Parse(cbMouseScale.SelectedItem.ToString());

                // Each index maps to the item text at the same position in cbMouseAction. For
                // example, index 7 stores "MoveUp", which Loaded later reselects by that name.
                switch (cbMouseAction.SelectedIndex)
                {
                    case 1:
                        currentAxis.vMouseButton.button = "Left";
                        break;
                    case 2:
                        currentAxis.vMouseButton.button = "LeftDouble";
                        break;
                    case 3:
                        currentAxis.vMouseButton.button = "Middle";
                        break;
                    case 4:
                        currentAxis.vMouseButton.button = "Right";
                        break;
                    case 5:
                        currentAxis.vMouseButton.button = "MoveLeft";
                        break;
                    case 6:
                        currentAxis.vMouseButton.button = "MoveRight";
                        break;
                    case 7:
                        currentAxis.vMouseButton.button = "MoveUp";
                        break;
                    case 8:
                        currentAxis.vMouseButton.button = "MoveDown";
                        break;
                    case 9:
                        currentAxis.vMouseButton.button = "WheelUp";
                        break;
                    case 10:
                        currentAxis.vMouseButton.button = "WheelDown";
                        break;
                }
            }
        }

        /// <summary>
        /// Nulls the mouse action binding and shows "-".
        /// </summary>
        private void bClearMouseAction_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentAxis.vMouseButton = null;
            cbMouseAction.SelectedIndex = 0;
        }

        /// <summary>
        /// A scale change updates only an existing mouse action. Before any action is chosen, the
        /// scale is read when the action is picked.
        /// </summary>
        private void cbMouseScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentAxis.vMouseButton != null)
                currentAxis.vMouseButton.scale = int.Parse(cbMouseScale.SelectedItem.ToString());
        }
    }
}
