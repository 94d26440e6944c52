/*
 * Edits the output of a GlobalHotkey: a captured keyboard key, a vJoy button or POV direction, a
 * ViGEm button, or a mouse action with a scale. Keys arrive through KeyboardHook.OnKeyAction while
 * the window is open. The hook is started in the constructor only if it was not running, and in
 * that case it is stopped on closing. Every change is written straight into the hotkey object
 * passed in. Choosing one kind of output calls the Clear handlers of competing kinds, which null
 * the hotkey's field and put their combo box back on index 0.
 */
using TormeLia.Helpers;
using TormeLia.ViGEmSdk;
using TormeLia.vJoySdk;
using TormeLia.vMouseSdk;
using System.Windows;
using System.Windows.Controls;
using WindowsInput.Native;

namespace TormeLia.Hotkeys
{
    /// <summary>
    /// Interaktionslogik für VKeyAssign.xaml
    /// </summary>
    public partial class VKeyAssign : Window
    {
        /// <summary>
        /// The hotkey being edited, shared with the caller and changed in place by the handlers;
        /// the key handler creates one if it is null.
        /// </summary>
        private GlobalHotkey currentHotkey = null;
        /// <summary>
        /// vJoy device chosen in cbVDevice. The button and POV handlers copy its deviceId, so a
        /// device must be chosen before them.
        /// </summary>
        private VJoyDevice currentDevice = null;
        /// <summary>
        /// True when this window started the keyboard hook and must therefore stop it.
        /// </summary>
        private bool stopHook = false;

        public VKeyAssign(GlobalHotkey ghk)
        {
            InitializeComponent();

            Loaded += VKeyAssign_Loaded;
            Closing += VKeyInput_Closing;

            currentHotkey = ghk;
            // Checked before starting, so a hook already running for other code keeps running
            // after this window closes.
            stopHook = !KeyboardHook.Started();
            if (stopHook)
            {
                KeyboardHook.Start();
            }
            // Removed again in VKeyInput_Closing, before the hook is stopped.
            KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;
        }

        private void VKeyAssign_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the combo boxes from the hotkey. In the device, ViGEm and mouse action lists,
            // index 0 holds "-" for nothing chosen, which the handlers test as SelectedIndex > 0.
            tbVirtualKey.Text = currentHotkey.AssignedVirtualKey;

            cbVDevice.Items.Clear();
            cbVDevice.Items.Add("-");
            foreach (VJoyDevice vjd in VJoyWrapper.vJoyDevices)
            {
                cbVDevice.Items.Add(vjd.deviceId.ToString() ?? "");
                if (currentHotkey.vButton != null && currentHotkey.vButton.deviceId == vjd.deviceId)
                {
                    // Items are the device ids as text, which cbVDevice_SelectionChanged parses
                    // back with uint.Parse.
                    cbVDevice.SelectedItem = vjd.deviceId.ToString() ?? "" ;
                }
            }
          
            cbViGEmButton.Items.Clear();
            // With ViGEm disabled the list stays empty.
            if (Definitions.Instance.ViGEmEnabled)
            {
                // Order is significant: buttonId is the item index minus one, so "Y" is 0, "A" is
                // 3 and "Guide" is 14.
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
                if (currentHotkey.vGEmButton != null)
                {
                    // Example: a saved buttonId of 3 selects index 4, "A".
                    cbViGEmButton.SelectedIndex = currentHotkey.vGEmButton.buttonId + 1;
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
            // The scale item is matched by its text. A stored scale of 0 is raised to 1 first, and
            // without a mouse action "1" is the default.
            if (currentHotkey.vMouseButton != null)
            {
                if (currentHotkey.vMouseButton.scale == 0)
                {
                    currentHotkey.vMouseButton.scale = 1;
                }
                cbMouseScale.SelectedItem = currentHotkey.vMouseButton.scale.ToString();
            }
            else
            {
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
            if (currentHotkey.vMouseButton != null)
            {
                // The stored button text is selected directly; these items match the strings that
                // cbMouseAction_SelectionChanged stores.
                cbMouseAction.SelectedItem = currentHotkey.vMouseButton.button;
            }

        }

        private void VKeyInput_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;
            if (stopHook)
            {
                KeyboardHook.Stop();
            }
        }

        /// <summary>
        /// Captures a key press. Shift, Control, their left and right forms, left and right Menu,
        /// and the raw code 0x40000 are added as modifiers; any other key is added as the main key.
        /// </summary>
        private void KeyboardHook_OnKeyAction(KeyArgs _args)
        {
            if (currentHotkey == null)
            {
                currentHotkey = new GlobalHotkey(true);
            }
            uint key = _args.key;
            if (key == (uint)VirtualKeyCode.SHIFT ||
                key == (uint)VirtualKeyCode.CONTROL ||
                key == (uint)VirtualKeyCode.LSHIFT ||
                key == (uint)VirtualKeyCode.RSHIFT ||
                key == (uint)VirtualKeyCode.LCONTROL ||
                key == (uint)VirtualKeyCode.RCONTROL ||
                key == (uint)VirtualKeyCode.LMENU ||
                key == (uint)VirtualKeyCode.RMENU ||
                key == 0x40000 )
            {
                currentHotkey.AddVirtualModifier(_args);
            }
            else
            {
                currentHotkey.AddVirtualKey(_args);
                
            }
            // A captured key replaces any vJoy, ViGEm and mouse outputs, after which the box shows
            // the hotkey's updated key text.
            bClearVJoy_Click(null, null);
            bClearViGEm_Click(null, null);
            bClearMouseAction_Click(null, null);
            tbVirtualKey.Text = currentHotkey.AssignedVirtualKey;
        }

        private void bCancelKeyMod_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Unlike the other Clear handlers, this one tolerates a null hotkey; the text box shows
        /// "None" either way.
        /// </summary>
        private void BClearVirtual_Click(object sender, RoutedEventArgs e)
        {
            if (currentHotkey != null)
            {
                currentHotkey.ClearVirtualKey();
            }
            tbVirtualKey.Text = "None";
        }

        /// <summary>
        /// Choosing a device clears the key, ViGEm and mouse outputs and refills the button and POV
        /// lists. Choosing "-" empties both lists and drops the vJoy output.
        /// </summary>
        private void cbVDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVDevice.SelectedIndex > 0)
            {
                uint deviceId = uint.Parse(cbVDevice.SelectedItem.ToString());

                foreach (VJoyDevice vjd in VJoyWrapper.vJoyDevices)
                {
                    if (vjd.deviceId == deviceId)
                    {
                        currentDevice = vjd;
                        BClearVirtual_Click(null, null);
                        bClearViGEm_Click(null, null);
                        bClearMouseAction_Click(null, null);
                        cbVButtons.Items.Clear();
                        cbVButtons.Items.Add("-");
                        cbVPOvs.Items.Clear();
                        cbVPOvs.Items.Add("-");
                        // Buttons are numbered from 1, so nButtons 8 gives "-" followed by "1" to
                        // "8". A saved BUTTON-type vButton with the same number is preselected.
                        for (int i = 1; i <= vjd.nButtons; i++)
                        {
                            cbVButtons.Items.Add(i.ToString() ?? "");
                            if (currentHotkey.vButton != null && currentHotkey.vButton.type == VJOY_BUTTON_TYPE.BUTTON && currentHotkey.vButton.buttonId == (uint)i)
                            {
                                cbVButtons.SelectedItem = i.ToString() ?? "";
                            }
                           
                        }

                        for (int i = 1; i <= vjd.nDiscPov; i++)
                        {
                            cbVPOvs.Items.Add(i.ToString() ?? "");
                            if (currentHotkey.vButton != null && currentHotkey.vButton.type == VJOY_BUTTON_TYPE.POV && currentHotkey.vButton.buttonId == (uint)i)
                            {
                                // For a saved POV entry, the direction box index is restored from
                                // povVal before the POV number is selected.
                                cbVDirs.SelectedIndex = currentHotkey.vButton.povVal;
                                cbVPOvs.SelectedItem = i.ToString() ?? "";
                            }
                        }
                        // Only the first device with a matching id is used; if none matches, the
                        // lists stay as they were.
                        return;
                    }
                }
            }
            else
            {
                cbVButtons.Items.Clear();
                cbVButtons.Items.Add("-");
                cbVPOvs.Items.Clear();
                cbVPOvs.Items.Add("-");
                currentHotkey.vButton = null;
            }
        }

        /// <summary>
        /// Sets a BUTTON-type vButton with the current device's id and the chosen number, then
        /// moves the POV box to "-" so button and POV are not both shown as chosen.
        /// </summary>
        private void cbVButtons_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVButtons.SelectedIndex > 0)
            {
                if (currentHotkey.vButton == null)
                {
                    currentHotkey.vButton = new vJoyButton();
                }
                currentHotkey.vButton.deviceId = currentDevice.deviceId;
                currentHotkey.vButton.buttonId = uint.Parse(cbVButtons.SelectedItem.ToString());
                currentHotkey.vButton.type = VJOY_BUTTON_TYPE.BUTTON;
                cbVPOvs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Sets a POV-type vButton with the chosen POV number and the direction box's index as
        /// povVal, then moves the button box to "-".
        /// </summary>
        private void cbVPOvs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbVPOvs.SelectedIndex > 0)
            {
                if (currentHotkey.vButton == null)
                {
                    currentHotkey.vButton = new vJoyButton();
                }
                currentHotkey.vButton.deviceId = currentDevice.deviceId;
                currentHotkey.vButton.buttonId = uint.Parse(cbVPOvs.SelectedItem.ToString());
                currentHotkey.vButton.povVal = cbVDirs.SelectedIndex;
                currentHotkey.vButton.type = VJOY_BUTTON_TYPE.POV;
                cbVButtons.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Updates povVal on any existing vButton, whatever its type.
        /// </summary>
        private void cbVDirs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentHotkey != null && currentHotkey.vButton != null)
            {
                currentHotkey.vButton.povVal = cbVDirs.SelectedIndex;
            }
        }

        /// <summary>
        /// Also called directly by other handlers with null arguments. It drops the vJoy output and
        /// returns the device box to "-".
        /// </summary>
        private void bClearVJoy_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.vButton = null;
            cbVDevice.SelectedIndex = 0;
        }

        /// <summary>
        /// A ViGEm button clears the key and vJoy outputs; for example, index 5 ("Up") stores
        /// buttonId 4.
        /// </summary>
        private void cbViGEmButton_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbViGEmButton.SelectedIndex > 0)
            {
                BClearVirtual_Click(null, null);
                bClearVJoy_Click(null, null);
                if (currentHotkey.vGEmButton == null)
                {
                    currentHotkey.vGEmButton = new viGEmButton();
                }
                currentHotkey.vGEmButton.buttonId = cbViGEmButton.SelectedIndex - 1;
            }
        }

        private void bClearViGEm_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.vGEmButton = null;
            cbViGEmButton.SelectedIndex = 0;
        }

        /// <summary>
        /// A mouse action clears the key, ViGEm and vJoy outputs, then stores the current scale
        /// together with the action text; for example, index 6 stores "MoveRight".
        /// </summary>
        private void cbMouseAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbMouseAction.SelectedIndex > 0)
            {
                BClearVirtual_Click(null, null);
                bClearViGEm_Click(null, null);
                bClearVJoy_Click(null, null);
                if (currentHotkey.vMouseButton == null)
                {
                    currentHotkey.vMouseButton = new vMouseButton();
                }

                currentHotkey.vMouseButton.scale = int.Parse(cbMouseScale.SelectedItem.ToString());
                switch (cbMouseAction.SelectedIndex)
                {
                    case 1:
                        currentHotkey.vMouseButton.button = "Left";
                        break;
                    case 2:
                        currentHotkey.vMouseButton.button = "LeftDouble";
                        break;
                    case 3:
                        currentHotkey.vMouseButton.button = "Middle";
                        break;
                    case 4:
                        currentHotkey.vMouseButton.button = "Right";
                        break;
                    case 5:
                        currentHotkey.vMouseButton.button = "MoveLeft";
                        break;
                    case 6:
                        currentHotkey.vMouseButton.button = "MoveRight";
                        break;
                    case 7:
                        currentHotkey.vMouseButton.button = "MoveUp";
                        break;
                    case 8:
                        currentHotkey.vMouseButton.button = "MoveDown";
                        break;
                    case 9:
                        currentHotkey.vMouseButton.button = "WheelUp";
                        break;
                    case 10:
                        currentHotkey.vMouseButton.button = "WheelDown";
                        break;
                }
            }
        }

        /// <summary>
        /// Drops the mouse output and returns the action box to "-"; it is called directly by the
        /// key and device handlers as well.
        /// </summary>
        private void bClearMouseAction_Click(object sender, RoutedEventArgs e)
        {
            currentHotkey.vMouseButton = null;
            cbMouseAction.SelectedIndex = 0;
        }

        /// <summary>
        /// Only updates an existing mouse action; for example, choosing "20" sets a scale of 20.
        /// </summary>
        private void cbMouseScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (currentHotkey.vMouseButton != null)
            {
                currentHotkey.vMouseButton.scale = int.Parse(cbMouseScale.SelectedItem.ToString());
            }
        }
    }
}
