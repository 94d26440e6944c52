using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using NAudio.Midi;
using TormeLia.SaitekPanels;
using TormeLia.Scripting;
using TormeLia.WebAPI.JSON;

namespace TormeLia
{
    /// <summary>
    /// MainWindow's fields, Win32 imports, constructor and the handlers the other pieces name.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Win32

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool GetCursorPos(ref Win32Point pt);
        /// <summary>
        /// The RECT is read into a Rectangle: X/Y hold left/top, Width/Height hold right/bottom.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool GetWindowRect(IntPtr hwnd, out System.Drawing.Rectangle lpRect);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadCursorFromFile(string lpFileName);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetSystemCursor(IntPtr hcur, uint id);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool DestroyCursor(IntPtr hCursor);

        private const uint OCR_NORMAL = 32512;
        /// <summary>
        /// SystemParametersInfo with SPI_SETCURSORS reloads the system cursors, undoing a
        /// replacement made by SetSystemCursor. OCR_NORMAL is the id of the standard arrow cursor.
        /// </summary>
        private const uint SPI_SETCURSORS = 0x0057;

        #endregion

        #region SimConnect

        /// <summary>
        /// Custom window message id that SimConnect posts to this window; it is matched in
        /// HandleSimConnectEvents.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 13485;
        /// <summary>
        /// IntPtr.Zero until the window handle is taken.
        /// </summary>
        private IntPtr handle = IntPtr.Zero;
        private HwndSource handleSource = (HwndSource)null;

        private const int CLIENT_AREA_SIZE = 7504;
        public Simulator mySim;
        private bool shutdownSimConnect;
        private DispatcherTimer connectionTimer;
        private DispatcherTimer disconnectTimer;
        private DispatcherTimer moduleWDTimer;
        private DispatcherTimer xPlaneDataTimer;
        private DispatcherTimer joystickTimer;
        private DispatcherTimer processingTimer;
        private DispatcherTimer voiceRecTimer;
        private DispatcherTimer enumInputEventTimer;
        private int errorTimeout;
        public volatile bool simpaused;
        private bool forceError = false;
        private UInt32 forceErrorSendId = 0U;
        private int AccessViolationExceptionCounter = 0;
        private int SimConnectExceptionCounter = 0;
        private bool ledOn = false;

        /// <summary>
        /// These are the next ids to hand out. They start at the base values, and each binding
        /// takes the current value before the counter moves on.
        /// </summary>
        private DEFINITIONS currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;
        private EVENTS currentEvent = EVENTS.ASSIGNED_EVENT_BASE;
        public INPUT_EVENTS currentHotKeyEvent = INPUT_EVENTS.HOTKEY_EVENT_BASE;

        private acStruct currentAircraftTitle;
        private userDataStruct currentAircraftData;
        private axisValueStruct axval;
        private caJsonStruct lvarDefJson;
        private LvarDefCommObj lVarDefComm = new LvarDefCommObj() { lvars = new List<string>() };
        private int lvarDefCounter = 0;
        private TimedMessageBox lvarDefMsg;
        private string airFile = null;
        private bool SimulationRunning = false;
        private bool ViewReady = false;
        private bool PositionInitialized = false;
        private int PosInitCounter = 0;
        private bool reloadPlan = false;
        private int reloadCount = 0;
        /// <summary>
        /// Whether an aircraft is loaded and its assignments are being processed.
        /// </summary>
        public static volatile bool ProcessingActive = false;

        private List<uint> activeDownEvents = new List<uint>();
        private List<uint> pendingUpEvents = new List<uint>();

        #endregion

        #region Configuration and input

        public AircraftConfiguration currentConfig = null;
        public FlightPlan currentPlan;
        public volatile int GlobalAxisLayer;

        /// <summary>
        /// Aircraft ids queued from other threads; moduleWDTimer_Tick loads one per tick.
        /// </summary>
        public readonly ConcurrentQueue<string> _LoadConfig = new ConcurrentQueue<string>();
        /// <summary>
        /// Module states reported by the handler threads and shown on the connection LED.
        /// </summary>
        public readonly ConcurrentQueue<ModuleState> _ModuleAlive = new ConcurrentQueue<ModuleState>();
        /// <summary>
        /// Set before each handler thread is started.
        /// </summary>
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);

        private SharpDX.DirectInput.DirectInput directInput;
        public List<ActiveJoystick> allJoysticks = new List<ActiveJoystick>();
        private List<ActiveJoystick> activeJoysticks = new List<ActiveJoystick>();
        private Dictionary<string, int> joyerrs = new Dictionary<string, int>();
        private List<GlobalHotkey> keyboardAssignments = new List<GlobalHotkey>();
        private List<GlobalHotkey> voiceControls = new List<GlobalHotkey>();
        private List<GlobalHotkey> slowTurns = new List<GlobalHotkey>();
        private Dictionary<string, GlobalHotkey> fastTurns = new Dictionary<string, GlobalHotkey>();
        private List<GlobalAxis> selectedAxis = new List<GlobalAxis>();
        private List<GlobalHotkey> selectedButtons = new List<GlobalHotkey>();
        private List<uint> activeKeys = new List<uint>();
        private GlobalAxis changingAxis;
        private GlobalHotkey changingButton;
        private bool chacancelled = false;
        private bool chbcancelled = false;
        private int controlsHashCode = 1;
        private bool mouseHookRequired = false;
        private bool tillerActive = false;

        public List<MidiDeviceInfo> midiInputDevices = new List<MidiDeviceInfo>();
        public List<MidiDeviceInfo> midiOutputDevices = new List<MidiDeviceInfo>();
        private Dictionary<MidiIn, int> activeMidiInputs = new Dictionary<MidiIn, int>();
        public Dictionary<int, MidiOut> activeMidiOutputs = new Dictionary<int, MidiOut>();

        public List<SaitekPanel> activeSaitekPanels = new List<SaitekPanel>();
        public List<BacklitPanel> biplist = new List<BacklitPanel>();
        private Dictionary<string, string> vidpid = new Dictionary<string, string>();
        private bool fipsPresent = false;
        private bool panelsPresent = false;

        private vJoySdk.VJoyWrapper vJoystick;
        private ViGEmWrapper viGemWrapper;

        #endregion

        #region Mouse yoke and simulator window

        private SimConnectDefinitions.MouseAxis currentMouseAxis;
        private SimConnectDefinitions.MOUSE_ACTION mouseYokeActive = SimConnectDefinitions.MOUSE_ACTION.NONE;
        private bool disableMouseYoke = false;
        private double lastMouseX;
        private double lastMouseY;
        /// <summary>
        /// IntPtr.Zero means no cursor handle is held.
        /// </summary>
        private IntPtr InvisibleCursor = IntPtr.Zero;
        private Process SimProc;
        private IntPtr simulatorhWnd = IntPtr.Zero;

        #endregion

        #region Handlers, threads and dialogs

        private Thread scriptHandlerThread;
        private Thread fipHandlerThread;
        private Thread panelHandlerThread;
        private Thread desktopFipHandlerThread;
        private Thread webFipHandlerThread;
        private Thread desktopWebHandlerThread;
        private Thread canDeviceHandlerThread;
        private Thread wthandlerThread;
        private Thread actionRecorderThread;
        private Thread voiceRecognizerThread;

        private FIPHandler fipHandler;
        private PanelHandler panelHandler;
        private VirtualGauges.DesktopFIPHandler desktopFipHandler;
        private VirtualGauges.WebFIPHandler webFipHandler;
        private VirtualGauges.DesktopWebHandler desktopWebHandler;
        private CAN.CANDeviceHandler canDeviceHandler;
        private WearAndTear.WTHandler activeWth;
        public Recording.ActionRecorder actionRecorder;

        private CAN.CANInterfaceSelection canDlg;
        private CAN.CANMonitor canObs;
        private EditScripts editDialog;
        private EventObserver eventObserver;
        private VariableObserver variableObserver;
        private ScriptFileRunner scriptFileRunner;
        private Recording.ActionRecorderDialog scriptRecorder;
        private ScriptRun scriptRun;
        private MIDIDevices midiDlg;
        private MouseTracker myTracker;
        private ShowVoices showVoiceDlg;
        private WearAndTear.WTEditConfig wtsDlg;
        private WearAndTear.WTStatus wtstatusDlg;

        private readonly BackgroundWorker hvarWorker = new BackgroundWorker();
        private System.Windows.Forms.NotifyIcon nIcon;
        private ImageSource stdIcon;
        private ImageSource vrecIcon;

        #endregion

        /// <summary>
        /// Source of the window's bindings: Title, MainWindowRowHeight and MenuIcon.
        /// </summary>
        public class MainWindowView
        {
            public string Title { get; set; }
            public GridLength MainWindowRowHeight { get; set; }
            public ImageSource MenuIcon { get; set; }
        }

        public MainWindow()
        {
            // Instance and profile are set before anything else, so code reached from
            // InitializeComponent can already use them.
            Instance = this;
            profile = Definitions.Instance;

            // These lists exist before InitializeComponent, so handlers raised while the XAML
            // loads find them.
            activeHotkeys = new List<GlobalHotkey>();
            pressedComboHotkeys = new List<string>();
            midiEventList = new List<MidiEvent>();
            activeButtonCfgs = new List<GlobalHotkey>();
            midiAxisCfgs = new List<GlobalAxis>();
            comboButtonCfgs = new List<GlobalHotkey>();
            rockerModeEvents = new List<string>();
            // The built-in and the user's control layers, which the assignment dialogs and panels colour by.
            ControlLayerList.Reset(profile.UserLayers);

            // The named controls exist only after this call. Every IsChecked and Header assignment
            // below depends on it.
            InitializeComponent();

            // The setting items show the stored values before WindowLoaded, which may still switch
            // some of them off.
            bAdminStart.IsChecked = profile.AlwaysStartAsAdmin;
            ButtonAutoStart.IsChecked = profile.AutoStart;
            ButtonAutoConnect.IsChecked = profile.AutoConnect;
            ButtonAutoStartSim.IsChecked = profile.AutoStartSimulator;
            ButtonAutoOffline.IsChecked = profile.AutoOfflineMode;
            ButtonAutoOfflineProfile.IsChecked = profile.AutoOfflineConfig != null;
            ButtonAutoMinimize.IsChecked = profile.AutoMinimize;
            ButtonMinimizeToSystemTray.IsChecked = profile.MinimizeToSystemTray;
            ButtonTopMost.IsChecked = profile.BringToFront;
            ButtonForceConnect.IsChecked = profile.ForceConnect;
            ButtonLVarProcessing.IsChecked = profile.LvarsInSimconnect;
            bNetworked.IsChecked = profile.SimConnectNetworked;
            bDesktopFips.IsChecked = profile.EnableDektopFIPs;
            bWebFips.IsChecked = profile.EnableWebFIPs;
            bWebFipsTransparent.IsChecked = profile.WebFipsTransparent;
            bAutoHidePanel.IsChecked = profile.AutoHideIngamePanel;
            bAutoHidePanelBorder.IsChecked = profile.AutoHideIngamePanelBorder;
            bDeskWeb.IsChecked = profile.EnableDektopWebs;
            bLockChangeDlgs.IsChecked = profile.ProtectChangeDlgs;
            bEnableSaitek.IsChecked = profile.EnableSaitekPanels;
            bElectricalSaitek.IsChecked = profile.SaitekIgnorePower;
            bEnableSaitekFips.IsChecked = profile.EnableSaitekFips;
            bEnableMidi.IsChecked = profile.EnableMidi;
            bEnableCAN.IsChecked = profile.CanDevicesEnabled;
            cbFindButton.IsChecked = profile.FindButton;
            cbShowAxisValues.IsChecked = profile.AxisAdvancedMode;
            cbLinkedElements.IsChecked = profile.LinksClosedByDefault;
            cbCaptureDesktop.IsChecked = profile.DesktopCapture;
            cbTtsloopback.IsChecked = profile.PreventVoiceRecLoopback;
            bScErrorThreshold.Header = "Reset connection after " + profile.ExceptionThreshold + " errors";
            // A null AutoOfflineConfig shows as "None", matching the unchecked item above.
            ButtonAutoOfflineProfile.Header = "Load config: " + (profile.AutoOfflineConfig != null ? profile.AutoOfflineConfig : "None");
            // The cloud voice items are enabled only with their keys.
            CheckApiKeys();

            AssemblyName asm = Assembly.GetExecutingAssembly().GetName();
            DataContext = new MainWindowView()
            {
                Title = asm.Name + " " + asm.Version.ToString(3),
                // Header row (menu and top label) in pixels; WindowLoaded adds the saved panel
                // height difference to it.
                MainWindowRowHeight = new GridLength(30),
                MenuIcon = Icon
            };

            this.Loaded += new RoutedEventHandler(WindowLoaded);
            this.Closing += new CancelEventHandler(WindowClosing);
            this.StateChanged += new EventHandler(MainWindow_StateChanged);

            // Connection retry period is 250 ms, as in the script handler.
            connectionTimer = new DispatcherTimer();
            connectionTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            connectionTimer.Tick += new EventHandler(connectionTimer_Tick);

            disconnectTimer = new DispatcherTimer();
            // Once a second the disconnect timer checks whether the simulator process is still
            // running.
            disconnectTimer.Interval = new TimeSpan(0, 0, 1);
            disconnectTimer.Tick += new EventHandler(disconnectTimer_Tick);

            moduleWDTimer = new DispatcherTimer();
            // Besides the module states, each tick loads at most one queued aircraft, so several
            // queued loads take one second each.
            moduleWDTimer.Interval = new TimeSpan(0, 0, 1);
            moduleWDTimer.Tick += new EventHandler(moduleWDTimer_Tick);

            xPlaneDataTimer = new DispatcherTimer();
            xPlaneDataTimer.Interval = new TimeSpan(0, 0, 1);
            xPlaneDataTimer.Tick += new EventHandler(xPlaneDataTimer_Tick);

            // Tray icon: the way back to a window hidden by MinimizeToSystemTray (see
            // MainWindow_StateChanged); WindowClosing removes it.
            nIcon = new System.Windows.Forms.NotifyIcon();
            nIcon.Icon = Properties.Resources.LoAO_Icon;
            nIcon.Text = asm.Name;
            // Show comes first, so a window hidden to the tray is made visible before it is
            // restored and activated.
            nIcon.DoubleClick += delegate
            {
                Show();
                WindowState = WindowState.Normal;
                Activate();
            };
            // The icon is shown from start-up, not only while minimised.
            nIcon.Visible = true;
        }

        /// <summary>
        /// While connected this timer replaces the connection timer: once the simulator process
        /// is gone, the session is dropped and the connection timer looks for it again.
        /// </summary>
        private void disconnectTimer_Tick(object sender, EventArgs e)
        {
            // The offline wrapper has no simulator process and is never dropped here.
            if (Sim != null && !(Sim is SimConnectWrapperOffline) && !IsSimulatorRunning())
            {
                // The click handler serves as the disconnect routine; it gets null sender and
                // args.
                ButtonDisconnect_Click(null, null);
                connectionTimer.Start();
            }
        }

        private void ButtonControl_OnSelect(GlobalHotkey _args)
        {
            // The Contains check keeps the list free of duplicates, so one Remove in the deselect
            // handler clears an item.
            if (!selectedButtons.Contains(_args))
            {
                selectedButtons.Add(_args);
            }
            bCopyButton.Visibility = Visibility.Visible;
        }

        private void ButtonControl_OnDeSelect(GlobalHotkey _args)
        {
            // Removing an item that is not in the list does nothing. The copy button hides only
            // when the last selection goes.
            selectedButtons.Remove(_args);
            if (selectedButtons.Count == 0)
            {
                bCopyButton.Visibility = Visibility.Hidden;
            }
        }

        private void MyAxisControl_OnSelect(GlobalAxis _args)
        {
            // Duplicates are kept out, as for buttons, so one Remove clears an axis.
            if (!selectedAxis.Contains(_args))
            {
                selectedAxis.Add(_args);
            }
            bCopyAxis.Visibility = Visibility.Visible;
        }

        private void MyAxisControl_OnDeSelect(GlobalAxis _args)
        {
            // The copy button hides only when no axis is left selected.
            selectedAxis.Remove(_args);
            if (selectedAxis.Count == 0)
            {
                bCopyAxis.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The change is merged into the edited definition as Chb_OnButtonChange does; the tree
        /// view, when shown, takes the new colours. ChangeWindow_Closed then hooks the joysticks again.
        /// </summary>
        private void ButtonWindow_OnButtonChange(GlobalHotkey _args)
        {
            Chb_OnButtonChange(_args);

            // A hidden tree is left as it is.
            if (tvButtons.Visibility == Visibility.Visible)
            {
                foreach (TreeViewItem tvProf in tvButtons.Items)
                {
                    foreach (TreeViewItem tvButton in tvProf.Items)
                    {
                        // Items without a ButtonEventControl tag keep their colour.
                        if (tvButton.Tag != null && tvButton.Tag is ButtonEventControl)
                        {
                            tvButton.Foreground = ((ButtonEventControl)tvButton.Tag).ItemForeground;
                        }
                    }
                }
            }
        }
            /// <summary>
        /// Polls every joystick and gamepad that has assignments. Button and POV changes go to
        /// the input queue as DOWN/UP events; axis positions go straight to HandleAxisUpdate.
        /// A device that cannot be read is skipped and noted in joyerrs, which is logged on exit.
        /// While a mouse axis mode is on without the mouse hook, the cursor position is read here
        /// and a move is fed to MouseHook_MouseAction as the hook would.
        /// </summary>
        private void JoystickTimer_Tick(object sender, EventArgs e)
        {
            if (mouseYokeActive != SimConnectDefinitions.MOUSE_ACTION.NONE && profile.MouseYokeTrim != MOUSE_YOKE_TRIM.BUTTON && !profile.DisableMouseYokeRB)
            {
                Point mouse = GetMousePosition();
                // Only an actual cursor move is passed on.
                if (mouse.X != lastMouseX || mouse.Y != lastMouseY)
                    MouseHook_MouseAction(new Helpers.MouseArgs((int)Helpers.MouseMessages.WM_MOUSEMOVE, (int)mouse.X, (int)mouse.Y, 0));
            }
            foreach (ActiveJoystick joy in activeJoysticks)
            {
                if (!joy.UpdateState())
                {
                    // The message is the key, so a device that keeps failing leaves a single entry
                    // instead of one per tick.
                    joyerrs["Joystick read failed: " + joy.DisplayText] = 1;
                    continue;
                }
                foreach (GlobalHotkey ghk in joy.buttonCfgs)
                {
                    ProcessGamepadButton(ghk, joy);
                }
                foreach (GlobalHotkey ghk in joy.comboCfgs)
                {
                    ProcessGamepadButton(ghk, joy);
                }
                // Buttons are still processed without a simulator. Axes are skipped, since
                // HandleAxisUpdate would drop them anyway.
                if (Sim == null)
                {
                    continue;
                }
                // For a DirectInput device pad stays a default state. An XInput pad is read once
                // per tick, and only when it has axis assignments.
                SharpDX.XInput.Gamepad pad = new SharpDX.XInput.Gamepad();
                if (joy.joystick == null && joy.axisCfgs.Count > 0)
                {
                    pad = joy.gamepad.GetState().Gamepad;
                }
                foreach (GlobalAxis ga in joy.axisCfgs)
                {
                    // An axis on the active layer always passes. A layer 0 axis also passes on
                    // every other layer unless it is LayerExclusive. With GlobalAxisLayer 2, axes
                    // of layer 2 and non-exclusive layer 0 axes are read, and an exclusive layer 0
                    // axis is skipped.
                    if (ga.ControlLayer != GlobalAxisLayer && (ga.ControlLayer != 0 || ga.LayerExclusive))
                    {
                        continue;
                    }
                    int value = joy.joystick != null
                        ? ActiveJoystick.GetAxisValue(joy.joyState, ga.GetJoystickStateProperty())
                        : ActiveJoystick.GetAxisValue(pad, ga.GetJoystickStateProperty());
                    // Only values of 0 and above are handed on; a negative result is skipped.
                    if (value >= 0)
                    {
                        HandleAxisUpdate(false, ga, value);
                    }
                }
            }
        }

        /// <summary>
        /// Takes a new device position for an axis assignment and hands the translated value to
        /// its target. A polled joystick only sends when the (filtered) position changed;
        /// forceUpdate (MIDI, where each message is a change) always sends. In trigger mode the
        /// axis works as a button: moving in the trigger direction holds its hidden hotkey,
        /// anything else releases it.
        /// </summary>
        private void HandleAxisUpdate(bool forceUpdate, GlobalAxis ga, int value)
        {
            SimConnectDefinitions.FlightSimAxis fsa = ga.assignedAxis;
            if (fsa == null || Sim == null)
            {
                return;
            }
            if (ga.valueStack == null)
            {
                ga.InitializeValueStack();
            }
            // The first reading after loading (empty stack) is the starting value: no trigger, sent once.
            bool first = ga.valueStack.Count == 0;
            // current is read back from CurrentValue rather than taken from value, so the
            // comparisons below use what the axis stored.
            int previous = ga.CurrentValue;
            ga.CurrentValue = value;
            int current = ga.CurrentValue;
            if (first)
            {
                // With previous equal to current, the first reading never fires a trigger.
                previous = current;
            }

            if (fsa.TriggerMode && fsa.triggerHotkey != null)
            {
                GlobalHotkey thk = fsa.triggerHotkey;
                // Fire is worked out again on every reading, so a held trigger is released as soon
                // as the axis stops moving in its direction, even when the same value repeats.
                // With triggerDir UP, 100 then 120 fires and holds; a following 120 or 110
                // releases.
                bool fire = (current > previous && (fsa.triggerDir == TRIGGER_DIRECTION.UP || fsa.triggerDir == TRIGGER_DIRECTION.BOTH)) ||
                            (current < previous && (fsa.triggerDir == TRIGGER_DIRECTION.DOWN || fsa.triggerDir == TRIGGER_DIRECTION.BOTH));
                // The activeHotkeys check keeps further movement in the same direction from
                // sending a second down action while the hotkey is held.
                if (fire && !activeHotkeys.Contains(thk))
                {
                    // The hidden hotkey only carries the axis event name: a script is run as one,
                    // a simulator event is bound once (the cache hands back the axis's own id);
                    // without an event name (keys only, or a variable target) only the keys are sent.
                    SimConnectDefinitions.FlightSimEvent downEvent = thk.downEvent?.SimulatorEventName != null ? thk.downEvent : null;
                    if (downEvent != null && profile.IsScript(downEvent.SimulatorEventName))
                    {
                        downEvent.type = SimConnectDefinitions.FS_EVENT_TYPE.SCRIPT;
                    }
                    else if (downEvent != null && downEvent.attachedEvent == EVENTS.NO_EVENT && !(Sim is SimConnectWrapperOffline))
                    {
                        // Post-increment: Bind gets the current id and the counter moves on, so no
                        // two bindings made here share an id.
                        downEvent.Bind(Sim, currentEvent++);
                    }
                    thk.Clicked(WindowState, profile.FindButton);
                    CallKeyAction(downEvent);
                    if (fsa.HasVirtualKey())
                    {
                        SendVirtualKeys(fsa);
                    }
                    activeHotkeys.Add(thk);
                }
                else if (!fire && activeHotkeys.Contains(thk))
                {
                    if (fsa.HasVirtualKey())
                    {
                        ReleaseVirtualKeys(fsa);
                    }
                    thk.Released(WindowState, DateTime.Now.Ticks, profile.FindButton);
                    activeHotkeys.Remove(thk);
                }
                // In trigger mode no axis value ever reaches a target; the axis only drives its
                // hidden hotkey.
                return;
            }

            // For a polled axis an unchanged position stops here. MIDI passes forceUpdate, so a
            // repeated controller value is still sent.
            if (!forceUpdate && !first && current == previous)
            {
                return;
            }
            // Inside a margin the value is sent once, on entering it.
            if (!fsa.IsInRange(current))
            {
                return;
            }
            double translated = fsa.Translate(current);
            // Even after a position change, onChangeOnly drops a translated value equal to the
            // last one sent. lastValue is updated below only for values that get through.
            if (fsa.onChangeOnly && translated == fsa.lastValue)
            {
                return;
            }
            fsa.lastValue = translated;

            try
            {
                if (fsa.HasVirtualAxis())
                {
                    if (fsa.vAxis != null && vJoystick != null)
                    {
                        // Convert.ToInt32 rounds halves to the nearest even integer, so 2.5 gives
                        // 2 and 3.5 gives 4.
                        if (fsa.vAxis.type == vJoySdk.VJOY_AXIS_TYPE.POV)
                            vJoystick.SetContPov(Convert.ToInt32(translated), fsa.vAxis.deviceId, fsa.vAxis.povId);
                        else
                            vJoystick.SetAxis(Convert.ToInt32(translated), fsa.vAxis.deviceId, fsa.vAxis.axis.ToString());
                    }
                    if (fsa.vGEmAxis != null && viGemWrapper != null)
                    {
                        // Convert.ToInt16 throws OverflowException outside -32768..32767, and
                        // Convert.ToByte throws it outside 0..255. The catch below takes it, so
                        // that reading is dropped.
                        if (fsa.vGEmAxis.type == ViGEmSdk.VIGEM_AXIS_TYPE.AXIS)
                            viGemWrapper.SetAxisValue(fsa.vGEmAxis.axisName, Convert.ToInt16(translated));
                        else
                            viGemWrapper.SetSliderValue(fsa.vGEmAxis.sliderName, Convert.ToByte(translated));
                    }
                    if (fsa.vMouseAxis != null)
                    {
                        // The cursor moves along one screen axis only; the other coordinate is
                        // kept from its current position.
                        Point pos = GetMousePosition();
                        if (fsa.vMouseAxis.type == vMouseSdk.VMOUSE_AXIS_TYPE.X)
                            SetCursorPos(Convert.ToInt32(translated), Convert.ToInt32(pos.Y));
                        else
                            SetCursorPos(Convert.ToInt32(pos.X), Convert.ToInt32(translated));
                    }
                }
                else if (fsa.ScriptVariableName != null)
                {
                    // Invariant culture always writes a decimal point whatever the user's locale.
                    // For example, 0.25 for variable X gives "0.25 (>X)", not "0,25 (>X)".
                    string code = translated.ToString(System.Globalization.CultureInfo.InvariantCulture) + " (>" + fsa.ScriptVariableName + ")";
                    ScriptHandler.Instance._scriptFiFo.Enqueue(new ScriptCall(code));
                }
                else if (fsa.MsfsInputEventName != null)
                {
                    // Without a connection, or for an input event name that is not in
                    // SimVarCache.InputEvents, nothing is sent and nothing is logged.
                    if (Sim.Connect != null && SimVarCache.InputEvents.TryGetValue(fsa.MsfsInputEventName, out ulong id))
                    {
                        Sim.Connect.SetInputEvent(id, translated);
                    }
                }
                else if (fsa.SimulatorVariableName != null)
                {
                    // axval is one shared field, refilled before every write.
                    axval.dValue = translated;
                    Sim.SetDataOnSimObject(fsa.attachedDefinition, Microsoft.FlightSimulator.SimConnect.SimConnect.SIMCONNECT_OBJECT_ID_USER,
                        Microsoft.FlightSimulator.SimConnect.SIMCONNECT_DATA_SET_FLAG.DEFAULT, axval);
                }
                else if (fsa.SimulatorEventName != null)
                {
                    if (profile.IsScript(fsa.SimulatorEventName))
                    {
                        ScriptHandler.Instance._scriptFiFo.Enqueue(new ScriptCall(translated, fsa.SimulatorEventName));
                    }
                    else
                    {
                        Sim.TransmitClientEvent(Microsoft.FlightSimulator.SimConnect.SimConnect.SIMCONNECT_OBJECT_ID_USER,
                            fsa.attachedEvent, EncodeDouble(translated), NOTIFICATION_GROUPS.EVENT_GROUP,
                            Microsoft.FlightSimulator.SimConnect.SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing target call is always dropped; it is logged only while control
                // tracking is on.
                if (Definitions.TrackControls)
                {
                    profile.logIt("Axis update error " + ga.Assigned + " " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Short MIDI messages from a started input: note on/off and control change become
        /// MidiEvents of this device (event id = note or controller number, data = velocity or
        /// value; a note off is data 0) and are queued like the SysEx messages.
        /// </summary>
        private void MidiInput_MessageReceived(object sender, MidiInMessageEventArgs e)
        {
            try
            {
                // A message from an input no longer in activeMidiInputs, or with no parsed event,
                // is ignored.
                if (!activeMidiInputs.TryGetValue((MidiIn)sender, out int midiDeviceId) || e.MidiEvent == null)
                {
                    return;
                }
                NAudio.Midi.MidiEvent me = e.MidiEvent;
                MidiEvent mEv = null;
                // NoteOnEvent is tested before NoteEvent because in NAudio it derives from
                // NoteEvent; this order keeps the note-on velocity. A note-on with velocity 0
                // passes through with data 0, the same as a note off.
                if (me is NoteOnEvent)
                {
                    NoteOnEvent non = (NoteOnEvent)me;
                    mEv = new MidiEvent(midiDeviceId, me.Channel, non.NoteNumber, non.Velocity);
                }
                else if (me is NoteEvent && me.CommandCode != MidiCommandCode.KeyAfterTouch)
                {
                    // Key aftertouch is also a NoteEvent and is excluded above. What remains here
                    // is a note off, queued with data 0.
                    mEv = new MidiEvent(midiDeviceId, me.Channel, ((NoteEvent)me).NoteNumber, 0);
                }
                else if (me is ControlChangeEvent)
                {
                    ControlChangeEvent cce = (ControlChangeEvent)me;
                    // The controller enum is cast to its number, which becomes the event id.
                    mEv = new MidiEvent(midiDeviceId, me.Channel, (int)cce.Controller, cce.ControllerValue);
                }
                // Other short messages, such as pitch bend or program change, leave mEv null and
                // are dropped.
                if (mEv != null)
                {
                    _InputEventQueue.Enqueue(mEv);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here and not rethrown from the MIDI input callback.
                this.profile.logIt("MIDI message error " + ex.Message);
            }
        }
    }
}
