using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;
using TormeLia.Scripting;

namespace TormeLia.SaitekPanels
{
    public partial class PanelHandler : Form
    {

        /// <summary>
        /// Desired data poll rate in hertz, posted from any thread; the data timer takes one value
        /// per tick, ignores 0 and sets its interval to 1000 / rate milliseconds.
        /// </summary>
        public readonly ConcurrentQueue<int> _refreshRateRequest = new ConcurrentQueue<int>();
        /// <summary>
        /// Any value posted here asks the handler to shut down; whichever timer dequeues it first
        /// stops both timers and closes the form. DefWndProc and the data handler also post here on
        /// failure.
        /// </summary>
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();
        /// <summary>
        /// Panel presses from the hardware side, shared by every instance because it is static;
        /// drained only by DisplayTimer_Tick on the UI thread.
        /// </summary>
        public static readonly ConcurrentQueue<SaitekEvent> _SaitekEventQueue = new ConcurrentQueue<SaitekEvent>();
        /// <summary>
        /// Window message id handed to the SimConnect constructor; SimConnect posts this message to
        /// the form handle and DefWndProc answers it by calling ReceiveMessage.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 13430;
        /// <summary>
        /// Maps a simulator event name to the EVENTS id it was mapped under, so each name is mapped
        /// to SimConnect only once however many panels use it.
        /// </summary>
        private Dictionary<string, EVENTS> eventCache = new Dictionary<string, EVENTS>();
        /// <summary>
        /// The hardware panels this handler drives, filled by ScanSaitek from the main window's
        /// list without the FlightInformationPanel entries.
        /// </summary>
        private List<SaitekPanel> activeSaitekPanels = new List<SaitekPanel>();
        /// <summary>
        /// Shared store the panels read; written from SimConnect replies and from override
        /// variables.
        /// </summary>
        private SimulatorDataStore dataStore = SimulatorDataStore.Instance;
        /// <summary>
        /// Either a live SimConnect wrapper or the offline wrapper; null until the connection timer
        /// fires, and checked before sending events or data requests.
        /// </summary>
        private SimConnectWrapper Sim = null;
        /// <summary>
        /// Last USER_DATA reply, unpacked from the SimConnect data array in the same field order as
        /// the data definition.
        /// </summary>
        private userDataStruct currentAircraftData;
        /// <summary>
        /// Set when panels need their state restored; OverrideEventsProcessing calls Initialize on
        /// each panel once it and configApplied are both true, then clears it.
        /// </summary>
        private bool initializeSaitek = false;
        /// <summary>
        /// Becomes true after the first InitializeConfig run, so panel initialisation waits until
        /// overrides have been pushed to the panels.
        /// </summary>
        private bool configApplied = false;
        /// <summary>
        /// One-shot timer that performs the whole connection sequence 50 ms after the form loads.
        /// </summary>
        private System.Windows.Forms.Timer connectionTimer;
        /// <summary>
        /// Polls simulator data; its interval is derived from the configured refresh rate in hertz.
        /// </summary>
        private System.Windows.Forms.Timer dataTimer;
        /// <summary>
        /// Drains queued panel presses; its interval adapts to how long each pass takes, never
        /// dropping below 100 ms.
        /// </summary>
        private System.Windows.Forms.Timer displayTimer;
        /// <summary>
        /// Once true, DefWndProc and the data handler ignore messages and the data timer closes the
        /// form on its next tick.
        /// </summary>
        private bool AppIsStopping = false;
        /// <summary>
        /// Mirrors the simulator's pause system event; while true the data timer sends no data
        /// requests.
        /// </summary>
        private bool simpaused = false;
        /// <summary>
        /// Next id to hand out in BindEvent; ids begin at ASSIGNED_EVENT_BASE (1000) and rise by
        /// one for each new simulator event name.
        /// </summary>
        private EVENTS currentEvent = EVENTS.ASSIGNED_EVENT_BASE;
        /// <summary>
        /// Aircraft configuration whose override events and variables take precedence over the
        /// defaults; null when no configuration matches.
        /// </summary>
        private AircraftConfiguration currentConfig = null;
        /// <summary>
        /// Title and category reply used to look up the aircraft configuration.
        /// </summary>
        private acStruct currentAircraftTitle;
        /// <summary>
        /// File name from the last AircraftLoaded state or load event, used as a fallback key when
        /// the title has no usable configuration.
        /// </summary>
        private string airFile = null;
        /// <summary>
        /// Union of two built-in events and every panel's configured or default events that have a
        /// simulator event name; DisplayTimer_Tick searches it when no override matches.
        /// </summary>
        private List<SaitekEvent> saitekEvents = new List<SaitekEvent>();
        /// <summary>
        /// True while a USER_DATA request is outstanding; cleared by the reply or by the scblock
        /// countdown in the data timer.
        /// </summary>
        private bool sclock = false;
        private int scblock = 0; //DO NOT DELETE, prevents cascading of dataRequests
        /// <summary>
        /// Set when the constructor gets a configuration name; the handler then uses
        /// SimConnectWrapperOffline and fills the data store only from override variables.
        /// </summary>
        bool offlineMode = false;
        /// <summary>
        /// Shared profile holding settings, aircraft configurations, script names and hardware
        /// configurations.
        /// </summary>
        Definitions profile = Definitions.Instance;



        /// <summary>
        /// A non-null configName selects offline mode with that configuration preloaded; null means
        /// connect to the simulator and choose the configuration from the loaded aircraft. Timers
        /// are only created here and start from Load and the connection tick.
        /// </summary>
        public PanelHandler(string configName)
        {
            // Builds the hidden 1x1 window whose handle SimConnect posts its messages to.
            InitializeComponent(); // Required by Winforms
            this.Load += PanelHandler_Load;
            this.FormClosing += PanelHandler_FormClosing;

            connectionTimer = new System.Windows.Forms.Timer();
            // The connection work runs on the first tick after Load rather than inside the
            // constructor, once the form and its Handle exist.
            connectionTimer.Interval = 50;
            connectionTimer.Tick += ConnectionTimer_Tick;

            displayTimer = new System.Windows.Forms.Timer();
            displayTimer.Interval = 100;
            displayTimer.Tick += DisplayTimer_Tick;

            dataTimer = new System.Windows.Forms.Timer();
            // Integer division of milliseconds by hertz; for example a 20 Hz setting gives 1000 /
            // 20 = 50 ms and 3 Hz gives 333 ms.
            dataTimer.Interval = 1000 / profile.SimConnectRefreshRateHz;
            dataTimer.Tick += DataTimer_Tick;

            // Only offline mode fixes the configuration up front; online it is chosen when the
            // aircraft title reply arrives.
            if (configName != null)
            {
                offlineMode = true;
                currentConfig = profile.GetConfig(configName);

            }

        }

        /// <summary>
        /// Runs the whole startup sequence once: open the simulator link, gather panels and their
        /// events, map the events, connect the panels and start both repeating timers. Any
        /// exception is logged and closes the form.
        /// </summary>
        private void ConnectionTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so this tick never repeats, even when the work below throws.
            connectionTimer.Stop();
            try
            {
                simpaused = false;
                // Asks for panel state to be restored once the configuration has been applied.
                initializeSaitek = true;
                if (offlineMode)
                {
                    Sim = new SimConnectWrapperOffline();
                    // In offline mode the panel list must be filled before InitializeConfig so the
                    // configured overrides reach each panel.
                    ScanSaitek();
                    // Offline mode has no aircraft title reply, so the configuration from the
                    // constructor is applied here directly.
                    InitializeConfig();
                }
                else
                {
                    // Opens the live session against this form's handle; if the constructor
                    // throws, the catch below logs it and closes the form.
                    Microsoft.FlightSimulator.SimConnect.SimConnect sim = new Microsoft.FlightSimulator.SimConnect.SimConnect("LaaoPanelHandler", this.Handle, WM_USER_SIMCONNECT, null, 0);
                    Sim = new SimConnectWrapper(sim);
                    // Wires the SimConnect handlers and builds the data definitions before any
                    // request is sent by the data timer.
                    initDataRequest();
                }
                // Refreshes the panel list for both modes; ScanSaitek clears the list first, so a
                // second call adds no duplicates.
                ScanSaitek();
                // The event list is rebuilt from scratch on each connection, starting with two
                // built-in events.
                saitekEvents.Clear();
                saitekEvents.Add(new SaitekEvent(SAITEK_EVENTS.MP_ALTSEL_SET, new SaitekFlightSimEvent("MultiPanel", "AP_ALT_VAR_SET_ENGLISH", "", 0, 1)));
                saitekEvents.Add(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_ADF, new SaitekFlightSimEvent("RadioPanel", "", "Swaps ADF active and standby", 0, 1)));
                foreach (SaitekPanel panel in activeSaitekPanels)
                {
                    List<SaitekEvent> evtlist;
                    // A panel's own configured events win; only a panel with no configured events,
                    // or an empty list, falls back to its default assignments.
                    if (panel.myConfig != null && panel.myConfig.saitekEvents != null && panel.myConfig.saitekEvents.Count > 0)
                    {
                        evtlist = panel.myConfig.saitekEvents;
                    }
                    else
                    {
                        evtlist = panel.GetDefaultAssignments();
                    }

                    foreach (SaitekEvent evt in evtlist)
                    {
                        // Events already present by the list's equality check are skipped, so the
                        // first panel to contribute an event decides its mapping.
                        if (!saitekEvents.Contains(evt))
                        {
                            // Events with no down action or an empty simulator event name are not
                            // kept, because nothing could be sent for them.
                            if (evt.downEvent != null && evt.downEvent.SimulatorEventName != null && evt.downEvent.SimulatorEventName.Length > 0)
                            {
                                saitekEvents.Add(evt.Clone());

                            }
                        }
                    }
                }
                // Every collected down action gets an EVENTS id before any press can arrive;
                // BindEvent reuses the id when two events share a name.
                foreach (SaitekEvent evnt in saitekEvents)
                {
                    if (evnt.downEvent != null)
                    {
                        BindEvent(evnt.downEvent);

                    }
                }
                // Panels are connected before the timers start, so the first display tick already
                // has live hardware to serve.
                StartSaitek();
                dataTimer.Start();
                displayTimer.Start();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error in PanelHandler Load: " + ex.Message);
                Close();
            }

        }
        /// <summary>
        /// Drains every queued panel press and turns each into a simulator event or script call,
        /// checking configuration overrides before the default list. It then resizes its own
        /// interval from the time the pass took. Errors are swallowed so one bad press cannot stop
        /// the timer.
        /// </summary>
        private void DisplayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Start time of this pass in ticks, used below to size the next interval.
                long start_processing = DateTime.Now.Ticks;
                bool bval;


                // A stop request shuts everything down here before any queued press is handled.
                if (_stop.TryDequeue(out bval))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }
                // While the main window is not processing, presses stay in the queue and are
                // handled on a later tick.
                if (!MainWindow.ProcessingActive) return;

                //Process panel events
                SaitekEvent spe;
                while (_SaitekEventQueue.TryDequeue(out spe))
                {
                    bool found = false;
                    // For each press, the first override with the same panel event is used; an
                    // override whose down action is null ends the search without setting found, so
                    // the default list is still tried.
                    if (currentConfig != null && currentConfig.AllOverrideSaitekEvents != null)
                    {
                        foreach (SaitekEvent spe2 in currentConfig.AllOverrideSaitekEvents)
                        {
                            if (spe2.sevent == spe.sevent)
                            {
                                if (spe2.downEvent != null)
                                {
                                    found = true;
                                    // The press value is stored on the shared event object just
                                    // before sending, so each send carries the value of its own
                                    // press.
                                    spe2.downEvent.ValueToSet = spe.uVal;
                                    CallKeyAction(spe2.downEvent);
                                }
                                break;
                            }
                        }
                    }
                    // Fallback to the collected event list; only the first entry with the same
                    // panel event fires.
                    if (!found)
                    {
                        foreach (SaitekEvent spe2 in saitekEvents)
                        {
                            if (spe2.sevent == spe.sevent)
                            {
                                if (spe2.downEvent != null)
                                {
                                    spe2.downEvent.ValueToSet = spe.uVal;
                                    CallKeyAction(spe2.downEvent);
                                }
                                break;
                            }
                        }
                    }
                }

                //Adjust Display Interval Base on CPU Load
                DateTime d = DateTime.Now;
                TimeSpan processingSpan = new TimeSpan(d.Ticks - start_processing);
                // Processing under 100 ms, or well under the current interval, pulls the interval
                // down; for example a 20 ms pass with a 150 ms interval resets it to 100 ms, and a
                // 120 ms pass with a 150 ms interval sets it to 120 ms.
                if ((processingSpan.TotalMilliseconds < 100) || (processingSpan.TotalMilliseconds < displayTimer.Interval && Math.Abs(processingSpan.TotalMilliseconds - displayTimer.Interval) > 10))
                {
                    // 100 ms is the floor; only a pass of 100 ms or more becomes the new interval
                    // itself.
                    int newInterval = processingSpan.TotalMilliseconds < 100 ? 100 : (Convert.ToInt32(processingSpan.TotalMilliseconds));
                    // The timer is restarted only when the value actually changes, avoiding a
                    // reset of the tick phase on every pass.
                    if (newInterval != displayTimer.Interval)
                    {
                        displayTimer.Stop();
                        displayTimer.Interval = newInterval;
                        displayTimer.Start();
                    }
                }
                else if (processingSpan.TotalMilliseconds > 100 && Math.Abs(processingSpan.TotalMilliseconds - displayTimer.Interval) > 10)
                {
                    // A pass longer than 100 ms that differs from the interval by more than 10 ms
                    // stretches the interval to match; for example 150 ms against 100 ms gives 150
                    // ms.
                    displayTimer.Stop();
                    displayTimer.Interval = Convert.ToInt32(processingSpan.TotalMilliseconds);
                    displayTimer.Start();
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Copies each override variable of the current configuration into the matching data store
        /// field, reading the cached local variable or, if it is not cached, asking the script host
        /// for its value. Called after every live data reply and, offline, from the data timer, so
        /// override values replace the values just taken from the simulator. It ends by
        /// initialising the panels once a configuration has been applied.
        /// </summary>
        private void OverrideEventsProcessing()
        {
            if (currentConfig != null && dataStore != null)
            {
                // The variable name is used both as the cache key and as the script expression for
                // the remote read.
                foreach (SaitekVariable svar in currentConfig.AllOverrideSaitekVariables)
                {
                    LVarValue val;
                    // The local cache is tried first; only a miss costs a remote script call.
                    if (!SimVarCache.LocalVariables.TryGetValue(svar.lVar, out val))
                    {
                        val = new LVarValue(Scripting.ScriptHandler.Instance.GetRemoteScriptDoubleValue(svar.lVar));
                    }
                    // Variable ids not listed here are read but leave the data store unchanged.
                    switch (svar.varId)
                    {
                        case SAITEK_VARIABLES.RP_COM1_ACTIVE:
                            this.dataStore.com1ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_COM1_STANDBY:
                            this.dataStore.com1StandbyFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_COM2_ACTIVE:
                            this.dataStore.com2ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_COM2_STANDBY:
                            this.dataStore.com2StandbyFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_NAV1_ACTIVE:
                            this.dataStore.nav1ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_NAV1_STANDBY:
                            this.dataStore.nav1StandbyFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_NAV2_ACTIVE:
                            this.dataStore.nav2ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_NAV2_STANDBY:
                            this.dataStore.nav2StandbyFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_ADF1_ACTIVE:
                            this.dataStore.adf1ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_ADF2_ACTIVE:
                            this.dataStore.adf2ActiveFrequency = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_DME_1_DIST:
                            this.dataStore.dme1Dist = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_DME_1_SPEED:
                            this.dataStore.dme1Speed = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_DME_2_DIST:
                            this.dataStore.dme2Dist = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_DME_2_SPEED:
                            this.dataStore.dme2Speed = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_XPDR_CODE:
                            this.dataStore.transponder = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_BARO_INHG:
                            this.dataStore.kohlsmannHg = val.dVal;
                            break;
                        case SAITEK_VARIABLES.RP_BARO_MB:
                            this.dataStore.kohlsmannMb = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_ALT_SEL:
                            this.dataStore.altsel = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_VS_SEL:
                            this.dataStore.vssel = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_IAS_SEL:
                            this.dataStore.iassel = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_HDG_SEL:
                            this.dataStore.hdgsel = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_CRS_SEL:
                            this.dataStore.crssel = val.dVal;
                            break;
                        case SAITEK_VARIABLES.MP_AP_MASTER_STATE:
                            // Any nonzero value counts as on; for example 0.5 or -1 both give
                            // true.
                            this.dataStore.autopilotOn = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_HDG_STATE:
                            this.dataStore.hdgHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_NAV_STATE:
                            this.dataStore.navHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_IAS_STATE:
                            this.dataStore.iasHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_ALT_STATE:
                            this.dataStore.altHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_VS_STATE:
                            this.dataStore.vsHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_APR_STATE:
                            this.dataStore.aprHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.MP_AP_REV_STATE:
                            this.dataStore.revHold = val.dVal == 0 ? false : true;
                            break;
                        case SAITEK_VARIABLES.SP_GEAR_CENTER_PRECENT:
                            this.dataStore.gearCenterPercent = val.dVal;
                            break;
                        case SAITEK_VARIABLES.SP_GEAR_LEFT_PRECENT:
                            this.dataStore.gearLeftPercent = val.dVal;
                            break;
                        case SAITEK_VARIABLES.SP_GEAR_RIGHT_PRECENT:
                            this.dataStore.gearRightPercent = val.dVal;
                            break;

                    }
                }
            }
            // Runs once per request: the flag is cleared before the panels are initialised, so a
            // later call does nothing until StartSaitek or the connection tick sets it again.
            if (initializeSaitek && configApplied)
            {
                initializeSaitek = false;
                foreach (SaitekPanel panel in activeSaitekPanels)
                {
                    panel.Initialize();
                }
            }
        }

	
        /// <summary>
        /// Sends one panel action by the form of its simulator event name, testing in this order: a
        /// named script, a label starting with S:, code starting with (MIDI, a write to an H:, L:
        /// or B: variable, and finally a plain SimConnect event carrying the value.
        /// </summary>
        private void CallKeyAction(SaitekFlightSimEvent keyEvent)
        {
            // Actions without a simulator event name are dropped silently.
            if (keyEvent == null || keyEvent.SimulatorEventName == null || keyEvent.SimulatorEventName.Length == 0)
            {
                return;
            }

            // Diagnostic trace of the label, the mapped EVENTS id and the value, printed only when
            // control tracking is on.
            if (Definitions.TrackControls) Console.WriteLine("Key Event " + keyEvent.Label + " " + keyEvent.attachedEvent.ToString() + " " + keyEvent.ValueToSet.ToString());
            // A name containing a dash that the profile knows as a script is run by name with the
            // press value as its argument.
            if (keyEvent.SimulatorEventName.Contains("-") && profile.IsScript(keyEvent.SimulatorEventName))
            {
                Scripting.ScriptHandler.Instance.ExecuteRemoteScript(keyEvent.SimulatorEventName, keyEvent.ValueToSet);
            }
            else if (keyEvent.Label.StartsWith("S:"))
            {
				// For labels starting with S:, the event name itself is executed as script code
				// and the value is not passed.
				Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(keyEvent.SimulatorEventName);
			}
            else if (keyEvent.SimulatorEventName.StartsWith("(MIDI"))
            {
                // MIDI code strings are executed as they are, without the value.
                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(keyEvent.SimulatorEventName);
            }
			else if (keyEvent.SimulatorEventName.StartsWith("(>H:") || keyEvent.SimulatorEventName.StartsWith("(>L:") || keyEvent.SimulatorEventName.StartsWith("(>B:") || keyEvent.SimulatorEventName.StartsWith("(MIDI"))
            {
                // The value is put in front of the write expression using invariant formatting, so
                // 5 and (>L:X) become the code 5 (>L:X).
                string code = keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + keyEvent.SimulatorEventName;
                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(code);
            }
            else
            {
                // Sim is null only before the connection tick has created it.
                if (Sim != null)
                {
                    // The signed value is sent in SimConnect's unsigned data word through
                    // EncodeLong, to the user aircraft, with the group flagged as priority.
                    Sim.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, keyEvent.attachedEvent, EncodeLong(keyEvent.ValueToSet), NOTIFICATION_GROUPS.EVENT_GROUP, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }

            }
        }
        /// <summary>
        /// Converts a signed value to the same 32-bit two's complement pattern as an unsigned
        /// number: 5 stays 5, -1 becomes 4294967295 and -2 becomes 4294967294. Convert.ToUInt32
        /// throws OverflowException for values above UInt32.MaxValue or below -2147483648.
        /// </summary>
        private uint EncodeLong(long val)
        {
            if (val >= 0)
            {
                return Convert.ToUInt32(val);
            }
            else
            {
                // Adding val + 1 to UInt32.MaxValue equals 2^32 + val; for val = -1 that is
                // 4294967295 + 0.
                return Convert.ToUInt32(((Int64)UInt32.MaxValue) + Convert.ToInt64(val+1));
            }

        }
        /// <summary>
        /// Sends at most one data request at a time: after a request it waits for the reply to
        /// clear sclock, or skips four ticks and then requests again if no reply came. It also
        /// applies refresh rate changes and handles shutdown. Exceptions are swallowed to keep the
        /// timer alive.
        /// </summary>
        private void DataTimer_Tick(object sender, EventArgs e)
        {
            try
            {

                bool bval;
                // Besides the stop queue, a stop already flagged elsewhere closes the form from
                // here.
                if (AppIsStopping || _stop.TryDequeue(out bval))
                {
                    AppIsStopping = true;
                    displayTimer.Stop();
                    dataTimer.Stop();
                    Close();
                    return;
                }

                //Query our Variables
                if (!simpaused)
                {
                    // Online, a USER_DATA reply clears sclock and the next tick can ask again;
                    // offline nothing clears it, so the override pass runs on every fifth tick.
                    if (!sclock && Sim != null)
                    {
                        if (offlineMode)
                        {
                            OverrideEventsProcessing(); //Simulate request variables.
                        }
                        else
                        {
                            // One-time request; the reply arrives through DefWndProc into
                            // simconnect_OnRecvSimobjectData under USER_DATA_LOOP.
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.USER_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        }
                        // Marks the request outstanding so later ticks do not stack further
                        // requests before the reply.
                        sclock = true;
                    }
                    else
                    {
                        scblock++;
                        // Counts blocked ticks 1, 2, 3, 4; on the fourth the lock is released, so
                        // the tick after that sends a new request even if the reply was lost.
                        if (scblock > 3)
                        {
                            scblock = 0;
                            sclock = false;
                        }
                    }
                }
                int refreshRate;
                // Only one rate change is applied per tick; further ones wait for later ticks.
                if (_refreshRateRequest.TryDequeue(out refreshRate))
                {
                    // A rate of 0 is ignored, which also keeps the division below from dividing by
                    // zero.
                    if (refreshRate != 0)
                    {
                        dataTimer.Stop();
                        // Same integer division as in the constructor; for example 4 Hz gives 250
                        // ms.
                        dataTimer.Interval = 1000 / refreshRate;
                        dataTimer.Start();
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Stops all timers, disposes the simulator link and disconnects the panels, swallowing
        /// errors so each step runs even if an earlier one fails.
        /// </summary>
        private void PanelHandler_FormClosing(Object sender, FormClosingEventArgs e)
        {
            connectionTimer.Stop();
            displayTimer.Stop();
            dataTimer.Stop();

            if (Sim != null)
            {
                try
                {
                    // Timers are already stopped, so no tick can use Sim while or after it is
                    // disposed.
                    Sim.Dispose();
                }
                catch
                {

                }
            }
            try
            {
                // StopSaitek also clears initializeSaitek so no panel initialisation can follow
                // the disconnect.
                StopSaitek();
            }
            catch
            {

            }


        }



        /// <summary>
        /// The form only exists to receive messages, so it is kept minimised; the real startup
        /// begins on the first connection tick.
        /// </summary>
        private void PanelHandler_Load(Object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;


            // Ensures the first data tick after connecting is free to send a request.
            sclock = false;
            connectionTimer.Start();

        }
        /// <summary>
        /// Gives a panel action the EVENTS id for its simulator event name, mapping new names
        /// through SimConnect. For example, the first new name gets 1000 and a second new name
        /// 1001, while a repeat of the first reuses 1000. Actions with a null or empty name are
        /// left unbound.
        /// </summary>
        private void BindEvent(SaitekFlightSimEvent evt)
        {
            if ((evt.SimulatorEventName != null && evt.SimulatorEventName.Length > 0) == false)
            {
                return;
            }

            EVENTS cachedEvent;
            // Reusing the cached id keeps one SimConnect mapping per name, even when several
            // panels or overrides use the same event.
            if (eventCache.TryGetValue(evt.SimulatorEventName, out cachedEvent))
            {
                //Previously Bound
                evt.attachedEvent = cachedEvent;
            }
            else
            {
                //Bind to simconnect
                evt.attachedEvent = this.currentEvent++;
                // The id is taken from the counter and mapped before it is cached, so a throw here
                // leaves the name uncached while the counter has still moved on.
                Sim.MapClientEventToSimEvent(evt.attachedEvent, evt.SimulatorEventName);

                //Cache Off
                eventCache.Add(evt.SimulatorEventName, evt.attachedEvent);
            }
        }
        /// <summary>
        /// Wires the SimConnect message handlers, subscribes to load and pause system events and
        /// builds the two data definitions. The USER_DATA fields must be added in exactly the order
        /// of the userDataStruct fields, with FLOAT64 paired with double and INT64 with long,
        /// because the reply is unpacked into that struct by position. A COMException stops the
        /// setup at the failing call and is only logged.
        /// </summary>
        private void initDataRequest()
        {
            try
            {
                //Event Handling Setup
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                // A simulator quit clears the wrapper's Connect, which DefWndProc checks before
                // receiving.
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);
                Sim.Connect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);

                // Flight and aircraft load events arrive through the filename handler and trigger
                // a new aircraft lookup.
                Sim.Connect.SubscribeToSystemEvent(EVENTS.FLIGHTLOAD, "FlightLoaded");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.AIRCRAFTLOAD, "AircraftLoaded");


                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                // Pause notifications arrive through simconnect_OnRecvEvent and set simpaused.
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");

                //Request User Data
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM ACTIVE FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM STANDBY FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM ACTIVE FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM STANDBY FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV ACTIVE FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV STANDBY FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV ACTIVE FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV STANDBY FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ADF ACTIVE FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ADF STANDBY FREQUENCY:1", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ADF ACTIVE FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ADF STANDBY FREQUENCY:2", "seconds", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV DME:1", "nautical miles", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV DMESPEED:1", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV DME:2", "nautical miles", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV DMESPEED:2", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "SELECTED DME", "number", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "TRANSPONDER CODE:1", "seconds", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "KOHLSMAN SETTING MB", "Millibars", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "KOHLSMAN SETTING HG", "inHg", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ELECTRICAL MASTER BATTERY", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AVIONICS MASTER SWITCH", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GEAR CENTER POSITION", "percent", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GEAR LEFT POSITION", "percent", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GEAR RIGHT POSITION", "percent", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT MASTER", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT ALTITUDE LOCK", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT ALTITUDE LOCK VAR", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT VERTICAL HOLD", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT VERTICAL HOLD VAR", "feet/minute", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT AIRSPEED HOLD", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT AIRSPEED HOLD VAR", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT HEADING LOCK", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT HEADING LOCK DIR", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT NAV1 LOCK", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "NAV OBS:1", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT APPROACH HOLD", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT BACKCOURSE HOLD", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AUTOPILOT THROTTLE ARM", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ENGINE CONTROL SELECT", "Mask", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG LEFT MAGNETO:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG RIGHT MAGNETO:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG LEFT MAGNETO:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG RIGHT MAGNETO:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG LEFT MAGNETO:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG RIGHT MAGNETO:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG LEFT MAGNETO:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG RIGHT MAGNETO:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG MASTER ALTERNATOR:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG MASTER ALTERNATOR:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG MASTER ALTERNATOR:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG MASTER ALTERNATOR:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "AVIONICS MASTER SWITCH", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG FUEL PUMP SWITCH:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG FUEL PUMP SWITCH:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG FUEL PUMP SWITCH:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GENERAL ENG FUEL PUMP SWITCH:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "STRUCTURAL DEICE SWITCH", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "PROP DEICE SWITCH:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "PROP DEICE SWITCH:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "PROP DEICE SWITCH:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "PROP DEICE SWITCH:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ENG ANTI ICE:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ENG ANTI ICE:2", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ENG ANTI ICE:3", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "ENG ANTI ICE:4", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG COWL FLAP POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG COWL FLAP POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG COWL FLAP POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "RECIP ENG COWL FLAP POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "PITOT HEAT", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT PANEL", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT BEACON", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT NAV", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT STROBE", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT TAXI", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "LIGHT LANDING", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "GEAR DAMAGE BY SPEED", "Bool", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM SPACING MODE:1", "Enum", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.USER_DATA, "COM SPACING MODE:2", "Enum", SIMCONNECT_DATATYPE.INT64, 0, SimConnect.SIMCONNECT_UNUSED);

                //Register the struct
                Sim.RegisterDataDefineStruct<userDataStruct>(DEFINITIONS.USER_DATA);
                // The title is the main key for choosing an aircraft configuration; it and the
                // category are 256-byte strings matching acStruct.
                Sim.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0f, SimConnect.SIMCONNECT_UNUSED);
                // Registered after both AC_DATA fields are added, so the reply is unpacked into
                // the title and category.
                Sim.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);



                //Hook in the OnRecvEvent
                Sim.Connect.OnRecvEvent += new Microsoft.FlightSimulator.SimConnect.SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                //Hook in the sim data
                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch (COMException ex)
            {
                // The handler keeps running after this; the data timer still sends requests and
                // any failure then goes to its own catch.
                Console.WriteLine(ex.Message);
                //Could not get Simconnect Data to load
            }



        }
        /// <summary>
        /// Routes the SimConnect message to ReceiveMessage, which calls the handlers wired in
        /// initDataRequest on this UI thread; other messages go to the default window procedure.
        /// Once stopping, every message is dropped.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            // After shutdown starts, no message, including ordinary window messages, reaches the
            // base procedure or SimConnect.
            if (AppIsStopping) return;
            try
            {
                // Only the id given to the SimConnect constructor is taken here.
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if (Sim.Connect != null && !AppIsStopping)
                    {
                        // Connect becomes null after a simulator quit, so messages after that are
                        // ignored.
                        Sim.Connect.ReceiveMessage();
                    }
                }
                else
                {
                    // All other window messages keep their default handling.
                    base.DefWndProc(ref m);
                }
            }
            catch
            {
                // Any failure while receiving or handling asks for shutdown, which the next timer
                // tick carries out.
                _stop.Enqueue(true);
            }
        }

        /// <summary>
        /// Reply to the AircraftLoaded state request made on open: stores the aircraft file name
        /// and then asks for the title and category, whose reply selects the configuration.
        /// </summary>
        private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            airFile = recEvent.szString;

            // One-time AC_DATA request; the reply is handled under REQUEST_AC_DATA in
            // simconnect_OnRecvSimobjectData.
            Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, PanelHandler.DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);

        }
        /// <summary>
        /// On a flight or aircraft load, records the new file name and requests the title again so
        /// the configuration follows the new aircraft.
        /// </summary>
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            uint uEventID = recEvent.uEventID;
            // Only the two subscribed load events are handled; other filename events are ignored.
            if (uEventID == (uint)EVENTS.FLIGHTLOAD || uEventID == (uint)EVENTS.AIRCRAFTLOAD)
            {
                airFile = recEvent.szFileName;

                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, PanelHandler.DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
            }

        }


        /// <summary>
        /// Tracks the pause system event: a data value of 1 means paused, any other value means
        /// running. Other event ids are ignored.
        /// </summary>
        private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            if (recEvent.uEventID == (uint)EVENTS.PAUSE)
            {
                // While paused, the data timer sends no requests and sclock stays as it is.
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
        /// Prints SimConnect exceptions with the id of the request that caused them, and only when
        /// control tracking is on; otherwise they are ignored.
        /// </summary>
        private void simconnect_OnRecvException(Microsoft.FlightSimulator.SimConnect.SimConnect sender, Microsoft.FlightSimulator.SimConnect.SIMCONNECT_RECV_EXCEPTION data)
        {
            if (Definitions.TrackControls) Console.WriteLine("simconnect_OnRecvException " + data.dwException.ToString() + " from " + data.dwSendID.ToString());
        }
        /// <summary>
        /// Handles both data replies. A USER_DATA_LOOP reply releases the request lock, copies
        /// every field into the data store and then lets override variables replace some of them. A
        /// REQUEST_AC_DATA reply chooses and applies the aircraft configuration.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {

            if (AppIsStopping) return;
            try
            {
                // The request id is the one given in RequestDataOnSimObject, so each reply is
                // matched to the definition it was built with.
                switch ((DATA_REQUESTS)data.dwRequestID)
                {

                    case DATA_REQUESTS.USER_DATA_LOOP:
                        // Releasing the lock first lets the next data tick ask again even if
                        // copying below throws.
                        sclock = false;

                        // Only the first element is read; the object in it is the registered
                        // userDataStruct.
                        currentAircraftData = (userDataStruct)data.dwData[0];


                        dataStore.electricalMaster = currentAircraftData.electricalMaster > 0;
                        dataStore.avionicsMaster = currentAircraftData.avionicsMaster > 0;
                        dataStore.kohlsmannHg = currentAircraftData.kohlsmannHg;
                        dataStore.kohlsmannMb = currentAircraftData.kohlsmannMb;
                        // Each radio frequency goes through NormalizeSimFreq, which divides it by
                        // 10 before it is stored.
                        dataStore.com1ActiveFrequency = NormalizeSimFreq(currentAircraftData.com1ActiveFrequency);
                        dataStore.com1StandbyFrequency = NormalizeSimFreq(currentAircraftData.com1StandbyFrequency);
                        dataStore.com2ActiveFrequency = NormalizeSimFreq(currentAircraftData.com2ActiveFrequency);
                        dataStore.com2StandbyFrequency = NormalizeSimFreq(currentAircraftData.com2StandbyFrequency);
                        dataStore.nav1ActiveFrequency = NormalizeSimFreq(currentAircraftData.nav1ActiveFrequency);
                        dataStore.nav1StandbyFrequency = NormalizeSimFreq(currentAircraftData.nav1StandbyFrequency);
                        dataStore.nav2ActiveFrequency = NormalizeSimFreq(currentAircraftData.nav2ActiveFrequency);
                        dataStore.nav2StandbyFrequency = NormalizeSimFreq(currentAircraftData.nav2StandbyFrequency);
                        dataStore.adf1ActiveFrequency = NormalizeSimFreq(currentAircraftData.adf1ActiveFrequency);
                        dataStore.adf1StandbyFrequency = NormalizeSimFreq(currentAircraftData.adf1StandbyFrequency);
                        dataStore.adf2ActiveFrequency = NormalizeSimFreq(currentAircraftData.adf2ActiveFrequency);
                        dataStore.adf2StandbyFrequency = NormalizeSimFreq(currentAircraftData.adf2StandbyFrequency);
                        dataStore.dme1Dist = currentAircraftData.nav1DmeDist;
                        dataStore.dme1Speed = currentAircraftData.nav1DmeSpeed;
                        dataStore.dme2Dist = currentAircraftData.nav2DmeDist;
                        dataStore.dme2Speed = currentAircraftData.nav2DmeSpeed;
                        dataStore.selectedDme = currentAircraftData.selectedDme;
                        dataStore.transponder = currentAircraftData.transponderCode;
                        dataStore.com1Spacing8333 = currentAircraftData.comSpacing_1 > 0;
                        dataStore.com2Spacing8333 = currentAircraftData.comSpacing_2 > 0;
                        dataStore.autopilotOn = currentAircraftData.autopilotMaster > 0;
                        dataStore.altHold = currentAircraftData.altitudeLock > 0;
                        dataStore.vsHold = currentAircraftData.verticalHold > 0;
                        dataStore.iasHold = currentAircraftData.iasHold > 0;
                        dataStore.hdgHold = currentAircraftData.hdgHold > 0;
                        dataStore.navHold = currentAircraftData.nav1Hold > 0;
                        dataStore.aprHold = currentAircraftData.appHold > 0;
                        dataStore.revHold = currentAircraftData.revHold > 0;
                        dataStore.atArmed = currentAircraftData.atArmed > 0;
                        dataStore.altsel = currentAircraftData.altSel;
                        dataStore.vssel = currentAircraftData.vsSel;
                        dataStore.iassel = currentAircraftData.iasSel;
                        dataStore.hdgsel = currentAircraftData.hdgSel;

                        // The course selector is taken from the NAV OBS:1 value.
                        dataStore.crssel = currentAircraftData.nav1Sel;
                        dataStore.gearDamage = currentAircraftData.gearDamage > 0;
                        dataStore.gearRetractable = currentAircraftData.gearRetractable > 0;
                        dataStore.gearCenterPercent = currentAircraftData.gearCenterPercent;
                        dataStore.gearLeftPercent = currentAircraftData.gearLeftPercent;
                        dataStore.gearRightPercent = currentAircraftData.gearRightPercent;
                        // The engine selection mask arrives as a 64-bit value and is narrowed to
                        // int; Convert throws if it does not fit.
                        dataStore.selectedEngineMask = Convert.ToInt32(currentAircraftData.engineControlSelect);
                        dataStore.leftMagnetoOn_1 = currentAircraftData.leftMagOn_1 > 0;
                        dataStore.rightMagnetoOn_1 = currentAircraftData.rightMagOn_1 > 0;
                        dataStore.leftMagnetoOn_2 = currentAircraftData.leftMagOn_2 > 0;
                        dataStore.rightMagnetoOn_2 = currentAircraftData.rightMagOn_2 > 0;
                        dataStore.leftMagnetoOn_3 = currentAircraftData.leftMagOn_3 > 0;
                        dataStore.rightMagnetoOn_3 = currentAircraftData.rightMagOn_3 > 0;
                        dataStore.leftMagnetoOn_4 = currentAircraftData.leftMagOn_4 > 0;
                        dataStore.rightMagnetoOn_4 = currentAircraftData.rightMagOn_4 > 0;
                        dataStore.electricalMaster = currentAircraftData.electricalMaster > 0;
                        dataStore.masterAlternator_1 = currentAircraftData.masterAlternator_1 > 0;
                        dataStore.masterAlternator_2 = currentAircraftData.masterAlternator_2 > 0;
                        dataStore.masterAlternator_3 = currentAircraftData.masterAlternator_3 > 0;
                        dataStore.masterAlternator_4 = currentAircraftData.masterAlternator_4 > 0;
                        dataStore.masterAvionics = currentAircraftData.masterAvionics > 0;
                        dataStore.fuelPump_1 = currentAircraftData.fuelPump_1 > 0;
                        dataStore.fuelPump_2 = currentAircraftData.fuelPump_2 > 0;
                        dataStore.fuelPump_3 = currentAircraftData.fuelPump_3 > 0;
                        dataStore.fuelPump_4 = currentAircraftData.fuelPump_4 > 0;
                        dataStore.structDeice = currentAircraftData.structuralDeice > 0;
                        dataStore.prop1Deice = currentAircraftData.propDeice_1 > 0;
                        dataStore.prop2Deice = currentAircraftData.propDeice_2 > 0;
                        dataStore.prop3Deice = currentAircraftData.propDeice_3 > 0;
                        dataStore.prop4Deice = currentAircraftData.propDeice_4 > 0;
                        dataStore.engine1Deice = currentAircraftData.engineDeice_1 > 0;
                        dataStore.engine2Deice = currentAircraftData.engineDeice_2 > 0;
                        dataStore.engine3Deice = currentAircraftData.engineDeice_3 > 0;
                        dataStore.engine4Deice = currentAircraftData.engineDeice_4 > 0;
                        dataStore.cowlFlap1Open = (currentAircraftData.cowlFlapOpen_1 > 0);
                        dataStore.cowlFlap2Open = (currentAircraftData.cowlFlapOpen_2 > 0);
                        dataStore.cowlFlap3Open = (currentAircraftData.cowlFlapOpen_3 > 0);
                        dataStore.cowlFlap4Open = (currentAircraftData.cowlFlapOpen_4 > 0);
                        dataStore.pitotHeat = (currentAircraftData.pitotHeat > 0);
                        dataStore.panelLights = currentAircraftData.panelLights > 0;
                        dataStore.beaconLights = currentAircraftData.beaconLights > 0;
                        dataStore.navLights = currentAircraftData.navLights > 0;
                        dataStore.strobes = currentAircraftData.strobes > 0;
                        dataStore.taxiLights = currentAircraftData.taxiLights > 0;
                        dataStore.landingLights = currentAircraftData.landingLights > 0;

                        // Runs last so override variables take precedence over the simulator
                        // values copied above, and so pending panel initialisation happens after
                        // fresh data.
                        OverrideEventsProcessing();
                        break;
                    case DATA_REQUESTS.REQUEST_AC_DATA:

                        // Only the title is used here; it is also the name given to a
                        // configuration cloned from a file match.
                        currentAircraftTitle = (acStruct)data.dwData[0];
                        //Load our configuration
                        currentConfig = profile.GetConfig(currentAircraftTitle.title);
                        // A missing configuration, or one marked to load from its master, is
                        // looked up again by the aircraft file name.
                        if (currentConfig == null || currentConfig.loadFromMaster)
                        {
                            // airFile comes from the system state reply or the last load event,
                            // whichever came most recently.
                            AircraftConfiguration matchedByFile = profile.GetConfigByAirfileId(airFile);
                            if (matchedByFile != null)
                            {
                                // A match by file is cloned under the current title rather than
                                // used directly.
                                currentConfig = matchedByFile.CloneTo(currentAircraftTitle.title);
                            }
                            else
                            {
                                currentConfig = null; //There is no matching configuration
                            }
                        }
                        // Called whether or not a configuration was found; with null it clears
                        // overrides on every panel.
                        InitializeConfig();
                        break;

                }


            }
            catch (Exception ex)
            {
                // Only failures raised while marshalling the reply ask for shutdown; any other
                // exception in this handler is swallowed.
                if (ex.StackTrace.Contains("InteropServices.Marshal"))
                {
                    _stop.Enqueue(true);
                }
            }
        }
        /// <summary>
        /// Applies the current configuration: maps its override events, runs each override
        /// variable's code once, switches listed hardware to local MIDI mode, and tells each panel
        /// which events are overridden and whether the radio panel keeps its default barometer
        /// handling. With no configuration every panel gets an empty override list and default
        /// barometer handling. Always sets configApplied at the end.
        /// </summary>
        private void InitializeConfig()
        {
            bool iskohlDefault = true;
            List<SAITEK_EVENTS> overridenEvents = new List<SAITEK_EVENTS>();
            if (currentConfig != null)
            {
                // The configuration's override lists are rebuilt before they are read.
                currentConfig.ResetAllLists();
                foreach (SaitekEvent evt in currentConfig.AllOverrideSaitekEvents)
                {
                    if (evt.downEvent != null)
                    {
                        BindEvent(evt.downEvent);
                        overridenEvents.Add(evt.sevent);
                        // Overriding either barometer up or down turns off the radio panel's
                        // default barometer handling.
                        if (evt.sevent == SAITEK_EVENTS.RP_KOHL_DOWN || evt.sevent == SAITEK_EVENTS.RP_KOHL_UP)
                        {
                            iskohlDefault = false;
                        }
                    }
                }
                foreach (SaitekVariable svar in currentConfig.AllOverrideSaitekVariables)
                {
                    // Each override variable's expression is executed once as script code here;
                    // later reads come from OverrideEventsProcessing.
                    Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(svar.lVar);
                }
                foreach (string panelName in currentConfig.AllOverrideSaitekPanelInMidiMode)
                {
                    SaitekHardwareConfiguration saitek = profile.GetSaitekConfiguration(panelName);
                    // Hardware named in the list but not found in the profile is skipped.
                    if (saitek != null) saitek.localMidiMode = true;
                }
            }
            // Runs even without a configuration, so overrides from a previous aircraft are
            // cleared.
            foreach (SaitekPanel panel in activeSaitekPanels)
            {
                panel.SetOverrideEvents(overridenEvents);
                if (panel is RadioPanel)
                {
                    ((RadioPanel)panel).defaultKohlsman = iskohlDefault;
                }
            }
            // From here OverrideEventsProcessing may initialise the panels when initializeSaitek
            // is set.
            configApplied = true;
        }
        /// <summary>
        /// Divides a raw radio value by 10; for example a raw 1185.0 becomes 118.5.
        /// </summary>
        private double NormalizeSimFreq(double simFreq)
        {
            return simFreq / 10;

        }


        #region ========== MS Simconnect interfaces ==============
        /// <summary>
        /// As soon as the session opens, asks for the AircraftLoaded state; its reply starts the
        /// chain that loads the aircraft configuration.
        /// </summary>
        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            Sim.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");


        }
        /// <summary>
        /// Dropping the connection makes DefWndProc ignore further SimConnect messages; the timers
        /// keep running and the form stays open.
        /// </summary>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            Sim.Connect = null;



        }

        #endregion Ms Simconnect Interfaces
        #region Initialization Functions
        /// <summary>
        /// The form only supplies a window handle for SimConnect messages, so it is a borderless
        /// 1x1 window kept out of the taskbar and minimised.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PanelHandler
            // 
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "PanelHandler";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "PanelHandler";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Connects every panel, ignoring a panel that fails so the rest still connect, then asks
        /// for panel state to be restored.
        /// </summary>
        private void StartSaitek()
        {
            foreach (SaitekPanel panel in activeSaitekPanels)
            {
                try
                {
                    panel.Connect();
                }
                catch
                {

                }
            }
            initializeSaitek = true; //Handles restore of panel states on start

        }
        /// <summary>
        /// Clears any pending initialisation first, then disconnects every panel, ignoring failures
        /// panel by panel.
        /// </summary>
        private void StopSaitek()
        {
            initializeSaitek = false;
            foreach (SaitekPanel panel in activeSaitekPanels)
            {
                try
                {
                    panel.Disconnect();
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Takes the panel list from the main window, leaving out FlightInformationPanel entries,
        /// which this handler does not drive.
        /// </summary>
        private void ScanSaitek()
        {
            // Cleared first so repeated scans never duplicate panels.
            activeSaitekPanels.Clear();
            foreach (SaitekPanel panel in MainWindow.Instance.activeSaitekPanels)
            {
                if (!(panel is FlightInformationPanel))
                {
                    activeSaitekPanels.Add(panel);

                }
            }


        }
        #endregion

        #region DP Unmanage Access
        /// <summary>
        /// Ids passed with each data request and returned as dwRequestID in the reply; NO_REQUEST
        /// is 0 so each real request has a nonzero id.
        /// </summary>
        public enum DATA_REQUESTS
        {
            NO_REQUEST = 0,
            USER_DATA_LOOP,
            REQUEST_AC_DATA,
            SYSTEM_STATE
        };
        /// <summary>
        /// Data definition ids: AC_DATA for title and category, USER_DATA for the polled aircraft
        /// state.
        /// </summary>
        public enum DEFINITIONS
        {
            AC_DATA,
            USER_DATA
        }

        /// <summary>
        /// Ids for the subscribed system events; panel actions get ids counted up from
        /// ASSIGNED_EVENT_BASE by BindEvent, so they stay apart from the system events.
        /// </summary>
        public enum EVENTS
        {
            PAUSE = 0,
            FLIGHTLOAD = 1,
            AIRCRAFTLOAD = 2,
            ASSIGNED_EVENT_BASE = 1000,
            ASSIGNED_EVENT_END = 1999,
        }

        /// <summary>
        /// Group used when transmitting panel events to the simulator.
        /// </summary>
        public enum NOTIFICATION_GROUPS
        {
            EVENT_GROUP
        };
        /// <summary>
        /// Matches the two STRING256 AC_DATA fields: byte-packed ANSI strings of 256 characters
        /// each, title then category.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct acStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String category;

        };
        /// <summary>
        /// Receives the USER_DATA reply by position: one field per AddToDataDefinition call in the
        /// same order, with byte packing and double or long matching FLOAT64 or INT64. Adding,
        /// removing or reordering a definition line needs the same change here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct userDataStruct
        {
            public double com1ActiveFrequency;
            public double com1StandbyFrequency;
            public double com2ActiveFrequency;
            public double com2StandbyFrequency;
            public double nav1ActiveFrequency;
            public double nav1StandbyFrequency;
            public double nav2ActiveFrequency;
            public double nav2StandbyFrequency;
            public double adf1ActiveFrequency;
            public double adf1StandbyFrequency;
            public double adf2ActiveFrequency;
            public double adf2StandbyFrequency;
            public double nav1DmeDist;
            public double nav1DmeSpeed;
            public double nav2DmeDist;
            public double nav2DmeSpeed;
            /// <summary>
            /// The fields below alternate between long flags and double values exactly as the
            /// definitions do; a mismatch shifts every later field.
            /// </summary>
            public long selectedDme;
            public long transponderCode;
            public double kohlsmannMb;
            public double kohlsmannHg;
            public long groundSpeed;
            public long simOnGround;
            public long electricalMaster;
            public long avionicsMaster;
            public double gearCenterPercent;
            public double gearLeftPercent;
            public double gearRightPercent;
            public long autopilotMaster;
            public long altitudeLock;
            public double altSel;
            public long verticalHold;
            public double vsSel;
            public long iasHold;
            public double iasSel;
            public long hdgHold;
            public double hdgSel;
            public long nav1Hold;
            public double nav1Sel;
            public long appHold;      //approachHold
            public long revHold;     //backCourseHold
            public long atArmed;      //throttleArm
            public long gearRetractable;
            public long engineControlSelect;    //Bit Mask of engines 0-16 values
            public long leftMagOn_1;
            public long rightMagOn_1;
            public long leftMagOn_2;
            public long rightMagOn_2;
            public long leftMagOn_3;
            public long rightMagOn_3;
            public long leftMagOn_4;
            public long rightMagOn_4;
            public long masterAlternator_1;
            public long masterAlternator_2;
            public long masterAlternator_3;
            public long masterAlternator_4;
            public long masterAvionics;
            public long fuelPump_1;
            public long fuelPump_2;
            public long fuelPump_3;
            public long fuelPump_4;
            public long structuralDeice;
            public long propDeice_1;
            public long propDeice_2;
            public long propDeice_3;
            public long propDeice_4;
            public long engineDeice_1;
            public long engineDeice_2;
            public long engineDeice_3;
            public long engineDeice_4;
            public long cowlFlapOpen_1;
            public long cowlFlapOpen_2;
            public long cowlFlapOpen_3;
            public long cowlFlapOpen_4;
            public long pitotHeat;
            public long panelLights;
            public long beaconLights;
            public long navLights;
            public long strobes;
            public long taxiLights;
            public long landingLights;
            public long gearDamage;
            public long comSpacing_1;
            public long comSpacing_2;


        };

        /// <summary>
        /// Sequential, byte-packed layout holding a single double value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct varValueStruct
        {

            public double dValue;

        };



        #endregion
    }
}
