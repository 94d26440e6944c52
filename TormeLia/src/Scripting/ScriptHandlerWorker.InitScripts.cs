/*
 * Prepares and services scripts for a simulator reached through SimConnect. InitScripts tears down
 * the per-aircraft state (data definitions, event listeners, caches, the script host and the
 * autoscript timer). It then passes every script in use through ParseVariables, which registers
 * macros, WINVAR environment variables and simulator reads and writes, and asks SimConnect for the
 * data once. RemoteInitScripts only drains pending script calls and queues a configuration on
 * _start, so the actual initialization runs wherever _start is consumed. CheckListeners turns
 * LISTEN_FOR and REPEAT prefixes into event mappings or PausedScript entries. ReplaceVariables and
 * ReplaceVarsInFile substitute values cached in SimVarCache into text, and WriteVarsToFile dumps
 * that cache; since InitScripts clears checkedScripts, scripts already seen are parsed again for a
 * new configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Collections.Concurrent;
using System.IO;
using System.Globalization;
using System.Net.Mail;
using TormeLia.WebAPI.JSON;
using System.Linq;
using System.Speech.Synthesis;
using System.Diagnostics;
using Microsoft.FlightSimulator.SimConnect;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.Scripting
{
    public partial class ScriptHandlerWorker : Window
    {
        /// <summary>
        /// Disposes the synthesizer that raised the event once its asynchronous speech ends, so
        /// each file speech synthesizer is released by its own completion; any exception from
        /// Dispose is swallowed.
        /// </summary>
        private void FileSpeechSyn_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            try
            {
                ((SpeechSynthesizer)sender).Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Handles at most one entry from _winScriptFiFo per call. The entry is split on '~' into
        /// script text, a comma list and a session id; the first comma item is the script id and
        /// the rest become parameters. Example: "code~7,a,b~s1" runs "code" with id "7", parameters
        /// ["a","b"] and session "s1". An entry with fewer than three '~' parts throws
        /// IndexOutOfRangeException, which is caught, and the dequeued entry is dropped.
        /// </summary>
        private void ThreadProcWsh()
        {
            string line;
            if (_winScriptFiFo.TryDequeue(out line))
            {
                try
                {
                    WindowsScriptHost generalWinPScript = new WindowsScriptHost();
                    string[] scriptNameAndArgs = line.Split('~');
                    string scriptStr = scriptNameAndArgs[0];
                    string scriptIdArgs = scriptNameAndArgs[1];
                    string sessionId = scriptNameAndArgs[2];
                    string[] scriptIdArr = scriptIdArgs.Split(',');

                    List<object> param = new List<object>();
                    // Starts at 1 because index 0 is the script id, not a parameter.
                    for (int i = 1; i < scriptIdArr.Length; i++)
                    {
                        param.Add(scriptIdArr[i]);
                    }
                    generalWinPScript.ProcessScript(scriptStr, sessionId, scriptIdArr[0], param.ToArray(), null, false);
                    // Each entry gets its own WindowsScriptHost, separate from winScriptHost, and
                    // it is closed right after the run.
                    generalWinPScript.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Turns a value into an even-length hex string without a prefix. With a leading quote,
        /// every single quote is removed ("'1A'" gives "1A"). With a "0x" prefix, the prefix is cut
        /// off and the digits keep their case. Otherwise the value is parsed as a decimal int and
        /// formatted as upper-case hex ("255" gives "FF"). Non-numeric plain input throws
        /// FormatException to the caller.
        /// </summary>
        private string AssertHexString(string val)
        {
            string hexStr = "";
            if (val.StartsWith("'"))
                hexStr = val.Replace("'", "");
            else if (val.StartsWith("0x"))
                hexStr = val.Substring(2);
            else
                hexStr = int.Parse(val).ToString("X");

            // Pads odd lengths with one leading zero so the string splits into whole bytes, e.g.
            // "10" gives "A" and then "0A".
            if (hexStr.Length % 2 > 0)
                hexStr = "0" + hexStr;
            return hexStr;
        }


        /// <summary>
        /// Disposes the MailMessage passed as UserState and then the SmtpClient after an async
        /// send. Each disposal has its own try, so a failure on the message still lets the client
        /// be disposed.
        /// </summary>
        private void SmtpClient_SendCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {
                ((MailMessage)e.UserState).Dispose();
            }
            catch { }
            try
            {
                ((SmtpClient)sender).Dispose();
            }
            catch { }
        }


        /// <summary>
        /// Writes each cached variable whose name contains filter (every variable when filter is
        /// null) as a "name&lt;TAB&gt;value" line, overwriting filePath. Numbers use the invariant
        /// culture, so 1.5 is always written as "1.5". Local string values are wrapped in single
        /// quotes, simulator string values are not. Any exception outside the per-key try abandons
        /// the whole export silently.
        /// </summary>
        private void WriteVarsToFile(string filePath, string filter)
        {
            try
            {
                List<string> clError1 = new List<string>();
                foreach (string key in SimVarCache.SimulatorVariablesByName.Keys)
                {
                    if (filter == null || key.Contains(filter))
                    {
                        LVarValue varVal = SimVarCache.SimulatorVariablesByName[key];
                        if (varVal.strVal != null)
                            clError1.Add(key + "\t" + varVal.strVal);
                        else
                            clError1.Add(key + "\t" + varVal.dVal.ToString(CultureInfo.InvariantCulture));
                    }
                }
                // The per-key try means an exception on one local variable skips only that key.
                foreach (string key in SimVarCache.LocalVariables.Keys)
                {
                    try
                    {
                        if (filter == null || key.Contains(filter))
                        {
                            LVarValue varVal = SimVarCache.LocalVariables[key];
                            if (varVal.strVal != null)
                                clError1.Add(key + "\t'" + varVal.strVal + "'");
                            else
                                clError1.Add(key + "\t" + varVal.dVal.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                    catch { }
                }
                // Sorting after both loops interleaves simulator and local variables into one list
                // ordered by name, using List.Sort's default string comparison.
                clError1.Sort();
                using (StreamWriter file = new StreamWriter(filePath, false))
                {
                    foreach (string sw in clError1)
                    {
                        file.WriteLine(sw);
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Copies sourceFile to targetFile, replacing each occurrence of a cached variable name
        /// with its value: simulator strings bare, local strings in single quotes, numbers in
        /// invariant culture. Every cached key is tested against every line, so the cost grows with
        /// lines times cached variables.
        /// </summary>
        private void ReplaceVarsInFile(string sourceFile, string targetFile, string command)
        {
            try
            {
                List<string> correct = new List<string>();
                List<string> clError = new List<string>();
                string[] sourceLines = File.ReadAllLines(sourceFile);
                foreach (string srcLine in sourceLines)
                {
                    string resLine = srcLine ?? "";
                    foreach (string key in SimVarCache.SimulatorVariablesByName.Keys)
                    {
                        if (resLine.Contains(key))
                        {
                            LVarValue varVal = SimVarCache.SimulatorVariablesByName[key];
                            if (varVal.strVal != null)
                                resLine = resLine.Replace(key, varVal.strVal);
                            else
                                resLine = resLine.Replace(key, varVal.dVal.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    foreach (string key in SimVarCache.LocalVariables.Keys)
                    {
                        if (resLine.Contains(key))
                        {
                            try
                            {
                                LVarValue varVal = SimVarCache.LocalVariables[key];
                                if (varVal.strVal != null)
                                    resLine = resLine.Replace(key, "'" + varVal.strVal + "'");
                                else
                                    resLine = resLine.Replace(key, varVal.dVal.ToString(CultureInfo.InvariantCulture));
                            }
                            catch { }
                        }
                    }

                    // A variable header still present after substitution marks the line as
                    // unresolved, meaning one of its variables is not cached yet.
                    if (resLine.Contains("(L:") || resLine.Contains("(A:") || resLine.Contains("(E:") || resLine.Contains("(P:"))
                        clError.Add(resLine);
                    else
                        correct.Add(resLine);
                }
                // Retry bookkeeping per command string: the first failure stores 0, and each later
                // failure adds 1 while the stored count is 5 or less. Traced: failures one to
                // seven store 0, 1, 2, 3, 4, 5 and 6, and the eighth finds 6 > 5, logs and gives
                // up without writing anything.
                if (clError.Count > 0)
                {
                    int executeFailedCount;
                    if (FailedCommandsCount.TryGetValue(command, out executeFailedCount))
                    {
                        if (executeFailedCount > 5)
                        {
                            profile.logIt("Command failed - incorrect variables in source file: " + command);
                            return;
                        }
                        else
                            FailedCommandsCount[command] = executeFailedCount + 1;
                    }
                    else
                        FailedCommandsCount.Add(command, 0);
                    // Registers the variables of the unresolved lines. ParseVariables skips any
                    // line string it has already checked, so a repeated line does not trigger a
                    // new data request.
                    foreach (string clStr in clError)
                    {
                        ParseVariables(clStr);
                    }
                    // Instead of writing the target, the command is added to pausedScripts as a
                    // WAIT_FOR entry carrying 1000 and the command text.
                    PausedScript ps = new PausedScript(PAUSEEXEC.WAIT_FOR, 1000, command);
                    pausedScripts.Add(ps);
                }
                else
                {
                    // The target file is written only when every line resolved, so a partial
                    // substitution is never written.
                    using (StreamWriter file = new StreamWriter(targetFile, false))
                    {
                        foreach (string sw in correct)
                        {
                            file.WriteLine(sw);
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Scans from startFromPos, counting '(' up and ')' down, and returns the index of the ')'
        /// that brings the depth back to zero, or -1 if none does. Example: "(A:X, (B))" from 0
        /// reaches depth 1, then 2 at index 6, then 1 at index 8, and returns 9. The scan only
        /// works as intended when startFromPos points at an opening bracket; a leading ')' drives
        /// the count negative.
        /// </summary>
        private int GetClosingBracketPos(string commandString, int startFromPos)
        {
            int bCount = 0;
            for (int i = startFromPos; i < commandString.Length; i++)
            {
                if (commandString[i] == '(') bCount++;
                if (commandString[i] == ')')
                {
                    bCount--;
                    if (bCount == 0)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Brings a process with the given name to the foreground, using the first one found that
        /// has a main window. Processes without a window handle are skipped, and nothing happens
        /// when none match.
        /// </summary>
        private void FocusProcess(string procName)
        {
            Process[] prcs = Process.GetProcessesByName(procName);
            foreach (Process prc in prcs)
            {
                IntPtr hWnd = prc.MainWindowHandle;
                if (hWnd != IntPtr.Zero)
                {
                    SetForegroundWindow(hWnd);
                    return;
                }
            }
        }


        /// <summary>
        /// Linear search of sus.vars by id. It returns 0.0 both when vars is null and when the id
        /// is absent, so a missing variable cannot be told apart from a real zero.
        /// </summary>
        private double GetValueFromSus(uint varIndex)
        {
            if (sus.vars != null)
            {
                foreach (SingleVar sv in sus.vars)
                {
                    if (sv.id == varIndex)
                        return sv.value;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// String counterpart of GetValueFromSus: it returns an empty string when strSus.vars is
        /// null or the id is absent.
        /// </summary>
        private string GetStringValueFromSus(uint varIndex)
        {
            if (strSus.vars != null)
            {
                foreach (SingleStrVar sv in strSus.vars)
                {
                    if (sv.id == varIndex)
                        return sv.value;
                }
            }
            return "";
        }

        /// <summary>
        /// Empties _scriptFiFo before queuing the new configuration on _start, so calls queued
        /// before the switch are discarded and never run against the new configuration.
        /// </summary>
        public void RemoteInitScripts(AircraftConfiguration currentConfig)
        {
            ScriptCall line;
            while (_scriptFiFo.TryDequeue(out line)) ;
            _start.Enqueue(currentConfig);
        }

        /// <summary>
        /// Assigns this.currentConfig even when Sim or the configuration is null, but the reset and
        /// rebuild below run only when both are present.
        /// </summary>
        private void InitScripts(AircraftConfiguration currentConfig)
        {
            this.currentConfig = currentConfig;
            if (Sim != null && currentConfig != null)
            {
                profile.StartupLog("SH InitScripts for : " + currentConfig.aircraftId);
                this.currentConfig.ResetAllLists();
                profile.ResetScriptCache();

                // Releases speech, the HTTP client and the old script host, then creates a fresh
                // host. The autoscript timer is stopped so autoscripts do not fire while the
                // collections below are being cleared.
                CloseTTS();
                CloseHttpClient();
                if (winScriptHost != null)
                {
                    try
                    {
                        winScriptHost.Close();
                    }
                    catch { }
                }
                winScriptHost = new WindowsScriptHost();
                autoscriptTimer.Stop();

                exCounter.Clear();
                // A data definition is cleared only when it was populated, as shown by the index
                // maps, and this must happen before those maps are cleared a few steps later.
                if (SimulatorVariablesByIndex.Count > 0)
                    Sim.ClearDataDefinition(DEFINITIONS.VARIABLE_GET_DATA);
                if (SimulatorStringVariablesByIndex.Count > 0)
                    Sim.ClearDataDefinition(DEFINITIONS.VARIABLE_GET_STRING_DATA);
                foreach (DEFINITIONS def in scriptVariableSetList.Values)
                {
                    Sim.ClearDataDefinition(def);
                }
                if (mapEvtToListener.Count > 0)
                {
                    Sim.ClearNotificationGroup(NOTIFICATION_GROUPS.LISTEN_TO_GROUP);
                }

                // Resets the id counters so new data definitions and listener events are numbered
                // from their bases again; CheckListeners advances currentEventListener for each
                // new K event.
                currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;
                currentEventListener = EVENTS.LISTEN_TO_EVENT_BASE;

                mapEvtToListener.Clear();
                mapListenerToCode.Clear();

                InputEventResultStack.Clear();
                InputEventsToQuery.Clear();

                ttsBlockingStack.Clear();
                
                currentVarTag = 0;
                currentStringVarTag = 0;

                SimVarCache.SimulatorVariablesByName.Clear();
                SimulatorVariablesByIndex.Clear();
                SimulatorStringVariablesByIndex.Clear();

                scriptVariableSetList.Clear();
                SimVarCache.ScriptVariableErrorList.Clear();
                checkedScripts.Clear();
                repeatingScripts.Clear();
                scriptFileCache.Clear();

                // A full reset happens only on the first run or when the aircraft id changes:
                // local variables, paused and one-shot scripts, checklists, conversations, macros
                // and the RPN stacks and maps are all dropped.
                if (lastAircraft == null || !lastAircraft.Equals(this.currentConfig.aircraftId))
                {
                    MainWindow.Instance.ClearLocalVariables();
                    pausedScripts.Clear();
                    oneShotScripts.Clear();
                    checkListStack.Clear();
                    conversationStack.Clear();
                    scriptMacros.Clear();
                    RPNGlobal.ClearStacks();
                    RPNGlobal.ClearMaps();
                }
                else
                {
                    // For the same aircraft, only simulator-side local variables are cleared and
                    // paused scripts survive; each conversation's varKey is recreated at 0.0 so
                    // conversations still find their variable.
                    MainWindow.Instance.ClearSimulatorLocalVariables();
                    foreach (Conversation cv in conversationStack.Values)
                    {
                        if (!SimVarCache.LocalVariables.ContainsKey(cv.varKey))
                            SimVarCache.LocalVariables.Add(cv.varKey, new LVarValue(0.0));
                    }
                }
                lastAircraft = this.currentConfig.aircraftId;

                ClearMediaPlayers();

                // Fresh communication objects replace the previous ones, and lVarKeys is emptied
                // to match.
                lVarGetComm = new LVarGetCommObject();
                lVarSetComm = new LVarCommObject();
                lVarKeys.Clear();

                PrepareErrorBaseline();
                // These two reads are registered before any script is parsed, so they are part of
                // every rebuilt get definition.
                AddGetVariable("(A:PLANE LATITUDE, Radians)", "(A:");
                AddGetVariable("(L:AaoWebApiPort, Number)", "(L:");
                if (currentConfig != null)
                {
                    currentConfig.CleanRemoteScripts();
                    // Each script is parsed inside its own try, so an exception in one script does
                    // not stop registration of the rest.
                    foreach (Script sc in this.currentConfig.GetScriptsInUse())
                    {
                        profile.StartupLog("SH Checking Script : " + sc.scriptId);
                        try
                        {
                            ParseVariables(sc.script);
                        }
                        catch { }
                    }
                    foreach (string sc in this.currentConfig.GetScriptCodeInUse())
                    {
                        profile.StartupLog("SH Checking Script : " + sc);
                        try
                        {
                            ParseVariables(sc);
                        }
                        catch { }
                    }

                    // Resets both the aircraft's autoscripts and the profile's global scripts so
                    // they start over under the new configuration.
                    foreach(AutoScript aS in this.currentConfig.AllAutoScripts)
                    {
                        aS.Reset();
                    }
                    foreach (AutoScript aS in profile.GlobalScripts)
                    {
                        aS.Reset();
                    }
                }
                // Publishes the profile's web API and web FIP ports into L variables by running
                // RPN store code, e.g. port 8080 gives "8080 (>L:AaoWebApiPort, Number)".
                ExecuteRemoteScriptCode(profile.WebAPIPort.ToString() + " (>L:AaoWebApiPort, Number)");
                ExecuteRemoteScriptCode(profile.WebFipPort.ToString() + " (>L:AaoWebFipsPort, Number)");
                InitializeBVarHooks();
                // The timer restarts with a 35 ms interval and autoscriptTimerFirst set, so its
                // handler can tell the first tick apart from later ones.
                autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, 35);
                autoscriptTimerFirst = true;
                autoscriptTimer.Start();
            }
        }

        /// <summary>
        /// Disposes the HTTP client if one exists, ignoring dispose errors, and always leaves the
        /// field null.
        /// </summary>
        void CloseHttpClient()
        {
            if (httpClient != null)
            {
                try
                {
                    httpClient.Dispose();
                }
                catch { }
            }
            httpClient = null;
        }

        /// <summary>
        /// Resets sendIdCounter, sets forceError, and issues a single tagged request on the
        /// CAUSE_ERROR definition for the user object.
        /// </summary>
        void PrepareErrorBaseline()
        {
            sendIdCounter = 0;
            forceError = true;
            Sim.RequestDataOnSimObject(DATA_REQUESTS.INIT_DATA_STRUCTURE, DEFINITIONS.CAUSE_ERROR, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
        }

        /// <summary>
        /// Finds each "&lt;Macro ...&gt;" opening tag and its "&lt;/Macro&gt;" closing tag. The
        /// body is XML-escaped and its line breaks removed, then the tag and body are deserialized
        /// as a Macro and stored by Name. A later definition with the same name overwrites an
        /// earlier one, and a block that fails to deserialize is skipped.
        /// </summary>
        private void ParseMacros(string scriptStr)
        {
            int macroPos = scriptStr.IndexOf("<Macro");
            while (macroPos >= 0)
            {
                //sectionStart
                int textStart = scriptStr.IndexOf(">", macroPos) + 1;
                string sectionStart = scriptStr.Substring(macroPos, textStart - macroPos);
                macroPos = textStart;
                //sectionEnd
                int textEnd = scriptStr.IndexOf("</Macro>", macroPos);
                // A missing closing tag ends the whole scan, so macros after an unclosed one are
                // not read.
                if (textEnd > 0)
                {
                    // '&' is escaped first; otherwise the '&' inside the "&lt;" and "&gt;" added
                    // afterwards would be escaped again to "&amp;lt;". Example: a body "a<b"
                    // becomes "a&lt;b", which the deserializer reads back as "a<b".
                    string section = sectionStart + scriptStr.Substring(macroPos, textEnd - macroPos).Replace("&", "&amp;").Replace("\n", "").Replace("\r", "").Replace(">", "&gt;").Replace("<", "&lt;").Replace("'", "&apos;").Replace("\"", "&quot;") + "</Macro>";
                    try
                    {
                        Macro mac = XmlTools.XmlDeserialize<Macro>(section);
                        if (scriptMacros.ContainsKey(mac.Name))
                        {
                            scriptMacros[mac.Name] = mac.Text;
                        }
                        else
                        {
                            scriptMacros.Add(mac.Name, mac.Text);
                        }
                    }
                    catch { }
                    // Searches for the next opening tag from inside the current body rather than
                    // after "</Macro>".
                    macroPos = scriptStr.IndexOf("<Macro", macroPos + 1);
                }
                else
                {
                    macroPos = -1;
                }
            };
        }

        /// <summary>
        /// For each get header, this repeatedly takes the first remaining variable, cuts it out
        /// through its matching bracket, and replaces all its occurrences with the cached value.
        /// Simulator variables are looked up first, then local ones; strings from either source are
        /// single-quoted. It returns false at the first unknown variable, leaving localRpn partly
        /// substituted.
        /// </summary>
        private bool ReplaceVariables(ref string localRpn)
        {
            foreach (string varGetHeader in Definitions.varGetHeaders)
            {
                int varStart = localRpn.IndexOf(varGetHeader);
                while (varStart >= 0)
                {
                    int varEnd = GetClosingBracketPos(localRpn, varStart);
                    string varKey = localRpn.Substring(varStart, varEnd - varStart + 1);
                    LVarValue varVal;
                    if (SimVarCache.SimulatorVariablesByName.TryGetValue(varKey, out varVal))
                    {
                        if (varVal.strVal != null)
                            localRpn = localRpn.Replace(varKey, "'" + varVal.strVal + "'");
                        else
                            localRpn = localRpn.Replace(varKey, varVal.dVal.ToString(CultureInfo.InvariantCulture));
                    }
                    else if (SimVarCache.LocalVariables.TryGetValue(varKey, out varVal))
                    {
                        if (varVal.strVal != null)
                            localRpn = localRpn.Replace(varKey, "'" + varVal.strVal + "'");
                        else
                            localRpn = localRpn.Replace(varKey, varVal.dVal.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        return false;
                    }
                    // Searching again from the start works because Replace removed every
                    // occurrence of the key just handled. Example: "(A:X, Number) 2 +" with X
                    // cached as 3.5 becomes "3.5 2 +".
                    varStart = localRpn.IndexOf(varGetHeader);
                }
            }
            return true;
        }

        /// <summary>
        /// Each distinct script string is handled once until InitScripts clears checkedScripts, and
        /// repeats return false at once. The string is recorded as checked before the Sim and null
        /// tests, so a script seen while Sim is null is not parsed again later.
        /// </summary>
        private bool ParseVariables(string scriptStr)
        {
            if (checkedScripts.Contains(scriptStr))
                return false;
            checkedScripts.Add(scriptStr);
            if (Sim != null && scriptStr != null)
            {
                ParseMacros(scriptStr);

                // For each "(WINVAR:name)" read, the name runs up to the next ')', e.g.
                // "(WINVAR:FOO)" gives "FOO". CreateWinVar is called when no user-level
                // environment variable of that name exists.
                int winVarStart = scriptStr.IndexOf("(WINVAR:");
                while (winVarStart >= 0)
                {
                    int winVarEnd = scriptStr.IndexOf(")", winVarStart);
                    string varKey = scriptStr.Substring(winVarStart + "(WINVAR:".Length, winVarEnd - winVarStart - "(WINVAR:".Length);
                    if (System.Environment.GetEnvironmentVariable(varKey, EnvironmentVariableTarget.User) == null)
                        CreateWinVar(varKey);

                    winVarStart = scriptStr.IndexOf("(WINVAR:", winVarStart + 1);
                }
                // Applies the same check to the "(>WINVAR:name)" write form, so variables that are
                // only written are created too.
                winVarStart = scriptStr.IndexOf("(>WINVAR:");
                while (winVarStart >= 0)
                {
                    int winVarEnd = scriptStr.IndexOf(")", winVarStart);
                    string varKey = scriptStr.Substring(winVarStart + "(>WINVAR:".Length, winVarEnd - winVarStart - "(>WINVAR:".Length);
                    if (System.Environment.GetEnvironmentVariable(varKey, EnvironmentVariableTarget.User) == null)
                        CreateWinVar(varKey);

                    winVarStart = scriptStr.IndexOf("(>WINVAR:", winVarStart + 1);
                }

                // Scripts starting with "SIMPROC:" or "(SIMPROC)" still get macro and WINVAR
                // handling, but register no simulator variables and return false.
                if (!scriptStr.StartsWith("SIMPROC:") && !scriptStr.StartsWith("(SIMPROC)"))
                {
                    bool changed = false;
                    foreach (string varGetHeader in Definitions.varGetHeaders)
                    {
                        // Uses |= rather than || so every header is still scanned after one has
                        // reported a new variable.
                        changed |= AddGetVariable(scriptStr, varGetHeader);
                    }
                    foreach (string varSetHeader in Definitions.varSetHeaders)
                    {
                        changed |= AddSetVariable(scriptStr, varSetHeader);
                    }

                    // Only when something new was registered is a one-time tagged read of the get
                    // definition requested, plus the string definition when any string variables
                    // exist.
                    if (changed)
                    {
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.INIT_DATA_STRUCTURE, DEFINITIONS.VARIABLE_GET_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                        if (SimulatorStringVariablesByIndex.Count > 0)
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.READ_STRING_VARIABLES, DEFINITIONS.VARIABLE_GET_STRING_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                    }

                    return changed;
                }
            }
            return false;
        }

        /// <summary>
        /// Recognizes five listener prefixes; the text after the prefix's matching ')' is the code
        /// to act on. It returns true when a prefix was handled, and false for a duplicate paused
        /// script or when no prefix matches.
        /// </summary>
        private bool CheckListeners(string scriptStr)
        {
            if (scriptStr.StartsWith("(LISTEN_FOR_K:"))
            {
                int closePB = GetClosingBracketPos(scriptStr, 0);
                // Example: "(LISTEN_FOR_K:EVT) 1 (>L:x, Number)" gives kEvent "EVT" and actOnCode
                // "1 (>L:x, Number)".
                string kEvent = scriptStr.Substring("(LISTEN_FOR_K:".Length, closePB - "(LISTEN_FOR_K:".Length);
                string actOnCode = scriptStr.Substring(closePB + 1).Trim();
                EVENTS foundEvent;
                // A K event already mapped reuses its client event and only gains this code if it
                // is not already in the list, so several scripts can react to one event without
                // mapping it twice.
                if (mapEvtToListener.TryGetValue(kEvent, out foundEvent))
                {
                    if (!mapListenerToCode[foundEvent].Contains(actOnCode))
                    {
                        mapListenerToCode[foundEvent].Add(actOnCode);
                    }
                }
                else
                {
                    // A new K event takes the next client event id, is mapped to the simulator
                    // event and joins LISTEN_TO_GROUP; the group is cleared in InitScripts only
                    // while mapEvtToListener holds entries.
                    foundEvent = currentEventListener++;
                    Sim.MapClientEventToSimEvent(foundEvent, kEvent);
                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.LISTEN_TO_GROUP, foundEvent, false);
                    mapEvtToListener.Add(kEvent, foundEvent);
                    mapListenerToCode.Add(foundEvent, new List<string>());
                    mapListenerToCode[foundEvent].Add(actOnCode);
                }
                return true;
            }
            else if (scriptStr.StartsWith("(LISTEN_FOR_RPN:"))
            {
                int closePB = GetClosingBracketPos(scriptStr, 0);
                string rpnCondition = scriptStr.Substring("(LISTEN_FOR_RPN:".Length, closePB - "(LISTEN_FOR_RPN:".Length);
                string remoteCall = "";
                // Text after '|' is kept as the remote id; with several '|' signs only the first
                // two parts are used.
                if (rpnCondition.Contains("|"))
                {
                    string[] rpnAndRemote = rpnCondition.Split('|');
                    rpnCondition = rpnAndRemote[0];
                    remoteCall = rpnAndRemote[1];
                }
                string actOnCode = scriptStr.Substring(closePB + 1).Trim();

                // The "(ONESHOT)" marker is stripped from the code, and its presence sets the last
                // constructor argument to false. A listener whose condition and stripped code
                // equal an existing paused script's is rejected.
                PausedScript ps = new PausedScript(PAUSEEXEC.WAIT_FOR, rpnCondition, actOnCode.Replace("(ONESHOT)", ""), !actOnCode.Contains("(ONESHOT)"));
                ps.remoteId = remoteCall;
                foreach(PausedScript ps2 in pausedScripts)
                {
                    if (ps2.rPNCondition.Equals(ps.rPNCondition) && ps2.code.Equals(ps.code))
                        return false;
                }
                pausedScripts.Add(ps);
                return true;
            }
            else if (scriptStr.StartsWith("(LISTEN_FOR_VOICE:"))
            {
                int closePB = GetClosingBracketPos(scriptStr, 0);
                string radioSearchString = scriptStr.Substring("(LISTEN_FOR_VOICE:".Length, closePB - "(LISTEN_FOR_VOICE:".Length);
                string remoteCall = "";
                if (radioSearchString.Contains("|"))
                {
                    string[] rpnAndRemote = radioSearchString.Split('|');
                    radioSearchString = rpnAndRemote[0];
                    remoteCall = rpnAndRemote[1];
                }
                string actOnCode = scriptStr.Substring(closePB + 1).Trim();

                // A phrase listener gets a fresh GUID as grammar id. A search string ending in
                // ".xml", in any case, is used as the id itself and registered as a grammar file.
                string grammarId = Guid.NewGuid().ToString();
                if (radioSearchString.ToLower().EndsWith(".xml"))
                    grammarId = radioSearchString;

                PausedScript ps = new PausedScript(PAUSEEXEC.WAIT_FOR_VOICE, grammarId, actOnCode.Replace("(ONESHOT)", ""), !actOnCode.Contains("(ONESHOT)"));
                ps.remoteId = remoteCall;
                foreach (PausedScript ps2 in pausedScripts)
                {
                    if (ps2.rPNCondition.Equals(ps.rPNCondition) && ps2.code.Equals(ps.code))
                        return false;
                }
                if (radioSearchString.ToLower().EndsWith(".xml"))
                {
                    MainWindow.Instance.AddCustomGrammer(grammarId, radioSearchString);
                    pausedScripts.Add(ps);
                }
                else
                {
                    // Repeated phrases are removed before the grammar is registered, and the
                    // paused script is added only when the resulting list is not empty.
                    string[] searchStrings = radioSearchString.Split('|');
                    List<string> uniqueList = new List<string>();
                    foreach (string sr in searchStrings)
                    {
                        if (!uniqueList.Contains(sr))
                            uniqueList.Add(sr);
                    }
                    if (uniqueList.Count > 0)
                    {
                        MainWindow.Instance.AddCustomGrammer(grammarId, uniqueList);
                        pausedScripts.Add(ps);
                    }
                }
                return true;
            }
            else if (scriptStr.StartsWith("(REPEAT_UNTIL_RPN:"))
            {
                int closePB = GetClosingBracketPos(scriptStr, 0);
                string rpnCondition = scriptStr.Substring("(REPEAT_UNTIL_RPN:".Length, closePB - "(REPEAT_UNTIL_RPN:".Length);
                string actOnCode = scriptStr.Substring(closePB + 1).Trim();

                PausedScript ps = new PausedScript(PAUSEEXEC.REPEAT_UNTIL, rpnCondition, actOnCode.Replace("(ONESHOT)", ""), !actOnCode.Contains("(ONESHOT)"));
                foreach (PausedScript ps2 in pausedScripts)
                {
                    if (ps2.rPNCondition.Equals(ps.rPNCondition) && ps2.code.Equals(ps.code))
                        return false;
                }
                pausedScripts.Add(ps);
                return true;
            }
            else if (scriptStr.StartsWith("(REPEAT_WHILE_RPN:"))
            {
                int closePB = GetClosingBracketPos(scriptStr, 0);
                string rpnCondition = scriptStr.Substring("(REPEAT_WHILE_RPN:".Length, closePB - "(REPEAT_WHILE_RPN:".Length);
                string actOnCode = scriptStr.Substring(closePB + 1).Trim();

                PausedScript ps = new PausedScript(PAUSEEXEC.REPEAT_WHILE, rpnCondition, actOnCode.Replace("(ONESHOT)", ""), !actOnCode.Contains("(ONESHOT)"));
                foreach (PausedScript ps2 in pausedScripts)
                {
                    if (ps2.rPNCondition.Equals(ps.rPNCondition) && ps2.code.Equals(ps.code))
                        return false;
                }
                pausedScripts.Add(ps);
                return true;
            }
            // Reached when the script starts with none of the recognized prefixes.
            return false;
        }
    }
}
