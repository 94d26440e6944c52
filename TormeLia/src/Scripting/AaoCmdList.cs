/*
 * Builds and holds one shared catalog of scripting commands and derives a per-group view of it.
 * Each entry is built from three strings: a category, a command pattern with placeholders, and a
 * help text. The private constructor runs Reset, which empties both public lists, appends the
 * fixed entries and ends with SortLists. SortLists sorts the flat list, rebuilds the groups from
 * it, and then sorts the groups and each group's members. IsEvent looks up a complete pattern in
 * the flat list without regard to case, a separate static array holds command opening strings, and
 * IntArg reads one numeric argument from a split argument array as a rounded integer.
 */
using TormeLia.SimConnectDefinitions;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TormeLia.Scripting {
    /// <summary>
    /// There is one shared instance: the constructor is private, so Instance is the only way to get
    /// an object, and both catalog lists are public fields that callers read and may change in
    /// place.
    /// </summary>
    public class AaoCmdList {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static AaoCmdList instance;
        /// <summary>
        /// Lazily created accessor. The first read constructs the catalog, which runs Reset, so
        /// both lists are filled and sorted before the object is returned.
        /// </summary>
        public static AaoCmdList Instance
        {
            get
            {
                // Only the first read reaches the constructor; later reads reuse the stored
                // object, so changes any caller makes to its lists are seen by every other caller.
                if (instance == null) instance = new AaoCmdList();
                // Every read returns the same object, so later calls never repeat Reset on their
                // own.
                return instance;
            }
        }

        /// <summary>
        /// Flat catalog of every entry. Reset refills it and SortLists reorders it in place. Code
        /// that adds entries here directly must call SortLists afterwards, or groupedEvents will
        /// not contain them.
        /// </summary>
        public List<FlightSimEvent> aaoEvents = new List<FlightSimEvent>();
        /// <summary>
        /// Derived view of aaoEvents with one group per distinct Group value. SortLists clears and
        /// rebuilds it from scratch, so anything added here by hand is lost on the next SortLists
        /// or Reset.
        /// </summary>
        public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();

        /// <summary>
        /// Private so that Instance is the only entry point.
        /// </summary>
        private AaoCmdList()
        {
            // Fills the catalog during construction, so the first Instance read already sees the
            // complete, sorted and grouped lists.
            Reset();
        }

        /// <summary>
        /// Restores the built-in catalog. Both lists are emptied first, so entries added from
        /// outside are discarded and repeated calls do not pile up duplicates. Afterwards the flat
        /// list holds exactly the entries appended below, sorted and grouped.
        /// </summary>
        public void Reset()
        {
            // Clearing first is what lets Reset run any number of times while always ending with
            // the same catalog.
            aaoEvents.Clear();
            groupedEvents.Clear();

            // Placeholders such as xxx, n and yyyy mark where the user's values go. Each parameter
            // variant of a command is its own entry with its own pattern, so SCRIPTFILE appears
            // five times, and IsEvent matches only one variant written out in full.
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(SCRIPTFILE:xxx)", "Load and execute a file with RPN scripts in it. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(SCRIPTFILE:xxx|n)", "Load and execute a file with RPN scripts in it, jump to line number n. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(SCRIPTFILE:xxx|yyyy)", "Load and execute a file with RPN scripts in it, jump to label :yyyy. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(SCRIPTFILE:xxx|CACHE)", "Load and execute a file with RPN scripts in it, CACHE it to avoid further disk access"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(SCRIPTFILE:xxx|yyyy|CACHE)", "Load and execute a file with RPN scripts in it, jump to label :yyyy, CACHE it to avoid furtherdisk access"));

            // The checklist variants mirror the script file ones and add a line-number-plus-CACHE
            // form, giving six entries instead of five.
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx)", "Load checklist file xxx"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx|n)", "Load checklist xxxx, jump to line number n. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx|yyyy)", "Load checklist xxxx, jump to label :yyyy. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx|CACHE)", "Load checklist xxxx, CACHE it to avoid further disk access"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx|n|CACHE)", "Load checklist xxxx, jump to line n, CACHE it to avoid furtherdisk access"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CHECKLIST:xxx|yyyy|CACHE)", "Load checklist xxxx, jump to label :yyyy, CACHE it to avoid furtherdisk access"));


            // The conversation entries repeat the six checklist shapes and use the same category
            // string as the script and checklist entries.
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx)", "Load conversation file xxx"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx|n)", "Load conversation xxxx, jump to line number n. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx|yyyy)", "Load conversation xxxx, jump to label :yyyy. "));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx|CACHE)", "Load conversation xxxx, CACHE it to avoid further disk access"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx|n|CACHE)", "Load conversation xxxx, jump to line n, CACHE it to avoid furtherdisk access"));
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(CONVERSATION:xxx|yyyy|CACHE)", "Load conversation xxxx, jump to label :yyyy, CACHE it to avoid furtherdisk access"));

            // A single entry covers every optional part, because the help text marks CACHE and
            // SYNC as optional. Unlike the other file commands, it has no separate variants.
            aaoEvents.Add(new FlightSimEvent("Scriptfiles", "(WSHSCRIPTFILE:filename|language|CACHE|SYNC)", "Load and execute a file with Windows Script Host code in it (for example jscript), CACHE and SYNC are optional, default is no caching, asynchronous processing."));


            // Sound playback variants grow by one trailing parameter at a time: name, volume,
            // balance, device, effects chain. The volume and balance ranges appear only in the
            // help text; nothing in this class checks them.
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUND:xxxx)", "Play a sound file"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUND:xxxx|vvv)", "Play a sound file at volume vvv (0-100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUND:xxxx|vvv|bbb)", "Play a sound file at volume vvv (0-100) and l/r balance (-100 - 100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUND:xxxx|vvv|bbb|d)", "Play a sound file at volume vvv (0-100) and l/r balance (-100 - 100) on device id d (Extras menu)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUND:xxxx|vvv|bbb|d|eee-fff-ggg)", "Play a sound file at volume vvv (0-100) and l/r balance (-100 - 100) on device id d using the sound effects chain eee-fff-ggg"));

            // The looping form stops at the device parameter; the catalog has no effects-chain
            // variant for it.
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDLOOP:xxxx)", "Plays a sound file as a loop"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDLOOP:xxxx|vvv)", "Plays a sound file as a loop at volume vvv (0-100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDLOOP:xxxx|vvv|bbb)", "Play a sound file as a loop at volume vvv (0-100) and l/r balance (-100 - 100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDLOOP:xxxx|vvv|bbb|d)", "Play a sound file as a loop at volume vvv (0-100) and l/r balance (-100 - 100) on device id d (Extras menu)"));

            // The volume, balance and stop entries take the same file name that the sound was
            // started with, according to their help text.
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDVOLUME:xxxx|vvv)", "Sets the volume vvv (0-100) for the currently playing file xxxx"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(SOUNDBALANCE:xxxx|bbb)", "Sets the L/R balance bbb (-100 to 100) for the currently playing file xxxx"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(STOPSOUND:xxxx)", "Stops a sound file "));

            // The random-sound entries follow the same volume, balance and device ladder as the
            // plain sound entries, and take a folder in place of a single file.
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUND:xxxx)", "Plays a random sound file"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUND:xxxx|vvv)", "Plays a random sound file at volume vvv (0-100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUND:xxxx|vvv|bbb)", "Plays a random sound file at volume vvv (0-100) and l/r balance (-100 - 100)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUND:xxxx|vvv|bbb|d)", "Plays a random sound file at volume vvv (0-100) and l/r balance (-100 - 100) on device id d (Extras menu)"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUNDVOLUME:xxxx|vvv)", "Sets the volume vvv (0-100) for the currently playing random file from folder xxxx"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(RANDOMSOUNDBALANCE:xxxx|bbb):", "Sets the L/R balance bbb (-100 to 100) for the currently playing random file from folder xxxx"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(STOPRANDOMSOUND:xxxx)", "Stops the currently playing random sound"));
            
            // Effect output is identified by an id that the caller chooses; the stop entry on the
            // next line takes that same id.
            aaoEvents.Add(new FlightSimEvent("Audio", "(PLAYEFFECT:id|vvv|bbb|d|eee-fff-ggg)", "Play an audio signal at volume vvv and balance bbb using the effects chain eee-fff-ggg on the device d. 'id' is your own unique marker for STOPSIGNAL"));
            aaoEvents.Add(new FlightSimEvent("Audio", "(STOPEFFECT:id)", "Stop the signal output identified by 'id'"));


            // Speech entries. The rate, volume and balance ranges are documented only in the help
            // texts.
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(SPEAK:xxxx)", "Use the Windows „TextToSpeech“ feature to make it speak a text. Differnt voices can SPEAK at the same time."));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(SPEAKBLK:xxxx)", "Use the Windows „TextToSpeech“ feature to make it speak a text, blocking all other voice output until it is finished, regardless of voice"));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(SPEAKTOFILE:ffff|xxxx)", "Use the Windows „TextToSpeech“ feature to make it speak a text and saves it to the file Documents\\TormeLiaFiles\\Sounds\\ffff."));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICE:xxxx)", "Changes the Voice of the Windows „TextToSpeech“ feature."));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICERATE:xxxx)", "Change voice speed, -10 to 10"));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICEVOLUME:xxxx)", "Change voice volume 0 to 100"));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICEBALANCE:xxxx)", "Change voice left/right balance, -100 to 100"));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICEMIX:ffff|vvv|bbb)", "Mix the next SPEAK output with the sound file ffff with volume vvv and balance bbb"));
            aaoEvents.Add(new FlightSimEvent("TextToSpeech", "(VOICEEFFECTS:aaaa-bbbb-cccc)", "Apply an audio effects chain to the voice output"));

            // Flow control entries. The wait and split commands each come in a fixed-delay form
            // and a random-range form, and the two END forms differ only in whether a target name
            // is given.
            aaoEvents.Add(new FlightSimEvent("Flow control", "(ONESHOT)", "Add this to the end of your script if you want it to execute only once during a flight"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(SPLIT:xxx)", "Split the script in two and resume processing  after xxx milliseconds "));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(SPLIT:xxx|yyy)", "Split the script in two and resume processing after a random number of milliseconds between xxx and yyy"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(WAIT:xxx)", "Halt the processing of the script for the desired amount of milliseconds"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(WAIT:xxx|yyy)", "Halt the processing of the script for a random number of milliseconds between xxx and yyy"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(GOTO:xxx)", "Goto label :xxxx"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(GOLINE:xxx)", "Goto line number xxxx"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(GOSUB:xxx)", "Call subroutine :xxxx, end it with (RETURN)"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(END:xxx)", "Stop checklist/scriptfile/conversation xxxx"));
            aaoEvents.Add(new FlightSimEvent("Flow control", "(END)", "Stop current script/checklist/scriptfile/conversation"));

            // Interop entries start here. More entries with the same category string follow in
            // several later blocks, and SortLists gathers them all into one group wherever they
            // are appended.
            aaoEvents.Add(new FlightSimEvent("Interop", "(EXEC:xxxx)", "Start a program on your computer"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(EXECBAT:xxxx)", "Start a batch file or shell script on your computer"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(WINVAR:xxxx)", "Inserts a Windows Environment Variable as string"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(>WINVAR:xxxx)", "Assing a string to an Environment Variable"));

            aaoEvents.Add(new FlightSimEvent("Interop", "(FOCUS:xxxx)", "Set the Windows focus on another process"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(KILL:xxxx)", "Terminate a running process"));

            // The Simulator category is likewise appended in several separate blocks further down.
            aaoEvents.Add(new FlightSimEvent("Simulator", "(SAVEFLIGHT:xxxx)", "Saves the current flight to the file „xxxx“."));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(LOADFLIGHT:xxxx)", "Loads a flight from the file „xxxx“."));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(READFLIGHTPLAN)", "Read the current flight plan into Lvars"));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(READFLIGHTPLAN:xxxx)", "Read flight plan file xxx into Lvars"));

            // The two-parameter export form separates its parts with a comma rather than the
            // vertical bar most other entries use; the pattern is stored exactly as written.
            aaoEvents.Add(new FlightSimEvent("Simulator", "(EXPORTVARS:xxxx)", "Exports all variables that are currently in the AAO cache to the file xxxx.tsv"));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(EXPORTVARS:yyy,xxxx)", "Exports all variables with a name that containy yyy to the file xxxx.tsv"));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(REPLACEVARS:xxxx,yyyy)", "Reads the file xxxx and replaces all variable strings in it with their actual values.The result is written to yyyy."));

            // Web request entries. The help texts call user and password optional, yet the
            // patterns still list them, so IsEvent only matches the full pattern.
            aaoEvents.Add(new FlightSimEvent("Interop", "(HTTPPOST:www.xxx.yy|contentype|zzzzzz)", "Send Http POST request"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(HTTPSPOST:www.xxx.yy|contenttype|zzzzzz)", "Send Https POST request"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(OPENURL:url)", "Open a web page in your default browser. When the url does not start with http, it is assumed that it denotes a relative path to a AAO web page (like 'a320cdu/index.html')"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(QUERYJSON:url|user|password)", "Query a JSON web service, write the result into LVars. User and password are optional."));
            aaoEvents.Add(new FlightSimEvent("Interop", "(QUERYXML:url|user|password)", "Query an XML web service, write the result into LVars. User and password are optional."));
            aaoEvents.Add(new FlightSimEvent("Interop", "(DOWNLOADJSON:url|filename|user|password)", "Query a JSON web service, write the result into a text file. User and password are optional."));
            aaoEvents.Add(new FlightSimEvent("Interop", "(DOWNLOADXML:url|filename|user|password)", "Query an XML web service, write the result into a text file. User and password are optional."));
            aaoEvents.Add(new FlightSimEvent("Interop", "(SENDMAIL:somebody@domain.com|subject|body)", "Send an email with subject and body to the address. Remember to set up your Mail Server in the menu Extras!"));

            // Connection mode entries: the online one takes no parameter, while the offline one
            // names a configuration to load.
            aaoEvents.Add(new FlightSimEvent("Interop", "(AAO_ONLINE_MODE)", "Toggle AAO Connection to the simulator"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(AAO_OFFLINE_MODE:xxx)", "Switch to offline mode and load configuration xxx"));

            // The default-duration and explicit-seconds notification forms are two separate
            // entries.
            aaoEvents.Add(new FlightSimEvent("Simulator", "(SIMTEXT:xxx)", "Display a notification xxx in the simulator for 2 seconds"));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(SIMTEXT:xxx|n)", "Display a notification xxx in the simulator for n seconds"));

            aaoEvents.Add(new FlightSimEvent("Simulator", "(SIMVAL:rpncode)", "Sends rpncode to the sim for calculation and returns the result."));

            // The parameterized and parameterless download forms are separate entries; according
            // to their help text, the parameterless ones take the user name from a menu setting.
            aaoEvents.Add(new FlightSimEvent("Interop", "(LOAD_SIMBRIEF:xxx)", "Download your SimBrief flight data from the Internet using user name xxx and save it into lvars"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(LOAD_SIMBRIEF_PLAN:xxx)", "Download your SimBrief flight plan from the Internet using user name xxx and display it in the AAO ND gauge"));

            aaoEvents.Add(new FlightSimEvent("Interop", "(LOAD_SIMBRIEF)", "Download SimBrief flight data from the Internet using the user name supplied in the menu \"Extras\" and save it into lvars"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(LOAD_SIMBRIEF_PLAN)", "Download your SimBrief flight plan from the Internet using the user name supplied in the menu \"Extras\" and load it into the simulator"));

            // Loads a named configuration; the help text ties it to offline mode.
            aaoEvents.Add(new FlightSimEvent("Interop", "(LOAD_AAO_CONFIG:cfgname)", "Load an AAO configuration in offline mode"));

            // Device state reads that write a CSV string into a named string variable.
            aaoEvents.Add(new FlightSimEvent("Interop", "(GETBUTTONS:guid|lvarname)", "Get the current button state of the device with guid as a CSV string in (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("Interop", "(GETAXIS:guid|lvarname)", "Get the current axis state of the device with guid as a CSV string (X,Y,Z,Rx,Ry,Rz,sl1,sl2) in (L:lvarname, String)"));

            aaoEvents.Add(new FlightSimEvent("Simulator", "(MSFS_ACTIVATE_ADDON:xxx-yyyy-zzzz)", "Activate addon package xxx-yyyy-zzzz in Community or Official."));
            aaoEvents.Add(new FlightSimEvent("Simulator", "(MSFS_DEACTIVATE_ADDON:xxx-yyyy-zzzz)", "Deactivate addon package xxx-yyyy-zzzz in Community or Official."));

            // Feature-buffer access by vendor and product id. The four-part forms below add an
            // index for when more than one device matches.
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITE:vid,pid,hexval)", "Write hexval (0xHHHH, 'HHHH') to the feature buffer of the HID device denoted by vid and pid"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDREAD:vid,pid,lvarname)", "Read value from the feature buffer of the HID with vid and pid into (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITEOR:vid,pid,hexval)", "Add hexval (0xHHHH, 'HHHH') to the feature buffer of the HID device using the OR operator"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITEAND:vid,pid,hexval)", "Add hexval (0xHHHH, 'HHHH') to the feature buffer of the HID device using the AND operator"));

            // The indexed variants insert idx before the value or variable name, so their patterns
            // differ from the three-part forms above and form separate entries.
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITE:vid,pid,idx,hexval)", "Write hexval (0xHHHH, 'HHHH') to the feature buffer of the HID device denoted by vid and pid and index (when there is more than one)"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDREAD:vid,pid,idx,lvarname)", "Read value from the feature buffer of the HID with vid and pid and index into (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITEOR:vid,pid,idx,hexval)", "Add hexval (0xHHHH, 'HHHH') to the feature buffer of the indexed HID device using the OR operator"));
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDWRITEAND:vid,pid,idx,hexval)", "Add hexval (0xHHHH, 'HHHH') to the feature buffer of the indexed HID device using the AND operator"));

            // Writes the device list to a file and takes no parameter.
            aaoEvents.Add(new FlightSimEvent("HID", "(HIDDEVICES)", "List all HID devices PID and VID into file \\Documents\\TormeLia Files\\HID_Devices_List.txt"));

            // File entries. LOADTEXTFILE appears twice with different shapes: three parts load
            // into a string array, two parts load into a single string variable.
            aaoEvents.Add(new FlightSimEvent("Files", "(LOADTEXTFILE:xxxx|arrname|n)", "Loads a text file „xxxx“ into a STRARR with the name arrname and capacity n. Capacity is optional."));
            aaoEvents.Add(new FlightSimEvent("Files", "(LOADTEXTFILE:xxxx|lvarname)", "Loads a text file „xxxx“ into a a single string LVar. lvarname is 'L:yourchosenname, String' "));
            aaoEvents.Add(new FlightSimEvent("Files", "(LOADNUMFILE:xxxx|arrname|n)", "Loads a numeric text file „xxxx“ into a NUMARR with the name arrname and capacity n."));
            aaoEvents.Add(new FlightSimEvent("Files", "(WRITEFILE:xxxx|varname|APPEND)", "Writes an LVar,  STRARR or NUMARR with the name varname into the text file xxxx. when APPEND is not present, the file is overwritten "));
            aaoEvents.Add(new FlightSimEvent("Files", "(DELETEFILE:xxxx)", "Deletes the file xxxx"));
            aaoEvents.Add(new FlightSimEvent("Files", "(COPYFILE:xxxxx|yyyyy)", "Copies the file xxxxx to yyyyy (target is overwritten"));
            aaoEvents.Add(new FlightSimEvent("Files", "(MOVEFILE:xxxxx|yyyyy)", "Moves the file xxxxx to yyyyy (target is overwritten"));
            // The image entries move data between binary files and Base64 text kept in a string
            // variable; the four-part form also swaps one color for another while loading.
            aaoEvents.Add(new FlightSimEvent("Files", "(LOADIMAGE:xxxx|strlvar)", "Loads a binary image file into (L:strlvar, String) in Base64 format."));
            aaoEvents.Add(new FlightSimEvent("Files", "(LOADIMAGE:xxxx|strlvar|#rrggbb|#rrggbb)", "Loads a binary image file into (L:strlvar, String) in Base64 format while replacing HTML color code 1 with 2 (rrggbb or rrggbbaa)."));
            aaoEvents.Add(new FlightSimEvent("Files", "(WRITEIMAGE:xxxx|strlvar)", "Writes a Base64 formatted String from (L:strlvar, String) into a binary image file."));
            aaoEvents.Add(new FlightSimEvent("Files", "(REPLACECOLOR:strlvar|#rrggbb|#rrggbb)", "Replaces a color (#rrggbb or #rrggbbaa) in the loaded image in (L:strlvar, String)."));
            // Directory listing into a string array; the help text allows the wildcards * and ?.
            aaoEvents.Add(new FlightSimEvent("Files", "(DIRLIST:xxxx|arrname|n)", "Loads all file names from a directory into the string array arrname with capacity n. Filename wildcards * and ? can be used."));

            // Gauge and layout entries. The FIP show and hide commands accept either an index or a
            // name for n.
            aaoEvents.Add(new FlightSimEvent("Gauges", "(LOADDESKLAYOUT:xxxxx)", "Load the Desktop FIPs layout xxxxx"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(LOADWEBLAYOUT:xxxxx)", "Load the Web FIPs layout xxxxx"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(LOADDESKWEBLAYOUT:xxxxx)", "Load the App/Web layout xxxxx"));
            // Hide and show come in pairs for desktop, web and app windows, each as separate
            // entries.
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_HIDE_DESKFIP:n)", "Hide the Desktop FIP at index n or with name n"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_SHOW_DESKFIP:n)", "Show the Desktop FIP at index n or with name n"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_SAVE_DESKFIP:n|lvarname)", "Save the Desktop FIP at index n as Base64 into (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_SAVE_WEBFIP:n|lvarname)", "Save the Web FIP at index n as Base64 into (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(RENDERGAUGE:name|lvarname)", "Render gauge with name as Base64 into (L:lvarname, String)"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_HIDE_WEBFIP:n)", "Hide the Web FIP at index n or with name n"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_SHOW_WEBFIP:n)", "Show the Web FIP at index n or with name n"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_HIDE_APPWEB:n)", "Hide the App/Web Window at index n or with name n"));
            aaoEvents.Add(new FlightSimEvent("Gauges", "(AAO_SHOW_APPWEB:n)", "Show the App/Web Window at index n or with name n"));

            // Two MIDI families: the >MIDI forms have no value part, while the MIDIOUT forms below
            // add one as the last colon-separated part. The help text requires SysEx data to stay
            // below F0.
            aaoEvents.Add(new FlightSimEvent("MIDI", "(>MIDI:deviceid:CC:channelid:controlid)", "Send Controller Change controlid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(>MIDI:deviceid:NoteOn:channelid:noteid)", "Send Note On noteid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(>MIDI:deviceid:NoteOff:channelid:noteid)", "Send Note Off noteid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(>MIDI:deviceid:PrgChng:channelid)", "Send Program Change to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(>MIDI:deviceid:SysEx:[hexarray])", "Send the data from [hexarray] as SysEx message F0hexarrayF7. HexArray is in plain numeric format, like '01020304AB'. The array cannot contain values equal or above F0"));

            // The MIDIOUT forms use colons between parts, unlike the vertical bars most other
            // entries use.
            aaoEvents.Add(new FlightSimEvent("MIDI", "(MIDIOUT:deviceid:CC:channelid:controlid:value)", "Send Controller Change controlid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(MIDIOUT:deviceid:NoteOn:channelid:noteid:value)", "Send Note On noteid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(MIDIOUT:deviceid:NoteOff:channelid:noteid:value)", "Send Note Off noteid to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(MIDIOUT:deviceid:PrgChng:channelid:value)", "Send Program Change to the deviceid on channelid"));
            aaoEvents.Add(new FlightSimEvent("MIDI", "(MIDIOUT:deviceid:SysEx:[hexarray])", "Send the data from [hexarray] as SysEx message F0hexarrayF7. HexArray is in plain numeric format, like '01020304AB'. The array cannot contain values equal or above F0"));

            // Script header entries describe how a script begins rather than a command inside it.
            // Two of them have no parentheses, and several carry the word scriptcode after the
            // closing parenthesis as part of the pattern.
            aaoEvents.Add(new FlightSimEvent("Script Headers", "EXEC:", "Call an executable file on your computer"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "SIMPROC:", "Send the script to the simulator for processing."));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(LISTEN_FOR_K:xxx) scriptcode", "Listen for a specific Event Name (K-Events)"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(LISTEN_FOR_RPN:xxx) scriptcode", "Call the scriptcode when a specific RPN condition xxx is met"));
            // The listen forms with an id are separate entries from those without one; the id is
            // what UNLISTEN takes.
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(LISTEN_FOR_RPN:xxx,id) scriptcode", "Call the scriptcode when a specific RPN condition xxx is met, set 'id' for UNLISTEN command."));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(LISTEN_FOR_VOICE:xxx) scriptcode", "Call the scriptcode when a specific voice command is received. Multiple phrases can be used, separated by the | character"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(LISTEN_FOR_VOICE:xxx,id) scriptcode", "Call the scriptcode when a specific voice command is received. Set 'id' for UNLISTEN command. Multiple phrases can be used, separated by the | character"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(UNLISTEN:id)", "Cancel the listening script that has the id. The id can also be a K-Event if you want to cancel LISTEN_FOR_K"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(REPEAT_UNTIL_RPN:xxx) scriptcode", "Repeat the scriptcode until a specific RPN condition xxx is met"));
            aaoEvents.Add(new FlightSimEvent("Script Headers", "(REPEAT_WHILE_RPN:xxx) scriptcode", "Repeat the scriptcode while a specific RPN condition xxx is met"));

            // The condition form is stored literally with its square brackets.
            aaoEvents.Add(new FlightSimEvent("Script Headers", "[rpn_condition]", "If a script starts with an RPN conditional expression in [], then AAO will wait until that condition is met before executing the rest of the script."));

            // Plain recording keywords without parentheses.
            aaoEvents.Add(new FlightSimEvent("Action Recording", "AAO_RECORDING_ON", "Action recording on"));
            aaoEvents.Add(new FlightSimEvent("Action Recording", "AAO_RECORDING_OFF", "Action recording off"));

            // Object creation packs all its parameters into one comma-separated list; the help
            // text names ABS or REL as the positioning mode.
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(CREATEOBJECT:title,ABS|REL,x,y,z,p,b,h,s,gnd,frz,idvar)", "Create simobject on either an ABSolute lat/lon position or RELative to you brg/dist, on the ground (0/1) freezing it (0/1) and saving the ID to idvar"));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REMOVEOBJECT:xxx)", "Remove object with ID xxx"));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(SENDWAYPOINTS:xxx,yyy,loop)", "Send waypoint file yyy to object with id xxx, loop = 0/1"));

            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(EXPORTAI:xxxxx)", "Writes data about all AI objects currently in the sim to the file xxxxx.tsv"));

            // The cache requests here and the _ALL forms below write into the same named string
            // variables and differ only in scope.
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_APTS)", "Writes airport cache into (L:AaoAirportList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_VORS)", "Writes VOR cache into (L:AaoVorList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_NDBS)", "Writes NDB cache into (L:AaoNdbList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_WPTS)", "Writes waypoint cache into (L:AaoWaypointList, String)."));

            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_APTS_ALL)", "Writes all airports into (L:AaoAirportList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_VORS_ALL)", "Writes all VORs into (L:AaoVorList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_NDBS_ALL)", "Writes all NDBs into (L:AaoNdbList, String)."));
            aaoEvents.Add(new FlightSimEvent("Simulator Objects", "(REQUEST_WPTS_ALL)", "Writes all waypoints into (L:AaoWaypointList, String)."));

            // Programming entries. The array forms with and without a capacity are separate
            // entries: a fixed size versus a dynamic list.
            aaoEvents.Add(new FlightSimEvent("Programming", "(CALL:scriptgroup-scriptname|p1|p2|..)", "Call another script. Can have up to 9 parameters, separated by the | symbol"));
            aaoEvents.Add(new FlightSimEvent("Programming", "(NUMARR:<arrayname>:<capacity>)", "Array of <capacity> numerical values."));
            aaoEvents.Add(new FlightSimEvent("Programming", "(STRARR:<arrayname>:<capacity>)", "Array of <capacity> string values."));
            aaoEvents.Add(new FlightSimEvent("Programming", "(NUMARR:<arrayname>)", "Dynamic numerical list."));
            aaoEvents.Add(new FlightSimEvent("Programming", "(STRARR:<arrayname>)", "Dynamic list of strings"));
            // The variable name is given without the L: prefix or a unit, according to the help
            // text.
            aaoEvents.Add(new FlightSimEvent("Programming", "(LVARRPN:<lvarname>)", "Execute the contents of a String LVar as RPN script. <lvarname> is spelled without L: or unit"));

            // The case/nocase part selects case-sensitive or case-insensitive splitting.
            aaoEvents.Add(new FlightSimEvent("Programming", "(REGEXSPLIT:text|regex|case/nocase|strarrname)", "Split the text using the regex, case sensitive or not, into a STRARR"));


            // Joystick entries whose patterns hold both the down and the up command, separated by
            // a space. IsEvent matches only that combined text, not either half on its own.
            aaoEvents.Add(new FlightSimEvent("vJoy", "(VJBD:dev|btn) (VJBU:dev|btn)", "vJoy button btn down/up on device dev"));

            aaoEvents.Add(new FlightSimEvent("vJoy", "(VJBD:dev|pov|dir) (VJBU:dev|pov|dir)", "vJoy discrete POV down/up in direction dir (1-4) on device dev"));

            aaoEvents.Add(new FlightSimEvent("vJoy", "(VJAX:dev|axis|val)", "Send value val to vJoy axis (X,Y,Z,RX,RY,RZ,SL0,SL1) on device dev"));
            aaoEvents.Add(new FlightSimEvent("vJoy", "(VJPV:dev|pov|val)", "Send value val to vJoy continuous POV on device dev"));


            // The same combined down/up pattern is used for the virtual controller buttons; the
            // axis and slider ranges appear only in the help texts.
            aaoEvents.Add(new FlightSimEvent("ViGEm", "(VIGBD:btn) (VIGBU:btn)", "Button down/up on the virtual ViGEm XBox Controller (X,Y,A,B,Up,Down,Right,Left,RightShoulder,LeftShoulder,RightThumb,LeftThumb,Back,Start,Guide)"));
            aaoEvents.Add(new FlightSimEvent("ViGEm", "(VIGAX:axis|val)", "Send value val to ViGEm axis (LeftThumbX,LeftThumbY,RightThumbX,RightThumbY: -32767 to +32767)"));
            aaoEvents.Add(new FlightSimEvent("ViGEm", "(VIGSL:slider|val)", "Send value val to ViGEm slider (LeftTrigger,RightTrigger: 0 to 256)"));

            // Virtual mouse entries. Button and wheel commands come with and without explicit x,y
            // coordinates, and VMOMV moves relative to the current position.
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOBD:btn) (VMOBU:btn)", "Mouse button (Left,Middle,Right) down/up"));
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOBD:btn|x|y) (VMOBU:btn|x|y)", "Mouse button (Left,Middle,Right) down/up at position x,y"));
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOXY:x|y)", "Set mouse cursor to x,y"));
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOWH:val)", "Spin mouse wheel by val (1 click is -/+ 120"));
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOWH:val|x|y)", "Spin mouse wheel by val at position x,y"));
            aaoEvents.Add(new FlightSimEvent("Virtual Mouse", "(VMOMV:x|y)", "Mouse movement by x, y (relative coordinates)"));

            // CAN entries come in three shapes: a raw data string, or a header plus a number whose
            // last part, f or i, marks floating point or integer.
            aaoEvents.Add(new FlightSimEvent("CAN Interface", "(CANMSG:device_id|can_id|data)", "Send CAN message 'can_id' (2 byte hex, 'hhhh') with data 'hhhhhhhhhhhhhhhh' using CAN device 'device_id'. Content is a series of bytes in two digit hex format"));
            aaoEvents.Add(new FlightSimEvent("CAN Interface", "(CANMSG:device_id|can_id|header|n|f)", "Send CAN message 'can_id' (2 byte hex, 'hhhh') with header 'hhhhhhhh' using CAN device 'device_id'. Content n is a floating point number"));
            aaoEvents.Add(new FlightSimEvent("CAN Interface", "(CANMSG:device_id|can_id|header|n|i)", "Send CAN message 'can_id' (2 byte hex, 'hhhh') with header 'hhhhhhhh' using CAN device 'device_id'. Content n is a integer number"));
            
            // Weather entries. The METAR request takes an ICAO code or one of two keywords and
            // writes into a named string variable, according to the help text.
            aaoEvents.Add(new FlightSimEvent("Weather", "(REQUEST_METAR:xxxx)", "Request METAR, paramter is ICAO code, NEAREST or INTERPOLATED, result is in (L:AaoMetar, String)"));
            aaoEvents.Add(new FlightSimEvent("Weather", "(SET_METAR:xxxx)", "Apply sim METAR string"));
            aaoEvents.Add(new FlightSimEvent("Weather", "(SET_WEATHER_THEME:xxxx)", "Apply weather theme xxxx"));
            aaoEvents.Add(new FlightSimEvent("Weather", "(SET_WEATHER_GLOBAL)", "Set global weather mode"));
            aaoEvents.Add(new FlightSimEvent("Weather", "(SET_WEATHER_CUSTOM)", "Set custom wearther mode"));
            // The two download forms locate a station by coordinates or by code and write into the
            // same pair of string variables.
            aaoEvents.Add(new FlightSimEvent("Weather", "(NOAA_METAR_POS:lat,lon)", "Download METAR for the station closest to lat, lon. Result is saved in (L:NoaaMetar, String) and (L:NoaaSimMetar, String)"));
            aaoEvents.Add(new FlightSimEvent("Weather", "(NOAA_METAR_ICAO:icao)", "Download METAR for the station with the ICAO code. Result is saved in (L:NoaaMetar, String) and (L:NoaaSimMetar, String)"));

            // AI chat entries: messages are added first, then the result is requested into a named
            // variable, according to the help text.
            aaoEvents.Add(new FlightSimEvent("AI Chat", "(CHATGPTADDMESSAGE:role:message", "Add a message to the ChatGPT request stack. role is 'system' or 'user'. First message must be 'system' telling the AI about its role and the situation"));
            aaoEvents.Add(new FlightSimEvent("AI Chat", "(CHATGPTGETRESULT:engine|lvarname", "Get the ChatGPT response to your supplied messages. engine is 'gpt-3.5-turbo' or 'gpt-4', lvarname is the name of LVar that will contain the result, it will be automatically expanded to 'L:lvarname, String'"));

            // Dictation lifecycle: start, a temporary stop, stop-and-parse, and end.
            aaoEvents.Add(new FlightSimEvent("Voice recognition", "(DICTATION_START:engine|languagecode)", "Start dictation using the default microphone device. Engine is 'Windows' or 'Azure', language is the nn-NN code. Result of the recognition is saved in (L:AaoVoiceRecPhrase, String)"));
            aaoEvents.Add(new FlightSimEvent("Voice recognition", "(DICTATION_STOP)", "Stop the dication from listening temporarily."));
            aaoEvents.Add(new FlightSimEvent("Voice recognition", "(DICTATION_STOP_AND_PARSE)", "Stop the dication and parse the result as button events."));
            aaoEvents.Add(new FlightSimEvent("Voice recognition", "(DICTATION_END)", "End the dictation."));

            // Sorting and grouping run last, so the catalog Instance hands out is already ordered
            // and grouped. Without this call, groupedEvents would stay empty after the clears
            // above.
            SortLists();
        }

        /// <summary>
        /// Rebuilds groupedEvents from aaoEvents. The flat list is sorted first and each group is
        /// filled in that order; then the groups are sorted and each group's own list is sorted.
        /// The final order therefore depends on the comparisons FlightSimEvent and
        /// FlightSimEventGroup define. The cost grows with events times groups, since each event
        /// scans every existing group.
        /// </summary>
        public void SortLists()
        {
            // Sorts in place, so anyone holding a reference to aaoEvents sees the new order.
            aaoEvents.Sort();
            // Starting empty lets this method run repeatedly without duplicating groups or events.
            groupedEvents.Clear();
            // Events are visited in sorted order, so each group receives its members in that
            // order.
            foreach (FlightSimEvent e in aaoEvents)
            {
                bool found = false;
                // A linear scan with no early exit. A group is created only when no label matched,
                // so labels stay unique and each event lands in exactly one group.
                foreach (FlightSimEventGroup g in groupedEvents)
                {
                    // This is an exact match: labels that differ only in case, such as "Audio" and
                    // "audio", would form two groups.
                    if (g.Label.Equals(e.Group))
                    {
                        // Marks the event as placed, so the block below does not open a second
                        // group for the same label.
                        found = true;
                        g.events.Add(e);
                    }
                }
                // The first event with a new label opens a group seeded with that event, so no
                // group is ever empty.
                if (!found)
                {
                    FlightSimEventGroup g = new FlightSimEventGroup(e.Group);
                    g.events.Add(e);
                    // A new group is appended unsorted; ordering happens once, after every event
                    // has been placed.
                    groupedEvents.Add(g);
                }
            }
            // Groups are ordered by FlightSimEventGroup's own comparison, once all of them exist.
            groupedEvents.Sort();
            foreach(FlightSimEventGroup g in groupedEvents)
            {
                // Orders each group's members by the FlightSimEvent comparison once more.
                g.events.Sort();
            }
        }

        /// <summary>
        /// Reports whether evtStr equals, ignoring case, the full pattern of any catalog entry,
        /// placeholders included. For example, "(sound:XXXX)" matches the entry "(SOUND:xxxx)",
        /// while "(SOUND:engine.wav)" matches nothing. An empty catalog gives false, and a null
        /// argument throws on ToLower.
        /// </summary>
        public bool IsEvent(string evtStr)
        {
            // Scans the flat list rather than the groups, so entries added to aaoEvents are found
            // even before SortLists runs.
            foreach(FlightSimEvent sim in aaoEvents)
            {
                // Both sides are lower-cased with the current culture on every comparison; the
                // loop returns at the first match.
                if(sim.SimulatorEventName.ToLower().Equals(evtStr.ToLower())) return true;
            }
            // Reached only when no entry matched.
            return false;
        }

        /// <summary>
        /// A static list of command opening strings, kept apart from the instance catalog: Reset
        /// and SortLists never touch it, and it holds strings that aaoEvents lacks, such as
        /// "(SLEEP:" and "(VKD:". Entries end in a colon when an argument follows, in a closing
        /// parenthesis for complete commands without arguments, or in neither. Readonly fixes only
        /// the array reference; its elements can still be overwritten.
        /// </summary>
        public static readonly string[] AaoCommands = {
            "(CALL:",
            "(SPLIT:",
            "(SLEEP:",
            "(WAIT:",
            "(KILL:",
            "(FOCUS:",
            "(VKD:",
            "(VKU:",
            "(CANMSG:",
            "(EXEC:",
            "(EXECBAT:",
            "(SOUND:",
            "(RANDOMSOUND:",
            "(RANDOMSOUNDVOLUME:",
            "(RANDOMSOUNDBALANCE:",
            "(STOPRANDOMSOUND:",
            "(SOUNDLOOP:",
            "(STOPSOUND:",
            "(SOUNDVOLUME:",
            "(SOUNDBALANCE:",
            "(LOADFLIGHT:", 
            "(SAVEFLIGHT:",
            "(VOICE:",
            "(VOICERATE:",
            "(VOICEVOLUME:",
            "(VOICEBALANCE:",
            "(VOICEDEVICE:",
            "(VOICEEFFECTS:",
            "(VOICEMIX:",
            "(LOADDESKLAYOUT:",
            "(LOADWEBLAYOUT:", 
            "(LOADDESKWEBLAYOUT:",
            "(EXPORTVARS:",
            "(REPLACEVARS:",
            "(WSHSCRIPTFILE:",
            "(SCRIPTFILE:",
            "(GOTO:",
            "(GOLINE:",
            "(GOSUB:",
            "(RETURN)",
            "(END)",
            "(END:",
            "(LVARRPN:",
            "(CHECKLIST:",
            "(AAO_CL_STOP",
            "(AAO_CL_PAUSE_TOGGLE",
            "(CONVERSATION:",
            "(AAO_CV_STOP:",
            "(AAO_CV_PAUSE_TOGGLE:",
            "(READFLIGHTPLAN",
            "(CLR_CHKLSTS)",
            "(SIMTEXT:",
            "(CREATEOBJECT:",
            "(REMOVEOBJECT:",
            "(SENDWAYPOINTS:",
            "(EXPORTAI:",
            "(HTTPPOST:",
            "(HTTPSPOST:",
            "(OPENURL:",
            "(SENDMAIL:",
            "(QUERYJSON:",
            "(QUERYXML:",
            "(DOWNLOADJSON:",
            "(DOWNLOADXML:",
            "(REQUEST_APTS)",
            "(REQUEST_VORS)",
            "(REQUEST_NDBS)",
            "(REQUEST_WPTS)",
            "(REQUEST_APTS_ALL)",
            "(REQUEST_VORS_ALL)",
            "(REQUEST_NDBS_ALL)",
            "(REQUEST_WPTS_ALL)",
            "(MSFS_ACTIVATE_ADDON:",
            "(MSFS_DEACTIVATE_ADDON:",
            "(LOADTEXTFILE:",
            "(LOADNUMFILE:",
            "(WRITEFILE:",
            "(DELETEFILE:",
            "(COPYFILE:",
            "(MOVEFILE:",
            "(DIRLIST:",
            "(LOADIMAGE:",
            "(WRITEIMAGE:",
            "(REPLACECOLOR:",
            "(VJBD:",
            "(VJBU:",
            "(VJAX:",
            "(VJPV:",
            "(VIGBD:",
            "(VIGBU:",
            "(VIGAX:",
            "(VIGSL:",
            "(VMOBD:",
            "(VMOBU:",
            "(VMOXY:",
            "(VMOMV:",
            "(VMOWH:",
            "(AAO_HIDE_DESKFIP:",
            "(AAO_SHOW_DESKFIP:",
            "(AAO_HIDE_WEBFIP:",
            "(AAO_SHOW_WEBFIP:",
            "(AAO_HIDE_APPWEB:",
            "(AAO_SHOW_APPWEB:",
            "(AAO_ONLINE_MODE",
            "(AAO_OFFLINE_MODE:",
            "(AAO_SAVE_DESKFIP:",
            "(AAO_SAVE_WEBFIP:",
            "(REQUEST_METAR:",
            "(SET_METAR:",
            "(SET_WEATHER_THEME:",
            "(SET_WEATHER_GLOBAL)",
            "(SET_WEATHER_CUSTOM)",
            "(LOAD_SIMBRIEF:",
            "(LOAD_SIMBRIEF_PLAN:",
            "(LOAD_SIMBRIEF)",
            "(LOAD_SIMBRIEF_PLAN)",
            "(REQUEST_METAR:",
            "(WEBAPISEND:",
            "(REGEXSPLIT:",
            "(UNLISTEN:",
            "(RESETWEAR:",
            "(CLEARVOICELISTENERS)",
            "(HIDWRITE:",
            "(HIDWRITEOR:",
            "(HIDWRITEAND:",
            "(HIDREAD:",
            "(NOAA_METAR_POS:",
            "(NOAA_METAR_ICAO:",
            "(LOAD_AAO_CONFIG:",
            "(REGISTER_DCS_VAR:",
            "(SPEAKTOFILE:",
            "(CHATGPTADDMESSAGE:",
            "(CHATGPTGETRESULT:",
            "(GEMINIADDMESSAGE:",
            "(GEMINIGETRESULT:",
            "(PLAYEFFECT:",
            "(STOPEFFECT:",
            "(RENDERGAUGE:",
            "(GETBUTTONS:",
            "(GETAXIS:",
            "(DICTATION_START:",
            "(DICTATION_STOP",
            "(DICTATION_END",
            "(MIDIOUT:",
            "(HIDDEVICES)"
        };

        /// <summary>
        /// A whole-number argument of a command; a computed value such as "42.5" is rounded.
        /// </summary>
        public static int IntArg(string[] args, int idx, int def)
        {
            // The argument is used only when idx lies within args and the trimmed text parses
            // under the invariant culture, with "." as the decimal point and exponents allowed.
            // For example, "42.5" gives 43, "-2.5" gives -3 because midpoints round away from
            // zero, and "1e2" gives 100. "1,5" does not parse, because NumberStyles.Float allows
            // no group separators.
            if (args.Length > idx && double.TryParse(args[idx].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                return (int)Math.Round(val, MidpointRounding.AwayFromZero);
            // Reached when idx is past the end of args or the text is not a number, such as "abc";
            // def is returned exactly as passed, without rounding.
            return def;
        }
    }
}
