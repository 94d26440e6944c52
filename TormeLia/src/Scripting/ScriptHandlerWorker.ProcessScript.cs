/*
 * Routes one ScriptCall's code text to the matching executor inside the ScriptHandlerWorker
 * window. Windows-script calls go to winScriptHost or to a new thread. Block releases, immediate
 * conversations and multi-line code become Conversation entries in conversationStack. Other text
 * is expanded step by step (split, @ macros and L-var values, WINVAR, script results) and compiled
 * by the call's own RPN parser. Each assignment target is swapped for an R: placeholder before
 * parsing and looked up again in mapDict afterwards. This lets each assignment reach SimConnect,
 * lVarSetComm, the local variable cache, MIDI outputs, BIP tiles, environment variables or
 * X-Plane.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Xml.Serialization;
using TormeLia.Properties;
using TormeLia.Recording;
using TormeLia.SimConnectDefinitions;
using TormeLia.WebAPI;
using Microsoft.FlightSimulator.SimConnect;
using NAudio.Midi;
using Newtonsoft.Json;
using vJoyInterfaceWrap;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptHandlerWorker.xaml
    /// </summary>
    public partial class ScriptHandlerWorker : Window
    {
	/// <summary>
	/// HandleProcessCorruptedStateExceptions lets the catch blocks of this method also receive
	/// corrupted-state exceptions such as access violations, which .NET Framework otherwise does
	/// not deliver to managed catch blocks.
	/// </summary>
	[HandleProcessCorruptedStateExceptions]
	private void ProcessScript(ScriptCall script)
        {
            // An empty code string does nothing at all. Later steps index action[0] and take
            // substrings of it, and they depend on this early exit.
            if (script.scriptCode == string.Empty)
            {
                return;
            }

            string action = script.scriptCode;

            // Windows-script form: "(WSH:script|args[|ASYNC])" followed by one separator character
            // and the script body. This branch returns before the recording step, so WSH calls are
            // never put on the ActionRecorder queue.
            if (action.StartsWith("(WSH:"))
            {
                // param is the text between the 5-character "(WSH:" prefix and the position
                // returned by GetClosingBracketPos. For example, "(WSH:a.js|1,2) body" gives
                // "a.js|1,2".
                var closingBracketPos = GetClosingBracketPos(action, 0);
                string param = action.Substring(5, closingBracketPos - 5);

                // The caller's value is stored as the L-var (L:scriptId) before the script runs,
                // making it readable by that name from the script.
                if (script.scriptId != null) {
                    SimVarCache.AddOrUpdateLvar($"(L:{script.scriptId})", script.scriptVarValue);
                }

                // wsharg[0] is the script name and wsharg[1] the comma-separated argument list,
                // which gets variable values substituted. An optional third part equal to "ASYNC"
                // selects background execution.
                var wsharg = param.Split('|');
                string winScr = wsharg[0];
                string wshstrargv = wsharg[1];
                ReplaceVariables(ref wshstrargv);

                // ASYNC is ignored when the code anywhere contains AaoCmd.setTimeout or
                // AaoCmd.setInterval. Such scripts take the direct winScriptHost path below
                // instead of a thread.
                if (wsharg.Length > 2 && wsharg[2].Equals("ASYNC") && !action.Contains("AaoCmd.setTimeout") && !action.Contains("AaoCmd.setInterval"))
                {
                    // The queued entry packs name, expanded arguments and body into one
                    // '~'-separated string, e.g. "a.js~1,2~body". A new thread running
                    // ThreadProcWsh is started for every such call.
                    _winScriptFiFo.Enqueue($"{winScr}~{wshstrargv}~{action.Substring(closingBracketPos + 2)}");
                    Thread winScriptProc = new Thread(ThreadProcWsh);
                    winScriptProc.Start();
                    return;
                }

                // argv[0] is passed on its own and the remaining comma-separated values become the
                // argument array as strings. For example, "go,1,2" gives "go" and the arguments
                // "1" and "2".
                var argv = wshstrargv.Split(',');
                var argc = new List<object>();

                for (var i = 1; i < argv.Length; i++)
                    argc.Add(argv[i]);
                // The body starts two characters past the closing bracket, skipping the bracket
                // and one separator character.
                winScriptHost.ProcessScript(winScr, action.Substring(closingBracketPos + 2), argv[0],
                    argc.ToArray(), scriptObserver, script.debug);
                return;
            }

	    // Calls flagged as repeating are not added to the recorder queue; the ScriptCall object
	    // itself is queued, not the expanded text.
	    if(profile.RecordingActive && !script.repeating) {
		ActionRecorder._EventQueue.Enqueue(script);
	    }

            bool skip = false;

	   // From here on, any exception is caught by the outer handler, which logs the script,
	   // message and stack trace to the profile log instead of letting it leave the method.
	   try {
            // BLK = Blocking
            if (action[0] == 'B')
            {
                // "BLK:caller,rest" releases a block and then continues with the rest. The text
                // between "BLK:" and the first comma names the blocker, e.g. "BLK:CLST,1 (>L:X)"
                // clears checklistBlocked and continues with "1 (>L:X)". Without a comma the
                // action is left unchanged.
                if (action.StartsWith("BLK:"))
                {
                    var comma = action.IndexOf(",");
                    if (comma >= 0)
                    {
                        var bcString = action.Substring(0, comma);
                        var blockCaller = bcString.Substring(4);
                        if (blockCaller.Equals("CLST"))  //CheckListBlockedBy
                        {
                            checklistBlocked = false;
                        }
                        else
                        {
                            // Any other caller name is looked up as a conversationStack key; an
                            // unknown key is ignored and the remaining text still runs.
                            if (conversationStack.TryGetValue(blockCaller, out var conv))
                            {
                                conv.blocked = false;
                            }
                        }
                        // The '[' and EXEC: tests are else-branches of the 'B' test, so the
                        // remaining text is not checked for them. It continues with the multi-line
                        // test and the later steps.
                        action = action.Substring(comma+1);
                    }
                }
            }
            else if (action[0] == '[')
            {
                // A leading '[' starts an immediate conversation. The whole action is pushed as a
                // single entry and stored under a fresh GUID key, so repeated calls each get their
                // own entry.
                Conversation c = new Conversation();
                c.stack.Push(action);
                c.varKey = "(L:IMMEDIATECONV)";
                // All immediate conversations share the L-var (L:IMMEDIATECONV). It is created
                // with value 1 only when absent, and an existing value is left as it is.
                if (!SimVarCache.LocalVariables.ContainsKey(c.varKey))
                {
                    SimVarCache.LocalVariables.Add(c.varKey, new LVarValue(1));
                }
                var guid = Guid.NewGuid();
                conversationStack.Add(guid.ToString(), c);
                return;
            }
            else if (action.StartsWith("EXEC:")) {
                // The text after "EXEC:" is split on every comma and only one or two parts are
                // acted on. "EXEC:app.exe" starts the file alone, "EXEC:app.exe,-x" passes "-x" as
                // arguments, and three or more parts start nothing.
                var parms = action.Substring(5, action.Length - 5).Split(new[]{','});
                if (parms.Length == 1) {
                    Process.Start(parms[0]);
                } else if (parms.Length == 2) {
                    Process.Start(parms[0], parms[1]);
                }
                return;
            }
            
            // Multi-line code becomes a run-once Conversation keyed by scriptsPath combined with a
            // new GUID. End and jump markers are tagged with that GUID. With GUID g, "(GOTO:loop)"
            // becomes "(GOTO:g|loop)" and "(END)" becomes "(END:g)".
            if (action.Contains("\n")) {
                var parts = action.Split('\n');
                Conversation c = new Conversation();
                var guid = Guid.NewGuid();
                var key = Path.Combine(profile.scriptsPath, guid.ToString());
                
                for (int i = 0; i < parts.Length; i++) {
                    var c2 = parts[i].Trim();
                    // Lines starting with ';' are only trimmed: they are not tagged and not passed
                    // to ParseVariables, but they are still pushed onto the stack.
                    if (!c2.StartsWith(";")) {
                        c2 = c2.Replace("(END)", $"(END:{guid})");
                        c2 = c2.Replace("(GOTO:", $"(GOTO:{guid}|");
                        c2 = c2.Replace("(GOLINE:", $"(GOLINE:{guid}|");
                        // Only the first "(GOSUB:" on a line is scanned for its label. For
                        // example, "(GOSUB:sub1)" records ":sub1" once in subLabels, and the
                        // Replace below then tags every GOSUB on that line.
                        var si = c2.IndexOf("(GOSUB:");
                        if (si >= 0) {
                            var si2 = c2.IndexOf(")", si);
                            if (si2 > si) {
                                string lbl = ":"+ c2.Substring(si + 7, si2 - si- 7);
                                if(!c.subLabels.Contains(lbl))
                                    c.subLabels.Add(lbl);
                                c2 = c2.Replace("(GOSUB:", $"(GOSUB:{guid}|");
                            }
                        }
                        
                        // Each non-comment line goes through ParseVariables after tagging and
                        // before the script-id substitution.
                        ParseVariables(c2);
                    }
                    // The caller's value replaces (L:scriptId) in every line, comment lines
                    // included, in invariant format such as 1.5.
                    if (script.scriptId != null) {
                        string slvar = $"(L:{script.scriptId})";
                        c2 = c2.Replace(slvar, script.scriptVarValue.ToString(CultureInfo.InvariantCulture));
                    }
                    
                    c.stack.Push(c2);
                }
                
                // The conversation runs once and uses its own L-var (L:<guid>), which is created
                // with 0 or, if already present, reset to 0.
                c.runOnce = true;
                c.varKey = $"(L:{guid})";
                
                if (!SimVarCache.LocalVariables.ContainsKey(c.varKey)) {
                    SimVarCache.LocalVariables.Add(c.varKey, new LVarValue(0));
                }
                else {
                    SimVarCache.LocalVariables[c.varKey].dVal = 0;
                }
                    
                // The key here is a path under scriptsPath, unlike the bare GUID key used for
                // immediate conversations.
                conversationStack.Add(key, c);
                return;
            }

            // Observer line: "Call: " plus the script id in brackets, if any, plus the unmodified
            // script code.
            if (scriptObserver != null) scriptObserver.AddScriptString("Call: " + (script.scriptId != null ? $"[{script.scriptId}]" : "") + script.scriptCode);
            // When CheckListeners accepts the action, only ParseVariables runs on it and nothing
            // is executed here.
            if (CheckListeners(action))
            {
                ParseVariables(action);
                return;
            }

            // Text containing "<Macro" is handed to ParseMacros and not executed.
            if (action.Contains("<Macro"))
            {
                ParseMacros(action);
                return;
            }

            // A trailing "(ONESHOT)" makes the action run once. The full text, suffix included, is
            // remembered in oneShotScripts, and any later call with identical text returns here.
            if (action.EndsWith("(ONESHOT)"))
            {
                if (oneShotScripts.Contains(action)) return;
                oneShotScripts.Add(action);
                action = action.Replace("(ONESHOT)", "");
            }

                // ProcessSplit runs here and again after '@' expansion, so text introduced by a
                // macro or variable also passes through it.
                action = ProcessSplit(action, script.debug);

                if (action.Contains("@"))
                {
                    List<string> keyss = new List<string>();

                    // Macro names are sorted longest first so a longer name is replaced before a
                    // shorter name that is its prefix, e.g. @speedmax before @speed. Up to 24
                    // passes run while '@' remains. This expands macros nested inside macro text
                    // up to that depth, and a self-referencing macro cannot loop forever.
                    if (scriptMacros.Count > 0 && action.Contains("@"))
                    {
                        keyss.AddRange(scriptMacros.Keys);
                        keyss.Sort((x, y) => y.Length.CompareTo(x.Length));
                        for (int i = 0; action.Contains("@") && i < 24; i++)
                        {

                            foreach (var item in keyss)
                            {
                                if (!String.IsNullOrWhiteSpace(item))
                                {
                                    action = action.Replace("@" + item, scriptMacros[item]);
                                }
                            }

                        }
                    }
                    // Local variables are exposed as @names, again longest key first. The name
                    // runs from index 3 to the first comma, or to just before the last character,
                    // so "(L:Foo, Number)" and "(L:Foo)" both give @Foo.
                    keyss.Clear();
                    keyss.AddRange(SimVarCache.LocalVariables.Keys);
                    keyss.Sort((x, y) => y.Length.CompareTo(x.Length));
                    foreach (var item in keyss)
                    {
                        if (!String.IsNullOrWhiteSpace(item))
                        {
                            var macro = "@";
                            var mend = item.IndexOf(",");
                            if (mend > 0)
                            {
                                macro = macro + item.Substring(3, mend - 3);
                            }
                            else
                            {
                                macro = macro + item.Substring(3, item.Length - 4);
                            }
                            // Names that are blank after '@' are skipped, so a lone '@' is never
                            // replaced. String values are inserted as they are, numbers in
                            // invariant format.
                            if (macro.Trim().Length > 1 && action.Contains(macro))
                            {
                                LVarValue v = SimVarCache.LocalVariables[item];
                                if (v.strVal != null)
                                {
                                    action = action.Replace(macro, v.strVal);
                                }
                                else
                                {
                                    action = action.Replace(macro, v.dVal.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    }

                    action = ProcessSplit(action, script.debug);
                }

                // Expansion or splitting can leave nothing to run, and the call then ends here.
                if (action.Length == 0)
                {
                    return;
                }
                
                // The caller's value is put in place of (L:scriptId) as a literal invariant number
                // before any parsing.
                if(script.scriptId != null) {
                    string lvarName = $"(L:{script.scriptId})";
                    action = action.Replace(lvarName, script.scriptVarValue.ToString(CultureInfo.InvariantCulture));
                }

                // "(WINVAR:name)" is replaced by the user-level environment variable as a quoted
                // string, e.g. X = abc turns "(WINVAR:X)" into "'abc'". An unset variable is
                // created through CreateWinVar and inserted as ''. The next search starts at the
                // replaced position, which now begins with a quote.
                var ws = action.IndexOf("(WINVAR:");
                while (ws >= 0)
                {
                    var ws2 = action.IndexOf(")", ws);

                    var varSub = action.Substring(ws, ws2 - ws + 1);

                    var varName = action.Substring(ws + 8, ws2 - ws - 8);

                    // EnvironmentVariableTarget.User reads the current user's stored variables,
                    // not the process environment.
                    var wenv = Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.User);

                    if (wenv == null)
                    {
                        CreateWinVar(varName);
                        wenv = "";
                    }

                    action = action.Replace(varSub, "'" + wenv + "'");

                    ws = action.IndexOf("(WINVAR:", ws);
                }

                // "(S:name)" inserts the result of another profile script. "(S:name, String)" uses
                // GetRemoteScriptStringValue and inserts a quoted string; any other form uses
                // GetRemoteScriptDoubleValue and inserts an invariant number. Unknown names leave
                // the token in place, and the scan resumes three characters after its start.
                var s = action.IndexOf("(S:");
                while (s >= 0)
                {
                    var s2 = action.IndexOf(")", s);

                    var sv = action.Substring(s, s2 - s + 1);

                    if (sv.Contains(", String"))
                    {
                        // Length minus 12 drops the 3-character "(S:" and the 9-character ",
                        // String)". For example, "(S:Foo, String)" (15 characters) gives
                        // Substring(3, 3) = "Foo".
                        var shortname = sv.Substring(3, sv.Length - 12);

                        var sinf = profile.GetScript(shortname);

                        if (sinf != null)
                        {
                            // Make the call and wait (MAXTIME)
                            var rvalstr = GetRemoteScriptStringValue(sinf.script);

                            action = action.Replace(sv, "'" + rvalstr + "'");
                        }
                    }
                    else
                    {
                        // Length minus 4 drops "(S:" and the closing bracket, e.g. "(S:Foo)" gives
                        // "Foo".
                        var shortname = sv.Substring(3, sv.Length - 4);

                        var sinf = profile.GetScript(shortname);

                        if (sinf != null)
                        {
                            // Make the call and wait (MAXTIME)
                            var rval = GetRemoteScriptDoubleValue(sinf.script);

                            action = action.Replace(sv, rval.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    s = action.IndexOf("(S:", s + 3);
                }

                // "SIMPROC:" (8 characters) or "(SIMPROC)" (9 characters) hands the rest of the
                // text unparsed to lVarSetComm as a script and ends the call.
                if (action.StartsWith("SIMPROC:") || action.StartsWith("(SIMPROC)"))
                {
                    TormeLia.WebAPI.JSON.Script sc = new TormeLia.WebAPI.JSON.Script();
                    if (action.StartsWith("SIMPROC:"))
                    {
                        sc.code = action.Substring(8);
                    }
                    else if (action.StartsWith("(SIMPROC)"))
                    {
                        sc.code = action.Substring(9);
                    }
                    else
                    {
                        sc.code = action;
                    }

                    lVarSetComm.AddScript(sc);
                    skip = true;
                    return;
                }

                // When ParseVariables returns true, the action is not run now. L-vars are synced
                // first if they are not handled through SimConnect. The whole action is then
                // queued as a PausedScript with WAIT_FOR 50, keeping the debug flag.
                if (ParseVariables(action))
                {
                    if (!LvarsInSimconnect)
                    {
                        SyncLvars();
                    }

                    PausedScript s2 = new PausedScript(PAUSEEXEC.WAIT_FOR, 50,action) {debug = script.debug};
                    pausedScripts.Add(s2);
                    return;
                }

                // ReplaceVariables rewrites the action in place; the result is logged as "Pr1:"
                // only when it differs from the original code.
                ReplaceVariables(ref action);

                string orig = "";

                if (scriptObserver != null)
                {
                    if (!action.Equals(script.scriptCode))
                    {
                        scriptObserver.AddScriptString("Pr1: " + (script.scriptId != null ? $"[{script.scriptId}]" : "") + action);
                    }
                }

                // In debug mode the raw script code is appended to the internal clipboard.
                // Clipboard errors are swallowed, so they cannot stop the script.
                if (script.debug)
                {
                    orig = action ?? "";
                    try
                    {
                        InternalClipboard.SetText(InternalClipboard.GetText()+"\n\r"+script.scriptCode);
                    }
                    catch
                    {

                    }
                    if (skip) return;
                }

                // Every "(>...)" target containing a colon is replaced by a numbered placeholder,
                // and mapDict maps placeholder to original text. String and WINVAR targets become
                // assiStrvar, K:2: to K:5: become assiMultivar with that count, and all others
                // become assivar. For example, "1 (>L:A) 2 3 (>K:2:EVT)" becomes "1 (>R:assivar0)
                // 2 3 (>R:assiMultivar|2|1)".
                var queries = 0;

                Dictionary<string, string> mapDict = new Dictionary<string, string>();

                var smi = action.IndexOf("(>");
                int slsc = -1;
                while (smi >= 0)
                {
                    slsc = action.IndexOf(")", smi);
                    if (slsc > smi)
                    {
                        string item = action.Substring(smi, slsc - smi + 1);
                        // Tokens without a colon get no placeholder and stay in the text
                        // unchanged.
                        if (item.Contains(":"))
                        {
                            if (item.Contains(", String") || item.Contains("WINVAR"))
                            {
                                mapDict.Add("(>R:assiStrvar" + (queries++) + ")", item);
                            }
                            else if (item.Contains("K:2:"))
                            {
                                mapDict.Add("(>R:assiMultivar|2|" + (queries++) + ")", item);
                            }
                            else if (item.Contains("K:3:"))
                            {
                                mapDict.Add("(>R:assiMultivar|3|" + (queries++) + ")", item);
                            }
                            else if (item.Contains("K:4:"))
                            {
                                mapDict.Add("(>R:assiMultivar|4|" + (queries++) + ")", item);
                            }
                            else if (item.Contains("K:5:"))
                            {
                                mapDict.Add("(>R:assiMultivar|5|" + (queries++) + ")", item);
                            }
                            else
                            {
                                mapDict.Add("(>R:assivar" + (queries++) + ")", item);
                            }
                        }
                    }
                    // The scan resumes from the closing bracket of the current token. queries
                    // keeps counting across all kinds, so every placeholder key is unique.
                    smi = action.IndexOf("(>", slsc);
                }

                // Replace acts on every occurrence. Two identical targets therefore both take the
                // first placeholder, and the second mapDict entry finds nothing left to replace.
                foreach (var kvp in mapDict)
                {
                    action = action.Replace(kvp.Value, kvp.Key);
                }

                try
                {
                    // The call's own Parser turns the placeholder text into an ordered list of
                    // assignments; any failure here or below goes to the inner catch.
                    List<RPNAssignment> assignments = script.Parser.ParseScript(action);
                    double newState = 0;

                    // The readable trace ostr is built only when debugging a non-empty list or
                    // when an observer is attached. Commands show their id; strings and
                    // multi-values show the value and then the original target from mapDict;
                    // result entries show only the value.
                    if ((script.debug && assignments.Count > 0) || scriptObserver != null)
                    {
                        string ostr = "";
                        foreach (RPNAssignment ass in assignments)
                        {
                            if (ass != null)
                            {
                                if (ass.isAaoCommand)
                                {
                                    ostr = ostr + ass.varEvtId + " ";
                                }
                                else if (ass.varEvtId.Contains("assiStrvar"))
                                {
                                    ostr = ostr + ass.strValue + " " + mapDict[ass.varEvtId] + " ";
                                }
                                else if (ass.varEvtId.Contains("assiMultivar"))
                                {
                                    ostr = ostr ?? "";
                                    foreach (var v in ass.multivalue)
                                    {
                                        ostr = ostr + v.ToString(CultureInfo.InvariantCulture) + " ";
                                    }
                                    ostr = ostr + mapDict[ass.varEvtId] + " ";
                                }
                                else if (ass.varEvtId.Equals("result"))
                                {
                                    if (ass.strValue != null)
                                    {
                                        ostr += ass.strValue;
                                    }
                                    else
                                    {
                                        ostr += ass.value.ToString(CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                    ostr = ostr + ass.value.ToString(CultureInfo.InvariantCulture) + " " + mapDict[ass.varEvtId] + " ";
                                }
                            }
                        }
                        if (script.debug)
                        {
                            try
                            {
                                string cp = InternalClipboard.GetText()+"\n\r"+orig;
                                // The trace is added after the debug copy only when it is
                                // non-empty and differs from that copy.
                                if(!ostr.Trim().Equals(orig.Trim()) && ostr.Trim().Length>0) cp = cp+"\n\r"+ostr;
                                InternalClipboard.SetText(cp);
                            }
                            catch
                            {

                            }
                        }

                        if (scriptObserver != null)
                        {
                            // Pr2 is logged only when the trace differs from both the debug copy
                            // and the placeholder text. Without debug, orig stays "", so the first
                            // test then only rules out an empty trace.
                            if (!ostr.Trim().Equals(orig.Trim()) && !ostr.Trim().Equals(action.Trim()) && ostr.Trim().Length>0)
                            {
                                scriptObserver.AddScriptString("Pr2: " + (script.scriptId != null ? $"[{script.scriptId}]" : "") + ostr);
                            }
                        }
                    }

                    // Assignments run in list order. Null entries and "result" entries are skipped
                    // here.
                    for (int i = 0; i < assignments.Count; i++)
                    {
                        RPNAssignment ass = assignments[i];
                        if (ass != null && !ass.varEvtId.Equals("result"))
                        {

                            if (ass.isAaoCommand)
                            {
                                // "(WAIT:ms)" or "(WAIT:min|max)" ends this run. rnd.Next(min,
                                // max) excludes max, so "(WAIT:200|800)" waits 200 to 799. Every
                                // later assignment is rewritten as RPN text into a PausedScript
                                // that reuses this call's parser, and none of them runs now.
                                if (ass.varEvtId.StartsWith("(WAIT:"))
                                {
                                    var wms = 100;
                                    try
                                    {
                                        // Substring(6, length - 7) removes "(WAIT:" and ")", e.g.
                                        // "(WAIT:500)" gives "500".
                                        var timearg = ass.varEvtId.Substring(6, ass.varEvtId.Length - 7);
                                        if (timearg.IndexOf("|") > 0)
                                        {
                                            var timesplit = timearg.Split(new[] {'|'});
                                            var min = int.Parse(timesplit[0]);
                                            var max = int.Parse(timesplit[1]);
                                            wms = rnd.Next(min, max);
                                        }
                                        else
                                        {
                                            wms = int.Parse(timearg);
                                        }

                                        PausedScript s2 = new PausedScript(PAUSEEXEC.WAIT_FOR, wms, "");
                                        s2.parser = script.Parser;

                                        i++;
                                        while (i < assignments.Count)
                                        {
                                            // Each remaining assignment is written as value then
                                            // original target. Strings get single quotes,
                                            // multi-values are written in reverse list order, and
                                            // commands are written as their id. For example, 1 on
                                            // assivar0 mapped to "(>L:A)" gives "1 (>L:A) ".
                                            ass = assignments[i++];
                                            if (ass != null) {
                                                if (ass.isAaoCommand) {
                                                    s2.code = s2.code + ass.varEvtId + " ";
                                                } else if (ass.varEvtId.Contains("assiStrvar")) {
                                                    s2.code = s2.code + "'" + ass.strValue + "' " + mapDict[ass.varEvtId] + " ";
                                                } else if (ass.varEvtId.Contains("assiMultivar")) {
                                                    s2.code = s2.code ?? "";
                                                    foreach (var v in Enumerable.Reverse(ass.multivalue)) {
                                                        s2.code += v.ToString(CultureInfo.InvariantCulture) + " ";
                                                    }
                                                    s2.code = s2.code + " " + mapDict[ass.varEvtId] + " ";
                                                } else if (ass.varEvtId.Equals("result")) {
                                                    if (ass.strValue != null) { 
                                                        s2.code += ass.strValue;
                                                    }
                                                    else { 
                                                        s2.code += ass.value.ToString(CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                else {
                                                    s2.code = s2.code + ass.value.ToString(CultureInfo.InvariantCulture) + " " + mapDict[ass.varEvtId] + " ";
                                                }
                                            }
                                        }

                                        // Nothing is queued when no assignment followed the WAIT.
                                        // An unparsable wait time makes int.Parse throw, the catch
                                        // swallows it, and the method still returns.
                                        if (s2.code.Length > 0)
                                        {
                                            s2.code = s2.code.Trim();
                                            s2.debug = script.debug;
                                            pausedScripts.Add(s2);
                                        }

                                    }
                                    catch
                                    {
                                        
                                    }
                                    return;
                                }

                                // Other commands run at once through ProcessCommand, in order
                                // between the value assignments around them.
                                ProcessCommand(ass.varEvtId);
                            }
                            else
                            {
                                newState = ass.value;

                                // Values within 1e-11 of zero are snapped to 0, so float residue
                                // such as 5.5e-17 is sent as 0.
                                if (Math.Abs(newState) < 0.00000000001)
                                {
                                    newState = 0;
                                }

                                // Abs(newState) > MaxValue holds only for infinities, so both
                                // positive and negative infinity become double.MaxValue; NaN
                                // passes unchanged.
                                if (Math.Abs(newState) > double.MaxValue)
                                {
                                    newState = double.MaxValue;
                                }

                                // The original target is recovered from the placeholder. varEvt[3]
                                // == ':' selects the single-letter forms "(>X:", as opposed to the
                                // longer prefixes handled further down.
                                var varEvt = mapDict[ass.varEvtId];

                                if (varEvt[3] == ':')
                                {
                                    // An L-var without a unit, or with ", String", lives only in
                                    // the local cache. The '>' is removed, so "(>L:Foo)" updates
                                    // "(L:Foo)" with the string value for string variables and
                                    // newState otherwise.
                                    if (varEvt.StartsWith("(>L:")
                                            && (!varEvt.Contains(",") || varEvt.Contains(", String")))
                                    {

                                        var lvarr = varEvt.Replace(">", "");
                                        if (varEvt.Contains(", String"))
                                        {
                                            SimVarCache.AddOrUpdateLvar(lvarr, ass.strValue);
                                        }
                                        else
                                        {
                                            SimVarCache.AddOrUpdateLvar(lvarr, newState);
                                        }
                                    }
                                    else if (varEvt.StartsWith("(>K:"))
                                    {
                                        // K: events with a comma and no ';' are looked up by
                                        // upper-cased name through KeyEventList. They are sent via
                                        // lVarSetComm with newState rounded to an int, and a
                                        // negative id drops the event. For example, "(>K:flaps_up,
                                        // Number)" looks up "FLAPS_UP".
                                        var comma = varEvt.IndexOf(",");
                                        if (comma > 0 && !varEvt.Contains(";"))
                                        {
                                            string evt = varEvt.Substring(4, comma - 4).Trim().ToUpper();

                                            var ke = new TormeLia.WebAPI.JSON.KeyEvent();

                                            ke.evt = KeyEventList.Instance.GetKeyEventId(evt);

                                            if (ke.evt >= 0)
                                            {
                                                ke.toset = Convert.ToInt32(newState);
                                                lVarSetComm.AddKeyEvent(ke);
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise an optional "|n" suffix repeats the event:
                                            // "(>K:EVT|3)" sends three times with varEvt trimmed
                                            // to "(>K:EVT)". A count that does not parse makes
                                            // TryParse set repeat to 0, and nothing is sent.
                                            int repeat = 1;
                                            var pipe = varEvt.IndexOf("|");
                                            if (pipe > 0)
                                            {
                                                var rs = varEvt.Substring(pipe + 1).Replace(")", "");
                                                varEvt = varEvt.Substring(0, pipe) + ")";
                                                int.TryParse(rs, out repeat);
                                            }
                                            for (int rc = 0; rc < repeat; rc++)
                                            {
                                                if (ass.multivalue != null)
                                                {
                                                    // Multi-value events have the form "(>K:n:EVT)", and
                                                    // Substring(6, length - 7) strips "(>K:n:" and ")".
                                                    // Up to five values are encoded into the EX1 data
                                                    // words; missing ones are 0 and values after the
                                                    // fifth are not sent.
                                                    string evt = varEvt.Substring(6, varEvt.Length - 7).Trim();
                                                    EVENTS se = EventAssignmentCache.Instance.GetEvent(evt);
                                                    if (se != EVENTS.NO_EVENT)
                                                    {
                                                        int c = ass.multivalue.Count;
                                                        uint d1 = c > 0 ? EncodeDouble(ass.multivalue[0]) : 0;
                                                        uint d2 = c > 1 ? EncodeDouble(ass.multivalue[1]) : 0;
                                                        uint d3 = c > 2 ? EncodeDouble(ass.multivalue[2]) : 0;
                                                        uint d4 = c > 3 ? EncodeDouble(ass.multivalue[3]) : 0;
                                                        uint d5 = c > 4 ? EncodeDouble(ass.multivalue[4]) : 0;
                                                        Sim.TransmitClientEvent_EX1(
                                                            SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                                            se, NOTIFICATION_GROUPS.EVENT_GROUP,
                                                            SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY, d1, d2, d3, d4, d5);
                                                    }

                                                }
                                                else
                                                {
                                                    // Single-value events strip "(>K:" and ")". Names
                                                    // starting with AAO_ go to MainWindow's virtual
                                                    // event queue. Otherwise a known SimConnect event is
                                                    // sent with the encoded value, a profile script of
                                                    // that name is queued, and any other name goes to
                                                    // lVarSetComm as "encodedValue (>K:EVT)".
                                                    string evt = varEvt.Substring(4, varEvt.Length - 5).Trim();

                                                    if (evt.StartsWith("AAO_")) {
                                                        MainWindow.Instance.EnqueueAaoVirtualEvent(evt, newState);
                                                    } else {
                                                        EVENTS se = EventAssignmentCache.Instance.GetEvent(evt);
                                                        if (se != EVENTS.NO_EVENT)
                                                        {
                                                            uint d1 = EncodeDouble(newState);
                                                            Sim.TransmitClientEvent(
                                                                SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                                                se, d1, NOTIFICATION_GROUPS.EVENT_GROUP,
                                                                SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                                        }
                                                        else
                                                        {
                                                            var scr = profile.GetScript(evt);
                                                            if (scr != null)
                                                            {
                                                                // The named script's code goes through
                                                                // ParseVariables before a ScriptCall carrying
                                                                // newState and the event name is queued in
                                                                // _scriptFiFo with the current debug flag.
                                                                ParseVariables(scr.script);
                                                                var sc = new ScriptCall(newState, evt);
                                                                sc.debug = script.debug;
                                                                _scriptFiFo.Enqueue(sc);
                                                            }
                                                            else
                                                            {
                                                                TormeLia.WebAPI.JSON.Script sc = new TormeLia.WebAPI.JSON.Script();
                                                                uint d1 = EncodeDouble(newState);
                                                                sc.code = d1.ToString() + " " + varEvt;
                                                                lVarSetComm.AddScript(sc);
                                                            }

                                                        }
                                                    }

                                                }
                                            }

                                        }
                                    }
                                    else if (varEvt.StartsWith("(>A:") || varEvt.StartsWith("(>P:") ||
                                             varEvt.StartsWith("(>E:"))
                                    {
                                        // A:, P: and E: targets are written through the SimConnect
                                        // definition that scriptVariableSetList holds for the
                                        // exact target text.
                                        DEFINITIONS sv = scriptVariableSetList[varEvt];
                                        Sim.SetDataOnSimObject(sv, SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                            SIMCONNECT_DATA_SET_FLAG.DEFAULT, newState);
                                    }
                                    else if (varEvt.StartsWith("(>C:"))
                                    {
                                        // C: targets are sent as RPN text with
                                        // Convert.ToInt32(ass.value), which rounds half to even.
                                        // For example, 2.5 gives "2 (>C:...)" and 3.5 gives "4
                                        // (>C:...)". The raw value is used, not the snapped
                                        // newState.
                                        TormeLia.WebAPI.JSON.Script sc = new TormeLia.WebAPI.JSON.Script();
                                        sc.code = Convert.ToInt32(ass.value).ToString() + " " + varEvt;
                                        lVarSetComm.AddScript(sc);
                                    }
                                    else if (varEvt.StartsWith("(>B:"))
                                    {

                                        // B: writes are collected in (L:AAO_BVARS_SET, String) as
                                        // "name;value|" entries, e.g. "(>B:Foo)" with 1 appends
                                        // "B:Foo;1|". The variable is created empty if missing.
                                        // Once it passes 2000 characters it is emptied, including
                                        // the entry just added.
                                        if (!SimVarCache.LocalVariables.TryGetValue("(L:AAO_BVARS_SET, String)",
                                            out var bvars))
                                        {

                                            bvars = new LVarValue("");
                                            SimVarCache.LocalVariables.Add("(L:AAO_BVARS_SET, String)", bvars);

                                        }
                                        bvars.strVal = bvars.strVal + varEvt.Substring(2, varEvt.Length - 3) + ";" + (newState).ToString(CultureInfo.InvariantCulture) + "|";
                                        if (bvars.strVal.Length > 2000)
                                        {
                                            bvars.strVal = "";
                                        }

                                    }
                                    else if (varEvt.StartsWith("(>L:") && LvarsInSimconnect)
                                    {
                                        var lvar = varEvt.Replace(">", "");
                                        DEFINITIONS sv = scriptVariableSetList[varEvt];
                                        Sim.SetDataOnSimObject(sv, SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                            SIMCONNECT_DATA_SET_FLAG.DEFAULT, newState);
                                        if (bvarLvarMaps.Contains(lvar))
                                        {
                                            DEFINITIONS sv2 = scriptVariableSetList[bvarMapTrigger.var];
                                            Sim.SetDataOnSimObject(sv2, SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                                SIMCONNECT_DATA_SET_FLAG.DEFAULT, bvarMapTrigger.value);
                                        }

                                    }
                                    else
                                    {
                                        // Each remaining single-letter target lands here,
                                        // including L-vars with a unit when SimConnect does not
                                        // handle them. It updates an existing cache entry, raises
                                        // addBvarTrigger for mapped L-vars, and is forwarded
                                        // through ForceAddVar with the original target text.
                                        var lvar = varEvt.Replace(">", "");

                                        if (SimVarCache.LocalVariables.ContainsKey(lvar)) {
                                            SimVarCache.LocalVariables[lvar].dVal = newState;
                                        }

                                        if (bvarLvarMaps.Contains(lvar))
                                        {
                                            addBvarTrigger = true;
                                        }

                                        TormeLia.WebAPI.JSON.SimVar sc = new TormeLia.WebAPI.JSON.SimVar();
                                        sc.var = varEvt;
                                        sc.value = newState;
                                        lVarSetComm.ForceAddVar(sc);
                                    }
                                }
                                else if (varEvt.StartsWith("(>>"))
                                {
                                    // "(>>L:name)" adds the value instead of assigning it, e.g.
                                    // (L:X) at 5 with "2 (>>L:X)" becomes 7. Simulator variables
                                    // are summed in the cache and the total is sent via SimConnect
                                    // under the "(>L:" key, or via ForceAddVar. Local string
                                    // variables concatenate instead. Other letters after ">>" are
                                    // ignored.
                                    var lvarr = varEvt.Replace(">>", "");
                                    if (lvarr.StartsWith("(L"))
                                    {
                                        if (SimVarCache.SimulatorVariablesByName.TryGetValue(lvarr, out var lvar))
                                        {

                                            lvar.dVal = lvar.dVal + newState;

                                            if (LvarsInSimconnect)
                                            {
                                                DEFINITIONS sv = scriptVariableSetList[varEvt.Replace(">>", ">")];
                                                Sim.SetDataOnSimObject(sv, SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                                    SIMCONNECT_DATA_SET_FLAG.DEFAULT, lvar.dVal);
                                            }
                                            else
                                            {
                                                TormeLia.WebAPI.JSON.SimVar sc = new TormeLia.WebAPI.JSON.SimVar();
                                                sc.var = varEvt;
                                                sc.value = lvar.dVal;
                                                lVarSetComm.ForceAddVar(sc);
                                            }
                                        }else if (SimVarCache.LocalVariables.TryGetValue(lvarr, out lvar)) {
                                            if (lvarr.Contains(", String")) {
                                                if (lvar.strVal == null || lvar.strVal.Length == 0) {
                                                    lvar.strVal = ass.strValue;
                                                }
                                                else {
                                                    lvar.strVal = lvar.strVal + ass.strValue;
                                                }
                                            }
                                            else {
                                                lvar.dVal = lvar.dVal + newState;
                                            }
                                        }
                                    }
                                }
                                else if (varEvt.StartsWith("(>IE:"))
                                {
                                    // Input events are set only while Sim.Connect exists. The name
                                    // is the text after "(>IE:" without the bracket, and unknown
                                    // names are ignored.
                                    if (Sim.Connect != null)
                                    {
                                        var iname = varEvt.Substring(5).Replace(")", "");

                                        if (SimVarCache.InputEvents.TryGetValue(iname, out var val))
                                        {
                                            Sim.Connect.SetInputEvent(val, newState);
                                        }
                                    }
                                }
                                else if (varEvt.StartsWith("(>MIDI:"))
                                {
                                    // MIDI targets split on ':' into 4 or 5 parts, with cmd[0]
                                    // being "(>MIDI" and cmd[1] an index into activeMidiOutputs;
                                    // the last part loses its closing bracket. Parse and send
                                    // errors are swallowed, and indexes that are not open are
                                    // skipped.
                                    if (profile.EnableMidi)
                                    {
                                        string[] cmd = varEvt.Split(new[] {':'});
                                        if (cmd.Length == 4 || cmd.Length == 5)
                                        {
                                            try
                                            {
                                                if (MainWindow.Instance.activeMidiOutputs.TryGetValue(
                                                    Int32.Parse(cmd[1]), out var midout))
                                                {
                                                    if (cmd.Length == 4)
                                                    {
                                                        // The two SysEx spellings differ only by case.
                                                        // "Sysex" sends three buffers: a fixed header, the
                                                        // hex payload, then 0xF7.
                                                        if (cmd[2].Equals("Sysex"))
                                                        {
                                                            midout.SendBuffer(new byte[]
                                                                {0xf0, 0x00, 0x21, 0x1D, 0x01, 0x01});
                                                            midout.SendBuffer(
                                                                BinaryStringOperator.StringToByteArrayFastest(
                                                                    cmd[3].Substring(0, cmd[3].Length - 1)));
                                                            midout.SendBuffer(new byte[] {0xf7});
                                                        }

                                                        // "SysEx" sends a single buffer made of 0xF0, the
                                                        // hex payload and 0xF7, sized payload length plus
                                                        // two.
                                                        if (cmd[2].Equals("SysEx"))
                                                        {
                                                            byte[] bArr = BinaryStringOperator
                                                                .StringToByteArrayFastest(
                                                                    cmd[3].Substring(0, cmd[3].Length - 1));
                                                            byte[] newBArr = new byte[2 + bArr.Length];
                                                            newBArr[0] = 0xf0;
                                                            for (int bi = 0; bi < bArr.Length; bi++)
                                                            {
                                                                newBArr[bi + 1] = bArr[bi];
                                                            }

                                                            newBArr[newBArr.Length - 1] = 0xf7;

                                                            midout.SendBuffer(newBArr);
                                                        }

                                                        // PrgChng takes the channel from cmd[3] and the
                                                        // patch from the value. For example,
                                                        // "(>MIDI:0:PrgChng:1)" with 5 sends patch 5 on
                                                        // channel 1 of output 0.
                                                        if (cmd[2].Equals("PrgChng"))
                                                        {
                                                            int chan = Int32.Parse(cmd[3].Substring(0,
                                                                cmd[3].Length - 1));
                                                            int patch = Convert.ToInt32(newState);
                                                            PatchChangeEvent pce =
                                                                new PatchChangeEvent(0, chan, patch);
                                                            midout.Send(pce.GetAsShortMessage());
                                                        }
                                                    }

                                                    // Five-part form "(>MIDI:out:type:channel:number)".
                                                    // For example, "(>MIDI:1:CC:2:7)" with 64 sends
                                                    // controller 7 = 64 on channel 2 of output 1. For
                                                    // NoteOn and NoteOff the number is the note and the
                                                    // value the velocity.
                                                    if (cmd.Length == 5)
                                                    {
                                                        int chan = Int32.Parse(cmd[3]);
                                                        int ctrl = Int32.Parse(cmd[4].Substring(0,
                                                            cmd[4].Length - 1));
                                                        int val = Convert.ToInt32(newState);

                                                        if (cmd[2].Equals("CC"))
                                                        {
                                                            // The controller number is cast through byte, so
                                                            // only its low 8 bits count, e.g. 300 becomes 44.
                                                            ControlChangeEvent cvt = new ControlChangeEvent(0,
                                                                chan, (MidiController) (int) (byte) ctrl, val);
                                                            midout.Send(cvt.GetAsShortMessage());
                                                        }

                                                        if (cmd[2].Equals("NoteOn"))
                                                        {
                                                            NoteOnEvent noe = new NoteOnEvent(0, chan, ctrl,
                                                                val, 0);
                                                            midout.Send(noe.GetAsShortMessage());
                                                        }

                                                        if (cmd[2].Equals("NoteOff"))
                                                        {
                                                            // NoteOff is built as a note-on with the same note
                                                            // and velocity and sent as its paired OffEvent.
                                                            NoteOnEvent noe = new NoteOnEvent(0, chan, ctrl,
                                                                val, 0);
                                                            midout.Send(noe.OffEvent.GetAsShortMessage());
                                                        }
                                                    }
                                                }
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                                else if (varEvt.StartsWith("(>BIP:"))
                                {
                                    // "(>BIP:profile:tile)" sets that tile to the layer given by
                                    // the value, e.g. "(>BIP:0:3)" with 2 calls
                                    // biplist[0].SetTile(3, 2). It runs only when biplist has
                                    // entries and the index is below its count, and parse errors
                                    // are swallowed.
                                    if (MainWindow.Instance.biplist.Count > 0)
                                    {
                                        string[] cmd = varEvt.Split(new[] {':'});
                                        if (cmd.Length == 3)
                                        {
                                            try
                                            {
                                                int prof = int.Parse(cmd[1]);
                                                int bitt = int.Parse(cmd[2].Substring(0, cmd[2].Length - 1));
                                                int layr = Convert.ToInt32(newState);
                                                if (prof < MainWindow.Instance.biplist.Count)
                                                MainWindow.Instance.biplist[prof].SetTile(bitt, layr);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                    }
                                }
                                else if (varEvt.StartsWith("(>WINVAR:"))
                                {
                                    // The name lies between "(>WINVAR:" and ")". Only a string
                                    // value is written, so a numeric-only assignment leaves the
                                    // user variable unchanged.
                                    var evname = varEvt.Substring(9, varEvt.Length - 10);
                                    if (ass.strValue != null) {
                                        Environment.SetEnvironmentVariable(evname, ass.strValue, EnvironmentVariableTarget.User);
                                    }
                                }
                                else if (varEvt.StartsWith("(>DREF:"))
                                {
                                    // X-Plane datarefs drop any ", unit" part of the name, e.g.
                                    // "(>DREF:sim/x, Number)" sets "sim/x". The raw ass.value is
                                    // sent, not the snapped newState.
                                    var evname = varEvt.Substring(7, varEvt.Length - 8);
                                    var comma = evname.IndexOf(",");
                                    if (comma > 0)
                                    {
                                        evname = evname.Substring(0, comma);
                                    }
                                    XPlaneInterface.Instance.SetDataRef(evname, ass.value);
                                }
                                else if (varEvt.StartsWith("(>CMD:"))
                                {
                                    // X-Plane commands ignore the value and follow the same "|n"
                                    // repeat rule as K: events. "(>CMD:a/b|2)" sends "a/b" twice,
                                    // and an unparsable count sends nothing.
                                    var evname = varEvt.Substring(6, varEvt.Length - 7);
                                    int repeat = 1;
                                    var pipe = evname.IndexOf("|");
                                    if (pipe > 0)
                                    {
                                        var rs = evname.Substring(pipe + 1).Replace(")", "");
                                        evname = evname.Substring(0, pipe);
                                        int.TryParse(rs, out repeat);
                                    }
                                    for (int rc = 0; rc < repeat; rc++)
                                    {
                                        XPlaneInterface.Instance.SendCommand(evname);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // On a parse or execution failure, ParseVariables runs on the text, which
                    // still holds the R: placeholders at this point, and the message only goes to
                    // the console.
                    ParseVariables(action);
                    Console.WriteLine("Ex - reparse: " + e.Message);
                }
        }
        catch (Exception e)
        {
            // The log line uses the ScriptCall's string form, and a missing stack trace is logged
            // as an empty line.
            profile.logIt("Error in script <" + script + ">: " + e.Message);
            profile.logIt(e.StackTrace ?? "");
        }
    }
    }
}
