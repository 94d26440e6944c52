/*
 * Hosts a hidden window that owns a SimConnect session for the script handler, or an offline
 * wrapper when started in offline mode. Online, WindowLoaded hooks the window's message loop so
 * SimConnect notifications arriving as WM_USER_SIMCONNECT are pumped by HandleSimConnectEvents. A
 * 250 ms connection timer keeps retrying until the session opens, then runs InitScripts for any
 * configuration already held in currentConfig. Other threads talk to the window through the
 * concurrent queues: the shutdown timer drains _start into InitScripts and, on an item in _stop,
 * clears scripts, stops the timers and closes the window. Closing shuts the helper windows before
 * ButtonClose_Click runs.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.FlightSimulator.SimConnect;
using System.IO.Compression;
using System.Xml.Serialization;
using TormeLia.VoiceControl;
using TormeLia.WebAPI.JSON;
using System.Windows.Controls;
using System.Net;
using System.Security.Policy;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptHandlerWorker.xaml
    /// </summary>
    public partial class ScriptHandlerWorker : Window
    {
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Custom window message id handed to the SimConnect constructor; the hook treats only
        /// messages with this id as SimConnect traffic and lets everything else through.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 13485;
        /// <summary>
        /// Set in WindowLoaded only on the online path and stays IntPtr.Zero offline;
        /// connectionTimer_Tick passes it to SimConnect, which is why WindowLoaded fills it before
        /// the timer first runs.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        private HwndSource handleSource = (HwndSource)null;
 
        private const int CLIENT_AREA_SIZE = 7504;
        public Simulator mySim;
        public SimConnectWrapper Sim;
        /// <summary>
        /// One-shot request flag: when set, the next message through the hook disposes the
        /// connection and nulls Sim instead of being processed, then the flag is cleared.
        /// </summary>
        private bool shutdownSimConnect;
        private DispatcherTimer connectionTimer;
        /// <summary>
        /// Counts failed connection attempts; at one attempt per 250 ms tick, the timer gives up
        /// after 601 failures, about 150 seconds.
        /// </summary>
        private int errorTimeout;
        /// <summary>
        /// Volatile because other threads may read it; ShutdownTimer_Tick sets it to true when a
        /// stop request arrives.
        /// </summary>
        public volatile bool simpaused;
        public caJsonStruct lvarGetJson;
        public caJsonStruct lvarSetJson;
        private bool cdaImbalance;

        private LVarGetCommObject lVarGetComm = new LVarGetCommObject();
        private LVarCommObject lVarSetComm = new LVarCommObject();

        private Dictionary<uint, int> cdaCounter = new Dictionary<uint, int>();

        private DEFINITIONS currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;

        private variableDataStruct sus;
        private variableStrDataStruct strSus;

        private EVENTS currentEvent = EVENTS.ASSIGNED_EVENT_BASE;
        private EVENTS currentEventListener = EVENTS.LISTEN_TO_EVENT_BASE;

        private PMDG_TYPE currentPmdgType = PMDG_TYPE.NONE;
        private object pmdgStruct = null;

        private uint currentVarTag = 0U;
        private uint currentStringVarTag = 0U;

        private Dictionary<string, DEFINITIONS> scriptVariableSetList = new Dictionary<string, DEFINITIONS>();
        private Dictionary<string, EVENTS> scriptKeyEventsList = new Dictionary<string, EVENTS>();

        private SortedDictionary<string, string> scriptMacros = new SortedDictionary<string, string>(new StringLengthComparer());
        private DispatcherTimer autoscriptTimer;
        private bool autoscriptTimerFirst = true;
        private long autoScriptTimerTicked = 0;
        private DispatcherTimer shutdownTimer;

        private List<string> checkedScripts = new List<String>();
        private List<string> testScripts = new List<String>();

        private bool forceError = false;
        private UInt32 forceErrorSendId = 0U;
        private int sendIdCounter = 1;
        private long autosscriptTimerTicks = 0;
        private List<long> autosscriptTimerDurationAvg = new List<long>();
        private int currentAutoTimerInterval = 75;

        private AircraftConfiguration currentConfig = null;
        private string lastAircraft = null;
        private int aliveCounter = 0;

        private Dictionary<EVENTS, List<string>> mapListenerToCode = new Dictionary<EVENTS, List<string>>();
        private Dictionary<string, EVENTS> mapEvtToListener = new Dictionary<string, EVENTS>();

        /// <summary>
        /// Cross-thread inboxes: ConcurrentQueue lets other threads enqueue without locking, while
        /// the window's dispatcher timers dequeue on the UI thread; _start and _stop are drained by
        /// ShutdownTimer_Tick.
        /// </summary>
        public readonly ConcurrentQueue<AircraftConfiguration> _start = new ConcurrentQueue<AircraftConfiguration>();
        public readonly ConcurrentQueue<bool> _stop = new ConcurrentQueue<bool>();
        public readonly ConcurrentQueue<ScriptCall> _scriptFiFo = new ConcurrentQueue<ScriptCall>();
        public readonly ConcurrentQueue<ScriptCall> _finalScriptFifo = new ConcurrentQueue<ScriptCall>();
        public readonly ConcurrentQueue<ScriptCall> _prepareScriptFiFo = new ConcurrentQueue<ScriptCall>();
        public readonly ConcurrentQueue<string> _parseScriptFiFo = new ConcurrentQueue<string>();
        public readonly ConcurrentQueue<string> _winScriptFiFo = new ConcurrentQueue<string>();

        private bool errorState = false;
        private bool ClearToWriteLvars = false;
        private int ClearToWriteCounter = 0;
        private int stringVarsUpdate = 0;

        /// <summary>
        /// Counts every exception caught while pumping SimConnect messages, not only access
        /// violations; in this file it is reset only when the restart threshold is reached.
        /// </summary>
        private int AccessViolationExceptionCounter = 0;
        private List<string> lVarKeys = new List<string>();
        private List<PausedScript> pausedScripts = new List<PausedScript>();
        private List<string> oneShotScripts = new List<string>();
        private Dictionary<string, ScriptCall> repeatingScripts = new Dictionary<string, ScriptCall>();
        private Random rnd = new Random();
        private Dictionary<uint, int> exCounter = new Dictionary<uint, int>();
        private Dictionary<string, ISpeechSynWrapper> ttsStack = new Dictionary<string, ISpeechSynWrapper>();
        private List<ScriptCall> ttsBlockingStack = new List<ScriptCall>();
        private Dictionary<string, TormeLia.Audio.NAudioSignalGenerator> signalStack = new Dictionary<string, TormeLia.Audio.NAudioSignalGenerator>();
        
        private List<string> environmentVariables = new List<string>();

        private string lastSelectedVoice = "X";
        private int lastSelectedVoiceVolume = 100;
        private int lastSelectedVoiceRate = 0;
        private int lastSelectedVoiceBalance = 0;
        private int lastSelectedVoiceDevice = -1;
        private string lastSelectedVoiceEffects = "";
        private string lastSelectedVoiceMixFile = "";

        private Dictionary<string, string[]> scriptFileCache = new Dictionary<string, string[]>();
        private Dictionary<string, Conversation> conversationStack = new Dictionary<string, Conversation>();

        private ScriptStack checkListStack = new ScriptStack();
        private List<string> checkListSubLabels = new List<string>();
        private string checkListVarName = null;
        private int waitingRepeatMillis = 10000;
        private bool waitingForConfirmation = false;
        private bool checklistBlocked = false;
        private bool checklistPaused = false;
        private long waitingStartedAtTicks = 0;
        private int waitingRepeatCounter = 0;
        private string lastChecklistCommand = null;
        private long checklistContinueAtTicks = 0;

        private string checklistReminderScript = null;
        private List<string> checklistCustomConfirmation = new List<string>();

        private int mediaPlayerVolume = 100;
        private Dictionary<Uri, TormeLia.Audio.NAudioPlayerWrapper> mediaPlayerTasks = new Dictionary<Uri, TormeLia.Audio.NAudioPlayerWrapper>();
        private SimVar bvarMapTrigger = null;
        private bool addBvarTrigger = false;
        private List<string> bvarLvarMaps = new List<string>();
        private Dictionary<string, int> FailedCommandsCount = new Dictionary<string, int>();

        private List<string> createObjCmds = new List<string>();
        private List<string> createObjIdvars = new List<string>();
        private List<string> sendObjRouteCmds = new List<string>();

        private List<string> InputEventsToQuery = new List<string>();
        private List<LVarValue> InputEventResultStack= new List<LVarValue>();

        private ScriptObserver scriptObserver;
        private string aiExpFilename = null;

        private System.Net.WebClient httpClient;
        public bool LvarsInSimconnect=false;

        private Dictionary<string, HidLibrary.HidDevice> hidDevices = new Dictionary<string, HidLibrary.HidDevice>();

        private WindowsScriptHost winScriptHost = null;

        private List<string> chatGptMessages = new List<string>();
        private List<string> geminiMessages = new List<string>();

        private VoiceControl.IDictationEngineWrapper currentDictation;
        private DispatcherTimer voiceRecTimer;

        /// <summary>
        /// Only wires events and creates timers; none is started here, so polling begins in
        /// WindowLoaded. The sus and strSus buffers are sized to 600 and 25 entries, and
        /// WindowLoaded shrinks sus to 200 in offline mode.
        /// </summary>
        public ScriptHandlerWorker(bool offlineMode)
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(WindowLoaded);
			this.Closing += new System.ComponentModel.CancelEventHandler(WindowClosing);

            connectionTimer = new DispatcherTimer();
			connectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			connectionTimer.Tick += new EventHandler(connectionTimer_Tick);

            voiceRecTimer = new DispatcherTimer();
            // TimeSpan(0, 1, 0) is hours, minutes, seconds, so this timer ticks once a minute.
            voiceRecTimer.Interval = new TimeSpan(0, 1, 0);
            voiceRecTimer.Tick += VoiceRecTimer_Tick;

            // Field initializers run before the constructor body, so the false initializer on the
            // field below is always overwritten by this assignment.
            this.offlineMode = offlineMode;

            bvarMapTrigger = new SimVar();
            // A ready-made write of 1 to this variable, built once and reused.
            bvarMapTrigger.var = "(>L:AAO_INPUT_ACTION, Bool)";
            bvarMapTrigger.value = 1;

            sus.vars = new SingleVar[600];
            strSus.vars = new SingleStrVar[25];
        }

        private bool offlineMode = false;

        /// <summary>
        /// The shutdown timer is started first, in both modes, so queued start and stop requests
        /// are processed even when no SimConnect session exists; the autoscript timer is created
        /// with a 35 ms interval but left stopped here.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
		{
            shutdownTimer = new DispatcherTimer();
			shutdownTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			shutdownTimer.Tick += new EventHandler(ShutdownTimer_Tick);
			shutdownTimer.Start();

            autoscriptTimer = new DispatcherTimer();
            autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, 35);
            autoscriptTimer.Tick += new EventHandler(AutoscriptTimer_Tick);

            // Moves the window off-screen so it stays invisible while still owning a real window
            // handle that can receive posted messages.
            Top = -10000;
            Left = -10000;

            if (offlineMode) {
                Sim = new SimConnectWrapperOffline();
                sus.vars = new SingleVar[200]; // static buffer for SimConnect, reduce for offline

                exCounter.Clear();
                errorState = false;
                aliveCounter = 0;
                exCounter.Clear();
                this.connectionTimer.Stop();

                // Reports the module alive with state 0, the same report the online path sends
                // after a successful connect.
                MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 0));
                // At first load currentConfig is usually still null; scripts then start when a
                // configuration arrives through _start.
                if (currentConfig!=null) {
                    InitScripts(currentConfig);
                }
            } else {
                // The window handle exists only once the window is loaded, which is why the hook
                // is installed here rather than in the constructor; AddHook routes every window
                // message through HandleSimConnectEvents.
                handle = new WindowInteropHelper((Window)this).Handle;
                handleSource = (HwndSource)HwndSource.FromHwnd(handle);
                handleSource.AddHook(HandleSimConnectEvents);

                this.connectionTimer.Start();
                // Calls the tick directly so the first connection attempt happens immediately
                // instead of 250 ms later.
                this.connectionTimer_Tick((object)null, (EventArgs)null);
            }
        }

        /// <summary>
        /// Creates the observer window lazily and keeps a single instance; a second call only
        /// brings the existing one into view.
        /// </summary>
        private void OpenScriptObserver() {
            if (scriptObserver == null) {
                scriptObserver = new ScriptObserver();
                scriptObserver.Closing += ScriptObserver_Closing;
                scriptObserver.Show();
            } else {
                scriptObserver.BringIntoView();
            }
        }

        /// <summary>
        /// Errors from closing are swallowed so a failing observer cannot stop the caller.
        /// </summary>
        private void CloseScriptObserver() {
            if (scriptObserver != null) {
                try {
                    scriptObserver.Close();
                } catch { }
            }
        }

        /// <summary>
        /// Clearing the reference lets the next OpenScriptObserver create a fresh window, and the
        /// virtual event tells the main window that the observer is gone.
        /// </summary>
        private void ScriptObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            scriptObserver = null;
            MainWindow._InputEventQueue.Enqueue(new AaoVirtualEvent("SCRIPTOBSERVERCLOSED"));
        }

        /// <summary>
        /// Runs every 250 ms on the UI thread. All pending configurations are dequeued and
        /// initialised in arrival order before the stop queue is checked, so a start and a stop
        /// queued together are both applied, start first.
        /// </summary>
        private void ShutdownTimer_Tick(object sender, EventArgs e)
        {
            AircraftConfiguration acg;

            while (_start.TryDequeue(out acg))
            {
                InitScripts(acg);
            }

            bool Dummy;
            if (_stop.TryDequeue(out Dummy))
            {
                // Scripts are cleared and simpaused set before the timers stop and the window
                // closes, so no timer tick runs against half-torn-down state.
                this.ClearScripts();
                simpaused = true;
                this.shutdownTimer.Stop();
                this.autoscriptTimer.Stop();
                voiceRecTimer.Stop();

                // Close raises Closing, which runs WindowClosing below.
                this.Close();
            }
        }

        /// <summary>
        /// Each helper window is closed inside its own try so one failure does not skip the others
        /// or the final ButtonClose_Click.
        /// </summary>
        private void WindowClosing(object sender, EventArgs e)
        {
            if (winScriptHost != null) {
                try {
                    winScriptHost.Close();
                } catch { }
            }
            if (scriptObserver != null) {
                try {
                    scriptObserver.Close();
                } catch { }
            }
            this.ButtonClose_Click((object)null, (RoutedEventArgs)null);
        }

        /// <summary>
        /// Attempts a connection only while Sim is null. Any exception from creating the SimConnect
        /// session or from InitDataRequest counts as one failed attempt; success resets the error
        /// bookkeeping, stops the timer and restarts scripts for the current configuration.
        /// </summary>
        private void connectionTimer_Tick(object sender, EventArgs e)
        {
            if (this.Sim == null)
            {
                try
                {
                    SimConnect myConnect = new SimConnect("ScriptHandler", handle, (uint)WM_USER_SIMCONNECT, null, 0);
                    this.Sim = new SimConnectWrapper(myConnect);
                    this.InitDataRequest();
                    exCounter.Clear();
                    errorState = false;
                    aliveCounter = 0;
                    exCounter.Clear();
                    this.connectionTimer.Stop();
                    MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 0));
                    if (currentConfig != null) {
                        InitScripts(currentConfig);
                    }
                }
                catch
                {
                    this.errorTimeout++;
                }                
            }
            // Checked on every tick, so the timer stops for good once more than 600 attempts have
            // failed.
            if (this.errorTimeout > 600)
                this.connectionTimer.Stop();
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch block below receive corrupted-state
        /// exceptions such as AccessViolationException raised inside native SimConnect code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private IntPtr HandleSimConnectEvents(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool isHandled)
        {
            // Disposal happens inside the message hook on the UI thread; if Dispose throws, Sim is
            // still nulled so a later connection attempt can start over.
            if (this.shutdownSimConnect)
            {
                this.shutdownSimConnect = false;
                try
                {
                    if (this.Sim != null)
                    {
                        this.Sim.Connect.Dispose();
                        this.Sim = null;
                    }
                }
                catch
                {
                    this.Sim = null;
                }
            }
            else
            {
                // Messages other than the SimConnect id are left unhandled so WPF processes them
                // normally.
                isHandled = false;
                try
                {
                    if (message == WM_USER_SIMCONNECT)
                    {
                        isHandled = true;
                        if (this.Sim != null)
                            this.Sim.Connect.ReceiveMessage();
                    }
                }
                catch (System.Exception e)
                {
                    profile.logIt("SH: " + e.Message + " in SimConnect. " + (this.currentConfig != null ? this.currentConfig.aircraftId : "no AC"));
                    ++this.AccessViolationExceptionCounter;
                    // With a threshold of 5, the fifth exception logs, resets the counter,
                    // disconnects and starts the autoscript timer. A threshold of 0 makes this
                    // test always true, but the inner check then skips the restart, so 0 turns
                    // automatic restarts off.
                    if (this.AccessViolationExceptionCounter >= profile.ExceptionThreshold)
                    {
                        if (profile.ExceptionThreshold != 0)
                        {
                            profile.logIt("SH: AccessViolationException overflow - restarting");
                            this.AccessViolationExceptionCounter = 0;
                            this.ButtonDisconnect_Click((object)null, (RoutedEventArgs)null);
                            this.autoscriptTimer.Start();
                        }
                    }
                }
            }
            // The return value becomes the message result only for messages marked handled.
            return IntPtr.Zero;
        }
    }
}
