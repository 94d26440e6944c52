/*
 * Handles the simulator's SimConnect callbacks and the window's connect, force-connect, disconnect
 * and close buttons, and keeps the cached local variables that scripts and the MFD map read.
 * System-state, filename and plain events update shared flags such as airFile, SimulationRunning,
 * ViewReady and simpaused. Once enough of them say an aircraft is loaded and visible, they ask
 * SimConnect for AC_DATA on the user aircraft every second. Event IDs 1000–4999 are treated as
 * button presses and releases and matched against the loaded configuration. A disconnect stops
 * every subsystem, unbinds what was bound, disposes the connection and clears all per-session
 * state so a new connection starts empty.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;
using TormeLia.vJoySdk;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Web.WebView2.Wpf;
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.Xbox360;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SharpDX.DirectInput;
using SharpDX.XInput;

namespace TormeLia
{
    public partial class MainWindow : Window
    {
        #region Simulator Events
        /// <summary>
        /// Routes replies to system-state requests by request ID. SYSTEM_STATE carries the loaded
        /// aircraft file path and may start the AC_DATA stream. FLIGHTPLAN_ACTIVE carries a flight
        /// plan path, which is loaded if the file exists.
        /// </summary>
        private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            switch ((DATA_REQUESTS)recEvent.dwRequestID)
            {
                case DATA_REQUESTS.SYSTEM_STATE:
                    // airFile is overwritten even with an empty string; the other handlers treat
                    // null or empty as "no aircraft" and then request nothing.
                    airFile = recEvent.szString;
                    if (Definitions.TrackStartup)
                    {
                        profile.StartupLog("System State " + recEvent.szString);
                    }
                    if (airFile != null && airFile.Length > 0)
                    {
                        // In forced mode only a non-empty airFile is needed; the readiness checks
                        // of the branch below are skipped.
                        if (profile.ForceConnect)
                        {
                            if (Definitions.TrackStartup)
                            {
                                profile.StartupLog("SYSTEM_STATE forced call AC data");
                            }
                            // SIMCONNECT_PERIOD.SECOND makes the simulator send the AC_DATA
                            // definition for the user aircraft once per second under
                            // REQUEST_AC_DATA, until that request is changed.
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        }
                        else if (currentConfig == null && PositionInitialized && SimulationRunning && PosInitCounter != 1)
                        {
                            if (Definitions.TrackStartup)
                            {
                                profile.StartupLog("SYSTEM_STATE called AC data");
                            }
                            // Reached only when no configuration is loaded yet,
                            // PositionInitialized and SimulationRunning are both true, and
                            // PosInitCounter is anything other than 1.
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        }
                    }
                    break;
                case DATA_REQUESTS.FLIGHTPLAN_ACTIVE:
                    // Any exception while checking or parsing the plan is swallowed. currentPlan
                    // and the button keep their previous state.
                    try
                    {
                        if (System.IO.File.Exists(recEvent.szString)) // a flightplan is active
                        {
                            currentPlan = new FlightPlan(recEvent.szString); // process the new flight plan
                            bFlightPlan.IsEnabled = true;
                        }
                    }
                    catch
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles events that carry a file name. AIRCRAFT_LOADED records the aircraft file and may
        /// start the AC_DATA stream. FLIGHT_PLAN_ACTIVATED loads the named plan file in the same
        /// way as the system-state handler.
        /// </summary>
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            switch (recEvent.uEventID)
            {
                case (uint)EVENTS.AIRCRAFT_LOADED:
                    if (Definitions.TrackStartup)
                    {
                        profile.StartupLog("AIRCRAFTLOAD " + recEvent.szFileName);
                    }
                    airFile = recEvent.szFileName;
                    // Unlike the system-state handler, neither branch here checks whether a
                    // configuration is already loaded. Without forced mode, both ViewReady and
                    // SimulationRunning must be true.
                    if (profile.ForceConnect && airFile != null && airFile.Length > 0)
                    {
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("AIRCRAFTLOAD forced call AC data");
                        }
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, 
                            SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);;
                    }
                    else if (ViewReady && SimulationRunning && airFile != null && airFile.Length > 0)
                    {
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("AIRCRAFTLOAD called AC data");
                        }
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                    }
                    break;
                case (uint)EVENTS.FLIGHT_PLAN_ACTIVATED:
                    // A missing file or a failure while building the FlightPlan leaves the current
                    // plan untouched.
                    try
                    {
                        if (System.IO.File.Exists(recEvent.szFileName)) // a flightplan is active or a flightplan has been loaded
                        {
                            currentPlan = new FlightPlan(recEvent.szFileName); // process the new flight plan
                            bFlightPlan.IsEnabled = true;
                        }
                    }
                    catch
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Event IDs 1000–4999 inclusive are button events, looked up in currentConfig.AllButtons;
        /// all other IDs go through the switch below. An ID in that range with no loaded
        /// configuration or no matching button is ignored.
        /// </summary>
        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            if (recEvent.uEventID >= 1000 && recEvent.uEventID <= 4999)
            {
                if (currentConfig != null)
                {
                    foreach (GlobalHotkey ghk in currentConfig.AllButtons)
                    {
                        // The first button whose downEv matches handles the event, and the return
                        // stops the search.
                        if (recEvent.uEventID == (uint)ghk.downEv)
                        {
                            // An ID already in activeDownEvents means the button is still held. It
                            // fires again only when ghk.RepeatNow is set, and then adaptiveMult
                            // times: with adaptiveMult 3, the down action and any virtual keys are
                            // sent three times. A value of 0 or less sends nothing.
                            if (activeDownEvents.Contains(recEvent.uEventID))
                            {
                                if (ghk.RepeatNow)
                                {
                                    for (int i = 0; i < ghk.adaptiveMult; i++)
                                    {
                                        CallKeyAction(ghk.downEvent);
                                        if (ghk.HasVirtualKey())
                                        {
                                            SendVirtualKeys(ghk);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // First press: the button is marked clicked and its down action
                                // fires once. The down ID and its matching up ID are then appended
                                // at the same index of two parallel lists.
                                ghk.Clicked(WindowState, profile.FindButton);
                                CallKeyAction(ghk.downEvent);
                                activeDownEvents.Add(recEvent.uEventID);
                                pendingUpEvents.Add((uint)ghk.upEv);
                            }
                            return;
                        }
                        else if (recEvent.uEventID == (uint)ghk.upEv)
                        {
                            if (Definitions.TrackControls)
                            {
                                Console.WriteLine("Button up (uint)ghk.upEv " + ghk.Assigned + " " + (ghk.upEvent == null ? "null" : ghk.upEvent.SimulatorEventName));
                            }

                            // The release is stamped with the current DateTime tick count.
                            ghk.Released(WindowState, DateTime.Now.Ticks, profile.FindButton);
                            CallKeyAction(ghk.upEvent);
                            // The up action fires even when no matching press was recorded. Only
                            // the bookkeeping below depends on a recorded press.
                            if (pendingUpEvents.Contains(recEvent.uEventID))
                            {
                                // The same index is removed from both lists to keep them paired.
                                // Example: down 1005 and up 1006 stored at index 2; when 1006
                                // arrives, index 2 is removed from both activeDownEvents and
                                // pendingUpEvents.
                                int index = pendingUpEvents.IndexOf(recEvent.uEventID);
                                activeDownEvents.RemoveAt(index);
                                pendingUpEvents.RemoveAt(index);
                            }
                            return;
                        }
                    }
                }
            }
            else
            {
                switch (recEvent.uEventID)
                {
                    // dwData is copied into the cached (L:PauseState), which is created if
                    // missing. simpaused is true only for exactly 1; any other value counts as
                    // running.
                    case (uint)EVENTS.PAUSE_EX1:
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("PAUSE " + recEvent.dwData.ToString());
                        }
                        uint pausestate = recEvent.dwData;
                        LVarValue tvalue;
                        // The concatenation yields "(L:PauseState)", the same key AddAaoVariables
                        // seeds.
                        if (!SimVarCache.LocalVariables.TryGetValue("(L:" + "PauseState" + ")", out tvalue))
                        {
                            tvalue = new LVarValue(pausestate);
                            SimVarCache.LocalVariables.Add("(L:" + "PauseState" + ")", tvalue);
                        }
                        else
                        {
                            tvalue.dVal = pausestate;
                        }
                        if (pausestate == 1) // 1 means paused	
                        {
                            simpaused = true;
                        }
                        else
                        {
                            simpaused = false;
                        }
                        break;
                    case (uint)EVENTS.SIMSTART:
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("SIMSTART " + recEvent.dwData.ToString());
                        }
                        break;
                    case (uint)EVENTS.SIMSTOP:
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("SIMSTOP " + recEvent.dwData.ToString());
                        }
                        break;
                    // dwData is stored raw in (L:SimState). A value of 0 clears SimulationRunning;
                    // any other value sets it and may start the AC_DATA stream.
                    case (uint)EVENTS.SIM: // receives 0 on quit, 1  on start and regular sim "pauses" and 1 on return
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("SIM " + recEvent.dwData.ToString());
                        }
                        LVarValue ts;
                        if (!SimVarCache.LocalVariables.TryGetValue("(L:" + "SimState" + ")", out ts))
                        {
                            ts = new LVarValue(recEvent.dwData);
                            SimVarCache.LocalVariables.Add("(L:" + "SimState" + ")", ts);
                        }
                        else
                        {
                            ts.dVal = recEvent.dwData;
                        }
                        if (recEvent.dwData == 0)
                        {
                            this.SimulationRunning = false;
                            // The profile is unloaded only once both SimulationRunning and
                            // ViewReady are false. The VIEW case mirrors this, so whichever of the
                            // two drops second triggers the unload.
                            if (currentConfig != null && !ViewReady)
                            {
                                UnloadProfile();
                            }
                        }
                        else
                        {
                            this.SimulationRunning = true;
                            // Mirrors the VIEW case: whichever of "sim running" or "view ready"
                            // arrives second, with no configuration loaded and a known aircraft
                            // file, starts the AC_DATA request.
                            if (currentConfig == null && this.ViewReady && airFile != null && airFile.Length > 0)
                            {
                                if (Definitions.TrackStartup)
                                {
                                    profile.StartupLog("SIM called AC data");
                                }
                                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                        SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                            }
                        }
                        break;
                    case (uint)EVENTS.VIEW: // receives 0 when view is gone, 1 when view restored
                        if (Definitions.TrackStartup)
                        {
                            profile.StartupLog("View " + recEvent.dwData.ToString());
                        }
                        // A value of 0 means the view is gone; any other value marks it ready.
                        if (recEvent.dwData == 0)
                        {
                            this.ViewReady = false;
                            if (currentConfig != null && !SimulationRunning)
                            {
                                UnloadProfile();
                            }
                        }
                        else
                        {
                            this.ViewReady = true;
                            // The same conditions as in the SIM case, so either event order leads
                            // to one check that can request AC_DATA.
                            if (currentConfig == null && ViewReady && SimulationRunning && airFile != null && airFile.Length > 0)
                            {
                                profile.StartupLog("View called AC data");
                                if (Definitions.TrackStartup)
                                {
                                    profile.StartupLog("View called AC data");
                                }
                                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                        SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                            }
                        }
                        break;
                    // Zooms in by halving MapZoom while it is above 10. From the default 80:
                    // 80→40→20→10, after which it stays at 10. The result is written into the key
                    // seeded by AddAaoVariables.
                    case (uint)EVENTS.AORMFDANGLE_START:
                        if (currentPlan != null)
                        {
                            if (currentPlan.MapZoom > 10) currentPlan.MapZoom /= 2;
                            SimVarCache.LocalVariables["(L:AaoMfdRouteZoom)"].dVal = currentPlan.MapZoom;
                        }
                        break;
                    case (uint)EVENTS.AORMFDANGLE_STOP:
                        if (currentPlan != null)
                        {
                            // Zooms out by doubling MapZoom while it is below 320: 80→160→320,
                            // then it stays at 320.
                            if (currentPlan.MapZoom < 320) currentPlan.MapZoom *= 2;
                            SimVarCache.LocalVariables["(L:AaoMfdRouteZoom)"].dVal = currentPlan.MapZoom;
                        }
                        break;
                    // Menu and back both flip (L:AaoMfdPage) with 1 − value, so 0 becomes 1 and 1
                    // becomes 0. This happens only while a flight plan is loaded.
                    case (uint)EVENTS.AORMFDMENU:
                    case (uint)EVENTS.AORMFDBACK:
                        if (currentPlan != null)
                        {
                            double mval = SimVarCache.LocalVariables["(L:AaoMfdPage)"].dVal;
                            SimVarCache.LocalVariables["(L:AaoMfdPage)"].dVal = 1.0 - mval;
                        }
                        break;
                    // Each map layer flag toggles between 0 and 1 by subtracting it from 1. Unlike
                    // the page switch, this does not require a flight plan.
                    case (uint)EVENTS.AORMFDAIRPORT:
                        SimVarCache.LocalVariables["(L:AaoMfdShowApts)"].dVal = 1.0 - SimVarCache.LocalVariables["(L:AaoMfdShowApts)"].dVal;
                        break;
                    case (uint)EVENTS.AORMFDVOR:
                        SimVarCache.LocalVariables["(L:AaoMfdShowVors)"].dVal = 1.0 - SimVarCache.LocalVariables["(L:AaoMfdShowVors)"].dVal;
                        break;
                    case (uint)EVENTS.AORMFDNDB:
                        SimVarCache.LocalVariables["(L:AaoMfdShowNdbs)"].dVal = 1.0 - SimVarCache.LocalVariables["(L:AaoMfdShowNdbs)"].dVal;
                        break;
                    case (uint)EVENTS.AORMFDWAYPOINT:
                        SimVarCache.LocalVariables["(L:AaoMfdShowWaypoints)"].dVal = 1.0 - SimVarCache.LocalVariables["(L:AaoMfdShowWaypoints)"].dVal;
                        break;
                    case (uint)EVENTS.AORMFDTCAS:
                        SimVarCache.LocalVariables["(L:AaoMfdShowTcas)"].dVal = 1.0 - SimVarCache.LocalVariables["(L:AaoMfdShowTcas)"].dVal;
                        break;
                    // reloadPlan blocks a second reload while one is in progress. The current
                    // flight is saved to the profile's temporary file, then USER_DATA is requested
                    // every second under RELOAD_FLIGHTPLAN_LOOP, with reloadCount starting from 0.
                    case (uint)EVENTS.RELOAD_FLIGHTPLAN:
                        if (!reloadPlan)
                        {
                            reloadPlan = true;
                            reloadCount = 0;
                            Sim.Connect.FlightSave(profile.tempFlightFile, "Temporary", "Saved automatically", 0);
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.RELOAD_FLIGHTPLAN_LOOP, DEFINITIONS.USER_DATA,
                                            SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        }
                        break;
                    case (uint)EVENTS.PRINT_SCREEN:
                        CaptureScreenshot();
                        break;
                    case (uint)EVENTS.ACTIVATE_FLIGHTPLAN:
                        // Runs the flight plan button's handler directly, with null sender and
                        // arguments.
                        bFlightPlan_Click(null, null);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// When forceError is set, the next exception is taken as a marker: its send ID is stored,
        /// the flag is cleared and nothing is logged. Every other exception is counted and logged.
        /// Its errloc is the distance in send IDs from that marker; for example, marker 500 and
        /// failing send 503 give errloc 3.
        /// </summary>
        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            if (forceError)
            {
                forceError = false;
                forceErrorSendId = data.dwSendID;
            }
            else
            {
                ++SimConnectExceptionCounter;
                // From the 201st counted exception on, the connection LED switches to yellow, but
                // only while it still shows the connected icon.
                if (SimConnectExceptionCounter > 200 && iConnect.Source.ToString().Equals(Definitions.iconConnected))
                {
                    var img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri(Definitions.iconLedYellow);
                    // OnLoad reads the image completely during EndInit, so the source URI is not
                    // needed afterwards.
                    img.CacheOption = BitmapCacheOption.OnLoad;
                    img.EndInit();
                    iConnect.Source = img;
                }
                profile.logIt("MW: Exception received: " + data.dwException + " from send id " + data.dwSendID + " errloc " + (data.dwSendID - forceErrorSendId));
            }
        }
        #endregion

        #region User Interface Callbacks
        /// <summary>
        /// A non-null sender closes the window after disconnecting. A call with a null sender only
        /// disconnects and leaves the window open.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null) // is connected
            {
                ButtonDisconnect_Click(null, null);            // disconnect
            }
            if (sender != null) // is this a simulator tell to close?
            {
                Close(); // close this window
            }
        }

        /// <summary>
        /// Acts as a toggle. The offline wrapper is stopped first. When there is no connection and
        /// no polling is running, polling for the simulator starts (optionally after launching it);
        /// otherwise polling stops and everything is disconnected.
        /// </summary>
        private void ButtonConnect_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null && Sim is SimConnectWrapperOffline) StopOfflineMode();
            if (Sim == null && !connectionTimer.IsEnabled)
            {
                if (profile.AutoStartSimulator)
                {
                    profile.StartSimulator();
                }
                // start the timer to look for simulator
                connectionTimer.Start();
                ProcessingActive = false;
                topLabel.Text = "Waiting for SimConnect";
                topLabel.Cursor = null;
                // Runs the first connection check at once instead of waiting one timer interval.
                connectionTimer_Tick(null, null);
                ButtonConnect.Header = "Disconnect";
            }
            else
            {
                connectionTimer.Stop();
                ButtonDisconnect_Click(null, null);            // disconnect
            }
        }

        /// <summary>
        /// An existing connection is always torn down first. The checkbox value is saved into the
        /// profile, and when it is checked the same polling as Connect starts.
        /// </summary>
        private void ButtonForceConnect_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null) // connected
            {
                connectionTimer.Stop();
                ButtonDisconnect_Click(null, null);            // disconnect
            }
            profile.ForceConnect = (bool)ButtonForceConnect.IsChecked;
            if (profile.ForceConnect)
            {
                connectionTimer.Start();
                ProcessingActive = false;
                topLabel.Text = "Waiting for SimConnect";
                topLabel.Cursor = null;
                connectionTimer_Tick(null, null);
                ButtonConnect.Header = "Disconnect";
            }
        }

        /// <summary>
        /// Teardown in three steps. First every timer, hook and subsystem is stopped. Then, if
        /// connected, the USER_DATA stream is cancelled, bindings are removed and the connection is
        /// disposed. Last, all per-session collections and controls are reset.
        /// </summary>
        private void ButtonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            joystickTimer.Stop();
            processingTimer.Stop();
            connectionTimer.Stop();
            disconnectTimer.Stop();
            MouseHook.Stop();
            // Each hook is unsubscribed after it is stopped, so a later subscription does not
            // attach a second handler.
            MouseHook.OnMouseAction -= MouseHook_OnMouseAction;
            KeyboardHook.Stop();
            KeyboardHook.OnKeyAction -= KeyboardHook_OnKeyAction;
            StopSaitekPanels();
            StopSaitekFips();
            StopCanInterface();
            StopWebApi();
            StopScriptHandler();
            ShutDownVoiceRecognition();
            StopWearAndTearHandler();
            enumInputEventTimer.Stop();
            ButtonLVarProcessing.IsEnabled = true;
            bGetHtmlVars.IsEnabled = true;
            GlobalAxisLayer = 0;
            GlobalButtonLayer = 0;
            UpdateLayerBorders();
            AaoIngamePanelMenu.IsEnabled = false;
            bToggleLinkedAxis.Visibility = Visibility.Hidden;
            bToggleLinkedButtons.Visibility = Visibility.Hidden;
            spLoadedFromMaster.Visibility = Visibility.Hidden;
            rectLock.Visibility = Visibility.Hidden;
            if (Sim != null)                                            // already connected
            {
                // Failures while cancelling or unbinding are swallowed, so the rest of the
                // teardown still runs.
                try
                {
                    // Asking for the same request with SIMCONNECT_PERIOD.NEVER stops the periodic
                    // USER_DATA_LOOP delivery.
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.USER_DATA,
                            SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                    if (currentConfig != null)
                    {
                        foreach (GlobalAxis g in currentConfig.AllAxis)
                        {
                            FlightSimAxis fa = g.assignedAxis;
                            if (fa != null)
                            {
                                // An axis can be bound to a simulator variable, an event or both.
                                // Each binding is removed with its own attached ID.
                                if (fa.SimulatorVariableName != null) fa.Unbind(Sim.Connect, fa.attachedDefinition);
                                if (fa.SimulatorEventName != null) fa.Unbind(Sim.Connect, fa.attachedEvent);
                            }
                        }
                        foreach (GlobalHotkey g in currentConfig.AllButtons)
                        {
                            if (g.downEvent != null) g.downEvent.Unbind(Sim.Connect);
                            if (g.upEvent != null) g.upEvent.Unbind(Sim.Connect);
                        }
                    }
                }
                catch
                {
                }
                EventAssignmentCache.Instance.ClearCache();
                VariableAssignmentCache.Instance.ClearCache();
                // The ID counters go back to their base values along with the cleared caches, so
                // bindings on the next load allocate IDs from the start again.
                currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;
                currentEvent = EVENTS.ASSIGNED_EVENT_BASE;
                currentAircraftTitle.title = null;
                try
                {
                    // Errors from Dispose are ignored, so Sim is always cleared afterwards.
                    Sim.Dispose();                                      // disconnect from simulator
                }
                catch
                {
                }
                Sim = null;
            }
            // This also removes the seeded Aao variables; ClearLocalVariables or AddAaoVariables
            // puts them back. The MFD event cases above index those keys directly.
            SimVarCache.LocalVariables.Clear();
            buttonPanel.Children.Clear();
            axisPanel.Children.Clear();
            tvButtons.Items.Clear();
            tvAxis.Items.Clear();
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
            if (vJoystick != null)
            {
                vJoystick.ReleasevJoys();
            }
            // With currentConfig and airFile cleared, later SIM and VIEW events request no AC_DATA
            // until a new aircraft file is reported.
            currentConfig = null;
            airFile = null;
            bAutoScripts.IsEnabled = false;
            bRunScripts.IsEnabled = false;
            bRunScriptFiles.IsEnabled = false;
            bRecordScripts.IsEnabled = false;
            bClearChkLst.IsEnabled = false;
            bGetLVars.IsEnabled = false;
            bImportScript.IsEnabled = true;
            bGetEvents.IsEnabled = false;
            bWatchVars.IsEnabled = false;
            bObserverCAN.IsEnabled = false;
            bWatchScript.IsEnabled = false;
            bLvarToBVar.IsEnabled = true;
            bWatchScript.IsChecked = false;
            bFlightPlan.IsEnabled = false;
            ButtonConnect.Header = "Connect";
            ProcessingActive = false;
            topLabel.Text = "Connect to simulator";
            topLabel.Cursor = Cursors.Hand;
            HandleLed(iConnect, false);
        }
        #endregion

        /// <summary>
        /// Empties the cache, then re-seeds the defaults so code that indexes the Aao keys directly
        /// still finds them.
        /// </summary>
        public void ClearLocalVariables()
        {
            SimVarCache.LocalVariables.Clear();
            AddAaoVariables();
        }

        /// <summary>
        /// The keys are copied into a list first, because entries cannot be removed from the
        /// dictionary while its own key collection is being enumerated.
        /// </summary>
        public void ClearSimulatorLocalVariables()
        {
            List<string> tvars = new List<string>();
            tvars.AddRange(SimVarCache.LocalVariables.Keys);
            foreach (string key in tvars)
            {
                // Removes keys that contain a comma, unless they contain ", String". "(L:Foo,
                // Number)" and the seeded "(L:AaoWebApiPort, Number)" are removed.
                // "(L:AaoDocFolder, String)" and "(L:PauseState)", which has no comma, are kept.
                if (key.Contains(",") && !key.Contains(", String"))
                {
                    SimVarCache.LocalVariables.Remove(key);
                }
            }
        }
        /// <summary>
        /// Seeds the program's own local variables. Most entries are added only when missing, so
        /// their current values survive repeated calls. The port and frame-rate entries are
        /// replaced on every call, and the string entries at the end are refreshed from the current
        /// profile, configuration and airFile.
        /// </summary>
        public void AddAaoVariables()
        {
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdRouteZoom)"))                  // Zoom for MFD map
            {
                // A zoom of 80 lies between the halving floor of 10 and the doubling cap of 320
                // used by the MFD zoom events.
                SimVarCache.LocalVariables.Add("(L:AaoMfdRouteZoom)", new LVarValue(80d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdPage)"))                  // MFD page
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdPage)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdShowApts)"))                  // show airports on map
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdShowApts)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdShowVors)"))                  // show VORs on map
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdShowVors)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdShowNdbs)"))                  // show NDBs on map
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdShowNdbs)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdShowWaypoints)"))                  // show waypoints on map
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdShowWaypoints)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMfdShowTcas)"))                  // show surrounding planes on map
            {
                SimVarCache.LocalVariables.Add("(L:AaoMfdShowTcas)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoButtonValue)"))                  // Value that can be set by button
            {
                SimVarCache.LocalVariables.Add("(L:AaoButtonValue)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoTillerState)"))                  // tiller reversed
            {
                // Reflects tillerActive only when the entry is first created; later calls leave it
                // unchanged.
                SimVarCache.LocalVariables.Add("(L:AaoTillerState)", new LVarValue(tillerActive ? 1d : 0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoWebApiPort, Number)"))                  // AAO web api port
            {
                SimVarCache.LocalVariables.Add("(L:AaoWebApiPort, Number)", new LVarValue(profile.WebAPIPort));
            }
            else
            {
                // A new LVarValue replaces the old object, so code still holding the previous
                // instance does not see the new port.
                SimVarCache.LocalVariables["(L:AaoWebApiPort, Number)"] = new LVarValue(profile.WebAPIPort);
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoWebFipsPort, Number)"))                  // AAO Fips api port
            {
                SimVarCache.LocalVariables.Add("(L:AaoWebFipsPort, Number)", new LVarValue(profile.WebFipPort));
            }
            else
            {
                SimVarCache.LocalVariables["(L:AaoWebFipsPort, Number)"] = new LVarValue(profile.WebFipPort);
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoScriptsFps, Number)"))                  // AAO script frame rate
            {
                SimVarCache.LocalVariables.Add("(L:AaoScriptsFps, Number)", new LVarValue(75d));
            }
            else
            {
                // The frame rate goes back to 75 on every call, overwriting any value set since.
                SimVarCache.LocalVariables["(L:AaoScriptsFps, Number)"] = new LVarValue(75d);
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoButtonLayer)"))                  // Current button layer
            {
                SimVarCache.LocalVariables.Add("(L:AaoButtonLayer)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoAxisLayer)"))                  // Current axis layer
            {
                SimVarCache.LocalVariables.Add("(L:AaoAxisLayer)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:PauseState)"))                  // Current simulation pause state as set by event callback, 1 paused, 0 not paused
            {
                SimVarCache.LocalVariables.Add("(L:PauseState)", new LVarValue(0d));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:SimState)"))                  // Current simulation running state as set by event callback, 1 running, 0 not running
            {
                // Seeded as 1 or 0 from SimulationRunning. The SIM event later overwrites it with
                // its raw dwData.
                SimVarCache.LocalVariables.Add("(L:SimState)", new LVarValue(SimulationRunning ? 1 : 0));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AAO_BVARS_SET, String)"))                  // JSON buttons/variables/callbak values
            {
                SimVarCache.LocalVariables.Add("(L:AAO_BVARS_SET, String)", new LVarValue(""));
            }
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AAO_BVARS_GET, String)"))                  // JSON buttons/variables/callbak values
            {
                SimVarCache.LocalVariables.Add("(L:AAO_BVARS_GET, String)", new LVarValue(""));
            }
            // These string entries are added or updated on every call, so they always reflect the
            // current profile, configuration and aircraft file, with an empty string when no
            // configuration or file is known.
            SimVarCache.AddOrUpdateLvar("(L:AaoDocFolder, String)", profile.documentsPath);                  // Documents folder
            SimVarCache.AddOrUpdateLvar("(L:AaoConfigTitle, String)", currentConfig != null ? currentConfig.aircraftId : "");        // aircraft Id
            SimVarCache.AddOrUpdateLvar("(L:AirFile, String)", airFile != null ? airFile : "");                                     // air file name
            SimVarCache.AddOrUpdateLvar("(L:AaoVoiceRecEngine, String)", profile.VoiceRecEngine.ToString());                  // voice recognition engine
            // Without a configured locale, the current thread's culture name is used.
            SimVarCache.AddOrUpdateLvar("(L:AaoVoiceRecLocale, String)", profile.SpeechRecognizerLocale != null ? profile.SpeechRecognizerLocale : System.Threading.Thread.CurrentThread.CurrentCulture.Name);                  // voice recognition locale

        }
    }
}
