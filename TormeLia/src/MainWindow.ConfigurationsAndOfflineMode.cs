/*
 * Runs the main window's helper commands: screenshots saved as JPEG files, dialogs for devices,
 * templates, events and voice settings, a text export of the current flight plan, button-panel
 * resizing, start-up of the voice recognizer thread, and an offline mode that loads an aircraft
 * configuration without a simulator connection. The Sim field is shared by most handlers and
 * decides what they do: null means not connected, a SimConnectWrapperOffline means offline mode,
 * and any other wrapper means a live connection. In offline mode, CfgDlg_OnLoadAcConfig queues the
 * chosen configuration name for each handler thread, sets _signal, and starts any thread that is
 * not yet running. It then resolves currentConfig by name. Dialogs that change configurations stop
 * joystickTimer and processingTimer, and the timers are restarted after scripts and joysticks are
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia
{
    /// <summary>
    /// Main window GUI class file.
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //*******************************************************************************************************************************************
        //***** Helpers
        //*******************************************************************************************************************************************

        private void CaptureScreenshot()
        {
            // Any exception from capturing, encoding or playing the sound is caught and dropped
            // here, so a failed screenshot never reaches the caller.
            try
            {
                // Screen.GetBounds with the origin point returns the bounds of the display that
                // contains (0,0), which is the primary screen in Windows coordinates.
                System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.GetBounds(System.Drawing.Point.Empty);
                int screenLeft = bounds.Left;
                int screenTop = bounds.Top;
                int width = bounds.Width;
                int heigth = bounds.Height;

                // The primary screen is always saved first. The shutter sound plays after each
                // file is written.
                SaveScreenshot(bounds, screenLeft, screenTop);

                using (var player = new System.Media.SoundPlayer(Properties.Resources.shutter))
                {
                    player.Play();
                }

                // With DesktopCapture set, a second file is written that covers the virtual
                // screen, the rectangle enclosing all monitors. Its Left or Top is negative when a
                // monitor sits left of or above the primary one, for example Left = -1920 for a
                // 1920-pixel monitor on the left.
                if (profile.DesktopCapture) // also capture all desktops
                {
                    screenLeft = System.Windows.Forms.SystemInformation.VirtualScreen.Left;
                    screenTop = System.Windows.Forms.SystemInformation.VirtualScreen.Top;
                    width = System.Windows.Forms.SystemInformation.VirtualScreen.Width;
                    heigth = System.Windows.Forms.SystemInformation.VirtualScreen.Height;
                    bounds = new System.Drawing.Rectangle(screenLeft, screenTop, width, heigth);

                    SaveScreenshot(bounds, screenLeft, screenTop);

                    using (var player = new System.Media.SoundPlayer(Properties.Resources.shutter))
                    {
                        player.Play();
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// Copies the given screen area into a bitmap of the same size and writes it as a JPEG into
        /// the profile's screenshot directory. The caller passes the origin separately from bounds,
        /// but both describe the same rectangle.
        /// </summary>
        private void SaveScreenshot(System.Drawing.Rectangle bounds, int screenLeft, int screenTop)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bounds.Width, bounds.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    // Copies from the source point (screenLeft, screenTop) to the bitmap's
                    // top-left corner, so the copy stays correct with negative virtual-screen
                    // origins.
                    g.CopyFromScreen(screenLeft, screenTop, 0, 0, bounds.Size);
                }

                // The name is built from local time fields with no zero padding, so month 3
                // becomes "3" rather than "03". The millisecond part keeps separate captures
                // within one second apart.
                string path = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString()
                    + "_" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString() + "-" + DateTime.Now.Millisecond.ToString()
                    + ".jpg";

                path = System.IO.Path.Combine(profile.screenshotsDir.FullName, path);
                // The JPEG encoder is looked up by format GUID. Quality is passed as a long
                // because the Quality encoder parameter takes a 64-bit value from 0 to 100, and
                // 100 asks for the least compression.
                ImageCodecInfo encoder = GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);
                System.Drawing.Imaging.Encoder encoding_param = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameters parameters = new EncoderParameters(1);
                EncoderParameter parameter = new EncoderParameter(encoding_param, 100L);
                parameters.Param[0] = parameter;
                bitmap.Save(path, encoder, parameters);
            }
        }

        /// <summary>
        /// Searches the installed GDI+ image encoders in order and returns the first whose FormatID
        /// equals the format's Guid, or null when none matches.
        /// </summary>
        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }

            return null;
        }

        /// <summary>
        /// The connection is closed before the blacklist dialog opens. The dialog receives the
        /// current joystick and MIDI input lists, and its Closed handler rescans the devices
        /// afterwards.
        /// </summary>
        private void bBlacklistDevices_Click(object sender, RoutedEventArgs e)
        {
            // stop sim connect if opened
            if (Sim != null)
            {
                ButtonDisconnect_Click(null, null);
            }

            // show device manager dialog
            ManageDeviceBlacklist dlg = new ManageDeviceBlacklist(allJoysticks, this.midiInputDevices);
            dlg.Closed += BlMngDlg_Closed;
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Rescans joysticks and, when MIDI is enabled, stops it before starting it again, so that
        /// blacklist changes reach both input paths.
        /// </summary>
        private void BlMngDlg_Closed(object sender, EventArgs e)
        {
            ScanJoysticks();
            if (profile.EnableMidi)
            {
                StopMidi();
                StartMidi();
            }
        }

        /// <summary>
        /// A wheel turn toward the user (negative Delta) grows the grid and both rows by 10 each.
        /// The opposite turn shrinks them only while panelRow is above 360, so from the default 550
        /// set on right-click, 19 turns reach 360 and then stop.
        /// </summary>
        private void brdButtonPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // adjust the size of button panel
            if (e.Delta < 0)
            {
                mainGrid.Height += 10;
                mainRow.Height = new GridLength(mainRow.Height.Value + 10);
                panelRow.Height = new GridLength(panelRow.Height.Value + 10);
            }
            else if (panelRow.Height.Value > 360)
            {
                mainGrid.Height -= 10;
                mainRow.Height = new GridLength(mainRow.Height.Value - 10);
                panelRow.Height = new GridLength(panelRow.Height.Value - 10);
            }
        }

        /// <summary>
        /// Opens the template editor modally, owned by this window.
        /// </summary>
        private void bEditTemplate_Click(object sender, RoutedEventArgs e)
        {
            TormeLia.Templates.EditTemplate dlg = new TormeLia.Templates.EditTemplate();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void bImportVars_Click(object sender, RoutedEventArgs e)
        {
            SimConnectDefinitions.ImportCustomEvents dlg = new SimConnectDefinitions.ImportCustomEvents();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void bDeleteVars_Click(object sender, RoutedEventArgs e)
        {
            SimConnectDefinitions.DeleteCustomEvents dlg = new SimConnectDefinitions.DeleteCustomEvents();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Builds a plain-text summary of currentPlan and puts it on the clipboard. Nothing happens
        /// when no plan is loaded, and any exception, including a clipboard failure, is dropped.
        /// </summary>
        private void bFlightPlan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (currentPlan != null)
                {
                    // The text starts with the cruise altitude and a blank line, then one line per
                    // waypoint.
                    string fileContent = "Cruise at " + currentPlan.cruiseAlt + "\n";
                    fileContent += "\n";

                    for (int i = 0; i < currentPlan.waypoints.Count; i++)
                    {
                        GeoLocation wp = currentPlan.waypoints[i];

                        // The ICAO code is padded with dots to 12 characters. The first dot is
                        // always added, so a 12-character code still gets one dot.
                        string line = wp.Icao + ".";
                        while (line.Length < 12)
                        {
                            line += ".";
                        }

                        // Only waypoints after the first get the leg distance from the previous
                        // point. For "ABCD", the line becomes "ABCD........" (12 characters), then
                        // "12.3nm" brings it to 18, and two dots pad it to 20 before the altitude.
                        if (i > 0)
                        {
                            // GeoCalc returns feet. Dividing by Definitions.NmInFeet turns this
                            // into nautical miles, which are rounded to one decimal.
                            double d = GeoCalc.distanceFeet(currentPlan.waypoints[i - 1], currentPlan.waypoints[i]) / Definitions.NmInFeet;
                            line += Math.Round(d, 1).ToString() + "nm";
                            while (line.Length < 20)
                            {
                                line += ".";
                            }
                        }

                        line += Math.Round(wp.Altitude).ToString() + "\n";

                        fileContent += line;
                    }

                    Clipboard.SetText(fileContent);
                }
            }
            catch { }
        }

        /// <summary>
        /// These mouse and FIP handlers each send one named event through CallKeyAction, and only
        /// while some Sim wrapper exists, offline or connected.
        /// </summary>
        private void bMouseYokeToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MOUSE_YOKE_TOGGLE", "", true));
            }
        }

        private void bMouseCyclicToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MOUSE_CYCLIC_TOGGLE", "", true));
            }
        }

        private void bMouseRudderToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MOUSE_RUDDER_TOGGLE", "", true));
            }
        }

        private void bMouseThrottlesToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MOUSE_THROTTLES_TOGGLE", "", true));
            }
        }

        private void bMouseSpoilersToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MOUSE_SPOILERS_TOGGLE", "", true));
            }
        }

        private void bMinimizeFips_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MINIMIZE_FIPS", "", true));
            }
        }

        private void bMaximizeFips_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                CallKeyAction(new SimConnectDefinitions.FlightSimEvent("", "AAO_MAXIMIZE_FIPS", "", true));
            }
        }

        /// <summary>
        /// Tears down the loaded configuration. Timers are stopped before the assignment, device
        /// and selection collections are emptied, so no tick runs over the cleared state.
        /// ProcessingActive is cleared last.
        /// </summary>
        private void UnloadProfile()
        {
            if (Definitions.TrackStartup)
            {
                profile.StartupLog("Unload Profile");
            }

            // Wear-and-tear handling is stopped and its edit button disabled before the scripts
            // and currentConfig are dropped.
            StopWearAndTearHandler();

            bEditWtConfig.IsEnabled = false;

            Scripting.ScriptHandler.Instance.ClearScripts();
            currentConfig = null;

            joystickTimer.Stop();
            processingTimer.Stop();

            keyboardAssignments.Clear();

            activeJoysticks.Clear();
            slowTurns.Clear();

            comboButtonCfgs.Clear();
            activeButtonCfgs.Clear();
            midiAxisCfgs.Clear();

            axisPanel.Children.Clear();
            buttonPanel.Children.Clear();
            tvButtons.Items.Clear();

            fastTurns.Clear();
            selectedAxis.Clear();
            selectedButtons.Clear();
            activeKeys.Clear();

            ProcessingActive = false;

            this.topLabel.Text = "Waiting for aircraft data";
        }

        /// <summary>
        /// Collapse button panel again
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resets the grid and both rows to their default heights, the values the mouse-wheel
            // handler steps from in units of 10.
            mainGrid.Height = 728;
            mainRow.Height = new GridLength(658);
            panelRow.Height = new GridLength(550);
        }

        /// <summary>
        /// Stores the lock state in the profile, then lets every axis control refresh itself. The
        /// cast assumes axisPanel holds only JoystickAxisControl items; any other child throws
        /// InvalidCastException.
        /// </summary>
        private void bLockChangeDlgs_Click(object sender, RoutedEventArgs e)
        {
            profile.ProtectChangeDlgs = bLockChangeDlgs.IsChecked;

            // update axes controls
            foreach (object element in axisPanel.Children)
            {
                JoystickAxisControl axisCtrl = (JoystickAxisControl)element;
                axisCtrl.UpdateLock();
            }
        }

        private void cbCaptureDesktop_Click(object sender, RoutedEventArgs e)
        {
            profile.DesktopCapture = cbCaptureDesktop.IsChecked;
        }

        /// <summary>
        /// Changes the master-load flag on the current configuration and marks the profile as
        /// changed, then reloads through the same path as bClearConfig_Click.
        /// </summary>
        private void cbLoadedFromMaster_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                profile.configChanged = true;
                currentConfig.loadFromMaster = cbLoadedFromMaster.IsChecked.Value;
                // Offline there is no simulator to answer, so the edit-closed handler is called
                // directly. Online, aircraft data for the user object is requested once.
                if (Sim is SimConnectWrapperOffline)
                {
                    EditDialog_Closed(null, null);
                }
                else
                {
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, 0);
                }
            }
        }

        /// <summary>
        /// Both timers are stopped while the configuration manager is open. CfgDlg_Closed restarts
        /// them only when a configuration is loaded.
        /// </summary>
        private void bManageConfigs_Click(object sender, RoutedEventArgs e)
        {
            TormeLia.Database.ConfigManager dlg = new TormeLia.Database.ConfigManager();
            dlg.Closed += CfgDlg_Closed;

            joystickTimer.Stop();
            processingTimer.Stop();

            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// configChanged is set whether or not a configuration is active. Scripts and joystick
        /// definitions are rebuilt between stopping and restarting the timers, so no tick runs
        /// against half-built state.
        /// </summary>
        private void CfgDlg_Closed(object sender, EventArgs e)
        {
            profile.configChanged = true;
            if (currentConfig != null)
            {
                // reload and init all scripts
                joystickTimer.Stop();
                processingTimer.Stop();

                InitUserScripts();

                // update joystick device definitions
                InitActiveJoysticks();

                joystickTimer.Start();
                processingTimer.Start();
            }

            // show input panel on top again
            this.Activate();
            this.BringIntoView();
        }

        /// <summary>
        /// Empties the current configuration and reloads it: offline through EditDialog_Closed,
        /// online by asking the simulator for aircraft data once.
        /// </summary>
        private void bClearConfig_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                currentConfig.Clear();

                if (Sim is SimConnectWrapperOffline)
                {
                    EditDialog_Closed(null, null);
                }
                else
                {
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, 0);
                }
            }
        }

        private void bShowTTsVoices_Click(object sender, RoutedEventArgs e)
        {
            // These voice dialogs open modeless with Show, so the main window stays usable while
            // they are open.
            TormeLia.VoiceControl.TtsVoiceList dlg = new TormeLia.VoiceControl.TtsVoiceList();
            dlg.Owner = this;
            dlg.Show();
        }

        private void bNumSpeechRecognition_Click(object sender, RoutedEventArgs e)
        {
            NumericPattern dlg = new NumericPattern();
            dlg.Owner = this;
            dlg.Show();
        }

        private void bNatoSpeechRecognition_Click(object sender, RoutedEventArgs e)
        {
            NatoPattern dlg = new NatoPattern();
            dlg.Owner = this;
            dlg.Show();
        }

        /// <summary>
        /// Sets _signal and sends DICTATION_END through the script handler, then starts one
        /// recognizer thread for the engine chosen in the profile. No new thread is created while
        /// voiceRecognizerThread is non-null, and an engine value other than the three listed
        /// starts nothing.
        /// </summary>
        private void StartVoiceRecognition()
        {
            try
            {
                _signal.Set();

                // stop speaking
                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode("(DICTATION_END)");

                if (voiceRecognizerThread == null)
                {
                    if (profile.VoiceRecEngine == VOICE_REC_ENGINE.WINDOWS)
                    {
                        ThreadStart ts = new ThreadStart(ThreadProcDefaultVoiceRecognizerThread);
                        voiceRecognizerThread = new System.Threading.Thread(ts);
                        voiceRecognizerThread.Start();
                    }
                    else if (profile.VoiceRecEngine == VOICE_REC_ENGINE.AZURE)
                    {
                        ThreadStart ts = new ThreadStart(ThreadProcAzureVoiceRecognizerThread);
                        voiceRecognizerThread = new System.Threading.Thread(ts);
                        voiceRecognizerThread.Start();
                    }
                    else if (profile.VoiceRecEngine == VOICE_REC_ENGINE.CORTANA)
                    {
                        ThreadStart ts = new ThreadStart(ThreadProcCortanaVoiceRecognizerThread);
                        voiceRecognizerThread = new System.Threading.Thread(ts);
                        voiceRecognizerThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start VoiceRecognizer " + ex.Message);
                voiceRecognizerThread = null;
            }
        }

        /// <summary>
        /// Asks the running recognizer to close by queuing CLOSE on its control queue, then drops
        /// both references so StartVoiceRecognition can create a new thread. The thread is not
        /// joined. Nothing happens when no recognizer exists.
        /// </summary>
        private void ShutDownVoiceRecognition()
        {
            try
            {
                if (voiceRecog != null)
                {
                    voiceRecog._control.Enqueue(VoiceControl.VoiceRecCmd.CLOSE);
                    voiceRecognizerThread = null;
                    voiceRecog = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on the recognizer thread and constructs the default recognizer there. Of the three
        /// engines, only this one queues START itself, and only when voiceRecognitionOn is set.
        /// </summary>
        private void ThreadProcDefaultVoiceRecognizerThread()
        {
            try
            {
                voiceRecog = new VoiceControl.DefaultVoiceRecognizer(voiceControls);

                if (voiceRecognitionOn)
                {
                    if (voiceRecog != null)
                    {
                        voiceRecog._control.Enqueue(VoiceControl.VoiceRecCmd.START);
                    }
                }
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start voice recognizer " + ex.Message);
                voiceRecognizerThread = null;
                voiceRecog = null;
            }
        }

        /// <summary>
        /// Constructs the recognizer on the worker thread and queues no command. On failure, both
        /// fields are reset as for the default engine.
        /// </summary>
        private void ThreadProcAzureVoiceRecognizerThread()
        {
            try
            {
                voiceRecog = new VoiceControl.AzureVoiceRecognizer(voiceControls);
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start voice recognizer " + ex.Message);
                voiceRecognizerThread = null;
                voiceRecog = null;
            }
        }

        /// <summary>
        /// Same pattern as the other engine procedures: construct on the worker thread, and reset
        /// both fields if the constructor throws.
        /// </summary>
        private void ThreadProcCortanaVoiceRecognizerThread()
        {
            try
            {
                voiceRecog = new VoiceControl.CortanaVoiceRecognizer(voiceControls);
            }
            catch (Exception ex)
            {
                profile.StartupLog("Couldn't start voice recognizer " + ex.Message);
                voiceRecognizerThread = null;
                voiceRecog = null;
            }
        }

        /// <summary>
        /// Any live connection is closed first, and connectionTimer is stopped while offline. Sim
        /// is then replaced by the offline wrapper, and the top label becomes a clickable hand
        /// cursor that reopens the picker. The picker is shown only when showSelection is true,
        /// offset 200/40 from this window.
        /// </summary>
        private void StartOfflineMode(bool showSelection)
        {
            if (Sim != null)
            {
                if (!(Sim is SimConnectWrapperOffline))
                {
                    ButtonDisconnect_Click(null, null);
                }
            }

            connectionTimer.Stop();
            HandleLed(iConnect, false);

            Sim = new SimConnectWrapperOffline();
            topLabel.Text = "OFFLINE MODE - CLICK HERE TO SELECT CONFIGURATION";
            topLabel.Cursor = System.Windows.Input.Cursors.Hand;
            HandleRedLed(iOfflineMode, true);
            if (showSelection)
            {
                OfflineMode.LoadConfig dlg = new OfflineMode.LoadConfig() { WindowStartupLocation = WindowStartupLocation.Manual, Left = Left + 200, Top = Top + 40 };
                dlg.OnLoadAcConfig += CfgDlg_OnLoadAcConfig;
                dlg.Owner = this;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Clicking the top label opens the configuration picker in offline mode or connects when
        /// Sim is null. With a live connection it does nothing.
        /// </summary>
        private void TopLabel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Sim != null)
            {
                if (Sim is SimConnectWrapperOffline)
                {
                    OfflineMode.LoadConfig dlg = new OfflineMode.LoadConfig() { WindowStartupLocation = WindowStartupLocation.Manual, Left = Left + 200, Top = Top + 40 };
                    dlg.OnLoadAcConfig += CfgDlg_OnLoadAcConfig;
                    dlg.Owner = this;
                    dlg.ShowDialog();
                }
            }
            else
            {
                ButtonConnect_Click(null, null);
            }
        }

        /// <summary>
        /// Loads a configuration by name into offline mode. It returns early when Sim is null or
        /// the name is empty. A live connection is first closed, and offline mode is started with a
        /// null sender so that no picker is shown.
        /// </summary>
        private void LoadConfiguration(string configName)
        {
            if ((Sim) == null)
            {
                return;
            }

            if (configName.Length == 0)
            {
                return;
            }

            if (!(Sim is SimConnectWrapperOffline))
            {
                ButtonDisconnect_Click(null, null);
                ButtonOfflineToggle_Click(null, null);
            }

            // Lookup order is stored configurations, then templates. If neither has the name, a
            // new configuration is created using the name for both constructor arguments and is
            // added to the database. acc itself is not used again, because CfgDlg_OnLoadAcConfig
            // looks the configuration up by name.
            AircraftConfiguration acc = profile.GetConfig(configName);
            if (acc == null)
            {
                acc = profile.GetTemplate(configName);
            }

            // if still no configuration found, create one with initial values
            if (acc == null)
            {
                acc = new AircraftConfiguration(configName, configName);

                // add it to the database
                profile.configDb.acConfigs.Add(acc);
            }

            CfgDlg_OnLoadAcConfig(configName);
        }

        /// <summary>
        /// Brings up every enabled handler for the chosen configuration, then loads it. Each
        /// handler thread uses the same steps: queue the name on its own offline queue, wait 500
        /// ms, set _signal, and start the thread only if it does not exist yet. With all features
        /// on, this adds up to six 500 ms waits on the calling thread, about 3 s.
        /// </summary>
        private void CfgDlg_OnLoadAcConfig(string configName)
        {
            ProcessingActive = true;

            AddAaoVariables();

            // The name is queued before the script handler starts, so that handler has it on its
            // first pass. The handler is started only once.
            if (scriptHandlerThread == null)
            {
                _offlineModeOnScripts.Enqueue(configName);
                StartScriptHandler();
            }

            // always restart webapi due to possible script updates
            if (profile.EnableWebAPI)
            {
                // The Web API is restarted on every load, after a 500 ms pause.
                System.Threading.Thread.Sleep(500);
                StartWebApi();
                profile.StartupLog("Web API established");
            }

            // can devices
            if (profile.CanDevicesEnabled)
            {
                StartCanInterface();
            }

            if (desktopFipHandler == null && profile.EnableDektopFIPs)
            {
                _offlineModeOnDeskFips.Enqueue(configName);
                System.Threading.Thread.Sleep(500);
                _signal.Set();
                if (desktopFipHandlerThread == null)
                {
                    desktopFipHandlerThread = new System.Threading.Thread(ThreadProcDesktopFips);
                    // The desktop and web handler threads run as STA, the apartment that threads
                    // hosting WPF windows or COM-based controls require.
                    desktopFipHandlerThread.SetApartmentState(ApartmentState.STA);
                    desktopFipHandlerThread.Start();
                }
                profile.StartupLog("Gauge handler established");
            }

            // web gauges
            if (profile.WebFips.FipsList.Count > 0 && webFipHandler == null && profile.EnableWebFIPs)
            {
                _offlineModeOnWebFips.Enqueue(configName);
                System.Threading.Thread.Sleep(500);
                _signal.Set();
                if (webFipHandlerThread == null)
                {
                    webFipHandlerThread = new System.Threading.Thread(ThreadProcWebFips);
                    webFipHandlerThread.SetApartmentState(ApartmentState.STA);
                    webFipHandlerThread.Start();
                }
                profile.StartupLog("Web gauge handler established");
            }

            // desktop webs
            if (profile.DesktopWebs.FipsList.Count > 0 && desktopWebHandler == null && profile.EnableDektopWebs)
            {
                _offlineModeOnDeskWebs.Enqueue(configName);
                System.Threading.Thread.Sleep(500);
                _signal.Set();
                if (desktopWebHandlerThread == null)
                {
                    desktopWebHandlerThread = new System.Threading.Thread(ThreadProcDesktopWebs);
                    desktopWebHandlerThread.SetApartmentState(ApartmentState.STA);
                    desktopWebHandlerThread.Start();
                }
                profile.StartupLog("Desktop Web handler established");
            }

            // The FIP setup buttons are disabled once the FIP handler is started.
            if (fipsPresent && fipHandler == null && profile.EnableSaitekFips)
            {
                bRestoreFipGauges.IsEnabled = false;
                bSaitekFipSetup.IsEnabled = false;
                _offlineModeOnSaitekFips.Enqueue(configName);
                System.Threading.Thread.Sleep(500);
                _signal.Set();
                if (fipHandlerThread == null)
                {
                    fipHandlerThread = new System.Threading.Thread(ThreadProcFips);
                    fipHandlerThread.Start();
                }
                profile.StartupLog("FipHandler established");
            }

            // The panel handler is started only when panels were detected, no handler exists yet
            // and the profile enables them. Its setup buttons are disabled first.
            if (panelsPresent && panelHandler == null && profile.EnableSaitekPanels)
            {
                bElectricalSaitek.IsEnabled = false;
                bSaitekHardware.IsEnabled = false;
                _offlineModeOnSaitekPanels.Enqueue(configName);
                System.Threading.Thread.Sleep(500);
                _signal.Set();
                if (panelHandlerThread == null)
                {
                    panelHandlerThread = new System.Threading.Thread(ThreadProcPanels);
                    panelHandlerThread.Start();
                }
                profile.StartupLog("Panel handler established");
            }

            // The aircraft title is set to the chosen name, then the previous configuration and
            // the master-load indicators are cleared before the new configuration is resolved.
            currentAircraftTitle.title = configName;
            ClearConfig();
            spLoadedFromMaster.Visibility = Visibility.Hidden;
            rectLock.Visibility = Visibility.Hidden;
            cbLoadedFromMaster.IsChecked = false;
            lbLoadedFromMaster.Content = "";

            // currentConfig is resolved from stored configurations first, then templates. A name
            // found in neither leaves offline mode through StopOfflineMode.
            currentConfig = profile.GetConfig(currentAircraftTitle.title);

            // has the found configuration been loaded from master DB?
            if (currentConfig == null)
            {
                currentConfig = profile.GetTemplate(currentAircraftTitle.title);
            }

            if (currentConfig != null)
            {
                // create button panel
                this.topLabel.Text = currentAircraftTitle.title;

                // Local variables are cleared before scripts and joysticks are initialised, so the
                // new scripts start with no values from the previous aircraft.
                ClearLocalVariables();
                InitUserScripts();
                InitActiveJoysticks();
            }
            else
            {
                // back to original offline state
                StopOfflineMode();
            }
        }

        /// <summary>
        /// Only the offline wrapper is disconnected here, and its label cursor reset. Sim is set to
        /// null and processing turned off in every case.
        /// </summary>
        private void StopOfflineMode()
        {
            if (Sim != null)
            {
                if (Sim is SimConnectWrapperOffline)
                {
                    this.topLabel.Cursor = null;
                    ButtonDisconnect_Click(null, null);
                }
            }
            Sim = null;
            ProcessingActive = false;
            HandleRedLed(iOfflineMode, false);
        }

        /// <summary>
        /// Offline mode is left when active and started otherwise. A null sender means a call from
        /// code, which starts offline mode without the picker. A button click shows it.
        /// </summary>
        private void ButtonOfflineToggle_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                if (Sim is SimConnectWrapperOffline)
                {
                    StopOfflineMode();
                }
                else
                {
                    StartOfflineMode(sender == null ? false : true);
                }
            }
            else
            {
                StartOfflineMode(sender == null ? false : true);
            }
        }

        /// <summary>
        /// Fills the local-variable cache with a flight plan as FPL_WP entries. The plan is read
        /// from fileName in the simulator file directory, or taken from currentPlan when fileName
        /// is null.
        /// </summary>
        public void ReadFlightplanIntoLVars(string fileName)
        {
            List<string> temp = new List<string>();
            // Keys are copied to a separate list first so that entries can be removed while
            // iterating. Every key starting with "(L:FPL_WP" is dropped, including the count, so a
            // shorter plan leaves no stale waypoints.
            temp.AddRange(SimVarCache.LocalVariables.Keys);
            foreach (string varName in temp)
            {
                if (varName.StartsWith("(L:FPL_WP"))
                {
                    SimVarCache.LocalVariables.Remove(varName);
                }
            }

            try
            {
                FlightPlan fPlan = null;

                // got a file to read the plan from
                if (fileName != null)
                {
                    fPlan = new FlightPlan(System.IO.Path.Combine(profile.simFileDir.FullName, fileName));
                }
                else
                {
                    fPlan = currentPlan;
                }

                // Writes the count and then four variables per waypoint, indexed from 0. A
                // 3-waypoint plan gives 1 + 3 × 4 = 13 entries. Any exception is dropped, so
                // entries added before a failure stay in the cache.
                if (fPlan != null && fPlan.waypoints != null)
                {
                    // store our memorized flight plan
                    SimVarCache.LocalVariables.Add("(L:FPL_WP_CNT)", new LVarValue(fPlan.waypoints.Count));
                    for (int i = 0; i < fPlan.waypoints.Count; i++)
                    {
                        SimVarCache.LocalVariables.Add("(L:FPL_WP_ALT:" + i.ToString() + ")", new LVarValue(fPlan.waypoints[i].Altitude));
                        SimVarCache.LocalVariables.Add("(L:FPL_WP_LAT:" + i.ToString() + ")", new LVarValue(fPlan.waypoints[i].Latitude));
                        SimVarCache.LocalVariables.Add("(L:FPL_WP_LON:" + i.ToString() + ")", new LVarValue(fPlan.waypoints[i].Longitude));
                        SimVarCache.LocalVariables.Add("(L:FPL_WP_ICAO:" + i.ToString() + ", String)", new LVarValue(fPlan.waypoints[i].Icao));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The dialog receives whether the simulator process is running. Errors from that check or
        /// from the dialog are logged with their stack trace.
        /// </summary>
        private void bLvarToBVar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TormeLia.MsfsBvarHook.LvarToBvarConfig dlg = new TormeLia.MsfsBvarHook.LvarToBvarConfig(IsSimulatorRunning());
                dlg.Owner = this;
                dlg.Show();
            }
            catch (Exception ex)
            {
                profile.logIt("Error when accessing the sim process: " + ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        private void bBvarToAc_Click(object sender, RoutedEventArgs e)
        {
            TormeLia.MsfsBvarHook.ManageMappings dlg = new TormeLia.MsfsBvarHook.ManageMappings();
            dlg.Owner = this;
            dlg.Show();
        }

        /// <summary>
        /// Toggles event collection. When checked, it opens the observer, writes a command into the
        /// JSON client data area and subscribes to input events. When unchecked, it writes the stop
        /// command, sets the request period to NEVER and unsubscribes. Nothing happens while Sim is
        /// null.
        /// </summary>
        private void bGetEvents_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                if (bGetEvents.IsChecked == true)
                {
                    eventObserver = new Scripting.EventObserver();
                    eventObserver.Closing += EventObserver_Closing;
                    eventObserver.Show();

                    lVarDefComm.lvars = new List<string>();
                    // Each command goes into a fresh buffer of CLIENT_AREA_SIZE bytes that is
                    // cleared to zero, with the ASCII command copied to its start. The bytes after
                    // the text stay zero, which ends the string.
                    lvarDefJson.json = new byte[CLIENT_AREA_SIZE];

                    byte[] bytes = Encoding.ASCII.GetBytes("StartCollectEvents");
                    for (int i = 0; i < CLIENT_AREA_SIZE; i++)
                    {
                        lvarDefJson.json[i] = 0;
                    }
                    bytes.CopyTo(lvarDefJson.json, 0);

                    Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarDefJson);
                    // The area is read back every visual frame, and only when it changed, under
                    // the GET_EVENTS request.
                    Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA, DATA_REQUESTS.GET_EVENTS, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_PERIOD.VISUAL_FRAME, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);

                    // Connect is checked for null before subscribing, so a wrapper without a
                    // SimConnect instance, such as offline, skips input-event subscription.
                    if (Sim.Connect != null)
                    {
                        Sim.Connect.SubscribeInputEvent(0);
                    }
                }
                else
                {
                    // Only a real click closes the observer. When EventObserver_Closing calls in
                    // with a null sender, the window is already closing and its field already
                    // cleared.
                    if (sender != null)
                    {
                        if (eventObserver != null)
                        {
                            eventObserver.Close();
                            eventObserver = null;
                        }
                    }

                    lVarDefComm.lvars = new List<string>();
                    lvarDefJson.json = new byte[CLIENT_AREA_SIZE];

                    byte[] bytes = Encoding.ASCII.GetBytes("StopCollectEvents");
                    for (int i = 0; i < CLIENT_AREA_SIZE; i++)
                    {
                        lvarDefJson.json[i] = 0;
                    }
                    bytes.CopyTo(lvarDefJson.json, 0);

                    Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarDefJson);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA, DATA_REQUESTS.GET_EVENTS, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_PERIOD.NEVER, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);

                    if (Sim.Connect != null)
                    {
                        Sim.Connect.UnsubscribeInputEvent(0);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the observer field and the toggle, then runs the click handler with a null sender
        /// so the stop command is sent without closing the window again.
        /// </summary>
        private void EventObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            eventObserver = null;
            bGetEvents.IsChecked = false;
            bGetEvents_Click(null, null);
        }

        /// <summary>
        /// The variable observer is available only with a Sim and a running script handler.
        /// Unchecking closes it only when the user clicked, following the same null-sender rule as
        /// bGetEvents_Click.
        /// </summary>
        private void bWatchVars_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null && scriptHandlerThread != null)
            {
                if (bWatchVars.IsChecked == true)
                {
                    Scripting.VariableObserver dlg = new Scripting.VariableObserver();
                    variableObserver = dlg;
                    dlg.Closing += VariableObserver_Closing;
                    dlg.Show();
                }
                else
                {
                    if (sender != null)
                    {
                        if (variableObserver != null)
                        {
                            variableObserver.Close();
                            variableObserver = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the observer closes, local variables are cleared, scripts and joysticks are
        /// rebuilt and both timers are started. This rebuild runs even when the observer was closed
        /// from the toggle button.
        /// </summary>
        private void VariableObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            variableObserver = null;
            bWatchVars.IsChecked = false;
            bWatchVars_Click(null, null);

            ClearLocalVariables();
            InitUserScripts();
            InitActiveJoysticks();
            joystickTimer.Start();
            processingTimer.Start();

            // show input panel on top again
            this.Activate();
            this.BringIntoView();
        }

        /// <summary>
        /// The connection is closed before the speech recognizer list is shown.
        /// </summary>
        private void bShowSpeechRecognizers_Click(object sender, RoutedEventArgs e)
        {
            // stop sim connect if opened
            if (Sim != null)
            {
                ButtonDisconnect_Click(null, null);
            }

            VoiceControl.SpeechRecognizerList dlg = new VoiceControl.SpeechRecognizerList();
            dlg.Owner = this;
            dlg.Show();
        }

        /// <summary>
        /// Stores advanced mode in the profile and shows or hides the min, value, max and raw
        /// elements on every axis control. Hidden, unlike Collapsed, keeps their layout space, so
        /// the controls do not shift.
        /// </summary>
        private void cbShowAxisValues_Click(object sender, RoutedEventArgs e)
        {
            profile.AxisAdvancedMode = cbShowAxisValues.IsChecked;
            foreach (UIElement element in axisPanel.Children)
            {
                JoystickAxisControl axisCtrl = (JoystickAxisControl)element;
                axisCtrl.lbAxMin.Visibility = profile.AxisAdvancedMode ? Visibility.Visible : Visibility.Hidden;
                axisCtrl.lbAxVal.Visibility = profile.AxisAdvancedMode ? Visibility.Visible : Visibility.Hidden;
                axisCtrl.lbAxMax.Visibility = profile.AxisAdvancedMode ? Visibility.Visible : Visibility.Hidden;
                axisCtrl.bRaw.Visibility = profile.AxisAdvancedMode ? Visibility.Visible : Visibility.Hidden;
            }
        }
    }
}
