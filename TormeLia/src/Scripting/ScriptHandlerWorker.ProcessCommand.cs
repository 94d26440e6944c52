/*
 * Runs one script command given as its whole text: the name is cut after the first ':' (kept, so
 * "(SOUND:" is a case label) and the text up to the closing ')' is split on '|' into arguments.
 * Virtual device and window commands go to the main window's event queue, flow commands are queued
 * back into the script FIFO or act on the checklist and conversation stacks, and the rest call the
 * simulator, files, sound, speech, HID, MIDI or web services directly. Helpers below load script
 * files, move through them and build requests; an exception inside ProcessCommand is logged, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Windows;
using System.Xml;
using Microsoft.FlightSimulator.SimConnect;
using NAudio.Midi;
using Newtonsoft.Json.Linq;
using TormeLia.ChatGPT;
using TormeLia.Gemini;
using TormeLia.VoiceControl;
using static TormeLia.Scripting.AaoCmdList;

namespace TormeLia.Scripting
{
    /// <summary>
    /// The built-in script commands: ProcessScript hands every command the RPN parser returned
    /// (an assignment with isAaoCommand set, e.g. "(SOUND:ding.wav|50)") to ProcessCommand.
    /// </summary>
    public partial class ScriptHandlerWorker : Window
    {
        /// <summary>
        /// keybd_event from user32 synthesizes a key press or release for a virtual-key code; VKD
        /// and VKU send the two halves as separate commands.
        /// </summary>
        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
        /// <summary>
        /// The flag that marks the synthesized event as a release; without it the call is a press.
        /// </summary>
        private const uint KEYEVENTF_KEYUP = 0x0002;

        private void ProcessCommand(string cmd)
        {
            try
            {
                // The argument is the text between the command's ':' and its closing ')'.
                int colon = cmd.IndexOf(':');
                // Example: "(SOUND:ding.wav|50)" gives name "(SOUND:", arg "ding.wav|50" and args
                // ["ding.wav", "50"]; a command without ':' such as "(END)" is its own name with
                // an empty argument.
                string name = colon > 0 ? cmd.Substring(0, colon + 1) : cmd;
                // colon + 1 skips the ':' and the length minus colon minus 2 leaves out the final
                // ')'; without a closing ')' the argument is empty.
                string arg = colon > 0 && cmd.EndsWith(")") ? cmd.Substring(colon + 1, cmd.Length - colon - 2) : "";
                // Splitting an empty string still gives one empty element, so args[0] exists even
                // when the command has no argument text.
                string[] args = arg.Split('|');

                // Virtual devices, CAN messages, gauge windows and the online mode are MainWindow's.
                if (cmd.StartsWith("(VJ") || cmd.StartsWith("(VIG") || cmd.StartsWith("(VMO") || cmd.StartsWith("(CANMSG:")
                    || cmd.StartsWith("(AAO_HIDE") || cmd.StartsWith("(AAO_SHOW") || cmd.StartsWith("(AAO_SAVE_")
                    || cmd.StartsWith("(AAO_ONLINE_MODE") || cmd.StartsWith("(AAO_OFFLINE_MODE:"))
                {
                    // These prefixes are tested before the switch, so every command starting with
                    // one of them, whatever follows, reaches the main window with its full text
                    // and never the cases below.
                    MainWindow.Instance.EnqueueAaoVirtualEvent(cmd);
                    return;
                }

                // Cases match the name exactly, including its '(' and its trailing ':' or ')', so
                // "(END)" and "(END:" are different commands.
                switch (name)
                {
                    // ---------------- flow control, script files, checklists, conversations
                    case "(ONESHOT)":
                    case "(RETURN)":
                    case "(SPLIT:":
                    case "(SLEEP:":
                        // ONESHOT and SPLIT/SLEEP are taken care of before the script is parsed;
                        // RETURN ends a subroutine, whose conversation then runs out.
                        break;
                    case "(CALL:":
                        // The call is queued with the further arguments as its parameters and runs
                        // later from the FIFO, not inside this method.
                        _scriptFiFo.Enqueue(new ScriptCall(args[0], args.Skip(1).ToList()) { scriptVarValue = 1 });
                        break;
                    case "(SCRIPTFILE:":
                        // SCRIPTFILE and CONVERSATION load the same way; the flag only sets the
                        // conversation's runOnce.
                        LoadConversation(args, true);
                        break;
                    case "(CONVERSATION:":
                        LoadConversation(args, false);
                        break;
                    case "(CHECKLIST:":
                        LoadChecklist(args);
                        break;
                    case "(WSHSCRIPTFILE:":
                        {
                            // The file is read (through the cache when CACHE is among the
                            // arguments) and joined with '\n'. Without its own WSH header it gets
                            // one: language from args[1] or jscript, entry AaoEntry, and "|ASYNC"
                            // unless SYNC is given; e.g. "(WSHSCRIPTFILE:x.js)" runs
                            // "(WSH:jscript|AaoEntry|ASYNC)" followed by the file at once through
                            // ProcessScript.
                            string code = string.Join("\n", ReadScriptFile(args[0], args.Contains("CACHE")));
                            if (!code.StartsWith("(WSH:"))
                            {
                                string lang = args.Length > 1 ? args[1] : "jscript";
                                code = "(WSH:" + lang + "|AaoEntry" + (args.Contains("SYNC") ? "" : "|ASYNC") + ")\n" + code;
                            }
                            ProcessScript(new ScriptCall(code));
                        }
                        break;
                    case "(GOTO:":
                    case "(GOLINE:":
                    case "(GOSUB:":
                        // The target keeps any "file|" prefix that LoadConversation wrote into the
                        // line; JumpTo uses it to choose between a conversation and the checklist.
                        JumpTo(name, arg);
                        break;
                    case "(END)":
                        // A bare END only ends the checklist; lines of conversations have been
                        // rewritten by LoadConversation to "(END:file)".
                        StopChecklist();
                        break;
                    case "(END:":
                        {
                            // The argument is first looked up as a conversation file, keyed by its
                            // full path; otherwise it stops the checklist only when it names the
                            // loaded checklist file, whose variable is "(L:file)".
                            if (conversationStack.TryGetValue(Path.Combine(profile.scriptsPath, arg), out Conversation conv))
                                conv.stack.Clear();
                            else if (checkListVarName != null && checkListVarName.Equals("(L:" + arg + ")"))
                                StopChecklist();
                        }
                        break;
                    case "(AAO_CL_STOP)":
                        // Checklist stop and pause go through the FIFO as script calls carrying
                        // the command name, so they take effect in queue order after what is
                        // already waiting.
                        _scriptFiFo.Enqueue(new ScriptCall(1, "AAO_CL_STOP"));
                        break;
                    case "(AAO_CL_PAUSE_TOGGLE)":
                        _scriptFiFo.Enqueue(new ScriptCall(1, "AAO_CL_PAUSE_TOGGLE"));
                        break;
                    case "(AAO_CV_STOP:":
                        {
                            // Only the lines are cleared; the conversation stays registered in
                            // conversationStack.
                            if (conversationStack.TryGetValue(Path.Combine(profile.scriptsPath, arg), out Conversation conv))
                                conv.stack.Clear();
                        }
                        break;
                    case "(AAO_CV_PAUSE_TOGGLE:":
                        {
                            if (conversationStack.TryGetValue(Path.Combine(profile.scriptsPath, arg), out Conversation conv))
                                conv.paused = !conv.paused;
                        }
                        break;
                    // Ends the checklist and empties every conversation, including subroutine
                    // conversations that GOSUB added.
                    case "(CLR_CHKLSTS)":
                        StopChecklist();
                        foreach (Conversation conv in conversationStack.Values)
                            conv.stack.Clear();
                        break;
                    case "(UNLISTEN:":
                        {
                            // Every paused script registered under that remote id is removed, a
                            // voice listener's grammar first; ToList copies the matches so
                            // pausedScripts can change while looping. The code bound to the
                            // listener event mapped to the id is then cleared.
                            foreach (PausedScript ps in pausedScripts.Where(p => p.remoteId.Equals(arg)).ToList())
                            {
                                if (ps.exec == PAUSEEXEC.WAIT_FOR_VOICE)
                                    MainWindow.Instance.RemoveCustomGrammer(ps.rPNCondition);
                                pausedScripts.Remove(ps);
                            }
                            if (mapEvtToListener.TryGetValue(arg, out EVENTS listener))
                                mapListenerToCode[listener].Clear();
                        }
                        break;
                    case "(LVARRPN:":
                        // Queues the text of a string local variable as script code; an unset
                        // variable or one without a string value does nothing.
                        if (SimVarCache.LocalVariables.TryGetValue("(L:" + arg + ", String)", out LVarValue rpnVar) && rpnVar.strVal != null)
                            _scriptFiFo.Enqueue(new ScriptCall(rpnVar.strVal));
                        break;
                    case "(REGEXSPLIT:":
                        {
                            // As asplit: the parts are added to the array, made on first use. The
                            // regex is everything between the text and the last two arguments.
                            string[] arrName = args[args.Length - 1].Split(':');
                            // The last argument is "array" or "array:capacity"; a missing array is
                            // created as a StringStack with that capacity, 0 being passed as the
                            // fallback.
                            if (!RPNGlobal.internalStacks.TryGetValue(arrName[0], out InternalStack arr))
                                SetStack(arrName[0], arr = new StringStack(), IntArg(arrName, 1, 0));
                            // Example: "(REGEXSPLIT:a,b;c|[,;]|nocase|arr)" gives args ["a,b;c",
                            // "[,;]", "nocase", "arr"]; the pattern is args[1] up to
                            // args[Length-3] joined back with '|', so a pattern containing '|'
                            // survives the split. "nocase" in second-to-last place ignores case,
                            // any other value does not.
                            foreach (string part in System.Text.RegularExpressions.Regex.Split(args[0], string.Join("|", args, 1, args.Length - 3),
                                args[args.Length - 2].Equals("nocase") ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None))
                                ((StringStack)arr).push(part);
                        }
                        break;
                    case "(CLEARVOICELISTENERS)":
                        // Drops every voice listener and its grammar, whatever its remote id.
                        foreach (PausedScript ps in pausedScripts.Where(p => p.exec == PAUSEEXEC.WAIT_FOR_VOICE).ToList())
                        {
                            MainWindow.Instance.RemoveCustomGrammer(ps.rPNCondition);
                            pausedScripts.Remove(ps);
                        }
                        break;

                    // ---------------- sounds
                    case "(SOUND:":
                    case "(SOUNDLOOP:":
                        // args[1] falls back to the player volume, args[2] to 0, args[3] to -1 and
                        // args[4] to an empty string; SOUNDLOOP is the same call with its last
                        // flag set.
                        PlaySound(args[0], IntArg(args, 3, -1), IntArg(args, 1, mediaPlayerVolume), IntArg(args, 2, 0), args.Length > 4 ? args[4] : "", 0, name.Equals("(SOUNDLOOP:"));
                        break;
                    case "(STOPSOUND:":
                        StopSound(args[0]);
                        break;
                    case "(SOUNDVOLUME:":
                        SetSoundVolume(args[0], IntArg(args, 1, mediaPlayerVolume));
                        break;
                    case "(SOUNDBALANCE:":
                        SetSoundBalance(args[0], IntArg(args, 1, 0));
                        break;
                    case "(RANDOMSOUND:":
                        // The argument names a folder under the sound path from which a file is
                        // picked; the other arguments follow SOUND's order.
                        PlayRandomSound(new DirectoryInfo(Path.Combine(profile.soundPath, args[0])), IntArg(args, 3, -1), IntArg(args, 1, mediaPlayerVolume), IntArg(args, 2, 0), args.Length > 4 ? args[4] : "");
                        break;
                    case "(RANDOMSOUNDVOLUME:":
                        SetRandomSoundVolume(args[0], IntArg(args, 1, mediaPlayerVolume));
                        break;
                    case "(RANDOMSOUNDBALANCE:":
                        SetRandomSoundBalance(args[0], IntArg(args, 1, 0));
                        break;
                    case "(STOPRANDOMSOUND:":
                        {
                            // The folder is turned into its absolute file URI so it can be
                            // compared with the URI keys of mediaPlayerTasks; every playing sound
                            // whose URI contains it is stopped by its local path, and ToList lets
                            // StopSound change the dictionary during the loop.
                            string dirUri = new Uri(new Uri(new DirectoryInfo(Path.Combine(profile.soundPath, args[0])).FullName).AbsoluteUri).ToString();
                            foreach (Uri key in mediaPlayerTasks.Keys.Where(k => k.ToString().Contains(dirUri)).ToList())
                            {
                                StopSound(key.LocalPath);
                            }
                        }
                        break;
                    case "(PLAYEFFECT:":
                        // The same arguments as SOUND plus args[5], falling back to 0.
                        PlaySignal(args[0], IntArg(args, 3, -1), IntArg(args, 1, mediaPlayerVolume), IntArg(args, 2, 0), args.Length > 4 ? args[4] : "", IntArg(args, 5, 0));
                        break;
                    case "(STOPEFFECT:":
                        StopSignal(args[0]);
                        break;

                    // ---------------- text to speech
                    case "(SPEAK:":
                        // The text is cut from the whole command, not from args, so any '|' stays
                        // part of what is spoken: 7 is the length of "(SPEAK:" and one more
                        // character drops the ')'; e.g. "(SPEAK:Hi|there)" speaks "Hi|there".
                        Speak(cmd.Substring(7, cmd.Length - 8));
                        break;
                    // 10 is the length of "(SPEAKBLK:"; the text is rewrapped as a SPEAK command,
                    // keeping any '|'.
                    case "(SPEAKBLK:":
                        // Blocking speech waits in ttsBlockingStack until (L:AdvTtsBusy) is 0.
                        ttsBlockingStack.Add(new ScriptCall("(SPEAK:" + cmd.Substring(10, cmd.Length - 11) + ")"));
                        break;
                    case "(SPEAKTOFILE:":
                        {
                            // The argument is "file|text" and only the first '|' splits, so the
                            // text may contain more; without a '|' Substring throws and the
                            // command is logged as failed.
                            int bar = arg.IndexOf('|');
                            SpeechSynthesizer fileSyn = new SpeechSynthesizer();
                            // "X" and external "ENGINE|voice" names are not Windows voices, so the
                            // synthesizer keeps its default voice for them; the wave file goes
                            // under the sound path and FileSpeechSyn_SpeakCompleted runs when
                            // writing ends.
                            if (lastSelectedVoice != "X" && !lastSelectedVoice.Contains("|"))
                                fileSyn.SelectVoice(lastSelectedVoice);
                            fileSyn.Rate = lastSelectedVoiceRate;
                            fileSyn.SetOutputToWaveFile(Path.Combine(profile.soundPath, arg.Substring(0, bar)));
                            fileSyn.SpeakCompleted += FileSpeechSyn_SpeakCompleted;
                            fileSyn.SpeakAsync(arg.Substring(bar + 1));
                        }
                        break;
                    case "(VOICE:":
                        // Voice settings are stored and used by every later SPEAK until changed;
                        // VOICE keeps the whole argument, so "ENGINE|voice" names survive.
                        lastSelectedVoice = arg;
                        break;
                    case "(VOICERATE:":
                        lastSelectedVoiceRate = IntArg(args, 0, 0);
                        break;
                    case "(VOICEVOLUME:":
                        lastSelectedVoiceVolume = IntArg(args, 0, 100);
                        break;
                    case "(VOICEBALANCE:":
                        lastSelectedVoiceBalance = IntArg(args, 0, 0);
                        break;
                    case "(VOICEDEVICE:":
                        lastSelectedVoiceDevice = IntArg(args, 0, -1);
                        break;
                    case "(VOICEEFFECTS:":
                        lastSelectedVoiceEffects = arg;
                        break;
                    case "(VOICEMIX:":
                        // Mixed into the next SPEAK only.
                        lastSelectedVoiceMixFile = arg;
                        break;

                    // ---------------- programs, web, mail
                    case "(EXEC:":
                        {
                            // The argument is "program" or "program,arguments"; with more commas
                            // only the part after the first one is passed as arguments.
                            string[] parms = arg.Split(',');
                            if (parms.Length == 1)
                                Process.Start(parms[0]);
                            else
                                Process.Start(parms[0], parms[1]);
                        }
                        break;
                    case "(EXECBAT:":
                        // Started through the shell with a hidden window.
                        Process.Start(new ProcessStartInfo(arg) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden });
                        break;
                    case "(KILL:":
                        // Every running process with that name is killed; GetProcessesByName
                        // expects the name without ".exe".
                        foreach (Process prc in Process.GetProcessesByName(arg))
                            prc.Kill();
                        break;
                    case "(FOCUS:":
                        FocusProcess(arg);
                        break;
                    case "(VKD:":
                        // The argument is a decimal virtual-key code; byte.Parse throws outside 0
                        // to 255, and the command then ends in the log.
                        keybd_event(byte.Parse(arg), 0, 0, UIntPtr.Zero);
                        break;
                    case "(VKU:":
                        keybd_event(byte.Parse(arg), 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                        break;
                    case "(OPENURL:":
                        // A relative address names a page of the program's own web server (the web API's).
                        Process.Start(arg.StartsWith("http") ? arg : "http://localhost:" + profile.WebAPIPort + "/webapi/" + arg);
                        break;
                    case "(HTTPPOST:":
                    case "(HTTPSPOST:":
                        {
                            // One WebClient is created on first use and kept; the content type is
                            // set on every call from args[1] or text/plain.
                            if (httpClient == null)
                                httpClient = new WebClient();
                            httpClient.Headers[HttpRequestHeader.ContentType] = args.Length > 1 ? args[1] : "text/plain";
                            string url = (name.Equals("(HTTPSPOST:") ? "https://" : "http://") + args[0];
                            httpClient.UploadStringAsync(new Uri(url), "POST", args.Length > 2 ? string.Join("|", args.Skip(2)) : "");
                        }
                        break;
                    case "(SENDMAIL:":
                        {
                            // Server, port, SSL, login and sender come from the profile; the
                            // arguments are recipient|subject|body, with '|' inside the body
                            // restored.
                            SmtpClient smtpClient = new SmtpClient(profile.Mailserver, profile.Mailserverport);
                            smtpClient.EnableSsl = profile.Mailserverssl;
                            smtpClient.Credentials = new NetworkCredential(profile.Mailserveruser, profile.Mailserverpassword);
                            MailMessage mail = new MailMessage(profile.Sendaddress, args[0], args.Length > 1 ? args[1] : "", args.Length > 2 ? string.Join("|", args.Skip(2)) : "");
                            smtpClient.SendCompleted += SmtpClient_SendCompleted;
                            // The message is passed as user state, so SmtpClient_SendCompleted
                            // receives it.
                            smtpClient.SendAsync(mail, mail);
                        }
                        break;
                    case "(QUERYJSON:":
                    case "(QUERYXML:":
                    case "(DOWNLOADJSON:":
                    case "(DOWNLOADXML:":
                        // All four share QueryWebService, which reads the name to choose between
                        // variables and a file and between JSON and XML.
                        QueryWebService(name, args);
                        break;
                    case "(CHATGPTADDMESSAGE:":
                        // Messages accumulate until a GETRESULT; the handler gets a copy of the
                        // list, so later messages do not change a running query, and the list is
                        // not cleared here.
                        chatGptMessages.Add(arg);
                        break;
                    case "(CHATGPTGETRESULT:":
                        // args[0] goes to the handler as its last constructor argument and args[1]
                        // names the string variable for the answer.
                        new ChatGptQueryHandler(new List<string>(chatGptMessages), "(L:" + args[1] + ", String)", profile.ChatGptApiKey, args[0]).MakeCallAsync();
                        break;
                    case "(GEMINIADDMESSAGE:":
                        geminiMessages.Add(arg);
                        break;
                    case "(GEMINIGETRESULT:":
                        // Gemini takes the answer's variable name from args[0].
                        new GoogleGeminiQueryHandler(new List<string>(geminiMessages), "(L:" + args[0] + ", String)", profile.GoogleGeminiApiKey).MakeCallAsync();
                        break;
                    case "(WEBAPISEND:":
                        // deviceId|command: the WebAPI server hands it to that device with its next request.
                        WebAPI.WebAPIAjaxServer.sendQueue.Enqueue(new WebAPI.WebApiCommand() { deviceId = args[0], command = string.Join("|", args.Skip(1)) });
                        break;

                    // ---------------- gauges
                    case "(LOADDESKLAYOUT:":
                        // The template is found by exact title; only a match sends the reload
                        // event, and an unknown title leaves the field null.
                        profile.deskTemplateToLoad = profile.DesktopFipTemplates.Find(t => arg.Equals(t.title));
                        if (profile.deskTemplateToLoad != null)
                            MainWindow.Instance.EnqueueAaoVirtualEvent("AAO_RELOAD_DESK_LAYOUT");
                        break;
                    case "(LOADWEBLAYOUT:":
                        profile.webTemplateToLoad = profile.WebFipTemplates.Find(t => arg.Equals(t.title));
                        if (profile.webTemplateToLoad != null)
                            MainWindow.Instance.EnqueueAaoVirtualEvent("AAO_RELOAD_WEB_LAYOUT");
                        break;
                    case "(LOADDESKWEBLAYOUT:":
                        profile.deskWebsTemplateToLoad = profile.DesktopWebTemplates.Find(t => arg.Equals(t.title));
                        if (profile.deskWebsTemplateToLoad != null)
                            MainWindow.Instance.EnqueueAaoVirtualEvent("AAO_RELOAD_DESKWEB_LAYOUT");
                        break;
                    case "(RENDERGAUGE:":
                        // The renderer draws the gauge hidden, saves it into the variable and closes itself.
                        new VirtualGauges.DesktopFIPRenderer(args[0], "(L:" + args[1] + ", String)", Sim is SimConnectWrapperOffline).Show();
                        break;

                    // ---------------- simulator
                    case "(SIMTEXT:":
                        // The text is args[0]; args[1] is passed as an integer with 2 as fallback.
                        Sim.Text(SIMCONNECT_TEXT_TYPE.PRINT_WHITE, IntArg(args, 1, 2), EVENTS.MESSAGE, args[0]);
                        break;
                    case "(SAVEFLIGHT:":
                        // The same argument is passed as both of the first two parameters.
                        Sim.FlightSave(arg, arg, "", 0);
                        break;
                    case "(LOADFLIGHT:":
                        Sim.FlightLoad(arg);
                        break;
                    case "(MSFS_ACTIVATE_ADDON:":
                    case "(MSFS_DEACTIVATE_ADDON:":
                        // The package must be found in the Community or Official folder; otherwise
                        // only a log line is written.
                        if (FindPackage(arg) != null)
                            Definitions.SetPackageActive(arg, name.Equals("(MSFS_ACTIVATE_ADDON:"));
                        else
                            profile.logIt("Addon package not found in Community or Official: " + arg);
                        break;
                    case "(READFLIGHTPLAN)":
                    case "(READFLIGHTPLAN:":
                        // Without an argument null is passed.
                        MainWindow.Instance.ReadFlightplanIntoLVars(arg.Length > 0 ? arg : null);
                        break;
                    case "(EXPORTVARS:":
                        {
                            int comma = arg.IndexOf(',');
                            // The argument is "prefix,file" or just "file"; ".tsv" is appended and
                            // the file lives under the documents folder, e.g.
                            // "(EXPORTVARS:Aao,vars)" writes vars.tsv with "Aao" as first
                            // parameter and "(EXPORTVARS:vars)" passes null.
                            WriteVarsToFile(DocumentsFile((comma > 0 ? arg.Substring(comma + 1) : arg) + ".tsv"), comma > 0 ? arg.Substring(0, comma) : null);
                        }
                        break;
                    case "(REPLACEVARS:":
                        {
                            string[] files = arg.Split(',');
                            // Source and target file names, comma separated, both resolved under
                            // the documents folder; the whole command text is passed on as well.
                            ReplaceVarsInFile(DocumentsFile(files[0]), DocumentsFile(files[1]), cmd);
                        }
                        break;
                    case "(CREATEOBJECT:":
                        // The position reply (CREATE_OBJECT_INIT) takes the oldest queued command.
                        createObjCmds.Add(cmd);
                        // The position is read once, for the user aircraft.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.CREATE_OBJECT_INIT, DEFINITIONS.POSITION_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        break;
                    case "(REMOVEOBJECT:":
                        // ObjectId accepts a number or the name of a local variable holding it.
                        Sim.AIRemoveObject(ObjectId(arg), DATA_REQUESTS.REMOVE_OBJECT);
                        break;
                    case "(SENDWAYPOINTS:":
                        // The route starts at the object's own position, read by CREATE_ROUTE_INIT.
                        sendObjRouteCmds.Add(cmd);
                        // The object is named by the part of the argument before the first comma.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.CREATE_ROUTE_INIT, DEFINITIONS.POSITION_DATA, ObjectId(arg.Split(',')[0]), SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        break;
                    case "(EXPORTAI:":
                        aiExpFilename = DocumentsFile(arg + ".tsv");
                        // The export file is created or emptied before the AI data request is
                        // sent; aiExpFilename keeps its path for the reply handling.
                        File.WriteAllText(aiExpFilename, "");
                        Sim.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_AI_DATA, DEFINITIONS.AI_DATASTRUCT, 200000, SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                        break;
                    case "(REQUEST_APTS)":
                    case "(REQUEST_APTS_ALL)":
                        // Each pair differs only in the _ALL suffix, which selects the extended
                        // facilities request.
                        RequestFacilities("(L:AaoAirportList, String)", SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, name.EndsWith("_ALL)"));
                        break;
                    case "(REQUEST_VORS)":
                    case "(REQUEST_VORS_ALL)":
                        RequestFacilities("(L:AaoVorList, String)", SIMCONNECT_FACILITY_LIST_TYPE.VOR, name.EndsWith("_ALL)"));
                        break;
                    case "(REQUEST_NDBS)":
                    case "(REQUEST_NDBS_ALL)":
                        RequestFacilities("(L:AaoNdbList, String)", SIMCONNECT_FACILITY_LIST_TYPE.NDB, name.EndsWith("_ALL)"));
                        break;
                    case "(REQUEST_WPTS)":
                    case "(REQUEST_WPTS_ALL)":
                        RequestFacilities("(L:AaoWaypointList, String)", SIMCONNECT_FACILITY_LIST_TYPE.WAYPOINT, name.EndsWith("_ALL)"));
                        break;
                    case "(REQUEST_METAR:":
                        // The report arrives in Simconnect_OnRecvWeatherObservation, for NEAREST and
                        // INTERPOLATED after the aircraft position has been read.
                        if (!arg.Equals("INTERPOLATED") && !arg.Equals("NEAREST"))
                            Sim.Connect.WeatherRequestObservationAtStation(DATA_REQUESTS.REQUEST_WEATHER, arg);
                        else
                            Sim.RequestDataOnSimObject(arg.Equals("INTERPOLATED") ? DATA_REQUESTS.REQUEST_WEATHER_INTERPOLATED : DATA_REQUESTS.REQUEST_WEATHER_NEAREST,
                                DEFINITIONS.POSITION_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        break;
                    case "(SET_METAR:":
                        Sim.Connect.WeatherSetObservation(0, arg);
                        break;
                    case "(SET_WEATHER_THEME:":
                        Sim.Connect.WeatherSetModeTheme(arg);
                        break;
                    case "(SET_WEATHER_GLOBAL)":
                        Sim.Connect.WeatherSetModeGlobal();
                        break;
                    case "(SET_WEATHER_CUSTOM)":
                        Sim.Connect.WeatherSetModeCustom();
                        break;
                    case "(NOAA_METAR_POS:":
                    case "(NOAA_METAR_ICAO:":
                        {
                            string[] pos = arg.Split(',');
                            // POS takes "lat,lon" parsed in invariant culture, so a dot is the
                            // decimal separator; ICAO takes the station code.
                            NoaaClient.Metar metar = name.Equals("(NOAA_METAR_ICAO:") ? NoaaClient.NoaaClient.RequestStationReports(arg.Trim())
                                : NoaaClient.NoaaClient.RequestStationReports(double.Parse(pos[0], CultureInfo.InvariantCulture), double.Parse(pos[1], CultureInfo.InvariantCulture));
                            // A null result leaves both variables unchanged; otherwise the raw
                            // report and its simulator form are stored.
                            if (metar != null)
                            {
                                SimVarCache.AddOrUpdateLvar("(L:NoaaMetar, String)", metar.raw);
                                SimVarCache.AddOrUpdateLvar("(L:NoaaSimMetar, String)", metar.GetSimMetar(false));
                            }
                        }
                        break;
                    case "(LOAD_SIMBRIEF)":
                    // Without an argument the profile's SimBrief user is appended to the profile
                    // URL, followed by "&json=1".
                    case "(LOAD_SIMBRIEF:":
                        // The flight data is the JSON of the SimBrief settings' test, stored as QUERYJSON does.
                        QueryWebService("(QUERYJSON:", new[] { profile.SimBriefUrl + (arg.Length > 0 ? arg : profile.SimBriefUser) + "&json=1" });
                        break;
                    case "(LOAD_SIMBRIEF_PLAN)":
                    case "(LOAD_SIMBRIEF_PLAN:":
                        // The flight data links the simulator's plan file: fms_downloads gives the folder, its mfs entry the file.
                        using (WebClient client = new WebClient())
                        {
                            // The flight data is downloaded here directly because its
                            // fms_downloads part is read; the directory and the mfs link are
                            // concatenated into the download address.
                            JToken fms = JToken.Parse(client.DownloadString(profile.SimBriefUrl + (arg.Length > 0 ? arg : profile.SimBriefUser) + "&json=1"))["fms_downloads"];
                            // The plan file keeps the link's file name and is saved under the
                            // simulator's files folder, replacing an existing one.
                            string planFile = Path.Combine(profile.simFileDir.FullName, Path.GetFileName((string)fms["mfs"]["link"]));
                            client.DownloadFile((string)fms["directory"] + (string)fms["mfs"]["link"], planFile);
                            // With an explicit user the file becomes the main window's current
                            // plan; otherwise it is loaded into the simulator.
                            if (arg.Length > 0)
                                MainWindow.Instance.currentPlan = new FlightPlan(planFile);
                            else
                                Sim.FlightPlanLoad(planFile);
                        }
                        break;
                    case "(RESETWEAR:":
                        // The argument names a system of the wear-and-tear configuration by its description.
                        if (MainWindow.Instance.currentConfig != null && MainWindow.Instance.currentConfig.wearTearConfig != null)
                        {
                            // Every system with that exact description is reset; nothing happens
                            // while no configuration or wear configuration is loaded.
                            foreach (WearAndTear.WTSystem wtSys in MainWindow.Instance.currentConfig.wearTearConfig.systems.Where(s => arg.Equals(s.description)))
                                wtSys.Reset();
                        }
                        break;
                    case "(LOAD_AAO_CONFIG:":
                        // The main window's watchdog timer loads it, in offline mode.
                        MainWindow.Instance._LoadConfig.Enqueue(arg);
                        break;

                    // ---------------- files
                    case "(LOADTEXTFILE:":
                        {
                            // With "L:name" as second argument the whole file goes into that
                            // variable as one text; any other second argument names an array
                            // filled line by line, with args[2] as capacity.
                            string path = DocumentsFile(args[0]);
                            if (args.Length > 1 && args[1].StartsWith("L:"))
                            {
                                SimVarCache.AddOrUpdateLvar("(" + args[1] + ")", File.ReadAllText(path));
                            }
                            else
                            {
                                StringStack st = new StringStack();
                                SetStack(args[1], st, IntArg(args, 2, 0));
                                foreach (string line in File.ReadAllLines(path))
                                    st.push(line);
                            }
                        }
                        break;
                    case "(LOADNUMFILE:":
                        {
                            // Lines that do not parse as numbers are skipped; commas are read as
                            // decimal points, so "3,5" gives 3.5.
                            NumericalStack st = new NumericalStack();
                            SetStack(args[1], st, IntArg(args, 2, 0));
                            foreach (string line in File.ReadAllLines(DocumentsFile(args[0])))
                            {
                                if (double.TryParse(line.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                                    st.push(d);
                            }
                        }
                        break;
                    case "(WRITEFILE:":
                        {
                            List<string> lines = new List<string>();
                            // An array named args[1] is looked up first, then the local variable
                            // "(" + args[1] + ")", so a variable is given as "L:name". String
                            // arrays are written as they are, numeric ones in invariant culture,
                            // and a variable writes its string or else its number.
                            if (RPNGlobal.internalStacks.TryGetValue(args[1], out InternalStack st))
                            {
                                for (int i = 0; i < st.count(); i++)
                                    lines.Add(st is StringStack ? ((StringStack)st).get(i) : ((NumericalStack)st).get(i).ToString(CultureInfo.InvariantCulture));
                            }
                            else if (SimVarCache.LocalVariables.TryGetValue("(" + args[1] + ")", out LVarValue lv))
                            {
                                lines.Add(lv.strVal ?? lv.dVal.ToString(CultureInfo.InvariantCulture));
                            }
                            // With no source the file is still created, or emptied unless APPEND
                            // is given.
                            using (StreamWriter sw = new StreamWriter(DocumentsFile(args[0]), args.Contains("APPEND")))
                            {
                                foreach (string line in lines)
                                    sw.WriteLine(line);
                            }
                        }
                        break;
                    case "(DELETEFILE:":
                        // Relative names resolve under the documents folder, as for every file
                        // command here.
                        File.Delete(DocumentsFile(arg));
                        break;
                    case "(COPYFILE:":
                        File.Copy(DocumentsFile(args[0]), DocumentsFile(args[1]), true);
                        break;
                    case "(MOVEFILE:":
                        // An existing target is deleted first because File.Move does not
                        // overwrite.
                        if (File.Exists(DocumentsFile(args[1])))
                            File.Delete(DocumentsFile(args[1]));
                        File.Move(DocumentsFile(args[0]), DocumentsFile(args[1]));
                        break;
                    case "(DIRLIST:":
                        {
                            string full = DocumentsFile(args[0]);
                            bool wild = Path.GetFileName(full).Contains("*") || Path.GetFileName(full).Contains("?");
                            StringStack st = new StringStack();
                            SetStack(args[1], st, IntArg(args, 2, 0));
                            foreach (string f in Directory.GetFiles(wild ? Path.GetDirectoryName(full) : full, wild ? Path.GetFileName(full) : "*"))
                                st.push(Path.GetFileName(f));
                        }
                        break;
                    case "(LOADIMAGE:":
                        // The file is stored Base64 in a string variable; with four arguments or
                        // more, args[2] and args[3] are then applied through REPLACECOLOR to that
                        // variable.
                        SimVarCache.AddOrUpdateLvar("(L:" + args[1] + ", String)", Convert.ToBase64String(File.ReadAllBytes(DocumentsFile(args[0]))));
                        if (args.Length > 3)
                            ProcessCommand("(REPLACECOLOR:" + args[1] + "|" + args[2] + "|" + args[3] + ")");
                        break;
                    case "(WRITEIMAGE:":
                        // The reverse of LOADIMAGE; an unset variable writes nothing.
                        if (SimVarCache.LocalVariables.TryGetValue("(L:" + args[1] + ", String)", out LVarValue img) && img.strVal != null)
                            File.WriteAllBytes(DocumentsFile(args[0]), Convert.FromBase64String(img.strVal));
                        break;
                    case "(REPLACECOLOR:":
                        {
                            // The variable holds a Base64 image, as LOADIMAGE leaves it; the result is a PNG.
                            LVarValue imgVar = SimVarCache.LocalVariables["(L:" + args[0] + ", String)"];
                            // The variable must exist, or the indexer throws and the command is
                            // logged as failed; the result is re-encoded as PNG whatever format
                            // was loaded.
                            using (MemoryStream src = new MemoryStream(Convert.FromBase64String(imgVar.strVal)))
                            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(src))
                            using (System.Drawing.Bitmap res = Helpers.BitmapExtensions.ReplaceColor(bmp, HtmlColor(args[1]), HtmlColor(args[2])))
                            using (MemoryStream dst = new MemoryStream())
                            {
                                res.Save(dst, System.Drawing.Imaging.ImageFormat.Png);
                                imgVar.strVal = Convert.ToBase64String(dst.ToArray());
                            }
                        }
                        break;

                    // ---------------- HID devices, joysticks, MIDI
                    case "(HIDWRITE:":
                    // The argument is "vid,pid,[index,]hexdata": a third field counts as index
                    // only when there are four, and the data is always the last field.
                    case "(HIDWRITEOR:":
                    case "(HIDWRITEAND:":
                        {
                            string[] h = arg.Split(',');
                            HidLibrary.HidDevice dev = GetHidDevice(h[0], h[1], h.Length > 3 ? int.Parse(h[2]) : 0);
                            byte[] data = BinaryStringOperator.StringToByteArrayFastest(AssertHexString(h[h.Length - 1]));
                            // OR and AND read the current feature report and combine it byte by
                            // byte with the new data, e.g. 0x0F with current 0xF0 gives 0xFF for
                            // OR and 0x00 for AND; if reading fails the data is written unchanged.
                            if (!name.Equals("(HIDWRITE:") && dev.ReadFeatureData(out byte[] current))
                            {
                                for (int i = 0; i < data.Length && i < current.Length; i++)
                                    data[i] = name.Equals("(HIDWRITEOR:") ? (byte)(data[i] | current[i]) : (byte)(data[i] & current[i]);
                            }
                            dev.WriteFeatureData(data);
                        }
                        break;
                    case "(HIDREAD:":
                        {
                            // Same layout with the variable name last; the report is stored as
                            // uppercase hex without separators, e.g. bytes 01 AB become "01AB".
                            string[] h = arg.Split(',');
                            HidLibrary.HidDevice dev = GetHidDevice(h[0], h[1], h.Length > 3 ? int.Parse(h[2]) : 0);
                            if (dev.ReadFeatureData(out byte[] data))
                                SimVarCache.AddOrUpdateLvar("(L:" + h[h.Length - 1] + ", String)", BitConverter.ToString(data).Replace("-", ""));
                        }
                        break;
                    case "(HIDDEVICES)":
                        // One tab-separated line per attached HID device, ids as four hex digits,
                        // written to a fixed file in the documents folder, replacing its content.
                        using (StreamWriter sw = new StreamWriter(Path.Combine(profile.documentsPath, "HID_Devices_List.txt"), false))
                        {
                            foreach (HidLibrary.HidDevice d in HidLibrary.HidDevices.Enumerate())
                            {
                                sw.WriteLine(d.Attributes.VendorId.ToString("X4") + "\t" + d.Attributes.ProductId.ToString("X4") + "\t" +
                                    GetManufacturerString(d) + "\t" + GetProductString(d) + "\t" + GetReportString(d, 0));
                            }
                        }
                        break;
                    case "(GETBUTTONS:":
                        MainWindow.Instance.GetJoystickButtons(args[0], args[1]);
                        break;
                    case "(GETAXIS:":
                        MainWindow.Instance.GetJoystickAxis(args[0], args[1]);
                        break;
                    case "(MIDIOUT:":
                        // 9 is the length of "(MIDIOUT:"; the rest without the ')' is split on ':'
                        // into SendMidi's fields.
                        SendMidi(cmd.Substring(9, cmd.Length - 10).Split(':'));
                        break;

                    // ---------------- dictation
                    case "(DICTATION_START:":
                        {
                            // args[1] is the locale, else the current thread's culture name;
                            // args[0] picks Azure, Cortana or the default engine.
                            string locale = args.Length > 1 ? args[1] : System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                            // A running dictation is closed before the new one starts, so only one
                            // is active.
                            if (currentDictation != null)
                                currentDictation.Close();
                            if (args[0].Equals("Azure"))
                                currentDictation = new AzureDictation(locale);
                            else if (args[0].Equals("Cortana"))
                                currentDictation = new CortanaDictation(locale);
                            else
                                currentDictation = new DefaultDictation(locale);
                            currentDictation.Start();
                            SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecOnVar, 1.0);
                            ExecuteRemoteScriptCode("1 (>K:AAO_VOICEREC_ICON_ON)");
                            // Dictation stops by itself after the timer's minute.
                            voiceRecTimer.Stop();
                            // Stopping first makes a new start get the full interval again.
                            voiceRecTimer.Start();
                        }
                        break;
                    case "(DICTATION_STOP)":
                    case "(DICTATION_STOP_AND_PARSE)":
                    case "(DICTATION_END)":
                        // All three first run the handler the timer runs on expiry; STOP_AND_PARSE
                        // then hands the result to the main window, and END also closes and drops
                        // the dictation engine so the next start creates a new one.
                        VoiceRecTimer_Tick(null, null);
                        if (cmd.Equals("(DICTATION_STOP_AND_PARSE)"))
                            MainWindow.Instance.ParseDictationForVoiceRec();
                        if (cmd.StartsWith("(DICTATION_END") && currentDictation != null)
                        {
                            currentDictation.Close();
                            currentDictation = null;
                        }
                        break;

                    default:
                        // A name without a case is only logged.
                        profile.logIt("Script command not handled: " + cmd);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file, a missing argument or a bad number, is
                // logged with the command text and not rethrown.
                profile.logIt("Script command failed: " + cmd + " " + ex.Message);
            }
        }

        /// <summary>
        /// #rrggbb, or #rrggbbaa with the alpha last.
        /// </summary>
        private static System.Drawing.Color HtmlColor(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            // Convert.ToUInt32 with base 16 throws on non-hex text, which ends in the command's
            // log entry.
            uint v = Convert.ToUInt32(hex, 16);
            // Example: "#11223344" has eight digits, so alpha is the last byte 0x44 and red,
            // green, blue are 0x11, 0x22, 0x33; "#112233" gives an opaque colour with the same
            // red, green and blue.
            return hex.Length > 6 ? System.Drawing.Color.FromArgb((int)(v & 0xFF), (int)(v >> 24), (int)(v >> 16 & 0xFF), (int)(v >> 8 & 0xFF))
                : System.Drawing.Color.FromArgb((int)(v >> 16), (int)(v >> 8 & 0xFF), (int)(v & 0xFF));
        }

        /// <summary>
        /// A relative name is taken under the program's documents folder.
        /// </summary>
        private string DocumentsFile(string fileName)
        {
            // Path.Combine returns the second path itself when it is rooted, so absolute names are
            // used as given.
            return Path.Combine(profile.documentsPath, fileName.Trim());
        }

        /// <summary>
        /// An object id is given as a number or as the name of the local variable holding it.
        /// </summary>
        private uint ObjectId(string idOrVar)
        {
            // A name that is not a number is looked up as "(L:name)" and its value truncated to
            // uint; an unknown name throws from the indexer.
            if (uint.TryParse(idOrVar.Trim(), out uint id))
                return id;
            return (uint)SimVarCache.LocalVariables["(L:" + idOrVar.Trim() + ")"].dVal;
        }

        private void SetStack(string arrName, InternalStack st, int capacity)
        {
            // An array already stored under that name is replaced, not extended.
            st.capacity = capacity;
            RPNGlobal.internalStacks[arrName] = st;
        }

        private string[] ReadScriptFile(string fileName, bool cache)
        {
            // The cache is checked even when cache is false, so a file cached once keeps coming
            // from memory; only a CACHE read adds a file. Names are relative to the scripts
            // folder.
            if (scriptFileCache.TryGetValue(fileName, out string[] lines))
                return lines;
            lines = File.ReadAllLines(Path.Combine(profile.scriptsPath, fileName));
            if (cache)
                scriptFileCache.Add(fileName, lines);
            return lines;
        }

        /// <summary>
        /// A script file or conversation runs line by line in the conversation loop of the
        /// autoscript timer. Its jumps and its end name it by its key, the file's full path, as
        /// ProcessScript does for a multi-line script.
        /// </summary>
        private void LoadConversation(string[] args, bool runOnce)
        {
            string fileName = args[0];
            // The key is the full path, the same form that END, GOTO and the stop commands build
            // from their file-name argument.
            string key = Path.Combine(profile.scriptsPath, fileName);
            Conversation c = new Conversation();
            foreach (string line in ReadScriptFile(fileName, args.Contains("CACHE")))
            {
                // Flow commands get the file name put in, e.g. "(GOTO:x)" in a.txt becomes
                // "(GOTO:a.txt|x)", which JumpTo splits back into conversation key and target;
                // comment lines are pushed unchanged so positions match the file's lines.
                string c2 = line.Trim();
                if (!c2.StartsWith(";"))
                {
                    c2 = c2.Replace("(END)", $"(END:{fileName})");
                    c2 = c2.Replace("(GOTO:", $"(GOTO:{fileName}|");
                    c2 = c2.Replace("(GOLINE:", $"(GOLINE:{fileName}|");
                    // Only the first GOSUB on a line registers its label, stored with a leading
                    // ':', while Replace prefixes every GOSUB on the line.
                    int si = c2.IndexOf("(GOSUB:");
                    if (si >= 0)
                    {
                        int si2 = c2.IndexOf(")", si);
                        if (si2 > si)
                        {
                            string lbl = ":" + c2.Substring(si + 7, si2 - si - 7);
                            if (!c.subLabels.Contains(lbl))
                                c.subLabels.Add(lbl);
                            c2 = c2.Replace("(GOSUB:", $"(GOSUB:{fileName}|");
                        }
                    }
                    ParseVariables(c2);
                }
                c.stack.Push(c2);
            }
            c.runOnce = runOnce;
            // The position variable "(L:file)" starts at 0; JumpTo writes the current line into
            // it.
            c.varKey = $"(L:{fileName})";
            SimVarCache.AddOrUpdateLvar(c.varKey, 0);
            SetStartPosition(c.stack, args);
            // A conversation already loaded from the same file is replaced.
            conversationStack[key] = c;
            SaveConversationAsString(c);
        }

        private void LoadChecklist(string[] args)
        {
            string fileName = args[0];
            // There is only one checklist: loading clears the previous lines and labels, and its
            // lines keep their jumps unprefixed, so jumps without a "file|" part go to the
            // checklist.
            checkListStack.Clear();
            checkListSubLabels.Clear();
            foreach (string line in ReadScriptFile(fileName, args.Contains("CACHE")))
            {
                string c2 = line.Trim();
                if (!c2.StartsWith(";"))
                {
                    int si = c2.IndexOf("(GOSUB:");
                    if (si >= 0)
                    {
                        int si2 = c2.IndexOf(")", si);
                        if (si2 > si && !checkListSubLabels.Contains(":" + c2.Substring(si + 7, si2 - si - 7)))
                            checkListSubLabels.Add(":" + c2.Substring(si + 7, si2 - si - 7));
                    }
                    ParseVariables(c2);
                }
                checkListStack.Push(c2);
            }
            checkListVarName = $"(L:{fileName})";
            SimVarCache.AddOrUpdateLvar(checkListVarName, 0);
            // The checklist loop reads these; a script may have set them before.
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoClRepeatMs)"))
                SimVarCache.AddOrUpdateLvar("(L:AaoClRepeatMs)", waitingRepeatMillis);
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoClTimeout)"))
                SimVarCache.AddOrUpdateLvar("(L:AaoClTimeout)", 3);
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoClConfirm)"))
                SimVarCache.AddOrUpdateLvar("(L:AaoClConfirm)", 0);
            SetStartPosition(checkListStack, args);
            // The waiting, repeat, pause and block state of an earlier checklist is reset so the
            // new one starts without a pending confirmation.
            waitingForConfirmation = false;
            waitingRepeatCounter = 0;
            lastChecklistCommand = null;
            checklistPaused = false;
            checklistBlocked = false;
            checklistContinueAtTicks = 0;
            SaveChecklistAsString();
        }

        /// <summary>
        /// The second argument is a line number (from 1) or a label to start at; CACHE is no
        /// start position.
        /// </summary>
        private static void SetStartPosition(ScriptStack stack, string[] args)
        {
            // Example: args ["list.txt", "5"] starts at index 4, while "0" or a negative number
            // gives 0; a non-numeric value such as "start" goes through Goto as a label, and CACHE
            // leaves the position as it is.
            if (args.Length > 1 && !args[1].Equals("CACHE"))
            {
                if (int.TryParse(args[1], out int line))
                    stack.SetPosition(Math.Max(0, line - 1));
                else
                    stack.Goto(args[1]);
            }
        }

        private void StopChecklist()
        {
            // The checklist file name in checkListVarName is kept; only the lines, waiting state
            // and custom confirmation are cleared, the position variable is set to 0 and the
            // checklist grammar is removed.
            checkListStack.Clear();
            waitingForConfirmation = false;
            waitingRepeatCounter = 0;
            lastChecklistCommand = null;
            checklistCustomConfirmation = null;
            if (checkListVarName != null && SimVarCache.LocalVariables.TryGetValue(checkListVarName, out LVarValue clPos))
                clPos.dVal = 0;
            MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
        }

        /// <summary>
        /// "key|target" jumps in the conversation with that key; a bare target jumps in the
        /// checklist. A subroutine runs as its own conversation, which blocks the caller until
        /// it ends.
        /// </summary>
        private void JumpTo(string name, string arg)
        {
            int bar = arg.IndexOf('|');
            ScriptStack stack;
            string varKey;
            string blockKey;
            // The part before the first '|' is the file name that LoadConversation wrote in; an
            // unknown conversation makes the jump do nothing.
            if (bar > 0)
            {
                blockKey = Path.Combine(profile.scriptsPath, arg.Substring(0, bar));
                if (!conversationStack.TryGetValue(blockKey, out Conversation conv))
                    return;
                arg = arg.Substring(bar + 1);
                stack = conv.stack;
                varKey = conv.varKey;
                // For GOSUB the caller is marked blocked before the subroutine is looked up.
                if (name.Equals("(GOSUB:"))
                    conv.blocked = true;
            }
            else
            {
                stack = checkListStack;
                varKey = checkListVarName;
                blockKey = "CHECKLIST";
                if (name.Equals("(GOSUB:"))
                    checklistBlocked = true;
            }

            if (name.Equals("(GOTO:"))
            {
                stack.Goto(arg);
            }
            else if (name.Equals("(GOLINE:"))
            {
                stack.SetPosition(Math.Max(0, int.Parse(arg) - 1));
            }
            else
            {
                // Gosub gives the subroutine as a new conversation, or null when it is not found;
                // the caller is then unblocked again so it does not stay blocked.
                Conversation sub = stack.Gosub(arg, varKey);
                if (sub == null)
                {
                    if (bar > 0) conversationStack[blockKey].blocked = false; else checklistBlocked = false;
                    return;
                }
                // isBlocking records the caller's key, or "CHECKLIST", and the subroutine is
                // stored under a fresh GUID so it cannot take a file's key.
                sub.isBlocking = blockKey;
                conversationStack.Add(Guid.NewGuid().ToString(), sub);
            }
            // The caller's position variable follows the jump, taking the stack's Line after it.
            if (varKey != null && SimVarCache.LocalVariables.TryGetValue(varKey, out LVarValue pos))
                pos.dVal = stack.Line;
        }

        private void Speak(string text)
        {
            // One wrapper is created per voice name and reused; its completion handler is attached
            // once, when it is created.
            if (!ttsStack.TryGetValue(lastSelectedVoice, out ISpeechSynWrapper tts))
            {
                // External voices are named "ENGINE|voice".
                int bar = lastSelectedVoice.IndexOf('|');
                // Enum.TryParse ignores case here; on failure it sets engine to the enum's default
                // value.
                SpeechEngine engine = SpeechEngine.WINDOWS;
                if (bar > 0)
                    Enum.TryParse(lastSelectedVoice.Substring(0, bar), true, out engine);
                // Names containing '|' use the external wrapper, all others the Windows one.
                tts = bar > 0 ? (ISpeechSynWrapper)new ExternalSpeechSynWrapper() : new SpeechSynWrapper();
                tts.Init(lastSelectedVoice, engine);
                tts.SpeakCompleted += SpeechSyn_SpeakCompleted;
                ttsStack.Add(lastSelectedVoice, tts);
            }
            SpeechOutput so = new SpeechOutput();
            so.voice = lastSelectedVoice;
            so.text = text;
            so.rate = lastSelectedVoiceRate;
            so.deviceId = lastSelectedVoiceDevice;
            so.volume = lastSelectedVoiceVolume;
            so.balance = lastSelectedVoiceBalance;
            so.effects = lastSelectedVoiceEffects;
            if (lastSelectedVoiceMixFile.Length > 0)
            {
                // A pending VOICEMIX "file|volume|balance" is attached to this output only, then
                // cleared, so the next SPEAK has no mix.
                string[] mix = lastSelectedVoiceMixFile.Split('|');
                so.mixFile = Path.Combine(profile.soundPath, mix[0]);
                so.mixVolume = IntArg(mix, 1, 100);
                so.mixBalance = IntArg(mix, 2, 0);
                lastSelectedVoiceMixFile = "";
            }
            // Set to 1 before the text is queued.
            SimVarCache.AddOrUpdateLvar("(L:AdvTtsBusy)", 1);
            tts.AddText(so);
        }

        /// <summary>
        /// QUERY* writes the answer into local variables named by their path, DOWNLOAD* into a
        /// file. Arguments: url, then (DOWNLOAD only) the file, then optional user and password.
        /// </summary>
        private void QueryWebService(string name, string[] args)
        {
            bool download = name.StartsWith("(DOWNLOAD");
            // Credentials follow the URL for QUERY and the file for DOWNLOAD and are used only
            // when both user and password are present; e.g. DOWNLOADJSON with [url, file, user,
            // pw] gives credIdx 2, and Length 4 is more than 3.
            int credIdx = download ? 2 : 1;
            using (WebClient client = new WebClient())
            {
                if (args.Length > credIdx + 1)
                    client.Credentials = new NetworkCredential(args[credIdx], args[credIdx + 1]);
                // The body is decoded as UTF-8, and DownloadString blocks the calling thread until
                // the answer has arrived.
                client.Encoding = System.Text.Encoding.UTF8;
                string result = client.DownloadString(args[0]);
                if (download)
                {
                    // DOWNLOAD writes the body as text, whether it is JSON or XML.
                    File.WriteAllText(DocumentsFile(args[1]), result);
                }
                else if (name.Equals("(QUERYJSON:"))
                {
                    JTokenToLVars(JToken.Parse(result), new List<string>());
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(result);
                    // The XML root element's name is passed as the starting name for the
                    // variables.
                    XmlNodeToLVars(doc.DocumentElement, doc.DocumentElement.Name, new List<string>());
                }
            }
        }

        private void RequestFacilities(string listVar, SIMCONNECT_FACILITY_LIST_TYPE type, bool all)
        {
            // The replies append to the list variable, so it starts empty.
            SimVarCache.AddOrUpdateLvar(listVar, "");
            // The _ALL form uses the extended list request.
            if (all)
                Sim.RequestFacilitiesListEx1(type, DATA_REQUESTS.REQUEST_FACILITIES);
            else
                Sim.RequestFacilitiesList(type, DATA_REQUESTS.REQUEST_FACILITIES);
        }

        /// <summary>
        /// vid and pid are hexadecimal; idx picks among devices with the same ids. An opened
        /// device is kept until the handler closes.
        /// </summary>
        private HidLibrary.HidDevice GetHidDevice(string vid, string pid, int idx)
        {
            // Opened devices are cached by "vid,pid,idx"; a "0x" prefix is removed before hex
            // parsing, so "0x046D" and "046D" open the same device but under different cache keys.
            string key = vid + "," + pid + "," + idx;
            if (!hidDevices.TryGetValue(key, out HidLibrary.HidDevice dev))
            {
                int v = Convert.ToInt32(vid.Replace("0x", ""), 16);
                int p = Convert.ToInt32(pid.Replace("0x", ""), 16);
                // ElementAt throws when fewer than idx + 1 devices match, and the command then
                // ends in the log.
                dev = HidLibrary.HidDevices.Enumerate(v, p).ElementAt(idx);
                dev.OpenDevice();
                hidDevices.Add(key, dev);
            }
            return dev;
        }

        /// <summary>
        /// deviceid:CC|NoteOn|NoteOff:channel:control:value, deviceid:PrgChng:channel:value or
        /// deviceid:SysEx:hexarray.
        /// </summary>
        private void SendMidi(string[] m)
        {
            // Nothing is sent when MIDI is off in the profile or the device id has no open output.
            if (!profile.EnableMidi || !MainWindow.Instance.activeMidiOutputs.TryGetValue(int.Parse(m[0]), out MidiOut midout))
                return;
            if (m[1].Equals("SysEx"))
            {
                // The hex payload is framed with 0xF0 before and 0xF7 after it, e.g. "7E7F" goes
                // out as F0 7E 7F F7.
                byte[] bArr = BinaryStringOperator.StringToByteArrayFastest(m[2]);
                byte[] newBArr = new byte[2 + bArr.Length];
                newBArr[0] = 0xf0;
                bArr.CopyTo(newBArr, 1);
                newBArr[newBArr.Length - 1] = 0xf7;
                midout.SendBuffer(newBArr);
            }
            else if (m[1].Equals("PrgChng"))
            {
                // Channel comes from m[2], program number from m[3].
                midout.Send(new PatchChangeEvent(0, int.Parse(m[2]), int.Parse(m[3])).GetAsShortMessage());
            }
            else
            {
                // Channel, controller or note number and value must all be present and numeric; CC
                // casts the controller number to MidiController, NoteOff sends the off event
                // derived from a NoteOn with the same channel and note, and any other type sends
                // nothing.
                int chan = int.Parse(m[2]);
                int ctrl = int.Parse(m[3]);
                int val = int.Parse(m[4]);
                if (m[1].Equals("CC"))
                    midout.Send(new ControlChangeEvent(0, chan, (MidiController)(int)(byte)ctrl, val).GetAsShortMessage());
                else if (m[1].Equals("NoteOn"))
                    midout.Send(new NoteOnEvent(0, chan, ctrl, val, 0).GetAsShortMessage());
                else if (m[1].Equals("NoteOff"))
                    midout.Send(new NoteOnEvent(0, chan, ctrl, val, 0).OffEvent.GetAsShortMessage());
            }
        }
    }
}
