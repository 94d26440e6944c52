/*
 * Scans RPN script text for bracketed variable references of one header kind at a time and
 * registers each one with a matching store: SimConnect data definitions for simulator reads and
 * writes, key-event bindings, or entries in SimVarCache's local variables and lVarGetComm's get
 * list. AddGetVariable handles read references and AddSetVariable handles write references; a set
 * reference written with ">>" is also passed back through AddGetVariable so the same variable can
 * be read. Both share counters on the worker (currentVarTag, currentStringVarTag, currentDef,
 * currentEvent, sendIdCounter) that grow with each new registration, and both return true when
 * something was added. TestScript parses a script's variables first, then either queues it locally
 * in offline mode or asks the simulator for one round of data.
 */
using TormeLia.SimConnectDefinitions;
using TormeLia.WebAPI.JSON;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Timers;
using System.Windows;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptHandlerWorker.xaml
    /// </summary>
    public partial class ScriptHandlerWorker : Window
    {

        /// <summary>
        /// Finds every occurrence of varHeader in scriptStr, e.g. "(A:", and registers each
        /// enclosed reference once. Returns true if any new simulator definition, B-var or queued
        /// get was added; any exception ends the scan silently and returns what was gathered so
        /// far.
        /// </summary>
        bool AddGetVariable(string scriptStr, string varHeader)
        {
            bool update = false;
            try
            {
                if (scriptStr != null)
                {
                    int varPos = scriptStr.IndexOf(varHeader);
                    while (varPos >= 0)
                    {
                        int closingPos = GetClosingBracketPos(scriptStr, varPos);
                        // varStr runs from the header's "(" through the bracket found by
                        // GetClosingBracketPos, so "(A:PLANE ALTITUDE, Feet)" splits into
                        // "(A:PLANE ALTITUDE" and " Feet)".
                        string varStr = scriptStr.Substring(varPos, closingPos - varPos + 1);
                        string[] varTab = varStr.Split(',');
                        // Dropping three characters fits three-character headers such as "(A:" or
                        // "(L:"; "(DREF:" recomputes the name below, and for other longer headers
                        // scriptVal only feeds this emptiness check.
                        string scriptVal = varTab[0].Substring(3).Trim();
                        if (scriptVal.Trim().Length > 0) // Check for empty variable
                        {
                            bool skip = false;
                            // A reference containing "@" gets no registration of any kind, but the
                            // scan still moves on to the next occurrence.
                            if (!varStr.Contains("@"))
                            {
                                // An L-var goes to SimConnect only when LvarsInSimconnect is set
                                // and the reference carries a unit other than ", String"; a plain
                                // "(L:X)" falls through to the local-variable branch below.
                                if (varHeader.Equals("(A:") || varHeader.Equals("(P:") || varHeader.Equals("(E:") ||
                                    (LvarsInSimconnect && varHeader.Equals("(L:") && varStr.Contains(",") && !varStr.Contains(", String")))
                                {
                                    // With other than exactly one comma, skip stays false, so the
                                    // reference is stored as a local variable below instead of a
                                    // simulator definition.
                                    if (varTab.Length == 2)
                                    {
                                        // The unit is the second part minus its closing bracket: "
                                        // Feet)" becomes "Feet".
                                        string varType = varTab[1].Substring(0, varTab[1].Length - 1).Trim();
                                        if (!varType.ToLower().Contains("string"))
                                        {
                                            // The full reference text is the key, so "(A:X, Feet)"
                                            // and "(A:X, Meters)" become two separate definitions,
                                            // while a repeat of the same text only sets skip.
                                            if (!SimVarCache.SimulatorVariablesByName.ContainsKey(varStr))
                                            {
                                                if ((LvarsInSimconnect && varHeader.Equals("(L:")) || 
                                                    FlightSimVariableList.Instance.IsSimVariable(scriptVal) || MsfsHTMLEvents.Instance.IsVariable(scriptVal))
                                                {
                                                    profile.StartupLog("SH GetVar: " + varHeader + scriptVal + ", " + varType + ") - " + (sendIdCounter++) + " - " + currentVarTag);
                                                    if (LvarsInSimconnect && varHeader.Equals("(L:"))
                                                    {
                                                        // SimConnect addresses L-vars with the "L:" prefix
                                                        // that the three-character cut removed, so
                                                        // "(L:MyVar, Number)" is requested as "L:MyVar".
                                                        scriptVal = "L:" + scriptVal;
                                                    }
                                                    // Each numeric read is appended to the single
                                                    // VARIABLE_GET_DATA definition with currentVarTag as
                                                    // its datum id; the same tag keys
                                                    // SimulatorVariablesByIndex, linking tagged replies
                                                    // back to the LVarValue, which holds 0.0 until data
                                                    // arrives.
                                                    Sim.AddToDataDefinition(DEFINITIONS.VARIABLE_GET_DATA, scriptVal, varType, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, currentVarTag);
                                                    LVarValue varVal = new LVarValue(0.0);
                                                    varVal.varStr = varStr;
                                                    SimVarCache.SimulatorVariablesByName.Add(varStr, varVal);
                                                    SimulatorVariablesByIndex.Add(currentVarTag, varVal);
                                                    currentVarTag++;
                                                    skip = true;
                                                    update = true;
                                                }
                                                else
                                                {
                                                    // Unknown names are logged once per reference text;
                                                    // skip stays false, so the reference still becomes a
                                                    // local variable below.
                                                    if (!SimVarCache.ScriptVariableErrorList.Contains(varStr))
                                                    {
                                                        profile.StartupLog("SH GetVar: " + scriptVal + ", " + varType + " - rejected");
                                                        SimVarCache.ScriptVariableErrorList.Add(varStr);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                skip = true;
                                            }
                                        }
                                        else
                                        {
                                            // String-typed reads go into the separate
                                            // VARIABLE_GET_STRING_DATA definition as STRING256,
                                            // with their own tag sequence and index map;
                                            // TestScript requests this definition only when
                                            // currentStringVarTag is above zero.
                                            if (!SimVarCache.SimulatorVariablesByName.ContainsKey(varStr))
                                            {
                                                if (FlightSimVariableList.Instance.IsSimVariable(scriptVal) || MsfsHTMLEvents.Instance.IsVariable(scriptVal))
                                                {
                                                    profile.StartupLog("SH GetStrVar: " + scriptVal + ", " + varType + " - " + (sendIdCounter++));
                                                    Sim.AddToDataDefinition(DEFINITIONS.VARIABLE_GET_STRING_DATA, scriptVal, null, SIMCONNECT_DATATYPE.STRING256, 0.0f, currentStringVarTag);
                                                    LVarValue varVal = new LVarValue("");
                                                    varVal.varStr = varStr;
                                                    SimVarCache.SimulatorVariablesByName.Add(varStr, varVal);
                                                    SimulatorStringVariablesByIndex.Add(currentStringVarTag, varVal);
                                                    currentStringVarTag++;
                                                    skip = true;
                                                    update = true;
                                                }
                                                else
                                                {
                                                    if (!SimVarCache.ScriptVariableErrorList.Contains(varStr))
                                                    {
                                                        profile.StartupLog("SH GetVar: " + scriptVal + ", " + varType + " - rejected");
                                                        SimVarCache.ScriptVariableErrorList.Add(varStr);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                skip = true;
                                            }
                                        }
                                    }
                                }
                                else if (varHeader.Equals("(DREF:"))
                                {
                                    // "(DREF:" is six characters, so the name starts at index 6;
                                    // without a unit the trailing ")" is still on the name and is
                                    // cut off, and the unit stays "Number".
                                    scriptVal = varTab[0].Substring(6).Trim();
                                    string varType = "Number";
                                    if (varTab.Length > 1)
                                    {
                                        varType = varTab[1].Substring(0, varTab[1].Length - 1).Trim();
                                    }
                                    else
                                    {
                                        scriptVal = scriptVal.Substring(0, scriptVal.Length - 1);
                                    }
                                    // No cache entry is made here: each DREF occurrence found adds
                                    // a STRING256 datum under the next tag and issues a
                                    // per-visual-frame PROCESS_SCRIPTS request on the user object.
                                    Sim.AddToDataDefinition(DEFINITIONS.VARIABLE_GET_DATA, scriptVal, varType, SIMCONNECT_DATATYPE.STRING256, 0.0f, currentVarTag);
                                    Sim.RequestDataOnSimObject(DATA_REQUESTS.PROCESS_SCRIPTS, DEFINITIONS.VARIABLE_GET_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                                    currentVarTag++;
                                    skip = true;
                                }
                                else if (varHeader.Equals("(IE:"))
                                {
                                    // Input events get a numeric local slot for their value plus
                                    // one entry in InputEventsToQuery, both deduplicated by the
                                    // full reference text.
                                    if (!SimVarCache.LocalVariables.ContainsKey(varStr))
                                    {
                                        LVarValue localVar = new LVarValue(0.0);
                                        SimVarCache.LocalVariables.Add(varStr, localVar);
                                    }
                                    if (!InputEventsToQuery.Contains(varStr))
                                    {
                                        InputEventsToQuery.Add(varStr);
                                    }
                                    skip = true;
                                }

                                // Everything not yet claimed (B:, SIMVAL:, plain L:, unknown or
                                // malformed A/P/E references and other headers) becomes a local
                                // variable; S: is excluded because it names a script rather than a
                                // value.
                                if (!skip && !varHeader.Equals("(S:"))
                                {
                                    if (!SimVarCache.LocalVariables.ContainsKey(varStr))
                                    {
                                        // The ", String" suffix decides whether the slot starts as
                                        // an empty string or as 0.0.
                                        if (varStr.Contains(", String"))
                                        {
                                            SimVarCache.LocalVariables.Add(varStr, new LVarValue(""));
                                        }
                                        else
                                        {
                                            SimVarCache.LocalVariables.Add(varStr, new LVarValue(0.0));
                                            if (varHeader.Equals("(B:"))
                                            {
                                                // All B-var reads share one string local variable
                                                // listing them with "|" separators, e.g.
                                                // "(B:A)|(B:B)|"; the Contains check keeps each
                                                // reference to one entry.
                                                if (!SimVarCache.LocalVariables.TryGetValue("(L:AAO_BVARS_GET, String)", out LVarValue bGetVar))
                                                {
                                                    bGetVar = new LVarValue("");
                                                    SimVarCache.LocalVariables.Add("(L:AAO_BVARS_GET, String)", bGetVar);
                                                }
                                                if (!bGetVar.strVal.Contains(varStr))
                                                {
                                                    bGetVar.strVal += varStr + "|";
                                                }
                                                update = true;
                                            }
                                            else if (varHeader.Equals("(SIMVAL:"))
                                            {
                                                // SIMVAL references are always offered to
                                                // lVarGetComm; only when AddVar returns true is the
                                                // reference also queued as a script call and
                                                // WriteLVarsGet called.
                                                SimVar var = new SimVar();
                                                var.var = varStr;
                                                if (lVarGetComm.AddVar(var))
                                                {
                                                    ScriptCall scriptCall = new ScriptCall(varStr);
                                                    _scriptFiFo.Enqueue(scriptCall);
                                                    update = true;
                                                    WriteLVarsGet();
                                                }
                                            }
                                            else if (varStr.Contains(",") && !varStr.Contains("FPL_WP"))
                                            {
                                                // Other references with a comma follow the same path
                                                // unless they contain "FPL_WP"; comma-less ones only
                                                // get the local slot.
                                                SimVar var = new SimVar();
                                                var.var = varStr;
                                                if (lVarGetComm.AddVar(var))
                                                {
                                                    ScriptCall scriptCall = new ScriptCall(varStr);
                                                    _scriptFiFo.Enqueue(scriptCall);
                                                    update = true;
                                                    WriteLVarsGet();
                                                }
                                            }
                                        }
                                        profile.StartupLog("SH GetLVar: " + varStr + " - " + SimVarCache.LocalVariables.Count + ", " + lVarGetComm.lvars?.Count);
                                    }
                                }
                                else if (varHeader.Equals("(S:"))
                                {
                                    // A script reference names another profile script: "(S:Foo,
                                    // String)" has length 15, and Substring(3, 3) yields "Foo" by
                                    // dropping "(S:" and ", String)", twelve characters in total.
                                    if (varStr.Contains(", String"))
                                    {
                                        var scriptName = varStr.Substring(3, varStr.Length - 12);
                                        var script = profile.GetScript(scriptName);
                                        if (script != null)
                                        {
                                            GetRemoteScriptStringValue(script.script);
                                        }
                                    }
                                    else
                                    {
                                        // Without a type only "(S:" and the closing ")" are
                                        // dropped, so "(S:Foo)" yields "Foo"; a name GetScript
                                        // does not find is ignored.
                                        var scriptName = varStr.Substring(3, varStr.Length - 4);
                                        var script = profile.GetScript(scriptName);
                                        if (script != null)
                                        {
                                            GetRemoteScriptDoubleValue(script.script);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            profile.StartupLog("SH GetLVar: Empty variable: " + varStr);
                        }
                        // Searching on from the closing bracket moves past the reference just
                        // handled, and the loop ends once no header follows.
                        varPos = scriptStr.IndexOf(varHeader, closingPos);
                    }
                }
            }
            catch
            {
            }
            return update;
        }

        /// <summary>
        /// Registers write references of one header kind, e.g. "(&gt;A:" or "(&gt;K:", found in
        /// scriptStr, and returns true when a SimConnect set definition was added. As in
        /// AddGetVariable, an exception ends the scan silently.
        /// </summary>
        bool AddSetVariable(string scriptStr, string varHeaderFar)
        {
            bool update = false;
            // varHeader may be rewritten within one pass for ">>" headers, while varHeaderFar
            // keeps the caller's value for the next search.
            string varHeader = varHeaderFar;
            try
            {
                if (scriptStr != null)
                {
                    int varPos = scriptStr.IndexOf(varHeader);
                    while (varPos >= 0)
                    {
                        int closingPos = GetClosingBracketPos(scriptStr, varPos);
                        string varStr = scriptStr.Substring(varPos, closingPos - varPos + 1);

                        if (!varStr.Contains("@"))
                        {
                            // A ">>" header marks a write that is also read: "(>>L:X)" is first
                            // passed to AddGetVariable as "(L:X)" with header "(L:", then handled
                            // here as "(>L:X)".
                            if (varHeader.Contains(">>"))
                            {
                                var getVar = varStr.Replace(">>", "");
                                AddGetVariable(getVar, varHeader.Replace(">>", ""));
                                // varHeader keeps this single-">" value for the rest of this pass,
                                // and is restored before the IndexOf that finds the next reference.
                                varHeader = varHeader.Replace(">>", ">");
                                varStr = varStr.Replace(">>", ">");
                            }

                            if (varHeader.Equals("(>L:") || varHeader.Equals("(>C:") || varHeader.Equals("(>Z:"))
                            {
                                if (varStr.Contains(", String"))
                                {
                                    // Stripping ">" turns "(>L:X, String)" into "(L:X, String)",
                                    // the same LocalVariables key a read of that variable uses.
                                    varStr = varStr.Replace(">", "").Trim();
                                    if (!SimVarCache.LocalVariables.ContainsKey(varStr))
                                    {
                                        SimVarCache.LocalVariables.Add(varStr, new LVarValue(""));
                                        profile.StartupLog("SH >SetLVar: " + varStr + " - " + SimVarCache.LocalVariables.Count);
                                    }
                                }
                                else if (varHeader.Equals("(>L:") && LvarsInSimconnect)
                                {
                                    string[] varTab = varStr.Split(',');
                                    if (varTab.Length == 2)
                                    {
                                        if (!scriptVariableSetList.ContainsKey(varStr))
                                        {
                                            // Only "(>" is dropped, so "(>L:MyVar, Number)" gives
                                            // "L:MyVar", the prefixed form used on the read side
                                            // as well.
                                            string scriptVar = varTab[0].Substring(2).Trim();
                                            string varType = varTab[1].Substring(0, varTab[1].Length - 1).Trim();
                                            profile.StartupLog("SH >SetVar: (" + scriptVar + ", " + varType + ") - " + (sendIdCounter++));
                                            // Each set variable gets its own definition id from
                                            // currentDef holding one FLOAT64 datum registered as
                                            // varValueStruct; scriptVariableSetList maps the
                                            // reference text to that id, and currentDef advances
                                            // only here and in the A/P/E branch.
                                            Sim.AddToDataDefinition(currentDef, scriptVar, varType, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                                            Sim.RegisterDataDefineStruct<varValueStruct>(currentDef);
                                            scriptVariableSetList.Add(varStr, currentDef++);
                                            update = true;
                                        }
                                    }
                                    else if (varTab.Length == 1)
                                    {
                                        // A unit-less L write stays a numeric local under its
                                        // ">"-free key.
                                        varStr = varStr.Replace(">", "").Trim();
                                        if (!SimVarCache.LocalVariables.ContainsKey(varStr))
                                        {
                                            SimVarCache.LocalVariables.Add(varStr, new LVarValue(0.0));
                                            profile.StartupLog("SH >SetLVar: " + varStr + " - " + SimVarCache.LocalVariables.Count);
                                        }
                                    }
                                }
                                else
                                {
                                    // C: and Z: writes, and L: writes when LvarsInSimconnect is
                                    // off, are stored as numeric locals under the ">"-free key,
                                    // shared with reads of the same name.
                                    varStr = varStr.Replace(">", "").Trim();
                                    if (!SimVarCache.LocalVariables.ContainsKey(varStr))
                                    {
                                        SimVarCache.LocalVariables.Add(varStr, new LVarValue(0.0));
                                        profile.StartupLog("SH >SetLVar: " + varStr + " - " + SimVarCache.LocalVariables.Count);
                                    }
                                }
                            }
                            else if (!varHeader.Equals("(>DREF:") && !varHeader.Equals("(>CMD:") && !varHeader.Equals("(>IE:"))
                            {
                                // Key events without a comma and without "AAO_" in any case are
                                // bound to SimConnect client events; anything after a "|" is cut
                                // first, so "(>K:FOO|1)" becomes "(>K:FOO)".
                                if (varHeader.Equals("(>K:") && !varStr.Contains(",") && !varStr.ToUpper().Contains("AAO_"))
                                {
                                    int sepPos = varStr.IndexOf("|");
                                    if (sepPos > 0)
                                    {
                                        varStr = varStr.Substring(0, sepPos) + ")";
                                    }
                                    // "(>K:" and ")" are removed: "(>K:AP_MASTER)" has length 14
                                    // and Substring(4, 9) gives "AP_MASTER"; if a ":" remains, two
                                    // more leading characters go, so "(>K:2:FOO)" gives "FOO".
                                    string keyStr = varStr.Substring(4, varStr.Length - 5).Trim();
                                    if (keyStr.Contains(":"))
                                    {
                                        keyStr = varStr.Substring(6, varStr.Length - 7).Trim();
                                    }
                                    // Names that are profile scripts, names already bound and
                                    // names containing "-" are not bound.
                                    if (!profile.IsScript(keyStr))
                                    {
                                        if (!scriptKeyEventsList.ContainsKey(keyStr))
                                        {
                                            if (!keyStr.Contains("-"))
                                            {
                                                profile.StartupLog("SH >SetEvt: " + varHeader + keyStr + ") - " + (sendIdCounter++));
                                                // When BindEvent returns the id passed in, that
                                                // event is added to EVENT_GROUP; any other returned
                                                // id is stored without it. currentEvent advances in
                                                // both cases, and scriptKeyEventsList maps the key
                                                // name to the returned id.
                                                EVENTS prevEvent = EventAssignmentCache.Instance.BindEvent(Sim.Connect, keyStr, currentEvent);
                                                if (prevEvent == currentEvent)
                                                {
                                                    Sim.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENT_GROUP, prevEvent, false);
                                                }
                                                currentEvent = currentEvent + 1;
                                                scriptKeyEventsList.Add(keyStr, prevEvent);
                                            }
                                        }
                                    }
                                }

                                // "(>A:" is four characters, so "(>A:X, Feet)" gives scriptVar
                                // "X"; after a ">>" pass varStr has a single ">", so "(>>A:X,
                                // Feet)" and "(>A:X, Feet)" share one definition.
                                if (varHeader.Equals("(>A:") || varHeader.Equals("(>P:") || varHeader.Equals("(>E:"))
                                {
                                    string[] varTab = varStr.Split(',');
                                    if (varTab.Length == 2)
                                    {
                                        if (!scriptVariableSetList.ContainsKey(varStr))
                                        {
                                            string scriptVar = varTab[0].Substring(4).Trim();
                                            if (FlightSimVariableList.Instance.IsSimVariable(scriptVar) || MsfsHTMLEvents.Instance.IsVariable(scriptVar))
                                            {
                                                string varType = varTab[1].Substring(0, varTab[1].Length - 1).Trim();
                                                // String-typed writes are neither defined nor logged
                                                // as rejected, and update stays false for them.
                                                if (!varType.ToLower().Contains("string"))
                                                {
                                                    profile.StartupLog("SH >SetVar: " + varHeader + scriptVar + ", " + varType + ") - " + (sendIdCounter++));
                                                    Sim.AddToDataDefinition(currentDef, scriptVar, varType, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                                                    Sim.RegisterDataDefineStruct<varValueStruct>(currentDef);
                                                    scriptVariableSetList.Add(varStr, currentDef++);
                                                    update = true;
                                                }
                                            }
                                            else
                                            {
                                                // An unknown name is logged once per reference text
                                                // and gets no definition.
                                                if (!SimVarCache.ScriptVariableErrorList.Contains(varStr))
                                                {
                                                    profile.StartupLog("SH SetVar: " + scriptVar + " - rejected");
                                                    SimVarCache.ScriptVariableErrorList.Add(varStr);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Restores the caller's header after a ">>" pass, so the next search looks
                        // for the original text such as "(>>L:".
                        varHeader = varHeaderFar;
                        // Searching from the closing bracket moves past the reference just
                        // handled.
                        varPos = scriptStr.IndexOf(varHeader, closingPos);
                    }
                }
            }
            catch
            {
            }
            return update;
        }

        /// <summary>
        /// Runs a script once for testing after ParseVariables has registered its variables, and
        /// does nothing when Sim or rpnCode is null. On .NET Framework this attribute lets the
        /// catch below also take corrupted-state exceptions such as access violations.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void TestScript(string rpnCode)
        {
            if (Sim != null && rpnCode != null)
            {
                try
                {
                    ParseVariables(rpnCode);
                    if (offlineMode)
                    {
                        try
                        {
                            // Clipboard errors are swallowed separately so the debug script call
                            // is still queued.
                            InternalClipboard.Clear();
                            InternalClipboard.SetText("RPNDBG");
                        }
                        catch
                        { 
                        }
                        ScriptCall scriptCall = new ScriptCall(rpnCode);
                        // The debug flag marks this queued call as a test run, unlike the plain
                        // calls queued while registering get variables.
                        scriptCall.debug = true;
                        _scriptFiFo.Enqueue(scriptCall);
                    }
                    else
                    {
                        // The string definition is requested once, and only if at least one string
                        // read was registered, before the numeric requests are sent.
                        if (currentStringVarTag > 0)
                        {
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.READ_STRING_VARIABLES, DEFINITIONS.VARIABLE_GET_STRING_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                        }
                        // The script is added to testScripts before the one-shot TEST_SCRIPT
                        // request goes out; TAGGED replies carry datum ids, the currentVarTag
                        // values that key SimulatorVariablesByIndex.
                        testScripts.Add(rpnCode);
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.TEST_SCRIPT, DEFINITIONS.VARIABLE_GET_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                        // A second one-shot request on the same definition follows under
                        // PROCESS_SCRIPTS; any failure in parsing or requesting is swallowed by
                        // the catch below.
                        Sim.RequestDataOnSimObject(DATA_REQUESTS.PROCESS_SCRIPTS, DEFINITIONS.VARIABLE_GET_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
