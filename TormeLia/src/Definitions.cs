/*
 * Holds the program-wide profile as one lazily created instance that every part reads.
 * Construction sets the folder paths, starts a one-second timer, loads the settings and the stored
 * data, then reads the simulator's packages path. The settings live in a Parameters object saved
 * as JSON, and most public properties just read and write its fields, so any change shows in the
 * next save. Log lines and saves both go through the timer: logIt queues lines and the tick
 * flushes them, then writes the databases once configChanged is set. Command-line tracing
 * switches, path helpers, recent filter strings and small process and role checks complete the
 * shared state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TormeLia.CAN;
using TormeLia.SaitekPanels;
using TormeLia.VirtualGauges;

namespace TormeLia
{
    /// <summary>
    /// The profile: one instance (Instance) that every part reads. It holds the stored settings
    /// (Parameters, saved as JSON by property name), the databases (configurations, scripts,
    /// custom events, blacklist, BVar mappings, wear and tear templates, gauge layouts), the
    /// folders the program uses and its log. Settings and databases live in the user's local
    /// application data folder; the user's own files (scripts, sounds, grammars, plugins, web
    /// files, screenshots, backups) in "TormeLia Files" under the user's documents.
    /// </summary>
    public partial class Definitions
    {
        #region Instance
        /// <summary>
        /// Guards the first creation, so two threads asking at once do not build two profiles.
        /// </summary>
        private static readonly object instanceLock = new object();
        private static Definitions instance;

        /// <summary>
        /// The first access runs the whole constructor, reading settings and databases under the
        /// lock; every later call returns the same object.
        /// </summary>
        public static Definitions Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                        instance = new Definitions();
                    return instance;
                }
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Group names used as fixed labels for the variable and script kinds.
        /// </summary>
        public const string LVAR_GROUP = "Local Variables";
        public const string HVAR_GROUP = "HVars";
        public const string BVAR_GROUP = "BVars";
        public const string IE_GROUP = "Input Events";
        public const string BIP_SCRIPT_GROUP = "Saitek BIP scripts";

        /// <summary>Prefixes of the variables a script reads and writes.</summary>
        public static readonly string[] varGetHeaders = { "(A:", "(L:", "(E:", "(P:", "(H:", "(B:", "(C:", "(Z:" };
        /// <summary>
        /// Same order as varGetHeaders: entry i here is entry i there with &gt; after the
        /// parenthesis, e.g. (L: and (&gt;L:.
        /// </summary>
        public static readonly string[] varSetHeaders = { "(>A:", "(>L:", "(>E:", "(>P:", "(>H:", "(>B:", "(>C:", "(>Z:" };

        /// <summary>
        /// Feet in one nautical mile: 1852 m times 3.28084 is about 6076.12 ft.
        /// </summary>
        public const double NmInFeet = 6076.11549;
        /// <summary>
        /// Feet per meter, so meters times this gives feet (10 m is 32.8084 ft).
        /// </summary>
        public const double MetersInFeet = 3.28084;
        /// <summary>
        /// Matches only unsigned whole numbers made of digits: "42" passes, while "", "-1" and
        /// "4.2" do not.
        /// </summary>
        public static readonly Regex intRegex = new Regex("^[0-9]+$");

        /// <summary>The program's own images, as pack URIs (callers build BitmapImages from them).</summary>
        public const string iconConnected = "pack://application:,,,/WelbeVia;component/Resources/connected.png";
        public const string iconDisConnected = "pack://application:,,,/WelbeVia;component/Resources/disconnected.png";
        public const string iconLedOn = "pack://application:,,,/WelbeVia;component/Resources/ledon.png";
        public const string iconLedRed = "pack://application:,,,/WelbeVia;component/Resources/ledred.png";
        public const string iconLedRedOff = "pack://application:,,,/WelbeVia;component/Resources/ledredoff.png";
        public const string iconLedRedOn = "pack://application:,,,/WelbeVia;component/Resources/ledredon.png";
        public const string iconLedYellow = "pack://application:,,,/WelbeVia;component/Resources/ledyellow.png";

        /// <summary>Process name of the simulator.</summary>
        public const string processName = "FlightSimulator";
        /// <summary>User manual, relative to the program folder.</summary>
        public const string usermanualpath = "TormeLia Manual.pdf";
        /// <summary>Suffix of the extracted gauge folder, so builds with another gauge set keep their own.</summary>
        public const string configDirSuffix = "";
        /// <summary>MIDI channel numbering of the stored files: files of version 0 count channels one lower.</summary>
        public const int MidiVersion = 1;
        /// <summary>Device id of the hotkeys raised by voice recognition (real MIDI devices count from 1).</summary>
        public const int VOICE_RECOGNITION_MIDI_DEV_ID = -2;
        /// <summary>Saitek panels (radio, switch, FIP, BIP, multi) that must not be used as joysticks.</summary>
        public static readonly List<string> SaitekPanelVIDs = new List<string> {
            "VID_06A3&PID_0D05", "VID_06A3&PID_0D67", "VID_06A3&PID_A2AE", "VID_06A3&PID_0B4E", "VID_06A3&PID_0D06" };

        /// <summary>Folder the program runs from.</summary>
        public static readonly string loadedDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        /// <summary>Tracing switches, set from the command line (-trackstartup, -trackcontrols, -tracktimings, -trackdevices).</summary>
        public static bool TrackStartup = HasArgument("-trackstartup");
        /// <summary>
        /// Static initializers read the command line once, when the class is first used; they are
        /// plain fields, so code can also set them later.
        /// </summary>
        public static bool TrackControls = HasArgument("-trackcontrols");
        public static bool TrackTimings = HasArgument("-tracktimings");
        public static bool TrackDevices = HasArgument("-trackdevices");

        /// <summary>
        /// Each argument must equal the switch in full, ignoring case: -TrackStartup counts,
        /// -trackstartup=1 does not. The first argument is the executable path and never matches.
        /// </summary>
        private static bool HasArgument(string arg)
        {
            foreach (string a in Environment.GetCommandLineArgs())
            {
                if (a.Equals(arg, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
        #endregion

        #region Paths
        /// <summary>
        /// Kept in configPath beside the databases; WriteParameters goes through a .tmp file of the
        /// same name.
        /// </summary>
        private const string settingsFileName = "Settings.json";

        /// <summary>The user's documents folder.</summary>
        public readonly string userDocumentsPath;
        /// <summary>Settings, databases, log and temporary files of the program.</summary>
        public readonly string configPath;
        /// <summary>Saitek panel and FIP state files.</summary>
        public readonly string saitekConfigPath;
        /// <summary>
        /// A path only, under configPath; nothing here creates the file.
        /// </summary>
        public readonly string currentDeviceErrorFile;
        public readonly string tempFlightFile;
        private readonly string logFile;
        /// <summary>
        /// The gauge folder name ends with configDirSuffix, so builds with another suffix keep
        /// separate gauge folders.
        /// </summary>
        private readonly string gaugesPath;

        /// <summary>"TormeLia Files" under the user's documents; the folders below it are created when first asked for.</summary>
        public string documentsPath { get { return EnsureDir(Path.Combine(userDocumentsPath, "TormeLia Files")); } }
        /// <summary>
        /// Each getter goes through documentsPath, so reading any of these creates both the base
        /// folder and the subfolder when missing, and checks the disk on every access.
        /// </summary>
        public string scriptsPath { get { return EnsureDir(Path.Combine(documentsPath, "Scripts")); } }
        public string soundPath { get { return EnsureDir(Path.Combine(documentsPath, "Sounds")); } }
        public string grammarsPath { get { return EnsureDir(Path.Combine(documentsPath, "Grammars")); } }
        public string pluginsPath { get { return EnsureDir(Path.Combine(documentsPath, "Plugins")); } }
        public string webServerPath { get { return EnsureDir(Path.Combine(documentsPath, "WebServer")); } }
        public string userGaugesPath { get { return EnsureDir(Path.Combine(documentsPath, "UserGauges")); } }
        /// <summary>
        /// A new DirectoryInfo is built on each access, so callers do not share one cached object.
        /// </summary>
        public DirectoryInfo screenshotsDir { get { return new DirectoryInfo(EnsureDir(Path.Combine(documentsPath, "Screenshots"))); } }
        public DirectoryInfo simFileDir { get { return new DirectoryInfo(EnsureDir(Path.Combine(documentsPath, "Flight Plans"))); } }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders; it throws when the path cannot
        /// be created, which reaches the caller.
        /// </summary>
        private static string EnsureDir(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }
        #endregion

        #region State
        /// <summary>
        /// Replaced as a whole by ReadParameters; the settings properties below read and write its
        /// fields directly.
        /// </summary>
        public Parameters parameters;
        /// <summary>
        /// Set by parts that changed the profile; the log timer's tick saves while it is true.
        /// </summary>
        public bool configChanged;
        public bool saitekGearPresent;
        public bool RecordingActive;
        public bool MonitorCANMessages;
        public bool TestRpnCommands;
        public bool BringToFront;
        /// <summary>Packages folder of the simulator (InstalledPackagesPath of its UserCfg.opt), null if not found.</summary>
        public string MsfsPackagesPath;

        public DesktopFipTemplate deskTemplateToLoad;
        public DesktopFipTemplate webTemplateToLoad;
        public DesktopWebTemplate deskWebsTemplateToLoad;

        /// <summary>Flushes the log lines queued by logIt/StartupLog and saves the profile once configChanged is set.</summary>
        public System.Timers.Timer logTimer;
        /// <summary>
        /// Concurrent so logIt can be called from any thread without locking; lines leave it in the
        /// order queued.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> logQueue = new System.Collections.Concurrent.ConcurrentQueue<string>();
        /// <summary>
        /// Serializes flushes, so a timer tick and a direct flush from logIt never write the file
        /// at the same time.
        /// </summary>
        private readonly object logLock = new object();
        /// <summary>
        /// Starts when the instance's fields are initialized, just before the constructor body, so
        /// StartupLog times count from the profile's creation.
        /// </summary>
        private readonly Stopwatch startupWatch = Stopwatch.StartNew();
        /// <summary>
        /// Recent filter strings per dialog, kept in this dictionary, not in Parameters; access is
        /// locked on the dictionary itself.
        /// </summary>
        private readonly Dictionary<FILTER_SOURCE, List<string>> filters = new Dictionary<FILTER_SOURCE, List<string>>();
        #endregion

        /// <summary>
        /// Private, so Instance is the only way to get a profile.
        /// </summary>
        private Definitions()
        {
            this.userDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MELBETRA_SI", "TormeLia");
            // Folders the settings and log need are created up front; the gauge folder is only
            // named here.
            this.configPath = EnsureDir(appData);
            this.saitekConfigPath = EnsureDir(Path.Combine(appData, "Saitek"));
            this.gaugesPath = Path.Combine(appData, "FipGauges" + configDirSuffix);
            // Must be set before any log line is flushed. Lines logged before the timer starts
            // would flush at once, since logIt flushes directly while the timer is not running.
            this.logFile = Path.Combine(configPath, "TormeLia.log");
            this.currentDeviceErrorFile = Path.Combine(configPath, "CurrentDevice.txt");
            this.tempFlightFile = Path.Combine(configPath, "TempFlight.FLT");

            // Ticks every second on a thread-pool thread; started before the reads below, so their
            // log lines are queued and written by the timer.
            this.logTimer = new System.Timers.Timer(1000);
            this.logTimer.AutoReset = true;
            this.logTimer.Elapsed += LogTimer_Elapsed;
            this.logTimer.Start();

            // The settings come first; the databases and gauges are read after them.
            ReadParameters();
            ReadDatabaseXML();
            LoadGauges();
            LoadUserGauges();
            // Left null when no simulator config or key is found; callers must allow for that.
            this.MsfsPackagesPath = ReadPackagesPath();
        }

        #region Settings file
        /// <summary>
        /// Members the stored types mark [XmlIgnore] (open windows, live state) are left out of
        /// the settings file too.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings() { ContractResolver = new StoredMembersResolver() };

        /// <summary>
        /// Leaves out members carrying XmlIgnore, even when they are inherited, so the same marks
        /// serve both the XML and the JSON forms.
        /// </summary>
        private class StoredMembersResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
                // The inherit flag also makes members marked on a base declaration count.
                if (member.IsDefined(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true))
                    property.Ignored = true;
                return property;
            }
        }

        /// <summary>
        /// Reads the settings; a missing, empty or unreadable file gives the defaults of Parameters.
        /// </summary>
        private void ReadParameters()
        {
            // Stays null for a missing file; DeserializeObject also gives null for empty or "null"
            // content, and both cases fall through to the defaults.
            Parameters p = null;
            string file = Path.Combine(configPath, settingsFileName);
            try
            {
                if (File.Exists(file))
                    p = JsonConvert.DeserializeObject<Parameters>(File.ReadAllText(file), jsonSettings);
            }
            catch (Exception ex)
            {
                // The file is not rewritten here, so an unreadable file stays as it is until the
                // next save replaces it.
                logIt("Settings file could not be read, defaults used: " + ex.Message);
            }
            // parameters is never null after this, so the property wrappers can use it without
            // checks.
            this.parameters = p ?? new Parameters();
        }

        /// <summary>
        /// Exceptions from serializing or writing reach the caller.
        /// </summary>
        private void WriteParameters()
        {
            string file = Path.Combine(configPath, settingsFileName);
            // Writing a separate file first means a failure while serializing or writing leaves
            // the current settings file as it was.
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(parameters, Formatting.Indented, jsonSettings));
            // File.Move does not overwrite an existing file, so the old one is deleted first.
            if (File.Exists(file))
                File.Delete(file);
            File.Move(tmp, file);
        }
        #endregion

        #region Settings
        /// <summary>
        /// Each property below is a pass-through to one Parameters field; nothing is checked on
        /// set, and a change is only on disk after the next save.
        /// </summary>
        public bool AlwaysStartAsAdmin { get { return parameters.startAsAdmin; } set { parameters.startAsAdmin = value; } }
        public bool AutoStart { get { return parameters.autoStart; } set { parameters.autoStart = value; } }
        public bool AutoStartSimulator { get { return parameters.autoStartSimulator; } set { parameters.autoStartSimulator = value; } }
        public bool AutoConnect { get { return parameters.autoConnect; } set { parameters.autoConnect = value; } }
        public bool AutoOfflineMode { get { return parameters.autoOfflineMode; } set { parameters.autoOfflineMode = value; } }
        public bool AxisHighSensitivityMode { get { return parameters.axisHighSensitivityMode; } set { parameters.axisHighSensitivityMode = value; } }
        public string AutoOfflineConfig { get { return parameters.autoOfflineConfig; } set { parameters.autoOfflineConfig = value; } }
        public bool SimConnectNetworked { get { return parameters.simConnectNetworked; } set { parameters.simConnectNetworked = value; } }
        public bool ForceConnect { get { return parameters.forceConnect; } set { parameters.forceConnect = value; } }
        public bool AutoMinimize { get { return parameters.autoMinimize; } set { parameters.autoMinimize = value; } }
        public bool MinimizeToSystemTray { get { return parameters.minimizeToSystemTray; } set { parameters.minimizeToSystemTray = value; } }
        public bool ProtectChangeDlgs { get { return parameters.protectChangeDlgs; } set { parameters.protectChangeDlgs = value; } }
        public bool EnableMidi { get { return parameters.enableMidi; } set { parameters.enableMidi = value; } }
        public bool EnableSaitekPanels { get { return parameters.enableSaitek; } set { parameters.enableSaitek = value; } }
        public bool SaitekIgnorePower { get { return parameters.saitekIgnorePower; } set { parameters.saitekIgnorePower = value; } }
        public bool EnableSaitekFips { get { return parameters.enableFIPs; } set { parameters.enableFIPs = value; } }
        public bool SaitekRadioFixedShift { get { return parameters.saitekRadioFixedShift; } set { parameters.saitekRadioFixedShift = value; } }
        public int SimConnectRefreshRateHz { get { return parameters.simConnectRefreshRate; } set { parameters.simConnectRefreshRate = value; } }
        public bool AxisPanelCollapsed { get { return parameters.axisPanelCollapsed; } set { parameters.axisPanelCollapsed = value; } }
        public bool AxisPanelTreeViewMode { get { return parameters.axisPanelTreeViewMode; } set { parameters.axisPanelTreeViewMode = value; } }
        public bool ButtonPanelCollapsed { get { return parameters.buttonPanelCollapsed; } set { parameters.buttonPanelCollapsed = value; } }
        public bool ButtonPanelTreeViewMode { get { return parameters.buttonPanelTreeViewMode; } set { parameters.buttonPanelTreeViewMode = value; } }
        public bool FindButton { get { return parameters.findButton; } set { parameters.findButton = value; } }
        public bool EnableDektopFIPs { get { return parameters.enableDektopFIPs; } set { parameters.enableDektopFIPs = value; } }
        public bool EnableWebFIPs { get { return parameters.enableWebFIPs; } set { parameters.enableWebFIPs = value; } }
        public bool WebFipsTransparent { get { return parameters.webFipsTransparent; } set { parameters.webFipsTransparent = value; } }
        public bool EnableDektopWebs { get { return parameters.enableDektopWebs; } set { parameters.enableDektopWebs = value; } }
        public int WebFipColumns { get { return parameters.webFipColumns; } set { parameters.webFipColumns = value; } }
        public bool EnableWebAPI { get { return parameters.enableWebAPI; } set { parameters.enableWebAPI = value; } }
        public double MouseAileronSensitivity { get { return parameters.mouseAileronSensitivity; } set { parameters.mouseAileronSensitivity = value; } }
        public double MouseElevatorSensitivity { get { return parameters.mouseElevatorSensitivity; } set { parameters.mouseElevatorSensitivity = value; } }
        public double MouseRudderSensitivity { get { return parameters.mouseRudderSensitivity; } set { parameters.mouseRudderSensitivity = value; } }
        public double MouseThrottleSensitivity { get { return parameters.mouseThrottleSensitivity; } set { parameters.mouseThrottleSensitivity = value; } }
        public double MouseSpoilersSensitivity { get { return parameters.mouseSpoilersSensitivity; } set { parameters.mouseSpoilersSensitivity = value; } }
        public MOUSE_YOKE_CURSOR MouseYokeCursor { get { return parameters.mouseYokeCursor; } set { parameters.mouseYokeCursor = value; } }
        public MOUSE_YOKE_TRIM MouseYokeTrim { get { return parameters.mouseYokeTrim; } set { parameters.mouseYokeTrim = value; } }
        public bool DisableMouseYokeRB { get { return parameters.disableMouseYokeRB; } set { parameters.disableMouseYokeRB = value; } }
        public int WebFipPort { get { return parameters.webFipPort; } set { parameters.webFipPort = value; } }
        public int WebAPIPort { get { return parameters.webAPIPort; } set { parameters.webAPIPort = value; } }
        public bool DesktopCapture { get { return parameters.desktopCapture; } set { parameters.desktopCapture = value; } }
        public int PttReleaseDelay { get { return parameters.pttReleaseDelay; } set { parameters.pttReleaseDelay = value; } }
        public string SpeechRecognizerLocale { get { return parameters.speechRecognizerLocale; } set { parameters.speechRecognizerLocale = value; } }
        public int SpeechRecognizerMicTimeout { get { return parameters.speechRecognizerMicTimeout; } set { parameters.speechRecognizerMicTimeout = value; } }
        public double SpeechRecognizerGlobalConfidence { get { return parameters.speechRecognizerGlobalConfidence; } set { parameters.speechRecognizerGlobalConfidence = value; } }
        public double SpeechRecognizerNumericConfidence { get { return parameters.speechRecognizerNumericConfidence; } set { parameters.speechRecognizerNumericConfidence = value; } }
        public double SpeechRecognizerNatoConfidence { get { return parameters.speechRecognizerNatoConfidence; } set { parameters.speechRecognizerNatoConfidence = value; } }
        public double SpeechRecognizerGrammarConfidence { get { return parameters.speechRecognizerGrammarConfidence; } set { parameters.speechRecognizerGrammarConfidence = value; } }
        public string NumericRecognitionPattern { get { return parameters.numericRecognitionPattern; } set { parameters.numericRecognitionPattern = value; } }
        public string NatoRecognitionPattern { get { return parameters.natoRecognitionPattern; } set { parameters.natoRecognitionPattern = value; } }
        /// <summary>
        /// Stored in the axisValueVisible field.
        /// </summary>
        public bool AxisAdvancedMode { get { return parameters.axisValueVisible; } set { parameters.axisValueVisible = value; } }
        public bool VJoyEnabled { get { return parameters.vJoyEnabled; } set { parameters.vJoyEnabled = value; } }
        public bool ViGEmEnabled { get { return parameters.viGEmEnabled; } set { parameters.viGEmEnabled = value; } }
        public bool LinksClosedByDefault { get { return parameters.linksClosedByDefault; } set { parameters.linksClosedByDefault = value; } }
        public bool CanDevicesEnabled { get { return parameters.canDevicesEnabled; } set { parameters.canDevicesEnabled = value; } }
        public bool LvarsInSimconnect { get { return parameters.lvarsInSimconnect; } set { parameters.lvarsInSimconnect = value; } }
        public string Mailserver { get { return parameters.mailserver; } set { parameters.mailserver = value; } }
        public int Mailserverport { get { return parameters.mailserverport; } set { parameters.mailserverport = value; } }
        public bool Mailserverssl { get { return parameters.mailserverssl; } set { parameters.mailserverssl = value; } }
        public string Mailserveruser { get { return parameters.mailserveruser; } set { parameters.mailserveruser = value; } }
        public string Mailserverpassword { get { return parameters.mailserverpassword; } set { parameters.mailserverpassword = value; } }
        public string Sendaddress { get { return parameters.sendaddress; } set { parameters.sendaddress = value; } }
        public double IngamePanelZoom { get { return parameters.ingamePanelZoom; } set { parameters.ingamePanelZoom = value; } }
        public bool AutoHideIngamePanel { get { return parameters.autoHideIngamePanel; } set { parameters.autoHideIngamePanel = value; } }
        public bool AutoHideIngamePanelBorder { get { return parameters.autoHideIngamePanelBorder; } set { parameters.autoHideIngamePanelBorder = value; } }
        public string SimBriefUrl { get { return parameters.simBriefUrl; } set { parameters.simBriefUrl = value; } }
        public string SimBriefUser { get { return parameters.simBriefUser; } set { parameters.simBriefUser = value; } }
        /// <summary>
        /// Stored in the noaaURLNew field.
        /// </summary>
        public string NoaaURL { get { return parameters.noaaURLNew; } set { parameters.noaaURLNew = value; } }
        public string XPlanePath { get { return parameters.xPlanePath; } set { parameters.xPlanePath = value; } }
        public string XPlaneIP { get { return parameters.xPlaneIP; } set { parameters.xPlaneIP = value; } }
        public int XPlanePort { get { return parameters.xPlanePort; } set { parameters.xPlanePort = value; } }
        public int XPlaneNumUpdate { get { return parameters.xPlaneNumUpdate; } set { parameters.xPlaneNumUpdate = value; } }
        public int XPlaneStringUpdate { get { return parameters.xPlaneStringUpdate; } set { parameters.xPlaneStringUpdate = value; } }
        public string ChatGptApiURL { get { return parameters.chatGptApiURL; } set { parameters.chatGptApiURL = value; } }
        public string ChatGptApiKey { get { return parameters.chatGptApiKey; } set { parameters.chatGptApiKey = value; } }
        public string GoogleGeminiApiURL { get { return parameters.googleGeminiApiURL; } set { parameters.googleGeminiApiURL = value; } }
        public string GoogleGeminiApiKey { get { return parameters.googleGeminiApiKey; } set { parameters.googleGeminiApiKey = value; } }
        public string AwsAccessKey { get { return parameters.awsAccessKey; } set { parameters.awsAccessKey = value; } }
        public string AwsAccessSecret { get { return parameters.awsAccessSecret; } set { parameters.awsAccessSecret = value; } }
        public string AwsRegion { get { return parameters.awsRegion; } set { parameters.awsRegion = value; } }
        public string AzureKey { get { return parameters.azureKey; } set { parameters.azureKey = value; } }
        public string AzureRegion { get { return parameters.azureRegion; } set { parameters.azureRegion = value; } }
        public VOICE_REC_ENGINE VoiceRecEngine { get { return parameters.voiceRecEngine; } set { parameters.voiceRecEngine = value; } }
        public bool PreventVoiceRecLoopback { get { return parameters.preventVoiceRecLoopback; } set { parameters.preventVoiceRecLoopback = value; } }
        public int ExceptionThreshold { get { return parameters.exceptionThreshold; } set { parameters.exceptionThreshold = value; } }

        /// <summary>
        /// A list missing from the settings (null after reading) is created and stored in
        /// parameters on first access, so items added by callers are saved with it and never lost
        /// to a throwaway list.
        /// </summary>
        public List<SaitekHardwareConfiguration> SaitekConfigurations { get { return parameters.saitekConfigurations ?? (parameters.saitekConfigurations = new List<SaitekHardwareConfiguration>()); } }
        public List<CANDevice> CanDevices { get { return parameters.canDevices ?? (parameters.canDevices = new List<CANDevice>()); } }
        public List<ControlLayerXml> UserLayers { get { return parameters.userLayers ?? (parameters.userLayers = new List<ControlLayerXml>()); } }
        public List<string> DisabledPlugins { get { return parameters.disabledPlugins ?? (parameters.disabledPlugins = new List<string>()); } }
        /// <summary>
        /// A new list also gets an empty FipsList, so callers can add entries straight away.
        /// </summary>
        public DesktopFipList DesktopFips { get { return parameters.desktopFips ?? (parameters.desktopFips = new DesktopFipList() { FipsList = new List<DesktopFipDef>() }); } }
        public DesktopFipList WebFips { get { return parameters.webFips ?? (parameters.webFips = new DesktopFipList() { FipsList = new List<DesktopFipDef>() }); } }
        public List<DesktopFipTemplate> DesktopFipTemplates { get { return parameters.desktopFipTemplates ?? (parameters.desktopFipTemplates = new List<DesktopFipTemplate>()); } }
        public List<DesktopFipTemplate> WebFipTemplates { get { return parameters.webFipTemplates ?? (parameters.webFipTemplates = new List<DesktopFipTemplate>()); } }

        /// <summary>The default layouts are stored by guid; null clears them. The web default may be a cockpit (desktop) layout.</summary>
        public DesktopFipTemplate DefaultDesktopTemplate
        {
            get { return GetDesktopTemplate(parameters.defaultDesktopTemplate); }
            // Stored as the guid only; null writes Guid.Empty, which Find then matches against no
            // template.
            set { parameters.defaultDesktopTemplate = value != null ? value.guid : Guid.Empty; }
        }
        public DesktopFipTemplate DefaultWebTemplate
        {
            // A guid not found among the web layouts is tried among the desktop layouts, so a
            // desktop layout can serve as the web default; no match in either gives null.
            get { return GetWebTemplate(parameters.defaultWebTemplate) ?? GetDesktopTemplate(parameters.defaultWebTemplate); }
            set { parameters.defaultWebTemplate = value != null ? value.guid : Guid.Empty; }
        }
        public DesktopWebTemplate DefaultDeskWebTemplate
        {
            // GetAppWebTemplate resolves the stored guid to the layout.
            get { return GetAppWebTemplate(parameters.defaultDeskWebTemplate); }
            set { parameters.defaultDeskWebTemplate = value != null ? value.guid : Guid.Empty; }
        }

        public DesktopFipTemplate GetDesktopTemplate(Guid guid)
        {
            // List.Find returns null when no template has this guid.
            return DesktopFipTemplates.Find(t => t.guid.Equals(guid));
        }

        public DesktopFipTemplate GetWebTemplate(Guid guid)
        {
            return WebFipTemplates.Find(t => t.guid.Equals(guid));
        }

        /// <summary>
        /// True when MIDI events of this device are taken by channel alone (the device is in the
        /// priority list), so it wins over other devices that share its id and channel.
        /// </summary>
        public bool MidiChannelPriority(int deviceId)
        {
            // A missing list means no device has priority.
            return parameters.midiChannelPriority != null && parameters.midiChannelPriority.Contains(deviceId);
        }

        /// <summary>
        /// Marks or unmarks a MIDI input device for channel priority (MIDI devices window).
        /// </summary>
        public void SetMidiChannelPriority(int deviceId, bool priority)
        {
            // Remove takes out the first matching id before any add, so a device marked twice
            // through this method is listed only once.
            if (parameters.midiChannelPriority == null) parameters.midiChannelPriority = new List<int>();
            parameters.midiChannelPriority.Remove(deviceId);
            if (priority) parameters.midiChannelPriority.Add(deviceId);
        }

        /// <summary>Recent filter strings of a tree dialog, newest first.</summary>
        public List<string> GetFilterList(FILTER_SOURCE source)
        {
            // Creates an empty entry for a source seen for the first time.
            lock (filters)
            {
                if (!filters.TryGetValue(source, out List<string> list))
                {
                    list = new List<string>();
                    filters.Add(source, list);
                }
                // Returns a copy, so callers can iterate or change it without holding the lock or
                // touching the stored list.
                return new List<string>(list);
            }
        }

        public void AddFilterString(FILTER_SOURCE source, string filter)
        {
            // Null and empty filters are not recorded.
            if (string.IsNullOrEmpty(filter))
                return;
            lock (filters)
            {
                if (!filters.TryGetValue(source, out List<string> list))
                {
                    list = new List<string>();
                    filters.Add(source, list);
                }
                // Moves a repeated filter to the front instead of listing it twice. With [a, b,
                // c], adding b gives [b, a, c]; adding d gives [d, a, b, c].
                list.Remove(filter);
                list.Insert(0, filter);
                // Keeps only the 20 newest; the 21st and older entries are cut.
                if (list.Count > 20)
                    list.RemoveRange(20, list.Count - 20);
            }
        }
        #endregion

        #region Log
        /// <summary>Queues a time-stamped line for the log file.</summary>
        public void logIt(string message)
        {
            // The timestamp is taken when queued, not when written, so lines keep the time they
            // were logged at.
            logQueue.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
            // When the timer does not exist or is stopped, nothing would flush the queue, so the
            // line is written at once on the calling thread.
            if (logTimer == null || !logTimer.Enabled)
                FlushLog();
        }

        /// <summary>Logs a start-up step with the milliseconds since the profile was created.</summary>
        public void StartupLog(string message)
        {
            // For example, a step 1500 ms after creation logs as "[1500 ms] Starting the
            // simulator".
            logIt("[" + startupWatch.ElapsedMilliseconds.ToString() + " ms] " + message);
        }

        private void LogTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The log is flushed before saving, so lines queued before a save's own messages keep
            // their order.
            FlushLog();
            // A save already running (or a tick still busy with one) is not waited for.
            if (configChanged && System.Threading.Monitor.TryEnter(saveLock))
            {
                try
                {
                    WriteDatabases();
                }
                catch (Exception ex)
                {
                    // configChanged stays set, so the next tick tries again.
                    logIt("Saving the profile failed: " + ex.Message);
                }
                finally
                {
                    System.Threading.Monitor.Exit(saveLock);
                }
            }
        }

        /// <summary>
        /// Drains every queued line into one append; write errors are swallowed and the lines taken
        /// so far are lost, so logging never throws.
        /// </summary>
        private void FlushLog()
        {
            lock (logLock)
            {
                // Skips opening the file on ticks with nothing to write.
                if (logQueue.IsEmpty)
                    return;
                try
                {
                    // The true argument appends; the file is created on first use.
                    using (StreamWriter sw = new StreamWriter(logFile, true))
                    {
                        // Lines queued while this loop runs are written too, since the loop runs
                        // until the queue is empty.
                        while (logQueue.TryDequeue(out string line))
                            sw.WriteLine(line);
                    }
                }
                catch { }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Pads to at least two digits and never truncates: 5 gives "05", 123 gives "123", -3 gives
        /// "-03".
        /// </summary>
        public static string make2Digits(int value)
        {
            return value.ToString("00");
        }

        public static bool IsAdministrator()
        {
            try
            {
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    // Under UAC an administrator running without elevation gets false, so this
                    // reflects the current token, not the account. Any failure also gives false.
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool isProcessRunning(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            // Process names carry no extension, so FlightSimulator.exe is cut to FlightSimulator
            // before the lookup.
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 4);
            try
            {
                // Matches every process of that name on the local machine; failures count as not
                // running.
                return Process.GetProcessesByName(name).Length > 0;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
