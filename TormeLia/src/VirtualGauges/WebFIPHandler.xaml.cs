/*
 * Hosts gauges that are viewed in a web browser: gauge definitions are loaded from XML, values
 * come from the simulator through SimConnect (or an offline wrapper), and each gauge's image items
 * are queued on a WebFipAjaxServer for the browsers. Two DispatcherTimers drive the window. The
 * data timer sends one-shot data, facility and traffic requests, replays held mouse clicks and
 * handles one queued window-state request per tick. The display timer applies queued web clicks
 * and text inputs, redraws every active gauge and retunes its own interval. Gauge preparation
 * appends variables to the VAL_DATA and STR_DATA definitions; their tags index the shared sus
 * arrays that the data callback fills. Layout changes all pass through Cw_OnApplyLayout, which
 * replaces the profile's web FIP list and rebuilds every WebFip through ActivateFIPs.
 */
using TormeLia.SaitekPanels.XmlConfiguration;

using Microsoft.FlightSimulator.SimConnect;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;


using MessageBox = System.Windows.MessageBox;

namespace TormeLia.VirtualGauges
    {
    public partial class WebFIPHandler : Window
        {
        /// <summary>
        /// Message id passed to the SimConnect constructor in the Loaded handler;
        /// HandleSimConnectEvents calls ReceiveMessage only for messages with this id, so both
        /// places must use this one constant.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 13431;

        /// <summary>
        /// Request ids sent with each data request; the receive handlers switch on the dwRequestID
        /// of each reply to tell which request it answers. The implicit values run from 0 to 7 in
        /// declaration order.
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
            REQUEST_TRAFFIC
            }

        /// <summary>
        /// Data definition ids; each one is paired in initDataRequest with the struct that its
        /// replies are cast to, so an entry added to a definition must match a field of that
        /// struct.
        /// </summary>
        public enum DEFINITIONS : int
            {
            MAIN_DATA = 0,
            VAL_DATA = 1,
            STR_DATA = 2,
            AC_DATA = 3,
            AI_DATA = 4,
            }

        /// <summary>
        /// Each member is a single bit, so several inputs can be combined in one mask: the rotary
        /// directions use the low bits 2 to 16 and the six buttons use 32 to 1024.
        /// </summary>
        private enum FIPButtons
            {
            NO_BUTTON = 0,
            BUTTON_1 = 0x00000020,  //32
            BUTTON_2 = 0x00000040,  //64
            BUTTON_3 = 0x00000080,  //128
            BUTTON_4 = 0x00000100,  //256
            BUTTON_5 = 0x00000200,  //512
            BUTTON_6 = 0x00000400,  //1024
            ROT_1_LEFT = 0x00000010,    //16
            ROT_1_RIGHT = 0x00000008,   //8
            ROT_2_LEFT = 0x00000004,    //4
            ROT_2_RIGHT = 0x00000002,    //2
            }

        /// <summary>
        /// The first three ids are the subscribed system events; ids from FIP_BUTTON_EVENTS_BASE
        /// upward are handed out one at a time through fipEvt in PrepareGauge, one for each
        /// distinct K event name.
        /// </summary>
        public enum EVENTS : int
            {
            PAUSE = 0,
            FLIGHTLOAD,
            AIRCRAFTLOAD,
            FIP_BUTTON_EVENTS_BASE = 100,
            FIP_BUTTON_EVENTS_END = 199
            }

        /// <summary>
        /// The only notification group; every mapped client event is added to it, and
        /// initDataRequest sets its priority to the highest.
        /// </summary>
        public enum NOTIFICATION_GROUPS : int
            {
            EVENTS_GROUP = 0,
            }

        /// <summary>
        /// Filled in PrepareGauge only with names that GaugeHelper.isKEvent accepts; mouse dispatch
        /// looks event names up here to decide whether to send a TransmitClientEvent.
        /// </summary>
        private Dictionary<string, EVENTS> eventList = new Dictionary<string, EVENTS>();  // eventName -> id
        /// <summary>
        /// Keyed by the whole variable token as it appears in the RPN, such as "(A:AIRSPEED
        /// INDICATED, knots)", with the VAL_DATA tag as value. Local variable tokens are also
        /// stored here with whatever tag count was current, and RefreshLVars walks these keys.
        /// </summary>
        private Dictionary<string, UInt32> variableList = new Dictionary<string, uint>();
        /// <summary>
        /// String simulator variable tokens mapped to their tag in the STR_DATA definition.
        /// </summary>
        private Dictionary<string, UInt32> stringList = new Dictionary<string, uint>();
        /// <summary>
        /// Every known gauge, the melbetraGauges entries first and then the userGauges entries,
        /// sorted at the end of Loaded; BAddFip uses the first entry as the default gauge.
        /// </summary>
        private List<FlightSimGauge> gaugeList = new List<FlightSimGauge>();

        /// <summary>
        /// Live web gauges keyed by gaugeId. CreateWebFip takes ids from fipsId, and CloseFIPs
        /// clears this dictionary and resets fipsId to 0, so after ActivateFIPs the keys run from 0
        /// upward in layout order. The index-based show and hide requests depend on that.
        /// </summary>
        private Dictionary<int, WebFip> activeFips = new Dictionary<int, WebFip>();

        /// <summary>
        /// The same settings singleton that the constructor reads through Definitions.Instance.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Window handle given to SimConnect so that it posts WM_USER_SIMCONNECT to this window.
        /// </summary>
        private IntPtr handle;
        /// <summary>
        /// Hook source that routes this window's messages into HandleSimConnectEvents.
        /// </summary>
        private HwndSource handleSource;
        /// <summary>
        /// Live connection wrapper or, in offline mode, a SimConnectWrapperOffline; it is set to
        /// null on quit and on shutdown, and the data timer does nothing further while it is null.
        /// </summary>
        private SimConnectWrapper Sim;

        /// <summary>
        /// Value snapshot written by simconnect_OnRecvSimobjectData and read by every gauge redraw
        /// and by the save window. Its arrays are sized in the constructor and are indexed by the
        /// VAL and STR tags.
        /// </summary>
        private GaugeHelper.variableDataStruct sus;

        /// <summary>
        /// Queue that other threads use to post show, hide, layout, save and window-size requests;
        /// DataTimer_Tick removes at most one request per tick.
        /// </summary>
        public readonly ConcurrentQueue<GaugeState> _windowStateRequest = new ConcurrentQueue<GaugeState>();
        /// <summary>
        /// Any item placed here makes the next tick of either timer stop both timers and close the
        /// window; the data callback adds one when marshalling fails.
        /// </summary>
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();

        /// <summary>
        /// Next free client event id; PrepareGauges resets it to FIP_BUTTON_EVENTS_BASE, and it
        /// goes up by one after each new K event mapping.
        /// </summary>
        private EVENTS fipEvt;
        /// <summary>
        /// Number of numeric simulator variables added to VAL_DATA, which is also the tag given to
        /// the next one; while it is zero no VAL request is sent.
        /// </summary>
        private UInt32 varValTag;
        /// <summary>
        /// Number of string simulator variables added to STR_DATA, which is also the next tag;
        /// while it is zero no STR request is sent.
        /// </summary>
        private UInt32 varStrTag;

        /// <summary>
        /// Polling timer, kept at 75 ms; it runs requests, mouse repeats and window-state requests.
        /// </summary>
        private DispatcherTimer dataTimer;
        /// <summary>
        /// Redraw timer; it starts at 75 ms, and DisplayTimer_Tick then sets its interval from the
        /// measured time each tick takes.
        /// </summary>
        private DispatcherTimer displayTimer;

        /// <summary>
        /// Once set, the data timer closes the window on its next tick and data replies are
        /// ignored; it also stops Closing from telling MainWindow that the handler closed.
        /// </summary>
        private bool AppIsStopping;
        /// <summary>
        /// Set from the Pause system event. While it is true no simulator requests go out, but
        /// mouse repeats and window-state requests are still handled.
        /// </summary>
        private bool simpaused;
        /// <summary>
        /// Set in Closing so that the next message reaching the hook disposes the connection.
        /// </summary>
        private bool shutdownSimConnect;
        /// <summary>
        /// Data tick counter; RefreshLVars runs when it passes 200, which is every 201 ticks, about
        /// 15 s at 75 ms.
        /// </summary>
        private int refreshLvars;

        /// <summary>
        /// Next gaugeId for CreateWebFip; CloseFIPs resets it to 0.
        /// </summary>
        private int fipsId;
        /// <summary>
        /// Last aircraft reply; its title is the key used to look up the aircraft configuration.
        /// </summary>
        private acStruct currentAircraftTitle;
        /// <summary>
        /// Active aircraft configuration; its webGaugesTemplateGuid chooses the layout and is
        /// rewritten each time a layout is applied.
        /// </summary>
        private AircraftConfiguration currentConfig;
        /// <summary>
        /// Latest file name from the system-state or load events; GetConfigByAirfileId uses it when
        /// the aircraft title gives no usable configuration.
        /// </summary>
        private string airFile;
        /// <summary>
        /// Clone of the applied layout; reload, next and previous layout all work from its guid.
        /// </summary>
        private DesktopFipTemplate currentTemplate;

        /// <summary>
        /// Created near the end of Loaded, so every use checks it for null first.
        /// </summary>
        private WebFipAjaxServer ajaxServer;

        /// <summary>
        /// Value of MainWindow.ProcessingActive seen on the last display tick; a change opens or
        /// closes all gauges.
        /// </summary>
        private bool processingActive = false;
        /// <summary>
        /// True when the constructor received a configuration name; the offline wrapper is then
        /// used and the layout is applied straight from that configuration.
        /// </summary>
        private bool offlineMode = false;

        /// <summary>
        /// Clicks on mouse areas marked repeat, keyed by area guid and holding the raw web event.
        /// DataTimer_Tick puts each one back into the server's mouse queue on every tick until a
        /// release for that area removes it.
        /// </summary>
        private Dictionary<Guid, WebMouseEvent> repeatMouses = new Dictionary<Guid, WebMouseEvent>();
        /// <summary>
        /// STR requests go out when this passes 10, so every 11 data ticks, about 825 ms.
        /// </summary>
        private int stringVarsUpdate;
        /// <summary>
        /// Facility and traffic requests go out when this passes 10, so every 11 data ticks.
        /// </summary>
        private int facilitesUpdate;
        /// <summary>
        /// Facility and traffic dictionaries, filled by the list callbacks and passed to every
        /// gauge redraw; it is created in Loaded.
        /// </summary>
        private SimFacilitiesList facilities;

        private List<SimFacility> apts = new List<SimFacility>();
        private List<SimFacility> vors = new List<SimFacility>();
        private List<SimFacility> ndbs = new List<SimFacility>();
        private List<SimFacility> wpts = new List<SimFacility>();

        /// <summary>
        /// Image registry shared by every WebFip and by the save window; every registration uses
        /// IMAGE_REQUESTER.WEB_FIP, so Closing can release them all together.
        /// </summary>
        ImageManager myImgManager;
        /// <summary>
        /// The save request being served; its varName names the L variable that receives the
        /// canvas.
        /// </summary>
        private GaugeState savState;
        /// <summary>
        /// Hidden DesktopFIP that renders the gauge being saved; it is set by ToSave_Loaded.
        /// </summary>
        private DesktopFIP toSave;
        /// <summary>
        /// Zero when no save is pending; a request sets it to 1, and each display tick raises it
        /// until the save runs.
        /// </summary>
        private int saveCounter;

        public WebFIPHandler( string configName )
            {
            this.InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            this.Loaded += new RoutedEventHandler( WebFIPHandler_Loaded );
            this.Closing += new CancelEventHandler( WebFIPHandler_Closing );

            // Both timers are set to 75 ms here but only started later: at once in offline mode,
            // or when the first aircraft reply arrives when online.
            displayTimer = new DispatcherTimer();
            displayTimer.Interval = new TimeSpan( 0, 0, 0, 0, 75 );
            displayTimer.Tick += new EventHandler( DisplayTimer_Tick );
            dataTimer = new DispatcherTimer();
            dataTimer.Interval = new TimeSpan( 0, 0, 0, 0, 75 );
            dataTimer.Tick += new EventHandler( DataTimer_Tick );

            myImgManager = new ImageManager();

            // A non-null name puts the window in offline mode; the name is looked up as an
            // aircraft configuration first and, if that finds nothing, as a template.
            if( configName != null )
                {
                offlineMode = true;
                currentConfig = profile.GetConfig( configName );
                if( currentConfig == null )
                    currentConfig = profile.GetTemplate( configName );
                }

            // The receive loop writes these arrays by tag, so there is room for tags below 600 for
            // numbers and below 25 for strings.
            sus.vals.vals = new GaugeHelper.SingleValVar[600]; ;
            sus.strs.strs = new GaugeHelper.SingleStrVar[25];
            }

        /// <summary>
        /// Simconnect message processing.
        /// This code is based on sample code from the SDK documentation, and is called whenever a Windows message arrives for this application.
        /// If the message relates to a SimConnect event, it is passed to the ReceiveMessage function for normal processing.
        /// SimConnect only needs Windows messages if it is running with the Microsoft Flight Simulator user interface. If Microsoft Flight Simulator 
        /// is not running, for example if the user is in the the menu system, Windows messages are not needed.
        /// If user input is required while using the menu system, much of the user interface can be built in to the SimConnect client using objects
        /// such as Buttons and ListBoxes.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private IntPtr HandleSimConnectEvents( IntPtr hWnd
            , int message
            , IntPtr wParam
            , IntPtr lParam
            , ref bool isHandled )
            {
            // When Closing has set the flag, the next message to reach the hook disposes the
            // connection instead of dispatching it. The flag is cleared first so this runs once,
            // and Sim is set to null even if Dispose throws.
            if( shutdownSimConnect )
                {
                shutdownSimConnect = false;
                try
                    {
                    if( Sim != null )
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
                // For every other message isHandled stays false so WPF processes it as usual; only
                // the SimConnect message is consumed, and ReceiveMessage then raises the
                // registered OnRecv handlers.
                isHandled = false;
                try
                    {
                    if( message == WM_USER_SIMCONNECT && Sim != null )
                        {
                        Sim.Connect.ReceiveMessage();
                        isHandled = true;
                        }
                    }
                catch
                    {
                    // An exception from ReceiveMessage is written to the console and swallowed so
                    // that the message loop keeps running.
                    Console.WriteLine( "wfh ave" );
                    }
                }

            // The hook returns IntPtr.Zero for every message.
            return IntPtr.Zero;
            }

        /// <summary>
        /// Runs every 75 ms on the UI thread. It checks for a stop, sends periodic requests while
        /// not paused, replays held mouse clicks, then handles one window-state request. Every
        /// exception is swallowed, so a failing step silently ends the tick and the next tick
        /// starts again from the top.
        /// </summary>
        private void DataTimer_Tick( object sender, EventArgs e )
            {
            try
                {
                bool _b;
                // A queued stop, or a stop seen earlier, stops both timers and closes the window;
                // Closing then disposes the connection and stops the server.
                if( AppIsStopping || _stop.TryDequeue( out _b ) )
                    {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    this.Close();
                    return;
                    }

                // With no connection, mouse repeats and window-state requests wait as well.
                if( Sim == null )
                    return;

                if( !simpaused )
                    {
                    //requisita defs 1 -> FLIGHT_LAT,FLIGHT_LONG,FLIGHT_ALT,FLIGHT_ALT_GROUND,FLIGHT_HEADING,FLIGHT_IAS,FLIGHT_NEXT_WP

                    refreshLvars++;
                    // Every 201 ticks, local variables that the cache has not yet seen are read
                    // again through the script handler.
                    if( refreshLvars > 200 )
                        {
                        refreshLvars = 0;
                        this.RefreshLVars();
                        }

                    // PERIOD.ONCE makes each request one-shot, so replies come at this timer's
                    // rate and stop when it stops or the simulator pauses.
                    Sim.RequestDataOnSimObject( DATA_REQUESTS.USER_DATA_LOOP_MAIN
                        , DEFINITIONS.MAIN_DATA
                        , SimConnect.SIMCONNECT_OBJECT_ID_USER
                        , SIMCONNECT_PERIOD.ONCE
                        , SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT );

                    // The TAGGED flag returns each value paired with its datum id, which is the
                    // tag given in AddNumVariable; this is the layout varValDataStruct is read
                    // with.
                    if( varValTag > 0 )
                        {//requisita def = num vars
                        Sim.RequestDataOnSimObject( DATA_REQUESTS.USER_DATA_LOOP_VAL
                            , DEFINITIONS.VAL_DATA
                            , SimConnect.SIMCONNECT_OBJECT_ID_USER
                            , SIMCONNECT_PERIOD.ONCE
                            , SIMCONNECT_DATA_REQUEST_FLAG.TAGGED );
                        }

                    this.stringVarsUpdate++;
                    // Strings are requested less often, on every 11th tick.
                    if( this.stringVarsUpdate > 10 )
                        {
                        this.stringVarsUpdate = 0;
                        if( varStrTag > 0 )
                            {//requisita def = str vars
                            Sim.RequestDataOnSimObject( DATA_REQUESTS.USER_DATA_LOOP_STR
                                , DEFINITIONS.STR_DATA
                                , SimConnect.SIMCONNECT_OBJECT_ID_USER
                                , SIMCONNECT_PERIOD.ONCE
                                , SIMCONNECT_DATA_REQUEST_FLAG.TAGGED );
                            }
                        }

                    facilitesUpdate++;
                    // Every 11th tick each facility kind and the traffic are fetched, but only
                    // when the matching L variable holds exactly 1; a missing variable counts as
                    // off.
                    if( facilitesUpdate > 10 )
                        {
                        facilitesUpdate = 0;

                        LVarValue _lvar;
                        if( SimVarCache.LocalVariables.TryGetValue( "(L:AaoMfdShowApts)", out _lvar ) )
                            {
                            if( _lvar.dVal == 1 )
                                {
                                this.Sim.RequestFacilitiesList( SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, DATA_REQUESTS.REQUEST_FACILITIES );
                                // The request is sent first and the dictionary is handed to
                                // CleanList at once; the list itself comes back later through
                                // Simconnect_OnRecvAirportList or its VOR, NDB and waypoint
                                // equivalents.
                                facilities.CleanList( facilities.apts );
                                }
                            }
                        if( SimVarCache.LocalVariables.TryGetValue( "(L:AaoMfdShowVors)", out _lvar ) )
                            {
                            if( _lvar.dVal == 1 )
                                {
                                this.Sim.RequestFacilitiesList( SIMCONNECT_FACILITY_LIST_TYPE.VOR, DATA_REQUESTS.REQUEST_FACILITIES );
                                facilities.CleanList( facilities.vors );
                                }
                            }
                        if( SimVarCache.LocalVariables.TryGetValue( "(L:AaoMfdShowNdbs)", out _lvar ) )
                            {
                            if( _lvar.dVal == 1 )
                                {
                                this.Sim.RequestFacilitiesList( SIMCONNECT_FACILITY_LIST_TYPE.NDB, DATA_REQUESTS.REQUEST_FACILITIES );
                                facilities.CleanList( facilities.ndbs );
                                }
                            }
                        if( SimVarCache.LocalVariables.TryGetValue( "(L:AaoMfdShowWaypoints)", out _lvar ) )
                            {
                            if( _lvar.dVal == 1 )
                                {
                                this.Sim.RequestFacilitiesList( SIMCONNECT_FACILITY_LIST_TYPE.WAYPOINT, DATA_REQUESTS.REQUEST_FACILITIES );
                                facilities.CleanList( facilities.wpts );
                                }
                            }
                        if( SimVarCache.LocalVariables.TryGetValue( "(L:AaoMfdShowTcas)", out _lvar ) )
                            {
                            if( _lvar.dVal == 1 )
                                {
                                // Traffic uses a by-type request for aircraft; its replies reach
                                // Simconnect_OnRecSimobjectDataBytype with the REQUEST_TRAFFIC id.
                                this.Sim.RequestDataOnSimObjectType( DATA_REQUESTS.REQUEST_TRAFFIC,
                                   DEFINITIONS.AI_DATA, Convert.ToUInt32( 148159 ), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT );
                                facilities.CleanList( facilities.acft );
                                }
                            }
                        }
                    }

                // Each held repeat click is queued again, so DisplayTimer_Tick replays it as a new
                // click on every data tick until a release removes it.
                foreach( WebMouseEvent _mevt in this.repeatMouses.Values )
                    {
                    ajaxServer._mouseEvents.Enqueue( _mevt );
                    }

                //requests to handler
                GaugeState _winstate;
                // Only one request is taken per tick; further requests wait for later ticks.
                if( _windowStateRequest.TryDequeue( out _winstate ) )
                    {
                    // Hide: with a gaugeName, every active gauge whose definition names that gauge
                    // is hidden; without one, index is used as an activeFips key, and only an
                    // index below the count is tried.
                    if( _winstate.action == GAUGE_STATE_ACTION.HIDE_FIP )
                        {
                        if( _winstate.gaugeName != null )
                            {
                            foreach( WebFip _wfip in activeFips.Values )
                                {
                                if( _wfip.myDefinition.gaugeName.Equals( _winstate.gaugeName ) )
                                    _wfip.SetVisibility( false );
                                }
                            }
                        else
                            {
                            if( _winstate.index < activeFips.Count )
                                activeFips[_winstate.index].SetVisibility( false );
                            }
                        return;
                        }
                    // Show works like hide, but makes the matched gauges visible.
                    if( _winstate.action == GAUGE_STATE_ACTION.SHOW_FIP )
                        {
                        if( _winstate.gaugeName != null )
                            {
                            foreach( WebFip _wfip in activeFips.Values )
                                {
                                if( _wfip.myDefinition.gaugeName.Equals( _winstate.gaugeName ) )
                                    _wfip.SetVisibility( true );
                                }
                            }
                        else
                            {
                            if( _winstate.index < activeFips.Count )
                                activeFips[_winstate.index].SetVisibility( true );
                            }
                        return;
                        }
                    // Saves one gauge's rendering into an L variable. The gauge is chosen by name
                    // (first match) or by index, and a null choice ends the request with nothing
                    // saved.
                    if( _winstate.action == GAUGE_STATE_ACTION.FIP_IN_LVAR )
                        {
                        WebFip _tosave = null;
                        if( _winstate.gaugeName != null )
                            {
                            foreach( WebFip _wfip in activeFips.Values )
                                {
                                if( _wfip.myDefinition.gaugeName.Equals( _winstate.gaugeName ) )
                                    {
                                    _tosave = _wfip;
                                    break;
                                    }
                                }
                            }
                        else
                            {
                            if( _winstate.index < activeFips.Count )
                                _tosave = activeFips[_winstate.index];
                            }

                        if( _tosave != null )
                            {
                            this.savState = _winstate;
                            this.saveCounter = 1;
                            // The definition and gauge are cloned so that the live WebFip stays
                            // unchanged while the copy is drawn at 0,0; the saved position is kept
                            // in OldLeft and OldTop.
                            DesktopFipDef temp = _tosave.myDefinition.Clone();
                            FlightSimGauge gtemp = _tosave.currentGauge.Clone();
                            DesktopFIP _fipToSave = new DesktopFIP( -99, temp, gtemp, myImgManager );
                            _fipToSave.OldLeft = temp.xPos;
                            _fipToSave.OldTop = temp.yPos;
                            _fipToSave.Left = 0;
                            _fipToSave.Top = 0;
                            _fipToSave.Width = temp.xSize;
                            _fipToSave.Height = temp.ySize;
                            _fipToSave.Loaded += ToSave_Loaded;
                            // ShowDialog runs a nested message loop, so both timers keep ticking.
                            // DisplayTimer_Tick draws the copy, saves it after about 19 display
                            // ticks and closes it, which lets this call return.
                            _fipToSave.ShowDialog();
                            }
                        return;
                        }

                    // Minimize; when MinimizeToSystemTray is set the taskbar button is hidden too,
                    // and the maximize request below shows it again.
                    if( _winstate.action == GAUGE_STATE_ACTION.MINIMIZE_HANDLER )
                        {
                        this.WindowState = WindowState.Minimized;
                        if( profile.MinimizeToSystemTray )
                            ShowInTaskbar = false;
                        return;
                        }

                    if( _winstate.action == GAUGE_STATE_ACTION.MAXIMIZE_HANDLER )
                        {
                        this.WindowState = WindowState.Normal;
                        if( profile.MinimizeToSystemTray )
                            ShowInTaskbar = true;
                        return;
                        }

                    // Reload uses a layout queued in profile.webTemplateToLoad if there is one,
                    // clearing it afterwards; otherwise it applies the current layout again.
                    if( _winstate.action == GAUGE_STATE_ACTION.RELOAD_LAYOUT)
                        {
                        if( profile.webTemplateToLoad != null )
                            {
                            Cw_OnApplyLayout( profile.webTemplateToLoad.guid );
                            profile.webTemplateToLoad = null;
                            }
                        else if( this.currentTemplate != null )
                            Cw_OnApplyLayout( this.currentTemplate.guid );

                        return;
                        }

                    // Refresh rebuilds every gauge; this branch has no return, but no branch below
                    // matches the same action.
                    if( _winstate.action == GAUGE_STATE_ACTION.REFRESH )
                        {
                        bRefresh_Click( null, null );
                        }

                    // Finds the current layout by guid in profile.WebFipTemplates and applies the
                    // next one, wrapping around. Nothing happens if the current guid is not in
                    // that list, for example when a desktop template is applied.
                    if( _winstate.action == GAUGE_STATE_ACTION.NEXT_LAYOUT)
                        {
                        if( this.currentTemplate != null )
                            {
                            for( int _i = 0; _i < profile.WebFipTemplates.Count; _i++ )
                                {
                                if( profile.WebFipTemplates[_i].guid.Equals( this.currentTemplate.guid ) )
                                    {
                                    // With three templates and the current one at index 2, _k
                                    // becomes 3 and wraps to 0.
                                    int _k = _i + 1;
                                    if( _k >= profile.WebFipTemplates.Count )
                                        _k = 0;
                                    Cw_OnApplyLayout( profile.WebFipTemplates[_k].guid );
                                    return;
                                    }
                                }
                            }

                        return;
                        }

                    // Previous layout; the search is the same as for next, only the step goes
                    // backwards.
                    if( _winstate.action == GAUGE_STATE_ACTION.PREVIOUS_LAYOUT )
                        {
                        if( this.currentTemplate != null )
                            {
                            for( int _i = 0; _i < profile.WebFipTemplates.Count; _i++ )
                                {
                                if( profile.WebFipTemplates[_i].guid.Equals( this.currentTemplate.guid ) )
                                    {
                                    // With three templates and the current one at index 0, _k
                                    // becomes -1 and wraps to 2.
                                    int _k = _i - 1;
                                    if( _k < 0 )
                                        _k = profile.WebFipTemplates.Count - 1;
                                    Cw_OnApplyLayout( profile.WebFipTemplates[_k].guid );
                                    return;
                                    }
                                }
                            }

                        return;
                        }
                    }
                }
            catch
                {
                }
            }

        /// <summary>
        /// Stores the save window when it has loaded and hides it; DisplayTimer_Tick only starts
        /// drawing and saving once toSave is set here.
        /// </summary>
        private void ToSave_Loaded( object sender, RoutedEventArgs e )
            {
            this.toSave = (DesktopFIP)sender;
            this.toSave.Visibility = Visibility.Hidden;
            }

        /// <summary>
        /// Follows MainWindow.ProcessingActive, then finishes a pending save, applies the web mouse
        /// and input queues, redraws every gauge and finally retunes its own interval from how long
        /// the tick took. Exceptions are swallowed for the whole tick.
        /// </summary>
        private void DisplayTimer_Tick( object sender, EventArgs e )
            {
            try
                {
                // When the global flag changes, gauges are torn down as it turns off and rebuilt
                // as it turns on; while it stays off the tick returns here, before the stop check
                // below.
                if( ( MainWindow.ProcessingActive != processingActive ))
                    {
                    if( !MainWindow.ProcessingActive && processingActive )
                        this.CloseFIPs();
                    if( MainWindow.ProcessingActive && !processingActive )
                        this.ActivateFIPs();

                    processingActive = MainWindow.ProcessingActive;
                    }
                if( !this.processingActive )
                    return;

                // Start time of the work that the interval adjustment at the end measures.
                long _t2 = DateTime.Now.Ticks;

                bool _stopit;
                // Same stop handling as the data timer, so either timer can end the window.
                if( _stop.TryDequeue( out _stopit ) )
                    {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    this.Close();
                    return;
                    }

                // A save is pending once the save window has loaded; the hidden copy is drawn with
                // the current snapshot on each tick until the counter passes 19.
                if( this.toSave != null && this.saveCounter > 0 )
                    {
                    this.saveCounter++;  //the file gets loaded again when remove called, need to wait a while
                    this.toSave.UpdateWPF( sus, this.variableList, this.stringList, this.facilities, IMAGE_REQUESTER.WEB_FIP );
                    // Invoke with an empty delegate at Background priority returns only after work
                    // queued at higher priority, such as layout and rendering of the hidden
                    // window, has run.
                    Application.Current.Dispatcher.Invoke( DispatcherPriority.Background, new Action( delegate { } ) );

                    // The counter is 1 when the request starts and is raised before this test, so
                    // the save runs on the 19th display tick, when it reaches 20.
                    if( this.saveCounter > 19 )
                        {
                        this.saveCounter = 0;
                        this.toSave.SaveCanvasToLVar( this.savState.varName );
                        this.toSave.shutdown = true;
                        this.toSave.Close();
                        this.toSave = null;
                        }
                    }

                //captura clicks da web
                if( this.ajaxServer != null)
                    {
                    // Area guids released during this pass; a later click on the same area in the
                    // same pass is not added to repeatMouses, so a click and a release queued
                    // together do not leave the area repeating.
                    List<Guid> _cancelRelease = new List<Guid>();
                    WebMouseEvent _wevt;
                    while( this.ajaxServer._mouseEvents.TryDequeue( out _wevt ) )
                        {
                        // Events for gauge ids that are no longer active, for example removed
                        // since the browser sent them, are dropped.
                        if( this.activeFips.TryGetValue( _wevt.gaugeId, out WebFip _wFip ) )
                            {
                            if( _wevt.type == MOUSE_EVT_TYPE.CLICK )
                                {
                                // Maps the browser position to a mouse area of the gauge; null
                                // means no area is there.
                                MouseEvent _mevt = _wFip.GetMouseClickEvent( _wevt.posX, _wevt.posY );

                                // A repeat area is stored once, under its guid, with the raw web
                                // event so that the same position is replayed.
                                if( _mevt != null && _mevt.repeat )
                                    {
                                    if( !this.repeatMouses.ContainsKey( _mevt.mAreaGuid ) )
                                        {
                                        if( !_cancelRelease.Contains( _mevt.mAreaGuid ) )
                                            this.repeatMouses.Add( _mevt.mAreaGuid, _wevt );
                                        }
                                    }

                                if( _mevt != null )
                                    {
                                    // Event text that contains "(" or ">" is run directly as
                                    // script code, and continue moves on to the next queued web
                                    // event. Otherwise a named script gets ValueToSet, and failing
                                    // that a K event found in eventList is sent with EncodeDouble
                                    // and no limit.
                                    if( _mevt.SimulatorEvent.Contains( "(" ) || _mevt.SimulatorEvent.Contains( ">" ) )
                                        {
                                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _mevt.SimulatorEvent );
                                        continue;
                                        }
                                    }

                                if( _mevt != null && profile.IsScript( _mevt.SimulatorEvent ) )
                                    {
                                    Scripting.ScriptHandler.Instance.ExecuteRemoteScript( _mevt.SimulatorEvent, _mevt.ValueToSet );
                                    }
                                else if( _mevt != null && eventList.TryGetValue( _mevt.SimulatorEvent, out EVENTS _evt ) )
                                    {
                                    this.Sim.TransmitClientEvent( SimConnect.SIMCONNECT_OBJECT_ID_USER, _evt
                                        , EncodeDouble( _mevt.ValueToSet, 0 )
                                        , NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT );
                                    }
                                }

                            // A release ends any repeat for its area and records it in
                            // _cancelRelease; the release's own event is then sent in the same
                            // three ways as a click.
                            if( _wevt.type == MOUSE_EVT_TYPE.RELEASE )
                                {
                                MouseEvent _mevt = _wFip.GetMouseReleaseEvent( _wevt.posX, _wevt.posY );

                                if( _mevt != null && this.repeatMouses.ContainsKey( _mevt.mAreaGuid ) )
                                    {
                                    _cancelRelease.Add( _mevt.mAreaGuid );
                                    this.repeatMouses.Remove( _mevt.mAreaGuid );
                                    }

                                if( _mevt != null )
                                    {
                                    if( _mevt.SimulatorEvent.Contains( "(" ) || _mevt.SimulatorEvent.Contains( ">" ) )
                                        {
                                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _mevt.SimulatorEvent );
                                        continue;
                                        }
                                    }

                                if( _mevt != null && profile.IsScript( _mevt.SimulatorEvent ) )
                                    {
                                    Scripting.ScriptHandler.Instance.ExecuteRemoteScript( _mevt.SimulatorEvent, _mevt.ValueToSet );
                                    }
                                else if( _mevt != null && eventList.TryGetValue( _mevt.SimulatorEvent, out EVENTS _evt ) )
                                    {
                                    this.Sim.TransmitClientEvent( SimConnect.SIMCONNECT_OBJECT_ID_USER, _evt
                                        , EncodeDouble( _mevt.ValueToSet, 0 )
                                        , NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT );
                                    }
                                }

                            // The wheel delta is passed to the gauge, which returns the up or down
                            // action for that area; it is sent in the same way as clicks.
                            if( _wevt.type == MOUSE_EVT_TYPE.WHEEL )
                                {
                                MouseEvent _mevt = _wFip.GetMouseWheelEvent( _wevt.posX, _wevt.posY, _wevt.delta );
                                if( _mevt != null )
                                    {
                                    if( _mevt.SimulatorEvent.Contains( "(" ) || _mevt.SimulatorEvent.Contains( ">" ) )
                                        {
                                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _mevt.SimulatorEvent );
                                        continue;
                                        }
                                    }

                                if( _mevt != null && profile.IsScript( _mevt.SimulatorEvent ) )
                                    {
                                    Scripting.ScriptHandler.Instance.ExecuteRemoteScript( _mevt.SimulatorEvent, _mevt.ValueToSet );
                                    }
                                else if( _mevt != null && eventList.TryGetValue( _mevt.SimulatorEvent, out EVENTS _evt ) )
                                    {
                                    this.Sim.TransmitClientEvent( SimConnect.SIMCONNECT_OBJECT_ID_USER, _evt
                                        , EncodeDouble( _mevt.ValueToSet, 0 )
                                        , NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT );
                                    }

                                }
                            }
                        }

                    //captura inputs da web
                    WebInputEvent _winpt;
                    // Text typed into a web input field. The element is found by elenum counted
                    // from 1, so elenum 1 selects elements[0], and the value becomes one line of
                    // script.
                    while( this.ajaxServer._inputEvents.TryDequeue( out _winpt ) )
                        {
                        Element _el = this.activeFips[_winpt.gaugeId].currentGauge.gaugeDef.elements[_winpt.elenum - 1];
                        if( _el.Input != null )
                            {
                            if( _el.Input.Value != null )
                                _el.Input.Value = null;

                            string _setVar = _el.Input.Variable;
                            string _strtoSet = null;
                            // For the variable "Code", the text is run as the script itself.
                            if( _setVar.Equals( "Code" ) )
                                {
                                _strtoSet = _winpt.value;
                                }
                            else if( _setVar.Contains( ", String" ) )
                                {
                                // The text is quoted and its single quotes removed, so the input
                                // "it's" for "L:Name, String" becomes "'its' (>L:Name, String)"; a
                                // null value becomes an empty string.
                                _strtoSet = "'" + ( _winpt.value ?? "" ).Replace( "'", "" ) + "' (>" + _setVar + ")";
                                }
                            else
                                {
                                try
                                    {
                                    // Numbers are parsed and printed with the invariant culture,
                                    // so "1.5" for "L:Foo" becomes "1.5 (>L:Foo)".
                                    double _dtemp = Double.Parse( _winpt.value, CultureInfo.InvariantCulture );
                                    _strtoSet = _dtemp.ToString( CultureInfo.InvariantCulture ) + " (>" + _setVar + ")";
                                    }
                                catch
                                    {
                                    // Text that cannot be parsed writes 0 to the variable instead.
                                    _strtoSet = "0 (>" + _setVar + ")";
                                    }
                                }

                            if( _strtoSet != null )
                                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _strtoSet );
                            }
                        }
                    }

                // Every active gauge is redrawn with the current snapshot and facilities, and each
                // of its image items is queued for the server; a failure on one gauge is swallowed
                // so the rest still update.
                foreach( int _i in this.activeFips.Keys )
                    {
                    if( this.ajaxServer != null)
                        {
                        try
                            {
                            this.activeFips[_i].UpdateImages( this.sus, this.variableList, this.stringList, this.facilities );
                            foreach( WebImageItem _imgitm in this.activeFips[_i].myImages )
                                {
                                this.ajaxServer._imageUpdates.Enqueue( _imgitm.wui );
                                }
                            }
                        catch
                            {
                            }
                        }
                    }

                // Retunes the interval from the measured work time. Under 100 ms it becomes 100
                // ms. Over 100 ms it becomes the measured time when that differs from the interval
                // by more than 10 ms. For example, 40 ms of work at 75 ms gives 100, 180 ms at 100
                // gives 180, and 105 ms at 100 stays 100.
                DateTime _t3 = System.DateTime.Now;
                TimeSpan _temp2 = new System.TimeSpan( _t3.Ticks - _t2 );
                if( _temp2.TotalMilliseconds < 100 ||
                    ( _temp2.TotalMilliseconds < this.displayTimer.Interval.Milliseconds && Math.Abs( _temp2.TotalMilliseconds - this.displayTimer.Interval.Milliseconds ) > 10 ) )
                    {
                    // When the work is shorter than the interval by more than 10 ms but still 100
                    // ms or longer, the interval becomes the measured time.
                    int _n = _temp2.TotalMilliseconds < 100 ? 100 : Convert.ToInt32( _temp2.TotalMilliseconds );
                    if( _n != this.displayTimer.Interval.Milliseconds )
                        {
                        this.displayTimer.Stop();
                        this.displayTimer.Interval = new TimeSpan( 0, 0, 0, 0, _n );
                        this.displayTimer.Start();
                        }
                    }
                else if( _temp2.TotalMilliseconds > 100 && Math.Abs(_temp2.TotalMilliseconds - displayTimer.Interval.Milliseconds ) > 10 )
                    {
                    // The timer is stopped and restarted around the change so that the new
                    // interval takes effect at once.
                    this.displayTimer.Stop();
                    this.displayTimer.Interval = new TimeSpan( 0, 0, 0, 0, Convert.ToInt32( _temp2.TotalMilliseconds ) );
                    this.displayTimer.Start();
                    }
                }
            catch
                {
                }
            }

        /// <summary>
        /// Tells MainWindow unless the close came from a stop request, stops both timers, stores
        /// the window position, releases SimConnect, stops the server and drops every WEB_FIP
        /// image. Each step has its own try so that one failure does not skip the rest.
        /// </summary>
        private void WebFIPHandler_Closing( object sender, CancelEventArgs e )
            {
            if( !AppIsStopping )
                MainWindow._InputEventQueue.Enqueue( new AaoVirtualEvent( "WEBFIPHANDLERCLOSED" ) );
            dataTimer.Stop();
            displayTimer.Stop();

            try
                {
                // The position stored here is restored in the Loaded handler.
                Properties.Settings.Default.WebFipWindowLocationLeft = this.Left;
                Properties.Settings.Default.WebFipWindowLocationTop = this.Top;
                Properties.Settings.Default.Save();
                }
            catch
                {
                }

            // The flag covers messages that still reach the hook after this point; with Sim
            // already null here, the hook only clears it.
            shutdownSimConnect = true;
            if( this.Sim != null )
                {
                try
                    {
                    this.Sim.Dispose();
                    this.Sim = null;
                    }
                catch
                    {
                    }
                }

            try
                {
                if( this.ajaxServer != null)
                    this.ajaxServer.Stop();
                }
            catch
                {
                }

            // Releases every image registered for WEB_FIP, including those of the save window.
            myImgManager.ClearImages( IMAGE_REQUESTER.WEB_FIP );
            }

        /// <summary>
        /// Restores the window position, loads every gauge definition, rewrites the gauge names in
        /// the FIP definitions, connects (or starts offline), starts the web server and, when
        /// offline, applies the configuration's layout. Timers start here only in offline mode.
        /// </summary>
        private void WebFIPHandler_Loaded( object sender, RoutedEventArgs e )
            {
            // Starts with processing marked off, so the first display tick that finds
            // MainWindow.ProcessingActive true builds the gauges.
            this.processingActive = false;

            if( profile.AutoMinimize )
                this.WindowState = WindowState.Minimized;

            if( profile.AutoMinimize )
                this.WindowState = WindowState.Minimized;

            try
                {
                // Manual start location lets the stored Left and Top take effect; if reading the
                // settings throws, the window is centred on its owner instead.
                WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = Properties.Settings.Default.WebFipWindowLocationLeft;
                this.Top = Properties.Settings.Default.WebFipWindowLocationTop;
                }
            catch
                {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

            // Created before any list callback or gauge redraw can use it.
            facilities = new SimFacilitiesList();


            // Holds the last gauge file opened, so that the error log below can name it.
            string _fname = "";
            try
                {
                bool _gaugeOK = false;
                if( profile.melbetraGauges != null &&
                    profile.melbetraGauges != null && profile.melbetraGauges.config != null && profile.melbetraGauges.config.GaugeList != null )
                    {
                    // Gauges from melbetraGauges get that set's base folder so their "Relative"
                    // paths resolve; userGauges entries are added without changing baseFolder.
                    foreach( FlightSimGauge _g in profile.melbetraGauges.config.GaugeList )
                        {
                        _g.baseFolder = profile.melbetraGauges.baseFolder;
                        gaugeList.Add( _g );
                        }
                    }

                if( profile.userGauges != null &&
                    profile.userGauges != null && profile.userGauges.config != null && profile.userGauges.config.GaugeList != null )
                    {
                    foreach( FlightSimGauge _g in profile.userGauges.config.GaugeList )
                        {
                        gaugeList.Add( _g );
                        }
                    }

                // Every gauge file is read once here. A file that fails to parse keeps its old
                // gaugeDef, and a single successful parse is enough for _gaugeOK.
                foreach( FlightSimGauge _g in gaugeList )
                    {
                    XmlSerializer _ser = new XmlSerializer( typeof( GaugeDefinition ) );
                    FileInfo _file = null;
                    // RootFolder "Relative" joins File to baseFolder; any other value treats File
                    // as a complete path. PrepareGauge resolves paths the same way.
                    if( _g.RootFolder.Equals( "Relative" ) )
                        _file = new FileInfo( Path.Combine( _g.baseFolder, _g.File ) );
                    else
                        _file = new FileInfo( _g.File );

                    if( _file != null && _file.Exists )
                        {
                        // Holds the path of the file being read, so an exception is logged with
                        // it.
                        _fname = _file.FullName;
                        using( StreamReader reader = new StreamReader( _file.FullName ) )
                            {
                            try
                                {
                                _g.gaugeDef = (GaugeDefinition)_ser.Deserialize( reader );
                                _gaugeOK = true;
                                }
                            catch
                                {
                                }
                            }
                        }
                    }

                //update gauge names to have the paths, tosave doesn'r
                foreach( DesktopFipDef _fd in profile.WebFips.FipsList )
                    {
                    // CreateWebFip matches gauges by File, so a FIP definition that names a gauge
                    // by its XML Name is switched to that gauge's File here; definitions that
                    // already hold a File are left as they are.
                    foreach( FlightSimGauge _g in gaugeList )
                        {
                        if( _g.gaugeDef != null && _fd.gaugeName.Equals( _g.gaugeDef.Name ) )
                            _fd.gaugeName = _g.File;
                        }
                    }

                // Offline, the offline wrapper is used, the counters are reset and both timers
                // start at once. Online, the hook is put on this window's handle, SimConnect is
                // told to post WM_USER_SIMCONNECT to it, and the timers wait for the first
                // aircraft reply.
                if( _gaugeOK )
                    {
                    this.simpaused = false;
                    if( this.offlineMode )
                        {
                        Sim = new SimConnectWrapperOffline();
                        PrepareGauges();

                        this.dataTimer.Start();
                        this.displayTimer.Start();
                        }
                    else
                        {
                        WindowInteropHelper _winter = new WindowInteropHelper( this );
                        handle = _winter.Handle;
                        handleSource = HwndSource.FromHwnd( handle );
                        handleSource.AddHook( new HwndSourceHook( HandleSimConnectEvents ) );

                        SimConnect _simconnect = new SimConnect( "WebFipHandler", handle, WM_USER_SIMCONNECT, null, 0 );
                        Sim = new SimConnectWrapper( _simconnect );
                        this.initDataRequest();
                        }
                    }
                else
                    {
                    // Without a single parsed gauge, the web FIP list is emptied and the window is
                    // closed.
                    profile.StartupLog( "WebFipHander Gauges not OK" );
                    profile.WebFips.FipsList = new List<DesktopFipDef>();
                    this.Close();
                    }

                // The server prefix uses "*" as host with profile.WebFipPort and the /webfips/
                // path, which is also the path SetIpLabel shows.
                ajaxServer = new WebFipAjaxServer();
                this.ajaxServer.Start( "http://*:" + profile.WebFipPort + "/webfips/");
                }
            catch( Exception ex )
                {
                // A load failure is logged with the last gauge file and the stack trace, and the
                // window is closed.
                profile.StartupLog( "Error in FipHandler Load: " + _fname + " " + ex.Message );
                profile.StartupLog( ex.StackTrace ?? "" );
                Close();
                }

            // These steps run after the try whether loading succeeded or not.
            SetIpLabel();
            tbColumns.Text = profile.WebFipColumns.ToString();
            // Sorting uses the comparison FlightSimGauge defines.
            gaugeList.Sort();

            // Offline, the configuration's layout is chosen: the default web template if its guid
            // matches webGaugesTemplateGuid, otherwise the first WebFipTemplates entry with that
            // guid; nothing is applied when none matches.
            if( this.offlineMode && this.currentConfig != null)
                {
                this.currentTemplate = profile.DefaultWebTemplate;
                if( this.currentTemplate == null || !this.currentTemplate.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                    {
                    foreach( DesktopFipTemplate _dt in profile.WebFipTemplates )
                        {
                        if( _dt.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                            {
                            this.currentTemplate = _dt;
                            break;
                            }
                        }
                    }

                if( this.currentTemplate != null )
                    Cw_OnApplyLayout( this.currentTemplate.guid );
                }
            }
        /// <summary>
        /// Watches a string DREF that holds the aircraft's UI name and switches the layout when a
        /// complete, non-empty name differs from the stored title. The template is chosen as in the
        /// offline path of Loaded.
        /// </summary>
        private void xPlaneDataTimer_Tick( object sender, EventArgs e )
            {
            if( SimVarCache.LocalVariables.TryGetValue( "(DREF:sim/aircraft/view/acf_ui_name, String)", out LVarValue _lvar ) )
                {
                if( _lvar.stringComplete && _lvar.strVal != string.Empty )
                    {
                    if( this.currentAircraftTitle.title == null || !this.currentAircraftTitle.title.Equals( _lvar.strVal ) )
                        {
                        if( this.currentAircraftTitle.title != null )
                            {
                            // A new name that contains the stored title, or is contained in it, is
                            // logged and ignored; for example "Cessna" after "Cessna 172" leaves
                            // the layout as it is.
                            if( this.currentAircraftTitle.title.Contains( _lvar.strVal ) || _lvar.strVal.Contains( this.currentAircraftTitle.title ) )
                                {
                                Console.WriteLine( "Invalid name <" + _lvar.strVal + ">" );
                                return;
                                }
                            }

                        // Both timers pause for the switch and restart afterwards, even when no
                        // configuration is found for the new title.
                        dataTimer.Stop();
                        displayTimer.Stop();
                        this.currentAircraftTitle.title = _lvar.strVal;
                        this.currentConfig = profile.GetConfig( this.currentAircraftTitle.title );

                        if( this.currentConfig != null )
                            {
                            this.currentTemplate = profile.DefaultWebTemplate;
                            if( this.currentTemplate == null || !this.currentTemplate.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                                {
                                foreach( DesktopFipTemplate _dt in profile.WebFipTemplates )
                                    {
                                    if( _dt.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                                        {
                                        this.currentTemplate = _dt;
                                        break;
                                        }
                                    }
                                }

                            if( this.currentTemplate != null )
                                Cw_OnApplyLayout( this.currentTemplate.guid );
                            }

                        dataTimer.Start();
                        displayTimer.Start();
                        }
                    }
                }
            }
        private void MyFipControl_OnDeSelect( DesktopFipDef _args )
            {
            }

        private void MyFipControl_OnSelect( DesktopFipDef _args )
            {
            }

        /// <summary>
        /// When a control switches gauge, the server is told to remove this gauge id and is then
        /// given the WebFip's current image items; nothing happens before the server exists.
        /// </summary>
        private void MyFipControl_OnGaugeChange( int _args )
            {
            if( this.ajaxServer != null)
                {
                this.ajaxServer._toRemove.Enqueue( _args );
                if( this.activeFips.TryGetValue( _args, out WebFip _wip ) )
                    {
                    foreach( WebImageItem _wimg in _wip.myImages )
                        this.ajaxServer._images.Enqueue( _wimg );
                    }
                }
            }

        /// <summary>
        /// Prepares the gauge picked in a control, which registers its variables, events and images
        /// before it is drawn.
        /// </summary>
        private void MyFipControl_OnPrepareGauge( FlightSimGauge _args )
            {
            this.PrepareGauge( _args );
            }

        /// <summary>
        /// Rebuilds the source tree under target depth first and copies every file; FileInfo.CopyTo
        /// without overwrite throws if a file of that name already exists in the target.
        /// </summary>
        private void CopyFilesRecursively( DirectoryInfo source, DirectoryInfo target )
            {
            foreach( DirectoryInfo dir in source.GetDirectories() )
                CopyFilesRecursively( dir, target.CreateSubdirectory( dir.Name ) );
            foreach( FileInfo file in source.GetFiles() )
                file.CopyTo( Path.Combine( target.FullName, file.Name ) );
            }

        private void BClose_Click( object sender, RoutedEventArgs e )
            {
            this.Close();
            }

        /// <summary>
        /// Adds a 240 by 240 gauge showing the first entry of gaugeList, placed from the smallest x
        /// and smallest y among the active gauges (these may come from different gauges), or at 0,0
        /// when none is active.
        /// </summary>
        private void BAddFip_Click( object sender, RoutedEventArgs e )
            {
            DesktopFipDef _fipdef = new DesktopFipDef();
            _fipdef.gaugeName = gaugeList[0].File;
            double _tryleft = 0;
            double _trytop = 0;
            // Both minima start very high so that the first active gauge always replaces them.
            if( this.activeFips.Count > 0 )
                {
                _tryleft = 1000000000;
                _trytop = 1000000000;
                foreach( WebFip _fip in this.activeFips.Values )
                    {
                    if( _fip.myDefinition.xPos < _tryleft )
                        _tryleft = _fip.myDefinition.xPos;
                    if( _fip.myDefinition.yPos < _trytop )
                        _trytop = _fip.myDefinition.yPos;
                    }
                }
            // Laid out in rows of three from the top-left-most gauge, as the desktop gauges are.
            _fipdef.xPos = _tryleft + ( this.activeFips.Count % 3 ) * 240;
            // With four active gauges whose smallest position is 10,20, the new gauge goes to
            // column 1 and row 1, at 250,260.
            _fipdef.yPos = _trytop + ( this.activeFips.Count / 3 ) * 240;
            _fipdef.xSize = 240;
            _fipdef.ySize = 240;
            this.CreateWebFip( _fipdef );
            // Only if CreateWebFip found a parsed gauge. The control is wired, the images and a
            // full refresh are queued for the server, and the gauge is added to activeFips and to
            // the profile list so that it is saved with the layout.
            if( _fipdef.myWebFip != null )
                {
                _fipdef.myWebFip.myControl = new WebFIPControl( _fipdef, this.gaugeList );
                _fipdef.myWebFip.myControl.OnSelect += new WebFIPControl.ControlSelected( MyFipControl_OnSelect );
                _fipdef.myWebFip.myControl.OnDeSelect += new WebFIPControl.ControlDeSelected( MyFipControl_OnDeSelect );
                _fipdef.myWebFip.myControl.OnGaugeChange += new WebFIPControl.GaugeChange( MyFipControl_OnGaugeChange );
                _fipdef.myWebFip.myControl.OnMoveFullUp += new WebFIPControl.MoveFullUp( this.MyControl_OnMoveFullUp );
                _fipdef.myWebFip.myControl.OnMoveFullLeft += new WebFIPControl.MoveFullLeft( this.MyControl_OnMoveFullLeft );
                _fipdef.myWebFip.myControl.OnMoveFullDown += new WebFIPControl.MoveFullDown( this.MyControl_OnMoveFullDown );
                _fipdef.myWebFip.myControl.OnMoveFullRight += new WebFIPControl.MoveFullRight( this.MyControl_OnMoveFullRight );
                _fipdef.myWebFip.myControl.OnPrepareGauge += new WebFIPControl.PrepareGauge( MyFipControl_OnPrepareGauge );
                fipsPanel.Children.Add( _fipdef.myWebFip.myControl );
                if( this.ajaxServer != null)
                    {
                    foreach( WebImageItem _wimg in _fipdef.myWebFip.myImages )
                        this.ajaxServer._images.Enqueue( _wimg );
                    }
                if( this.ajaxServer != null)
                    this.ajaxServer._forceRefresh.Enqueue( true );

                // Keyed by the id CreateWebFip just gave out, so the key is new unless ids were
                // reused after CloseFIPs.
                this.activeFips.Add( _fipdef.myWebFip.gaugeId, _fipdef.myWebFip );
                profile.WebFips.FipsList.Add( _fipdef );
                }
            }

        /// <summary>
        /// Looks for a gauge with a parsed definition whose File equals def.gaugeName, prepares it
        /// again and wraps it in a WebFip with the next fipsId. When nothing matches, no id is used
        /// and def.myWebFip is not assigned.
        /// </summary>
        private void CreateWebFip( DesktopFipDef def )
            {
            FlightSimGauge _fsg = null;
            foreach( FlightSimGauge _g in this.gaugeList )
                {
                if( _g.gaugeDef != null && _g.File.Equals( def.gaugeName ) )
                    {
                    _fsg = _g;
                    break;
                    }
                }

            if( _fsg != null)
                {
                PrepareGauge( _fsg );
                WebFip _nfip = new WebFip( def, _fsg, this.fipsId++, this.myImgManager );

                def.myWebFip = _nfip;
                }
            }

        /// <summary>
        /// Turns a double into the 32-bit event data. With a nonzero limit the value is clamped to
        /// ±limit first. Non-negative values are rounded by Convert.ToUInt32, and a value above
        /// UInt32.MaxValue throws OverflowException. Negative values are stored as their 32-bit
        /// two's-complement pattern.
        /// </summary>
        private UInt32 EncodeDouble( double val, int limit )
            {
            if( limit != 0 )
                {
                if( val > limit )
                    val = limit;
                if( val < -limit )
                    val = -limit;
                }

            if( val >= 0 )
                {
                return Convert.ToUInt32( val );
                }
            else
                {
                // Adding 1 here makes the sum with UInt32.MaxValue land on the two's-complement
                // pattern: -1 gives _d 0 and 4294967295, and -5 gives _d -4 and 4294967291. A
                // positive _d is clamped to 0.
                int _d = Convert.ToInt32( val ) + 1; //necessario p o uint comprar certo
                if( _d > 0 )
                    _d = 0;
                return Convert.ToUInt32( UInt32.MaxValue + _d );
                }
            }

        /// <summary>
        /// Removes every control whose main border background is exactly Colors.Red. Each one is
        /// unhooked, the server is told to drop its id, and it is taken out of activeFips, the
        /// profile list and the panel.
        /// </summary>
        private void BRemoveFip_Click( object sender, RoutedEventArgs e )
            {
            List<WebFIPControl> _toRemove = new List<WebFIPControl>();
            // The panel's Children cannot change while it is being enumerated, so the controls are
            // collected first and removed afterwards.
            foreach( WebFIPControl _control in fipsPanel.Children )
                {
                // Each child is cast to WebFIPControl and its background to SolidColorBrush, so
                // the panel is expected to hold only such controls.
                if( ( (SolidColorBrush)_control.MainBorder.Background ).Color == Colors.Red )
                    {
                    _toRemove.Add( _control );

                    DesktopFipDef _fip = _control.myDefinition;
                    if( _fip.myWebFip != null )
                        {
                        if( this.activeFips.ContainsKey( _fip.myWebFip.gaugeId ) )
                            this.activeFips.Remove( _fip.myWebFip.gaugeId );

                        // Removing a new delegate works because delegates compare equal when their
                        // target and method match.
                        _fip.myWebFip.myControl.OnSelect -= new WebFIPControl.ControlSelected( MyFipControl_OnSelect );
                        _fip.myWebFip.myControl.OnDeSelect -= new WebFIPControl.ControlDeSelected( MyFipControl_OnDeSelect );
                        _fip.myWebFip.myControl.OnGaugeChange -= new WebFIPControl.GaugeChange( MyFipControl_OnGaugeChange );
                        _fip.myWebFip.myControl.OnMoveFullUp -= new WebFIPControl.MoveFullUp( this.MyControl_OnMoveFullUp );
                        _fip.myWebFip.myControl.OnMoveFullLeft -= new WebFIPControl.MoveFullLeft( this.MyControl_OnMoveFullLeft );
                        _fip.myWebFip.myControl.OnMoveFullDown -= new WebFIPControl.MoveFullDown( this.MyControl_OnMoveFullDown );
                        _fip.myWebFip.myControl.OnMoveFullRight -= new WebFIPControl.MoveFullRight( this.MyControl_OnMoveFullRight );
                        _fip.myWebFip.myControl.OnPrepareGauge -= new WebFIPControl.PrepareGauge( MyFipControl_OnPrepareGauge );
                        if( this.ajaxServer != null)
                            this.ajaxServer._toRemove.Enqueue(  _fip.myWebFip.gaugeId );
                        _fip.myWebFip = null;
                        }

                    // Removed from the profile list even when it has no live WebFip.
                    profile.WebFips.FipsList.Remove( _fip );
                    }
                }

            foreach( WebFIPControl _ct in _toRemove )
                fipsPanel.Children.Remove( _ct );
            }

        /// <summary>
        /// Registers the connection, quit and exception handlers, subscribes to Pause, FlightLoaded
        /// and AircraftLoaded, builds the AC_DATA, MAIN_DATA and AI_DATA layouts, registers the
        /// tagged VAL and STR structs, resets the counters and then listens for events and data. A
        /// COMException stops the setup partway and is only logged.
        /// </summary>
        private void initDataRequest()
            {
            try
                {
                /// The following lines are the essential parts of the code that adds data requests to it.
                // listen to connect and quit msgs
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler( simconnect_OnRecvOpen );
                // On quit Sim is set to null, which halts the data timer's work.
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler( simconnect_OnRecvQuit );

                // listen to exceptions
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler( simconnect_OnRecvException );

                // Pause replies reach simconnect_OnRecvEvent under the PAUSE id.
                Sim.Connect.SubscribeToSystemEvent( EVENTS.PAUSE, "Pause" );
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler( simconnect_OnRecvSystemState );
                Sim.Connect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler( Simconnect_OnRecvAirportList );
                Sim.Connect.OnRecvVorList += new SimConnect.RecvVorListEventHandler( Simconnect_OnRecvVorList );
                Sim.Connect.OnRecvNdbList += new SimConnect.RecvNdbListEventHandler( Simconnect_OnRecvNdbList );
                Sim.Connect.OnRecvWaypointList += new SimConnect.RecvWaypointListEventHandler( Simconnect_OnRecvWaypointList );
                Sim.Connect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler( Simconnect_OnRecSimobjectDataBytype );

                // The FlightLoaded and AircraftLoaded subscriptions below report through this
                // filename handler.
                Sim.Connect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler( simconnect_OnRecvEventFilename );

                Sim.Connect.SubscribeToSystemEvent( EVENTS.FLIGHTLOAD, "FlightLoaded" );
                Sim.Connect.SubscribeToSystemEvent( EVENTS.AIRCRAFTLOAD, "AircraftLoaded" );

                // TITLE and then CATEGORY as 256-character strings, in the same order as the two
                // fixed string fields of acStruct.
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AC_DATA
                    , "TITLE", null,
                    SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AC_DATA
                    , "CATEGORY", null,
                    SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.RegisterDataDefineStruct<acStruct>( DEFINITIONS.AC_DATA );

                //aircraft data
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.MAIN_DATA, "GPS WP NEXT ID", null, SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                // Ties the seven MAIN_DATA entries above to mainDataStruct, which receives them in
                // the order in which they were added.
                Sim.Connect.RegisterDataDefineStruct<GaugeHelper.mainDataStruct>( DEFINITIONS.MAIN_DATA );

                //traffic data
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "VERTICAL SPEED", "feet per minute", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                Sim.Connect.AddToDataDefinition( DEFINITIONS.AI_DATA, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED );
                // The nine AI_DATA entries match aiDataStruct field for field: one INT64 flag,
                // seven doubles, then a 64-character string, with Pack = 1 so that nothing is
                // padded.
                Sim.RegisterDataDefineStruct<aiDataStruct>( DEFINITIONS.AI_DATA );

                // The VAL and STR definitions start empty; AddNumVariable and AddStringVariable
                // append entries to them later, using the tags as datum ids.
                Sim.RegisterDataDefineStruct<GaugeHelper.varValDataStruct>( DEFINITIONS.VAL_DATA );
                Sim.RegisterDataDefineStruct<GaugeHelper.varStrDataStruct>( DEFINITIONS.STR_DATA );

                // Only resets the counters; each gauge itself is prepared later, when CreateWebFip
                // runs.
                PrepareGauges();

                // Every mapped K event is added to this group, so the group's priority applies to
                // all of them.
                Sim.Connect.SetNotificationGroupPriority( NOTIFICATION_GROUPS.EVENTS_GROUP
                    , SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST );

                // Create a handler for all events - to retrieve ids
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler( simconnect_OnRecvEvent );

                // Receive data from the simulator
                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler( simconnect_OnRecvSimobjectData );
                }
            catch( COMException ex )
                {
                // The message is only written to the console; the window stays open with whatever
                // part of the setup succeeded.
                Console.WriteLine( ex.Message );
                }
            }
        /// <summary>
        /// Keeps the traffic dictionary for the TCAS display: each reply to the traffic request
        /// updates or adds one aircraft keyed by the text form of its object id. Exceptions are
        /// logged with their stack trace.
        /// </summary>
        private void Simconnect_OnRecSimobjectDataBytype( SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data )
            {
            try
                {
                if( ( ( SIMCONNECT_RECV_SIMOBJECT_DATA )data ).dwRequestID == ( uint )DATA_REQUESTS.REQUEST_TRAFFIC )
                    {
                    uint _id = ( (SIMCONNECT_RECV_SIMOBJECT_DATA)data ).dwObjectID;
                    // Object id 0 is skipped.
                    if( _id != 0 )
                        {
                        aiDataStruct _acftInf = (aiDataStruct)( (SIMCONNECT_RECV_SIMOBJECT_DATA)data ).dwData[0];
                        // The user's own aircraft is skipped, as is any aircraft 100 feet or less
                        // above ground, so aircraft on the ground or landing do not appear.
                        if( _acftInf.isUserSim == 0 && _acftInf.altAGL > 100 )
                            {
                            // A known aircraft gets its full position, heading and speeds updated.
                            if( facilities.acft.TryGetValue( _id.ToString(), out SimAircraft _saft ) )
                                {
                                _saft.Update( _acftInf.latitude, _acftInf.longitude, _acftInf.altitude
                                    , _acftInf.altAGL, _acftInf.heading, _acftInf.ias, _acftInf.vs );
                                }
                            else
                                {
                                // A new aircraft gets its ATC id as icao, or an empty string, and
                                // its starting location.
                                _saft = new SimAircraft();
                                _saft.icao = _acftInf.atcId != null ? _acftInf.atcId : "";
                                _saft.loc = new GeoLocation( _acftInf.latitude, _acftInf.longitude, _acftInf.altitude );
                                _saft.Update();

                                facilities.acft.Add( _id.ToString(), _saft );
                                }
                            }
                        }
                    }
                }
            catch( Exception ex )
                {
                profile.logIt( "Ex: " + ex.StackTrace );
                }
            }

        private void Simconnect_OnRecvWaypointList( SimConnect sender, SIMCONNECT_RECV_WAYPOINT_LIST data )
            {
            // Each waypoint in this reply is merged in by Ident: a known one only has Update()
            // called and keeps its stored location, while a new one is created at the reported
            // position.
            foreach( SIMCONNECT_DATA_FACILITY_WAYPOINT _wpt in ( Array )data.rgData )
                {
                string _fix = "";

                _fix = _wpt.Ident;
                if( facilities.wpts.TryGetValue( _fix, out SimFacility _sapt ) )
                    {
                    _sapt.Update();
                    }
                else
                    {
                    SimFacility _saptnew = new SimFacility();
                    _saptnew.icao = _fix;
                    _saptnew.loc = new GeoLocation( _wpt.Latitude, _wpt.Longitude, _wpt.Altitude );
                    _saptnew.Update();
                    facilities.wpts.Add( _fix, _saptnew );
                    }
                }
            }
        private void Simconnect_OnRecvNdbList( SimConnect sender, SIMCONNECT_RECV_NDB_LIST data )
            {
            // NDBs are merged by Ident in the same way as the waypoint list.
            foreach( SIMCONNECT_DATA_FACILITY_NDB _ndb in ( Array )data.rgData )
                {
                string _fix = "";

                _fix = _ndb.Ident;
                if( facilities.ndbs.TryGetValue( _fix, out SimFacility _sapt ) )
                    {
                    _sapt.Update();
                    }
                else
                    {
                    SimFacility _saptnew = new SimFacility();
                    _saptnew.icao = _fix;
                    _saptnew.loc = new GeoLocation( _ndb.Latitude, _ndb.Longitude, _ndb.Altitude );
                    _saptnew.Update();
                    facilities.ndbs.Add( _fix, _saptnew );
                    }
                }
            }
        private void Simconnect_OnRecvVorList( SimConnect sender, SIMCONNECT_RECV_VOR_LIST data )
            {
            // VORs are merged by Ident in the same way; a repeated ident keeps its first location.
            foreach( SIMCONNECT_DATA_FACILITY_VOR _vor in ( Array )data.rgData )
                {
                string _fix = "";
                _fix = _vor.Ident;
                if( facilities.vors.TryGetValue( _fix, out SimFacility _sapt ) )
                    {
                    _sapt.Update();
                    }
                else
                    {
                    SimFacility _saptnew = new SimFacility();
                    _saptnew.icao = _fix;
                    _saptnew.loc = new GeoLocation( _vor.Latitude, _vor.Longitude, _vor.Altitude );
                    _saptnew.Update();
                    facilities.vors.Add( _fix, _saptnew );
                    }
                }
            }
        private void Simconnect_OnRecvAirportList( SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data )
            {
            // Airports are merged by Ident in the same way; each reply only adds to or refreshes
            // the dictionary.
            foreach( SIMCONNECT_DATA_FACILITY_AIRPORT _apt in ( Array )data.rgData )
                {
                string _fix = "";

                _fix = _apt.Ident;
                if( facilities.apts.TryGetValue( _fix, out SimFacility _sapt ) )
                    {
                    _sapt.Update();
                    }
                else
                    {
                    SimFacility _saptnew = new SimFacility();
                    _saptnew.icao = _fix;
                    _saptnew.loc = new GeoLocation( _apt.Latitude, _apt.Longitude, _apt.Altitude );
                    _saptnew.Update();
                    facilities.apts.Add( _fix, _saptnew );
                    }
                }
            }

        /// <summary>
        /// Resets the VAL and STR tag counters and the next client event id; it is called from
        /// initDataRequest and from the offline path in Loaded, before any gauge is prepared.
        /// </summary>
        private void PrepareGauges()
            {
            varValTag = 0;
            fipEvt = EVENTS.FIP_BUTTON_EVENTS_BASE;
            varStrTag = 0;
            }

        /// <summary>
        /// Reads the gauge XML again, registers its images, maps the K events of its buttons and
        /// mouse areas, expands macros, turns scripts into single lines and scans every script for
        /// variables so that they join the data definitions. Parse or image errors are swallowed
        /// and the gauge keeps its earlier definition.
        /// </summary>
        private void PrepareGauge( FlightSimGauge gau )
            {
            //carrega fip def
            XmlSerializer _ser = new XmlSerializer( typeof( GaugeDefinition ) );
            FileInfo _file = null;
            if( gau.RootFolder.Equals( "Relative" ) )
                _file = new FileInfo( Path.Combine( gau.baseFolder, gau.File ) );
            else
                _file = new FileInfo( gau.File );

            // When the file is missing, the rest of the preparation runs on the definition already
            // loaded in Loaded.
            if( _file != null && _file.Exists )
                {
                using( StreamReader reader = new StreamReader( _file.FullName ) )
                    {
                    try
                        {
                        gau.gaugeDef = (GaugeDefinition)_ser.Deserialize( reader );
                        if( gau.gaugeDef.background != null )
                            {
                            gau.gaugeDef.background.currimg = null;
                            // Images are read from a "1024" folder beside the XML, so
                            // "Gauges/pfd.xml" with background "bg.png" loads
                            // "Gauges/1024/bg.png"; files that do not exist are not registered.
                            string _fname = Path.Combine( _file.Directory.FullName, "1024" );
                            _fname = Path.Combine( _fname, gau.gaugeDef.background.Name );
                            if( File.Exists( _fname ) )
                                {
                                myImgManager.RegisterImage( IMAGE_REQUESTER.WEB_FIP, _fname, gau.gaugeDef.Name, gau.gaugeDef.background );
                                }
                            }
                        // Element images and mask images are registered with the same folder rule,
                        // under the gauge's Name.
                        foreach( Element _e in gau.gaugeDef.elements )
                            {
                            if( _e.Image != null )
                                {
                                _e.Image.currimg = null;
                                string _fname = Path.Combine( _file.Directory.FullName, "1024" );
                                _fname = Path.Combine( _fname, _e.Image.Name );
                                if( File.Exists( _fname ) )
                                    myImgManager.RegisterImage( IMAGE_REQUESTER.WEB_FIP, _fname, gau.gaugeDef.Name, _e );
                                }
                            if( _e.MaskImage != null )
                                {
                                string _fname = Path.Combine( _file.Directory.FullName, "1024" );
                                _fname = Path.Combine( _fname, _e.MaskImage.Name );
                                if( File.Exists( _fname ) )
                                    myImgManager.RegisterImage( IMAGE_REQUESTER.WEB_FIP, _fname, gau.gaugeDef.Name, _e.MaskImage );
                                }
                            }
                        }
                    catch
                        {
                        }
                    }
                }

            //prepara button events
            if( gau.buttons != null )
                {
                foreach( FlightSimGaugeButton _btn in gau.buttons )
                    {
                    try
                        {
                        if( _btn.Event != null && _btn.Event.Trim().Length > 0 )
                            {
                            // Each distinct K event name gets one client id for all gauges: its
                            // first use adds it to eventList, maps it to the simulator event and
                            // adds it to EVENTS_GROUP as not maskable; later uses find it already
                            // listed. The first event gets 100, the next distinct one 101.
                            if( !eventList.ContainsKey( _btn.Event ) )
                                {
                                if( GaugeHelper.isKEvent( _btn.Event ) )
                                    {
                                    eventList.Add( _btn.Event, fipEvt );
                                    Sim.MapClientEventToSimEvent( fipEvt, _btn.Event );
                                    Sim.AddClientEventToNotificationGroup( NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false );
                                    fipEvt++;
                                    }
                                }
                            }
                        }
                    catch
                        {
                        }
                    }
                }

            if( gau.gaugeDef != null )
                {
                // Macros are expanded on the serialized XML and the result is deserialized again,
                // so "@Name" works in any attribute or script. A macro named HDG with text
                // "(A:HEADING, degrees)" turns "@HDG 10 +" into "(A:HEADING, degrees) 10 +".
                if( gau.gaugeDef.macros != null && gau.gaugeDef.macros.Count > 0 )
                    {
                    string _toSer = XmlTools.XmlSerialize<GaugeDefinition>( gau.gaugeDef );
                    foreach( Macro _macro in gau.gaugeDef.macros )
                        {
                        if( _toSer.Contains( "@" + _macro.Name ) )
                            _toSer = _toSer.Replace( "@" + _macro.Name, _macro.Text );
                        }

                    gau.gaugeDef = XmlTools.XmlDeserialize<GaugeDefinition>( _toSer );
                    }

                // Line breaks are removed so the script runs as one line, with "\r" dropped and
                // "\n" turned into a space; the firing counters start at 0 again.
                if( gau.gaugeDef.initialize != null )
                    {
                    gau.gaugeDef.initialize.firestart = 0;
                    gau.gaugeDef.initialize.Script = gau.gaugeDef.initialize.Script.Replace( "\r", "" ).Replace( "\n", " " );

                    Value _val = new Value();
                    _val.RPN = gau.gaugeDef.initialize.Script;
                    // A temporary Value is used only to register the script's variables; its
                    // variable list is not kept.
                    ParseNumVariables( _val );
                    }

                // Each update script is flattened the same way, has its three firing counters
                // reset and has its variables registered.
                if( gau.gaugeDef.updates != null )
                    {
                    foreach( Update _u in gau.gaugeDef.updates )
                        {
                        _u.Script = _u.Script.Replace( "\r", "" ).Replace( "\n", " " );
                        _u.firestart = 0;
                        _u.firenext = 0;
                        _u.firecount = 0;

                        Value _val = new Value();
                        _val.RPN = _u.Script;
                        ParseNumVariables( _val );
                        }
                    }

                // A fresh Value is built from the Visible RPN on every preparation.
                if( gau.gaugeDef.Visible != null )
                    {
                    gau.gaugeDef.Visible.Value = new Value();
                    gau.gaugeDef.Visible.Value.RPN = gau.gaugeDef.Visible.RPN;
                    ParseNumVariables( gau.gaugeDef.Visible.Value );
                    }

                // Only areas nested inside a mouse's top-level areas are prepared; each one gets a
                // new guid, which repeatMouses and _cancelRelease use as its key. An exception
                // skips the rest of that area only.
                foreach( Mouse _mou in gau.gaugeDef.mouses )
                    {
                    if( _mou.areas != null)
                        {
                        foreach( Area _area in _mou.areas )
                            {
                            if( _area.areas != null)
                                {
                                foreach( Area _carea in _area.areas )
                                    {
                                    _carea.guid = Guid.NewGuid();
                                    try
                                        {
                                        if( _carea.Click != null && _carea.Click.Event != null && _carea.Click.Event.Trim().Length > 0 )
                                            {
                                            if( !eventList.ContainsKey( _carea.Click.Event ) )
                                                {
                                                if( GaugeHelper.isKEvent( _carea.Click.Event ) )
                                                    {
                                                    eventList.Add( _carea.Click.Event, fipEvt );
                                                    Sim.MapClientEventToSimEvent( fipEvt, _carea.Click.Event );
                                                    Sim.AddClientEventToNotificationGroup( NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false );
                                                    fipEvt++;
                                                    }
                                                }

                                            // The value script of each action is scanned so that
                                            // its variables are requested.
                                            if( _carea.Click.Value != null )
                                                ParseNumVariables( _carea.Click.Value );
                                            }
                                        if( _carea.Release != null && _carea.Release.Event != null && _carea.Release.Event.Trim().Length > 0 )
                                            {
                                            if( !eventList.ContainsKey( _carea.Release.Event ) )
                                                {
                                                if( GaugeHelper.isKEvent( _carea.Release.Event ) )
                                                    {
                                                    eventList.Add( _carea.Release.Event, fipEvt );
                                                    Sim.MapClientEventToSimEvent( fipEvt, _carea.Release.Event );
                                                    Sim.AddClientEventToNotificationGroup( NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false );
                                                    fipEvt++;
                                                    }
                                                }

                                            if( _carea.Release.Value != null )
                                                ParseNumVariables( _carea.Release.Value );
                                            }
                                        if( _carea.Wheel != null && _carea.Wheel.UpEvent != null && _carea.Wheel.UpEvent.Trim().Length > 0 )
                                            {
                                            if( !eventList.ContainsKey( _carea.Wheel.UpEvent ) )
                                                {
                                                if( GaugeHelper.isKEvent( _carea.Wheel.UpEvent ) )
                                                    {
                                                    eventList.Add( _carea.Wheel.UpEvent, fipEvt );
                                                    Sim.MapClientEventToSimEvent( fipEvt, _carea.Wheel.UpEvent );
                                                    Sim.AddClientEventToNotificationGroup( NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false );
                                                    fipEvt++;
                                                    }
                                                }

                                            if( _carea.Wheel.ValueUp != null )
                                                ParseNumVariables( _carea.Wheel.ValueUp );
                                            }
                                        if( _carea.Wheel != null && _carea.Wheel.DownEvent != null && _carea.Wheel.DownEvent.Trim().Length > 0 )
                                            {
                                            if( !eventList.ContainsKey( _carea.Wheel.DownEvent ) )
                                                {
                                                if( GaugeHelper.isKEvent( _carea.Wheel.DownEvent ) )
                                                    {
                                                    eventList.Add( _carea.Wheel.DownEvent, fipEvt );
                                                    Sim.MapClientEventToSimEvent( fipEvt, _carea.Wheel.DownEvent );
                                                    Sim.AddClientEventToNotificationGroup( NOTIFICATION_GROUPS.EVENTS_GROUP, fipEvt, false );
                                                    fipEvt++;
                                                    }
                                                }

                                            if( _carea.Wheel.ValueDown != null )
                                                ParseNumVariables( _carea.Wheel.ValueDown );
                                            }
                                        if( _carea.Visible != null)
                                            {
                                            _carea.Visible.Value = new Value();
                                            _carea.Visible.Value.RPN = _carea.Visible.RPN;
                                            ParseNumVariables( _carea.Visible.Value );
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

                // Text and input values are scanned for both string and numeric variables; shift,
                // roll, rotate, visibility and size scripts are scanned for numeric ones.
                foreach( Element _el in gau.gaugeDef.elements )
                    {
                    if( _el.GaugeText != null )
                        {
                        this.ParseStringVariables( _el.GaugeText.Value );
                        this.ParseNumVariables( _el.GaugeText.FontHeightScript );
                        this.ParseNumVariables( _el.GaugeText.FontColorScript );
                        this.ParseNumVariables( _el.GaugeText.HorizontalAlignScript );
                        this.ParseNumVariables( _el.GaugeText.VerticalAlignScript );
                        this.ParseStringVariables( _el.GaugeText.HorizontalAlignScript );
                        this.ParseStringVariables( _el.GaugeText.VerticalAlignScript );
                        }
                    if( _el.Input != null )
                        {
                        this.ParseStringVariables( _el.Input.Value );
                        this.ParseNumVariables( _el.Input.FontHeightScript );
                        this.ParseNumVariables( _el.Input.FontColorScript );
                        }
                    if( _el.Shift != null )
                        ParseNumVariables( _el.Shift.Value );
                    if( _el.ShiftB != null )
                        ParseNumVariables( _el.ShiftB.Value );
                    if( _el.Roll != null )
                        ParseNumVariables( _el.Roll.Value );
                    if( _el.Rotate != null )
                        ParseNumVariables( _el.Rotate.Value );
                    // The text value was scanned for string variables above; it is scanned again
                    // here for numeric ones.
                    if( _el.GaugeText != null )
                        ParseNumVariables( _el.GaugeText.Value );
                    if( _el.Visible != null)
                        {
                        _el.Visible.Value = new Value();
                        _el.Visible.Value.RPN = _el.Visible.RPN;
                        ParseNumVariables( _el.Visible.Value );
                        }
                    if( _el.SizeScale != null)
                        {
                        _el.SizeScaleValue = new Value();
                        _el.SizeScaleValue.RPN = _el.SizeScale;
                        ParseNumVariables( _el.SizeScaleValue );
                        }
                    }
                }
            }

        /// <summary>
        /// Runs AddNumVariable once for each header prefix in Definitions.varGetHeaders; a null
        /// Value is skipped.
        /// </summary>
        private void ParseNumVariables( Value val )
            {
            if( val != null)
                {
                foreach( string _get in Definitions.varGetHeaders )
                    this.AddNumVariable( val, _get );
                }
            }
        /// <summary>
        /// Finds each token from the header up to the next ")" and records it once in
        /// val.variablesInRPN. New A, P and E tokens with exactly one comma and a unit without
        /// "string" are appended to VAL_DATA as FLOAT64. Tokens of other headers are run once as
        /// script and stored in variableList without taking a new tag.
        /// </summary>
        private void AddNumVariable( Value val, string varHeader )
            {
            if( val != null)
                {
                if( val.variablesInRPN == null )
                    val.variablesInRPN = new List<string>();

                // The search restarts after the previous closing parenthesis, so every occurrence
                // is found, repeats included.
                int _k = val.RPN.IndexOf( varHeader );
                while( _k >= 0 )
                    {
                    int _j = val.RPN.IndexOf( ")", _k );
                    string _temp = val.RPN.Substring( _k, _j - _k + 1 );

                    // Tokens without a comma, or with more than one, are not recorded for these
                    // three headers.
                    if( varHeader.Equals( "(A:" ) || varHeader.Equals( "(P:" ) || varHeader.Equals( "(E:" ) )
                        {
                        string[] _splits = _temp.Split( new char[] { ',' } );
                        if( _splits.Length == 2 )
                            {
                            if( !variableList.ContainsKey( _temp ) )
                                {
                                // "(A:AIRSPEED INDICATED, knots)" splits into "(A:AIRSPEED
                                // INDICATED" and " knots)", giving the name "AIRSPEED INDICATED"
                                // and the unit "knots"; if varValTag was 4 the token gets tag 4
                                // and varValTag becomes 5.
                                string varTemp = _splits[0].Substring( 3 ).Trim();
                                string varTempType = _splits[1].Substring( 0, _splits[1].Length - 1 ).Trim();
                                if( !varTempType.ToLower().Contains( "string" ) )
                                    {
                                    Sim.AddToDataDefinition( DEFINITIONS.VAL_DATA
                                        , varTemp, varTempType,
                                        SIMCONNECT_DATATYPE.FLOAT64, 0.0f, varValTag );

                                    variableList.Add( _temp, varValTag );
                                    ++varValTag;
                                    }
                                }

                            if( !val.variablesInRPN.Contains( _temp ) )
                                val.variablesInRPN.Add( _temp );
                            }
                        }
                    else
                        {
                        //check if it's a local var and create it if not exists
                        if( !variableList.ContainsKey( _temp ) )
                            {
                            // Running the token once creates the local variable through the script
                            // handler; RefreshLVars repeats this later for tokens the cache has
                            // still not seen.
                            Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _temp );
                            variableList.Add( _temp, varValTag );
                            }
                        if( !val.variablesInRPN.Contains( _temp ) )
                            val.variablesInRPN.Add( _temp );
                        }

                    // Continues searching from the closing parenthesis just found.
                    _k = val.RPN.IndexOf( varHeader, _j );
                    }
                }
            }

        /// <summary>
        /// Runs AddStringVariable once for each header prefix in Definitions.varGetHeaders; a null
        /// Value is skipped.
        /// </summary>
        private void ParseStringVariables( Value val )
            {
            if( val != null)
                {
                foreach( string _get in Definitions.varGetHeaders )
                    this.AddStringVariable( val, _get );
                }
            }
        /// <summary>
        /// Uses the same token scan as AddNumVariable, but only for strings. A, P and E tokens
        /// whose unit contains "string" in any case get a STRING256 entry in STR_DATA with the next
        /// varStrTag. L tokens containing ", String" are seeded in SimVarCache with an empty value
        /// if absent.
        /// </summary>
        private void AddStringVariable( Value val, string varHeader )
            {
            if( val != null)
                {
                if( val.variablesInRPN == null )
                    val.variablesInRPN = new List<string>();

                int _k = val.RPN.IndexOf( varHeader );
                while( _k >= 0 )
                    {
                    int _j = val.RPN.IndexOf( ")", _k );
                    string _temp = val.RPN.Substring( _k, _j - _k + 1 );

                    if( varHeader.Equals( "(A:" ) || varHeader.Equals( "(P:" ) || varHeader.Equals( "(E:" ) )
                        {
                        string[] _splits = _temp.Split( new char[] { ',' } );
                        if( _splits.Length == 2 )
                            {
                            //check var type and add
                            if( !variableList.ContainsKey( _temp ) )
                                {
                                string varTemp = _splits[0].Substring( 3 ).Trim();
                                string varTempType = _splits[1].Substring( 0, _splits[1].Length - 1 ).Trim();
                                // "(A:ATC ID, String)" gives the name "ATC ID" and the unit
                                // "String", so it is added to STR_DATA with no unit; a numeric
                                // unit is left to AddNumVariable.
                                if( varTempType.ToLower().Contains( "string" ) )
                                    {
                                    if( !stringList.ContainsKey( _temp ) )
                                        {
                                        Sim.AddToDataDefinition( DEFINITIONS.STR_DATA
                                             , varTemp, null,
                                             SIMCONNECT_DATATYPE.STRING256, 0.0f, varStrTag );

                                        stringList.Add( _temp, varStrTag );
                                        ++varStrTag;
                                        }
                                    }
                                }

                            if( !val.variablesInRPN.Contains( _temp ) )
                                val.variablesInRPN.Add( _temp );
                            }
                        }
                    else if(varHeader.Equals( "(L:" ) && _temp.Contains(", String") && !SimVarCache.LocalVariables.ContainsKey(_temp))
                        {
                        // Seeding the cache means that reads of this local string find an entry,
                        // empty at first, before any value arrives.
                        SimVarCache.LocalVariables.Add( _temp, new LVarValue( "" ) );
                        }

                    // Continues searching from the closing parenthesis just found.
                    _k = val.RPN.IndexOf( varHeader, _j );
                    }
                }
            }

        /// <summary>
        /// Only the Pause event is handled here: data 1 means paused and any other value means
        /// running. Other event ids pass through unchanged.
        /// </summary>
        private void simconnect_OnRecvEvent( SimConnect sender, SIMCONNECT_RECV_EVENT recEvent )
            {
            if( recEvent.uEventID == (uint)EVENTS.PAUSE )
                {
                if( recEvent.dwData == 1 )
                    this.simpaused = true;
                else
                    this.simpaused = false;
                }
            }

        /// <summary>
        /// Answers the "AircraftLoaded" state request sent on connect: the returned file name is
        /// kept and the title and category of the user aircraft are then requested.
        /// </summary>
        private void simconnect_OnRecvSystemState( SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent )
            {
            this.airFile = recEvent.szString;
            Sim.RequestDataOnSimObject( DATA_REQUESTS.REQUEST_AC_DATA,
                DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT );
            }

        /// <summary>
        /// Loading a flight or an aircraft stores the new file name and asks for the aircraft title
        /// again, which leads to the layout lookup in the data handler.
        /// </summary>
        private void simconnect_OnRecvEventFilename( SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent )
            {
            EVENTS _e = (EVENTS)recEvent.uEventID;
            switch( _e )
                {
                case EVENTS.FLIGHTLOAD:
                case EVENTS.AIRCRAFTLOAD:
                    this.airFile = recEvent.szFileName;
                    Sim.RequestDataOnSimObject( DATA_REQUESTS.REQUEST_AC_DATA,
                        DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT );
                    break;
                default:
                    break;
                }
            }

        private void simconnect_OnRecvException( SimConnect sender, SIMCONNECT_RECV_EXCEPTION data )
            {
            }

        /// <summary>
        /// Sorts replies by request id into the shared snapshot, or for the aircraft reply chooses
        /// and applies the layout. Nothing is done once stopping has begun.
        /// </summary>
        private void simconnect_OnRecvSimobjectData( SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data )
            {
            if( this.AppIsStopping)
                return;

            try
                {
                DATA_REQUESTS _req = (DATA_REQUESTS)data.dwRequestID;
                switch( _req )
                    {
                    // Position data is copied field by field into sus.maSus; a null next-waypoint
                    // id becomes an empty string.
                    case DATA_REQUESTS.USER_DATA_LOOP_MAIN:
                        GaugeHelper.mainDataStruct _data = ( GaugeHelper.mainDataStruct )data.dwData[0];
                        sus.maSus.latitude = _data.latitude;
                        sus.maSus.longitude = _data.longitude;
                        sus.maSus.altitude = _data.altitude;
                        sus.maSus.altAGL = _data.altAGL;
                        sus.maSus.heading = _data.heading;
                        sus.maSus.ias = _data.ias;
                        sus.maSus.currWp = _data.currWp != null ? _data.currWp : "";
                        break;
                    // Copies the first varValTag slots; slot i is written to sus.vals.vals[i], so
                    // tags must stay below that array's size of 600.
                    case DATA_REQUESTS.USER_DATA_LOOP_VAL:
                        GaugeHelper.varValDataStruct _valdata = ( GaugeHelper.varValDataStruct )data.dwData[0];
                        for( int i = 0; i < varValTag; i++ )
                            {
                            sus.vals.vals[i].id = _valdata.vals[i].id;
                            sus.vals.vals[i].value = _valdata.vals[i].value;
                            }
                        break;
                    // Copies the first varStrTag slots into the string array, which holds 25; null
                    // strings become empty strings.
                    case DATA_REQUESTS.USER_DATA_LOOP_STR:
                        GaugeHelper.varStrDataStruct _strdata = ( GaugeHelper.varStrDataStruct )data.dwData[0];
                        for( int i = 0; i < varStrTag; i++ )
                            {
                            sus.strs.strs[i].id = _strdata.strs[i].id;
                            sus.strs.strs[i].str = _strdata.strs[i].str != null ? _strdata.strs[i].str : "";
                            }
                        break;
                    // Looks the configuration up by aircraft title. When none is found, or it has
                    // loadFromMaster set, a configuration found by airFile is cloned under this
                    // title, and otherwise the configuration becomes null.
                    case DATA_REQUESTS.REQUEST_AC_DATA:
                        this.currentAircraftTitle = ( acStruct )data.dwData[0];
                        currentConfig = profile.GetConfig( currentAircraftTitle.title );

                        if( currentConfig == null || this.currentConfig.loadFromMaster )
                            {
                            AircraftConfiguration _foundOther = profile.GetConfigByAirfileId( this.airFile );
                            if( _foundOther != null)
                                {
                                currentConfig = _foundOther.CloneTo( currentAircraftTitle.title );
                                }
                            else
                                currentConfig = null;
                            }

                        // The default web template is used unless the configuration names another
                        // guid, which is then searched for in WebFipTemplates; without a
                        // configuration the default stays.
                        this.currentTemplate = profile.DefaultWebTemplate;
                        if( this.currentConfig != null)
                            {
                            if( this.currentTemplate == null || !this.currentTemplate.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                                {
                                foreach( DesktopFipTemplate _dt in profile.WebFipTemplates )
                                    {
                                    if( _dt.guid.Equals( this.currentConfig.webGaugesTemplateGuid ) )
                                        {
                                        this.currentTemplate = _dt;
                                        break;
                                        }
                                    }
                                }
                            }

                        if( this.currentTemplate != null )
                            Cw_OnApplyLayout( this.currentTemplate.guid );

                        // This is where both timers start in online mode; later aircraft replies
                        // leave running timers alone.
                        if( !dataTimer.IsEnabled )
                            dataTimer.Start();
                        if( !this.displayTimer.IsEnabled )
                            displayTimer.Start();
                        break;
                    default:
                        break;
                    }
                }
            catch( Exception ex )
                {
                // A failure whose stack trace passes through InteropServices.Marshal queues a
                // stop, which closes the window on the next tick; other exceptions are dropped.
                if( ex.StackTrace.Contains( "InteropServices.Marshal" ) )
                    this._stop.Enqueue( true );
                }
            }

        /// <summary>
        /// On connect, asks for the "AircraftLoaded" system state; its answer goes through
        /// OnRecvSystemState to the aircraft data request and so to the first layout.
        /// </summary>
        private void simconnect_OnRecvOpen( SimConnect sender, SIMCONNECT_RECV_OPEN data )
            {
            Sim.RequestSystemState( DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded" );
            }

        /// <summary>
        /// After the simulator quits, Sim is null, so the data timer returns early and sends
        /// nothing more.
        /// </summary>
        private void simconnect_OnRecvQuit( SimConnect sender, SIMCONNECT_RECV data )
            {
            Sim = null;
            }

        /// <summary>
        /// Receives AC_DATA: Pack = 1 and two fixed 256-character ANSI strings match the two
        /// STRING256 entries, in the order TITLE then CATEGORY.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi )]
        public struct acStruct
            {
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
            public string title;
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
            public string category;
            }

        /// <summary>
        /// Receives AI_DATA; the fields must stay in the same order as the nine entries added in
        /// initDataRequest.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi )]
        public struct aiDataStruct
            {
            /// <summary>
            /// Filled from "IS USER SIM"; the traffic handler treats 0 as another aircraft.
            /// </summary>
            public Int64 isUserSim;
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double heading;
            public double ias;
            public double vs;
            /// <summary>
            /// Fixed 64-character ANSI string matching the STRING64 "ATC ID" entry.
            /// </summary>
            [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
            public string atcId;
            }

        /// <summary>
        /// Opens the template manager as a modal dialog over this window with the current gauges; a
        /// layout it applies comes back through Cw_OnApplyLayout.
        /// </summary>
        private void BSaveTempl_Click( object sender, RoutedEventArgs e )
            {
            List<WebFip> _tosave = new List<WebFip>();
            _tosave.AddRange( this.activeFips.Values );

            WebFIPTemplateManager _dwm = new WebFIPTemplateManager( _tosave );
            _dwm.OnApplyLayout += new WebFIPTemplateManager.ApplyLayoutDelegate( Cw_OnApplyLayout );
            _dwm.Owner = this;
            _dwm.ShowDialog();
            }
        /// <summary>
        /// Looks the guid up in the desktop templates first and then in the web templates. A match
        /// that has a FIPs list is cloned into currentTemplate, its list replaces
        /// profile.WebFips.FipsList and the gauges are rebuilt. An unknown guid, or one with no
        /// list, changes nothing.
        /// </summary>
        private void Cw_OnApplyLayout( Guid guid )
            {
            DesktopFipTemplate _f = profile.GetDesktopTemplate( guid );
            if( _f == null )
                _f = profile.GetWebTemplate( guid );
            if( _f != null && _f.FipsList != null )
                {
                currentTemplate = _f.Clone();
                lbLayout.Content = "Current Layout: " + _f.title;

                // The list is cleared and refilled rather than replaced, so every holder of
                // profile.WebFips.FipsList sees the new layout.
                profile.WebFips.FipsList.Clear();
                profile.WebFips.FipsList.AddRange( currentTemplate.FipsList );
                ActivateFIPs();

                // The aircraft configuration remembers the applied layout, and configChanged marks
                // it for saving.
                if( this.currentConfig != null)
                    {
                    this.currentConfig.webGaugesTemplateGuid = this.currentTemplate.guid;
                    profile.configChanged = true;
                    }
                }
            }
        /// <summary>
        /// Tears down all gauges, then builds one for each definition in the profile list.
        /// Definitions whose gauge is not found are skipped. Each built gauge gets a wired control
        /// in the panel, images queued for the server and an activeFips entry. Ids restart at 0
        /// because CloseFIPs reset fipsId.
        /// </summary>
        private void ActivateFIPs()
            {
            this.CloseFIPs();
            foreach( DesktopFipDef _dfd in profile.WebFips.FipsList )
                {
                this.CreateWebFip( _dfd );
                if( _dfd.myWebFip != null )
                    {
                    _dfd.myWebFip.myControl = new WebFIPControl( _dfd, this.gaugeList );
                    _dfd.myWebFip.myControl.OnSelect += new WebFIPControl.ControlSelected( MyFipControl_OnSelect );
                    _dfd.myWebFip.myControl.OnDeSelect += new WebFIPControl.ControlDeSelected( MyFipControl_OnDeSelect );
                    _dfd.myWebFip.myControl.OnGaugeChange += new WebFIPControl.GaugeChange( MyFipControl_OnGaugeChange );
                    _dfd.myWebFip.myControl.OnMoveFullUp += new WebFIPControl.MoveFullUp( this.MyControl_OnMoveFullUp );
                    _dfd.myWebFip.myControl.OnMoveFullLeft += new WebFIPControl.MoveFullLeft( this.MyControl_OnMoveFullLeft );
                    _dfd.myWebFip.myControl.OnMoveFullDown += new WebFIPControl.MoveFullDown( this.MyControl_OnMoveFullDown );
                    _dfd.myWebFip.myControl.OnMoveFullRight += new WebFIPControl.MoveFullRight( this.MyControl_OnMoveFullRight );
                    _dfd.myWebFip.myControl.OnPrepareGauge += new WebFIPControl.PrepareGauge( MyFipControl_OnPrepareGauge );
                    fipsPanel.Children.Add( _dfd.myWebFip.myControl );
                    if( this.ajaxServer != null)
                        {
                        foreach( WebImageItem _wimg in _dfd.myWebFip.myImages)
                            this.ajaxServer._images.Enqueue( _wimg );
                        }
                    if( this.ajaxServer != null)
                        this.ajaxServer._forceRefresh.Enqueue( true );

                    this.activeFips.Add( _dfd.myWebFip.gaugeId, _dfd.myWebFip );
                    }
                }
            // One more refresh is queued even when no gauge was built.
            if( this.ajaxServer != null)
                this.ajaxServer._forceRefresh.Enqueue( true );
            }

        /// <summary>
        /// Finds the local IPv4 address by connecting a UDP socket to an outside host. A datagram
        /// connect sends nothing but makes the system choose the outgoing interface, whose address
        /// LocalEndPoint then gives. On failure the box keeps its old text.
        /// </summary>
        private void SetIpLabel()
            {
            string _ipAdd = null;
            try
                {
                using( System.Net.Sockets.Socket _sock = new System.Net.Sockets.Socket( System.Net.Sockets.AddressFamily.InterNetwork
                    , System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.IP ) )
                    {
                    _sock.Connect( "8.8.8.8", 65530 );
                    _ipAdd = ( _sock.LocalEndPoint as System.Net.IPEndPoint ).Address.ToString();
                    }
                }
            catch
                {
                }
            if( _ipAdd != null)
                this.tbIpAddr.Text = "http://" + _ipAdd + ":" + profile.WebFipPort + "/webfips";
            }

        /// <summary>
        /// Double-clicking passes the shown address to Process.Start.
        /// </summary>
        private void TbIpAddr_MouseDoubleClick( object sender, System.Windows.Input.MouseButtonEventArgs e )
            {
            System.Diagnostics.Process.Start( tbIpAddr.Text );
            }
        /// <summary>
        /// Each wheel event moves the column count by one, whatever the delta size, and keeps it
        /// between 1 and 25; the server is asked to refresh so browsers pick up the change.
        /// </summary>
        private void TbColumns_MouseWheel( object sender, System.Windows.Input.MouseWheelEventArgs e )
            {
            if( e.Delta > 0 && profile.WebFipColumns < 25)
                profile.WebFipColumns += 1;
            if( e.Delta < 0 && profile.WebFipColumns > 1)
                profile.WebFipColumns -= 1;
            tbColumns.Text = profile.WebFipColumns.ToString();

            if( this.ajaxServer != null)
                this.ajaxServer._forceRefresh.Enqueue( true );
            }

        /// <summary>
        /// For each active gauge still linked to its definition, the server is told to remove the
        /// id and the control is unhooked and taken from the panel; errors on one gauge are
        /// ignored. activeFips is then emptied and fipsId reset to 0, so numbering starts again.
        /// </summary>
        private void CloseFIPs()
            {
            foreach( WebFip _wfip in this.activeFips.Values )
                {
                if( _wfip != null && _wfip.myDefinition != null && _wfip.myDefinition.myWebFip != null )
                    {
                    try
                        {
                        if( this.ajaxServer != null)
                            this.ajaxServer._toRemove.Enqueue( _wfip.myDefinition.myWebFip.gaugeId );

                        if( _wfip.myDefinition.myWebFip.myControl != null)
                            {
                            _wfip.myDefinition.myWebFip.myControl.OnSelect -= new WebFIPControl.ControlSelected( MyFipControl_OnSelect );
                            _wfip.myDefinition.myWebFip.myControl.OnDeSelect -= new WebFIPControl.ControlDeSelected( MyFipControl_OnDeSelect );
                            _wfip.myDefinition.myWebFip.myControl.OnGaugeChange -= new WebFIPControl.GaugeChange( MyFipControl_OnGaugeChange );
                            _wfip.myDefinition.myWebFip.myControl.OnMoveFullUp -= new WebFIPControl.MoveFullUp( this.MyControl_OnMoveFullUp );
                            _wfip.myDefinition.myWebFip.myControl.OnMoveFullLeft -= new WebFIPControl.MoveFullLeft( this.MyControl_OnMoveFullLeft );
                            _wfip.myDefinition.myWebFip.myControl.OnMoveFullDown -= new WebFIPControl.MoveFullDown( this.MyControl_OnMoveFullDown );
                            _wfip.myDefinition.myWebFip.myControl.OnMoveFullRight -= new WebFIPControl.MoveFullRight( this.MyControl_OnMoveFullRight );
                            _wfip.myDefinition.myWebFip.myControl.OnPrepareGauge -= new WebFIPControl.PrepareGauge( MyFipControl_OnPrepareGauge );
                            fipsPanel.Children.Remove( _wfip.myDefinition.myWebFip.myControl );
                            }
                        }
                    catch
                        {
                        }
                    }
                }
            this.activeFips.Clear();
            fipsId = 0;
            }

        /// <summary>
        /// Each local variable key that SimVarCache still lacks is run again as script, the same
        /// call AddNumVariable uses to create it; keys of other kinds are skipped.
        /// </summary>
        private void RefreshLVars()
            {
            foreach( string _vr in this.variableList.Keys )
                {
                if( _vr.StartsWith( "(L:" ) )
                    {
                    if( !SimVarCache.LocalVariables.ContainsKey( _vr ) )
                        Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode( _vr );
                    }
                }
            }
        /// <summary>
        /// Rebuilds every gauge from the current profile list.
        /// </summary>
        private void bRefresh_Click( object sender, RoutedEventArgs e )
            {
            this.ActivateFIPs();
            }

        /// <summary>
        /// Moves a gauge left. Other gauges whose vertical span holds this gauge's top edge (yPos
        /// inside [y, y + ySize)) are checked, and the smallest left edge below the current x is
        /// taken. If none moves it, x becomes the smallest left edge of all other gauges.
        /// </summary>
        private void MyControl_OnMoveFullLeft( DesktopFipDef _args )
            {
            if( this.activeFips.Count > 0 && _args.myWebFip != null)
                {
                double _tryleft = 1000000;
                double _old = _args.xPos;
                foreach( WebFip _fip in this.activeFips.Values )
                    {
                    if( _fip.gaugeId != _args.myWebFip.gaugeId )
                        {
                        double _left = _fip.myDefinition.xPos;
                        if( _left < _tryleft )
                            _tryleft = _left;
                        if( _fip.myDefinition.yPos <= _args.yPos && ( _fip.myDefinition.yPos + _fip.myDefinition.ySize ) > _args.yPos )
                            {
                            if( _left < _args.xPos )
                                _args.xPos = _left;
                            }
                        }
                    }
                // Example: at x = 500, y = 100, with another gauge at x = 260, y = 0, ySize = 240,
                // the new x is 260; with no such gauge and others starting at 20, it is 20.
                if( _old == _args.xPos )
                    _args.xPos = _tryleft;
                _args.xPos = _args.xPos;
                }
            }

        /// <summary>
        /// Moves a gauge right: among gauges whose vertical span holds this top edge, the largest
        /// right edge beyond x is taken, otherwise the largest right edge of all others. A gauge at
        /// x = 0 beside one at x = 240 of width 240 moves to 480.
        /// </summary>
        private void MyControl_OnMoveFullRight( DesktopFipDef _args )
            {
            if( this.activeFips.Count > 0 && _args.myWebFip != null )
                {
                double _tryright = -1000000;
                double _old = _args.xPos;
                foreach( WebFip _fip in this.activeFips.Values )
                    {
                    if( _fip.gaugeId != _args.myWebFip.gaugeId )
                        {
                        double _right = _fip.myDefinition.xPos + _fip.myDefinition.xSize;
                        if( _right > _tryright )
                            _tryright = _right;
                        if( _fip.myDefinition.yPos <= _args.yPos && ( _fip.myDefinition.yPos + _fip.myDefinition.ySize ) > _args.yPos )
                            {
                            if( _right > _args.xPos )
                                _args.xPos = _right;
                            }
                        }
                    }
                if( _old == _args.xPos )
                    _args.xPos = _tryright;
                _args.xPos = _args.xPos;
                }
            }

        /// <summary>
        /// Moves a gauge up: gauges whose horizontal span holds this left edge (xPos inside [x, x +
        /// xSize)) are checked, and the smallest top edge above y is taken, otherwise the smallest
        /// top of all others.
        /// </summary>
        private void MyControl_OnMoveFullUp( DesktopFipDef _args )
            {
            if( this.activeFips.Count > 0 && _args.myWebFip != null)
                {
                double _trytop = 1000000;
                double _old = _args.yPos;
                foreach( WebFip _fip in this.activeFips.Values )
                    {
                    if( _fip.gaugeId != _args.myWebFip.gaugeId )
                        {
                        double _top = _fip.myDefinition.yPos;
                        if( _top < _trytop )
                            _trytop = _top;
                        if( _fip.myDefinition.xPos <= _args.xPos && ( _fip.myDefinition.xPos + _fip.myDefinition.xSize ) > _args.xPos )
                            {
                            if( _top < _args.yPos )
                                _args.yPos = _top;
                            }
                        }
                    }
                if( _old == _args.yPos )
                    _args.yPos = _trytop;
                _args.yPos = _args.yPos;
                }
            }
        /// <summary>
        /// Moves a gauge down: among gauges whose horizontal span holds this left edge, the largest
        /// bottom edge beyond y is taken, otherwise the largest bottom of all others. A gauge at y
        /// = 0 under one at y = 0 with ySize 240 goes to 240.
        /// </summary>
        private void MyControl_OnMoveFullDown( DesktopFipDef _args )
            {
            if( this.activeFips.Count > 0 && _args.myWebFip != null )
                {
                double _trybot = -1000000;
                double _old = _args.yPos;
                foreach( WebFip _fip in this.activeFips.Values )
                    {
                    if( _fip.gaugeId != _args.myWebFip.gaugeId )
                        {
                        double _bot = _fip.myDefinition.yPos + _fip.myDefinition.ySize;
                        if( _bot > _trybot )
                            _trybot = _bot;
                        if( _fip.myDefinition.xPos <= _args.xPos && ( _fip.myDefinition.xPos + _fip.myDefinition.xSize ) > _args.xPos )
                            {
                            if( _bot > _args.yPos )
                                _args.yPos = _bot;
                            }
                        }
                    }
                if( _old == _args.yPos )
                    _args.yPos = _trybot;
                _args.yPos = _args.yPos;
                }
            }

        /// <summary>
        /// Applies the current layout again, which rebuilds the gauges, and then rebuilds them once
        /// more through bRefresh_Click; without a current layout nothing happens.
        /// </summary>
        private void bReloadLayout_Click( object sender, RoutedEventArgs e )
            {
            if( this.currentTemplate != null )
                {
                this.Cw_OnApplyLayout( this.currentTemplate.guid );
                this.bRefresh_Click( null, null );
                }
            }
        }
    }
