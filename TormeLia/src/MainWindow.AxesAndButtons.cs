/*
 * Contains the main window's input and editing handlers. A global mouse hook turns mouse movement
 * into axis values and sends them to the simulator through SimConnect while a mouse-yoke mode is
 * selected. Button handlers add, change and remove axis and button mappings through modal dialogs.
 * Before a dialog opens, the live bindings are released and the joystick and processing timers are
 * stopped. When it closes, the hooks are released and InitActiveJoysticks runs again. Each edit
 * sets profile.configChanged, and removals re-sort the affected panel. Other helpers find the
 * simulator's controls file, swap LED images and start or stop the once-per-second tiller data
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using vJoyInterfaceWrap;
using Microsoft.FlightSimulator.SimConnect;
using System.Windows.Interop;
using TormeLia.Helpers;
using SharpDX.DirectInput;
using System.Windows.Media.Effects;
using Newtonsoft.Json;
using TormeLia.Scripting;
using System.Speech.Synthesis;
using HidLibrary;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region mouse hook relevant stuff
        /// <summary>
        /// Maps a signed value onto the unsigned 32-bit range the way a two's-complement
        /// reinterpretation would. Non-negative values pass through unchanged. For negatives, -1
        /// becomes 0xffffffff + 0 = 4294967295 and -2 becomes 4294967294. Convert.ToUInt32 throws
        /// OverflowException for values above uint.MaxValue and for negatives below -4294967296.
        /// </summary>
        private uint EncodeLong(long val)
        {
            if (val >= 0)
                return Convert.ToUInt32(val);
            else
                return Convert.ToUInt32((0xffffffff) + Convert.ToInt64(val + 1));
        }

        /// <summary>
        /// Handles every hooked mouse message, but only while mouseYokeActive is not NONE. Button
        /// messages recentre the cursor or pause the yoke. Move messages turn the distance since
        /// the last position into axis deltas for the active mode. lastMouseX, lastMouseY,
        /// disableMouseYoke and axval are fields, so their state carries over between calls.
        /// </summary>
        private void MouseHook_MouseAction(MouseArgs _args)
        {
            if (mouseYokeActive != SimConnectDefinitions.MOUSE_ACTION.NONE)
            {
                if (_args.type == MouseMessages.WM_LBUTTONDOWN)
                {
                    System.Drawing.Rectangle bounds = this.GetSimulatorWindow();
                    // Stores a point derived from the simulator window's bounds as the reference
                    // position for the next move delta. For example, bounds with Left 0 and Width
                    // 1920 give 0 + (1920 - 0) / 2 = 960.
                    this.lastMouseX = bounds.Location.X + ((bounds.Width - bounds.Left) / 2);
                    this.lastMouseY = bounds.Location.Y + ((bounds.Height - bounds.Top) / 2);
                    // Moves the real cursor onto the stored point, so the next WM_MOUSEMOVE delta
                    // is measured from there rather than from where the click happened.
                    SetCursorPos(Convert.ToInt32(this.lastMouseX), Convert.ToInt32(this.lastMouseY));
                }
                else if (_args.type == MouseMessages.WM_RBUTTONDOWN && profile.DisableMouseYokeRB)
                {
                    // Holding the right button pauses the yoke, but only when the profile enables
                    // that option. The matching button-up below clears the pause.
                    this.disableMouseYoke = true;
                }
                else if (_args.type == MouseMessages.WM_MBUTTONDOWN && profile.DisableMouseYokeRB)
                {
                    // The middle button toggles the pause. It uses the same DisableMouseYokeRB
                    // profile flag as the right button, so it does nothing when that flag is off.
                    if (this.disableMouseYoke)
                        this.disableMouseYoke = false;
                    else
                        this.disableMouseYoke = true;
                }
                else if (_args.type == MouseMessages.WM_RBUTTONUP)
                {
                    // Releasing the right button clears the pause whatever the profile flag says,
                    // which also cancels a pause set by the middle button.
                    this.disableMouseYoke = false;
                }
                else if (_args.type == MouseMessages.WM_LBUTTONUP)
                {

                }
                else if (_args.type == MouseMessages.WM_MOUSEMOVE)
                {

                    // Movement is ignored while paused or while no simulator connection object
                    // exists, because each branch below calls Sim.TransmitClientEvent.
                    if (!this.disableMouseYoke && Sim != null)
                    {
                        // The delta is last minus current, so moving the mouse left or up gives a
                        // positive value. Updating the last position right after means every
                        // message contributes only its own step.
                        double diffX = this.lastMouseX - _args.x;
                        double diffY = this.lastMouseY - _args.y;

                        this.lastMouseX = _args.x;
                        this.lastMouseY = _args.y;

                        // YOKE and CYCLIC each drive two axes, horizontal movement on the first
                        // and vertical on the second. RUDDER uses only horizontal movement.
                        // THROTTLE and SPOILERS use only vertical movement. Any other mode sends
                        // nothing.
                        switch (mouseYokeActive)
                        {
                            case SimConnectDefinitions.MOUSE_ACTION.YOKE:
                                {
                                    GlobalAxis axis = currentMouseAxis.ailerons;
                                    // Convert.ToInt32 on a double rounds to the nearest integer,
                                    // with ties going to the even one. A delta of 3 with
                                    // sensitivity 1.5 gives 4.5, which rounds to 4. A delta of 1
                                    // with sensitivity 0.4 gives 0, so very slow movement at low
                                    // sensitivity adds nothing.
                                    axis.AddDiffValue(Convert.ToInt32(diffX * profile.MouseAileronSensitivity));
                                    // The axis keeps a running CurrentValue, and the assigned
                                    // simulator axis translates it into the value to send. axval
                                    // is a shared field that holds only the most recently sent
                                    // value.
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    // Sends the translated value as a client event on the user's
                                    // aircraft. EncodeDouble packs the value into the event's data
                                    // parameter.
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    axis = currentMouseAxis.elevator;
                                    axis.AddDiffValue(Convert.ToInt32(diffY * profile.MouseElevatorSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    break;
                                }
                            // The two cyclic axes reuse the aileron and elevator sensitivities
                            // rather than having their own.
                            case SimConnectDefinitions.MOUSE_ACTION.CYCLIC:
                                {
                                    GlobalAxis axis = currentMouseAxis.cyclicLateral;
                                    axis.AddDiffValue(Convert.ToInt32(diffX * profile.MouseAileronSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    axis = currentMouseAxis.cyclicLonginal;
                                    axis.AddDiffValue(Convert.ToInt32(diffY * profile.MouseElevatorSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    break;
                                }
                            case SimConnectDefinitions.MOUSE_ACTION.RUDDER:
                                {
                                    GlobalAxis axis = currentMouseAxis.rudder;
                                    axis.AddDiffValue(Convert.ToInt32(diffX * profile.MouseRudderSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    break;
                                }
                            // Throttle follows vertical movement only. Moving the mouse up makes
                            // diffY positive.
                            case SimConnectDefinitions.MOUSE_ACTION.THROTTLE:
                                {
                                    GlobalAxis axis = currentMouseAxis.throttle;
                                    axis.AddDiffValue(Convert.ToInt32(diffY * profile.MouseThrottleSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    break;
                                }
                            case SimConnectDefinitions.MOUSE_ACTION.SPOILERS:
                                {
                                    GlobalAxis axis = currentMouseAxis.spoilers;
                                    axis.AddDiffValue(Convert.ToInt32(diffY * profile.MouseSpoilersSensitivity));
                                    this.axval.dValue = axis.assignedAxis.Translate(axis.CurrentValue);
                                    Sim.TransmitClientEvent(
                                      SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                      axis.assignedAxis.attachedEvent,
                                      this.EncodeDouble(this.axval.dValue),
                                      MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP,
                                      SIMCONNECT_EVENT_FLAG.DEFAULT);
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the cursor position in screen pixels through GetCursorPos and wraps it in a WPF
        /// Point. This is independent of the hook's own coordinates.
        /// </summary>
        Point GetMousePosition()
        {
            Win32Point w32Mouse = new Win32Point();
            GetCursorPos(ref w32Mouse);
            return new Point(w32Mouse.X, w32Mouse.Y);
        }
        #endregion

        #region gui helpers
        /// <summary>
        /// Swaps the image between the connected and disconnected icons. A new BitmapImage is built
        /// on each call instead of reusing one.
        /// </summary>
        void HandleLed(Image img, bool val)
        {
            if (val)
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                // new Uri(string) accepts only an absolute URI string and throws
                // UriFormatException for a relative one, so the icon path constant must be
                // absolute.
                bi3.UriSource = new Uri(Definitions.iconConnected);
                // With OnLoad, the whole image is decoded into memory at EndInit, so the file is
                // not kept open afterwards.
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img.Source = bi3;
            }
            else
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(Definitions.iconDisConnected);
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img.Source = bi3;
            }
        }

        /// <summary>
        /// Same pattern as HandleLed, but with the red LED on and off icons.
        /// </summary>
        void HandleRedLed(Image img, bool val)
        {
            if (val)
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(Definitions.iconLedRed);
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img.Source = bi3;
            }
            else
            {
                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri(Definitions.iconLedRedOff);
                bi3.CacheOption = BitmapCacheOption.OnLoad;
                bi3.EndInit();
                img.Source = bi3;
            }
        }
        #endregion

        #region window event handling
        /// <summary>
        /// Creates mySim for the chosen simulator. For the file-based variants it builds a path
        /// under the roaming application data folder: a vendor folder, then a version folder, then
        /// Controls\Standard.xml. Only one branch can match a given value. If the file is missing,
        /// or the value matches no branch, mySim keeps whatever it held before.
        /// </summary>
        private void ActivateSim(SIMULATOR actualSim)
        {
            if (actualSim == SIMULATOR.P3D_V6)
            {
                string fs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin");
                string v6_0 = System.IO.Path.Combine(fs, "Prepar3D v6");
                string v6_1 = System.IO.Path.Combine(v6_0, "Controls");
                string v6_2 = System.IO.Path.Combine(v6_1, "Standard.xml");

                // The Simulator is created only when the controls file exists. Otherwise this
                // branch leaves mySim untouched.
                if (System.IO.File.Exists(v6_2))
                {
                    mySim = new Simulator(SIMULATOR.P3D_V6, v6_2);
                }
            }
            if (actualSim == SIMULATOR.P3D_V5)
            {
                string fs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin");
                string v5_0 = System.IO.Path.Combine(fs, "Prepar3D v5");
                string v5_1 = System.IO.Path.Combine(v5_0, "Controls");
                string v5_2 = System.IO.Path.Combine(v5_1, "Standard.xml");

                if (System.IO.File.Exists(v5_2))
                {
                    mySim = new Simulator(SIMULATOR.P3D_V5, v5_2);
                }
            }
            if (actualSim == SIMULATOR.P3D_V4)
            {
                string fs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin");
                string v4_0 = System.IO.Path.Combine(fs, "Prepar3D v4");
                string v4_1 = System.IO.Path.Combine(v4_0, "Controls");
                string v4_2 = System.IO.Path.Combine(v4_1, "Standard.xml");

                if (System.IO.File.Exists(v4_2))
                {
                    mySim = new Simulator(SIMULATOR.P3D_V4, v4_2);
                }
            }
            if (actualSim == SIMULATOR.P3D_V3)
            {
                string fs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin");
                string v3_0 = System.IO.Path.Combine(fs, "Prepar3D v3");
                string v3_1 = System.IO.Path.Combine(v3_0, "Controls");
                string v3_2 = System.IO.Path.Combine(v3_1, "Standard.xml");

                if (File.Exists(v3_2))
                {
                    mySim = new Simulator(SIMULATOR.P3D_V3, v3_2);
                }
            }
            if (actualSim == SIMULATOR.P3D_V2)
            {
                string fs = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lockheed Martin");
                string v2_0 = System.IO.Path.Combine(fs, "Prepar3D v2");
                string v2_1 = System.IO.Path.Combine(v2_0, "Controls");
                string v2_2 = System.IO.Path.Combine(v2_1, "Standard.xml");

                if (System.IO.File.Exists(v2_2))
                {
                    mySim = new Simulator(SIMULATOR.P3D_V2, v2_2);
                }
            }
            if (actualSim == SIMULATOR.FSX)
            {
                string fs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft");
                string c0 = Path.Combine(fs, "FSX");
                string c1 = Path.Combine(c0, "Controls");
                string c2 = Path.Combine(c1, "Standard.xml");

                if (System.IO.File.Exists(c2))
                {
                    mySim = new Simulator(SIMULATOR.FSX, c2);
                }
            }
            // This value first looks in its own folder. If Standard.xml is not there, it falls
            // back to the folder without the -SE suffix, but still tags the Simulator with the
            // FSX_SE value.
            if (actualSim == SIMULATOR.FSX_SE)
            {
                string fs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft");
                string c0 = Path.Combine(fs, "FSX-SE");
                string c1 = Path.Combine(c0, "Controls");
                string c2 = Path.Combine(c1, "Standard.xml");

                if (File.Exists(c2))
                {
                    mySim = new Simulator(SIMULATOR.FSX_SE, c2);
                }
                else
                {
                    c0 = Path.Combine(fs, "FSX");
                    c1 = Path.Combine(c0, "Controls");
                    c2 = Path.Combine(c1, "Standard.xml");

                    if (File.Exists(c2))
                    {
                        mySim = new Simulator(SIMULATOR.FSX_SE, c2);
                    }
                }
            }
            // The last two simulator values need no controls file, so they are created with an
            // empty path and no existence check.
            if (actualSim == SIMULATOR.MSFS)
            {
                mySim = new Simulator(SIMULATOR.MSFS, "");
            }
            if (actualSim == SIMULATOR.XPLANE)
            {
                mySim = new Simulator(SIMULATOR.XPLANE, "");
            }
        }

        #endregion

        private void bRemoveFromDef_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the add-axis dialog, unless there is no configuration or the configuration is
        /// loaded from the master, in which case it is read-only here. The results arrive through
        /// AxisWindow_OnAxisAdd, and clean-up happens in AxisWindow_Closed.
        /// </summary>
        private void bAddAxis_Click(object sender, RoutedEventArgs e)
        {
            // make sure that we really can add a new control ...
            if (this.currentConfig == null || this.currentConfig.loadFromMaster) return;

            // Releases every axis's simulator variable and event binding on the connection before
            // the dialog opens. This dereferences Sim, so a Sim object must exist when this runs.
            foreach (GlobalAxis _axis in this.currentConfig.AllAxis)
            {
                TormeLia.SimConnectDefinitions.FlightSimAxis _iter = _axis.assignedAxis;
                if (_iter != null)
                {
                    if (_iter.SimulatorVariableName != null)
                        _iter.Unbind(Sim.Connect, _iter.attachedDefinition);
                    if (_iter.SimulatorEventName != null)
                        _iter.Unbind(Sim.Connect, _iter.attachedEvent);
                }
            }
            AddAxis w = new AddAxis(this.allJoysticks, this.midiInputDevices);
            w.Closed += this.AxisWindow_Closed;
            w.OnAxisAdd += this.AxisWindow_OnAxisAdd;
            w.Owner = this;
            // Both timers are stopped while the dialog is open. Nothing in this handler starts
            // them again.
            this.joystickTimer.Stop();
            this.processingTimer.Stop();
            // ShowDialog blocks until the dialog closes. The OnAxisAdd and Closed handlers
            // attached above run before this call returns.
            w.ShowDialog();
        }

        /// <summary>
        /// Adds the new axis to the configuration. If its event name is one the profile treats as a
        /// script, the script is initialised right away.
        /// </summary>
        private void AxisWindow_OnAxisAdd(GlobalAxis _args)
        {
            currentConfig.AddAxis(_args);
            if (_args.assignedAxis != null && _args.assignedAxis.SimulatorEventName != null && profile.IsScript(_args.assignedAxis.SimulatorEventName))
            {
                ScriptHandler.Instance.InitRemoteScript(_args.assignedAxis.SimulatorEventName);
            }
            profile.configChanged = true;
        }

        /// <summary>
        /// Runs after the add dialog closes. UnHook releases the hooks on all bindings, and
        /// InitActiveJoysticks then rebuilds the active joystick state from the updated
        /// configuration.
        /// </summary>
        private void AxisWindow_Closed(Object sender, EventArgs e)
        {
            this.UnHook();
            this.InitActiveJoysticks();
        }

        /// <summary>
        /// Opens the change dialog for the double-clicked axis control. The axis is kept in the
        /// changingAxis field so ChangeAxisWindow_Changed can merge the edit back into it.
        /// </summary>
        private void MyAxisControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((IInputElement)sender);
            // Double-clicks within 16 pixels of the control's left edge are ignored, and so are
            // double-clicks on a configuration loaded from the master.
            if (currentConfig.loadFromMaster || p.X < 16) return;
            this.Unbind();
            this.changingAxis = ((JoystickAxisControl)sender).myDefinition;
            ChangeAxis w = new ChangeAxis(this.allJoysticks, this.midiInputDevices, this.changingAxis);
            w.Closed += this.ChangeWindow_Closed;
            w.OnAxisChange += this.ChangeAxisWindow_Changed;
            w.Owner = this;
            this.joystickTimer.Stop();
            this.processingTimer.Stop();
            w.ShowDialog();
        }

        /// <summary>
        /// Merges the dialog's edited axis into the stored original instead of replacing it, so the
        /// existing control keeps pointing at the same object. It then clears changingAxis and
        /// marks the configuration changed.
        /// </summary>
        private void ChangeAxisWindow_Changed(GlobalAxis _args)
        {
            this.changingAxis.MergeAxis(_args);
            if (_args.assignedAxis != null && _args.assignedAxis.SimulatorEventName != null && profile.IsScript(_args.assignedAxis.SimulatorEventName))
            {
                ScriptHandler.Instance.InitRemoteScript(_args.assignedAxis.SimulatorEventName);
            }
            this.changingAxis = null;
            profile.configChanged = true;

            // look for treeview changes
            if (this.tvAxis.Visibility == Visibility.Visible)
            {
                // In tree-view mode, recolours every second-level item from the foreground of its
                // tagged control so the tree reflects the edit. Inside the inner loop, tvAxis
                // names the item and hides the tree view field of the same name.
                foreach (TreeViewItem tvProf in tvAxis.Items)
                {
                    foreach (TreeViewItem tvAxis in tvProf.Items)
                    {
                        if (tvAxis.Tag != null && tvAxis.Tag is JoystickAxisControl)
                        {
                            tvAxis.Foreground = ((JoystickAxisControl)tvAxis.Tag).ItemForeground;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared clean-up after the change dialog closes. bRemoveAxis_Click also calls it directly
        /// with null arguments, which is fine because the arguments are not used.
        /// </summary>
        private void ChangeWindow_Closed(Object sender, EventArgs e)
        {
            this.UnHook();
            this.InitActiveJoysticks();
        }

        /// <summary>
        /// Removes every selected axis. In tree-view mode the axis of the selected tree item is
        /// added to the selection first. A null selection list or a read-only configuration makes
        /// this do nothing.
        /// </summary>
        private void bRemoveAxis_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentConfig == null || this.selectedAxis == null || this.currentConfig.loadFromMaster) return;
            if (profile.AxisPanelTreeViewMode && tvAxis.SelectedItem != null && ((TreeViewItem)tvAxis.SelectedItem).Tag != null)
            {
                this.selectedAxis.Add(((JoystickAxisControl)((TreeViewItem)tvAxis.SelectedItem).Tag).myDefinition);
            }
            foreach (GlobalAxis _axis in this.selectedAxis)
            {
                // Only axes in currentConfig.axis are removed. A selected axis that is not in that
                // list is skipped entirely.
                if (this.currentConfig.axis.Contains(_axis))
                {
                    SimConnectDefinitions.FlightSimAxis _iter = _axis.assignedAxis;
                    if (_iter != null)
                    {
                        if (_iter.SimulatorVariableName != null)
                            _iter.Unbind(Sim.Connect, _iter.attachedDefinition);
                        if (_iter.SimulatorEventName != null)
                            _iter.Unbind(Sim.Connect, _iter.attachedEvent);
                    }

                    // Detaches this window's handlers so the removed control no longer calls back
                    // into the window. Then the control is taken off the panel and the axis is
                    // removed from the configuration.
                    _axis.myControl.OnSelect -= this.MyAxisControl_OnSelect;
                    _axis.myControl.OnDeSelect -= this.MyAxisControl_OnDeSelect;
                    _axis.myControl.MouseDoubleClick -= this.MyAxisControl_MouseDoubleClick;

                    this.axisPanel.Children.Remove(_axis.myControl);
                    this.currentConfig.RemoveAxis(_axis);

                    // remove axis from axis configuration of active joysticks
                    foreach (ActiveJoystick _aj in this.activeJoysticks)
                    {
                        // Removes the axis only from the first active joystick that lists it. The
                        // break stops the search there.
                        if (_aj.axisCfgs.Contains(_axis))
                        {
                            _aj.axisCfgs.Remove(_axis);
                            break;
                        }
                    }
                }
            }
            profile.configChanged = true;
            this.selectedAxis.Clear();
            this.bCopyAxis.Visibility = Visibility.Hidden;
            SortAxisPanel();
            // After all removals the selection is emptied, the copy button is hidden, the panel is
            // re-sorted, and the change-dialog clean-up runs to unhook and rebuild the active
            // joysticks.
            this.ChangeWindow_Closed(null, null);
        }

        /// <summary>
        /// Auto-connect and auto-offline are kept mutually exclusive: turning auto-connect on or
        /// off always clears auto-offline, both in the profile and on its toggle. The connection
        /// timer is also stopped.
        /// </summary>
        private void ButtonAutoConnect_Click(object sender, RoutedEventArgs e)
        {
            profile.AutoConnect = ButtonAutoConnect.IsChecked;
            profile.AutoOfflineMode = false;
            ButtonAutoOffline.IsChecked = false;
            connectionTimer.Stop();
        }

        /// <summary>
        /// Tears down the current configuration. It releases simulator bindings, unregisters every
        /// hotkey, resets the hotkey counter to its base value and empties the axis panel, button
        /// panel and button tree. currentConfig ends up null even if it was already null.
        /// </summary>
        private void ClearConfig()
        {
            if (currentConfig != null)
            {
                this.Unbind();
                foreach (GlobalHotkey _gh in this.currentConfig.AllButtons)
                {
                    _gh.Unregister();
                }
                // Resetting the counter means hotkey event identifiers for the next configuration
                // start again from HOTKEY_EVENT_BASE.
                this.currentHotKeyEvent = INPUT_EVENTS.HOTKEY_EVENT_BASE;

                this.axisPanel.Children.Clear();
                this.buttonPanel.Children.Clear();
                this.tvButtons.Items.Clear();
            }
            this.currentConfig = null;
        }

        /// <summary>
        /// Opens the add-button dialog after the same read-only guard as adding an axis. Unlike the
        /// axis path, it calls Unbind to release bindings.
        /// </summary>
        private void BAddButton_Click(object sender, RoutedEventArgs e)
        {
            // make sure that we really can add a new control ...
            if (this.currentConfig == null || this.currentConfig.loadFromMaster) return;

            this.Unbind();
            // Detaches this window's MouseHook_OnMouseAction handler from the global hook while
            // the dialog is open. Nothing in this handler reattaches it.
            MouseHook.OnMouseAction -= this.MouseHook_OnMouseAction;
            AddButton w = new AddButton(this.allJoysticks, this.midiInputDevices);
            w.Closed += this.ButtonWindow_Closed;
            w.OnButtonAdd += this.ButtonWindow_OnButtonAdd;
            w.Owner = this;
            this.joystickTimer.Stop();
            this.processingTimer.Stop();
            w.ShowDialog();
        }

        /// <summary>
        /// Adds the new button. The down event and the up event are each checked separately, and
        /// each one's script is initialised when the profile treats its event name as a script.
        /// </summary>
        private void ButtonWindow_OnButtonAdd(GlobalHotkey _args)
        {
            this.currentConfig.AddButton(_args);
            if (_args.downEvent != null && profile.IsScript(_args.downEvent.SimulatorEventName))
            {
                ScriptHandler.Instance.InitRemoteScript(_args.downEvent.SimulatorEventName);
            }
            if (_args.upEvent != null && profile.IsScript(_args.upEvent.SimulatorEventName))
            {
                ScriptHandler.Instance.InitRemoteScript(_args.upEvent.SimulatorEventName);
            }
            profile.configChanged = true;
        }

        private void ButtonWindow_Closed(Object sender, EventArgs e)
        {
            this.UnHook();
            this.InitActiveJoysticks();
        }

        /// <summary>
        /// Removes the selected buttons, following the same pattern as bRemoveAxis_Click. In
        /// tree-view mode the selected tree item's button is added to the selection first.
        /// </summary>
        private void BRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentConfig == null || this.currentConfig.loadFromMaster) return;

            if (profile.ButtonPanelTreeViewMode && tvButtons.SelectedItem != null && ((TreeViewItem)tvButtons.SelectedItem).Tag != null)
            {
                this.selectedButtons.Add(((ButtonEventControl)((TreeViewItem)tvButtons.SelectedItem).Tag).myDefinition);
            }
            foreach (GlobalHotkey _button in this.selectedButtons)
            {
                if (this.currentConfig.buttons.Contains(_button))
                {
                    if (null != _button.downEvent)
                        _button.downEvent.Unbind(Sim.Connect);
                    if (null != _button.upEvent)
                        _button.upEvent.Unbind(Sim.Connect);
                    _button.myControl.OnSelect -= this.ButtonControl_OnSelect;
                    _button.myControl.OnDeSelect -= this.ButtonControl_OnDeSelect;
                    _button.myControl.MouseDoubleClick -= this.ButtonControl_MouseDoubleClick;
                    this.buttonPanel.Children.Remove(_button.myControl);
                    // Removes the first top-level tree item whose Tag is the button's control. The
                    // break assumes at most one item per control.
                    foreach (TreeViewItem tvProf in tvButtons.Items)
                    {
                        if (tvProf.Tag == _button.myControl)
                        {
                            tvButtons.Items.Remove(tvProf);
                            break;
                        }
                    }
                    this.currentConfig.RemoveButton(_button);

                    // remove button from button configuration of active joysticks
                    foreach (ActiveJoystick _aj in this.activeJoysticks)
                    {
                        // Unlike axis removal, every active joystick is asked to drop the button,
                        // not just the first one that holds it.
                        _aj.RemoveButtonConfig(_button);
                    }
                }
            }
            profile.configChanged = true;
            this.selectedButtons.Clear();
            this.bCopyButton.Visibility = Visibility.Hidden;
            SortButtonPanel();
            this.ButtonWindow_Closed(null, null);
        }

        // handling for tiller axis
        private void CheckForTiller()
        {
            // Without a simulator connection nothing is requested, and tillerActive keeps its
            // previous value.
            if (this.Sim == null) return;

            // Cancels any earlier periodic request first, using PERIOD.NEVER on the same request
            // and definition IDs. The request below therefore replaces it instead of running
            // alongside it.
            if (tillerActive)
            {
                this.Sim.RequestDataOnSimObject(
                    MainWindow.DATA_REQUESTS.USER_DATA_LOOP,
                    MainWindow.DEFINITIONS.USER_DATA,
                    SimConnect.SIMCONNECT_OBJECT_ID_USER,
                    SIMCONNECT_PERIOD.NEVER,
                    0);
            }
            // When the current configuration has a tiller, requests user-aircraft data once per
            // second and records that the request is active. Otherwise the flag is cleared, and
            // the earlier request stays cancelled.
            if (currentConfig != null && currentConfig.HasTiller)
            {
                tillerActive = true;
                this.Sim.RequestDataOnSimObject(
                   MainWindow.DATA_REQUESTS.USER_DATA_LOOP,
                   MainWindow.DEFINITIONS.USER_DATA,
                   SimConnect.SIMCONNECT_OBJECT_ID_USER,
                   SIMCONNECT_PERIOD.SECOND,
                   0);
            }
            else
            {
                this.tillerActive = false;
            }
        }

        /// <summary>
        /// Walks every axis and button in the current configuration and releases each binding on
        /// the connection. For axes, the variable binding and the event binding are handled
        /// separately. Buttons release their down and up events.
        /// </summary>
        private void Unbind()
        {
            if (currentConfig == null) return;

            foreach (GlobalAxis _axis in currentConfig.AllAxis)
            {
                SimConnectDefinitions.FlightSimAxis _iter = _axis.assignedAxis;
                if (_iter != null)
                {
                    if (_iter.SimulatorVariableName != null)
                        _iter.Unbind(Sim.Connect, _iter.attachedDefinition);
                    if (_iter.SimulatorEventName != null)
                        _iter.Unbind(Sim.Connect, _iter.attachedEvent);
                }
            }
            foreach (GlobalHotkey _button in currentConfig.AllButtons)
            {
                if (_button.downEvent != null)
                    _button.downEvent.Unbind(Sim.Connect);
                if (_button.upEvent != null)
                    _button.upEvent.Unbind(Sim.Connect);
            }
        }

        /// <summary>
        /// Same walk as Unbind, but calls UnHook on each binding. It is used when add and change
        /// dialogs close, before the active joysticks are rebuilt.
        /// </summary>
        private void UnHook()
        {
            if (currentConfig == null) return;

            foreach (GlobalAxis _axis in currentConfig.AllAxis)
            {
                SimConnectDefinitions.FlightSimAxis _iter = _axis.assignedAxis;
                if (_iter != null)
                {
                    if (_iter.SimulatorVariableName != null)
                        _iter.UnHook(Sim.Connect, _iter.attachedDefinition);
                    if (_iter.SimulatorEventName != null)
                        _iter.UnHook(Sim.Connect, _iter.attachedEvent);
                }
            }
            foreach (GlobalHotkey _button in currentConfig.AllButtons)
            {
                if (_button.downEvent != null)
                    _button.downEvent.UnHook(Sim.Connect);
                if (_button.upEvent != null)
                    _button.upEvent.UnHook(Sim.Connect);
            }
        }

        /// <summary>
        /// Re-orders the axis panel. Every child must be a JoystickAxisControl, because the cast
        /// throws InvalidCastException otherwise. The toggle button is hidden first and shown again
        /// only if some template control is found.
        /// </summary>
        private void SortAxisPanel()
        {
            // Hide leaf toggle button
            bToggleLinkedAxis.Visibility = Visibility.Hidden;

            // "+" means template-linked controls start collapsed, and "-" means they start
            // expanded, matching how they are shown below.
            if (profile.LinksClosedByDefault)
                tbToggleLinkAxis.Text = "+";
            else
                tbToggleLinkAxis.Text = "-";

            List<JoystickAxisControl> sortedCtrlList = new List<JoystickAxisControl>();

            foreach (UIElement uiControl in axisPanel.Children)
            {
                sortedCtrlList.Add((JoystickAxisControl)uiControl);
            }

            // The sort keys are, in order: non-template before template, then ascending
            // ControlLayer, then non-exclusive before layer-exclusive, then controls with an
            // ActionString before those without, then ActionString text. For example, same-layer
            // "Elevator" and "Aileron" come out as Aileron then Elevator, followed by a layer-1
            // control and then any template control.
            sortedCtrlList.Sort(delegate (JoystickAxisControl x, JoystickAxisControl y)
            {
                if (x.myDefinition.fromTemplate == y.myDefinition.fromTemplate)
                {
                    if (x.myDefinition.ControlLayer == y.myDefinition.ControlLayer)
                    {
                        if (x.myDefinition.LayerExclusive.Equals(y.myDefinition.LayerExclusive))
                        {
                            // Two null action strings compare equal. List.Sort is not stable, so
                            // the relative order of such ties can change from one sort to the
                            // next.
                            if (x.ActionString == null && y.ActionString == null)
                                return 0;
                            else if (x.ActionString != null && y.ActionString == null)
                                return -1;
                            else if (x.ActionString == null && y.ActionString != null)
                                return 1;
                            else
                                return x.ActionString.CompareTo(y.ActionString);
                        }
                        else
                        {
                            // Layer-exclusive controls sort after non-exclusive ones within the
                            // same layer.
                            if (x.myDefinition.LayerExclusive)
                                return 1;
                            else
                                return -1;
                        }
                    }
                    else
                        return x.myDefinition.ControlLayer.CompareTo(y.myDefinition.ControlLayer);
                }
                else
                {
                    // Template controls always go to the end, after every non-template control.
                    if (x.myDefinition.fromTemplate)
                        return 1;
                    else
                        return -1;
                }
            });

            // The panel is cleared and refilled in sorted order because WPF panels lay out
            // children in collection order.
            axisPanel.Children.Clear();

            foreach (JoystickAxisControl jxs in sortedCtrlList)
            {
                axisPanel.Children.Add(jxs);

                // Only template controls have their visibility set here, hidden when links are
                // closed by default. Other controls keep whatever visibility they already had.
                if (jxs.myDefinition.fromTemplate)
                {
                    if (bToggleLinkedAxis.Visibility == Visibility.Hidden)
                        bToggleLinkedAxis.Visibility = Visibility.Visible;

                    if (profile.LinksClosedByDefault)
                        jxs.Visibility = Visibility.Hidden;
                    else
                        jxs.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Applies exactly the same ordering and template visibility rules as SortAxisPanel, but to
        /// ButtonEventControl children. Any other child type makes the cast throw.
        /// </summary>
        private void SortButtonPanel()
        {
            // Hide leaf toggle button
            bToggleLinkedButtons.Visibility = Visibility.Hidden;

            if (profile.LinksClosedByDefault)
                tbToggleLinkButtons.Text = "+";
            else
                tbToggleLinkButtons.Text = "-";

            List<ButtonEventControl> sortedCtrlList = new List<ButtonEventControl>();

            foreach (UIElement uiControl in buttonPanel.Children)
            {
                sortedCtrlList.Add((ButtonEventControl)uiControl);
            }

            sortedCtrlList.Sort(delegate (ButtonEventControl x, ButtonEventControl y)
            {
                if (x.myDefinition.fromTemplate == y.myDefinition.fromTemplate)
                {
                    if (x.myDefinition.ControlLayer == y.myDefinition.ControlLayer)
                    {
                        if (x.myDefinition.LayerExclusive.Equals(y.myDefinition.LayerExclusive))
                        {
                            if (x.ActionString == null && y.ActionString == null)
                                return 0;
                            else if (x.ActionString != null && y.ActionString == null)
                                return -1;
                            else if (x.ActionString == null && y.ActionString != null)
                                return 1;
                            else
                                return x.ActionString.CompareTo(y.ActionString);
                        }
                        else
                        {
                            if (x.myDefinition.LayerExclusive)
                                return 1;
                            else
                                return -1;
                        }
                    }
                    else
                        return x.myDefinition.ControlLayer.CompareTo(y.myDefinition.ControlLayer);
                }
                else
                {
                    if (x.myDefinition.fromTemplate)
                        return 1;
                    else
                        return -1;
                }
            });

            this.buttonPanel.Children.Clear();

            foreach (ButtonEventControl jxs in sortedCtrlList)
            {
                this.buttonPanel.Children.Add(jxs);

                if (jxs.myDefinition.fromTemplate)
                {
                    if (bToggleLinkedButtons.Visibility == Visibility.Hidden)
                        bToggleLinkedButtons.Visibility = Visibility.Visible;

                    if (profile.LinksClosedByDefault)
                        jxs.Visibility = Visibility.Hidden;
                    else
                        jxs.Visibility = Visibility.Visible;
                }
            }
        }

        private void ButtonAutoMinimize_Click(object sender, RoutedEventArgs e)
        {
            profile.AutoMinimize = ButtonAutoMinimize.IsChecked;
        }

        private void BRemoveControllers_Click(object sender, RoutedEventArgs e)
        {
            AaoMessageBox.Show(this, "This feature has not been implemented yet", "AAO", MessageBoxButton.OK);
        }

        /// <summary>
        /// Disconnects from the simulator first if a connection object exists. It then opens the
        /// hardware dialog modally, passing it the joystick list and the MIDI input and output
        /// device lists.
        /// </summary>
        private void BManageDevices_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
                this.ButtonDisconnect_Click(null, null);
            HardwareChange win = new HardwareChange(allJoysticks, this.midiInputDevices, this.midiOutputDevices);
            win.Owner = this;
            win.ShowDialog();
        }
    }
}
