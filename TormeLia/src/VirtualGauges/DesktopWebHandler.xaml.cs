/*
 * Hosts a set of desktop web gauge windows and keeps them matched to the aircraft currently loaded
 * in the simulator, or to a named configuration when the window is opened offline. Each gauge is
 * described by a DesktopWebDef in profile.DesktopWebs.FipsList. CreateDesktopFip opens either a
 * WPF or a WinForms window for a definition, and the caller then adds that window to activeWindows
 * and wires a DesktopWebControl into fipsPanel; CloseFip undoes both steps. Live SimConnect
 * messages reach the handlers through a window-message hook, and each aircraft data reply picks a
 * layout template and applies it with Cw_OnApplyLayout. Two dispatcher timers then run the window:
 * the data timer drains the request and stop queues, and the display timer follows
 * MainWindow.ProcessingActive and refreshes labels.
 */
using TormeLia.VirtualGauges;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TormeLia.VirtualGauges
{
    public partial class DesktopWebHandler : Window
    {
        /// <summary>
        /// Open gauge windows of both kinds. ActivateFIPs, CloseFIPs and RemoveActiveWindow keep
        /// this list in step with FipsList. Index-based show and hide requests index into this list
        /// directly.
        /// </summary>
        List<IDesktopWebWindow> activeWindows = new List<IDesktopWebWindow>();
        /// <summary>
        /// Shared singleton that holds the configurations, the templates and the live FipsList that
        /// this window edits.
        /// </summary>
        Definitions profile = Definitions.Instance;

        /// <summary>
        /// Data definition IDs. AC_DATA carries the aircraft title and category, and CAUSE_ERROR is
        /// used only by PrepareErrorBaseline.
        /// </summary>
        public enum DEFINITIONS
        {
            AC_DATA,
            CAUSE_ERROR
        }

        /// <summary>
        /// Receives the AC_DATA reply. The two fields must stay in the same order and size as the
        /// two STRING256 entries added in initDataRequest, because the reply is marshalled into
        /// this struct byte for byte with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string category;
        };

        /// <summary>
        /// Client event IDs passed to SubscribeToSystemEvent and compared with uEventID in the
        /// event handlers.
        /// </summary>
        public enum EVENTS
        {
            PAUSE,
            FLIGHTLOAD,
            AIRCRAFTLOAD
        };

        /// <summary>
        /// Request IDs. REQUEST_AC_DATA is matched against dwRequestID when object data arrives,
        /// and SYSTEM_STATE tags the AircraftLoaded state query.
        /// </summary>
        public enum DATA_REQUESTS
        {
            NO_REQUEST,
            REQUEST_AC_DATA,
            SYSTEM_STATE
        }

        /// <summary>
        /// Notification group ID; no call in this class uses it.
        /// </summary>
        public enum NOTIFICATION_GROUPS
        {
            EVENTS_GROUP
        };

        /// <summary>
        /// The SimConnect constructor is given this message number, and HandleSimConnectEvents
        /// reacts only to it.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 0x348D;    // Win Message definition

        /// <summary>
        /// Native handle of this window. It is set only in online mode and is what SimConnect posts
        /// its messages to.
        /// </summary>
        private IntPtr handle;
        private HwndSource handleSource;
        /// <summary>
        /// Null until Loaded runs. It is set to null again after the simulator quits or this window
        /// closes, and the data timer does nothing while it is null.
        /// </summary>
        private SimConnectWrapper Sim;
        /// <summary>
        /// The data and display timers both start at 250 ms. They start in Loaded when offline and
        /// on the first aircraft data reply when online.
        /// </summary>
        private DispatcherTimer dataTimer;
        private DispatcherTimer displayTimer;
        /// <summary>
        /// Once set, stays true: later timer ticks close the window and incoming aircraft data is
        /// ignored.
        /// </summary>
        private bool AppIsStopping = false;
        private bool simpaused = false;
        /// <summary>
        /// Tells the message hook to dispose Sim on the next window message of any kind.
        /// </summary>
        private bool shutdownSimConnect = false;
        /// <summary>
        /// Last aircraft title and category received from the simulator.
        /// </summary>
        private acStruct currentAircraftTitle;
        private AircraftConfiguration currentConfig;
        /// <summary>
        /// File name reported by the FlightLoaded or AircraftLoaded notifications. Used as a second
        /// key for finding a configuration when the title lookup fails.
        /// </summary>
        private string airFile;
        private DesktopWebTemplate currentTemplate;
        /// <summary>
        /// While true, the next SimConnect exception is not logged; its send ID is stored in
        /// forceErrorSendId as the base for the errloc offset.
        /// </summary>
        private bool forceError;
        private uint forceErrorSendId = 0;
        /// <summary>
        /// Value of MainWindow.ProcessingActive seen on the previous display tick, used to detect
        /// when it changes.
        /// </summary>
        private bool processingActive = false;
        /// <summary>
        /// Requests from other code for show, hide, minimize and layout changes. Each data tick
        /// takes at most one, so at 250 ms at most four are handled per second.
        /// </summary>
        public readonly ConcurrentQueue<GaugeState> _windowStateRequest = new ConcurrentQueue<GaugeState>();
        /// <summary>
        /// Any value queued here makes the next timer tick stop both timers and close the window;
        /// the value itself is never read.
        /// </summary>
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();
        /// <summary>
        /// Last minimize or maximize applied to all gauge windows. TOGGLE_FIPS flips it, and it
        /// starts as MAXIMIZE_FIPS, so the first toggle minimizes.
        /// </summary>
        GAUGE_STATE_ACTION lastAction = GAUGE_STATE_ACTION.MAXIMIZE_FIPS;
        bool offlineMode = false;
        /// <summary>
        /// Source of the myId of each new gauge window. It only counts up and is shared by both
        /// window kinds, so IDs are unique across the lifetime of this handler.
        /// </summary>
        int fipsID = 0;

        /// <summary>
        /// A non-null configName selects offline mode with that configuration preloaded; null means
        /// connect to the simulator in Loaded. The timers are only created here, not started.
        /// </summary>
        public DesktopWebHandler(string configName)
        {
            InitializeComponent();
            Topmost = Definitions.Instance.BringToFront;
            Loaded += DesktopFIPHandler_Loaded;
            Closing += DesktopFIPHandler_Closing;
            displayTimer = new DispatcherTimer();
            displayTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            displayTimer.Tick += DisplayTimer_Tick;
            dataTimer = new DispatcherTimer();
            dataTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            dataTimer.Tick += DataTimer_Tick;

            if (configName != null)
            {
                offlineMode = true;
                currentConfig = profile.GetConfig(configName);
            }
        }

        /// <summary>
        /// Hook on every message sent to this window. The attribute lets the empty catch blocks
        /// also catch corrupted-state exceptions thrown from native SimConnect code.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private IntPtr HandleSimConnectEvents(IntPtr hWnd, Int32 message, IntPtr wParam, IntPtr lParam, ref bool isHandled)
        {
            // Shutdown branch. It runs on the first message after Closing sets the flag and
            // disposes Sim if the direct Dispose in Closing left it set. It leaves isHandled
            // untouched.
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
                // Default to not handled so that WPF still processes every other message normally.
                isHandled = false;
                try
                {
                    // ReceiveMessage dispatches the pending SimConnect data to the handlers
                    // registered in initDataRequest, on this UI thread.
                    if ((message == WM_USER_SIMCONNECT) && (Sim != null))
                    {
                        Sim.Connect.ReceiveMessage();  // this throws an exception sometimes if the _simconnect isnt fully established yet.
                        isHandled = true;
                    }
                }
                catch
                {
                    Console.WriteLine("dfh ave");
                }
            }
            
            // The return value is ignored by WPF unless isHandled is true; zero is the usual
            // result for a handled message.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs one step of the request queue per tick. The stop check comes first so that a quit
        /// is handled even after Sim has been set to null. An exception thrown here drops that
        /// tick's request without stopping the timer.
        /// </summary>
        private void DataTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (AppIsStopping || _stop.TryDequeue(out bool foo))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }

                // Requests wait in the queue while there is no connection. In offline mode Sim is
                // the offline wrapper, so requests are processed.
                if (Sim == null)
                {
                    return;
                }

                // HIDE_FIP and SHOW_FIP act on every window whose url equals gaugeName, which may
                // be several. If gaugeName is null they act on activeWindows[index] instead, when
                // that index is below the list count.
                if (_windowStateRequest.TryDequeue(out GaugeState gs))
                {
                    if (gs.action == GAUGE_STATE_ACTION.HIDE_FIP)
                    {
                        if(gs.gaugeName != null)
                        {
                            for (int i = 0; i < activeWindows.Count; i++)
                            {
                                if (activeWindows[i].myDefinition.url.Equals(gs.gaugeName))
                                {
                                    activeWindows[i].SetVisibility(false);
                                }
                            }
                        }
                        else
                        {
                            if (gs.index < activeWindows.Count)
                            {
                                activeWindows[gs.index].SetVisibility(false);
                            }
                        }
                    }
                    else if (gs.action == GAUGE_STATE_ACTION.SHOW_FIP)
                    {
                        if (gs.gaugeName != null)
                        {
                            for (int i = 0; i < activeWindows.Count; i++)
                            {
                                if (activeWindows[i].myDefinition.url.Equals(gs.gaugeName))
                                {
                                    activeWindows[i].SetVisibility(true);
                                }
                            }
                        }
                        else
                        {
                            if (gs.index < activeWindows.Count)
                            {
                                activeWindows[gs.index].SetVisibility(true);
                            }
                        }
                    }
                    else if (gs.action == GAUGE_STATE_ACTION.MINIMIZE_HANDLER)
                    {
                        // Minimizing with MinimizeToSystemTray also takes this window and each
                        // gauge window off the taskbar. Gauge windows that have neither a form nor
                        // a WPF window are skipped.
                        WindowState = WindowState.Minimized;

                        if (profile.MinimizeToSystemTray)
                        {
                            ShowInTaskbar = false;
                            foreach (IDesktopWebWindow win in activeWindows)
                            {
                                if (win.myDefinition.myForm != null)
                                {
                                    win.myDefinition.myForm.ShowInTaskbar = false;
                                }
                                else if (win.myDefinition.myWpf != null)
                                {
                                    win.myDefinition.myWpf.ShowInTaskbar = false;
                                }
                            }
                        }
                    }
                    else if (gs.action == GAUGE_STATE_ACTION.MAXIMIZE_HANDLER)
                    {
                        // Reverses MINIMIZE_HANDLER: taskbar buttons come back first, then the
                        // window is restored to normal.
                        if (profile.MinimizeToSystemTray)
                        {
                            ShowInTaskbar = true;
                            foreach (IDesktopWebWindow win in activeWindows)
                            {
                                if (win.myDefinition.myForm != null)
                                {
                                    win.myDefinition.myForm.ShowInTaskbar = true;
                                }
                                else if (win.myDefinition.myWpf != null)
                                {
                                    win.myDefinition.myWpf.ShowInTaskbar = true;
                                }
                            }
                        }
                        WindowState = WindowState.Normal;
                    }
                    else if (gs.action == GAUGE_STATE_ACTION.RELOAD_LAYOUT)
                    {
                        // A template queued in profile.deskWebsTemplateToLoad takes priority and
                        // is cleared after use, so it is applied only once. Otherwise the current
                        // layout is rebuilt.
                        if (profile.deskWebsTemplateToLoad != null)
                        {
                            Cw_OnApplyLayout(profile.deskWebsTemplateToLoad.guid);
                            profile.deskWebsTemplateToLoad = null;
                        }
                        else if(currentTemplate != null)
                        {
                            Cw_OnApplyLayout(currentTemplate.guid);
                        }
                    }
                    else if(gs.action == GAUGE_STATE_ACTION.NEXT_LAYOUT)
                    {
                        // Steps to the next template by list position, wrapping around: with 3
                        // templates and the current one at index 2, index 3 wraps to 0. If the
                        // current guid is not in the list, nothing happens.
                        if(currentTemplate != null)
                        {
                            for (int i = 0; i < profile.DesktopWebTemplates.Count; i++)
                            {
                                if (profile.DesktopWebTemplates[i].guid.Equals(currentTemplate.guid))
                                {
                                    int index = i + 1;
                                    if (index >= profile.DesktopWebTemplates.Count)
                                    {
                                        index = 0;
                                    }
                                    Cw_OnApplyLayout(profile.DesktopWebTemplates[index].guid);
                                    break;
                                }
                            }  
                        }
                    }
                    else if (gs.action == GAUGE_STATE_ACTION.PREVIOUS_LAYOUT)
                    {
                        // Same lookup stepping backwards: from index 0 of 3 templates it wraps to
                        // index 2.
                        if (currentTemplate != null)
                        {
                            for (int i = 0; i < profile.DesktopWebTemplates.Count; i++)
                            {
                                if (profile.DesktopWebTemplates[i].guid.Equals(currentTemplate.guid))
                                {
                                    int index = i - 1;
                                    if (index < 0)
                                    {
                                        index = profile.DesktopWebTemplates.Count - 1;
                                    }
                                    Cw_OnApplyLayout(profile.DesktopWebTemplates[index].guid);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other action is stored as lastAction. Only MINIMIZE_FIPS and
                        // MAXIMIZE_FIPS then change the windows; a stored value other than
                        // MAXIMIZE_FIPS makes the next toggle maximize.
                        if (gs.action == GAUGE_STATE_ACTION.TOGGLE_FIPS)
                        {
                            if (lastAction == GAUGE_STATE_ACTION.MAXIMIZE_FIPS)
                            {
                                lastAction = GAUGE_STATE_ACTION.MINIMIZE_FIPS;
                            }
                            else
                            {
                                lastAction = GAUGE_STATE_ACTION.MAXIMIZE_FIPS;
                            }
                        }
                        else
                        {
                            lastAction = gs.action;
                        }

                        switch (lastAction)
                        {
                            case GAUGE_STATE_ACTION.MINIMIZE_FIPS:
                                foreach (var win in activeWindows)
                                {
                                    // The two window kinds use different state enums (WinForms
                                    // FormWindowState and WPF WindowState), so each kind is cast
                                    // and set on its own.
                                    if(win is DesktopWebForm)
                                    {
                                        ((DesktopWebForm)win).WindowState = System.Windows.Forms.FormWindowState.Minimized;
                                    }
                                    else if (win is DesktopWebWpf)
                                    {
                                        ((DesktopWebWpf)win).WindowState = WindowState.Minimized;
                                    }
                                }
                                break;

                            case GAUGE_STATE_ACTION.MAXIMIZE_FIPS:
                                foreach (var win in activeWindows)
                                {
                                    if (win is DesktopWebForm)
                                    {
                                        ((DesktopWebForm)win).WindowState = System.Windows.Forms.FormWindowState.Normal;
                                    }
                                    else if (win is DesktopWebWpf)
                                    {
                                        ((DesktopWebWpf)win).WindowState = WindowState.Normal;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Follows MainWindow.ProcessingActive, then refreshes labels and tunes its own interval.
        /// Windows are opened or closed only when the flag changes, not on every tick.
        /// </summary>
        private void DisplayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if(MainWindow.ProcessingActive != processingActive)
                {
                    // Going from active to inactive closes every gauge window. The definitions
                    // stay in FipsList so the windows can be rebuilt later.
                    if (MainWindow.ProcessingActive == false && processingActive == true)
                    {
                        CloseFIPs();
                    }
                    // Going from inactive to active rebuilds the windows from FipsList only when
                    // none are already open.
                    if (MainWindow.ProcessingActive == true && processingActive == false && activeWindows.Count == 0)
                    {
                        ActivateFIPs();
                    }
                    processingActive = MainWindow.ProcessingActive;
                }
                if (processingActive == false)
                {
                    return;
                }

                // Time is measured from here so that the interval below reflects how long the
                // label refresh took.
                long startTicks = DateTime.Now.Ticks;
                if (_stop.TryDequeue(out bool bar))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }

                // Each window has its own try block so that one window failing to refresh does not
                // skip the windows after it.
                foreach (IDesktopWebWindow win in activeWindows)
                {
                    try
                    {
                        if (win.PositionChanged)
                        {
                            win.myDefinition.myControl.UpdateLabels();
                        }
                    }
                    catch
                    {

                    }
                }
                long endTicks = DateTime.Now.Ticks;
                TimeSpan elapsed = new TimeSpan(endTicks - startTicks);
                // The interval follows the measured work time, with a 100 ms floor and a 10 ms
                // dead band. Trace from 250 ms: work of 5 ms sets 100 ms, and a later 180 ms run
                // sets 180 ms through the else branch. Interval.Milliseconds is only the
                // millisecond component, so it equals the whole interval only while the interval
                // stays under one second.
                if (elapsed.TotalMilliseconds < 100 || (elapsed.TotalMilliseconds < displayTimer.Interval.Milliseconds && Math.Abs(elapsed.TotalMilliseconds - displayTimer.Interval.Milliseconds) > 10))
                {
                    // A run under 100 ms uses 100; a shorter but still slow run uses its own
                    // rounded length.
                    int nextTimer = (elapsed.TotalMilliseconds < 100) ? 100 : Convert.ToInt32(elapsed.TotalMilliseconds);
                    if (nextTimer != displayTimer.Interval.Milliseconds)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = new TimeSpan(0, 0, 0, 0, nextTimer);
                        displayTimer.Start();
                    }
                }
                else
                {
                    // Reached for runs at or above the current interval, or within 10 ms of it;
                    // the interval grows to the run time when that differs by more than 10 ms.
                    if (elapsed.TotalMilliseconds > 100 && Math.Abs(elapsed.TotalMilliseconds - displayTimer.Interval.Milliseconds) > 10)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(elapsed.TotalMilliseconds));
                        displayTimer.Start();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs on every close, whether from a stop request, a load failure or the user. Only
        /// closes not caused by a stop request notify the main window.
        /// </summary>
        private void DesktopFIPHandler_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!AppIsStopping)
            {
                // Puts a DESKWEBHANDLERCLOSED event on the main window's input queue so the rest
                // of the program learns this window went away.
                InputEvent ie = new AaoVirtualEvent("DESKWEBHANDLERCLOSED");
                MainWindow._InputEventQueue.Enqueue(ie);
            }
            // The timers are stopped before the gauge windows are closed so that no tick runs
            // against the list while it is being emptied.
            dataTimer.Stop();
            displayTimer.Stop();

            CloseFIPs();
            try
            {
                // Position saving is best effort; a settings failure does not stop the close.
                Properties.Settings.Default.DesktopWebsWindowLocationLeft = Left;
                Properties.Settings.Default.DesktopWebsWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch
            {

            }
            // Setting the flag as well means that, if the direct Dispose below throws and leaves
            // Sim set, the message hook retries the dispose on the next message.
            shutdownSimConnect = true;
            if (Sim != null)
            {
                try
                {
                    Sim.Dispose();
                    Sim = null;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Restores the window, then starts either the offline wrapper or a live SimConnect
        /// session. An offline configuration also applies its layout at once.
        /// </summary>
        private void DesktopFIPHandler_Loaded(object sender, RoutedEventArgs e)
        {
            processingActive = false;
            if (profile.AutoMinimize)
            {
                WindowState = WindowState.Minimized;
            }

            try
            {
                // If reading the saved position fails, the window falls back to centring on its
                // owner.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.DesktopWebsWindowLocationLeft;
                Top = Properties.Settings.Default.DesktopWebsWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            try
            {
                simpaused = false;
                if (offlineMode)
                {
                    // Offline there are no simulator messages to wait for, so both timers start at
                    // once.
                    Sim = new SimConnectWrapperOffline();
                    dataTimer.Start();
                    displayTimer.Start();
                    
                }
                else
                {
                    // The native handle exists only once the window has been created, which is why
                    // the hook and SimConnect are set up here and not in the constructor.
                    handle = new WindowInteropHelper(this).Handle;

                    // The hook is attached before SimConnect is created, so no SimConnect message
                    // can arrive unhandled.
                    handleSource = HwndSource.FromHwnd(handle);
                    handleSource.AddHook(HandleSimConnectEvents);

                    SimConnect _simconnect = new SimConnect("DesktopWebHandler", handle, WM_USER_SIMCONNECT, null, 0);
                    Sim = new SimConnectWrapper(_simconnect);

                    // Online, the timers are not started here; the first aircraft data reply
                    // starts them.
                    initDataRequest();
                }
                
            }
            catch (Exception ex)
            {
                // Any failure to start is logged with StartupLog and the window is closed. Closing
                // then reports it to the main window because AppIsStopping is still false.
                profile.StartupLog("Error in DesktopWebHander Load: " + ex.Message);
                Close();
            }
            // Offline layout choice. The profile default is used unless the check against the
            // configuration's template guid fails, in which case the template list is searched for
            // that guid; if the search finds nothing, the default stays.
            if(offlineMode && currentConfig != null)
            {
                currentTemplate = profile.DefaultDeskWebTemplate;

                if (currentTemplate == null || !currentTemplate.Equals(currentConfig.desktopWebsTemplateGuid))
                {
                    foreach (DesktopWebTemplate l in profile.DesktopWebTemplates)
                    {
                        if (l.guid.Equals(currentConfig.desktopWebsTemplateGuid))
                        {
                            currentTemplate = l;
                            break;
                        }
                    }
                }
                if (currentTemplate != null)
                {
                    Cw_OnApplyLayout(currentTemplate.guid);
                }
            }
        }

        private void MyFipControl_OnDeSelect(DesktopWebDef _args)
        {
           
        }

        /// <summary>
        /// Only WinForms gauges flagged as apps react to selection, by bringing their app to the
        /// front; selecting a WPF gauge does nothing here.
        /// </summary>
        private void MyFipControl_OnSelect(DesktopWebDef _args)
        {
            if (_args.myForm != null)
            {
                if (_args.myForm.isApp)
                {
                    _args.myForm.BringAppToFront();
                }
            }
        }

        /// <summary>
        /// Copies depth first: subfolders are created and filled before the files of the current
        /// folder are copied. FileInfo.CopyTo without overwrite throws if a target file already
        /// exists.
        /// </summary>
        private void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name));
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Adds a new 512x512 gauge at zoom 100. It opens the window, wires a control into the
        /// panel, and records the definition in both FipsList and activeWindows.
        /// </summary>
        private void BAddFip_Click(object sender, RoutedEventArgs e)
        {
            DesktopWebDef def = new DesktopWebDef();
            def.myGuid = Guid.NewGuid();
            // With no gauges open, the first one goes 200 to the right of and 100 below this
            // window.
            int newx = (Convert.ToInt32(Left)+200);
            int newy = (Convert.ToInt32(Top)+100);
            def.zoom = 100;

            //this can be "visual" offset
            if (activeWindows.Count > 0)
            {
                // Sentinel starts larger than any screen coordinate. The loop then finds the
                // smallest x and the smallest y among the open gauges, which may come from
                // different gauges.
                newx = 1000000000;
                newy = 1000000000;
                foreach (var win in activeWindows)
                {
                    if(win.myDefinition.xPos < newx)
                    {
                        newx = win.myDefinition.xPos;
                    }
                    if (win.myDefinition.yPos < newy)
                    {
                        newy = win.myDefinition.yPos;
                    }
                }
            }

            //we like this to be dependent on size of fips; hence the 512
            def.xPos = newx + ((activeWindows.Count % 3) * 512);
            // Lays gauges out in rows of three, 512 apart. With 4 gauges open and the minimum
            // corner at (100, 50), count 4 gives column 1 and row 1, so the new gauge goes at
            // (612, 562).
            def.yPos = newy + ((activeWindows.Count / 3) * 512);

            def.xSize = 512;
            def.ySize = 512;
            // CreateDesktopFip fills def.myForm or def.myWpf, which is what the checks below test.
            CreateDesktopFip(def);

            def.myControl = new DesktopWebControl(def);
            def.myControl.OnSelect += MyFipControl_OnSelect;
            def.myControl.OnDeSelect += MyFipControl_OnDeSelect;
            def.myControl.OnResetPosAndSize += MyControl_OnResetPosAndSize;
            def.myControl.OnMoveFullUp += MyControl_OnMoveFullUp;
            def.myControl.OnMoveFullLeft += MyControl_OnMoveFullLeft;
            def.myControl.OnMoveFullDown += MyControl_OnMoveFullDown;
            def.myControl.OnMoveFullRight += MyControl_OnMoveFullRight;
            def.myControl.OnChangeWebType += MyControl_OnChangeWebType;
            fipsPanel.Children.Add(def.myControl);

            profile.DesktopWebs.FipsList.Add(def);

            // The new window takes the lock state from the checkbox at once; ActivateFIPs sets it
            // the same way through LockFIPs.
            if (def.myForm != null)
            {
                activeWindows.Add(def.myForm);
                def.myForm.SetLockMode(cbFipsLock.IsChecked.Value);

            }
            else if (def.myWpf != null)
            {
                activeWindows.Add(def.myWpf);
                def.myWpf.SetLockMode(cbFipsLock.IsChecked.Value);

            }
        }

        /// <summary>
        /// Recreates the gauge window for the same definition, for example after def.chromium has
        /// changed. The existing control and its event subscriptions are kept; only the window is
        /// replaced, then added back and navigated.
        /// </summary>
        private void MyControl_OnChangeWebType(DesktopWebDef _args)
        {
            // The old window is removed from activeWindows before it is closed and dropped, so the
            // list never holds a closed window.
            if (_args.myForm != null)
            {
                RemoveActiveWindow(_args.myForm);
                _args.myForm.shutdown = true;
                _args.myForm.Close();
                _args.myForm = null;
            }
            else if (_args.myWpf != null)
            {
                try
                {
                    RemoveActiveWindow(_args.myWpf);
                    _args.myWpf.shutdown = true;
                    _args.myWpf.Close();
                    _args.myWpf = null;
                }
                catch
                {

                }
            }

            CreateDesktopFip(_args);

            if (_args.myForm != null)
            {
                activeWindows.Add(_args.myForm);
                _args.myForm.SetLockMode(cbFipsLock.IsChecked.Value);
                _args.myForm.Navigate();
            }
            else if (_args.myWpf != null)
            {
                activeWindows.Add(_args.myWpf);
                _args.myWpf.SetLockMode(cbFipsLock.IsChecked.Value);
                _args.myWpf.Navigate();
            }
        }

        /// <summary>
        /// Moves only WinForms gauges to the top-left corner at 512x512; WPF gauges are left as
        /// they are.
        /// </summary>
        private void MyControl_OnResetPosAndSize(DesktopWebDef _args)
        {
            if (_args.myForm != null)
            {
                _args.myForm.Top = 0;
                _args.myForm.Left = 0;
                _args.myForm.Width = 512;
                _args.myForm.Height = 512;
            }
        }

        /// <summary>
        /// Re-navigates a WinForms gauge; WPF gauges are not touched.
        /// </summary>
        private void MyControl_OnReloadConfig(DesktopWebDef _args)
        {
            if (_args.myForm != null)
            {
                _args.myForm.Navigate();
            }
        }

        /// <summary>
        /// Opens a window for a definition: WPF when def.chromium is set, WinForms otherwise. It
        /// does not add the window to activeWindows or create its control; callers must do both.
        /// </summary>
        private void CreateDesktopFip(DesktopWebDef def)
        {
            if (def.chromium)
            {
                // Both kinds take the next fipsID and copy the definition's geometry into the Old*
                // properties before Show. Left, Top, Width and Height are then set after Show.
                DesktopWebWpf win = new DesktopWebWpf(fipsID++, def);
                win.OldLeft = def.xPos;
                win.OldTop = def.yPos;
                win.OldWidth = def.xSize;
                win.OldHeight = def.ySize;
                win.Show();
                win.Left = def.xPos;
                win.Top = def.yPos;
                win.Width = def.xSize;
                win.Height = def.ySize;
                def.myWpf = win;
            }
            else
            {
                DesktopWebForm win = new DesktopWebForm(fipsID++, def);
                win.OldLeft = def.xPos;
                win.OldTop = def.yPos;
                win.OldWidth = def.xSize;
                win.OldHeight = def.ySize;
                // Wraps this WPF window as the owner of the WinForms gauge, so the gauge is shown
                // above this window and is minimized and closed along with it.
                System.Windows.Forms.IWin32Window owner = new WindowWrapper(this);

                win.Show(owner);

                win.Left = def.xPos;
                win.Top = def.yPos;
                win.Width = def.xSize;
                win.Height = def.ySize;
                def.myForm = win;
            }
        }

        /// <summary>
        /// Removes every gauge whose control shows a red border background. Every child of
        /// fipsPanel is assumed to be a DesktopWebControl with a solid-colour background, since the
        /// casts are not checked.
        /// </summary>
        private void BRemoveFip_Click(object sender, RoutedEventArgs e)
        {
            List<DesktopWebControl> fipsToRemove = new List<DesktopWebControl>();
            foreach (var child in fipsPanel.Children)
            {
                // Matches go into a separate list and are removed from the panel after the loop,
                // because changing Children during the foreach would end the enumeration with an
                // exception.
                if (((System.Windows.Media.SolidColorBrush)((DesktopWebControl)child).MainBorder.Background).Color == System.Windows.Media.Colors.Red)
                {
                    fipsToRemove.Add((DesktopWebControl)child);
                    var def = ((DesktopWebControl)child).myDefinition;
                    def.myControl.OnSelect -= MyFipControl_OnSelect;
                    def.myControl.OnDeSelect -= MyFipControl_OnDeSelect;
                    def.myControl.OnResetPosAndSize -= MyControl_OnResetPosAndSize;
                    def.myControl.OnMoveFullUp -= MyControl_OnMoveFullUp;
                    def.myControl.OnMoveFullLeft -= MyControl_OnMoveFullLeft;
                    def.myControl.OnMoveFullDown -= MyControl_OnMoveFullDown;
                    def.myControl.OnMoveFullRight -= MyControl_OnMoveFullRight;
                    def.myControl.OnChangeWebType -= MyControl_OnChangeWebType;
                    // The definition also leaves FipsList, so the gauge will not come back when
                    // the layout is rebuilt.
                    profile.DesktopWebs.FipsList.Remove(def);

                    if (def.myForm != null)
                    {
                        RemoveActiveWindow(def.myForm);
                        def.myForm.shutdown = true;
                        def.myForm.Close();
                        def.myForm = null;
                    }
                    else if (def.myWpf != null)
                    {
                        RemoveActiveWindow(def.myWpf);
                        def.myWpf.shutdown = true;
                        def.myWpf.Close();
                        def.myWpf = null;
                    }
                }
            }

            // Panel children are removed only after every matched window has been closed.
            foreach (var child in fipsToRemove)
            {
                fipsPanel.Children.Remove(child);
            }

        }

        /// <summary>
        /// Registers the SimConnect handlers and subscriptions. The data request itself runs as a
        /// chain: open, then the AircraftLoaded state query, then a one-time request for the user
        /// aircraft, then OnRecvSimobjectData. Only COMException is caught here.
        /// </summary>
        private void initDataRequest()
        {

            try
            {

                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                // subscribe to pause event
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // subscribe to system state
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);
                Sim.Connect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);

                Sim.Connect.SubscribeToSystemEvent(EVENTS.FLIGHTLOAD, "FlightLoaded");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.AIRCRAFTLOAD, "AircraftLoaded");

                // define a data structure
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null,
                SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // TITLE and CATEGORY are added in the same order as the fields of acStruct, and
                // each is 256 bytes to match the struct's SizeConst.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null,
                            SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Registers acStruct so that dwData[0] in the data reply can be cast to it.
                Sim.Connect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch (COMException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// A Pause value of 1 means paused; any other value means running.
        /// </summary>
        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            switch (recEvent.uEventID)
            {
                case (uint)EVENTS.PAUSE: // paused state
                    if (recEvent.dwData != 1)
                    {
                        simpaused = false;
                    }
                    else
                    {
                        simpaused = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The AircraftLoaded system state carries the aircraft file name in szString. It is stored
        /// and then followed by a single request for the user aircraft's title and category.
        /// </summary>
        private void simconnect_OnRecvSystemState(SimConnect sender,
                                            SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            airFile = recEvent.szString;
            Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                    SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                    SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
        }

        /// <summary>
        /// Each flight or aircraft load refreshes airFile and asks again, so the layout is picked
        /// again for the new aircraft.
        /// </summary>
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            switch (recEvent.uEventID)
            {
                case (uint)EVENTS.FLIGHTLOAD:
                    airFile = recEvent.szFileName;
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                            SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                            SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                    break;
                case (uint)EVENTS.AIRCRAFTLOAD:
                    airFile = recEvent.szFileName;
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                    SimConnect.SIMCONNECT_OBJECT_ID_USER,
                    SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                    break;
            }
        }

        /// <summary>
        /// The first exception after PrepareErrorBaseline only records its send ID. Later
        /// exceptions are logged with errloc equal to their send ID minus that base: a base of 40
        /// and a failing send ID of 43 log errloc 3.
        /// </summary>
        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            if (forceError)
            {
                forceError = false;
                forceErrorSendId = data.dwSendID;
                return;
            }

            profile.logIt("Exception received: " + data.dwException.ToString() + " from send id " + data.dwSendID.ToString() + " errloc " + (data.dwSendID - forceErrorSendId).ToString());
        }

        /// <summary>
        /// Chooses the configuration and layout for the aircraft just reported, applies the layout,
        /// and starts the timers if they are not running. Replies that arrive after a stop request
        /// are ignored.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {

            if (AppIsStopping == true)
            {
                return;
            }

            try
            {
                switch (data.dwRequestID)
                {
                    case (uint)DATA_REQUESTS.REQUEST_AC_DATA:
                        currentAircraftTitle = (acStruct)data.dwData[0];
                        // The title is looked up first. A missing configuration, or one marked
                        // loadFromMaster, falls back to the configuration stored for airFile,
                        // cloned under this title; if there is none, there is no configuration.
                        currentConfig = profile.GetConfig(currentAircraftTitle.title);

                        if (currentConfig == null || currentConfig.loadFromMaster == true)
                        {
                            AircraftConfiguration fileConfig = profile.GetConfigByAirfileId(airFile);
                            if (fileConfig != null)
                            {
                                currentConfig = fileConfig.CloneTo(currentAircraftTitle.title);
                            }
                            else
                            {
                                currentConfig = null;
                            }
                        }

                        // The profile default template is used unless the configuration names
                        // another one that exists in the template list. With no configuration, the
                        // default is used as is.
                        currentTemplate = profile.DefaultDeskWebTemplate;

                        if(currentConfig != null && (currentTemplate == null || !currentTemplate.Equals(currentConfig.desktopWebsTemplateGuid)))
                        {
                            foreach(DesktopWebTemplate l in profile.DesktopWebTemplates)
                            {
                                if (l.guid.Equals(currentConfig.desktopWebsTemplateGuid))
                                {
                                    currentTemplate = l;
                                    break;
                                }
                            }
                        }
                        if(currentTemplate != null)
                        {
                            Cw_OnApplyLayout(currentTemplate.guid);
                        }
                        // The first reply starts both timers; later replies leave running timers
                        // alone.
                        if (!dataTimer.IsEnabled)
                        {
                            dataTimer.Start();
                        }
                        if (!displayTimer.IsEnabled)
                        {
                            displayTimer.Start();
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure whose stack trace passes through Marshal, such as the reply not
                // fitting acStruct, queues a stop, so the next tick closes the window. Any other
                // failure is ignored.
                if (e.StackTrace.Contains("InteropServices.Marshal"))
                {
                    _stop.Enqueue(true);
                }
            }
        }

        /// <summary>
        /// Once the connection opens, the AircraftLoaded state query starts the chain that ends in
        /// a layout being applied.
        /// </summary>
        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            Sim.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
        }

        /// <summary>
        /// When the simulator quits, Sim is dropped and a stop is queued. The next data tick then
        /// closes this window, with AppIsStopping true, so no closed event is sent.
        /// </summary>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            Sim = null;
            _stop.Enqueue(true);
        }

        /// <summary>
        /// Opens the template manager as a modal dialog with the open windows and the current lock
        /// state. It is passed the inverse of the topmost box, matching how a template stores
        /// fipscanhide. Layouts applied in the dialog come back through Cw_OnApplyLayout.
        /// </summary>
        private void BSaveTempl_Click(object sender, RoutedEventArgs e)
        {
            DesktopWebTemplateManager win = new DesktopWebTemplateManager(activeWindows, cbFipsLock.IsChecked.Value, !cbTopMost.IsChecked.Value);
            win.OnApplyLayout += Cw_OnApplyLayout;
            win.Owner = this;
            win.ShowDialog();
        }

        /// <summary>
        /// Replaces every open gauge with the gauges of the template with this guid. Nothing
        /// changes if the guid is unknown or the template has no gauge list.
        /// </summary>
        private void Cw_OnApplyLayout(Guid guid)
        {
            DesktopWebTemplate loadTempl = profile.GetAppWebTemplate(guid);
            if (loadTempl != null && loadTempl.FipsList != null)
            {
                // The live FipsList is filled from a clone, not from the stored template object
                // itself.
                currentTemplate = loadTempl.Clone();
                lbLayout.Content = "Current Layout: " + loadTempl.title;
                profile.DesktopWebs.FipsList.Clear();

                profile.DesktopWebs.FipsList.AddRange(currentTemplate.FipsList);
                // The checkboxes must be set before ActivateFIPs, because it reads them to set the
                // lock and topmost state of the new windows.
                cbFipsLock.IsChecked = loadTempl.fipslocked;
                cbTopMost.IsChecked = !loadTempl.fipscanhide;


                ActivateFIPs();

                // The chosen template is stored in the current aircraft configuration, and
                // configChanged is set to mark the profile as modified.
                if (currentConfig != null)
                {
                    currentConfig.desktopWebsTemplateGuid = currentTemplate.guid;
                    profile.configChanged = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds every gauge from FipsList: it closes all open windows first, then creates a
        /// window, a wired control and an activeWindows entry for each definition, and navigates
        /// it. The lock and topmost states are applied to all windows at the end.
        /// </summary>
        private void ActivateFIPs()
        {
            CloseFIPs();
            foreach (var def in profile.DesktopWebs.FipsList)
            {
                // Definitions without a guid receive a new one here so that each has its own guid
                // from then on.
                if(def.myGuid == System.Guid.Empty)
                {
                    def.myGuid = System.Guid.NewGuid();
                }
                CreateDesktopFip(def);

                def.myControl = new DesktopWebControl(def);
                def.myControl.OnSelect += MyFipControl_OnSelect;
                def.myControl.OnDeSelect += MyFipControl_OnDeSelect;
                def.myControl.OnResetPosAndSize += MyControl_OnResetPosAndSize;
                def.myControl.OnMoveFullUp += MyControl_OnMoveFullUp;
                def.myControl.OnMoveFullLeft += MyControl_OnMoveFullLeft;
                def.myControl.OnMoveFullDown += MyControl_OnMoveFullDown;
                def.myControl.OnMoveFullRight += MyControl_OnMoveFullRight;
                def.myControl.OnChangeWebType += MyControl_OnChangeWebType;
                fipsPanel.Children.Add(def.myControl);
                if (def.myForm != null)
                {
                    activeWindows.Add(def.myForm);
                    def.myForm.Navigate();
                }
                else if (def.myWpf != null)
                {
                    activeWindows.Add(def.myWpf);
                    def.myWpf.Navigate();
                }
            }
            LockFIPs();
            TopMostFIPs();
        }

        /// <summary>
        /// Applies the lock checkbox to every open gauge window.
        /// </summary>
        private void LockFIPs()
        {
            foreach (var child in activeWindows)
            {
                child.SetLockMode(cbFipsLock.IsChecked.Value);
            }
        }

        /// <summary>
        /// Sets forceError before the AddToDataDefinition call, so that the next exception
        /// SimConnect reports becomes the errloc base instead of being logged.
        /// </summary>
        private void PrepareErrorBaseline()
        {
            forceError = true;
            Sim.AddToDataDefinition(DEFINITIONS.CAUSE_ERROR, "Blurb",
            "Blurb",
            SIMCONNECT_DATATYPE.FLOAT64,
            0.0f,
            SimConnect.SIMCONNECT_UNUSED);
        }

        /// <summary>
        /// Relies on CloseFip removing each window from activeWindows, which is why index 0 is
        /// always taken and the loop runs the starting count of times. The final Clear empties the
        /// list even if a window was not removed.
        /// </summary>
        private void CloseFIPs()
        {
            int count = activeWindows.Count;
            for (int i = 0; i < count; i++)
            {
                var win = activeWindows[0];
                if (win != null)
                {
                    CloseFip(win);
                }
            }
            activeWindows.Clear();
        }

        /// <summary>
        /// Unsubscribes and removes the control, then closes the window. The definition stays in
        /// FipsList so the gauge can be rebuilt. Exceptions from closing the window are swallowed.
        /// </summary>
        private void CloseFip(IDesktopWebWindow fip)
        {
            if (fip.myDefinition != null && fip.myDefinition.myControl != null)
            {
                fip.myDefinition.myControl.OnSelect -= MyFipControl_OnSelect;
                fip.myDefinition.myControl.OnDeSelect -= MyFipControl_OnDeSelect;
                fip.myDefinition.myControl.OnResetPosAndSize -= MyControl_OnResetPosAndSize;
                fip.myDefinition.myControl.OnMoveFullUp -= MyControl_OnMoveFullUp;
                fip.myDefinition.myControl.OnMoveFullLeft -= MyControl_OnMoveFullLeft;
                fip.myDefinition.myControl.OnMoveFullDown -= MyControl_OnMoveFullDown;
                fip.myDefinition.myControl.OnMoveFullRight -= MyControl_OnMoveFullRight;
                fip.myDefinition.myControl.OnChangeWebType -= MyControl_OnChangeWebType;
                fipsPanel.Children.Remove(fip.myDefinition.myControl);
                fip.myDefinition.myControl = null;
            }

            if (fip.myDefinition != null && fip.myDefinition.myForm != null)
            {
                try
                {
                    RemoveActiveWindow(fip.myDefinition.myForm);
                    fip.myDefinition.myForm.shutdown = true;
                    fip.myDefinition.myForm.Close();
                    fip.myDefinition.myForm = null;
                }
                catch
                {

                }
            }
            else if(fip.myDefinition != null && fip.myDefinition.myWpf != null)
            {
                try
                {
                    RemoveActiveWindow(fip.myDefinition.myWpf);
                    fip.myDefinition.myWpf.shutdown = true;
                    fip.myDefinition.myWpf.Close();
                    fip.myDefinition.myWpf = null;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Joins or leaves the grouped move for the windows open at the moment of the click.
        /// Windows opened later are not subscribed until the box is clicked again.
        /// </summary>
        private void cbGroup_Click(object sender, RoutedEventArgs e)
        {
            foreach (IDesktopWebWindow win in activeWindows)
            {
                if (cbGroup.IsChecked.Value)
                {
                    win.OnLocationChange += Fip_OnLocationChange;
                }
                else
                {
                    win.OnLocationChange -= Fip_OnLocationChange;
                }
            }
        }

        /// <summary>
        /// Moves every other gauge whose control is marked clicked by the same offset as the gauge
        /// that moved, using the shared myId to skip the source window. Convert.ToInt32 rounds to
        /// the nearest even number at halves, so an offset of 2.5 moves 2.
        /// </summary>
        private void Fip_OnLocationChange(object sender, DesktopFipLocationChangeParam _args)
        {
            foreach (IDesktopWebWindow win in activeWindows)
            {
                if(win is DesktopWebForm)
                {
                    DesktopWebForm tmp = (DesktopWebForm)win;
                    if (tmp.myId != _args.fipid && tmp.myDefinition.myControl.clicked)
                    {
                        tmp.stopLocChange = true;
                        tmp.Left += Convert.ToInt32(_args.x);
                        tmp.Top += Convert.ToInt32(_args.y);
                        tmp.stopLocChange = false;
                    }
                }
                else if (win is DesktopWebWpf)
                {
                    DesktopWebWpf tmp = (DesktopWebWpf)win;
                    if (tmp.myId != _args.fipid && tmp.myDefinition.myControl.clicked)
                    {
                        tmp.stopLocChange = true;
                        tmp.Left += Convert.ToInt32(_args.x);
                        tmp.Top += Convert.ToInt32(_args.y);
                        tmp.stopLocChange = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selection state of every open gauge's control from the select-all box.
        /// </summary>
        private void cbSelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (IDesktopWebWindow tmp in activeWindows)
            {
                tmp.myDefinition.myControl.SetSelected(cbSelAll.IsChecked.Value);
            }
        }

        /// <summary>
        /// Moves a gauge left to line up with another gauge's left edge. The target is the smallest
        /// left edge among other gauges that cover this gauge's top y and lie left of it. If there
        /// is no such gauge and the window already sits at that x, it jumps to the leftmost edge of
        /// all other gauges: a gauge at (600, 100) with only one other gauge at (300, 700) moves to
        /// x 300.
        /// </summary>
        private void MyControl_OnMoveFullLeft(DesktopWebDef _args)
        {
            if(activeWindows.Count > 0)
            {
                double minx = 1000*1000;
                // Gauge IDs come from one shared counter, so comparing myId alone tells this gauge
                // apart from gauges of the other kind.
                int myId = _args.myForm != null ? _args.myForm.myId : _args.myWpf.myId;
                foreach (IDesktopWebWindow win in activeWindows)
                {
                    if (win.myId != myId)
                    {
                        double x = win.myDefinition.xPos;
                        if (x < minx)
                        {
                            minx = x;
                        }
                        if (win.myDefinition.yPos <= _args.yPos && win.myDefinition.yPos + win.myDefinition.ySize > _args.yPos
                            && x < _args.xPos)
                        {
                            _args.xPos = Convert.ToInt32(x);
                        }
                    }
                }

                if (_args.myForm != null)
                {
                    if (_args.myForm.Left == _args.xPos)
                    {
                        _args.xPos = Convert.ToInt32(minx);
                    }
                    _args.myForm.Left = _args.xPos;
                }
                else if (_args.myWpf != null)
                {
                    if (_args.myWpf.Left == _args.xPos)
                    {
                        _args.xPos = Convert.ToInt32(minx);
                    }
                    _args.myWpf.Left = _args.xPos;
                }
            }
        }

        /// <summary>
        /// Moves the gauge right so that its left edge sits on the right edge of a gauge in the
        /// same row. A gauge at x 0 beside a 512-wide gauge at x 512 moves to 1024. If there is no
        /// such gauge and the window is already there, it jumps to the largest right edge of all
        /// other gauges.
        /// </summary>
        private void MyControl_OnMoveFullRight(DesktopWebDef _args)
        {
            if (activeWindows.Count > 0)
            {
                double maxx = -1000*1000;
                int myId = _args.myForm != null ? _args.myForm.myId : _args.myWpf.myId;
                foreach (IDesktopWebWindow win in activeWindows)
                {
                    if (win.myId != myId)
                    {
                        double x = win.myDefinition.xPos + win.myDefinition.xSize;//x2
                        if (x > maxx)
                        {
                            maxx = x;
                        }
                        if (win.myDefinition.yPos <= _args.yPos && win.myDefinition.yPos + win.myDefinition.ySize > _args.yPos
                            && x > _args.xPos)
                        {
                            _args.xPos = Convert.ToInt32(x);
                        }
                    }
                }

                if (_args.myForm != null)
                {
                    if (_args.myForm.Left == _args.xPos)
                    {
                        _args.xPos = Convert.ToInt32(maxx);
                    }
                    _args.myForm.Left = _args.xPos;
                }
                else if (_args.myWpf != null)
                {
                    if (_args.myWpf.Left == _args.xPos)
                    {
                        _args.xPos = Convert.ToInt32(maxx);
                    }
                    _args.myWpf.Left = _args.xPos;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of the left move. It uses gauges whose x span covers this gauge's
        /// left x and lines the top edges up, falling back to the highest top of all other gauges.
        /// </summary>
        private void MyControl_OnMoveFullUp(DesktopWebDef _args)
        {
            if (activeWindows.Count > 0)
            {
                double miny = 1000 * 1000;
                int myId = _args.myForm != null ? _args.myForm.myId : _args.myWpf.myId;
                foreach (IDesktopWebWindow win in activeWindows)
                {
                    if (win.myId != myId)
                    {
                        double y = win.myDefinition.yPos;
                        if (y < miny)
                        {
                            miny = y;
                        }
                        if (win.myDefinition.xPos <= _args.xPos && win.myDefinition.xPos + win.myDefinition.xSize > _args.xPos
                            && y < _args.yPos)
                        {
                            _args.yPos = Convert.ToInt32(y);
                        }
                    }
                }

                if (_args.myForm != null)
                {
                    if (_args.myForm.Top == _args.yPos)
                    {
                        _args.yPos = Convert.ToInt32(miny);
                    }
                    _args.myForm.Top = _args.yPos;
                }
                else if (_args.myWpf != null)
                {
                    if (_args.myWpf.Top == _args.yPos)
                    {
                        _args.yPos = Convert.ToInt32(miny);
                    }
                    _args.myWpf.Top = _args.yPos;
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of the right move. The top edge goes to the bottom edge of a gauge
        /// in the same column, falling back to the lowest bottom edge of all other gauges.
        /// </summary>
        private void MyControl_OnMoveFullDown(DesktopWebDef _args)
        {
            if (activeWindows.Count > 0)
            {
                double maxy = -1000 * 1000;
                int myId = _args.myForm != null ? _args.myForm.myId : _args.myWpf.myId;
                foreach (IDesktopWebWindow win in activeWindows)
                {
                    if (win.myId != myId)
                    {
                        double y = win.myDefinition.yPos + win.myDefinition.ySize;
                        if (y > maxy)
                        {
                            maxy = y;
                        }
                        if (win.myDefinition.xPos <= _args.xPos && win.myDefinition.xPos + win.myDefinition.xSize > _args.xPos
                            && y > _args.yPos)
                        {
                            _args.yPos = Convert.ToInt32(y);
                        }
                    }
                }

                if (_args.myForm != null)
                {
                    if (_args.myForm.Top == _args.yPos)
                    {
                        _args.yPos = Convert.ToInt32(maxy);
                    }
                    _args.myForm.Top = _args.yPos;
                }
                else if (_args.myWpf != null)
                {
                    if (_args.myWpf.Top == _args.yPos)
                    {
                        _args.yPos = Convert.ToInt32(maxy);
                    }
                    _args.myWpf.Top = _args.yPos;
                }
            }
        }

        private void cbFipsLock_Click(object sender, RoutedEventArgs e)
        {
            LockFIPs();

        }

        /// <summary>
        /// Removes the first window of the same kind with the same myId. If no window matches, the
        /// list is left unchanged.
        /// </summary>
        private void RemoveActiveWindow(IDesktopWebWindow rwin)
        {
            int found = -1;
            for (int i = 0; i < activeWindows.Count; i++)
            {
                var awin = activeWindows[i];
            
                if ((rwin is DesktopWebForm && awin is DesktopWebForm) || (rwin is DesktopWebWpf && awin is DesktopWebWpf))
                {
                    if (rwin.myId == awin.myId)
                    {
                        found = i;
                        break;
                    }
                }
            }
            if (found >= 0)
            {
                activeWindows.RemoveAt(found);
            }
        }

        private void cbTopMost_Click(object sender, RoutedEventArgs e)
        {
            TopMostFIPs();

        }

        /// <summary>
        /// Applies the topmost checkbox to every open gauge window.
        /// </summary>
        private void TopMostFIPs()
        {
            foreach (IDesktopWebWindow win in activeWindows)
            {
                win.SetTopMostMode(cbTopMost.IsChecked.Value);
            }
        }

        /// <summary>
        /// Rebuilds the current layout from its stored template, which discards any unsaved changes
        /// to the open gauges.
        /// </summary>
        private void bReloadLayout_Click(object sender, RoutedEventArgs e)
        {
            if(currentTemplate != null)
            {
                Cw_OnApplyLayout(currentTemplate.guid);
            }
        }
    }
}
