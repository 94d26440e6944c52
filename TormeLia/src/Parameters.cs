using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TormeLia.SaitekPanels;
using TormeLia.CAN;
using TormeLia.VirtualGauges;
using TormeLia.Scripting;
using System.Windows;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using SharpDX.XInput;

namespace TormeLia
{
    /// <summary>
    /// Parameters class, used to store all application parameters
    /// </summary>
    public class Parameters
    {
        #region Variables
        /// <summary>
        /// Every property is public with a getter and a setter, so Newtonsoft.Json round-trips it
        /// by name. Renaming a property drops its saved value on the next load, and the constructor
        /// default is used instead.
        /// </summary>
        public int configVersion { get; set; }              // Control file version
        public bool startAsAdmin { get; set; }              // should software be restarted with admin privileges
        public bool autoStart { get; set; }                 // should software (re)connect automatically
        public bool autoStartSimulator { get; set; }        // should simulator start if needed
        public bool autoConnect { get; set; }               // should connect start automatically with SimulatorApp
        public bool autoOfflineMode { get; set; }           // should offline mode start if SimulatorApp not started
        /// <summary>
        /// Off by default, so the usual detent-based stepping of panel knobs applies.
        /// </summary>
        public bool axisHighSensitivityMode { get; set; }   // enables high sensitivity mode for SaitekPanel / MIDI hardware (eg. allow all positions between two detents of VC Radio knob)
        public string autoOfflineConfig { get; set; }       // offline mode configuration file path
        public bool simConnectNetworked { get; set; }       // remote/local mode
        public bool forceConnect { get; set; }              // dirty mode
        public bool autoMinimize { get; set; }              // should app be minmized when connecting
        public bool minimizeToSystemTray { get; set; }      // should app be removed from taskbar when collapsing (set off when a script window is opened)
        public bool protectChangeDlgs { get; set; }         // block events while changing device or selecting page to avoid data loss
        public bool enableMidi { get; set; }                // should we consider the MIDI interface at startup and while connected
        public bool enableSaitek { get; set; }              // should we consider the Saitek interface at startup and while connected
        public bool saitekIgnorePower { get; set; }         // should we ignore Saitek power (no redirect / no multibinding / no script)
        public bool enableFIPs { get; set; }                // should we connect to FIPs when connected
        /// <summary>
        /// No default is set, so this starts false.
        /// </summary>
        public bool saitekRadioFixedShift { get; set; }
        public int simConnectRefreshRate { get; set; }      // SimConnect refresh rate
        public bool axisPanelCollapsed { get; set; }        // is Axis control panel collapsed
        public bool axisPanelTreeViewMode { get; set; }     // is Axis control panel displayed in treeview mode
        public bool buttonPanelCollapsed { get; set; }      // is button control panel collapsed
        public bool buttonPanelTreeViewMode { get; set; }   // is button control panel displayed in treeview mode
        public bool findButton { get; set; }                // should find button be active on proposed tooltips
        /// <summary>
        /// Kept in the saved file so that panels can be configured while they are disconnected; the
        /// config control marks these rows as not connected.
        /// </summary>
        public List<SaitekHardwareConfiguration> saitekConfigurations { get; set; } // saved saitek PanelConfigurations to enable configuration in offline mode
        public bool enableDektopFIPs { get; set; }          // should we enable desktop Fips that works also in offline mode
        public bool enableWebFIPs { get; set; }             // should we enable WebFIP server at startup
        public bool webFipsTransparent { get; set; }        // should we consider the webfip are transparent for background
        public bool enableDektopWebs { get; set; }          // should we connect to desktopWebs when connected
        public int webFipColumns { get; set; }              // how many columns on webfip list
        public bool enableWebAPI { get; set; }              // should we consider the Web API interface at startup and while connected
        public Guid defaultDesktopTemplate { get; set; }    // default template on Desktop Gauges
        public Guid defaultWebTemplate { get; set; }        // default template on WebFip List
        public Guid defaultDeskWebTemplate { get; set; }    // default template on DeskWebs
        /// <summary>
        /// Null until assigned, because the constructor leaves every list and collection unset.
        /// Readers must handle null.
        /// </summary>
        public DesktopFipList desktopFips { get; set; }     // temporary store screen list
        public List<DesktopFipTemplate> desktopFipTemplates { get; set; }    // template list
        public DesktopFipList webFips { get; set; }         // temporary store Web list
        public List<DesktopFipTemplate> webFipTemplates { get; set; }
        public int saitekPanelVersion { get; set; }         // saitek panel file versions
        public int saitekGaugesVersion { get; set; }
        public int melbetraGaugesVersion { get; set; }
        /// <summary>
        /// Starts at 100 for all five mouse axes.
        /// </summary>
        public double mouseAileronSensitivity { get; set; }         // Sensitivity for yoke control from mouse axis command
        public double mouseElevatorSensitivity { get; set; }
        public double mouseRudderSensitivity { get; set; }
        public double mouseThrottleSensitivity { get; set; }
        public double mouseSpoilersSensitivity { get; set; }
        public MOUSE_YOKE_CURSOR mouseYokeCursor { get; set; }      // should we use a real cursor out of main window to power mouse yoke mode
        public MOUSE_YOKE_TRIM mouseYokeTrim { get; set; }          // in mouse yoke mode should we use event (double-click) or axis (movement) on automous pitch trim control (MCDU tutorial flights)
        public bool disableMouseYokeRB { get; set; }                // remove mouse yoke support for RB XBox controller
        /// <summary>
        /// The WebFIP port and the Web API port have different defaults; giving both the same value
        /// would make two servers ask for one port.
        /// </summary>
        public int webFipPort { get; set; }                 // TCP port for the serverWeb hosting FIPs pages
        public int webAPIPort { get; set; }                 // TCP port for the serverWeb hosting API requests
        public List<AutoScript> globalScripts { get; set; }         // Global scripts loaded always
        public List<Script> userScripts { get; set; }               // Aircraft scripts loaded on demand
        public List<string> userScriptGroups { get; set; }          // Aircraft scripts group loaded
        public bool desktopCapture { get; set; }            // Allow caputre of main window web node
        public int pttReleaseDelay { get; set; }            //  keep PTT mic icon up during this delay (after Speech recognition release or VHF user got un-assigned)
        public string speechRecognizerLocale { get; set; }          // Speech recognizer language/locale
        public int speechRecognizerMicTimeout { get; set; }         // After this timeout, Mic icon isn't considered as actived
        public double speechRecognizerGlobalConfidence { get; set; }    // minimum confidence to accept raw result
        public double speechRecognizerNumericConfidence { get; set; }   // minimum confidence to accept Frequencies result
        public double speechRecognizerNatoConfidence { get; set; }      // minimum confidence to accept Atis identifier result
        public double speechRecognizerGrammarConfidence { get; set; }   // minimum confidence to accept commands
        public string numericRecognitionPattern { get; set; }       // pattern list separated with coma (for user models)
        public string natoRecognitionPattern { get; set; }          // pattern list separated with coma (for user models)
        /// <summary>
        /// Position in this list sets which device wins when several share a MIDI id and channel.
        /// </summary>
        public List<int> midiChannelPriority { get; set; }          // ordre of priority in case of multidevices with same midi id/channel
        public bool axisValueVisible { get; set; }          // display axis value on axis gui tabs
        public bool vJoyEnabled { get; set; }               // enable virtual joystick for force feedback tunneled for console inputs
        public bool viGEmEnabled { get; set; }              // enable virtual controller (Xbox or Playstation based) for sound hapitc effects
        public bool linksClosedByDefault { get; set; }      // enable quick link child action on collapsing device 
        public bool canDevicesEnabled { get; set; }         // enable can devices  list
        public List<CANDevice> canDevices { get; set; }     // CANDevices CAN I/O
        public bool lvarsInSimconnect { get; set; }         // redirect LVARs from IPC bus to Simconnect
        /// <summary>
        /// These mail and service credentials are plain string properties and are serialized with
        /// the rest of the settings.
        /// </summary>
        public string mailserver { get; set; }              // sending smtp server
        public int mailserverport { get; set; }             // sending smtp server port
        public bool mailserverssl { get; set; }             // use ssl for smtp
        public string mailserveruser { get; set; }          // smtp server user name
        public string mailserverpassword { get; set; }      // smtp server password
        public string sendaddress { get; set; }             // sending email address
        public List<ControlLayerXml> userLayers { get; set; }  // user control layers
        public double ingamePanelZoom { get; set; }         // zoom on ingame panel manager
        public bool autoHideIngamePanel { get; set; }       // hide ingame panel window automatically when cursor out of it
        public bool autoHideIngamePanelBorder { get; set; }  // hide ingame panel border/title window
        public string simBriefUrl { get; set; }             // url for simbrief 
        public string simBriefUser { get; set; }            // user for simbrief  
        public string noaaURLNew { get; set; }              // url for weather 
        public List<string> lastEditedGauges { get; set; }  // list of last edited desktopUI gauges
        public List<string> disabledPlugins { get; set; }   // list of disabled plugins 
        public string xPlanePath { get; set; }              // local path for X-Plane UDP injector.
        public string xPlaneIP { get; set; }                // IP for X-Plane UDP injector.
        public int xPlanePort { get; set; }                 // Port for X-Plane UDP injector.
        public int xPlaneNumUpdate { get; set; }            // Num update rate for X-Plane UDP injector.
        public int xPlaneStringUpdate { get; set; }         // String update rate for X-Plane UDP injector.
        public string chatGptApiURL { get; set; }           // Set the chatGPT API url.
        public string chatGptApiKey { get; set; }           // Set the chatGPT API key to use chatGPT.
        public string googleGeminiApiURL { get; set; }      // Set the Google Gemini API url.
        public string googleGeminiApiKey { get; set; }      // Set the Google Gemini API key to use Gemini.
        public string awsAccessKey { get; set; }            // Set the aws Polly API access key to use text to speech.
        public string awsAccessSecret { get; set; }         // Set the aws Polly API access secret to use text to speech.
        public string awsRegion { get; set; }               // Set the aws Polly region to use text to speech.
        public string azureKey { get; set; }                // Set the azure service key to use speech recognition & text to speech.
        public string azureRegion { get; set; }             // Set the azure service region to use speech recognition & text to speech.
        public VOICE_REC_ENGINE voiceRecEngine { get; set; }  // Set the voice recognition engine.
        public bool preventVoiceRecLoopback { get; set; }   // Prevent voice rec loopback. If true the outgoing radio transmission will not be re-recognized as a new input command.
        /// <summary>
        /// Starts at 100. It caps how many times a repeating script error is handled before it
        /// stops being reported again.
        /// </summary>
        public int exceptionThreshold { get; set; }         // add a max count threshold for checking constant errors in script and avoid repeatition
        #endregion
        #region Constructor
        /// <summary>
        /// These defaults apply to new settings. During JSON load, Newtonsoft.Json calls this
        /// constructor first and then overwrites only the properties present in the file, so a
        /// missing key keeps the default shown here.
        /// </summary>
        public Parameters()
        {
            // New installs ask for an admin restart and auto-connect. Most other booleans that are
            // not listed stay false.
            startAsAdmin = true;
            autoConnect = true;
            simConnectNetworked = false;
            findButton = false;
            mouseAileronSensitivity = 100;
            mouseElevatorSensitivity = 100;
            mouseRudderSensitivity = 100;
            mouseThrottleSensitivity = 100;
            mouseSpoilersSensitivity = 100;
            // The SimConnect refresh rate starts at 18.
            simConnectRefreshRate = 18;
            webFipColumns = 1;
            mouseYokeCursor = MOUSE_YOKE_CURSOR.DEFAULT;
            mouseYokeTrim = MOUSE_YOKE_TRIM.EVENT;
            webFipPort = 43280;
            webAPIPort = 43380;
            desktopCapture = false;
            // In milliseconds. It keeps the push-to-talk icon visible briefly after release.
            pttReleaseDelay = 500;                  // 500ms delay to release mic icon (could be useful to hear other crews speak)
            vJoyEnabled = false;
            viGEmEnabled = false;
            linksClosedByDefault = false;
            // Comma-separated tokens. A bar joins alternative spellings of one token, as in
            // "xray|x-ray". Both lists end with "back" and, for NATO, "space" as editing words.
            numericRecognitionPattern = "zero,one,two,three,four,five,six,seven,eight,nine,decimal,hundred,thousand,back,ten"; // default pattern for frequencies recognition
            natoRecognitionPattern = "alfa,bravo,charlie,delta,echo,foxtrot,golf,hotel,india,juliett,kilo,lima,mike,november,oscar,papa,quebec,romeo,sierra,tango,uniform,victor,whiskey,xray|x-ray,yankee,zulu,zero,one,two,three,four,five,six,seven,eight,nine,back,space";   // default pattern for atis recognition
            // A confidence of 0 accepts every recognition result. Raise a value toward 1.0 to
            // reject weaker matches.
            speechRecognizerGlobalConfidence = 0;   // no restriction conf >= 0.00
            speechRecognizerNumericConfidence = 0;  // no restriction conf >= 0.00
            speechRecognizerNatoConfidence = 0;     // no restriction conf >= 0.00
            speechRecognizerGrammarConfidence = 0;  // no restriction conf >= 0.00
            // The SimBrief username is appended directly after "username=" in this URL, so it must
            // stay the query's last parameter.
            simBriefUrl = "https://www.simbrief.com/api/xml.fetcher.php?username="; // default URI for simbrief
            simBriefUser = ""; 
            noaaURLNew = "https://aviationweather.gov/api/data/dataserver"; // default URI for NOAA weather
            lvarsInSimconnect = true;
            ingamePanelZoom = 1.0;
            // The X-Plane UDP target defaults to this machine on port 49000.
            xPlaneIP = "127.0.0.1";
            xPlanePort = 49000;
            xPlaneNumUpdate = 10;
            xPlaneStringUpdate = 1;
            chatGptApiKey = "";
            googleGeminiApiKey = "";
            voiceRecEngine = VOICE_REC_ENGINE.WINDOWS;
            // A timeout of 0 starts the mic idle check disabled or immediate, depending on how
            // callers read it; keep it an int in milliseconds, consistent with pttReleaseDelay.
            speechRecognizerMicTimeout = 0;
            preventVoiceRecLoopback = false;
            axisHighSensitivityMode = false;
            chatGptApiURL = "https://api.openai.com/v1/chat/completions";
            googleGeminiApiURL = "https://generativelanguage.googleapis.com/v1beta/models/gemini-pro:generateContent";
            exceptionThreshold = 100;
        }
        #endregion
    }
}
