/*
 * Runs a WPF window that owns a set of desktop FIP windows. It loads gauge definitions from XML,
 * opens one DesktopFIP per entry of the active layout, and keeps them fed with simulator values.
 * In live mode SimConnect posts a window message, and the hook turns it into ReceiveMessage. That
 * call runs the On* handlers on the UI thread, and they copy replies into sus and facilities.
 * dataTimer sends the requests for the next snapshot and runs queued window commands. displayTimer
 * pushes the shared data into each FIP or into the open editor. Startup is a chain: Loaded, then
 * initDataRequest, then open, then system state, then the aircraft data reply, which picks the
 * layout and starts both timers; other threads reach the window only through the two concurrent
 * queues.
 */
using TormeLia.Plugins;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.VirtualGauges.Editor;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using TormeLia.Scripting;
using System.Windows.Threading;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Interaction logic for DesktopFIPHandler.xaml
    /// </summary>
    public partial class DesktopFIPHandler : Window
    {
        /// <summary>
        /// Window message id given to the SimConnect constructor. SimConnect posts it to this
        /// window's handle, and HandleSimConnectEvents pumps the connection only when a message
        /// carries this id.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 13433;
        /// <summary>
        /// Window handle and its HwndSource. Loaded fills them in live mode so the message hook can
        /// be attached; offline mode never sets them.
        /// </summary>
        private IntPtr handle;
        private HwndSource handleSource;
        /// <summary>
        /// Connection wrapper. It is null until Loaded creates it, and it is cleared on quit or
        /// during shutdown. DataTimer_Tick checks it before sending any request.
        /// </summary>
        private SimConnectWrapper Sim;
        /// <summary>
        /// Latest simulator values, shared with every FIP on each display tick: main data, numeric
        /// values stored by tag, and strings stored by tag. The constructor sizes its arrays to 600
        /// numeric and 25 string slots, so varValTag and varStrTag must stay within those counts.
        /// </summary>
        private GaugeHelper.variableDataStruct sus;
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Maps each K-event name met in gauge definitions to the client event id mapped for it.
        /// DeskFip_OnMouseAction looks names up here before calling TransmitClientEvent.
        /// </summary>
        private Dictionary<string, EVENTS> eventList = new Dictionary<string, EVENTS>();
        /// <summary>
        /// Maps each variable text, such as "(A:AIRSPEED INDICATED, knots)", to its tag in
        /// VAL_DATA. It also records the other variable kinds, and it is passed to every FIP for
        /// lookup.
        /// </summary>
        private Dictionary<string, uint> variableList = new Dictionary<string, uint>();
        /// <summary>
        /// Maps each string simulator variable text to its tag in STR_DATA; passed to the FIPs with
        /// the numeric map.
        /// </summary>
        private Dictionary<string, uint> stringList = new Dictionary<string, uint>();
        /// <summary>
        /// Next client event id to hand out. PrepareGauges resets it to FIP_BUTTON_EVENTS_BASE, and
        /// each newly mapped K-event advances it by one.
        /// </summary>
        private EVENTS fipEvt;
        /// <summary>
        /// Each counter is also the tag given to the next entry of its definition, and the number
        /// of entries the reply handler copies into sus.
        /// </summary>
        private uint varValTag;//Counter for id requests to simvars
        private uint varStrTag;//Counter for id requests to strvars
        /// <summary>
        /// dataTimer sends requests and runs queued window commands; displayTimer redraws. Both
        /// start at defaultRate, and each retunes its own interval after every tick.
        /// </summary>
        private DispatcherTimer dataTimer;
        private DispatcherTimer displayTimer;
        /// <summary>
        /// Lowest interval in milliseconds that either timer is set to. Ticks whose work takes
        /// longer stretch the interval instead.
        /// </summary>
        private int defaultRate = 55;
        /// <summary>
        /// Set once shutdown starts. It keeps the stop path taken on later ticks, suppresses the
        /// closed notice in Closing, and makes the data handler drop replies.
        /// </summary>
        private bool AppIsStopping = false;
        /// <summary>
        /// Follows the sim Pause event. While it is true, DataTimer_Tick sends no requests but
        /// still runs queued window commands.
        /// </summary>
        private bool simpaused = false;
        /// <summary>
        /// Tells HandleSimConnectEvents to dispose the connection on the next message it sees,
        /// instead of pumping it.
        /// </summary>
        private bool shutdownSimConnect = false;
        private List<FlightSimGauge> gaugeList = new List<FlightSimGauge>();
        /// <summary>
        /// Tick counter for RefreshLVars; see DataTimer_Tick for the period.
        /// </summary>
        private int refreshLvars = 0;
        private List<DesktopFIP> activeFips = new List<DesktopFIP>();
        /// <summary>
        /// Configuration chosen for the current aircraft. Cw_OnApplyLayout writes the applied
        /// template guid back into it.
        /// </summary>
        private AircraftConfiguration currentConfig;
        /// <summary>
        /// Path reported by the system state or filename events. It is used to find a master
        /// configuration when none matches the title.
        /// </summary>
        private string airFile;
        /// <summary>
        /// Clone of the layout template now shown. Reload, next and previous all start from its
        /// guid.
        /// </summary>
        private DesktopFipTemplate currentTemplate;
        /// <summary>
        /// forceError marks the next SimConnect exception as the baseline. forceErrorSendId keeps
        /// that exception's send id, so later exceptions are logged relative to it.
        /// </summary>
        private bool forceError = false;
        private uint forceErrorSendId;
        /// <summary>
        /// Counter printed in the setup log lines. PrepareErrorBaseline resets it.
        /// </summary>
        private int sendIdCounter;
        /// <summary>
        /// Last seen value of MainWindow.ProcessingActive. The display timer compares against it to
        /// open or close the FIPs when it changes.
        /// </summary>
        private bool processingActive = false;
        /// <summary>
        /// Set when the constructor receives a configuration name. It selects
        /// SimConnectWrapperOffline and an immediate layout instead of a live connection.
        /// </summary>
        private bool offlineMode = false;
        /// <summary>
        /// Tick counters that limit string and facility requests to every 11th data tick.
        /// </summary>
        private int stringVarsUpdate = 0;
        private int facilitesUpdate = 0;
        /// <summary>
        /// Airports, VORs, NDBs, waypoints and traffic, filled by the list and by-type reply
        /// handlers and handed to the FIPs for drawing.
        /// </summary>
        private SimFacilitiesList facilities;
        /// <summary>
        /// While set, display ticks feed the editor instead of the FIPs.
        /// </summary>
        private DesktopFIPEditor myEditor;
        /// <summary>
        /// Window commands posted from other code. DataTimer_Tick takes at most one per tick, so a
        /// burst is spread over several ticks.
        /// </summary>
        public readonly ConcurrentQueue<GaugeState> _windowStateRequest = new ConcurrentQueue<GaugeState>();
        /// <summary>
        /// Any item queued here makes the next timer tick stop both timers and close the window.
        /// OnRecvQuit and marshalling failures post to it.
        /// </summary>
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();
        /// <summary>
        /// Last FIP-wide window action. TOGGLE_FIPS flips it between MINIMIZE_FIPS and
        /// MAXIMIZE_FIPS.
        /// </summary>
        private GAUGE_STATE_ACTION lastAction = GAUGE_STATE_ACTION.MAXIMIZE_FIPS;
        /// <summary>
        /// Holds the images of all prepared gauges under IMAGE_REQUESTER.DESKTOP_FIP; they are
        /// cleared on close.
        /// </summary>
        private ImageManager myImgManager;

        /// <summary>
        /// Request ids sent with each request. The receive handlers switch on them to tell which
        /// request a reply answers.
        /// </summary>
        public enum DATA_REQUESTS : int
        {
            NO_REQUEST = 0,
            USER_DATA_LOOP_MAIN,
            USER_DATA_LOOP_VAL,
            USER_DATA_LOOP_STR,
            REQUEST_AC_DATA,
            SYSTEM_STATE,
            REQUEST_FACILITIES,
            REQUEST_TRAFFIC,
        }
        /// <summary>
        /// The first three ids are system events subscribed in initDataRequest. Client events for
        /// gauge K-events are numbered upward from FIP_BUTTON_EVENTS_BASE through fipEvt.
        /// </summary>
        public enum EVENTS : int
        {
            PAUSE,
            FLIGHTLOAD,
            AIRCRAFTLOAD,
            FIP_BUTTON_EVENTS_BASE=100,
            FIP_BUTTON_EVENTS_END=199
        };
        /// <summary>
        /// Data definition ids. MAIN_DATA, AC_DATA and AI_DATA get fixed fields in initDataRequest.
        /// VAL_DATA and STR_DATA grow as gauge scripts are parsed, and CAUSE_ERROR serves
        /// PrepareErrorBaseline.
        /// </summary>
        public enum DEFINITIONS : int
        {
            MAIN_DATA,
            VAL_DATA,
            STR_DATA,
            AC_DATA,
            AI_DATA,
            CAUSE_ERROR
        }
        /// <summary>
        /// Single notification group that holds every mapped K-event; it is given highest priority
        /// in initDataRequest.
        /// </summary>
        public enum NOTIFICATION_GROUPS : int
        {
            EVENTS_GROUP,
        }
        /// <summary>
        /// Bit values that combine into one mask; NO_BUTTON is the empty mask.
        /// </summary>
        private enum FIPButtons : int
        {
            NO_BUTTON = 0,
            ROT_1_RIGHT = 8,
            ROT_1_LEFT = 16,
            BUTTON_1 = 32,
            ROT_2_RIGHT = 2,
            ROT_2_LEFT = 4,
            BUTTON_2 = 64,
            BUTTON_3 = 128,
            BUTTON_4 = 256,
            BUTTON_5 = 512,
            BUTTON_6 = 1024
        }
        /// <summary>
        /// Layout of the AC_DATA reply. Field order and sizes must match the two STRING256 entries
        /// added in initDataRequest, and Pack = 1 stops the marshaller from inserting padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct acStruct
        {
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string category;
        }
        /// <summary>
        /// Layout of each AI_DATA reply, in the order of its nine AddToDataDefinition calls: one
        /// INT64, then seven FLOAT64 values, then the 64-character ATC ID string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct aiDataStruct
        {
            public long isUserSim;
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double heading;
            public double ias;
            public double vs;
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;

        }

        /// <summary>
        /// A non-null configName puts the handler in offline mode with that configuration
        /// preloaded. A null one means Loaded will connect to the simulator. Both timers are
        /// created here but not started.
        /// </summary>
        public DesktopFIPHandler(string configName)
        {
            InitializeComponent();
            // Topmost follows the profile setting at creation; later changes to that setting are
            // not applied to this window here.
            Topmost = Definitions.Instance.BringToFront;
            Loaded += DesktopFIPHandler_Loaded;
            Closing += DesktopFIPHandler_Closing;
            displayTimer = new DispatcherTimer();
            displayTimer.Interval = new TimeSpan(0, 0, 0, 0, defaultRate);
            displayTimer.Tick += DisplayTimer_Tick;

            dataTimer = new DispatcherTimer();
            dataTimer.Interval = new TimeSpan(0, 0, 0, 0, defaultRate);
            dataTimer.Tick += DataTimer_Tick;
            // Only the presence of a name switches to offline mode. GetConfig may still return
            // null, and then no layout is applied in Loaded.
            if (configName != null)
            {
                offlineMode = true;
                currentConfig = profile.GetConfig(configName);
            }
            // Fixed-size arrays that the VAL and STR reply cases copy into by index.
            sus.vals.vals = new GaugeHelper.SingleValVar[600];
            sus.strs.strs = new GaugeHelper.SingleStrVar[25];
            myImgManager = new ImageManager();
        }

        /// <summary>
        /// Hook on this window's message loop. The attribute lets the catch blocks receive
        /// corrupted-state exceptions raised inside the SimConnect interop. ReceiveMessage runs the
        /// queued SimConnect replies through the On* handlers on this UI thread, so those handlers
        /// can touch window fields without locking.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private IntPtr HandleSimConnectEvents(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool isHandled)
        {
            // Disposal is deferred to here when Closing set the flag. The flag is cleared first,
            // so only one message does it, and that message is not pumped.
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
                    // A failed Dispose still drops the wrapper, so no later tick or hook call uses
                    // it.
                    Sim = null;
                }
            }
            else
            {
                // Any other message stays unhandled, so WPF processes it as usual.
                isHandled = false;
                try
                {
                    if (message == WM_USER_SIMCONNECT)
                    {
                        if (Sim != null)
                        {
                            Sim.Connect.ReceiveMessage();
                            isHandled = true;
                        }
                    }
                }
                catch { }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Data side of each cycle: honour a stop, send the requests for the next snapshot, run at
        /// most one window command, then retune the interval. The replies arrive later through the
        /// hook, not within this call.
        /// </summary>
        private void DataTimer_Tick(object sender, EventArgs e)
        {
            try
            {

                // AppIsStopping keeps the stop path taken on every later tick, even after the
                // queue item is gone.
                if (AppIsStopping || _stop.TryDequeue(out _))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }

                // Skips ticks after OnRecvQuit or closing has cleared the connection.
                if (Sim == null)
                {
                    return;
                }

                // Start of the timed section that the retuning at the end measures.
                long preElab = DateTime.Now.Ticks;
                if (!simpaused)
                {
                    // RefreshLVars runs when the counter passes 200, so once every 201 ticks; that
                    // is about 11 seconds at the 55 ms floor.
                    refreshLvars++;
                    if (refreshLvars > 200)
                    {
                        refreshLvars = 0;
                        RefreshLVars();
                    }

                    // Main position and speed data is requested on every unpaused tick.
                    Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_MAIN, DEFINITIONS.MAIN_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);

                    // Skipped while no numeric variable has been added, because VAL_DATA then has
                    // no entries.
                    if (varValTag > 0)
                    {
                        // TAGGED makes each value arrive with its datum id. The reply case stores
                        // that id next to the value.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_VAL, DEFINITIONS.VAL_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                    }

                    // Strings are requested on every 11th tick only, because the counter must pass
                    // 10.
                    stringVarsUpdate++;
                    if (stringVarsUpdate > 10)
                    {
                        stringVarsUpdate = 0;
                        if (varStrTag > 0)
                        {
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_STR, DEFINITIONS.STR_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                        }
                    }
                    // Facility and traffic requests also run every 11th tick. Each is gated by its
                    // own L-variable in SimVarCache being exactly 1, and the replies reach the
                    // facilities dictionaries through the list handlers.
                    facilitesUpdate++;
                    if (facilitesUpdate > 10)
                    {
                        facilitesUpdate = 0;
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowApts)", out LVarValue _ivalue) && _ivalue.dVal == 1)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, DATA_REQUESTS.REQUEST_FACILITIES);
                            // CleanList runs on the matching dictionary right after the request.
                            // The new replies arrive only through later ReceiveMessage calls.
                            facilities.CleanList(facilities.apts);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowVors)", out _ivalue) && _ivalue.dVal == 1)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.VOR, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.vors);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowNdbs)", out _ivalue) && _ivalue.dVal == 1)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.NDB, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.ndbs);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowWaypoints)", out _ivalue) && _ivalue.dVal == 1)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.WAYPOINT, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.wpts);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowTcas)", out _ivalue) && _ivalue.dVal == 1)
                        {
                            // Asks for AI_DATA on every aircraft object within the radius passed
                            // here. Each object's answer arrives separately in
                            // Simconnect_OnRecSimobjectDataBytype.
                            Sim.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_TRAFFIC, DEFINITIONS.AI_DATA, Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                            facilities.CleanList(facilities.acft);
                        }
                    }

                }
                // Window commands are handled even while the sim is paused, one per tick.
                if (_windowStateRequest.TryDequeue(out GaugeState _stateRequest))
                {
                    // HIDE_FIP and SHOW_FIP act on every FIP whose gauge name matches. With no
                    // name they act on the FIP at the given index, and an index at or past the
                    // count is ignored.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.HIDE_FIP)
                    {
                        if (_stateRequest.gaugeName != null)
                        {
                            foreach (DesktopFIP fip in activeFips)
                            {
                                if (fip.myDefinition.gaugeName.Equals(_stateRequest.gaugeName))
                                {
                                    fip.SetVisibility(false);
                                }
                            }
                        }
                        else
                        {
                            if (_stateRequest.index < activeFips.Count)
                            {
                                activeFips[_stateRequest.index].SetVisibility(false);
                            }
                        }

                        // These early returns skip the interval retuning below for this tick.
                        return;
                    }
                    if (_stateRequest.action == GAUGE_STATE_ACTION.SHOW_FIP)
                    {
                        if (_stateRequest.gaugeName != null)
                        {
                            foreach (DesktopFIP fip in activeFips)
                            {
                                if (fip.myDefinition.gaugeName.Equals(_stateRequest.gaugeName))
                                {
                                    fip.SetVisibility(true);
                                }
                            }
                        }
                        else
                        {
                            if (_stateRequest.index < activeFips.Count)
                            {
                                activeFips[_stateRequest.index].SetVisibility(true);
                            }
                        }

                        return;
                    }
                    // Only the first FIP whose name matches is used. If nothing matches, or the
                    // index is out of range, the request is dropped.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.FIP_IN_LVAR)
                    {
                        DesktopFIP selectedFip = null;
                        if (_stateRequest.gaugeName != null)
                        {
                            foreach (DesktopFIP fip in activeFips)
                            {
                                if (fip.myDefinition.gaugeName.Equals(_stateRequest.gaugeName))
                                {
                                    selectedFip = fip;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (_stateRequest.index < activeFips.Count)
                            {
                                selectedFip = activeFips[_stateRequest.index];
                            }
                        }
                        if (selectedFip != null)
                        {
                            selectedFip.SaveCanvasToLVar(_stateRequest.varName);
                        }
                        return;
                    }

                    // With MinimizeToSystemTray set, the handler and all FIPs also leave the
                    // taskbar; MAXIMIZE_HANDLER puts them back before restoring the window.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.MINIMIZE_HANDLER)
                    {
                        WindowState = WindowState.Minimized;
                        if (profile.MinimizeToSystemTray)
                        {
                            ShowInTaskbar = false;
                            foreach (DesktopFIP fip in activeFips)
                            {
                                fip.ShowInTaskbar = false;
                            }
                        }
                        return;
                    }
                    if (_stateRequest.action == GAUGE_STATE_ACTION.MAXIMIZE_HANDLER)
                    {
                        if (profile.MinimizeToSystemTray)
                        {
                            ShowInTaskbar = true;
                            foreach (DesktopFIP fip in activeFips)
                            {
                                fip.ShowInTaskbar = true;
                            }
                        }
                        WindowState = WindowState.Normal;
                        return;
                    }
                    // A layout waiting in deskTemplateToLoad wins and is consumed. Otherwise the
                    // current layout is rebuilt, and with neither nothing happens.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.RELOAD_LAYOUT)
                    {
                        if (profile.deskTemplateToLoad != null)
                        {
                            Cw_OnApplyLayout(profile.deskTemplateToLoad.guid);
                            profile.deskTemplateToLoad = null;
                        }
                        else if (currentTemplate != null)
                        {
                            Cw_OnApplyLayout(currentTemplate.guid);
                        }
                        return;
                    }
                    // Example: with three templates and the current one at index 2, next wraps to
                    // index 0, and previous from index 0 wraps to index 2. Nothing happens when
                    // the current guid is not in the list.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.NEXT_LAYOUT)
                    {
                        if (currentTemplate != null)
                        {
                            for(int i = 0; i < profile.DesktopFipTemplates.Count; i++)
                            {
                                if (profile.DesktopFipTemplates[i].guid.Equals(currentTemplate.guid))
                                {
                                    int next = i + 1;
                                    if(next >= profile.DesktopFipTemplates.Count)
                                    {
                                        next = 0;
                                    }
                                    Cw_OnApplyLayout(profile.DesktopFipTemplates[next].guid);
                                    return;
                                }
                            }
                        }
                        return;
                    }
                    if (_stateRequest.action == GAUGE_STATE_ACTION.PREVIOUS_LAYOUT)
                    {
                        if (currentTemplate != null)
                        {
                            for (int i = 0; i < profile.DesktopFipTemplates.Count; i++)
                            {
                                if (profile.DesktopFipTemplates[i].guid.Equals(currentTemplate.guid))
                                {
                                    int prev = i - 1;
                                    if (prev < 0)
                                    {
                                        prev = profile.DesktopFipTemplates.Count - 1;
                                    }
                                    Cw_OnApplyLayout(profile.DesktopFipTemplates[prev].guid);
                                    return;
                                }
                            }
                        }
                        return;
                    }
                    // TOGGLE_FIPS flips lastAction between the two FIP states. Any other action is
                    // stored as it is, and the switch moves windows only for MINIMIZE_FIPS and
                    // MAXIMIZE_FIPS.
                    if (_stateRequest.action == GAUGE_STATE_ACTION.TOGGLE_FIPS)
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
                        lastAction = _stateRequest.action;
                    }
                    switch (lastAction)
                    {
                        case GAUGE_STATE_ACTION.MINIMIZE_FIPS:
                            foreach (DesktopFIP fip in activeFips)
                            {
                                fip.WindowState = WindowState.Minimized;
                            }
                            break;
                        case GAUGE_STATE_ACTION.MAXIMIZE_FIPS:
                            foreach (DesktopFIP fip in activeFips)
                            {
                                fip.WindowState = WindowState.Normal;
                            }
                            break;
                    }

                }
                // End of the timed section. The request sends are counted, but their replies are
                // not.
                long postElab = DateTime.Now.Ticks;

                TimeSpan elabTime = new TimeSpan(postElab - preElab);

                // Example with defaultRate 55. Work of 20 ms resets the interval to 55. Work of 80
                // ms with a 55 ms interval goes to the else branch and raises it to 80. Work of 60
                // ms with an 80 ms interval is 20 ms shorter, so it drops to 60. Differences of 10
                // ms or less leave the interval alone.
                if (elabTime.TotalMilliseconds < defaultRate || (elabTime.TotalMilliseconds < dataTimer.Interval.Milliseconds && Math.Abs(elabTime.TotalMilliseconds - dataTimer.Interval.Milliseconds) > 10))
                {
                    // The floor: an interval never goes below defaultRate through this branch.
                    int newRate = elabTime.TotalMilliseconds < defaultRate ? defaultRate : Convert.ToInt32(elabTime.TotalMilliseconds);
                    if (newRate != dataTimer.Interval.Milliseconds)
                    {
                        dataTimer.Stop();
                        dataTimer.Interval = new TimeSpan(0, 0, 0, 0, newRate);
                        dataTimer.Start();
                    }
                }
                else
                {
                    // Stretches the interval to the measured work time when the work exceeds the
                    // floor and differs from the interval by more than 10 ms.
                    if (elabTime.TotalMilliseconds > defaultRate && Math.Abs(elabTime.TotalMilliseconds - dataTimer.Interval.Milliseconds) > 10)
                    {
                        dataTimer.Stop();
                        dataTimer.Interval = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(elabTime.TotalMilliseconds));
                        dataTimer.Start();
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Drawing side of each cycle. It follows MainWindow.ProcessingActive, then pushes sus,
        /// both variable maps and facilities into the editor or into each FIP, and retunes its own
        /// interval by the same rule as the data timer.
        /// </summary>
        private void DisplayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // When processing turns off, all FIPs close. When it turns on, they are built from
                // the current FipsList, unless some are already open.
                if(MainWindow.ProcessingActive != processingActive)
                {
                    if(!MainWindow.ProcessingActive && processingActive)
                    {
                        CloseFIPs();
                    }
                    if(MainWindow.ProcessingActive && !processingActive)
                    {
                        if(activeFips.Count == 0)
                        {
                            ActivateFIPs();
                        }
                    }
                    processingActive = MainWindow.ProcessingActive;
                }

                // While processing is off, the timer keeps ticking but draws nothing and does not
                // read the stop queue.
                if (!processingActive)
                {
                    return;
                }

                long preElab = DateTime.Now.Ticks;

                // This tick can also take the stop request; whichever timer dequeues it first
                // performs the shutdown.
                if (_stop.TryDequeue(out _))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }

                // While the editor is open it receives the data instead of the FIPs, which
                // bFipeditor_Click minimized.
                if (myEditor != null)
                {
                    myEditor.UpdateWPF(sus, variableList, stringList, facilities);
                }
                else
                {
                    foreach(DesktopFIP fip in activeFips)
                    {
                        // Each FIP is guarded on its own, so one failing gauge does not stop the
                        // others from updating.
                        try
                        {
                            fip.UpdateWPF(sus, variableList, stringList, facilities, IMAGE_REQUESTER.DESKTOP_FIP);
                            // Control labels are refreshed only for FIPs that report a changed
                            // position.
                            if (fip.PositionChanged)
                            {
                                fip.myControl.UpdateLabels();
                            }
                        }
                        catch { }
                    }
                }

                long postElab = DateTime.Now.Ticks;

                TimeSpan elabTime = new TimeSpan(postElab - preElab);

                // Same retuning rule as in DataTimer_Tick, applied to displayTimer.
                if (elabTime.TotalMilliseconds < defaultRate || (elabTime.TotalMilliseconds < displayTimer.Interval.Milliseconds && Math.Abs(elabTime.TotalMilliseconds - displayTimer.Interval.Milliseconds) > 10))
                {
                    int newRate = elabTime.TotalMilliseconds < defaultRate ? defaultRate : Convert.ToInt32(elabTime.TotalMilliseconds);

                    if (newRate != displayTimer.Interval.Milliseconds)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = new TimeSpan(0, 0, 0, 0, newRate);
                        displayTimer.Start();
                    }
                }
                else
                {
                    if (elabTime.TotalMilliseconds > defaultRate && Math.Abs(elabTime.TotalMilliseconds - displayTimer.Interval.Milliseconds) > 10)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(elabTime.TotalMilliseconds));
                        displayTimer.Start();
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Teardown in order: notify MainWindow unless the close came through the stop path, halt
        /// both timers, save the position, dispose the connection, close every FIP and drop their
        /// images.
        /// </summary>
        private void DesktopFIPHandler_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!AppIsStopping)
            {
                // Skipped when AppIsStopping is set, because then the close came from a timer tick
                // handling a stop request.
                MainWindow._InputEventQueue.Enqueue(new AaoVirtualEvent("DESKFIPHANDLERCLOSED"));
            }
            dataTimer.Stop();
            displayTimer.Stop();
            try
            {
                // A failure to save the position is ignored, so the rest of the teardown still
                // runs.
                Properties.Settings.Default.DesktopFipWindowLocationLeft = Left;
                Properties.Settings.Default.DesktopFipWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch { }
            // Set before disposing, so the hook skips ReceiveMessage if it runs again while the
            // connection is torn down.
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
            // Handlers are removed before each FIP closes, so a closing FIP raises nothing back
            // into this window.
            foreach (DesktopFIP fip in activeFips)
            {
                try
                {
                    fip.OnMouseAction -= DeskFip_OnMouseAction;
                    fip.OnSendScript -= DeskFip_OnSendScript;
                    fip.shutdown = true;
                    fip.Close();
                }
                catch { }
            }

            // Removes every image registered for DESKTOP_FIP by PrepareGauge.
            myImgManager.ClearImages(IMAGE_REQUESTER.DESKTOP_FIP);
        }

        /// <summary>
        /// Builds gaugeList and reads each gauge file, then starts either the offline wrapper or a
        /// live SimConnect session. If no gauge can be read, or setup throws, the FIP list is
        /// emptied (only in the no-gauge case) and the window closes.
        /// </summary>
        private void DesktopFIPHandler_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts false, so the display timer treats the first active ProcessingActive value as
            // a change and opens the FIPs.
            processingActive = false;
            if (profile.AutoMinimize)
            {
                WindowState = WindowState.Minimized;
            }
            try
            {
                // The saved position comes from application settings. If reading it throws, the
                // window is centred on its owner instead.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.DesktopFipWindowLocationLeft;
                Top = Properties.Settings.Default.DesktopFipWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            // Created before any request is sent, so every facility handler and the traffic
            // handler find the dictionaries in place.
            facilities = new SimFacilitiesList();
            try
            {
                bool ok = false;
                // Bundled gauges take the collection's baseFolder, so their relative paths
                // resolve. User gauges keep the folder they already carry.
                if (profile.melbetraGauges != null && profile.melbetraGauges != null && profile.melbetraGauges.config != null && profile.melbetraGauges.config.GaugeList != null)
                {
                    foreach (FlightSimGauge gauge in profile.melbetraGauges.config.GaugeList)
                    {
                        gauge.baseFolder = profile.melbetraGauges.baseFolder;
                        gaugeList.Add(gauge);
                    }
                }

                if (profile.userGauges != null && profile.userGauges != null && profile.userGauges.config != null && profile.userGauges.config.GaugeList != null)
                {
                    foreach (FlightSimGauge gauge in profile.userGauges.config.GaugeList)
                    {
                        gaugeList.Add(gauge);
                    }
                }

                // ok becomes true when at least one gauge deserializes. A file that fails to parse
                // is skipped, and a missing file leaves gaugeDef as it was.
                foreach (FlightSimGauge gau in gaugeList)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(GaugeDefinition));
                    FileInfo fil = null;
                    if (gau.RootFolder.Equals("Relative"))
                    {
                        fil = new FileInfo(Path.Combine(gau.baseFolder, gau.File));
                    }
                    else
                    {
                        fil = new FileInfo(gau.File);
                    }
                    if (fil != null && fil.Exists)
                    {
                        using (StreamReader reader = new StreamReader(fil.FullName))
                        {
                            try
                            {
                                gau.gaugeDef = (GaugeDefinition)serializer.Deserialize(reader);
                                ok = true;
                            }
                            catch
                            {
                                continue;
                            }
                        }
                    }
                }
                if (ok)
                {
                    // Layout entries name gauges by definition Name. Here each is rewritten to
                    // that gauge's File path, which every later lookup in this class compares
                    // against.
                    foreach (DesktopFipDef def in profile.DesktopFips.FipsList)
                    {
                        foreach (FlightSimGauge gau in gaugeList)
                        {
                            if (gau.gaugeDef != null && def.gaugeName.Equals(gau.gaugeDef.Name))
                            {
                                def.gaugeName = gau.File;
                            }
                        }
                    }
                    simpaused = false;
                    // Offline mode needs no window hook. Its wrapper takes the definitions, and
                    // both timers start at once.
                    if (offlineMode)
                    {
                        Sim = new SimConnectWrapperOffline();
                        PrepareGauges();
                        dataTimer.Start();
                        displayTimer.Start();
                    }
                    else
                    {
                        // Live mode: SimConnect posts WM_USER_SIMCONNECT to this handle, and the
                        // hook added here turns each post into a ReceiveMessage call.
                        handle = new WindowInteropHelper(this).Handle;
                        handleSource = HwndSource.FromHwnd(handle);
                        handleSource.AddHook(HandleSimConnectEvents);
                        SimConnect sim = new SimConnect("DesktopFipHandler", handle, WM_USER_SIMCONNECT, null, 0);

                        Sim = new SimConnectWrapper(sim);

                        // The timers are not started here. They start when the first aircraft data
                        // reply arrives in simconnect_OnRecvSimobjectData.
                        initDataRequest();
                    }
   
                }
                else
                {
                    profile.StartupLog("DesktopFipHander Gauges not OK");
                    profile.DesktopFips.FipsList = new List<DesktopFipDef>();
                    Close();
                }
            }
            catch(Exception ex)
            {
                profile.StartupLog("Error in DesktopFipHander Load: " + ex.Message);
                Close();
            }
            // Sorts by FlightSimGauge's own ordering; this runs after both the success and the
            // failure paths above.
            gaugeList.Sort();
            // Offline mode gets no aircraft reply, so the layout is picked here. It uses the
            // default template unless the configuration names a different guid found in
            // DesktopFipTemplates, and it keeps the default if that guid is not found.
            if(offlineMode && currentConfig != null)
            {
                currentTemplate = profile.DefaultDesktopTemplate;
                if (currentTemplate == null || !currentTemplate.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                {
                    foreach (DesktopFipTemplate template in profile.DesktopFipTemplates)
                    {
                        if (template.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                        {
                            currentTemplate = template;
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

        /// <summary>
        /// Title and category from the last AC_DATA reply. xPlaneDataTimer_Tick also keeps its
        /// aircraft name in title.
        /// </summary>
        private acStruct currentAircraftTitle;

        /// <summary>
        /// Watches the aircraft name held in SimVarCache and switches to that aircraft's
        /// configuration and layout when it changes. It acts only when the string is complete and
        /// non-empty. A new name that contains the old title, or is contained in it, counts as the
        /// same aircraft, so a change from "ABC" to "ABC 2" does nothing.
        /// </summary>
        private void xPlaneDataTimer_Tick(object sender, EventArgs e)
        {

                if (SimVarCache.LocalVariables.TryGetValue("(DREF:sim/aircraft/view/acf_ui_name, String)", out LVarValue ivalue))
                {
                    if (ivalue.stringComplete && ivalue.strVal != string.Empty)
                    {
                        if (currentAircraftTitle.title == null || !currentAircraftTitle.title.Equals(ivalue.strVal))
                        {
                            if (currentAircraftTitle.title == null || (!currentAircraftTitle.title.Contains(ivalue.strVal) && !ivalue.strVal.Contains(currentAircraftTitle.title)))
                            {
                                // Both timers stop while the layout is rebuilt and start again
                                // afterwards, even when no configuration matches the new name.
                                dataTimer.Stop();
                                displayTimer.Stop();
                                currentAircraftTitle.title = ivalue.strVal;
                                currentConfig = profile.GetConfig(currentAircraftTitle.title);
                                if (currentConfig != null)
                                {
                                    currentTemplate = profile.DefaultDesktopTemplate;
                                    if (currentTemplate == null || !currentTemplate.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                                    {
                                        foreach (DesktopFipTemplate template in profile.DesktopFipTemplates)
                                        {
                                            if (template.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                                            {
                                                currentTemplate = template;
                                                break;
                                            }
                                        }
                                    }
                                    if (currentTemplate != null)
                                    {
                                        Cw_OnApplyLayout(currentTemplate.guid);
                                    }

                                }
                                dataTimer.Start();
                                displayTimer.Start();
                            }
                        }
                    }
                }

        }

        /// <summary>
        /// Wired to the OnDeSelect event of each control; it has no effect here.
        /// </summary>
        private void MyFipControl_OnDeSelect(DesktopFipDef _args)
        {
            
        }

        /// <summary>
        /// Wired to the OnSelect event of each control; it has no effect here.
        /// </summary>
        private void MyFipControl_OnSelect(DesktopFipDef _args)
        {
            
        }

        /// <summary>
        /// Depth-first copy: each subdirectory is created under target and filled before the files
        /// of the current level are copied. FileInfo.CopyTo without the overwrite flag throws if a
        /// target file already exists.
        /// </summary>
        private void CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
        {
            foreach (DirectoryInfo dir in source.GetDirectories())
                CopyFilesRecursively(dir, target.CreateSubdirectory(dir.Name));
            foreach (FileInfo file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name));
        }

        private void BClose_Click(object _sender, RoutedEventArgs _e)
        {          
            // Closing then runs the full teardown and notifies MainWindow.
            Close();
        }

        /// <summary>
        /// Adds a FIP for the first gauge in gaugeList, which must not be empty. It is placed on a
        /// three-column grid of 240-pixel cells, anchored at the smallest x and y among the open
        /// FIPs. With none open, it starts at this window's position.
        /// </summary>
        private void BAddFip_Click(object _sender, RoutedEventArgs _e)
        {
            DesktopFipDef nuFip = new DesktopFipDef();
            nuFip.gaugeName = gaugeList[0].File;
            double left = Left;
            double top = Top;
            if (activeFips.Count != 0)
            {
                left = 1000000000;
                top = 1000000000;

                foreach (DesktopFIP fip in activeFips)
                {
                    if (fip.myDefinition.xPos < left)
                    {
                        left = fip.myDefinition.xPos;
                    }
                    if (fip.myDefinition.yPos < top)
                    {
                        top = fip.myDefinition.yPos;
                    }
                }
            }
            // Example: with four FIPs open and their smallest corner at (100, 50), the new one
            // goes to column 4 % 3 = 1 and row 4 / 3 = 1, which is (340, 290).
            nuFip.xPos = left + (activeFips.Count % 3) * 240;
            nuFip.yPos = top + (activeFips.Count / 3) * 240;
            nuFip.xSize = 240;
            nuFip.ySize = 240;

            // A gauge whose definition failed to load is not used, and the click then adds
            // nothing.
            FlightSimGauge selectedGauge = null;

            foreach (FlightSimGauge gau in gaugeList)
            {
                if (gau.gaugeDef != null && gau.File.Equals(nuFip.gaugeName))
                {
                    selectedGauge = gau;
                    break;
                }
            }
            if (selectedGauge != null)
            {
                // The gauge's background size replaces the default 240 by 240.
                if (selectedGauge.gaugeDef.background != null)
                {
                    nuFip.xSize = selectedGauge.gaugeDef.background.Width;
                    nuFip.ySize = selectedGauge.gaugeDef.background.Height;
                }
                CreateDesktopFip(nuFip);
                if (nuFip.myFip != null)
                {
                    // Same control wiring as ActivateFIPs. BRemoveFip_Click and CloseFIPs unhook
                    // exactly this set, so all three must stay in step.
                    nuFip.myFip.myControl = new DesktopFIPControl(nuFip, gaugeList);
                    nuFip.myFip.myControl.OnSelect += MyFipControl_OnSelect;
                    nuFip.myFip.myControl.OnDeSelect += MyFipControl_OnDeSelect;
                    nuFip.myFip.myControl.OnResetPosAndSize += MyControl_OnResetPosAndSize;
                    nuFip.myFip.myControl.OnReloadConfig += MyControl_OnReloadConfig;
                    nuFip.myFip.myControl.OnPrepareGauge += MyControl_OnPrepareGauge;
                    nuFip.myFip.myControl.OnMoveFullUp += MyControl_OnMoveFullUp;
                    nuFip.myFip.myControl.OnMoveFullLeft += MyControl_OnMoveFullLeft;
                    nuFip.myFip.myControl.OnMoveFullDown += MyControl_OnMoveFullDown;
                    nuFip.myFip.myControl.OnMoveFullRight += MyControl_OnMoveFullRight;
                    fipsPanel.Children.Add(nuFip.myFip.myControl);
                    activeFips.Add(nuFip.myFip);
                    // Adding the entry to FipsList keeps it through the next ActivateFIPs. The
                    // template it came from is not changed.
                    profile.DesktopFips.FipsList.Add(nuFip);
                }
            }
        }

        /// <summary>
        /// Controls ask for a gauge to be prepared through this event; it reaches the same path as
        /// CreateDesktopFip.
        /// </summary>
        private void MyControl_OnPrepareGauge(FlightSimGauge _args)
        {
            PrepareGauge(_args);
        }

        /// <summary>
        /// Moves the FIP window to this handler's position and restores its reference size. The
        /// layout entry's stored values are not written here.
        /// </summary>
        private void MyControl_OnResetPosAndSize(DesktopFipDef _args)
        {
            if (_args.myFip != null)
            {
                _args.myFip.Top = Top;
                _args.myFip.Left = Left;
                _args.myFip.Width = _args.myFip.refWidth;
                _args.myFip.Height = _args.myFip.refHeight;
            }
        }

        /// <summary>
        /// Reload is skipped for an entry with no open window, because ReloadGauge hands the result
        /// to def.myFip.
        /// </summary>
        private void MyControl_OnReloadConfig(DesktopFipDef _args)
        {
            if (_args.myFip != null)
            {
                ReloadGauge(_args);
            }
        }

        /// <summary>
        /// Finds the gauge whose File equals def.gaugeName and prepares it, which maps its events
        /// and adds its variables and images. It then opens a window at the entry's stored position
        /// and size and keeps it in def.myFip. With no match, def.myFip is left as it was.
        /// </summary>
        private void CreateDesktopFip(DesktopFipDef def)
        {
            FlightSimGauge selectedGauge = null;

            foreach (FlightSimGauge gau in gaugeList)
            {
                if (gau.gaugeDef != null && gau.File.Equals(def.gaugeName))
                {
                    selectedGauge = gau;
                    break;
                }
            }

            if (selectedGauge != null)
            {
                PrepareGauge(selectedGauge);
                // The first argument is activeFips.Count at this moment. During ActivateFIPs that
                // count rises by one after each entry, giving 0, 1, 2 in list order.
                DesktopFIP deskFip = new DesktopFIP(activeFips.Count, def, selectedGauge, myImgManager);
                // The old position starts equal to the new one, so the first move is measured from
                // where the window opened.
                deskFip.OldLeft = def.xPos;
                deskFip.OldTop = def.yPos;
                deskFip.Left = def.xPos;
                deskFip.Top = def.yPos;
                deskFip.Width = def.xSize;
                deskFip.Height = def.ySize;
                deskFip.OnMouseAction += DeskFip_OnMouseAction;
                deskFip.OnSendScript += DeskFip_OnSendScript;
                deskFip.Show();
                def.myFip = deskFip;
            }
        }

        /// <summary>
        /// Routes a FIP mouse action by its SimulatorEvent text, which must not be null. Text
        /// holding "(" or "&gt;" runs as script code. A name the profile knows as a script runs
        /// that script with the value. Otherwise a mapped K-event is sent with the value encoded by
        /// EncodeDouble, and names found nowhere are dropped.
        /// </summary>
        private void DeskFip_OnMouseAction(MouseEvent _args)
        {
            if (_args != null)
            {
                if(_args.SimulatorEvent.Contains("(") || _args.SimulatorEvent.Contains(">"))
                {
                    TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(_args.SimulatorEvent);
                }
                else
                {
                    if (profile.IsScript(_args.SimulatorEvent))
                    {
                        ScriptHandler.Instance.ExecuteRemoteScript(_args.SimulatorEvent, _args.ValueToSet);
                    }
                    else
                    {
                        if (eventList.TryGetValue(_args.SimulatorEvent, out EVENTS evt))
                        {
                            // No limit is passed, so the value is sent unclamped.
                            Sim.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, evt, EncodeDouble(_args.ValueToSet, 0), NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }                
                }
            }
        }

        /// <summary>
        /// Forwards raw script text from a FIP to the script handler; null is ignored.
        /// </summary>
        private void DeskFip_OnSendScript(string _args)
        {
            if (_args != null)
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(_args);
            }
        }

        /// <summary>
        /// Turns a double into the unsigned 32-bit event data that SimConnect takes, keeping the
        /// two's-complement bit pattern of negative values. A non-zero limit first clamps the value
        /// to plus or minus that limit; 25 with limit 10 becomes 10.
        /// </summary>
        private uint EncodeDouble(double val, int limit = 0)
        {
            if (limit != 0)
            {
                if (val > limit)
                {
                    val = limit;
                }

                if (val < -limit)
                {
                    val = -limit;
                }
            }

            // Positive values round through Convert, which rounds halves to even: 3.4 gives 3 and
            // 2.5 gives 2.
            if (val >= 0)
            {
                return (Convert.ToUInt32(val));
            }
            // Example: -1 gives 0 + 4294967295 = 4294967295, the pattern of -1, and -5 gives -4 +
            // 4294967295 = 4294967291, the pattern of -5. Values from -0.5 up to just below 0
            // round to 0, and the +1 step is clamped to 0, so they also give the pattern of -1.
            Int32 ret = Convert.ToInt32(val) + 1;
            if (ret > 0)
            {
                ret = 0;
            }

            return (Convert.ToUInt32(4294967295 + ret));
        }

        /// <summary>
        /// Removes every FIP whose panel control has a red MainBorder background; every Background
        /// must be a SolidColorBrush for the cast to work. Controls are collected first and removed
        /// after the loop, because changing fipsPanel.Children while enumerating it throws.
        /// </summary>
        private void BRemoveFip_Click(object sender, RoutedEventArgs e)
        {
            List<DesktopFIPControl> toRemove = new List<DesktopFIPControl>();
            foreach (DesktopFIPControl control in fipsPanel.Children)
            {
                if(((SolidColorBrush)control.MainBorder.Background).Color == Colors.Red)
                {
                    toRemove.Add(control);
                    DesktopFipDef def = control.myDefinition;
                    // The window is closed and the entry is dropped from FipsList, whether or not
                    // it was still in activeFips.
                    if (activeFips.Contains(def.myFip))
                    {
                        activeFips.Remove(def.myFip);
                    }
                    def.myFip.OnMouseAction -= DeskFip_OnMouseAction;
                    def.myFip.OnSendScript -= DeskFip_OnSendScript;
                    def.myFip.myControl.OnSelect -= MyFipControl_OnSelect;
                    def.myFip.myControl.OnDeSelect -= MyFipControl_OnDeSelect;
                    def.myFip.myControl.OnResetPosAndSize -= MyControl_OnResetPosAndSize;
                    def.myFip.myControl.OnReloadConfig -= MyControl_OnReloadConfig;
                    def.myFip.myControl.OnPrepareGauge -= MyControl_OnPrepareGauge;
                    def.myFip.myControl.OnMoveFullUp -= MyControl_OnMoveFullUp;
                    def.myFip.myControl.OnMoveFullLeft -= MyControl_OnMoveFullLeft;
                    def.myFip.myControl.OnMoveFullDown -= MyControl_OnMoveFullDown;
                    def.myFip.myControl.OnMoveFullRight -= MyControl_OnMoveFullRight;
                    def.myFip.shutdown = true;
                    def.myFip.Close();
                    def.myFip = null;
                    profile.DesktopFips.FipsList.Remove(def);
                }
            }

            foreach(DesktopFIPControl control in toRemove)
            {
                fipsPanel.Children.Remove(control);
            }

        }

        /// <summary>
        /// Registers handlers, system events and fixed data definitions on a new connection.
        /// PrepareErrorBaseline runs before PrepareGauges, so the error it provokes gets a send id
        /// earlier than any gauge setup call. A COMException is only printed; any other exception
        /// reaches the catch in Loaded, which closes the window.
        /// </summary>
        private void initDataRequest()
        {
            try
            {              
                // listen to connect and quit msgs
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);

                // The Pause event's data is 1 while paused, and simconnect_OnRecvEvent turns it
                // into simpaused.
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);
                Sim.Connect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(Simconnect_OnRecvAirportList);
                Sim.Connect.OnRecvVorList += new SimConnect.RecvVorListEventHandler(Simconnect_OnRecvVorList);
                Sim.Connect.OnRecvNdbList += new SimConnect.RecvNdbListEventHandler(Simconnect_OnRecvNdbList);
                Sim.Connect.OnRecvWaypointList += new SimConnect.RecvWaypointListEventHandler(Simconnect_OnRecvWaypointList);
                Sim.Connect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(Simconnect_OnRecSimobjectDataBytype);

                // Loading a flight or an aircraft reports a file name. That handler stores it and
                // asks for AC_DATA again, so a new aircraft gets its layout.
                Sim.Connect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);
                Sim.Connect.SubscribeToSystemEvent(EVENTS.FLIGHTLOAD, "FlightLoaded");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.AIRCRAFTLOAD, "AircraftLoaded");

                // AC_DATA fields, in acStruct order.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                Sim.Connect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                // MAIN_DATA: seven fields in the order GaugeHelper.mainDataStruct must declare
                // them. The reply case copies them into sus.maSus.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "GPS WP NEXT ID", null, SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                Sim.Connect.RegisterDataDefineStruct<GaugeHelper.mainDataStruct>(DEFINITIONS.MAIN_DATA);

                // AI_DATA fields, in the order aiDataStruct declares them. The traffic handler
                // reads them from each by-type reply.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "VERTICAL SPEED", "feet per minute", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATA, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                Sim.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATA);

                // VAL_DATA and STR_DATA get their structs now, but their fields come later, as
                // ParseNumVariables and ParseStringVariables find variables in the gauges.
                Sim.RegisterDataDefineStruct<GaugeHelper.varValDataStruct>(DEFINITIONS.VAL_DATA);
                Sim.RegisterDataDefineStruct<GaugeHelper.varStrDataStruct>(DEFINITIONS.STR_DATA);

                PrepareErrorBaseline();
                PrepareGauges();


                // The group that holds every mapped K-event gets the highest priority.
                Sim.Connect.SetNotificationGroupPriority(NOTIFICATION_GROUPS.EVENTS_GROUP, SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST);
                // Event and data receivers are attached last, after the definitions they decode
                // exist.
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);
                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);



            }
            catch (COMException ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Keeps one SimAircraft per object id, keyed as a string, in facilities.acft. Object id 0,
        /// the user's own aircraft, and aircraft at 100 feet above ground or lower are skipped. A
        /// known aircraft is updated with its new position, speed and vertical speed. A new one is
        /// stored with its ATC ID, or "" when that is null.
        /// </summary>
        private void Simconnect_OnRecSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            try
            {
                if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_TRAFFIC)
                {
                    uint objectId = data.dwObjectID;
                    if (objectId != 0)
                    {
                        aiDataStruct resp = (aiDataStruct)data.dwData[0];
                        if(resp.isUserSim == 0 && resp.altAGL > 100)
                        {
                            if (facilities.acft.TryGetValue(objectId.ToString(), out SimAircraft airc))
                            {
                                airc.Update(resp.latitude, resp.longitude, resp.altitude, resp.altAGL, resp.heading, resp.ias, resp.vs);
                            }
                            else
                            {
                                airc = new SimAircraft();
                                airc.icao = resp.atcId != null ? resp.atcId : "";
                                airc.loc = new GeoLocation(resp.latitude, resp.longitude, resp.altitude);
                                airc.Update();
                                facilities.acft.Add(objectId.ToString(), airc);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Errors are logged with their stack trace, and later replies are still processed
                // normally.
                profile.logIt("Ex: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Merges one page of waypoint replies into facilities.wpts, keyed by Ident. A known ident
        /// only gets Update() without new coordinates. A new ident is stored with its latitude,
        /// longitude and altitude.
        /// </summary>
        private void Simconnect_OnRecvWaypointList(SimConnect sender, SIMCONNECT_RECV_WAYPOINT_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_WAYPOINT fac in data.rgData)
            {
                SimFacility original;
                string ident = "";
                {
                    {
                        ident = fac.Ident;
                    }
                }
                if (this.facilities.wpts.TryGetValue(ident, out original))
                {
                    original.Update();
                }
                else
                {
                    SimFacility nufac = new SimFacility();
                    nufac.icao = ident;
                    nufac.loc = new GeoLocation(fac.Latitude, fac.Longitude, fac.Altitude);
                    nufac.Update();
                    facilities.wpts.Add(ident, nufac);
                }
            }
        }

        /// <summary>
        /// Same merge as the waypoint handler, into facilities.ndbs.
        /// </summary>
        private void Simconnect_OnRecvNdbList(SimConnect sender, SIMCONNECT_RECV_NDB_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_NDB fac in data.rgData)
            {
                SimFacility original;
                string ident = "";
                {
                    {
                        ident = fac.Ident;
                    }
                }
                if (this.facilities.ndbs.TryGetValue(ident, out original))
                {
                    original.Update();
                }
                else
                {
                    SimFacility nufac = new SimFacility();
                    nufac.icao = ident;
                    nufac.loc = new GeoLocation(fac.Latitude, fac.Longitude, fac.Altitude);
                    nufac.Update();
                    facilities.ndbs.Add(ident, nufac);
                }
            }

        }

        /// <summary>
        /// Same merge as the waypoint handler, into facilities.vors.
        /// </summary>
        private void Simconnect_OnRecvVorList(SimConnect sender, SIMCONNECT_RECV_VOR_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_VOR fac in data.rgData)
            {
                SimFacility original;
                string ident = "";
                {
                    {
                        ident = fac.Ident;
                    }
                }
                if (this.facilities.vors.TryGetValue(ident, out original))
                {
                    original.Update();
                }
                else
                {
                    SimFacility nufac = new SimFacility();
                    nufac.icao = ident;
                    nufac.loc = new GeoLocation(fac.Latitude, fac.Longitude, fac.Altitude);
                    nufac.Update();
                    facilities.vors.Add(ident, nufac);
                }
            }

        }

        /// <summary>
        /// Same merge as the waypoint handler, into facilities.apts.
        /// </summary>
        private void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_AIRPORT fac in data.rgData)
            {
                SimFacility original;
                string ident = "";
                {
                    {
                        ident = fac.Ident;
                    }
                }
                if (this.facilities.apts.TryGetValue(ident, out original))
                {
                    original.Update();
                }
                else
                {
                    SimFacility nufac = new SimFacility();
                    nufac.icao = ident;
                    nufac.loc = new GeoLocation(fac.Latitude, fac.Longitude, fac.Altitude);
                    nufac.Update();
                    facilities.apts.Add(ident, nufac);
                }
            }
        }

        /// <summary>
        /// Empties the VAL_DATA and STR_DATA definitions and restarts tag and client event
        /// numbering, so gauges prepared afterwards fill them from the start. initDataRequest and
        /// offline Loaded call it before any gauge is prepared.
        /// </summary>
        private void PrepareGauges()
        {
            Sim.ClearDataDefinition(DEFINITIONS.VAL_DATA);
            Sim.ClearDataDefinition(DEFINITIONS.STR_DATA);

            varStrTag = 0;
            varValTag = 0;
            fipEvt = EVENTS.FIP_BUTTON_EVENTS_BASE;
        }

        /// <summary>
        /// Reloads the gauge definition from its file and registers its background, element and
        /// mask images under the gauge's Name. It then maps events and adds variables through
        /// PrepareGaugeAssets. A missing file or unreadable XML keeps the previous gaugeDef, and
        /// the assets are still prepared from it.
        /// </summary>
        public void PrepareGauge(FlightSimGauge gau)
        {
            FileInfo afile = null;
            if (gau.RootFolder.Equals("Relative"))
            {
                afile = new FileInfo(Path.Combine(gau.baseFolder, gau.File));
            }
            else
            {
                afile = new FileInfo(gau.File);
            }

            if (afile != null && afile.Exists)
            {
                using (StreamReader reader = new StreamReader(afile.FullName))
                {
                    try
                    {
                        XmlSerializer readSerializer = new XmlSerializer(typeof(GaugeDefinition));
                        gau.gaugeDef = (GaugeDefinition)readSerializer.Deserialize(reader);
                    }
                    catch
                    {

                    }
                }
                if (gau.gaugeDef != null)
                {
                    if (gau.gaugeDef.background != null)
                    {
                        // Images come from a "1024" folder next to the gauge file. A gauge at
                        // G\gauge.xml with background bg.png resolves to G\1024\bg.png.
                        string imageFileName = Path.Combine(afile.Directory.FullName, "1024");
                        imageFileName = Path.Combine(imageFileName, gau.gaugeDef.background.Name);
                        myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, imageFileName, gau.gaugeDef.Name, gau.gaugeDef.background);
                    }
                    foreach (Element ele in gau.gaugeDef.elements)
                    {
                        if (ele.Image != null)
                        {
                            string imageFileName = Path.Combine(afile.Directory.FullName, "1024");
                            imageFileName = Path.Combine(imageFileName, ele.Image.Name);
                            myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, imageFileName, gau.gaugeDef.Name, ele);

                        }
                        if (ele.MaskImage != null)
                        {
                            string imageFileName = Path.Combine(afile.Directory.FullName, "1024");
                            imageFileName = Path.Combine(imageFileName, ele.MaskImage.Name);
                            // Mask images are registered only when the file exists. Background and
                            // element images are registered without that check.
                            if (File.Exists(imageFileName))
                            {
                                myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, imageFileName, gau.gaugeDef.Name, ele.MaskImage);
                            }
                        }

                    }
                }
            }
            PrepareGaugeAssets(gau);
        }

        /// <summary>
        /// Walks a gauge's buttons, scripts, mouse areas and elements. It maps each new K-event to
        /// the next client event id and adds each variable that their RPN text uses. An event
        /// already in eventList keeps its first id, so gauges that share an event share one
        /// mapping. Names that isKEvent rejects get no mapping here.
        /// </summary>
        public void PrepareGaugeAssets(FlightSimGauge gau)
        {
            if (gau.buttons != null)
            {
                foreach (FlightSimGaugeButton but in gau.buttons)
                {
                    try
                    {
                        if (but.Event != null && but.Event.Trim().Length > 0 && !eventList.ContainsKey(but.Event))
                        {
                            // The number in this log line comes from the counter that
                            // PrepareErrorBaseline resets. It advances for every new non-empty
                            // event, mapped or not.
                            profile.StartupLog("SetEvt: " + but.Event + " - " + (sendIdCounter++).ToString());
                            // Only K-events are recorded here, each mapped with a new id.
                            // DeskFip_OnMouseAction sends through TransmitClientEvent whatever
                            // id it finds here.

                            if (GaugeHelper.isKEvent(but.Event))
                            {
                                // The dictionary entry and the sim-side mapping use the same
                                // fipEvt value, which is what lets DeskFip_OnMouseAction send it
                                // later.
                                eventList.Add(but.Event, fipEvt);
                                Sim.MapClientEventToSimEvent(fipEvt, but.Event);
                                Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false);
                                fipEvt++;
                            }

                        }
                    }
                    catch { }
                }
            }
            if (gau.gaugeDef != null)
            {
                // Macros are applied as text on the serialized XML. Each "@Name" is replaced by
                // the macro's Text, in list order, and the result is deserialized back only if
                // something was replaced. Example: a macro HDG with text (A:HEADING INDICATOR,
                // degrees) turns every "@HDG" into that variable before parsing. Replace matches
                // plain text, so "@HDG" also rewrites the start of "@HDGB".
                if (gau.gaugeDef.macros != null && gau.gaugeDef.macros.Count > 0)
                {
                    string definition = XmlTools.XmlSerialize(gau.gaugeDef);
                    bool hasMacros = false;
                    foreach (var macro in gau.gaugeDef.macros)
                    {
                        if (definition.Contains("@" + macro.Name))
                        {
                            hasMacros = true;
                            definition = definition.Replace("@" + macro.Name, macro.Text);
                        }
                    }
                    if (hasMacros)
                    {
                        gau.gaugeDef = XmlTools.XmlDeserialize<GaugeDefinition>(definition);
                    }
                }
                // Line breaks in the initialize script become spaces before scanning, and its fire
                // counter is reset. Only numeric variables are looked for in it.
                if (gau.gaugeDef.initialize != null)
                {
                    gau.gaugeDef.initialize.firestart = 0;
                    gau.gaugeDef.initialize.Script = gau.gaugeDef.initialize.Script.Replace("\r", "").Replace("\n", " ");
                    Value val2 = new Value();
                    val2.RPN = gau.gaugeDef.initialize.Script;
                    ParseNumVariables(val2);
                }
                if (gau.gaugeDef.updates != null)
                {
                    // Each update script is flattened the same way, and all three of its fire
                    // counters restart at 0 on every preparation.
                    foreach (Update updt in gau.gaugeDef.updates)
                    {
                        updt.Script = updt.Script.Replace("\r", "").Replace("\n", " ");
                        updt.firestart = 0;
                        updt.firenext = 0;
                        updt.firecount = 0;
                        Value val3 = new Value();
                        val3.RPN = updt.Script;
                        ParseNumVariables(val3);
                    }
                }
                // Only areas nested one level inside a mouse's areas are processed. Each gets a
                // new guid every time the gauge is prepared.
                foreach (Mouse mouse in gau.gaugeDef.mouses)
                {
                    if (mouse.areas != null)
                    {
                        foreach (Area area in mouse.areas)
                        {
                            if (area.areas != null)
                            {
                                foreach (Area area2 in area.areas)
                                {
                                    area2.guid = Guid.NewGuid();
                                    // An error in one area is swallowed, and the loop moves on to
                                    // the next area.
                                    try
                                    {
                                        if (area2.Click != null && area2.Click.Event != null && area2.Click.Event.Trim().Length > 0)
                                        {
                                            if (!eventList.ContainsKey(area2.Click.Event))
                                            {
                                                if (GaugeHelper.isKEvent(area2.Click.Event))
                                                {
                                                    eventList.Add(area2.Click.Event, fipEvt);
                                                    Sim.MapClientEventToSimEvent(fipEvt, area2.Click.Event);
                                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false);
                                                    fipEvt++;
                                                }
                                            }
                                            // Click, release and wheel values are scanned for
                                            // variables even when their event was not a K-event.
                                            if (area2.Click.Value != null)
                                            {
                                                ParseNumVariables(area2.Click.Value);
                                            }

                                        }
                                        if (area2.Release != null && area2.Release.Event != null && area2.Release.Event.Trim().Length > 0)
                                        {
                                            if (!eventList.ContainsKey(area2.Release.Event))
                                            {
                                                if (GaugeHelper.isKEvent(area2.Release.Event))
                                                {
                                                    eventList.Add(area2.Release.Event, fipEvt);
                                                    Sim.MapClientEventToSimEvent(fipEvt, area2.Release.Event);
                                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false);
                                                    fipEvt++;
                                                }
                                            }
                                            if (area2.Release.Value != null)
                                            {
                                                ParseNumVariables(area2.Release.Value);
                                            }
                                        }
                                        if (area2.Wheel != null && area2.Wheel.UpEvent != null && area2.Wheel.UpEvent.Trim().Length > 0)
                                        {
                                            if (!eventList.ContainsKey(area2.Wheel.UpEvent))
                                            {
                                                profile.StartupLog("SetEvt: " + area2.Wheel.UpEvent + " - " + (sendIdCounter++).ToString());
                                                if (GaugeHelper.isKEvent(area2.Wheel.UpEvent))
                                                {
                                                    eventList.Add(area2.Wheel.UpEvent, fipEvt);
                                                    Sim.MapClientEventToSimEvent(fipEvt, area2.Wheel.UpEvent);
                                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false);
                                                    fipEvt++;
                                                }
                                            }
                                            if (area2.Wheel.ValueUp != null)
                                            {
                                                ParseNumVariables(area2.Wheel.ValueUp);
                                            }
                                        }
                                        if (area2.Wheel != null && area2.Wheel.DownEvent != null && area2.Wheel.DownEvent.Trim().Length > 0)
                                        {
                                            if (!eventList.ContainsKey(area2.Wheel.DownEvent))
                                            {
                                                profile.StartupLog("SetEvt: " + area2.Wheel.DownEvent + " - " + (sendIdCounter++).ToString());
                                                if (GaugeHelper.isKEvent(area2.Wheel.DownEvent))
                                                {
                                                    eventList.Add(area2.Wheel.DownEvent, fipEvt);
                                                    Sim.MapClientEventToSimEvent(fipEvt, area2.Wheel.DownEvent);
                                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false);
                                                    fipEvt++;
                                                }
                                            }
                                            if (area2.Wheel.ValueDown != null)
                                            {
                                                ParseNumVariables(area2.Wheel.ValueDown);
                                            }

                                        }
                                        // The Visible RPN is copied into a new Value each time,
                                        // replacing any earlier one, so its variable list starts
                                        // empty.
                                        if(area2.Visible != null) 
                                        {
                                            area2.Visible.Value = new Value();
                                            area2.Visible.Value.RPN = area2.Visible.RPN;
                                            ParseNumVariables(area2.Visible.Value);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                            }

                        }
                    }
                }
                // The redirect URL script is scanned for string variables only.
                if (gau.gaugeDef.redirect != null && gau.gaugeDef.redirect.urlScript != null)
                {
                    ParseStringVariables(gau.gaugeDef.redirect.urlScript);
                }
                if(gau.gaugeDef.Visible != null)
                {
                    gau.gaugeDef.Visible.Value = new Value();
                    gau.gaugeDef.Visible.Value.RPN = gau.gaugeDef.Visible.RPN;
                    ParseNumVariables(gau.gaugeDef.Visible.Value);
                }

                foreach (Element ele in gau.gaugeDef.elements)
                {
                    // GaugeText.Value is scanned for string variables here and for numeric ones
                    // further below. The alignment scripts are scanned for both kinds.
                    if (ele.GaugeText != null)
                    {
                        ParseStringVariables(ele.GaugeText.Value);
                        ParseNumVariables(ele.GaugeText.FontHeightScript);
                        ParseNumVariables(ele.GaugeText.FontColorScript);
                        ParseNumVariables(ele.GaugeText.HorizontalAlignScript);
                        ParseNumVariables(ele.GaugeText.VerticalAlignScript);
                        ParseStringVariables(ele.GaugeText.HorizontalAlignScript);
                        ParseStringVariables(ele.GaugeText.VerticalAlignScript);
                    }
                    if (ele.Input != null)
                    {
                        ParseStringVariables(ele.Input.Value);
                        ParseNumVariables(ele.Input.FontHeightScript);
                        ParseNumVariables(ele.Input.FontColorScript);
                    }
                    if (ele.Shift != null)
                    {
                        ParseNumVariables(ele.Shift.Value);
                    }
                    if (ele.ShiftB != null)
                    {
                        ParseNumVariables(ele.ShiftB.Value);
                    }
                    if (ele.Roll != null)
                    {
                        ParseNumVariables(ele.Roll.Value);
                    }
                    if (ele.Rotate != null)
                    {
                        ParseNumVariables(ele.Rotate.Value);
                    }
                    if (ele.GaugeText != null)
                    {
                        ParseNumVariables(ele.GaugeText.Value);
                    }
                    if (ele.Visible != null)
                    {
                        ele.Visible.Value = new Value();
                        ele.Visible.Value.RPN = ele.Visible.RPN;
                        ParseNumVariables(ele.Visible.Value);
                    }
                    // SizeScale is raw RPN text, so it is wrapped in a new Value before scanning.
                    if (ele.SizeScale != null)
                    {
                        ele.SizeScaleValue = new Value();
                        ele.SizeScaleValue.RPN = ele.SizeScale;
                        ParseNumVariables(ele.SizeScaleValue);
                    }
                }
            }
        }

        /// <summary>
        /// Runs AddNumVariable once for each header in Definitions.varGetHeaders; a null Value is
        /// ignored.
        /// </summary>
        private void ParseNumVariables(Value val)
        {
            if (val != null)
            {
                foreach (string varHeader in Definitions.varGetHeaders)
                {
                    AddNumVariable(val, varHeader);
                }
            }
        }

        /// <summary>
        /// Finds each occurrence of varHeader in the RPN, cuts from it up to the next ')', and
        /// records that text once in val.variablesInRPN. For A:, P: and E: text with exactly one
        /// comma and a non-string unit, it adds a FLOAT64 entry to VAL_DATA tagged with varValTag,
        /// stores that tag in variableList, and advances the counter. A header with no ')' after it
        /// makes Substring throw.
        /// </summary>
        private void AddNumVariable(Value val, string varHeader)
        {
            if (val != null && val.RPN != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                int varIndex = val.RPN.IndexOf(varHeader);
                while (varIndex >= 0)
                {
                    int nextIndex = val.RPN.IndexOf(")", varIndex);
                    string varDef = val.RPN.Substring(varIndex, (nextIndex - varIndex) + 1);
                    // Example: "(A:AIRSPEED INDICATED, knots)" splits into "(A:AIRSPEED INDICATED"
                    // and " knots)". Dropping the three-character header gives "AIRSPEED
                    // INDICATED", and dropping the final ')' gives "knots".
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] varDefElements = varDef.Split(',');
                        // Text with no comma, or with more than one, is skipped entirely and does
                        // not reach variablesInRPN either.
                        if (varDefElements.Length == 2)
                        {

                            if (!variableList.ContainsKey(varDef))
                            {
                                string varName = varDefElements[0].Substring(3).Trim();
                                string varUnit = varDefElements[1].Substring(0, varDefElements[1].Length - 1).Trim();
                                // String units are left to AddStringVariable. Here they are
                                // neither added to VAL_DATA nor put in variableList.
                                if (!varUnit.ToLower().Contains("string"))
                                {
                                    Sim.AddToDataDefinition(DEFINITIONS.VAL_DATA, varName, varUnit, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, varValTag);
                                    variableList.Add(varDef, varValTag);
                                    varValTag++;
                                }
                            }
                            if (!val.variablesInRPN.Contains(varDef))
                            {
                                val.variablesInRPN.Add(varDef);
                            }
                        }
                    }
                    else
                    {
                        // Any other header is passed once to the script handler and recorded under
                        // the current varValTag. The tag is not advanced, so the text adds no
                        // VAL_DATA entry.
                        if (!variableList.ContainsKey(varDef))
                        {
                            Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(varDef);
                            variableList.Add(varDef, varValTag);
                        }
                        if (!val.variablesInRPN.Contains(varDef))
                        {
                            val.variablesInRPN.Add(varDef);
                        }
                    }


                    // The search resumes at the closing parenthesis, so each occurrence is handled
                    // once.
                    varIndex = val.RPN.IndexOf(varHeader, nextIndex);
                }
            }
        }

        /// <summary>
        /// Runs AddStringVariable once for each header in Definitions.varGetHeaders; a null Value
        /// is ignored.
        /// </summary>
        private void ParseStringVariables(Value val)
        {
            if (val != null)
            {
                foreach (string varHeader in Definitions.varGetHeaders)
                {
                    AddStringVariable(val, varHeader);
                }
            }
        }

        /// <summary>
        /// Same scan as AddNumVariable, but it registers only string data. A:, P: and E: variables
        /// whose unit contains "string" get a STRING256 entry in STR_DATA under varStrTag and a
        /// stringList slot. L: text containing ", String" is seeded in SimVarCache with an empty
        /// value. Other headers are not recorded at all.
        /// </summary>
        private void AddStringVariable(Value val, string varHeader)
        {
            if (val != null && val.RPN != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                int varIndex = val.RPN.IndexOf(varHeader);
                while (varIndex >= 0)
                {
                    int nextIndex = val.RPN.IndexOf(")", varIndex);
                    string varDef = val.RPN.Substring(varIndex, (nextIndex - varIndex) + 1);
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] varDefElements = varDef.Split(',');
                        if (varDefElements.Length == 2)
                        {

                            // Text already registered as numeric in variableList is not registered
                            // again as a string.
                            if (!variableList.ContainsKey(varDef))
                            {
                                string varName = varDefElements[0].Substring(3).Trim();
                                string varUnit = varDefElements[1].Substring(0, varDefElements[1].Length - 1).Trim();
                                if (varUnit.ToLower().Contains("string"))
                                {
                                    if (!stringList.ContainsKey(varDef))
                                    {
                                        profile.StartupLog("GetStrVar: " + varName + ", " + varUnit + " - " + (sendIdCounter++).ToString());
                                        // No unit is sent for string entries; STRING256 fixes the
                                        // size of each slot in the reply.
                                        Sim.AddToDataDefinition(DEFINITIONS.STR_DATA, varName, null, SIMCONNECT_DATATYPE.STRING256, 0.0f, varStrTag);
                                        stringList.Add(varDef, varStrTag);
                                        varStrTag++;
                                    }
                                }
                            }
                            if (!val.variablesInRPN.Contains(varDef))
                            {
                                val.variablesInRPN.Add(varDef);
                            }
                        }
                    }
                    else if (varHeader.Equals("(L:") && varDef.Contains(", String"))
                    {
                        // The empty seed gives the display side an entry to read before the first
                        // real value arrives.
                        if (!SimVarCache.LocalVariables.ContainsKey(varDef)) 
                        {
                            SimVarCache.LocalVariables.Add(varDef, new LVarValue(""));
                        }
                        if (!val.variablesInRPN.Contains(varDef))
                        {
                            val.variablesInRPN.Add(varDef);
                        }
                    }
                    varIndex = val.RPN.IndexOf(varHeader, nextIndex);
                }
            }
        }

        /// <summary>
        /// Only the Pause event is handled here. Mapped K-events share this callback, but they are
        /// ignored.
        /// </summary>
        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            if (recEvent.uEventID == (uint)EVENTS.PAUSE)
            {
                if (recEvent.dwData == 1)
                {
                    simpaused = true;
                }
                else
                {
                    simpaused = false;
                }
            }


        }

        /// <summary>
        /// Reply to the RequestSystemState in OnRecvOpen. It stores the returned path in airFile
        /// and asks once for AC_DATA, whose reply picks the configuration.
        /// </summary>
        private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            airFile = recEvent.szString;

            Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);


        }

        /// <summary>
        /// On a flight or aircraft load, it stores the file name and asks for AC_DATA again, so the
        /// layout follows the new aircraft.
        /// </summary>
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            if (recEvent.uEventID == (uint)EVENTS.FLIGHTLOAD || recEvent.uEventID == (uint)EVENTS.AIRCRAFTLOAD)
            {
                airFile = recEvent.szFileName;


                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);


            }
        }

        /// <summary>
        /// The first exception after PrepareErrorBaseline records its send id as the baseline and
        /// is not logged. Each later one is logged with errloc equal to its send id minus that
        /// baseline; a baseline of 5 and a failing id of 23 log errloc 18.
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
                profile.logIt("Exception received: " + data.dwException.ToString() + " from send id " + data.dwSendID.ToString() + " errloc " + (data.dwSendID - forceErrorSendId));
            }
        }


        /// <summary>
        /// Handles data replies by request id. It copies main data into sus.maSus, copies the first
        /// varValTag or varStrTag tagged entries into sus, or, for AC_DATA, resolves the
        /// configuration and layout and starts both timers. Null strings become "" before the
        /// display side sees them.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            if (AppIsStopping)
            {
                return;
            }
            try
            {
                DATA_REQUESTS req = (DATA_REQUESTS)data.dwRequestID;
                switch (req)
                {
                    case DATA_REQUESTS.USER_DATA_LOOP_MAIN:
                        GaugeHelper.mainDataStruct resp = (GaugeHelper.mainDataStruct)data.dwData[0];
                        sus.maSus.latitude = resp.latitude;
                        sus.maSus.longitude = resp.longitude;
                        sus.maSus.altitude = resp.altitude;
                        sus.maSus.altAGL = resp.altAGL;
                        sus.maSus.heading = resp.heading;
                        sus.maSus.ias = resp.ias;
                        sus.maSus.currWp = resp.currWp != null ? resp.currWp : "";
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_VAL:
                        GaugeHelper.varValDataStruct resp2 = (GaugeHelper.varValDataStruct)data.dwData[0];
                        // Indexes 0 to varValTag - 1 of both arrays, so the reply struct and
                        // sus.vals.vals must each hold at least varValTag entries.
                        for (int i = 0; i < varValTag; i++)
                        {
                            sus.vals.vals[i].id = resp2.vals[i].id;
                            sus.vals.vals[i].value = resp2.vals[i].value;
                        }
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_STR:
                        GaugeHelper.varStrDataStruct resp3 = (GaugeHelper.varStrDataStruct)data.dwData[0];
                        for (int i = 0; i < varStrTag; i++)
                        {
                            sus.strs.strs[i].id = resp3.strs[i].id;
                            sus.strs.strs[i].str = resp3.strs[i].str != null ? resp3.strs[i].str : "";
                        }
                        break;
                    case DATA_REQUESTS.REQUEST_AC_DATA:
                        // The configuration is looked up by title first. When none exists, or it
                        // has loadFromMaster set, the one matching airFile is cloned under this
                        // title; otherwise none is used.
                        currentAircraftTitle = (acStruct)data.dwData[0];
                        currentConfig = profile.GetConfig(currentAircraftTitle.title);
                        if (currentConfig == null || currentConfig.loadFromMaster)
                        {
                            AircraftConfiguration comp = profile.GetConfigByAirfileId(airFile);
                            if (comp != null)
                            {
                                currentConfig = comp.CloneTo(currentAircraftTitle.title);
                            }
                            else
                            {
                                currentConfig = null;
                            }
                        }
                        // Falls back to the default template when there is no configuration or its
                        // guid is not found. With no template at all no layout is applied, but the
                        // timers still start.
                        currentTemplate = profile.DefaultDesktopTemplate;
                        if (currentConfig != null)
                        {
                            if (currentTemplate == null || !currentTemplate.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                            {
                                foreach (DesktopFipTemplate template in profile.DesktopFipTemplates)
                                {
                                    if (template.guid.Equals(currentConfig.desktopGaugesTemplateGuid))
                                    {
                                        currentTemplate = template;
                                        break;
                                    }
                                }
                            }
                        }
                        if (currentTemplate != null)
                        {
                            Cw_OnApplyLayout(currentTemplate.guid);
                        }

                        // In live mode the first AC_DATA reply is what starts both timers; later
                        // replies find them already running.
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
            catch (Exception ex)
            {
                // Failures raised inside marshalling are treated as a lost connection, and the
                // next timer tick closes the window through the stop queue. Other failures are
                // ignored.
                if (ex.StackTrace.Contains("InteropServices.Marshal"))
                {
                    //We lost the connection to simconnect... restart
                    _stop.Enqueue(true);
                }
            }
        }
        /// <summary>
        /// First step of the live startup chain: open, then system state AircraftLoaded, then an
        /// AC_DATA request, then configuration, layout and timers.
        /// </summary>
        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            Sim.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
        }

        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // The wrapper is only dropped here, not disposed. The queued stop then closes the
            // window on the next tick.
            Sim = null;
            _stop.Enqueue(true);
        }

        /// <summary>
        /// The template manager gets the lock state and the can-hide state, which is the inverse of
        /// topmost. Applying a layout there comes back through Cw_OnApplyLayout.
        /// </summary>
        private void BSaveTempl_Click(object sender, RoutedEventArgs e)
        {
            DesktopFIPTemplateManager win = new DesktopFIPTemplateManager(activeFips, (bool)cbFipsLock.IsChecked, !(bool)cbTopMost.IsChecked);
            win.OnApplyLayout += Cw_OnApplyLayout;
            win.Owner = this;
            win.ShowDialog();
        }

        /// <summary>
        /// Makes the template with this guid the current layout. FipsList is replaced by the
        /// clone's entries, the checkboxes follow the template, all FIP windows are rebuilt, and
        /// the current configuration stores the guid and is flagged as changed. An unknown guid, or
        /// a template with no list, changes nothing.
        /// </summary>
        private void Cw_OnApplyLayout(Guid guid)
        {
            DesktopFipTemplate template = profile.GetDesktopTemplate(guid);
            if (template != null && template.FipsList != null)
            {
                // From here on the FIPs work on the clone's entries, not on the profile's stored
                // template.
                currentTemplate = template.Clone();
                lbLayout.Content = "Current Layout: " + template.title;
                profile.DesktopFips.FipsList.Clear();
                profile.DesktopFips.FipsList.AddRange(currentTemplate.FipsList);
                cbFipsLock.IsChecked = template.fipslocked;
                cbTopMost.IsChecked= !template.fipscanhide;
                ActivateFIPs();
                if (currentConfig != null)
                {
                    currentConfig.desktopGaugesTemplateGuid = currentTemplate.guid;
                    profile.configChanged = true;
                }
            }
        }

        /// <summary>
        /// Closes all FIPs, then rebuilds one window and one panel control for each FipsList entry
        /// whose gauge is found. Lock and topmost are then applied from the checkboxes. Entries
        /// with no matching gauge stay in FipsList but get no new window.
        /// </summary>
        private void ActivateFIPs()
        {
            CloseFIPs();
            foreach (DesktopFipDef def in profile.DesktopFips.FipsList)
            {
                CreateDesktopFip(def);
                if (def.myFip != null)
                {
                    def.myFip.myControl = new DesktopFIPControl(def, gaugeList);
                    def.myFip.myControl.OnSelect += MyFipControl_OnSelect;
                    def.myFip.myControl.OnDeSelect += MyFipControl_OnDeSelect;
                    def.myFip.myControl.OnResetPosAndSize += MyControl_OnResetPosAndSize;
                    def.myFip.myControl.OnReloadConfig += MyControl_OnReloadConfig;
                    def.myFip.myControl.OnPrepareGauge += MyControl_OnPrepareGauge;
                    def.myFip.myControl.OnMoveFullUp += MyControl_OnMoveFullUp;
                    def.myFip.myControl.OnMoveFullLeft += MyControl_OnMoveFullLeft;
                    def.myFip.myControl.OnMoveFullDown += MyControl_OnMoveFullDown;
                    def.myFip.myControl.OnMoveFullRight += MyControl_OnMoveFullRight;
                    fipsPanel.Children.Add(def.myFip.myControl);
                    activeFips.Add(def.myFip);
                }
            }
            LockFIPs();
            TopMostFIPs();
        }

        /// <summary>
        /// Applies the lock checkbox to every open FIP.
        /// </summary>
        private void LockFIPs()
        {
            foreach (DesktopFIP fip in activeFips)
            {
                fip.SetLockMode((bool)cbFipsLock.IsChecked);
            }
        }

        /// <summary>
        /// Applies the topmost checkbox to every open FIP.
        /// </summary>
        private void TopMostFIPs()
        {
            foreach (DesktopFIP fip in activeFips)
            {
                fip.SetTopMostMode((bool)cbTopMost.IsChecked);
            }
        }

        /// <summary>
        /// Adds a definition for a name the sim is expected to reject, with forceError set.
        /// simconnect_OnRecvException then keeps that exception's send id as the baseline instead
        /// of logging it. sendIdCounter restarts for the setup log lines that follow.
        /// </summary>
        private void PrepareErrorBaseline()
        {
            forceError = true;
            Sim.AddToDataDefinition(DEFINITIONS.CAUSE_ERROR, "Blurb", "Blurb", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
            sendIdCounter = 0;
        }

        /// <summary>
        /// Unhooks the window and control events of each FIP, removes its control from the panel,
        /// marks the window shut down and closes it, then empties activeFips. An error on one FIP
        /// is swallowed, so the rest still close.
        /// </summary>
        private void CloseFIPs()
        {
            foreach (DesktopFIP fip in activeFips)
            {
                if (fip != null && fip.myDefinition != null && fip.myDefinition.myFip != null)
                {
                    try
                    {
                        fip.myDefinition.myFip.OnMouseAction -= DeskFip_OnMouseAction;
                        fip.myDefinition.myFip.OnSendScript -= DeskFip_OnSendScript;
                        if (fip.myDefinition.myFip.myControl != null)
                        {
                            fip.myDefinition.myFip.myControl.OnSelect -= MyFipControl_OnSelect;
                            fip.myDefinition.myFip.myControl.OnDeSelect -= MyFipControl_OnDeSelect;
                            fip.myDefinition.myFip.myControl.OnResetPosAndSize -= MyControl_OnResetPosAndSize;
                            fip.myDefinition.myFip.myControl.OnReloadConfig -= MyControl_OnReloadConfig;
                            fip.myDefinition.myFip.myControl.OnPrepareGauge -= MyControl_OnPrepareGauge;
                            fip.myControl.OnMoveFullUp -= MyControl_OnMoveFullUp;
                            fip.myControl.OnMoveFullLeft -= MyControl_OnMoveFullLeft;
                            fip.myDefinition.myFip.myControl.OnMoveFullDown -= MyControl_OnMoveFullDown;
                            fip.myDefinition.myFip.myControl.OnMoveFullRight -= MyControl_OnMoveFullRight;
                            fipsPanel.Children.Remove(fip.myDefinition.myFip.myControl);
                        }
                        fip.myDefinition.myFip.shutdown = true;
                        fip.myDefinition.myFip.Close();
                    }
                    catch
                    {
                    }
                }
            }
            activeFips.Clear();
        }

        /// <summary>
        /// Sends to the script handler again each L: text in variableList that neither SimVarCache
        /// map holds yet.
        /// </summary>
        private void RefreshLVars()
        {
            foreach (string lVar in variableList.Keys)
            {
                if (lVar.StartsWith("(L:"))
                {
                    if (!SimVarCache.LocalVariables.ContainsKey(lVar) && !SimVarCache.SimulatorVariablesByName.ContainsKey(lVar))
                    {
                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(lVar);
                    }
                }
            }
        }

        /// <summary>
        /// Only FIPs open at the time of the click are hooked or unhooked. FIPs created later start
        /// without the handler.
        /// </summary>
        private void cbGroup_Click(object sender, RoutedEventArgs e)
        {
            foreach (DesktopFIP fip in activeFips)
            {
                if ((bool)cbGroup.IsChecked)
                {
                    fip.OnLocationChange += Fip_OnLocationChange;
                }
                else
                {
                    fip.OnLocationChange -= Fip_OnLocationChange;
                }
            }
        }

        /// <summary>
        /// Moves every other FIP whose control is marked clicked by the same x and y offset as the
        /// FIP that moved. stopLocChange is held true while the shift is applied.
        /// </summary>
        private void Fip_OnLocationChange(DesktopFipLocationChangeParam _args)
        {
            foreach (DesktopFIP fip in activeFips)
            {
                if (fip.myId != _args.fipid && fip.myControl.clicked)
                {
                    fip.stopLocChange = true;
                    fip.Left += _args.x;
                    fip.Top += _args.y;
                    fip.stopLocChange = false;
                }
            }
        }

        /// <summary>
        /// Marks every open FIP's control selected or not, following the checkbox.
        /// </summary>
        private void cbSelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (DesktopFIP fip in activeFips)
            {
                fip.myControl.SetSelected((bool)cbSelAll.IsChecked);
            }
        }

        /// <summary>
        /// The first press snaps the FIP's x to the left edge of the leftmost other FIP whose
        /// vertical span contains its yPos. When it is already there, the press jumps to the left
        /// edge of the leftmost other FIP anywhere. Example: a FIP at x 500, y 100, with A at x 200
        /// spanning y 50 to 290 and B at x 0 lower down: the first press goes to 200, the second to
        /// 0. highestX holds the smallest x.
        /// </summary>
        private void MyControl_OnMoveFullLeft(DesktopFipDef _args)
        {
            if (activeFips.Count > 0)
            {
                double highestX = 1000000;
                foreach (DesktopFIP fip in activeFips)
                {
                    if (fip.myId != _args.myFip.myId)
                    {
                        double fipx = fip.myDefinition.xPos;
                        if (fipx < highestX)
                        {
                            highestX = fipx;
                        }
                        if (fip.myDefinition.yPos <= _args.yPos && fip.myDefinition.yPos + fip.myDefinition.ySize > _args.yPos)
                        {
                            if (fipx < _args.xPos)
                            {
                                _args.xPos = fipx;
                            }
                        }
                    }
                }
                if (_args.myFip.Left == _args.xPos && highestX != 1000000)
                {
                    _args.xPos = highestX;
                }
                _args.myFip.Left = _args.xPos;
            }
        }

        /// <summary>
        /// Mirror of the left move, using right edges. The FIP's left edge goes to the furthest
        /// right edge among other FIPs whose vertical span contains its yPos, and when it is
        /// already there, to the furthest right edge of any other FIP. Example: B at x 300, width
        /// 240, in the same row puts this FIP at x 540.
        /// </summary>
        private void MyControl_OnMoveFullRight(DesktopFipDef _args)
        {
            if (activeFips.Count > 0)
            {
                double highestX = -1000000;
                foreach (DesktopFIP fip in activeFips)
                {
                    if (fip.myId != _args.myFip.myId)
                    {
                        double fipx = fip.myDefinition.xPos + fip.myDefinition.xSize;
                        if (fipx > highestX)
                        {
                            highestX = fipx;
                        }
                        if (fip.myDefinition.yPos <= _args.yPos && fip.myDefinition.yPos + fip.myDefinition.ySize > _args.yPos)
                        {
                            if (fipx > _args.xPos)
                            {
                                _args.xPos = fipx;
                            }
                        }
                    }
                }
                if (_args.myFip.Left == _args.xPos && highestX != -1000000)
                {
                    _args.xPos = highestX;
                }
                _args.myFip.Left = _args.xPos;
            }
        }

        /// <summary>
        /// Vertical form of the left move. It snaps to the top of the highest other FIP whose
        /// horizontal span contains this xPos, and when it is already there, to the top of the
        /// highest other FIP anywhere.
        /// </summary>
        private void MyControl_OnMoveFullUp(DesktopFipDef _args)
        {
            if (activeFips.Count > 0)
            {
                double highestY = 1000000;
                foreach (DesktopFIP fip in activeFips)
                {
                    if (fip.myId != _args.myFip.myId)
                    {
                        double fipy = fip.myDefinition.yPos;
                        if (fipy < highestY)
                        {
                            highestY = fipy;
                        }
                        if (fip.myDefinition.xPos <= _args.xPos && fip.myDefinition.xPos + fip.myDefinition.xSize > _args.xPos)
                        {
                            if (fipy < _args.yPos)
                            {
                                _args.yPos = fipy;
                            }
                        }
                    }
                }
                if (_args.myFip.Top == _args.yPos && highestY != 1000000)
                {
                    _args.yPos = highestY;
                }
                _args.myFip.Top = _args.yPos;
            }
        }

        /// <summary>
        /// Vertical form of the right move. The FIP's top goes to the lowest bottom edge among
        /// other FIPs in its column, and when it is already there, to the lowest bottom edge of any
        /// other FIP.
        /// </summary>
        private void MyControl_OnMoveFullDown(DesktopFipDef _args)
        {
            if (activeFips.Count > 0)
            {
                double highestY = -1000000;
                foreach (DesktopFIP fip in activeFips)
                {
                    if (fip.myId != _args.myFip.myId)
                    {
                        double fipy = fip.myDefinition.yPos + fip.myDefinition.ySize;
                        if (fipy > highestY)
                        {
                            highestY = fipy;
                        }
                        if (fip.myDefinition.xPos <= _args.xPos && fip.myDefinition.xPos + fip.myDefinition.xSize > _args.xPos)
                        {
                            if (fipy > _args.yPos)
                            {
                                _args.yPos = fipy;
                            }
                        }
                    }
                }
                if (_args.myFip.Top == _args.yPos && highestY != -1000000)
                {
                    _args.yPos = highestY;
                }
                _args.myFip.Top = _args.yPos;
            }
        }

        /// <summary>
        /// Applies the new lock state to every open FIP.
        /// </summary>
        private void cbFipsLock_Click(object sender, RoutedEventArgs e)
        {
            LockFIPs();
        }

        /// <summary>
        /// Reads again the gauge file used by this entry. If it parses, the gauge is prepared again
        /// and handed to the entry's FIP window, so def.myFip must be set. A gauge not found by
        /// File, or a file that fails to parse, leaves the FIP as it is.
        /// </summary>
        private void ReloadGauge(DesktopFipDef def)
        {
            FlightSimGauge selectedgauge = null;
            foreach (FlightSimGauge gauge in gaugeList)
            {
                if (gauge.gaugeDef != null && gauge.File.Equals(def.gaugeName))
                {
                    selectedgauge = gauge;
                    break;
                }
            }
            if (selectedgauge != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GaugeDefinition));
                FileInfo fil = null;
                bool ok = false;
                if (selectedgauge.RootFolder.Equals("Relative"))
                {
                    fil = new FileInfo(Path.Combine(selectedgauge.baseFolder, selectedgauge.File));
                }
                else
                {
                    fil = new FileInfo(selectedgauge.File);
                }
                if (fil != null && fil.Exists)
                {
                    using (StreamReader reader = new StreamReader(fil.FullName))
                    {
                        try
                        {
                            selectedgauge.gaugeDef = (GaugeDefinition)serializer.Deserialize(reader);
                            ok = true;
                        }
                        catch
                        {
                        }
                    }
                }
                if (ok)
                {
                    PrepareGauge(selectedgauge);
                    def.myFip.SetCurrentGauge(selectedgauge);
                }
            }
        }

        /// <summary>
        /// Applies the new topmost state to every open FIP.
        /// </summary>
        private void cbTopMost_Click(object sender, RoutedEventArgs e)
        {
            TopMostFIPs();
        }

        /// <summary>
        /// Minimizes every FIP and opens a single editor. A second click while it is open only
        /// minimizes the FIPs again.
        /// </summary>
        private void bFipeditor_Click(object sender, RoutedEventArgs e)
        {
            foreach (DesktopFIP fip in activeFips)
            {
                fip.WindowState = WindowState.Minimized;
            }
            if (myEditor == null)
            {
                myEditor = new DesktopFIPEditor(this, myImgManager);
                myEditor.Closed += MyEditor_Closed;
                myEditor.Owner = this;
                myEditor.Show();
            }
        }

        /// <summary>
        /// A gauge made with the editor's New is offered at once by this window and its gauges.
        /// </summary>
        public void AddGauge(FlightSimGauge gauge)
        {
            // The gauge is added without being prepared; CreateDesktopFip prepares it when a
            // layout entry first uses it. Each open control's gauge list gains the entry.
            gaugeList.Add(gauge);
            foreach (DesktopFIP fip in activeFips)
            {
                fip.myControl?.cbGauges.Items.Add(gauge);
            }
        }

        /// <summary>
        /// When the editor closes, the user gauges are reloaded from the profile, and each FIP is
        /// restored and read again from its file. The current layout is then rebuilt.
        /// </summary>
        private void MyEditor_Closed(object sender, EventArgs e)
        {
            myEditor = null;
            profile.LoadUserGauges();
            foreach (DesktopFIP fip in activeFips)
            {
                fip.WindowState = WindowState.Normal;
                ReloadGauge(fip.myDefinition);
            }
            if (currentTemplate != null)
            {
                Cw_OnApplyLayout(currentTemplate.guid);
            }
        }

        /// <summary>
        /// Rebuilds all FIP windows from the current layout; it does nothing when no layout is set.
        /// </summary>
        private void bReloadLayout_Click(object sender, RoutedEventArgs e)
        {
            if (currentTemplate != null)
            {
                Cw_OnApplyLayout(currentTemplate.guid);
            }
        }
    }
}
