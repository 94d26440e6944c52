/*
 * Rebuilds the window's live input setup from the current configuration and then turns keyboard
 * hook messages into queued button events. InitActiveJoysticks first stops the timers and hooks
 * and empties every tracking list, panel, voice control and virtual-device claim. It then assigns
 * sequential hash codes, initializes each button through InitButton and each axis in place, and
 * matches the configuration against the detected devices in allJoysticks to build activeJoysticks.
 * Next it binds simulator variables and events, flags duplicate axis targets, adds panel controls
 * for unattached entries, and starts the timers again. KeyboardHook_OnKeyAction keeps activeKeys
 * up to date and asks KeypressCheck and KeyreleaseCheck to put DOWN or UP KeyboardEvents on
 * _InputEventQueue.
 */
using TormeLia.Helpers;
using Microsoft.CognitiveServices.Speech;
using NAudio.CoreAudioApi;
using NAudio.Midi;
using Newtonsoft.Json;
using SharpDX.DirectInput;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Initialization

        /// <summary>
        /// Can be called again at any time: everything built by an earlier call is torn down before
        /// rebuilding, so nothing is kept from the previous configuration. Both timers restart on
        /// each return path, whether or not a configuration is loaded.
        /// </summary>
        public void InitActiveJoysticks()
        {
            // The polling and processing timers stay stopped while the shared lists are cleared
            // and refilled, so neither of them sees a half-built state.
            joystickTimer.Stop();
            processingTimer.Stop();
            mouseHookRequired = false;

            // Both hooks are stopped and their handlers detached here. The button loop below
            // starts each one again only when a configuration entry needs it.
            MouseHook.Stop();

            MouseHook.OnMouseAction -= MouseHook_OnMouseAction;

            // The keyboard hook is started at most once per rebuild. This flag drops to false the
            // first time a keyboard button or keyboard combo is seen.
            bool registerKeyboardHook = true;
            bool voiceRecNeeded = false;

            KeyboardHook.Stop();

            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;

            keyboardAssignments.Clear();
            activeJoysticks.Clear();

            comboButtonCfgs.Clear();
            activeButtonCfgs.Clear();
            midiAxisCfgs.Clear();
            axisPanel.Children.Clear();
            buttonPanel.Children.Clear();
            tvButtons.Items.Clear();
            fastTurns.Clear();
            slowTurns.Clear();

            selectedAxis.Clear();
            selectedButtons.Clear();
            activeKeys.Clear();
            rockerModeEvents.Clear();
            voiceControls.Clear();

            // Voice recognition is shut down and the flag reset to on. InitButton switches it off
            // when the configuration holds a voice-on or voice-toggle button, and it restarts near
            // the end only if a voice control or a voice-recognition event exists.
            ShutDownVoiceRecognition();
            this.voiceRecognitionOn = true;

            // Virtual joystick devices taken by the previous configuration are released. Each one
            // that is still needed is initialized again as buttons and axes reference it.
            if (vJoystick != null)
            {
                vJoystick.ReleasevJoys();
            }

            if (currentConfig != null)
            {
                currentConfig.ResetAllLists();
            }

            // Both layers go back to the base layer, so a new configuration always starts in layer
            // 0 and the border display shows that.
            this.GlobalAxisLayer = 0;
            this.GlobalButtonLayer = 0;
            this.UpdateLayerBorders();

            foreach (var activeJoystick in activeJoysticks)
            {
                activeJoystick.initialized = false;
            }

            // Empties the input event queue, so events queued under the previous configuration are
            // not processed against the new one.
            AddAaoVariables();

            InputEvent state;
            while (_InputEventQueue.TryDequeue(out state)) { }

            // With no configuration loaded, nothing is bound or displayed. Only the tiller check
            // runs, and then polling resumes.
            if (currentConfig == null)
            {
                CheckForTiller();
                joystickTimer.Start();
                processingTimer.Start();
                return;
            }

            // The layer-0 entries are gathered here so that later passes can mark any of them that
            // a higher layer overrides.
            List<GlobalHotkey> layerZeroButtons = new List<GlobalHotkey>();
            List<GlobalAxis> layerZeroAxis = new List<GlobalAxis>();

            // Hash codes are handed out from one counter, starting at 1, across buttons, their
            // combos, axes, trigger hotkeys and axis combos, in that order. Example: button A with
            // a combo and then button B get A=1, combo=2, B=3, and the first axis continues at 4.
            this.controlsHashCode = 1;
            foreach (GlobalHotkey ghk in currentConfig.AllButtons)
            {
                ghk.SetHashcode(this.controlsHashCode++);
                //repair a bad config
                if (ghk.ControlLayer >= ControlLayerList.ControlLayers.Count)
                {
                    ghk.ControlLayer = 0;
                }

                // A layer-0 entry starts as non-exclusive. The binding passes later set
                // LayerExclusive again if a higher-layer entry has the same assignment.
                if (ghk.ControlLayer == 0)
                {
                    ghk.LayerExclusive = false;
                    layerZeroButtons.Add(ghk);
                }

                if (ghk.combinedKey != null)
                {
                    ghk.combinedKey.SetHashcode(this.controlsHashCode++);
                }

                // InitButton runs after the hash code is set. For DirectInput joystick buttons it
                // already creates or extends the matching ActiveJoystick, which the device pass
                // below depends on.
                InitButton(ghk);

                //register to Mouse Hook if re need mouse action for MIDI
                if (ghk.ButtonType == BUTTON_TYPE.MIDI && ghk.midiDeviceId == -9999)
                {
                    if (!mouseHookRequired)
                    {
                        mouseHookRequired = true;
                        MouseHook.Start();

                        MouseHook.OnMouseAction += MouseHook_OnMouseAction;
                    }
                }

                //register to Keyboard Hook if required
                if ((ghk.ButtonType == BUTTON_TYPE.KEYBOARD || (ghk.combinedKey != null && ghk.combinedKey.ButtonType == BUTTON_TYPE.KEYBOARD)) && registerKeyboardHook)
                {
                    registerKeyboardHook = false;

                    KeyboardHook.Start();

                    KeyboardHook.OnKeyAction += KeyboardHook_OnKeyAction;
                }

                //register for microphone is required
                if (ghk.downEvent != null && ghk.downEvent.SimulatorEventName != null &&
                    ghk.downEvent.SimulatorEventName.StartsWith("AAO_VOICEREC"))
                {
                    voiceRecNeeded = true;
                }

                // we have to register for vjoy if buttons are assigned to vjoy
                // hijacking buttons are not in the activeButtonCfg... 
                if (ghk.vButton != null && vJoystick != null)
                {
                    vJoystick.InitDevice(ghk.vButton.deviceId);
                }
            }

            // Runs after the whole button loop so that fastTurns is complete. Each slow-turn
            // button takes the timeout of the fast-turn button with the same AssignmentId, or 0
            // when there is no partner. Example: a slow turn whose id matches a fast turn with
            // timeoutMs 300 gets 300.
            foreach (GlobalHotkey ghk in this.slowTurns)
            {
                if (fastTurns.ContainsKey(ghk.AssignmentId))
                {
                    ghk.timeoutMs = this.fastTurns[ghk.AssignmentId].timeoutMs;
                }
                else
                {
                    ghk.timeoutMs = 0;
                }
            }

            foreach (GlobalAxis globalAxis in currentConfig.AllAxis)
            {
                globalAxis.SetHashcode(this.controlsHashCode++);
                // The axis value stack is reset before the axis is used, so no samples carry over
                // from an earlier configuration.
                globalAxis.InitializeValueStack();

                //repair a bad config
                if (globalAxis.ControlLayer >= ControlLayerList.ControlLayers.Count)
                {
                    globalAxis.ControlLayer = 0;
                }

                if (globalAxis.ControlLayer == 0)
                {
                    globalAxis.LayerExclusive = false;
                    layerZeroAxis.Add(globalAxis);
                }

                // MIDI axes are counted as attached without any device lookup. They get an active
                // panel control at once and go into midiAxisCfgs, not into an ActiveJoystick.
                if (globalAxis.AxisType == AXIS_TYPE.MIDI)
                {
                    globalAxis.deviceAttached = true;
                    globalAxis.myControl = new JoystickAxisControl(globalAxis, true);
                    globalAxis.myControl.OnSelect += MyAxisControl_OnSelect;
                    globalAxis.myControl.OnDeSelect += MyAxisControl_OnDeSelect;
                    globalAxis.myControl.MouseDoubleClick += MyAxisControl_MouseDoubleClick;
                    axisPanel.Children.Add(globalAxis.myControl);
                    midiAxisCfgs.Add(globalAxis);
                }

                // For a vJoy target, the axis range is read from the driver. The same local holds
                // the minimum first and then the maximum. If the device call throws, the exception
                // is swallowed and MinValue and MaxValue keep whatever values they had before.
                if (globalAxis.assignedAxis.vAxis != null && this.vJoystick != null)
                {
                    try
                    {
                        vJoystick.InitDevice(globalAxis.assignedAxis.vAxis.deviceId);
                        long axisMin = 0;
                        vJoystick.GetVJDAxisMin(globalAxis.assignedAxis.vAxis.deviceId, globalAxis.assignedAxis.vAxis.axis, ref axisMin);
                        globalAxis.assignedAxis.MinValue = axisMin;
                        vJoystick.GetVJDAxisMax(globalAxis.assignedAxis.vAxis.deviceId, globalAxis.assignedAxis.vAxis.axis, ref axisMin);
                        globalAxis.assignedAxis.MaxValue = axisMin;
                    }
                    catch
                    {
                        // maybe device not installed
                    }
                }

                // A stick axis gets the signed 16-bit range, -32768 to 32767. A trigger (slider)
                // gets 0 to 255.
                if (globalAxis.assignedAxis.vGEmAxis != null)
                {
                    if (globalAxis.assignedAxis.vGEmAxis.type == ViGEmSdk.VIGEM_AXIS_TYPE.AXIS)
                    {
                        globalAxis.assignedAxis.MinValue = short.MinValue;
                        globalAxis.assignedAxis.MaxValue = short.MaxValue;
                    }
                    else
                    {
                        globalAxis.assignedAxis.MinValue = byte.MinValue;
                        globalAxis.assignedAxis.MaxValue = byte.MaxValue;
                    }
                }

                // Trigger mode wraps the axis in a hidden hotkey whose down event is the axis's
                // own event name. It gets its own hash code, so it is sent like a button press
                // when the trigger fires.
                if (globalAxis.assignedAxis.TriggerMode)
                {
                    globalAxis.assignedAxis.triggerHotkey = new GlobalHotkey();
                    globalAxis.assignedAxis.triggerHotkey.SetHashcode(this.controlsHashCode++);
                    globalAxis.assignedAxis.triggerHotkey.downEvent = new SimConnectDefinitions.FlightSimEvent();
                    globalAxis.assignedAxis.triggerHotkey.downEvent.SimulatorEventName = globalAxis.assignedAxis.SimulatorEventName;
                    // NONE (repeat off) stores 0x4000 in repeat. Every other trigger repeat setting stores
                    // 0.
                    globalAxis.assignedAxis.triggerHotkey.repeat = globalAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.NONE ? HotkeyConstants.NOREPEAT : 0;
                    // Only the PROGRESSIVE setting turns on adaptive repeat. The repeat value and
                    // the frequency are set independently of it.
                    globalAxis.assignedAxis.triggerHotkey.adaptiveRepeat = globalAxis.assignedAxis.triggerRepeat == TRIGGER_REPEAT.PROGRESSIVE;
                    // SLOW, MEDIUM and FAST set repeatFrequency to 8, 4 and 1. PROGRESSIVE and
                    // NONE leave the default.
                    switch (globalAxis.assignedAxis.triggerRepeat)
                    {
                        case TRIGGER_REPEAT.SLOW:
                            globalAxis.assignedAxis.triggerHotkey.repeatFrequency = 8;
                            break;

                        case TRIGGER_REPEAT.MEDIUM:
                            globalAxis.assignedAxis.triggerHotkey.repeatFrequency = 4;
                            break;

                        case TRIGGER_REPEAT.FAST:
                            globalAxis.assignedAxis.triggerHotkey.repeatFrequency = 1;
                            break;
                    }
                    // When the axis targets a virtual key, its keys and modifiers are copied into
                    // the trigger hotkey's lists one by one. Its virtual joystick, ViGEm and mouse
                    // button targets are copied as well, so the trigger can drive the same
                    // outputs.
                    if (globalAxis.assignedAxis.HasVirtualKey())
                    {
                        globalAxis.assignedAxis.triggerHotkey.HasVirtualKey();
                        foreach (VirtualKey vk in globalAxis.assignedAxis.GetVirtualKeys())
                        {
                            globalAxis.assignedAxis.triggerHotkey.GetVirtualKeys().Add(vk);
                        }

                        foreach (VirtualKey vk in globalAxis.assignedAxis.GetVirtualModifiers())
                        {
                            globalAxis.assignedAxis.triggerHotkey.GetVirtualModifiers().Add(vk);
                        }

                        globalAxis.assignedAxis.triggerHotkey.vButton = globalAxis.assignedAxis.vButton;
                        globalAxis.assignedAxis.triggerHotkey.vGEmButton = globalAxis.assignedAxis.vGEmButton;
                        globalAxis.assignedAxis.triggerHotkey.vMouseButton = globalAxis.assignedAxis.vMouseButton;
                    }
                }
            }

            //now all buttons and axis are initialized, and if they use combined button we should already have the hashcode
            //assigned, so combined controls don't need to initialize the same way enough
            foreach (ActiveJoystick activeJoystick in allJoysticks)
            {
                try
                {
                    if (activeJoystick.joystick != null)
                    {
                        foreach (GlobalHotkey ghk in currentConfig.AllButtons)
                        {
                            // Combo keys on a DirectInput joystick join the ActiveJoystick already
                            // made for that GUID, if InitButton created one. Otherwise a new
                            // ActiveJoystick is made that holds only the combo.
                            if (ghk.combinedKey != null && ghk.combinedKey.ButtonType == BUTTON_TYPE.JOYSTICK && activeJoystick.joystick.Information.InstanceGuid.Equals(ghk.combinedKey.GetJoystickGuid()))
                            {
                                ghk.combinedKey.deviceAttached = true;
                                bool added = true;
                                foreach (ActiveJoystick comboJoy in activeJoysticks)
                                {
                                    if (comboJoy.joystick != null && comboJoy.joystick.Information.InstanceGuid.Equals(activeJoystick.joystick.Information.InstanceGuid))
                                    {
                                        comboJoy.AddComboButtonConfig(ghk.combinedKey);
                                        added = false;
                                        break;
                                    }
                                }
                                if (added)
                                {
                                    //companion hotkey but no button, we must init a new active joystick
                                    ActiveJoystick newActiveJoystick = new ActiveJoystick(activeJoystick.joystick);
                                    newActiveJoystick.AddComboButtonConfig(ghk.combinedKey);
                                    activeJoysticks.Add(newActiveJoystick);
                                }
                            }
                        }

                        foreach (GlobalAxis globalAxis in currentConfig.AllAxis)
                        {
                            // A joystick axis that matches this device is marked attached and gets
                            // an active panel control. It is then added to the existing
                            // ActiveJoystick for the GUID, or to a new one built around it.
                            if (globalAxis.AxisType == AXIS_TYPE.JOYSTICK && activeJoystick.joystick.Information.InstanceGuid.Equals(globalAxis.GetJoystickGuid()))
                            {
                                globalAxis.deviceAttached = true;
                                globalAxis.myControl = new JoystickAxisControl(globalAxis, true);
                                globalAxis.myControl.OnSelect += MyAxisControl_OnSelect;
                                globalAxis.myControl.OnDeSelect += MyAxisControl_OnDeSelect;
                                globalAxis.myControl.MouseDoubleClick += MyAxisControl_MouseDoubleClick;
                                axisPanel.Children.Add(globalAxis.myControl);
                                bool axisAdded = true;
                                foreach (ActiveJoystick activeAxisJoystick in activeJoysticks)
                                {
                                    if (activeAxisJoystick.joystick != null && activeAxisJoystick.joystick.Information.InstanceGuid.Equals(activeJoystick.joystick.Information.InstanceGuid))
                                    {
                                        activeAxisJoystick.AddAxisConfig(globalAxis);
                                        axisAdded = false;
                                        break;
                                    }
                                }
                                if (axisAdded)
                                {
                                    activeJoysticks.Add(new ActiveJoystick(activeJoystick.joystick, globalAxis));
                                }
                            }
                            // An axis combo key is checked for every axis, whatever the axis type,
                            // so a MIDI or keyboard axis can still have a joystick combo polled
                            // through this device.
                            if (globalAxis.combinedKey != null && activeJoystick.joystick.Information.InstanceGuid.Equals(globalAxis.combinedKey.GetJoystickGuid()))
                            {
                                globalAxis.combinedKey.deviceAttached = true;
                                var comboAssigned = true;
                                foreach (ActiveJoystick comboJoy in activeJoysticks)
                                {
                                    if (comboJoy.joystick != null && comboJoy.joystick.Information.InstanceGuid.Equals(activeJoystick.joystick.Information.InstanceGuid))
                                    {
                                        comboJoy.AddComboButtonConfig(globalAxis.combinedKey);
                                        comboAssigned = false;
                                        break;
                                    }
                                }
                                if (comboAssigned)
                                {
                                    //companion hotkey but no button, we must init a new active joystick
                                    ActiveJoystick newActiveJoystick = new ActiveJoystick(activeJoystick.joystick);
                                    newActiveJoystick.AddComboButtonConfig(globalAxis.combinedKey);
                                    activeJoysticks.Add(newActiveJoystick);
                                }
                            }
                        }
                    }
                    else if (activeJoystick.gamepad != null)
                    {
                        //Xbox Controller
                        foreach (GlobalHotkey ghk in currentConfig.AllButtons)
                        {
                            if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK)
                            {
                                if (activeJoystick.gamePadGuid.Equals(ghk.GetJoystickGuid()))
                                {
                                    ghk.deviceAttached = true;
                                    ghk.myControl = new ButtonEventControl(ghk, true);
                                    ghk.myControl.OnSelect += ButtonControl_OnSelect;
                                    ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                                    ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                                    buttonPanel.Children.Add(ghk.myControl);
                                    bool buttonAdded = true;
                                    foreach (ActiveJoystick activeButtonJoystick in activeJoysticks)
                                    {
                                        if (activeButtonJoystick.gamepad != null && activeButtonJoystick.gamePadGuid.Equals(activeJoystick.gamePadGuid))
                                        {
                                            activeButtonJoystick.AddButtonConfig(ghk);
                                            activeButtonJoystick.SortButtons();
                                            buttonAdded = false;
                                            break;
                                        }
                                    }

                                    if (buttonAdded)
                                    {
                                        activeJoysticks.Add(new ActiveJoystick(activeJoystick.gamepad, activeJoystick.gamePadGuid, ghk));
                                    }
                                }
                                // A gamepad combo key is only looked at inside the joystick-type
                                // check, so combos on masters of other button types are not
                                // matched to a gamepad here.
                                if (ghk.combinedKey != null && activeJoystick.gamePadGuid.Equals(ghk.combinedKey.GetJoystickGuid()))
                                {
                                    ghk.combinedKey.deviceAttached = true;
                                    var comboAssigned = true;
                                    foreach (ActiveJoystick comboJoy in activeJoysticks)
                                    {
                                        if (comboJoy.gamepad != null && comboJoy.gamePadGuid.Equals(activeJoystick.gamePadGuid))
                                        {
                                            comboJoy.AddComboButtonConfig(ghk.combinedKey);
                                            comboAssigned = false;
                                            break;
                                        }
                                    }
                                    if (comboAssigned)
                                    {
                                        //companion hotkey but no button, we must init a new active joystick
                                        ActiveJoystick newActiveJoystick = new ActiveJoystick(activeJoystick.gamepad, activeJoystick.gamePadGuid);
                                        newActiveJoystick.AddComboButtonConfig(ghk.combinedKey);
                                        activeJoysticks.Add(newActiveJoystick);
                                    }
                                }
                            }
                        }
                        // Same axis and combo matching as the DirectInput branch, but keyed by
                        // gamePadGuid, and new entries use the gamepad constructor.
                        foreach (GlobalAxis globalAxis in currentConfig.AllAxis)
                        {
                            if (globalAxis.AxisType == AXIS_TYPE.JOYSTICK && activeJoystick.gamePadGuid.Equals(globalAxis.GetJoystickGuid()))
                            {
                                globalAxis.deviceAttached = true;
                                globalAxis.myControl = new JoystickAxisControl(globalAxis, true);
                                globalAxis.myControl.OnSelect += MyAxisControl_OnSelect;
                                globalAxis.myControl.OnDeSelect += MyAxisControl_OnDeSelect;
                                globalAxis.myControl.MouseDoubleClick += MyAxisControl_MouseDoubleClick;
                                axisPanel.Children.Add(globalAxis.myControl);
                                var axisAdded = true;
                                foreach (ActiveJoystick activeAxisJoystick in activeJoysticks)
                                {
                                    if (activeAxisJoystick.gamePadGuid.Equals(activeJoystick.gamePadGuid))
                                    {
                                        activeAxisJoystick.AddAxisConfig(globalAxis);
                                        axisAdded = false;
                                        break;
                                    }
                                }
                                if (axisAdded)
                                {
                                    activeJoysticks.Add(new ActiveJoystick(activeJoystick.gamepad, activeJoystick.gamePadGuid, globalAxis));
                                }
                            }
                            if (globalAxis.combinedKey != null && activeJoystick.gamePadGuid.Equals(globalAxis.combinedKey.GetJoystickGuid()))
                            {
                                globalAxis.combinedKey.deviceAttached = true;
                                var comboAssigned = true;
                                foreach (ActiveJoystick comboJoy in activeJoysticks)
                                {
                                    if (comboJoy.gamePadGuid.Equals(activeJoystick.gamePadGuid))
                                    {
                                        comboJoy.AddComboButtonConfig(globalAxis.combinedKey);
                                        comboAssigned = false;
                                        break;
                                    }
                                }
                                if (comboAssigned)
                                {
                                    if (comboAssigned)
                                    {
                                        //companion hotkey but no button, we must init a new active joystick
                                        ActiveJoystick newActiveJoystick = new ActiveJoystick(activeJoystick.gamepad, activeJoystick.gamePadGuid);
                                        newActiveJoystick.AddComboButtonConfig(globalAxis.combinedKey);
                                        activeJoysticks.Add(newActiveJoystick);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    profile.logIt("InitActiveJoysticks Error " + ex.Message);
                }
            }

            //name duplication check
            Dictionary<string, List<SimConnectDefinitions.FlightSimAxis>> duplicationCheck = new Dictionary<string, List<SimConnectDefinitions.FlightSimAxis>>();

            foreach (GlobalAxis globalAxis in currentConfig.AllAxis)
            {
                // Axis combo keys get their hash codes only in this pass, after the device loop
                // has already used them. Keyboard combos are registered here, and each
                // AssignmentId appears in comboButtonCfgs only once.
                if (globalAxis.combinedKey != null)
                {
                    globalAxis.combinedKey.SetHashcode(this.controlsHashCode++);
                    globalAxis.combinedKey.deviceAttached = true;
                    if (globalAxis.combinedKey.ButtonType == BUTTON_TYPE.KEYBOARD)
                    {
                        globalAxis.combinedKey.Register();
                    }
                    var comboKeyfound = false;
                    foreach (GlobalHotkey comboAssignment in comboButtonCfgs)
                    {
                        if (comboAssignment.AssignmentId == globalAxis.combinedKey.AssignmentId)
                        {
                            comboKeyfound = true;
                            break;
                        }
                    }
                    if (!comboKeyfound)
                    {
                        comboButtonCfgs.Add(globalAxis.combinedKey);
                    }
                }
                if (globalAxis.deviceAttached)
                {
                    //All axis/variables must bind their Events/variables
                    SimConnectDefinitions.FlightSimAxis assignedVariable = globalAxis.assignedAxis;
                    if (assignedVariable != null)
                    {
                        // The duplicate flag is cleared before this axis is counted, so only the
                        // flagging loop below can set it again.
                        assignedVariable.duplicateAssignment = false;
                        //Bind Variables
                        if (assignedVariable.SimulatorVariableName != null)
                        {
                            // Each bound variable takes the next definition id and each bound
                            // event the next event id. The counters keep growing for every binding
                            // across the whole rebuild.
                            assignedVariable.Bind(Sim, this.currentDef++);
                            if (!duplicationCheck.ContainsKey(assignedVariable.DuplicationKey))
                            {
                                duplicationCheck.Add(assignedVariable.DuplicationKey, new List<SimConnectDefinitions.FlightSimAxis>());
                            }
                            duplicationCheck[assignedVariable.DuplicationKey].Add(assignedVariable);
                        }
                        if (assignedVariable.SimulatorEventName != null)
                        {
                            //Custom scripts don't need to be binded
                            if (!profile.IsScript(assignedVariable.SimulatorEventName))
                            {
                                assignedVariable.Bind(Sim, this.currentEvent++);
                            }
                            if (!duplicationCheck.ContainsKey(assignedVariable.DuplicationKey))
                            {
                                duplicationCheck.Add(assignedVariable.DuplicationKey, new List<SimConnectDefinitions.FlightSimAxis>());
                            }
                            duplicationCheck[assignedVariable.DuplicationKey].Add(assignedVariable);
                        }
                        // A higher-layer axis with the same assignment as a layer-0 axis makes
                        // that layer-0 axis exclusive, and LayerChange refreshes its control so
                        // the override shows.
                        if (globalAxis.ControlLayer != 0)
                        {
                            //if this button assignment is exclusive to this layer
                            //Check if there are other assignments in layer 0. If so set them as exclusive to set the proper visual clue
                            foreach (GlobalAxis myGlobalAxis in layerZeroAxis)
                            {
                                if (myGlobalAxis.AssignmentEquals(globalAxis))
                                {
                                    myGlobalAxis.LayerExclusive = true;
                                    myGlobalAxis.myControl.LayerChange();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An axis with no attached device still gets a panel control, built with
                    // false, so it stays listed and can be opened with a double-click.
                    globalAxis.myControl = new JoystickAxisControl(globalAxis, false);
                    globalAxis.myControl.MouseDoubleClick += MyAxisControl_MouseDoubleClick;
                    globalAxis.myControl.OnSelect += MyAxisControl_OnSelect;
                    globalAxis.myControl.OnDeSelect += MyAxisControl_OnDeSelect;
                    axisPanel.Children.Add(globalAxis.myControl);
                }
            }

            //flag the duplicated axis assignments
            foreach (string duplicationKey in duplicationCheck.Keys)
            {
                if (duplicationCheck[duplicationKey].Count > 1)
                {
                    foreach (SimConnectDefinitions.FlightSimAxis flightSimAxis in duplicationCheck[duplicationKey])
                    {
                        flightSimAxis.duplicateAssignment = true;
                    }
                }
            }

            //Cleanup Buttons not attached
            foreach (GlobalHotkey ghk in currentConfig.AllButtons)
            {
                // Buttons that did not attach in InitButton or in the gamepad pass are not bound.
                // They only get a panel control built with false in the else branch.
                if (ghk.deviceAttached)
                {
                    //All buttons must bind their Events
                    if (ghk.downEvent != null && ghk.downEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.SINGLE)
                    {
                        ghk.downEvent.Bind(Sim, this.currentEvent++);
                    }
                    if (ghk.upEvent != null && ghk.upEvent.type == SimConnectDefinitions.FS_EVENT_TYPE.SINGLE)
                    {
                        ghk.upEvent.Bind(Sim, this.currentEvent++);
                    }
                    if (ghk.ControlLayer != 0)
                    {
                        //if this button assignment is exclusive to this layer
                        //Check if there are other assignments in layer 0. If so set them as exclusive to set the proper visual clue

                        foreach (GlobalHotkey layeredHotkey in layerZeroButtons)
                        {
                            if (layeredHotkey.AssignmentEquals(ghk))
                            {
                                layeredHotkey.LayerExclusive = true;
                                layeredHotkey.myControl.LayerChange();
                            }
                        }
                    }
                }
                else
                {
                    ghk.myControl = new ButtonEventControl(ghk, false);
                    ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                    ghk.myControl.OnSelect += ButtonControl_OnSelect;
                    ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                    buttonPanel.Children.Add(ghk.myControl);
                }
            }

            // Voice recognition starts when there is at least one VOICE button or a
            // voice-recognition down event.
            if ((this.voiceControls.Count > 0) | voiceRecNeeded)
            {
                StartVoiceRecognition();
            }

            // The panels are sorted only after all controls are added. If the profile prefers tree
            // view, the click handlers are called with null arguments to switch the views.
            SortAxisPanel();
            SortButtonPanel();

            if (profile.ButtonPanelTreeViewMode)
            {
                bTreePanels_Click(null, null);
            }
            if (profile.AxisPanelTreeViewMode)
            {
                bTreeAxisPanels_Click(null, null);
            }

            // Runs the tiller check again and restarts both timers now that the rebuild is
            // complete.
            CheckForTiller();
            joystickTimer.Start();
            processingTimer.Start();
        } //InitActiveJoysticks

        /// <summary>
        /// Keeps activeKeys as the set of keys held down right now. A key-down for a key that is
        /// already held (auto-repeat) is ignored, so KeypressCheck runs once per new key. Any other
        /// message for a held key counts as a release; the release check runs while the key is
        /// still in the set, and the key is removed afterwards.
        /// </summary>
        private void KeyboardHook_OnKeyAction(KeyArgs _args)
        {
            if (_args.type == KeyboardMessages.WM_KEYDOWN)
            {
                if (!this.activeKeys.Contains(_args.key))
                {
                    this.activeKeys.Add(_args.key);
                    KeypressCheck();
                }
            }
            else if (this.activeKeys.Contains(_args.key))
            {
                KeyreleaseCheck(_args.key);
                this.activeKeys.Remove(_args.key);
            }
        }

        /// <summary>
        /// Called after each new key is added to activeKeys. A combo hotkey is queued as DOWN only
        /// if its AssignmentId is not in pressedComboHotkeys. A simple hotkey is queued each time
        /// IsAssignedKeys matches the current held set. Events carry KeyHashCode and are processed
        /// later, off the hook callback.
        /// </summary>
        private void KeypressCheck()
        {
            if (currentConfig == null)
            {
                return;
            }

            foreach (GlobalHotkey combinedHotkey in this.comboButtonCfgs)
            {
                if (combinedHotkey.IsAssignedKeys(this.activeKeys) && !this.pressedComboHotkeys.Contains(combinedHotkey.AssignmentId))
                {
                    _InputEventQueue.Enqueue(new KeyboardEvent(combinedHotkey.KeyHashCode, BUTTON_ACTION.DOWN));
                }
            }

            foreach (GlobalHotkey simpleHotkey in this.keyboardAssignments)
            {
                if (simpleHotkey.IsAssignedKeys(this.activeKeys))
                {
                    _InputEventQueue.Enqueue(new KeyboardEvent(simpleHotkey.KeyHashCode, BUTTON_ACTION.DOWN));
                }
            }
        }

        /// <summary>
        /// Queues UP for every combo and simple hotkey whose assignment includes the released key.
        /// This happens without checking whether a DOWN was queued for it, so the consumer of the
        /// queue has to handle an UP with no matching DOWN.
        /// </summary>
        private void KeyreleaseCheck(uint checkKey)
        {
            if (this.currentConfig == null)
            {
                return;
            }
            foreach (GlobalHotkey combinedHotkey in this.comboButtonCfgs)
            {
                if (combinedHotkey.ContainsAssignedKey(checkKey))
                {
                    _InputEventQueue.Enqueue(new KeyboardEvent(combinedHotkey.KeyHashCode, BUTTON_ACTION.UP));
                }
            }

            foreach (GlobalHotkey simpleHotkey in this.keyboardAssignments)
            {
                if (simpleHotkey.ContainsAssignedKey(checkKey))
                {
                    _InputEventQueue.Enqueue(new KeyboardEvent(simpleHotkey.KeyHashCode, BUTTON_ACTION.UP));
                }
            }
        }

        /// <summary>
        /// Wires one configured button. It is added to activeButtonCfgs before anything else, so it
        /// stays there even if a later step throws. Keyboard, MIDI and voice buttons count as
        /// attached right away. A joystick button attaches only when a detected DirectInput device
        /// has a matching GUID.
        /// </summary>
        private void InitButton(GlobalHotkey ghk)
        {
            try
            {
                this.activeButtonCfgs.Add(ghk);

                if (ghk.downEvent != null && ghk.downEvent.IsAaoVirtualEvent)
                {
                    //Make sure voice recognition changes with this config
                    if (ghk.downEvent.SimulatorEventName.Equals(SimConnectDefinitions.AAO_VIRTUAL_EVENT.AAO_VOICEREC_ON.ToString())
                        || ghk.downEvent.SimulatorEventName.Equals(SimConnectDefinitions.AAO_VIRTUAL_EVENT.AAO_VOICEREC_TOGGLE.ToString()))
                    {
                        // A configuration that can switch voice recognition on leaves it off at
                        // the start, so the button controls when it starts.
                        this.voiceRecognitionOn = false;
                    }
                }

                if (ghk.ButtonType == BUTTON_TYPE.KEYBOARD)
                {
                    this.keyboardAssignments.Add(ghk);

                    ghk.deviceAttached = true;
                    ghk.Register();
                    ghk.myControl = new ButtonEventControl(ghk, true);
                    ghk.myControl.OnSelect += ButtonControl_OnSelect;
                    ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                    ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                    buttonPanel.Children.Add(ghk.myControl);
                }

                if (ghk.ButtonType == BUTTON_TYPE.MIDI)
                {
                    ghk.deviceAttached = true;
                    ghk.myControl = new ButtonEventControl(ghk, true);
                    ghk.myControl.OnSelect += ButtonControl_OnSelect;
                    ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                    ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                    buttonPanel.Children.Add(ghk.myControl);
                    // Rocker-mode MIDI buttons record their MidiId once in rockerModeEvents. The
                    // event is built with value 0 only to get that id. The pending MIDI event list
                    // is then cleared.
                    if (ghk.rockerMode)
                    {
                        MidiEvent thisEvent = new MidiEvent(ghk.midiDeviceId, ghk.midiChannel, ghk.midiEvent, 0);
                        if (!rockerModeEvents.Contains(thisEvent.MidiId))
                        {
                            rockerModeEvents.Add(thisEvent.MidiId);
                        }
                        midiEventList.Clear();
                    }
                }

                if (ghk.ButtonType == BUTTON_TYPE.VOICE)
                {
                    this.voiceControls.Add(ghk);
                    ghk.deviceAttached = true;
                    ghk.myControl = new ButtonEventControl(ghk, true);
                    ghk.myControl.OnSelect += ButtonControl_OnSelect;
                    ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                    ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                    buttonPanel.Children.Add(ghk.myControl);
                }

                if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK)
                {
                    //This is the master button with joystick as the primary action
                    foreach (ActiveJoystick activeJoystick in allJoysticks)
                    {
                        if (activeJoystick.joystick != null && activeJoystick.joystick.Information.InstanceGuid.Equals(ghk.GetJoystickGuid()))
                        {
                            ghk.deviceAttached = true;
                            ghk.myControl = new ButtonEventControl(ghk, true);
                            ghk.myControl.OnSelect += ButtonControl_OnSelect;
                            ghk.myControl.OnDeSelect += ButtonControl_OnDeSelect;
                            ghk.myControl.MouseDoubleClick += ButtonControl_MouseDoubleClick;
                            buttonPanel.Children.Add(ghk.myControl);
                            var added = true;
                            foreach (ActiveJoystick joystick in activeJoysticks)
                            {
                                if (joystick.joystick != null && activeJoystick.joystick != null && joystick.joystick.Information.InstanceGuid.Equals(activeJoystick.joystick.Information.InstanceGuid))
                                {
                                    joystick.AddButtonConfig(ghk);
                                    joystick.SortButtons();

                                    added = false;
                                    break;
                                }
                            }
                            if (!added)
                            {
                                break;
                            }
                            activeJoysticks.Add(new ActiveJoystick(activeJoystick.joystick, ghk));
                            break;
                        }
                    }
                }

                // The combo keeps a back-reference to its master. It is added to comboButtonCfgs
                // only if no entry there has the same AssignmentId, so masters sharing one combo
                // assignment share one entry.
                if (ghk.combinedKey != null)
                {
                    //Help speed up polling during joystick events
                    ghk.combinedKey.masterHotkey = ghk;
                    var keyfound = false;
                    foreach (GlobalHotkey comboButton in this.comboButtonCfgs)
                    {
                        if (comboButton.AssignmentId == ghk.combinedKey.AssignmentId)
                        {
                            keyfound = true;
                            break;
                        }
                    }
                    if (!keyfound)
                    {
                        this.comboButtonCfgs.Add(ghk.combinedKey);
                    }
                }

                // Fast-turn buttons are keyed by AssignmentId. On a duplicate, only the first one
                // is kept and the duplicate is logged. Every other button becomes a slow turn,
                // which later takes its timeout from the fast turn with the same id.
                if (ghk.fastTurn)
                {
                    if (fastTurns.ContainsKey(ghk.AssignmentId))
                    {
                        profile.logIt("Duplicate fast turn assignment: " + ghk.Action);
                    }
                    else
                    {
                        fastTurns.Add(ghk.AssignmentId, ghk);
                    }
                }
                else
                {
                    slowTurns.Add(ghk);
                }
            }
            catch (Exception Exc)
            {
                // Logs the error and returns, so one bad button does not stop the rest of the
                // configuration from loading.
                profile.logIt("Exception when assigning button <" + ghk.Assigned + "> " + Exc.Message);
            }
        } //InitButton

        #endregion Initialization

        /// <summary>
        /// Opens the change dialog for the clicked button control. Nothing happens for
        /// configurations loaded from a master, or for a double-click within the 16 pixels at the
        /// control's left edge.
        /// </summary>
        private void ButtonControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition((IInputElement)sender);
            if (currentConfig.loadFromMaster || point.X < 16d)
            {
                return;
            }

            //Stop us from receiving the variables of the button we are changing
            Unbind();
            this.changingButton = ((ButtonEventControl)sender).myDefinition;
            // The mouse hook handler is detached and both timers are stopped before the modal
            // ShowDialog call. While the dialog is open, no hook or timer-driven input processing
            // runs.
            MouseHook.OnMouseAction -= MouseHook_OnMouseAction;
            ChangeButton changeWindow = new ChangeButton(allJoysticks, midiInputDevices, changingButton);
            changeWindow.Closed += ChangeWindow_Closed;
            changeWindow.OnButtonChange += ButtonWindow_OnButtonChange;
            changeWindow.Owner = this;
            joystickTimer.Stop();
            processingTimer.Stop();
            changeWindow.ShowDialog();
        }
    }
}
