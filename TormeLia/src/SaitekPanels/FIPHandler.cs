/*
 * Runs a hidden one-pixel Windows Forms window that draws gauge pages on connected DirectOutput
 * devices and sends their button presses to the simulator through SimConnect. Loading reads the
 * gauge definition files and the saved per-device state, registers gauge images, enumerates
 * devices, opens a SimConnect session (or an offline wrapper when a config name is given), and
 * collects every simulation variable and event the gauges reference. Two UI-thread timers then run
 * the loop. The data timer requests simulation data, which arrives through the window procedure
 * into the shared struct sus. The display timer renders each device's current page from sus.
 * Callbacks reach the loop only through the concurrent stop, page-change and refresh-rate queues,
 * and closing writes device state back to XML.
 */
using DirectOutputCSharpWrapper;
using TormeLia.SaitekPanels.DirectOutputAPI;
using TormeLia.SaitekPanels.XmlConfiguration;
using TormeLia.Scripting;
using TormeLia.VirtualGauges;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels
{
#pragma warning disable CS0618

    /// <summary>
    /// The form exists to give SimConnect a window handle; SimConnect posts WM_USER_SIMCONNECT to
    /// it, and DefWndProc turns each such message into a ReceiveMessage call.
    /// </summary>
    public class FIPHandler : Form
    {
        /// <summary>
        /// Compared with each enumerated device's type in OnEnumerateDevice; only devices with this
        /// type get a FipDevice entry.
        /// </summary>
        public static readonly Guid FipGuid = new Guid("3e083cd8-6a37-4a58-80a8-3d6a2c07513e");
        /// <summary>
        /// Both callbacks are kept in fields so the delegates stay referenced while the native
        /// library can call them; a delegate passed only as a temporary could be garbage collected.
        /// </summary>
        private DirectOutputCSharpWrapper.DirectOutput.PageCallback OnPageChanged;
        private DirectOutputCSharpWrapper.DirectOutput.SoftButtonCallback OnButtonPress;

        /// <summary>
        /// Holds a requested data rate in hertz. The data tick turns a non-zero value into an
        /// interval of 1000 / value milliseconds (20 gives 50 ms) and drops zero.
        /// </summary>
        public readonly ConcurrentQueue<int> _refreshRateRequest = new ConcurrentQueue<int>();
        /// <summary>
        /// Any item here makes the next tick of either timer stop both timers and close the form;
        /// the bool value is ignored.
        /// </summary>
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();
        /// <summary>
        /// Filled by PageHandler and applied by the display tick, which takes one entry per tick.
        /// </summary>
        public readonly ConcurrentQueue<PageChange> _pageChange = new ConcurrentQueue<PageChange>();
        /// <summary>
        /// Custom message id handed to the SimConnect constructor; DefWndProc matches incoming
        /// messages against it.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 0x3475;

        /// <summary>
        /// PAUSE is the id of the subscribed Pause system event. PrepareGauges assigns K events ids
        /// counting up from FIP_BUTTON_EVENTS_BASE.
        /// </summary>
        public enum EVENTS
        {
            PAUSE,
            FIP_BUTTON_EVENTS_BASE = 100,
            FIP_BUTTON_EVENTS_END = 199,
        }

        /// <summary>
        /// Bit values: buttons 1 to 6 use bits 5 to 10, and the two rotary directions of each knob
        /// use bits 1 to 4.
        /// </summary>
        private enum FIPButtons
        {
            NO_BUTTON = 0,
            BUTTON_1 = 32,
            BUTTON_2 = 64,
            BUTTON_3 = 128,
            BUTTON_4 = 256,
            BUTTON_5 = 512,
            BUTTON_6 = 1024,
            ROT_1_LEFT = 16,
            ROT_1_RIGHT = 8,
            ROT_2_LEFT = 4,
            ROT_2_RIGHT = 2,
        }

        public enum NOTIFICATION_GROUPS
        {
            EVENTS_GROUP
        }

        /// <summary>
        /// Null until Load runs and set back to null when the simulator quits; in offline mode it
        /// holds the offline wrapper.
        /// </summary>
        private SimConnectWrapper Sim;

        /// <summary>
        /// These ids come back as dwRequestID in received data and choose which field of sus is
        /// filled.
        /// </summary>
        public enum DATA_REQUESTS
        {
            NO_REQUEST = 0,
            USER_DATA_LOOP_MAIN = 1,
            USER_DATA_LOOP_VAL,
            USER_DATA_LOOP_STR,
        }

        /// <summary>
        /// MAIN_DATA is a fixed list built in initDataRequest; VAL_DATA and STR_DATA grow by one
        /// datum per new variable found by AddNumVariable and AddStringVariable.
        /// </summary>
        public enum DEFINITIONS
        {
            MAIN_DATA,
            VAL_DATA,
            STR_DATA
        }

        private DirectOutputCSharpWrapper.DirectOutput directOutput;

        /// <summary>
        /// Keyed by the native device handle from DirectOutput, which the page and button callbacks
        /// pass back. The dictionary is created only when at least one gauge file was read.
        /// </summary>
        Dictionary<IntPtr, FipDevice> devices;
        private const int PixelWidth = 4;
        private const PixelFormat PiFo = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
        /// <summary>
        /// Maps a K event name to the client event id from PrepareGauges; ButtonHandler treats
        /// names missing here as possible scripts.
        /// </summary>
        Dictionary<string, EVENTS> eventList = new Dictionary<string, EVENTS>();
        /// <summary>
        /// Maps a whole variable token such as "(A:AIRSPEED INDICATED, knots)" to its datum tag in
        /// VAL_DATA. Tokens with other headers store the counter's current value without taking a
        /// new tag.
        /// </summary>
        Dictionary<string, uint> variableList = new Dictionary<string, uint>();
        /// <summary>
        /// Maps string-typed A, P or E tokens to their datum tag in STR_DATA.
        /// </summary>
        Dictionary<string, uint> stringList = new Dictionary<string, uint>();
        List<FlightSimGauge> gaugeList = new List<FlightSimGauge>();
        /// <summary>
        /// One buffer is reused for every device and frame; GetScreen overwrites it before each
        /// SetImage call.
        /// </summary>
        byte[] displayBuffer = new byte[320 * 240 * 3];       // 320*240, 24 bit color
        Definitions profile = Definitions.Instance;
        string stateFile;
        /// <summary>
        /// Holds the latest reply to each of the three requests. OnRecvSimobjectData writes it and
        /// the display tick passes it to GetPage.
        /// </summary>
        GaugeHelper.variableDataStruct sus = new GaugeHelper.variableDataStruct();
        /// <summary>
        /// Next free tag in VAL_DATA, which is also the count of numeric datums; after three
        /// numeric variables the tags are 0, 1 and 2 and this is 3. Zero means the VAL request is
        /// never sent.
        /// </summary>
        uint varValTag = 0;
        /// <summary>
        /// Same counter for STR_DATA; zero suppresses the STR request.
        /// </summary>
        uint varStrTag = 0;
        System.Windows.Forms.Timer dataTimer;
        System.Windows.Forms.Timer displayTimer;
        /// <summary>
        /// Set once shutdown starts; DefWndProc and the data handler then return at once.
        /// </summary>
        bool AppIsStopping = false;
        /// <summary>
        /// Follows the Pause system event; while it is true no data is requested and local
        /// variables are not refreshed.
        /// </summary>
        bool simpaused = false;
        /// <summary>
        /// Counts unpaused data ticks; RefreshLVars runs on every 201st, which is about ten seconds
        /// at a 50 ms interval.
        /// </summary>
        int refreshLvars = 0;
        SaiFlightFip fipState;
        /// <summary>
        /// Set when a request batch goes out and cleared by the batch's last reply, so at most one
        /// batch is outstanding.
        /// </summary>
        bool sclock = false;
        /// <summary>
        /// Counts ticks while sclock is set. On the fourth such tick sclock is cleared, so a lost
        /// reply delays the next batch by at most four ticks.
        /// </summary>
        int scblock = 0;
        /// <summary>
        /// True whenever a config name is passed; SimConnect is then never opened and no data is
        /// requested.
        /// </summary>
        bool offlineMode = false;
        ImageManager myImgManager;

        /// <summary>
        /// Only whether configName is null matters here. The timers are built but not started; Load
        /// starts them once gauges are found.
        /// </summary>
        public FIPHandler(string configName)
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.Width = 1;
            this.Height = 1;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Load += new EventHandler(FIPHandler_Load);
            this.FormClosing += new FormClosingEventHandler(FIPHandler_FormClosing);
            this.myImgManager = new ImageManager();
            displayTimer = new System.Windows.Forms.Timer();
            displayTimer.Interval = 100;
            displayTimer.Tick += new EventHandler(DisplayTimer_Tick);
            dataTimer = new System.Windows.Forms.Timer();
            // For example, a profile rate of 10 Hz gives a 100 ms data interval.
            dataTimer.Interval = 1000 / profile.SimConnectRefreshRateHz;
            dataTimer.Tick += new EventHandler(DataTimer_Tick);
            // These delegates are registered on each device in OnEnumerateDevice.
            this.OnPageChanged = new DirectOutputCSharpWrapper.DirectOutput.PageCallback(this.PageHandler);
            this.OnButtonPress = new DirectOutputCSharpWrapper.DirectOutput.SoftButtonCallback(this.ButtonHandler);

            if (configName != null)
            {
                offlineMode = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread: it handles a pending stop, applies at most one page change,
        /// renders every device and then retunes its own interval to the time the work took.
        /// </summary>
        private void DisplayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                long beforeData = DateTime.Now.Ticks;

                // Checked first so that no device is drawn once closing has begun.
                if (_stop.TryDequeue(out _))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    this.Close();
                    return;
                }

                if (_pageChange.TryDequeue(out PageChange pageChange))
                {
                    // A deactivation stores page -1. An unknown device handle throws here, and the
                    // outer catch then skips this whole tick.
                    devices[pageChange.device].currentPage = pageChange.page;
                    // Clearing ledsOn lets the LED block below run again for the new page.
                    devices[pageChange.device].ledsOn = false;
                }

                foreach (FipDevice dev in devices.Values)
                {
                    try
                    {
                        // A null result leaves that device's screen unchanged for this tick; an
                        // exception on one device is caught so the others still draw.
                        Bitmap res = dev.GetPage(sus, variableList, stringList);

                        if (res != null)
                        {
                            // The bitmap is converted into the shared buffer and sent as image
                            // index 0 of the device's current page.
                            GetScreen(res, displayBuffer);
                            directOutput.SetImage(dev.devPtr, dev.currentPage, 0, displayBuffer);

                            // Each LED block flips ledsOn, so it runs once per page change instead
                            // of every tick.
                            if (dev.ledState == 0 && !dev.ledsOn)
                            {
                                try
                                {
                                    // LEDs are numbered from 1, one for each button of the current
                                    // gauge; three buttons give LEDs 1, 2 and 3.
                                    int but = 1;
                                    foreach (var b in dev.CurrentGauge.buttons)
                                    {
                                        directOutput.SetLed(dev.devPtr, dev.currentPage, but++, 1);
                                    }
                                    dev.ledsOn = true;
                                }
                                catch { }
                            }
                            // Runs when ledState is 1 and the LEDs are marked on, and marks them
                            // off afterward.
                            if (dev.ledState == 1 && dev.ledsOn)
                            {
                                try
                                {
                                    int but = 1;
                                    foreach (var b in dev.CurrentGauge.buttons)
                                    {
                                        directOutput.SetLed(dev.devPtr, dev.currentPage, but++, 1);
                                    }
                                    dev.ledsOn = false;
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }
                // Measures only this tick's own work, from the stop check to the last device.
                TimeSpan datTs = new TimeSpan(DateTime.Now.Ticks - beforeData);

                // The interval follows the measured time, with a 100 ms floor and a 10 ms dead
                // band. Work of 40 ms with an interval of 250 sets 100. Work of 150 ms with an
                // interval of 300 sets 150.
                if (datTs.TotalMilliseconds < 100 || datTs.TotalMilliseconds < displayTimer.Interval && Math.Abs(datTs.TotalMilliseconds - displayTimer.Interval) > 10)
                {
                    int tms = datTs.TotalMilliseconds < 100 ? 100 : Convert.ToInt32(datTs.TotalMilliseconds);
                    // Skipping an equal value avoids restarting the timer for no change, for
                    // example work under 100 ms while the interval is already 100.
                    if (tms != displayTimer.Interval)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = tms;
                        displayTimer.Start();
                    }
                }
                else
                {
                    // Work slower than the interval moves it up; 180 ms of work with an interval
                    // of 100 sets 180.
                    if (datTs.TotalMilliseconds > 100 && Math.Abs(datTs.TotalMilliseconds - displayTimer.Interval) > 10)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = Convert.ToInt32(datTs.TotalMilliseconds);
                        displayTimer.Start();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Also checks AppIsStopping, because the display tick may already have begun closing.
        /// </summary>
        private void DataTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (AppIsStopping || _stop.TryDequeue(out _))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    this.Close();
                    return;
                }

                // While paused no requests are sent and sclock and scblock keep their values, but
                // refresh-rate requests below still apply.
                if (!simpaused)
                {
                    refreshLvars++;
                    if (refreshLvars > 200)
                    {
                        refreshLvars = 0;
                        RefreshLVars();
                    }

                    // Each batch requests MAIN_DATA, and VAL_DATA or STR_DATA only when they hold
                    // at least one datum. The period is ONCE, so every tick that sends issues
                    // fresh one-shot requests. TAGGED returns the datums by the tags given in
                    // AddToDataDefinition.
                    if (!sclock)
                    {
                        if (!offlineMode)
                        {
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_MAIN, DEFINITIONS.MAIN_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                            if (varValTag > 0)
                            {
                                Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_VAL, DEFINITIONS.VAL_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                            }
                            if (varStrTag > 0)
                            {
                                Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP_STR, DEFINITIONS.STR_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                            }
                        }
                        // Set in offline mode too, where no replies come, so there the lock is
                        // released only by the scblock counter.
                        sclock = true;
                    }
                    else
                    {
                        scblock++;
                        // Trace: the send tick sets sclock; the next four ticks raise scblock to
                        // 1, 2, 3 and 4; the fourth clears it; the fifth sends again.
                        if (scblock > 3)
                        {
                            scblock = 0;
                            sclock = false;
                        }
                    }
                }

                // Takes at most one rate request per tick.
                if (_refreshRateRequest.TryDequeue(out int value))
                {
                    if (value != 0)
                    {
                        dataTimer.Stop();
                        // Integer division: a request of 3 Hz gives 333 ms.
                        dataTimer.Interval = 1000 / value;
                        dataTimer.Start();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// State is collected from the devices before they are disposed. SimConnect is released
        /// next and DirectOutput last, each inside its own catch, so a failure in one still lets
        /// the later steps run.
        /// </summary>
        private void FIPHandler_FormClosing(object sender, FormClosingEventArgs e)
        {
            displayTimer.Stop();
            dataTimer.Stop();

            if (fipState != null && devices != null)
            {
                // The list is rebuilt from the devices found in this session, so saved entries for
                // devices that were not enumerated are dropped.
                fipState.fiplist.Clear();
                foreach (var device in devices.Values)
                {
                    FipState fs = new FipState();
                    fs.Serial = device.serial;
                    // "None" is saved when a device has no current gauge.
                    fs.Name = device.CurrentGauge != null ? device.CurrentGauge.File : "None";
                    fs.LedState = device.ledState;
                    fipState.fiplist.Add(fs);
                    device.Dispose();
                }
            }
            // stateFile is set only when the profile had a gauge section, which is also when
            // fipState was created.
            if (stateFile != null)
            {
                XmlSerializer xs = new XmlSerializer(typeof(SaiFlightFip));
                StreamWriter sw = new StreamWriter(stateFile);
                xs.Serialize(sw, fipState);
                sw.Close();
            }

            if (Sim != null)
            {
                try
                {
                    Sim.Dispose();
                }
                catch { }
            }
            try
            {
                if (directOutput != null)
                {
                    directOutput.Deinitialize();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order matters: gaugeList and fipState must be filled before Enumerate, because
        /// OnEnumerateDevice reads both. Sim must exist before PrepareGauges, which maps events and
        /// adds data definitions through it.
        /// </summary>
        private void FIPHandler_Load(object sender, EventArgs e)
        {
            // Start it out minimized while we look for saitek devices
            WindowState = FormWindowState.Minimized;
            sclock = false;
            try
            {
                bool foundSaitekDevices = false;
                if (profile.saitekGauges != null)
                {
                    if (profile.saitekGauges != null && profile.saitekGauges.config != null && profile.saitekGauges.config.GaugeList != null)
                    {
                        foreach (FlightSimGauge fsg in profile.saitekGauges.config.GaugeList)
                        {
                            // Copied so that gauges with a "Relative" root folder resolve against
                            // the profile's base folder.
                            fsg.baseFolder = profile.saitekGauges.baseFolder;
                            gaugeList.Add(fsg);
                        }
                    }
                    stateFile = Path.Combine(profile.saitekConfigPath, "SaiFlightFip.xml");
                    if (File.Exists(stateFile))
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(SaiFlightFip));
                        using (StreamReader sr = new StreamReader(stateFile))
                        {
                            fipState = (SaiFlightFip)xs.Deserialize(sr);
                        }
                    }
                    // A missing state file, or one with no list, gives an empty list that
                    // getFipState can search.
                    if (fipState == null || fipState.fiplist == null)
                    {
                        fipState = new SaiFlightFip();
                        fipState.fiplist = new List<FipState>();
                    }
                }
                foreach (FlightSimGauge fsg in gaugeList)
                {
                    XmlSerializer ser = new XmlSerializer(typeof(GaugeDefinition));
                    FileInfo fi = null;
                    // "Relative" joins the file name to the base folder; any other root folder
                    // takes File as the path.
                    if (fsg.RootFolder.Equals("Relative"))
                    {
                        fi = new FileInfo(Path.Combine(fsg.baseFolder, fsg.File));
                    }
                    else
                    {
                        fi = new FileInfo(fsg.File);
                    }
                    if (fi != null && fi.Exists)
                    {
                        using (StreamReader sr = new StreamReader(fi.FullName))
                        {
                            fsg.gaugeDef = (GaugeDefinition)ser.Deserialize(sr);
                            if (fsg.gaugeDef.background != null)
                            {
                                // Images are looked up in a "1024" subfolder beside the definition
                                // file. Background and element images are registered
                                // unconditionally; mask images only when the file exists.
                                String path = Path.Combine(fi.Directory.FullName, "1024");
                                path = Path.Combine(path, fsg.gaugeDef.background.Name);
                                myImgManager.RegisterImage(IMAGE_REQUESTER.HARDWARE_FIP, path, fsg.gaugeDef.Name, fsg.gaugeDef.background);
                            }
                            foreach (Element element in fsg.gaugeDef.elements)
                            {
                                if (element.Image != null)
                                {
                                    String path = Path.Combine(fi.Directory.FullName, "1024");
                                    path = Path.Combine(path, element.Image.Name);
                                    myImgManager.RegisterImage(IMAGE_REQUESTER.HARDWARE_FIP, path, fsg.gaugeDef.Name, element);
                                }
                                if (element.MaskImage != null)
                                {
                                    String path = Path.Combine(fi.Directory.FullName, "1024");
                                    path = Path.Combine(path, element.MaskImage.Name);
                                    if (File.Exists(path))
                                    {
                                        myImgManager.RegisterImage(IMAGE_REQUESTER.HARDWARE_FIP, path, fsg.gaugeDef.Name, element.MaskImage);
                                    }
                                }
                            }
                            // Set as soon as any gauge definition file is read; it does not depend
                            // on any device being present.
                            foundSaitekDevices = true;
                        }
                    }
                }
                if (foundSaitekDevices)
                {
                    // DirectOutput is initialized only when a gauge is present. devices must exist
                    // before Enumerate, which calls OnEnumerateDevice once per attached device.
                    directOutput = new DirectOutputCSharpWrapper.DirectOutput("DirectOutput.dll");
                    directOutput.Initialize("LLAO");
                    devices = new Dictionary<IntPtr, FipDevice>();
                    directOutput.Enumerate(new DirectOutputCSharpWrapper.DirectOutput.EnumerateCallback(this.OnEnumerateDevice));

                    simpaused = false;
                    if (offlineMode)
                    {
                        Sim = new SimConnectWrapperOffline();
                    }
                    else
                    {
                        // SimConnect posts WM_USER_SIMCONNECT to this form's Handle whenever data
                        // is waiting.
                        var pConnect = new SimConnect("LaaoFipHandler", Handle, WM_USER_SIMCONNECT, null, 0);
                        Sim = new SimConnectWrapper(pConnect);
                        // Definitions and handlers are set up only in online mode. PrepareGauges
                        // runs in both modes and calls the offline wrapper the same way.
                        initDataRequest();
                    }
                    PrepareGauges();
                    dataTimer.Start();
                    displayTimer.Start();
                }
                else
                {
                    // With no gauge files the form closes without starting either timer.
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure during load is logged and the form closes.
                profile.logIt("Error in FipHandler Load: " + ex.Message);
                Close();
            }
        }

        /// <summary>
        /// Pages are added one per gauge, indexed from 0. With no saved state the first page gets
        /// flag 1. With saved state only the gauge whose File equals the saved name gets 1 and
        /// becomes currentPage. For gauges A, B and C with B saved, the flags are 0, 1, 0 and
        /// currentPage is 1. If no gauge matches, every page gets 0.
        /// </summary>
        private void OnEnumerateDevice(System.IntPtr device, System.IntPtr context)
        {
            if (directOutput.GetDeviceType(device).Equals(FipGuid))
            {
                string serial = directOutput.GetDeviceSerial(device);
                FipDevice dev = new FipDevice(serial, device, myImgManager);
                directOutput.RegisterPageCallback(device, OnPageChanged);
                directOutput.RegisterSoftButtonCallback(device, OnButtonPress);
                int x = 0;
                int page = 1;
                FipState fst = this.getFipState(serial);
                if (fst != null)
                {
                    page = 0;
                    dev.ledState = fst.LedState;
                    dev.fontSize = fst.fontSize;
                }
                // A saved or default font size of 0 becomes 10.
                if (dev.fontSize == 0) dev.fontSize = 10;
                dev.AddGaugeList(gaugeList);

                foreach (var g in dev.GaugeList)
                {
                    if (fst != null && fst.Name.Equals(g.File))
                    {
                        page = 1;
                        dev.currentPage = x;
                    }
                    // The third argument is 1 only for the page meant to be shown first; page is
                    // reset to 0 right after, so at most one page is marked.
                    directOutput.AddPage(device, x++, page);
                    if (page == 1)
                    {
                        page = 0;
                    }
                }
                devices.Add(device, dev);
            }
        }

        /// <summary>
        /// Linear search by serial; returns the first match, or null when the serial was never
        /// saved.
        /// </summary>
        private FipState getFipState(string serial)
        {
            foreach (var s in fipState.fiplist)
            {
                if (s.Serial.Equals(serial))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Button value 0 is ignored. A mapped K event is sent with data 0 when the press reports
        /// wasActive, and with 1 otherwise. An unmapped name runs as a remote script with argument
        /// 1 if the profile knows it as a script; otherwise nothing happens. Every exception is
        /// swallowed.
        /// </summary>
        private void ButtonHandler(IntPtr device, uint button, IntPtr context)
        {
            try
            {
                if (button > 0)
                {
                    ButtonPress buttonPress = devices[device].GetButtonPress(button);
                    if (buttonPress.evtStr != null && eventList.TryGetValue(buttonPress.evtStr, out EVENTS thisEvent))
                    {
                        if (buttonPress.wasActive)
                        {
                            Sim.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, thisEvent, 0, NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                        else
                        {
                            Sim.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, thisEvent, 1, NOTIFICATION_GROUPS.EVENTS_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }
                    else
                    {
                        if (buttonPress.evtStr != null && profile.IsScript(buttonPress.evtStr))
                        {
                            ScriptHandler.Instance.ExecuteRemoteScript(buttonPress.evtStr, 1);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only enqueues the change so that the display tick applies it; deactivation is sent as
        /// page -1. Because the tick takes one entry, a deactivation and an activation queued
        /// together need two ticks.
        /// </summary>
        private void PageHandler(IntPtr device, int page, bool activated, IntPtr context)
        {
            if (activated)
            {
                PageChange pc = new PageChange();
                pc.device = device;
                pc.page = page;
                this._pageChange.Enqueue(pc);
            }
            else
            {
                PageChange pc = new PageChange();
                pc.device = device;
                pc.page = -1;
                this._pageChange.Enqueue(pc);
            }
        }

        /// <summary>
        /// Converts a 32bpp ARGB bitmap into 24-bit pixels with the rows stored bottom-up. Image
        /// row 0 lands at offset (Height - 1) * Width * 3; for 320x240 that is 239 * 960 = 229440.
        /// Each pixel copies its first three bytes in memory order (blue, green, red for this
        /// format) and drops alpha. The target must hold Width * Height * 3 bytes; a 320x240 bitmap
        /// fills the 230400-byte buffer exactly.
        /// </summary>
        private void GetScreen(Bitmap image, byte[] displayBuffer)
        {
            // Locking in Format32bppArgb makes the four-bytes-per-pixel indexing hold whatever the
            // bitmap's own format is.
            BitmapData bitmapData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int imagePointer = bitmapData.Height - 1;

                // The stride can include padding past Width * 4, so the whole stride is copied per
                // row and only the pixel bytes are read.
                byte[] buffer = new byte[bitmapData.Stride];

                for (int row = 0; row < bitmapData.Height; row++)
                {
                    int cell = 0;
                    int pixel = imagePointer * (bitmapData.Width * 3);
                    Marshal.Copy(bitmapData.Scan0 + row * bitmapData.Stride, buffer, 0, bitmapData.Stride);

                    for (int col = 0; col < bitmapData.Width; col++)
                    {
                        displayBuffer[pixel + cell++] = buffer[col * 4];
                        displayBuffer[pixel + cell++] = buffer[col * 4 + 1];
                        displayBuffer[pixel + cell++] = buffer[col * 4 + 2];
                    }
                    imagePointer--;
                }
            }
            finally
            {
                // Unlocks in finally so that a failed copy does not leave the bitmap locked.
                image.UnlockBits(bitmapData);
            }
        }

        /// <summary>
        /// SimConnect fills a registered struct in the order of the AddToDataDefinition calls, so
        /// mainDataStruct's fields must follow these seven datums in order and type. VAL_DATA and
        /// STR_DATA are registered here while still empty; PrepareGauges adds their datums later
        /// through the Sim wrapper. A failure partway is swallowed and leaves the remaining steps
        /// undone.
        /// </summary>
        private void initDataRequest()
        {
            try
            {
                //The following are SimConnect initialization items
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "PLANE HEADING DEGREES TRUE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.MAIN_DATA, "GPS WP NEXT ID", null, SIMCONNECT_DATATYPE.STRING32, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.RegisterDataDefineStruct<GaugeHelper.mainDataStruct>(DEFINITIONS.MAIN_DATA);
                Sim.RegisterDataDefineStruct<GaugeHelper.varValDataStruct>(DEFINITIONS.VAL_DATA);
                Sim.RegisterDataDefineStruct<GaugeHelper.varStrDataStruct>(DEFINITIONS.STR_DATA);
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);
                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch { }
        }

        /// <summary>
        /// Event IDs start at FIP_BUTTON_EVENTS_BASE and rise by one for each distinct K event,
        /// across all gauges. Names that are not K events are not put in eventList, so they run
        /// as scripts.
        /// </summary>
        private void PrepareGauges()
        {
            // Counters restart at zero; the first K event found gets id 100
            // (FIP_BUTTON_EVENTS_BASE) and the next gets 101.
            varStrTag = 0;
            varValTag = 0;
            EVENTS eventCode = EVENTS.FIP_BUTTON_EVENTS_BASE;

            foreach (FlightSimGauge fsg in gaugeList)
            {
                if (fsg.buttons != null)
                {
                    foreach (FlightSimGaugeButton fsgb in fsg.buttons)
                    {
                        try
                        {
                            // Blank names are skipped, and a name already in eventList keeps its
                            // first id, so a name shared by several gauges is mapped once.
                            if (fsgb.Event != null && fsgb.Event.Trim().Length > 0 && !eventList.ContainsKey(fsgb.Event))
                            {
                                if (GaugeHelper.isKEvent(fsgb.Event))
                                {
                                    eventList.Add(fsgb.Event, eventCode);
                                    Sim.MapClientEventToSimEvent(eventCode, fsgb.Event);
                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, eventCode, false);
                                    eventCode++;
                                }
                            }
                        }
                        catch { }
                    }
                }

                if (fsg.gaugeDef != null)
                {
                    // Macros expand by text: the definition is serialized to XML, every "@Name" is
                    // replaced by the macro's text, and the result is deserialized. Macros are
                    // applied in list order over the whole text, so an expansion that contains
                    // "@Other" is expanded too if Other comes later.
                    if (fsg.gaugeDef.macros.Count > 0)
                    {
                        string gauge = XmlTools.XmlSerialize(fsg.gaugeDef);
                        foreach (Macro macro in fsg.gaugeDef.macros)
                        {
                            string m = "@" + macro.Name;
                            if (gauge.Contains(m))
                            {
                                gauge = gauge.Replace(m, macro.Text);
                            }
                        }
                        fsg.gaugeDef = XmlTools.XmlDeserialize<GaugeDefinition>(gauge);
                    }
                    if (fsg.gaugeDef.initialize != null)
                    {
                        // Line breaks become spaces, so scripts are one line before the variable
                        // scan; the firing counters restart at zero.
                        fsg.gaugeDef.initialize.firestart = 0;
                        fsg.gaugeDef.initialize.Script = fsg.gaugeDef.initialize.Script.Replace("\r", "").Replace("\n", " ");
                        Value v = new Value();
                        v.RPN = fsg.gaugeDef.initialize.Script;
                        ParseNumVariables(v);
                    }
                    if (fsg.gaugeDef.updates != null)
                    {
                        foreach (Update update in fsg.gaugeDef.updates)
                        {
                            update.Script = update.Script.Replace("\r", "").Replace("\n", " ");
                            update.firestart = 0;
                            update.firenext = 0;
                            update.firecount = 0;
                            Value v = new Value();
                            v.RPN = update.Script;
                            ParseNumVariables(v);
                        }
                    }
                    // A fresh Value is built from the RPN text each time, so the variable scan
                    // starts from an empty list.
                    if (fsg.gaugeDef.Visible != null)
                    {
                        fsg.gaugeDef.Visible.Value = new Value();
                        fsg.gaugeDef.Visible.Value.RPN = fsg.gaugeDef.Visible.RPN;
                        ParseNumVariables(fsg.gaugeDef.Visible.Value);
                    }
                    if (fsg.gaugeDef.mouses != null)
                    {
                        foreach (Mouse mouse in fsg.gaugeDef.mouses)
                        {
                            if (mouse.areas != null)
                            {
                                foreach (Area area in mouse.areas)
                                {
                                    // Click events are searched only in areas nested one level
                                    // inside a mouse area.
                                    if (area.areas != null)
                                    {
                                        foreach (Area lArea in area.areas)
                                        {
                                            try
                                            {
                                                if (lArea.Click != null && lArea.Click.Event != null &&
                                                    lArea.Click.Event.Trim().Length > 0 && !eventList.ContainsKey(lArea.Click.Event))
                                                {
                                                    if (GaugeHelper.isKEvent(lArea.Click.Event))
                                                    {
                                                        eventList.Add(lArea.Click.Event, eventCode);
                                                        Sim.MapClientEventToSimEvent(eventCode, lArea.Click.Event);
                                                        Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENTS_GROUP, eventCode, false);
                                                        eventCode++;
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (Element element in fsg.gaugeDef.elements)
                    {
                        // Text values and the alignment scripts are scanned twice: the string pass
                        // registers string-typed variables, and the numeric pass registers the
                        // rest.
                        if (element.GaugeText != null)
                        {
                            ParseStringVariables(element.GaugeText.Value);
                            ParseNumVariables(element.GaugeText.FontHeightScript);
                            ParseNumVariables(element.GaugeText.FontColorScript);
                            ParseNumVariables(element.GaugeText.HorizontalAlignScript);
                            ParseNumVariables(element.GaugeText.VerticalAlignScript);
                            ParseStringVariables(element.GaugeText.HorizontalAlignScript);
                            ParseStringVariables(element.GaugeText.VerticalAlignScript);
                        }
                        if (element.Shift != null)
                        {
                            ParseNumVariables(element.Shift.Value);
                        }
                        if (element.Rotate != null)
                        {
                            ParseNumVariables(element.Rotate.Value);
                        }
                        if (element.GaugeText != null)
                        {
                            // The numeric pass over the text value comes after the string pass
                            // above; a string-unit A variable is skipped here but its token is
                            // still recorded in variablesInRPN.
                            ParseNumVariables(element.GaugeText.Value);
                        }
                        if (element.Visible != null)
                        {
                            element.Visible.Value = new Value();
                            element.Visible.Value.RPN = element.Visible.RPN;
                            ParseNumVariables(element.Visible.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the token scan once for each header in Definitions.varGetHeaders; a null value is
        /// ignored.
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

        /// <summary>
        /// For each occurrence of the header it takes the text up to the next ")", for example
        /// "(A:AIRSPEED INDICATED, knots)". The header must always be followed by ")", and RPN must
        /// not be null. The search resumes from that ")".
        /// </summary>
        private void AddNumVariable(Value val, string varHeader)
        {
            if (val != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                int n = val.RPN.IndexOf(varHeader);
                while (n >= 0)
                {
                    int nx = val.RPN.IndexOf(")", n);
                    string varID = val.RPN.Substring(n, nx - n + 1);
                    // A, P and E tokens need exactly one comma. The name is the text after the
                    // three-character header ("AIRSPEED INDICATED") and the unit is the rest
                    // without its ")" ("knots"). A token with no comma or with several commas is
                    // neither registered nor recorded.
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] cap = varID.Split(new char[] { ',' });
                        if (cap.Length == 2)
                        {
                            if (!variableList.ContainsKey(varID))
                            {
                                string simVar = (cap[0].Substring(3)).Trim();
                                string uom = (cap[1].Substring(0, cap[1].Length - 1)).Trim();
                                // String units are left to AddStringVariable and are not added to
                                // variableList, so they are checked again on each scan.
                                if (!uom.ToLower().Contains("string"))
                                {
                                    // The datum gets tag varValTag as its datum id; TAGGED replies
                                    // are matched by it.
                                    Sim.AddToDataDefinition(DEFINITIONS.VAL_DATA, simVar, uom, SIMCONNECT_DATATYPE.FLOAT64, 0, varValTag);
                                    variableList.Add(varID, varValTag);
                                    varValTag++;
                                }
                            }
                            if (!val.variablesInRPN.Contains(varID))
                            {
                                val.variablesInRPN.Add(varID);
                            }
                        }
                    }
                    else
                    {
                        if (!variableList.ContainsKey(varID))
                        {
                            // A token with any other header is run once as remote script code on
                            // first sight and stored with the current counter, which is not
                            // advanced.
                            ScriptHandler.Instance.ExecuteRemoteScriptCode(varID);
                            variableList.Add(varID, varValTag);
                        }
                        if (!val.variablesInRPN.Contains(varID))
                        {
                            val.variablesInRPN.Add(varID);
                        }
                    }
                    n = val.RPN.IndexOf(varHeader, nx);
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
        /// Same scan as AddNumVariable. A, P or E tokens whose unit contains "string" become
        /// STRING256 datums in STR_DATA with a null unit. L tokens containing ", String" get an
        /// empty cache entry in SimVarCache.LocalVariables if they have none. Other tokens are
        /// skipped.
        /// </summary>
        private void AddStringVariable(Value val, string varHeader)
        {
            if (val != null)
            {
                if (val.variablesInRPN == null)
                {
                    val.variablesInRPN = new List<string>();
                }
                int n = val.RPN.IndexOf(varHeader);
                while (n >= 0)
                {
                    int nx = val.RPN.IndexOf(")", n);
                    string varID = val.RPN.Substring(n, nx - n + 1);
                    if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:"))
                    {
                        string[] cap = varID.Split(new char[] { ',' });
                        if (cap.Length == 2)
                        {
                            // Checks variableList before stringList, so a token that is already
                            // numeric is not added again as a string.
                            if (!variableList.ContainsKey(varID))
                            {
                                string simVar = (cap[0].Substring(3)).Trim();
                                string uom = (cap[1].Substring(0, cap[1].Length - 1)).Trim();
                                if (uom.ToLower().Contains("string"))
                                {
                                    if (!stringList.ContainsKey(varID))
                                    {
                                        Sim.AddToDataDefinition(DEFINITIONS.STR_DATA, simVar, null, SIMCONNECT_DATATYPE.STRING256, 0, varStrTag);
                                        stringList.Add(varID, varStrTag);
                                        varStrTag++;
                                    }
                                }
                            }
                            if (!val.variablesInRPN.Contains(varID))
                            {
                                val.variablesInRPN.Add(varID);
                            }
                        }
                    }
                    else if (varHeader.Equals("(L:") && varID.Contains(", String"))
                    {
                        if (!SimVarCache.LocalVariables.ContainsKey(varID))
                        {
                            SimVarCache.LocalVariables.Add(varID, new LVarValue(""));
                        }
                        if (!val.variablesInRPN.Contains(varID))
                        {
                            val.variablesInRPN.Add(varID);
                        }
                    }
                    n = val.RPN.IndexOf(varHeader, nx);
                }
            }
        }

        /// <summary>
        /// The attribute lets the catch below receive corrupted-state exceptions, such as access
        /// violations raised by the native SimConnect code, which .NET Framework otherwise does not
        /// deliver to managed catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void DefWndProc(ref Message m)
        {
            // During shutdown every message is dropped, including ones that would otherwise reach
            // base.DefWndProc.
            if (AppIsStopping) return;
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if (Sim != null && !AppIsStopping)
                    {
                        // ReceiveMessage dispatches the pending data to the OnRecv handlers on
                        // this UI thread.
                        this.Sim.Connect.ReceiveMessage();
                    }
                }
                else
                {
                    base.DefWndProc(ref m);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the Pause event is handled; dwData 1 means paused, and any other value means
        /// running.
        /// </summary>
        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            if (recEvent.uEventID == ((uint)EVENTS.PAUSE))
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
        /// Registered in initDataRequest so that SimConnect exceptions arrive here and are dropped.
        /// </summary>
        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
        }

        /// <summary>
        /// Casts dwData[0] to the struct registered for the request and stores it in sus. Only the
        /// last reply of a batch clears sclock: MAIN clears it when neither VAL nor STR is defined,
        /// VAL when STR is not, and STR every time. With numeric but no string variables, the VAL
        /// reply clears it.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            if(AppIsStopping) return;
            try
            {
                switch ((DATA_REQUESTS)data.dwRequestID)
                {
                    case DATA_REQUESTS.USER_DATA_LOOP_MAIN:
                        sus.maSus = (GaugeHelper.mainDataStruct)((System.Object[])data.dwData)[0];
                        if (varValTag == 0 && varStrTag == 0)
                        {
                            sclock = false;
                        }
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_VAL:
                        sus.vals = (GaugeHelper.varValDataStruct)((System.Object[])data.dwData)[0];
                        if (varStrTag == 0)
                        {
                            sclock = false;
                        }
                        break;
                    case DATA_REQUESTS.USER_DATA_LOOP_STR:
                        sus.strs = (GaugeHelper.varStrDataStruct)((System.Object[])data.dwData)[0];
                        sclock = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception whose stack trace mentions InteropServices.Marshal asks both timers
                // to stop through _stop.
                if (e.StackTrace.Contains("InteropServices.Marshal"))
                {
                    _stop.Enqueue(true);
                }
            }
        }

        /// <summary>
        /// With Sim null, DefWndProc no longer calls ReceiveMessage.
        /// </summary>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            Sim = null;
        }

        /// <summary>
        /// Sets a borderless, minimized 1x1 window so that the form stays out of sight.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FIPHandler";
            this.Text = "FipHandler";
            this.WindowState = FormWindowState.Minimized;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// For each L token in variableList with no entry in the local-variable cache, it runs the
        /// token again as remote script code, as AddNumVariable did when the token was first found.
        /// </summary>
        private void RefreshLVars()
        {
            foreach (string val in this.variableList.Keys)
            {
                if (val.StartsWith("(L:"))
                {
                    if (!SimVarCache.LocalVariables.ContainsKey(val))
                    {
                        ScriptHandler.Instance.ExecuteRemoteScriptCode(val);
                    }
                }
            }
        }
    }
}
#pragma warning restore CS0618
