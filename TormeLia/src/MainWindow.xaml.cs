/*
 * Runs the main window's lifecycle. WindowLoaded sets up the timers, input devices and UI, and may
 * either start polling for the simulator or switch to an offline wrapper. connectionTimer_Tick
 * creates the SimConnect session, hooks window messages into HandleSimConnectEvents and starts the
 * handler threads. The moduleWDTimer tick drains queues that other code fills (pending
 * configurations, module states) and keeps the WebAPI LEDs in step with the handler lists.
 * Minimizing or restoring is passed to the gauge handlers through their request queues. Closing
 * stops the timers and subsystems, then saves the profile and window geometry.
 */
using TormeLia.CAN;
using TormeLia.Helpers;
using TormeLia.Recording;
using TormeLia.SaitekPanels;
using TormeLia.Scripting;
using TormeLia.VirtualGauges;
using TormeLia.vMouseSdk;
using TormeLia.WearAndTear;
using TormeLia.WebAPI;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Web.WebView2.Core;
using NAudio.Midi;
using SharpDX.DirectInput;
using SharpDX.XInput;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Point = System.Windows.Point;
using RectangleF = System.Drawing.RectangleF;

namespace TormeLia
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Watchdog tick on the UI thread, started last in WindowLoaded. It loads at most one
        /// queued aircraft configuration, reconciles the LEDs for WebAPI ports 0 and 1, then drains
        /// the module-state queue into the iConnect image.
        /// </summary>
        private void moduleWDTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                string configAc = null;
                // Only one configuration is taken per tick, so further queued entries wait for
                // later ticks.
                if (_LoadConfig.TryDequeue(out configAc))
                {
                    LoadConfiguration(configAc);
                }

                // Port index 0 or 1 is added to profile.WebAPIPort for the tooltip. For example, a
                // base port of 8000 shows 8001 for index 1.
                for (int port = 0; port < 2; port++)
                {
                    // If either list is too short for this index, no handler can exist. The LED is
                    // switched off only when it currently shows the connected icon, comparing
                    // UriSource, so an already-off LED is left alone.
                    if (port >= webApiHandler.Count || port >= webApiHandlerActive.Count)
                    {
                        Image web = FindWebApiLed(port);
                        if (web != null && ((BitmapImage)web.Source).UriSource.Equals(new Uri(Definitions.iconConnected)))
                        {
                            HandleLed(web, false);
                            web.ToolTip = "WebAPI disconnected";
                        }
                    }
                    else if (webApiHandler[port] == null && webApiHandlerActive[port] == true)
                    {
                        webApiHandlerActive[port] = false;
                        Image web = FindWebApiLed(port);
                        if (web != null)
                        {
                            HandleLed(web, false);
                            web.ToolTip = "WebAPI disconnected";
                        }
                    }
                    else if (webApiHandler[port] != null && webApiHandlerActive[port] == false)
                    {
                        webApiHandlerActive[port] = true;
                        Image web = FindWebApiLed(port);
                        if (web != null)
                        {
                            HandleLed(web, true);
                            web.ToolTip = "WebAPI listening on port " + (profile.WebAPIPort + port).ToString();
                        }
                    }
                }
            }
            catch { }

            // This loop sits outside the try above, so it still runs when configuration loading or
            // LED work threw. Every queued state is consumed, and each one overwrites
            // iConnect.Source, so only the last state stays visible.
            while (_ModuleAlive.TryDequeue(out ModuleState s))
            {
                // With the offline wrapper active, entries are still dequeued but discarded, so
                // the queue does not grow.
                if (Sim is SimConnectWrapperOffline)
                {
                    // no need to handle modules if no simulator runs !
                }
                else
                {
                    // A fresh BitmapImage is built for each state. OnLoad caching, set between
                    // BeginInit and EndInit, reads the image fully when EndInit runs.
                    BitmapImage bimg = new BitmapImage();
                    bimg.BeginInit();
                    switch (s.state)
                    {
                        case ModuleState.GREEN:
                            bimg.UriSource = new Uri(Definitions.iconConnected);
                            break;

                        case ModuleState.YELLOW:
                            bimg.UriSource = new Uri(Definitions.iconLedYellow);
                            break;

                        case ModuleState.RED:
                            bimg.UriSource = new Uri(Definitions.iconLedRed);
                            break;
                    }
                    bimg.CacheOption = BitmapCacheOption.OnLoad;
                    bimg.EndInit();
                    iConnect.Source = bimg;
                }
            }
        }

        /// <summary>
        /// Linear search of pnlWebApiStatus for an Image named "iWapi" plus the index, e.g. index 1
        /// looks for "iWapi1". Children of other types are skipped, and null is returned when
        /// nothing matches.
        /// </summary>
        private Image FindWebApiLed(int index)
        {
            foreach (var uiElement in pnlWebApiStatus.Children)
            {
                if (uiElement is Image)
                {
                    Image led = (Image)uiElement;
                    if (led.Name.Equals("iWapi" + index.ToString()))
                    {
                        return led;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The gauge handlers run on their own threads (started in connectionTimer_Tick), so the
        /// window state reaches them as queued GaugeState requests instead of direct calls. Any
        /// state other than Minimized, Normal or Maximized alike, sends MAXIMIZE_HANDLER.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // stop gauges
                if (desktopFipHandler != null)
                {
                    desktopFipHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MINIMIZE_HANDLER));
                }
                if (webFipHandler != null)
                {
                    webFipHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MINIMIZE_HANDLER));
                }
                if (desktopWebHandler != null)
                {
                    desktopWebHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MINIMIZE_HANDLER));
                }
                // With MinimizeToSystemTray the minimized window is also hidden; the Show call in
                // the else branch reverses this.
                if (profile.MinimizeToSystemTray)
                {
                    this.Hide();
                }
            }
            else
            {
                // start gauges
                if (desktopFipHandler != null)
                {
                    desktopFipHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MAXIMIZE_HANDLER));
                }
                if (webFipHandler != null)
                {
                    webFipHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MAXIMIZE_HANDLER));
                }
                if (desktopWebHandler != null)
                {
                    desktopWebHandler._windowStateRequest.Enqueue(new GaugeState(GAUGE_STATE_ACTION.MAXIMIZE_HANDLER));
                }
                if (profile.MinimizeToSystemTray)
                {
                    this.Show();
                }
            }
        }

        /// <summary>
        /// Startup order matters here: the simulator is activated before the timers are created,
        /// DirectInput exists before ScanJoysticks, and moduleWDTimer starts only after the offline
        /// decision has set Sim.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Without administrator rights the EPM and Web FIP buttons are disabled and the WebAPI
            // is switched off. With them, WebAPI is forced on whatever the saved setting says.
            if (!Definitions.IsAdministrator())
            {
                bEpm.IsEnabled = false;
                bWebFips.IsEnabled = false;
                profile.EnableWebAPI = false;
            }
            else
            {
                profile.EnableWebAPI = true;
            }
            // The checkbox reflects the boolean that AddToDllXml returns.
            ButtonLVarHook.IsChecked = profile.AddToDllXml();
            cbJoystickHighSens.IsChecked = profile.AxisHighSensitivityMode;

            ActivateSim(SIMULATOR.MSFS);

            hvarWorker.DoWork += new DoWorkEventHandler(HvarWorker_DoWork);
            hvarWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HvarWorker_RunWorkerCompleted);

            // The enumeration timer is only configured here; nothing in this method starts it.
            enumInputEventTimer = new DispatcherTimer();
            enumInputEventTimer.Interval = TimeSpan.FromSeconds(5);
            enumInputEventTimer.Tick += new EventHandler(EnumInputEventTimer_Tick);

            profile.StartupLog("Simulator activated");
            joystickTimer = new DispatcherTimer();
            // High-sensitivity mode polls every 27 ms instead of 55 ms, about 37 instead of 18
            // polls per second.
            if (profile.AxisHighSensitivityMode)
            {
                joystickTimer.Interval = TimeSpan.FromMilliseconds(27);
            }
            else
            {
                joystickTimer.Interval = TimeSpan.FromMilliseconds(55);
            }
            joystickTimer.Tick += new EventHandler(JoystickTimer_Tick);
            processingTimer = new DispatcherTimer();
            processingTimer.Interval = TimeSpan.FromMilliseconds(50);
            processingTimer.Tick += new EventHandler(ProcessTimer_Tick);
            // One-minute timer; VoiceRecTimer_Tick stops it after its first tick, so it fires once
            // per start.
            voiceRecTimer = new DispatcherTimer();
            voiceRecTimer.Interval = TimeSpan.FromMinutes(1);
            voiceRecTimer.Tick += new EventHandler(VoiceRecTimer_Tick);

            try
            {
                // The helper is looked up relative to the working directory and given at most 2000
                // ms before startup continues. Any failure to start it is swallowed.
                if (File.Exists("DiStarter.exe"))
                {
                    profile.StartupLog("Waking up DirectInput");
                    Process DiStarter = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = "DiStarter.exe",
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true
                        }
                    };
                    DiStarter.Start();
                    DiStarter.WaitForExit(2000);
                    profile.StartupLog("Done");
                }
            }
            catch { }

            directInput = new DirectInput();
            ScanJoysticks();

            // When the check fails, the setting is forced off and the checkbox disabled, so the
            // profile written at close keeps it off.
            if (CheckVJoy())
            {
                bEnablevJoy.IsChecked = profile.VJoyEnabled;
                if (profile.VJoyEnabled == true)
                {
                    StartvJoy();
                }
            }
            else
            {
                profile.VJoyEnabled = false;
                bEnablevJoy.IsChecked = false;
                bEnablevJoy.IsEnabled = false;
            }
            // Same pattern as the block above: the saved setting is honoured only when CheckViGEm
            // succeeds.
            if (CheckViGEm())
            {
                bEnableViGem.IsChecked = profile.ViGEmEnabled;
                if (profile.ViGEmEnabled == true)
                {
                    StartViGEm();
                }
            }
            else
            {
                profile.ViGEmEnabled = false;
                bEnableViGem.IsChecked = false;
                bEnableViGem.IsEnabled = false;
            }
            if (profile.EnableMidi)
            {
                StartMidi();
            }
            ScanSaitek();
            // Web FIPs need administrator rights too; without them the setting is cleared so it
            // persists as off.
            if (!Definitions.IsAdministrator())
            {
                profile.EnableWebFIPs = false;
                bWebFips.IsChecked = false;
                bWebFips.IsEnabled = false;
            }
            else
            {
                profile.StartupLog("Running As Administrator, Web FIPs enabled");
            }

            // The tick is called directly after starting the timer, so the first connection
            // attempt does not wait a full interval.
            if (profile.AutoConnect)
            {
                if (profile.AutoStartSimulator)
                {
                    profile.StartSimulator();
                }

                connectionTimer.Start();

                ProcessingActive = false;
                topLabel.Text = "Waiting for SimConnect";
                topLabel.Cursor = null;
                connectionTimer_Tick(null, null);
            }
            // Setting Minimized raises MainWindow_StateChanged, which may also hide the window to
            // the tray.
            if (profile.AutoMinimize)
            {
                WindowState = WindowState.Minimized;
            }

            // set GUI up
            try
            {
                // sanity check
                CheckScreenSizes();

                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.MainWindowLocationLeft;
                Top = Properties.Settings.Default.MainWindowLocationTop;
                // The grid and both rows grow by the saved panel height minus the XAML base value.
                // For example, a saved 700 gives extra = 150, added to each. Any exception in this
                // block falls back to centring the window.
                double extra = Properties.Settings.Default.PanelRowHeight - 550.0; // 550 is initial MW XAML value of grid
                mainGrid.Height += extra;
                mainRow.Height = new GridLength(mainRow.Height.Value + extra);
                panelRow.Height = new GridLength(panelRow.Height.Value + extra);
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // create icons for voice recognition
            stdIcon = Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.LoAO_Icon.Handle,
                                    Int32Rect.Empty,
                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            // Both icons come from embedded resources; stdIcon and vrecIcon are kept for switching
            // the shown icon later.
            vrecIcon = Imaging.CreateBitmapSourceFromHIcon(Properties.Resources.VoiceRec_Icon.Handle,
                                    Int32Rect.Empty,
                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // Starts with an empty flight plan so later code has a non-null plan.
            currentPlan = new FlightPlan(null);

            // run in offline mode?
            string[] args = Environment.GetCommandLineArgs();
            // Offline mode needs both the flag and a configuration argument. For example, "app.exe
            // -offline X" gives args[1] "-offline" and args[2] "X". With "-offline" alone the
            // length is 2, so this branch is skipped.
            if (args.Length > 2 && args[1] != null && args[1].Equals("-offline"))
            {
                // Stops connection polling and installs the offline wrapper; moduleWDTimer_Tick
                // then discards module states.
                connectionTimer.Stop();
                HandleLed(iConnect, false);
                Sim = new SimConnectWrapperOffline();
                HandleRedLed(iOfflineMode, true);

                CfgDlg_OnLoadAcConfig(args[2]);
            }
            else if (profile.AutoOfflineMode)
            {
                connectionTimer.Stop();
                HandleLed(iConnect, false);
                Sim = new SimConnectWrapperOffline();
                HandleRedLed(iOfflineMode, true);

                // With no stored configuration, the aircraft selection dialog is opened through
                // the label click handler.
                if (profile.AutoOfflineConfig != null)
                {
                    CfgDlg_OnLoadAcConfig(profile.AutoOfflineConfig);
                }
                else
                {
                    // show aircraft selection dialog
                    TopLabel_PreviewMouseUp(null, null);
                }
            }

            moduleWDTimer.Start();
        }

        /// <summary>
        /// One-shot: sends AAO_VOICEREC_OFF with value 1.0 and stops the timer, ending the voice
        /// recognition window.
        /// </summary>
        private void VoiceRecTimer_Tick(object sender, EventArgs e)
        {
            ProcessAaoVirtualEvent("AAO_VOICEREC_OFF", 1.0);
            voiceRecTimer.Stop();
        }

        /// <summary>
        /// The hooks and timers stop first, so no tick or input callback runs against subsystems
        /// while they are shut down. Dialogs close next, then the profile and window geometry are
        /// saved for WindowLoaded to restore.
        /// </summary>
        private void WindowClosing(object sender, EventArgs e)
        {
            try
            {
                if (nIcon != null)
                {
                    nIcon.Visible = false;
                    nIcon.Dispose();
                }
                MouseHook.Stop();
                KeyboardHook.Stop();

                moduleWDTimer.Stop();
                joystickTimer.Stop();
                voiceRecTimer.Stop();
                processingTimer.Stop();
                connectionTimer.Stop();
                disconnectTimer.Stop();

                try
                {
                    // SPI_SETCURSORS with no data reloads the system cursors. A failure is ignored
                    // so shutdown goes on.
                    SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                }
                catch { }

                StopCanInterface();
                StopWebApi();
                StopActionRecorder();
                ShutDownVoiceRecognition();
                StopMidi();
                StopSaitekFips();
                StopSaitekPanels();
                StopvJoy();
                StopViGEm();
                // CloseObservers nulls scriptFileRunner and scriptRun, so the null checks below
                // skip them afterwards.
                CloseObservers();
                StopWearAndTearHandler();

                if (myTracker != null)
                {
                    myTracker.Close();
                }
                if (canObs != null)
                {
                    canObs.Close();
                }
                if (scriptRun != null)
                {
                    scriptRun.Close();
                }
                if (scriptFileRunner != null)
                {
                    scriptFileRunner.Close();
                }
                if (webPages != null)
                {
                    webPages.Close();
                }
                if (wtsDlg != null)
                {
                    wtsDlg.Close();
                }
                if (wtstatusDlg != null)
                {
                    wtstatusDlg.Close();
                }
                if (showVoiceDlg != null)
                {
                    showVoiceDlg.Close();
                }

                // Runs the close-button logic, then waits 500 ms before writing the profile.
                ButtonClose_Click(null, null);
                Thread.Sleep(500);
                profile.WriteXML();

                // These are the values WindowLoaded reads back for position and panel height.
                Properties.Settings.Default.MainWindowLocationLeft = this.Left;
                Properties.Settings.Default.MainWindowLocationTop = this.Top;
                Properties.Settings.Default.PanelRowHeight = panelRow.Height.Value;
                Properties.Settings.Default.Save();

                // Every key collected in joyerrs is written to the log at shutdown.
                foreach (string key in joyerrs.Keys)
                {
                    profile.logIt(key);
                }
            }
            catch (Exception ex)
            {
                profile.logIt("The app encountered an error while shutting down: " + ex.Message);
            }
            finally
            {
                // The log timer stops even if shutdown threw part way through.
                profile.logTimer.Stop();
            }
        }

        /// <summary>
        /// Each object is closed and then set to null, so repeated calls, and the later checks in
        /// WindowClosing, skip what is already closed.
        /// </summary>
        private void CloseObservers()
        {
            if (variableObserver != null)
            {
                variableObserver.Close();
                variableObserver = null;
            }
            if (eventObserver != null)
            {
                eventObserver.Close();
                eventObserver = null;
            }
            if (scriptFileRunner != null)
            {
                scriptFileRunner.Close();
                scriptFileRunner = null;
            }
            if (scriptRun != null)
            {
                scriptRun.Close();
                scriptRun = null;
            }
            if (scriptRecorder != null)
            {
                scriptRecorder.Close();
                scriptRecorder = null;
            }
        }

        /// <summary>
        /// The attribute lets the catch below receive corrupted-state exceptions such as access
        /// violations on .NET Framework. The hook is added in connectionTimer_Tick and sees every
        /// message sent to the window.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private IntPtr HandleSimConnectEvents(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool isHandled)
        {
            // The shutdown flag is cleared before disposal, so disposal runs once, on the message
            // thread. Sim ends up null even if Dispose throws.
            if (shutdownSimConnect)
            {
                shutdownSimConnect = false;
                try
                {
                    if (Sim != null)
                    {
                        Sim.Dispose();
                        Sim = null;
                    }
                }
                catch
                {
                    Sim = null;
                }
            }
            else
            {
                isHandled = false;
                try
                {
                    // Only the SimConnect user message is marked handled; all other messages pass
                    // on to normal window processing.
                    if (message == WM_USER_SIMCONNECT)
                    {
                        if (Sim != null && Sim.Connect != null)
                        {
                            Sim.Connect.ReceiveMessage();
                            isHandled = true;
                        }
                    }
                }
                catch (Exception ave)
                {
                    profile.logIt("MW: " + ave.Message + " in SimConnect. " + (currentConfig != null ? currentConfig.aircraftId : "no AC"));
                    // A threshold of 0 turns restarts off. With a threshold of 5, the fifth
                    // failure resets the counter, disconnects and restarts connection polling.
                    AccessViolationExceptionCounter++;
                    if (AccessViolationExceptionCounter >= profile.ExceptionThreshold && profile.ExceptionThreshold != 0)
                    {
                        profile.logIt("MW: AccessViolationException overflow - restarting");
                        AccessViolationExceptionCounter = 0;
                        ButtonDisconnect_Click(null, null);
                        connectionTimer.Start();
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Flipping ledOn on every tick makes the connection LED blink while polling.
        /// </summary>
        private void connectionTimer_Tick(object sender, EventArgs e)
        {
            if (ledOn)
            {
                ledOn = false;
            }
            else
            {
                ledOn = true;
            }
            HandleLed(iConnect, ledOn);

            // A session is only attempted when none exists and IsSimulatorRunning reports the
            // simulator is up.
            if (Sim == null)
            {
                if (IsSimulatorRunning())
                {
                    try
                    {
                        // The hook is registered before SimConnect is created, because SimConnect
                        // reports through WM_USER_SIMCONNECT to this window handle.
                        handle = new WindowInteropHelper(this).Handle;
                        handleSource = HwndSource.FromHwnd(handle);
                        handleSource.AddHook(new HwndSourceHook(HandleSimConnectEvents));

                        SimConnect s = new SimConnect("TormeLia", handle, WM_USER_SIMCONNECT, null, 0);
                        Sim = new SimConnectWrapper(s);

                        // The per-session flags and exception counters are reset for the new
                        // connection.
                        SimulationRunning = false;
                        ViewReady = false;
                        AccessViolationExceptionCounter = 0;
                        SimConnectExceptionCounter = 0;

                        profile.StartupLog("SimConnect established");

                        HandleLed(iConnect, true);
                        // Connection polling hands over to disconnectTimer once the session
                        // exists.
                        connectionTimer.Stop();
                        disconnectTimer.Start();

                        
                        ButtonLVarProcessing.IsEnabled = false;
                        AaoIngamePanelMenu.IsEnabled = true;

                        ProcessingActive = false;
                        topLabel.Text = "Waiting for aircraft data";
                        midiEventList.Clear();

                        InitDataRequest();
                        PositionInitialized = false;
                        PosInitCounter = 0;
                        // A single position request is issued once; PositionInitialized and
                        // PosInitCounter were reset just before for it.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.POSINIT_LOOP, DEFINITIONS.USER_DATA,
                                   SimConnect.SIMCONNECT_OBJECT_ID_USER, // This object gets the data requested
                                   SIMCONNECT_PERIOD.ONCE,              // How often should we request it ? 
                                   SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);

                        StartScriptHandler();

                        // The Thread.Sleep calls in this block run on the UI thread, so the window
                        // does not respond during each 500 ms wait.
                        if (profile.EnableWebAPI)
                        {
                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            StartWebApi();
                            profile.StartupLog("Web API established");
                        }

                        if (profile.CanDevicesEnabled)
                        {
                            StartCanInterface();
                        }

                        // wait a second for startup
                        System.Threading.Thread.Sleep(500);

                        // Each handler starts only when its hardware or list is present, its
                        // setting is on and no handler exists yet. The thread is created only if
                        // its field is null, so a reconnect does not start a second thread.
                        if (fipsPresent && fipHandler == null && profile.EnableSaitekFips)
                        {
                            bRestoreFipGauges.IsEnabled = false;
                            bSaitekFipSetup.IsEnabled = false;

                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            _signal.Set();
                            if (fipHandlerThread == null)
                            {
                                fipHandlerThread = new Thread(ThreadProcFips);
                                fipHandlerThread.Start();
                            }
                            profile.StartupLog("FipHandler established");
                        }

                        if (panelsPresent && panelHandler == null && profile.EnableSaitekPanels)
                        {
                            bElectricalSaitek.IsEnabled = false;
                            bSaitekHardware.IsEnabled = false;

                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            _signal.Set();
                            if (panelHandlerThread == null)
                            {
                                panelHandlerThread = new Thread(ThreadProcPanels);
                                panelHandlerThread.Start();
                            }
                            profile.StartupLog("Panel handler established");
                        }

                        if (desktopFipHandler == null && profile.EnableDektopFIPs)
                        {
                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            _signal.Set();
                            if (desktopFipHandlerThread == null)
                            {
                                desktopFipHandlerThread = new Thread(ThreadProcDesktopFips);
                                // The desktop and web gauge threads are set to STA apartment,
                                // which WPF windows created on them require.
                                desktopFipHandlerThread.SetApartmentState(ApartmentState.STA);
                                desktopFipHandlerThread.Start();
                            }
                            profile.StartupLog("Gauge handler established");
                        }

                        if (profile.WebFips.FipsList.Count > 0 && webFipHandler == null && profile.EnableWebFIPs)
                        {
                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            _signal.Set();
                            if (webFipHandlerThread == null)
                            {
                                webFipHandlerThread = new Thread(ThreadProcWebFips);
                                webFipHandlerThread.SetApartmentState(ApartmentState.STA);
                                webFipHandlerThread.Start();
                            }
                            profile.StartupLog("Web gauge handler established");
                        }

                        if (profile.DesktopWebs.FipsList.Count > 0 && desktopWebHandler == null && profile.EnableDektopWebs)
                        {
                            // wait a second for startup
                            System.Threading.Thread.Sleep(500);
                            _signal.Set();
                            if (desktopWebHandlerThread == null)
                            {
                                desktopWebHandlerThread = new Thread(ThreadProcDesktopWebs);
                                desktopWebHandlerThread.SetApartmentState(ApartmentState.STA);
                                desktopWebHandlerThread.Start();
                            }
                            profile.StartupLog("Desktop Web handler established");
                        }
                        profile.StartupLog("Startup complete");
                    }
                    catch
                    {
                        // Only failed connection attempts count; ticks where the simulator is not
                        // running leave errorTimeout unchanged.
                        errorTimeout++;
                    }
                }
            }
            // After more than 600 failed attempts, polling stops and the user is told to retry.
            if (errorTimeout > 600)
            {
                connectionTimer.Stop();
                AaoMessageBox.Show(this, "Unable to connect to simulator!" +
                    Environment.NewLine + "Please try again!");
            }
        }

        /// <summary>
        /// Reads simulator values from SimVarCache.LocalVariables, keyed by DREF strings. It
        /// detects aircraft changes and copies position data into currentAircraftData.
        /// </summary>
        private void xPlaneDataTimer_Tick(object sender, EventArgs e)
        {
            LVarValue local;
            // Name handling waits until stringComplete is set, so a partly received name does not
            // trigger a reload.
            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/aircraft/view/acf_ui_name, String)", out local) &&
                local.stringComplete)
            {
                // simulator in flight and we dont have aircraft name ? load default
                if (local.strVal != string.Empty)
                {
                    if (currentAircraftTitle.title == null ||
                        (!currentAircraftTitle.title.Equals(local.strVal)))
                    {
                        // check for partial title in xml ? 
                        if ((currentAircraftTitle.title == null) ||
                            (!currentAircraftTitle.title.Contains(local.strVal) && 
                             !local.strVal.Contains(currentAircraftTitle.title)) )
                        {
                            currentAircraftTitle.title = local.strVal;

                            ClearConfig();
                            spLoadedFromMaster.Visibility = Visibility.Hidden;
                            rectLock.Visibility = Visibility.Hidden;
                            cbLoadedFromMaster.IsChecked = false;
                            lbLoadedFromMaster.Content = "";
                            // An unknown name gets a new configuration, using the name for both
                            // constructor arguments. It is added to the profile, and configChanged
                            // is set so it will be saved.
                            currentConfig = profile.GetConfig(currentAircraftTitle.title);
                            if (currentConfig == null)
                            {
                                currentConfig = new AircraftConfiguration(
                                    currentAircraftTitle.title,
                                    currentAircraftTitle.title);
                                profile.configDb.acConfigs.Add(currentConfig);
                                profile.configChanged = true;
                            }

                            ProcessingActive = true;
                            topLabel.Text = currentAircraftTitle.title;

                            ClearLocalVariables();

                            // Adds the name dataref to the AC_DATA definition so the request below
                            // fetches it.
                            Sim.AddToDataDefinition(DEFINITIONS.AC_DATA, "sim/aircraft/view/acf_ui_name", "String250",
                                SIMCONNECT_DATATYPE.STRING256, 0.0f, 0);

                            // set override_joysticks on
                            XPlaneInterface.Instance.SetDataRef("sim/operation/override/override_joystick", 1);
                            
                            InitUserScripts();
                            InitActiveJoysticks();
                        }
                    }
                }
                // This request is sent on every tick once the name is complete, whether or not the
                // aircraft changed.
                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                            SimConnect.SIMCONNECT_OBJECT_ID_USER,
                            SIMCONNECT_PERIOD.ONCE,
                            SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
            }

            // Position values are copied only when present; a missing entry keeps the previous
            // value.
            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/flightmodel/position/latitude)",
                out local))
            {
                currentAircraftData.latitude = local.dVal;
            }
            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/flightmodel/position/longitude)",
                out local))
            {
                currentAircraftData.longitude = local.dVal;
            }
            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/flightmodel2/position/pressure_altitude)",
                out local))
            {
                currentAircraftData.altitude = local.dVal;
            }

            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/cockpit2/gauges/indicators/ground_speed_kt)",
                out local))
            {
                // Convert.ToInt64 rounds to the nearest integer, with ties going to even: 12.5
                // becomes 12 and 13.5 becomes 14.
                currentAircraftData.groundSpeed = Convert.ToInt64(local.dVal);
            }
            if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/flightmodel/failures/onground_any)",
                out local))
            {
                currentAircraftData.simOnGround = Convert.ToInt64(local.dVal);
            }
        }
    }
}
