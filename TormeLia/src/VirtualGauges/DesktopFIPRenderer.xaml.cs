/*
 * Renders one named gauge into a hidden window and feeds it simulator values, live or offline.
 * After a fixed number of display updates it saves the drawn canvas into a local variable and
 * closes itself. On load it finds the gauge definition whose Name matches. It then parses the
 * gauge scripts, registering each simulator variable it finds into tagged VAL_DATA or STR_DATA
 * definitions. A data timer requests those definitions, the main aircraft data and optional
 * facility and traffic lists; the SimConnect callbacks, pumped through a window-message hook, copy
 * the replies into the shared sus struct and facilities lists. A display timer passes that shared
 * state to the hidden DesktopFIP, and AppIsStopping, set when saving or on failure, makes the next
 * data tick close this window.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Xml.Serialization;

using Microsoft.FlightSimulator.SimConnect;
using TormeLia.VirtualGauges;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.Scripting;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Interaction logic for DesktopFipRenderer.xaml
    /// </summary>
    public partial class DesktopFIPRenderer : Window
    {
        /// <summary>
        /// User message id handed to the SimConnect constructor; the simulator posts it to this
        /// window's handle, and HandleSimConnectEvents only pumps SimConnect when it sees this id.
        /// </summary>
        const int WM_USER_SIMCONNECT = 15049;

        /// <summary>
        /// Request ids passed with each SimConnect request; replies carry the same value back in
        /// dwRequestID, which is how simconnect_OnRecvSimobjectData and the by-type handler tell
        /// the replies apart.
        /// </summary>
        public enum DATA_REQUESTS
        {
            NO_REQUEST = 0,
            USER_DATA_LOOP_MAIN,
            USER_DATA_LOOP_VAL,
            USER_DATA_LOOP_STR,
            REQUEST_FACILITIES,
            REQUEST_TRAFFIC
        }

        /// <summary>
        /// Data-definition ids. MAIN_DATA and AI_DATA get fixed field lists in initDataRequest,
        /// while VAL_DATA and STR_DATA are built at runtime from the variables found in the gauge
        /// scripts.
        /// </summary>
        public enum DEFINITIONS
        {
            MAIN_DATA = 0,
            VAL_DATA,
            STR_DATA,
            AI_DATA
        }

        /// <summary>
        /// Native window handle, filled in Loaded only on the online path; it is needed both to
        /// create the SimConnect session and to hook its messages.
        /// </summary>
        private nint handle = 0;
        private HwndSource? handleSource;
        private SimConnectWrapper? Sim;

        /// <summary>
        /// Shared snapshot of simulator values: the SimConnect callbacks write into it and
        /// DisplayTimer_Tick passes it to the DesktopFIP for drawing.
        /// </summary>
        private GaugeHelper.variableDataStruct sus;

        /// <summary>
        /// Each tag counts the fields added so far to VAL_DATA or STR_DATA and is the tag the next
        /// field will get. A value of 0 means nothing is registered, so the tagged request for that
        /// definition is skipped.
        /// </summary>
        private uint varValTag = 0;
        private uint varStrTag = 0;

        /// <summary>
        /// Interval in milliseconds for both timers, so each timer fires at most about 18 times per
        /// second.
        /// </summary>
        private readonly int defaultRate = 55;
        private readonly DispatcherTimer dataTimer;
        private readonly DispatcherTimer displayTimer;

        /// <summary>
        /// Maps the full variable text, e.g. "(A:PLANE ALTITUDE, feet)", to the tag it was
        /// registered with; stringList does the same for string-typed variables in STR_DATA.
        /// </summary>
        private Dictionary<string, uint> variableList = new Dictionary<string, uint>();
        private Dictionary<string, uint> stringList = new Dictionary<string, uint>();

        /// <summary>
        /// Set when the gauge has been saved, when the simulator quits, or when a data reply fails;
        /// the next DataTimer_Tick then stops both timers and closes the window.
        /// </summary>
        private bool AppIsStopping = false;
        private bool simpaused = false;
        /// <summary>
        /// Tells HandleSimConnectEvents to dispose the connection on the next message it sees
        /// instead of processing it.
        /// </summary>
        private bool shutdownSimConnect = false;
        private int sendIdCounter = 0;

        private Definitions profile = Definitions.Instance;
        private bool offlineMode = false;

        /// <summary>
        /// Counts data ticks so that string variables are fetched only on one tick in eleven.
        /// </summary>
        private int stringVarsUpdate = 0;

        private SimFacilitiesList facilities;
        private FlightSimGauge gau;
        private string gauName;

        private ImageManager myImgManager;

        /// <summary>
        /// The hidden gauge window being rendered; it is null before CreateDesktopFip and again
        /// after the save, which stops DisplayTimer_Tick from doing any more work.
        /// </summary>
        private DesktopFIP? toSave = null;
        private string varName = "";
        /// <summary>
        /// Number of display updates done so far; the save happens on the twentieth.
        /// </summary>
        private int saveCounter = 0;

        public DesktopFIPRenderer(string gauName, string varName, bool offlineMode)
        {
            // Topmost follows the global BringToFront setting even though the window is hidden
            // once loaded.
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            this.Loaded += DesktopFipRenderer_Loaded;
            this.Closing += DesktopFipRenderer_Closing;

            // The timers are only configured here and are started later, once the gauge and its
            // hidden window exist, so no tick runs before toSave and facilities are set.
            displayTimer = new DispatcherTimer();
            displayTimer.Interval = new TimeSpan(0, 0, 0, 0, defaultRate);
            displayTimer.Tick += DisplayTimer_Tick;

            dataTimer = new DispatcherTimer();
            dataTimer.Interval = new TimeSpan(0, 0, 0, 0, defaultRate);
            dataTimer.Tick += DataTimer_Tick;

            this.offlineMode = offlineMode;

            this.gauName = gauName;
            this.varName = varName;

            // The array sizes cap how many tagged values can be copied back.
            // simconnect_OnRecvSimobjectData copies varValTag and varStrTag entries into these
            // arrays, so those counts must stay within 600 and 25.
            sus.vals.vals = new GaugeHelper.SingleValVar[600];
            sus.strs.strs = new GaugeHelper.SingleStrVar[25];

            myImgManager = new ImageManager();
        }

        /// <summary>
        /// The attribute lets the catch blocks below see corrupted-state exceptions thrown from the
        /// native SimConnect layer, so such a fault inside the hook is swallowed instead of ending
        /// the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private nint HandleSimConnectEvents(nint hWnd, int message, nint wParam, nint lParam, ref bool isHandled)
        {
            // Disposal is routed through the hook so it happens on the next window message, on the
            // window thread. Such a message is not processed further and isHandled is left as WPF
            // passed it.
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
                // Any other message is left unhandled for WPF unless it is the SimConnect message.
                // ReceiveMessage then raises the OnRecv* handlers registered in initDataRequest
                // synchronously on this thread.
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
            // The return value is always zero, as WPF expects from a hook that does not produce a
            // message result.
            return IntPtr.Zero;
        }

        private void DataTimer_Tick(object? sender, EventArgs e)
        {
            try
            {
                // A stop request from the display timer, a failed reply or a simulator quit is
                // acted on here. Both timers are stopped before Close so that no tick runs during
                // or after Closing.
                if (AppIsStopping)
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    this.Close();
                    return;
                }

                // Sim is null before connecting and after a quit or dispose, so a tick does
                // nothing in those states.
                if (Sim == null) return;
                var nowTicks = DateTime.Now.Ticks;

                if (!simpaused)
                {

                    // Runs before the requests so that any L: variable added to variableList since
                    // the last tick is asked for through the script handler.
                    RefreshLVars();

                    if (Sim is SimConnectWrapper)
                    {
                        // The main aircraft data is requested once per tick rather than
                        // periodically, so the request rate follows the timer and stops when the
                        // timer stops.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_MAIN, DEFINITIONS.MAIN_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        if (varValTag > 0)
                        {
                            // TAGGED makes SimConnect return only the tagged fields of VAL_DATA,
                            // each with its tag id, which matches the id/value pairs read back
                            // into sus.vals.
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_VAL, DEFINITIONS.VAL_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                        }
                        stringVarsUpdate++;
                        // The counter goes 1 to 11 and resets on the eleventh tick. With 55 ms
                        // ticks the strings are refreshed roughly every 605 ms.
                        if (stringVarsUpdate > 10)
                        {
                            stringVarsUpdate = 0;
                            if (varStrTag > 0)
                            {
                                Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_STR, DEFINITIONS.STR_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                            }
                        }

                        LVarValue show;
                        // Each facility or traffic request is driven by an L: variable cached in
                        // SimVarCache. The request is only sent while that variable is exactly
                        // 1.0, and each request is paired with a CleanList call on the matching
                        // facilities collection.
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowApts)", out show) && show.dVal == 1.0d)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.apts);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowVors)", out show) && show.dVal == 1.0d)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.VOR, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.vors);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowNdbs)", out show) && show.dVal == 1.0d)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.NDB, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.ndbs);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowWaypoints)", out show) && show.dVal == 1.0d)
                        {
                            Sim.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.WAYPOINT, DATA_REQUESTS.REQUEST_FACILITIES);
                            facilities.CleanList(facilities.wpts);
                        }
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AaoMfdShowTcas)", out show) && show.dVal == 1.0d)
                        {
                            // Requests AI_DATA for every aircraft object within the given range
                            // argument. Replies arrive one object at a time in
                            // Simconnect_OnRecSimobjectDataBytype.
                            Sim.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_TRAFFIC, DEFINITIONS.AI_DATA, Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                            facilities.CleanList(facilities.acft);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void DisplayTimer_Tick(object? sender, EventArgs e)
        {
            try
            {
                // Each tick redraws the hidden gauge from the latest sus, variable maps and
                // facilities. The render target is IMAGE_REQUESTER.DESKTOP_FIP, the same requester
                // whose images are registered in PrepareGauge and cleared on close.
                if (toSave != null)
                {
                    saveCounter++;
                    toSave.UpdateWPF(sus, variableList, stringList, facilities, IMAGE_REQUESTER.DESKTOP_FIP);
                    // Invoking an empty delegate at Background priority blocks until the
                    // dispatcher has run all queued work of higher priority, such as layout and
                    // rendering, so the canvas reflects this update before any save.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                    // saveCounter reaches 20 on the twentieth tick, about 1.1 s after the timers
                    // start at 55 ms, giving the data requests time to return values before the
                    // canvas is stored.
                    if (saveCounter > 19)
                    {
                        // The canvas goes into the L: variable named by the varName constructor
                        // argument. AppIsStopping then makes the next data tick close this
                        // renderer window as well.
                        toSave.SaveCanvasToLVar(varName);
                        toSave.shutdown = true;
                        toSave.Close();
                        toSave = null;
                        AppIsStopping = true;
                    }
                }
            }
            catch
            {
            }
        }

        private void DesktopFipRenderer_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Timers stop first so no tick touches Sim while it is being disposed.
            dataTimer.Stop();
            displayTimer.Stop();

            // The flag is set even when Sim is disposed directly below; any later hook call then
            // only clears the flag and finds Sim already null.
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

            // Releases the images that PrepareGauge registered under this requester.
            myImgManager.ClearImages(IMAGE_REQUESTER.DESKTOP_FIP);
        }

        private void DesktopFipRenderer_Loaded(object sender, RoutedEventArgs e)
        {
            // The renderer window is never shown to the user; it only hosts the SimConnect message
            // hook and the timers.
            this.Visibility = Visibility.Hidden;

            facilities = new SimFacilitiesList();

            List<FlightSimGauge> allGauges = new List<FlightSimGauge>();
            // Bundled gauges come first and get the bundle's base folder for resolving relative
            // paths; user gauges keep whatever baseFolder they already have.
            if (profile.melbetraGauges != null && profile.melbetraGauges != null && profile.melbetraGauges.config != null && profile.melbetraGauges.config.GaugeList != null)
            {
                foreach (var gg in profile.melbetraGauges.config.GaugeList)
                {
                    gg.baseFolder = profile.melbetraGauges.baseFolder;
                    allGauges.Add(gg);
                }
            }
            if (profile.userGauges != null && profile.userGauges != null && profile.userGauges.config != null && profile.userGauges.config.GaugeList != null)
            {
                foreach (var gg in profile.userGauges.config.GaugeList)
                {
                    allGauges.Add(gg);
                }
            }

            // Each candidate file is deserialized in turn and the search stops at the first whose
            // definition Name equals gauName. Unreadable or invalid files are skipped silently.
            foreach (var ff in allGauges)
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(GaugeDefinition));
                    FileInfo? autoFile = null;
                    // A RootFolder of "Relative" resolves File against baseFolder; any other value
                    // treats File as a full path.
                    if (ff.RootFolder.Equals("Relative"))
                    {
                        autoFile = new FileInfo(Path.Combine(ff.baseFolder, ff.File));
                    }
                    else
                    {
                        autoFile = new FileInfo(ff.File);
                    }

                    if (autoFile != null && autoFile.Exists)
                    {
                        using (StreamReader reader = new StreamReader(autoFile.FullName))
                        {
                            try
                            {
                                ff.gaugeDef = (GaugeDefinition)serializer.Deserialize(reader);
                                if (ff.gaugeDef.Name.Equals(this.gauName))
                                {
                                    // A clone is kept so later changes to gau, such as macro
                                    // expansion and script flattening, do not touch the shared
                                    // profile entry.
                                    this.gau = ff.Clone();
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // No matching or readable gauge means nothing can be rendered, so the window closes at
            // once.
            if (this.gau == null)
            {
                this.Close();
                return;
            }

            simpaused = false;

            // Offline mode skips the window hook and SimConnect events entirely. It only prepares
            // the gauge through the offline wrapper, then starts the timers.
            if (offlineMode)
            {
                Sim = new SimConnectWrapperOffline();

                this.PrepareGauges();

                DesktopFipDef fip = new DesktopFipDef();
                fip.xPos = 0;
                fip.yPos = 0;
                // Default 240x240 size, replaced by the background image size when the gauge
                // defines one.
                fip.xSize = 240;
                fip.ySize = 240;
                if (gau.gaugeDef.background != null)
                {
                    fip.xSize = gau.gaugeDef.background.Width;
                    fip.ySize = gau.gaugeDef.background.Height;
                }
                CreateDesktopFip(fip);

                dataTimer.Start();
                displayTimer.Start();

                return;
            }

            // The handle exists only after the window is loaded. The hook must be added before the
            // SimConnect session is opened so that no SimConnect message is missed.
            this.handle = new WindowInteropHelper(this).Handle;
            this.handleSource = HwndSource.FromHwnd(this.handle);

            this.handleSource.AddHook(new HwndSourceHook(HandleSimConnectEvents));

            SimConnect simconnect;
            try
            {
                // Creating the session throws COMException when no simulator accepts the
                // connection, and the renderer then closes itself.
                simconnect = new SimConnect("DesktopFipRenderer", this.handle, WM_USER_SIMCONNECT, null, 0);
            }
            catch (COMException)
            {
                this.Close();
                return;
            }

            Sim = new SimConnectWrapper(simconnect);
            // Setup continues in initDataRequest, which registers the handlers and definitions and
            // then starts the timers.
            this.initDataRequest();
        }

        private void xPlaneDataTimer_Tick(object? sender, EventArgs e)
        {
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CreateDesktopFip(DesktopFipDef def)
        {
            // The gauge window is created and shown hidden, so WPF lays out and renders its canvas
            // for saving without it appearing. def.myFip links the definition back to the window.
            toSave = new DesktopFIP(0, def, gau, myImgManager);
            toSave.OldLeft = def.xPos;
            toSave.OldTop = def.yPos;
            toSave.Left = def.xPos;
            toSave.Top = def.yPos;
            toSave.Width = def.xSize;
            toSave.Height = def.ySize;
            toSave.Visibility = Visibility.Hidden;
            toSave.Show();
            def.myFip = toSave;
        }

        /// <summary>
        /// Clamps val to [-limit, limit] when limit is non-zero, then maps it to a uint. Positive
        /// values round to the nearest integer. Negative values are stored as 0xFFFFFFFF plus
        /// (rounded value + 1), capped at 0xFFFFFFFF. For example, val -3 gives 0xFFFFFFFF - 2 =
        /// 0xFFFFFFFD, and val -0.4 rounds to 0, becomes 1, is capped to 0 and gives 0xFFFFFFFF.
        /// </summary>
        private uint EncodeDouble(double val, int limit)
        {
            if (limit != 0)
            {
                if (val > limit) val = limit;
                if (val < -limit) val = -limit;
            }
            if (val >= 0) return Convert.ToUInt32(val);
            else
            {
                int val2 = Convert.ToInt32(val) + 1;
                if (val2 > 0) val2 = 0;
                return Convert.ToUInt32(0xFFFFFFFFL + val2);
            }
        }

        /// <summary>
        /// Field order and sizes must match the AI_DATA definitions added in initDataRequest: one
        /// INT64, seven FLOAT64 values and a 64-character string. Pack = 1 keeps the managed layout
        /// byte-for-byte with the data SimConnect returns.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct aiDataStruct
        {
            public Int64 isUserSim;
            public double latitude;
            public double longitude;
            public double altitude;
            public double altAGL;
            public double heading;
            public double ias;
            public double vs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string atcId;
        }

        private void initDataRequest()
        {
            try
            {
                // Handlers are attached before any request is sent so the first replies are not
                // lost. OnRecvSimobjectData is attached last, after the timers start.
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);
                Sim.Connect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(this.Simconnect_OnRecvAirportList);
                Sim.Connect.OnRecvVorList += new SimConnect.RecvVorListEventHandler(this.Simconnect_OnRecvVorList);
                Sim.Connect.OnRecvNdbList += new SimConnect.RecvNdbListEventHandler(this.Simconnect_OnRecvNdbList);
                Sim.Connect.OnRecvWaypointList += new SimConnect.RecvWaypointListEventHandler(this.Simconnect_OnRecvWaypointList);
                Sim.Connect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(Simconnect_OnRecSimobjectDataBytype);

                // The MAIN_DATA fields are added in the field order that
                // GaugeHelper.mainDataStruct must follow, ending with the next waypoint id as a
                // 32-character string.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "GPS WP NEXT ID", null, SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: register it with the simconnect managed wrapper marshaller
                // if you skip this step, you will only receive a uint in the .dwData field.
                Sim.Connect.RegisterDataDefineStruct<GaugeHelper.mainDataStruct>(DEFINITIONS.MAIN_DATA);

                // Distance and angle units are requested explicitly here, so altAGL is in feet
                // when the traffic handler applies its 100 threshold.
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

                // VAL_DATA and STR_DATA have no fields yet. PrepareGauges adds them from the gauge
                // scripts, and the registered structs decide how tagged replies are marshalled.
                Sim.RegisterDataDefineStruct<GaugeHelper.varValDataStruct>(DEFINITIONS.VAL_DATA);
                Sim.RegisterDataDefineStruct<GaugeHelper.varStrDataStruct>(DEFINITIONS.STR_DATA);



                // The gauge is prepared only after the definitions exist, because parsing its
                // scripts adds fields to VAL_DATA and STR_DATA through Sim.
                this.PrepareGauges();


                DesktopFipDef fip = new DesktopFipDef();
                fip.xPos = 0;
                fip.yPos = 0;
                fip.xSize = 240;
                fip.ySize = 240;
                if (gau.gaugeDef.background != null)
                {
                    fip.xSize = gau.gaugeDef.background.Width;
                    fip.ySize = gau.gaugeDef.background.Height;
                }
                CreateDesktopFip(fip);

                dataTimer.Start();
                displayTimer.Start();

                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch (COMException Ex)
            {
                // Any COM failure during setup is only written to the console. In that case the
                // timers may not start, and the window then stays hidden and open.
                Console.WriteLine(Ex.Message);
            }
        }

        private void Simconnect_OnRecSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            try
            {
                // Only replies to the traffic request are handled; object id 0 is skipped, and so
                // are any object flagged as a user aircraft or at 100 feet or less above ground.
                if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_TRAFFIC)
                {
                    uint id = data.dwObjectID;
                    if (id != 0) //not user aircraft
                    {
                        aiDataStruct acft = (aiDataStruct)data.dwData[0];
                        if (acft.isUserSim == 0 && acft.altAGL > 100)
                        {
                            SimAircraft ac;
                            // Aircraft are keyed by their SimConnect object id as a string. A
                            // known id has its position and motion updated, while a new one is
                            // created with its ATC id, or an empty string when it has none, and
                            // its initial location.
                            if (facilities.acft.TryGetValue(id.ToString(), out ac))
                            {
                                ac.Update(acft.latitude, acft.longitude, acft.altitude, acft.altAGL, acft.heading, acft.ias, acft.vs);
                            }
                            else
                            {
                                ac = new SimAircraft();
                                ac.icao = (acft.atcId != null ? acft.atcId : "");
                                ac.loc = new GeoLocation(acft.latitude, acft.longitude, acft.altitude);
                                ac.Update();
                                facilities.acft.Add(id.ToString(), ac);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed reply for one aircraft is logged with its stack trace and does not stop
                // later replies.
                profile.logIt("Ex: " + ex.StackTrace);
            }
        }

        private void Simconnect_OnRecvWaypointList(SimConnect sender, SIMCONNECT_RECV_WAYPOINT_LIST data)
        {
            // Waypoints are keyed by ident. A repeated ident only calls Update() on the stored
            // entry, so its location stays as first received. The NDB, VOR and airport handlers
            // below follow the same rule for their own lists.
            foreach (SIMCONNECT_DATA_FACILITY_WAYPOINT f in data.rgData)
            {
                SimFacility apt;
                string icao = "";

                icao = f.Ident;

                if (facilities.wpts.TryGetValue(icao, out apt))
                {
                    apt.Update();
                }
                else
                {
                    SimFacility ap = new SimFacility();
                    ap.icao = icao;
                    ap.loc = new GeoLocation(f.Latitude, f.Longitude, f.Altitude);
                    ap.Update();
                    facilities.wpts.Add(icao, ap);
                }
            }
        }

        private void Simconnect_OnRecvNdbList(SimConnect sender, SIMCONNECT_RECV_NDB_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_NDB f in data.rgData)
            {
                SimFacility apt;
                string icao = "";

                icao = f.Ident;

                if (facilities.ndbs.TryGetValue(icao, out apt))
                {
                    apt.Update();
                }
                else
                {
                    SimFacility ap = new SimFacility();
                    ap.icao = icao;
                    ap.loc = new GeoLocation(f.Latitude, f.Longitude, f.Altitude);
                    ap.Update();
                    facilities.ndbs.Add(icao, ap);
                }
            }
        }

        private void Simconnect_OnRecvVorList(SimConnect sender, SIMCONNECT_RECV_VOR_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_VOR f in data.rgData)
            {
                SimFacility apt;
                string icao = "";

                icao = f.Ident;

                if (facilities.vors.TryGetValue(icao, out apt))
                {
                    apt.Update();
                }
                else
                {
                    SimFacility ap = new SimFacility();
                    ap.icao = icao;
                    ap.loc = new GeoLocation(f.Latitude, f.Longitude, f.Altitude);
                    ap.Update();
                    facilities.vors.Add(icao, ap);
                }
            }
        }

        private void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_AIRPORT f in data.rgData)
            {

                SimFacility apt;
                string icao = "";

                icao = f.Ident;

                if (facilities.apts.TryGetValue(icao, out apt))
                {
                    apt.Update();
                }
                else
                {
                    SimFacility ap = new SimFacility();
                    ap.icao = icao;
                    ap.loc = new GeoLocation(f.Latitude, f.Longitude, f.Altitude);
                    ap.Update();
                    facilities.apts.Add(icao, ap);
                }
            }
        }

        /// <summary>
        /// Clearing both definitions and resetting the tags means fields are registered again from
        /// tag 0. Tag and field index then stay aligned with the sus arrays filled in
        /// simconnect_OnRecvSimobjectData.
        /// </summary>
        private void PrepareGauges()
        {
            Sim.ClearDataDefinition(DEFINITIONS.VAL_DATA);
            Sim.ClearDataDefinition(DEFINITIONS.STR_DATA);
            this.varStrTag = 0;
            this.varValTag = 0;
            this.PrepareGauge();
        }

        public void PrepareGauge()
        {

            // The gauge XML is read from disk again, so gau.gaugeDef is a fresh copy before images
            // are registered and scripts are rewritten.
            FileInfo auto = null;
            if (gau.RootFolder.Equals("Relative"))
            {
                auto = new FileInfo(System.IO.Path.Combine(gau.baseFolder, gau.File));
            }
            else
            {
                auto = new FileInfo(gau.File);

            }
            if (auto != null && auto.Exists)
            {
                using (StreamReader reader = new StreamReader(auto.FullName))
                {
                    try
                    {
                        XmlSerializer serializer2 = new XmlSerializer(typeof(GaugeDefinition));
                        gau.gaugeDef = (GaugeDefinition)serializer2.Deserialize(reader);
                    }
                    catch
                    {
                    }

                }
                if (gau.gaugeDef != null)
                {
                    if (gau.gaugeDef.background != null)
                    {
                        // Images are looked up in a "1024" subfolder beside the gauge file and
                        // registered under the gauge's Name. Mask images are registered only when
                        // their file exists there.
                        string thumbFile1024 = System.IO.Path.Combine(auto.Directory.FullName, "1024");
                        thumbFile1024 = System.IO.Path.Combine(thumbFile1024, gau.gaugeDef.background.Name);
                        this.myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, thumbFile1024, gau.gaugeDef.Name, gau.gaugeDef.background);
                    }

                    foreach (Element el in gau.gaugeDef.elements)
                    {
                        if (el.Image != null)
                        {
                            string thumbFile1024 = System.IO.Path.Combine(auto.Directory.FullName, "1024");
                            thumbFile1024 = System.IO.Path.Combine(thumbFile1024, el.Image.Name);
                            this.myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, thumbFile1024, gau.gaugeDef.Name, el);
                        }
                        if (el.MaskImage != null)
                        {
                            string thumbFile1024 = System.IO.Path.Combine(auto.Directory.FullName, "1024");
                            thumbFile1024 = System.IO.Path.Combine(thumbFile1024, el.MaskImage.Name);
                            if (File.Exists(thumbFile1024))
                            {
                                this.myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, thumbFile1024, gau.gaugeDef.Name, el.MaskImage);
                            }
                        }
                    }
                }
            }

            // Runs even when the file is missing or fails to deserialize; gaugeDef then keeps
            // whatever value it had before.
            this.PrepareGaugeAssets();
        }

        public void PrepareGaugeAssets()
        {
            if (gau.gaugeDef != null)
            {
                // Macros are expanded by serializing the whole definition to XML and replacing
                // each "@" + Name with the macro text as a plain substring, in list order. The XML
                // is deserialized back only if at least one replacement happened.
                if (gau.gaugeDef.macros != null && gau.gaugeDef.macros.Count > 0)
                {
                    string fullGaugeDef = XmlTools.XmlSerialize<GaugeDefinition>(gau.gaugeDef);
                    bool replaced = false;
                    foreach (Macro m in gau.gaugeDef.macros)
                    {
                        if (fullGaugeDef.Contains("@" + m.Name))
                        {
                            replaced = true;
                            fullGaugeDef = fullGaugeDef.Replace("@" + m.Name, m.Text);
                        }
                    }
                    if (replaced)
                    {
                        gau.gaugeDef = XmlTools.XmlDeserialize<GaugeDefinition>(fullGaugeDef);
                    }
                }
                if (gau.gaugeDef.initialize != null)
                {
                    // Line breaks are flattened so each script is one line: CR is removed and LF
                    // becomes a space, e.g. "1\r\n2" becomes "1 2". The fire counters are reset so
                    // the scripts start from their first run.
                    gau.gaugeDef.initialize.firestart = 0;
                    gau.gaugeDef.initialize.Script = gau.gaugeDef.initialize.Script.Replace("\r", "").Replace("\n", " ");
                    Value val = new Value();
                    val.RPN = gau.gaugeDef.initialize.Script;
                    this.ParseNumVariables(val);
                }
                if (gau.gaugeDef.updates != null)
                {
                    foreach (Update u in gau.gaugeDef.updates)
                    {
                        u.Script = u.Script.Replace("\r", "").Replace("\n", " ");
                        u.firestart = 0;
                        u.firenext = 0;
                        u.firecount = 0;
                        Value val = new Value();
                        val.RPN = u.Script;
                        this.ParseNumVariables(val);
                    }
                }
                if (gau.gaugeDef.redirect != null && gau.gaugeDef.redirect.urlScript != null)
                {
                    this.ParseStringVariables(gau.gaugeDef.redirect.urlScript);
                }
                // Visible and SizeScale hold raw RPN text, so each is wrapped in a new Value
                // before parsing; the resulting variablesInRPN list lives on that Value.
                if (gau.gaugeDef.Visible != null)
                {
                    gau.gaugeDef.Visible.Value = new Value();
                    gau.gaugeDef.Visible.Value.RPN = gau.gaugeDef.Visible.RPN;
                    this.ParseNumVariables(gau.gaugeDef.Visible.Value);
                }
                foreach (Element el in gau.gaugeDef.elements)
                {
                    // Text and input values are scanned for both string and numeric variables. The
                    // alignment scripts are likewise scanned both ways, since they may read either
                    // kind.
                    if (el.GaugeText != null)
                    {
                        this.ParseStringVariables(el.GaugeText.Value);
                        this.ParseNumVariables(el.GaugeText.FontHeightScript);
                        this.ParseNumVariables(el.GaugeText.FontColorScript);
                        this.ParseNumVariables(el.GaugeText.HorizontalAlignScript);
                        this.ParseNumVariables(el.GaugeText.VerticalAlignScript);
                        this.ParseStringVariables(el.GaugeText.HorizontalAlignScript);
                        this.ParseStringVariables(el.GaugeText.VerticalAlignScript);
                    }
                    if (el.Input != null)
                    {
                        this.ParseStringVariables(el.Input.Value);
                        this.ParseNumVariables(el.Input.FontHeightScript);
                        this.ParseNumVariables(el.Input.FontColorScript);
                    }
                    if (el.Shift != null)
                    {
                        this.ParseNumVariables(el.Shift.Value);
                    }
                    if (el.ShiftB != null)
                    {
                        this.ParseNumVariables(el.ShiftB.Value);
                    }
                    if (el.Roll != null)
                    {
                        this.ParseNumVariables(el.Roll.Value);
                    }
                    if (el.Rotate != null)
                    {
                        this.ParseNumVariables(el.Rotate.Value);
                    }
                    if (el.GaugeText != null)
                    {
                        this.ParseNumVariables(el.GaugeText.Value);
                    }
                    if (el.Visible != null)
                    {
                        el.Visible.Value = new Value();
                        el.Visible.Value.RPN = el.Visible.RPN;
                        this.ParseNumVariables(el.Visible.Value);
                    }
                    if (el.SizeScale != null)
                    {
                        el.SizeScaleValue = new Value();
                        el.SizeScaleValue.RPN = el.SizeScale;
                        this.ParseNumVariables(el.SizeScaleValue);
                    }
                }
            }
        }

        /// <summary>
        /// Scans the script once for each known variable prefix in Definitions.varGetHeaders.
        /// </summary>
        private void ParseNumVariables(Value val)
        {
            if (val != null)
            {
                foreach (string s in Definitions.varGetHeaders)
                {
                    this.AddNumVariable(val, s);
                }
            }
        }

        private void AddNumVariable(Value val, string varHeader)
        {
            if (val != null && val.RPN != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                // Each match runs from the prefix up to the next ")". For "(A:PLANE ALTITUDE,
                // feet) 100 +" the match is "(A:PLANE ALTITUDE, feet)", which splits at the comma
                // into the name "PLANE ALTITUDE" and the units "feet".
                int index = val.RPN.IndexOf(varHeader);
                while (index >= 0)
                {
                    int index2 = val.RPN.IndexOf(")", index);
                    string s = val.RPN.Substring(index, index2 - index + 1);
                    // A:, P: and E: variables need exactly one comma. Non-string units become a
                    // FLOAT64 field in VAL_DATA tagged with the current varValTag, which then
                    // increments; string units are left to AddStringVariable.
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] varbits = s.Split(new char[] { ',' });
                        if (varbits.Length == 2)
                        {
                            if (!this.variableList.ContainsKey(s))
                            {
                                string varname = varbits[0].Substring(3).Trim();
                                string varunits = (varbits[1].Substring(0, varbits[1].Length - 1)).Trim();
                                if (!varunits.ToLower().Contains("string"))
                                {
                                    Sim.AddToDataDefinition(DEFINITIONS.VAL_DATA, varname, varunits, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, this.varValTag);
                                    this.variableList.Add(s, this.varValTag);
                                    this.varValTag++;
                                }
                            }
                            // Every matched variable is recorded once in variablesInRPN, even when
                            // it was already registered for another script.
                            if (!val.variablesInRPN.Contains(s))
                            {
                                val.variablesInRPN.Add(s);
                            }
                        }
                    }
                    else
                    {
                        // Other prefixes are not added to a SimConnect definition. The first
                        // sighting runs the text through the script handler and records it in
                        // variableList with the current tag, without advancing the tag.
                        if (!this.variableList.ContainsKey(s))
                        {
                            ScriptHandler.Instance.ExecuteRemoteScriptCode(s);
                            this.variableList.Add(s, this.varValTag);
                        }
                        if (!val.variablesInRPN.Contains(s))
                        {
                            val.variablesInRPN.Add(s);
                        }
                    }
                    // The search continues from the closing parenthesis, so every occurrence in
                    // the script is visited.
                    index = val.RPN.IndexOf(varHeader, index2);
                }
            }
        }

        private void ParseStringVariables(Value val)
        {
            if (val != null)
            {
                foreach (string s in Definitions.varGetHeaders)
                {
                    this.AddStringVariable(val, s);
                }
            }
        }

        /// <summary>
        /// Mirrors AddNumVariable but only acts on string-typed variables. A:, P: and E: variables
        /// with units containing "string" become STRING256 fields in STR_DATA.
        /// </summary>
        private void AddStringVariable(Value val, string varHeader)
        {
            if (val != null && val.RPN != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                int index = val.RPN.IndexOf(varHeader);
                while (index >= 0)
                {
                    int index2 = val.RPN.IndexOf(")", index);
                    string s = val.RPN.Substring(index, index2 - index + 1);
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] varbits = s.Split(new char[] { ',' });
                        if (varbits.Length == 2)
                        {
                            if (!this.variableList.ContainsKey(s))
                            {
                                string varname = varbits[0].Substring(3).Trim();
                                string varunits = (varbits[1].Substring(0, varbits[1].Length - 1)).Trim();
                                if (varunits.ToLower().Contains("string"))
                                {
                                    // The stringList check keeps a variable from getting a second
                                    // STR_DATA field. sendIdCounter only numbers the startup log
                                    // lines.
                                    if (!stringList.ContainsKey(s))
                                    {
                                        profile.StartupLog("GetStrVar: " + varname + ", " + varunits + " - " + (sendIdCounter++).ToString());
                                        Sim.AddToDataDefinition(DEFINITIONS.STR_DATA, varname, null, SIMCONNECT_DATATYPE.STRING256, 0.0f, this.varStrTag);
                                        this.stringList.Add(s, this.varStrTag);
                                        this.varStrTag++;
                                    }
                                }
                            }
                            if (!val.variablesInRPN.Contains(s))
                            {
                                val.variablesInRPN.Add(s);
                            }
                        }
                    }
                    else if (varHeader.Equals("(L:") && s.Contains(", String"))
                    {
                        if (!SimVarCache.LocalVariables.ContainsKey(s))
                        {
                            SimVarCache.LocalVariables.Add(s, new LVarValue(""));
                        }
                        if (!val.variablesInRPN.Contains(s))
                        {
                            val.variablesInRPN.Add(s);
                        }
                    }
                    index = val.RPN.IndexOf(varHeader, index2);
                }
            }
        }

        void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {

        }

        void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
        }

        /// <summary>
        /// SimConnect errors are only logged, with the send id that caused them.
        /// </summary>
        void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            profile.logIt("Exception received: " + data.dwException.ToString() + " from send id " + data.dwSendID.ToString());
        }

        void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            // Replies that arrive after a stop has been requested are ignored.
            if (AppIsStopping)
            {
                return;
            }
            try
            {
                DATA_REQUESTS rid = (DATA_REQUESTS)data.dwRequestID;
                switch (rid)
                {
                    case DATA_REQUESTS.USER_DATA_LOOP_MAIN:
                        // Only the fields that DisplayTimer_Tick draws from are copied into sus,
                        // and a null waypoint id becomes an empty string.
                        GaugeHelper.mainDataStruct sim = (GaugeHelper.mainDataStruct)data.dwData[0];
                        this.sus.maSus.latitude = sim.latitude;
                        this.sus.maSus.longitude = sim.longitude;
                        this.sus.maSus.altitude = sim.altitude;
                        this.sus.maSus.altAGL = sim.altAGL;
                        this.sus.maSus.heading = sim.heading;
                        this.sus.maSus.ias = sim.ias;
                        this.sus.maSus.currWp = sim.currWp ?? "";
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_VAL:
                        GaugeHelper.varValDataStruct var = (GaugeHelper.varValDataStruct)data.dwData[0];
                        // Copies exactly varValTag entries, one per registered VAL_DATA field.
                        // STR_DATA is copied the same way with varStrTag, and null strings become
                        // empty.
                        for (int i=0;i<this.varValTag;i++)
                        {
                            this.sus.vals.vals[i].id = var.vals[i].id;
                            this.sus.vals.vals[i].value = var.vals[i].value;
                        }
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_STR:
                        GaugeHelper.varStrDataStruct var2 = (GaugeHelper.varStrDataStruct)data.dwData[0];
                        for (int i = 0; i < this.varStrTag; i++)
                        {
                            this.sus.strs.strs[i].id = var2.strs[i].id;
                            this.sus.strs.strs[i].str = var2.strs[i].str ?? "";
                        }
                        break;

                    default:
                        return;
                }
            }
            catch
            {
                // A failed reply, for instance one that does not match the registered struct,
                // stops the renderer on the next data tick.
                AppIsStopping = true;
            }
        }

        void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
        }

        /// The case where the user closes FlightSim
        void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // Clearing Sim makes the data timer return early at once; AppIsStopping then closes
            // the window on the next tick.
            Sim = null;
            AppIsStopping = true;
        }

        /// <summary>
        /// Runs the text of each L: entry in variableList through the script handler while it is
        /// missing from both SimVarCache lookups; once cached it is no longer sent.
        /// </summary>
        private void RefreshLVars()
        {
            foreach (string s in variableList.Keys)
            {
                if (s.StartsWith("(L:"))
                {
                    if (!SimVarCache.LocalVariables.ContainsKey(s) && !SimVarCache.SimulatorVariablesByName.ContainsKey(s))
                    {
                        ScriptHandler.Instance.ExecuteRemoteScriptCode(s);
                    }
                }
            }
        }
    }
}
