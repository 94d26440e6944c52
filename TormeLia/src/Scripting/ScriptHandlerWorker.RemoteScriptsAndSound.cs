/*
 * Runs the per-script state machine for automatic scripts, the remote entry points that queue or
 * run script text, the reset of all script state, and the text-to-speech and sound-player helpers.
 * On its first call for an AutoScript, ProcessAutoScript records a start time and, for certain
 * script-id markers, sets up SimConnect client data areas. Later calls enqueue the script on
 * _scriptFiFo or _finalScriptFifo, depending on its type and delay. Remote callers either send
 * text to _parseScriptFiFo or _prepareScriptFiFo until checkedScripts holds it, or run it
 * synchronously through ProcessScript. ClearScripts first runs the queued final scripts, then
 * clears caches, SimConnect definitions and speech engines.
 */
using TormeLia.Aerosoft;
using TormeLia.Audio;
using TormeLia.LeonardoSH;
using TormeLia.PMDG;
using TormeLia.WebAPI.JSON;
using Microsoft.FlightSimulator.SimConnect;
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Speech.Synthesis;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TormeLia.Scripting
{
    public partial class ScriptHandlerWorker : Window
    {
        /// <summary>
        /// All progress is kept on the AutoScript itself (loaded, startedAt, executed). Calling
        /// again with the same object is what moves a script from setup to delayed or looping
        /// execution.
        /// </summary>
        private void ProcessAutoScript(AutoScript ascr)
        {
            if (!ascr.loaded)                                               // Handler to Initiate Script
            {
                // startedAt is the reference point for the first delay of both LOOP and ONCE
                // scripts. For example, with delayMilliseconds 500 loaded at time t, the first
                // enqueue happens on the first call at or after t+500 ms.
                ascr.startedAt = DateTime.Now;
                ascr.loaded = true;

                // These are independent if blocks, not else-if. An id that matches several markers
                // runs every matching setup block in order.
                if (ascr.scriptId.Contains("PMDG_737MSFS_Data"))              //Special Client Init for PMDG 737
                {
                    currentPmdgType = PMDG_TYPE.B737MSFS;
                    // Clearing before adding keeps the definition at one entry if this block runs
                    // again for the same definition.
                    Sim.ClearClientDataDefinition(DEFINITIONS.PMDG_DATA_DEFINITION);
                    Sim.MapClientDataNameToID(Pmdg737MSFSEventList.PMDG_DATA_NAME, CLIENT_DATA_AREAS.PMDG_DATA_ID);              // Client Data Area
                  
                    pmdgStruct = new Pmdg737MSFSEventList.PMDG_Datastruct();
                    // The definition covers the struct as one block of exactly Marshal.SizeOf
                    // bytes at offset 0. Every field is read at the position given by the managed
                    // struct layout.
                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Pmdg737MSFSEventList.PMDG_Datastruct)));
                    // The arguments are offset 0, the block size, epsilon 0 and datum id 0, giving
                    // a single datum that spans the whole area.
                    Sim.AddToClientDataDefinition(DEFINITIONS.PMDG_DATA_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<Pmdg737MSFSEventList.PMDG_Datastruct>(DEFINITIONS.PMDG_DATA_DEFINITION);
                }
                if (ascr.scriptId.Contains("PMDG_737MSFS_CDU"))              //Special Client Init for PMDG 737
                {
                    currentPmdgType = PMDG_TYPE.B737MSFS;
                    Sim.ClearClientDataDefinition(DEFINITIONS.PMDG_CDU_DEFINITION);
                    Sim.MapClientDataNameToID(Pmdg737MSFSEventList.PMDG_CDU_0_NAME,CLIENT_DATA_AREAS.PMDG_CDU_0_ID);
                    Sim.MapClientDataNameToID(Pmdg737MSFSEventList.PMDG_CDU_1_NAME, CLIENT_DATA_AREAS.PMDG_CDU_1_ID);

                    // Both screen areas share one definition because they use the same screen
                    // struct.
                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Pmdg737MSFSEventList.PMDG_CDU_Screen)));
                    Sim.AddToClientDataDefinition(DEFINITIONS.PMDG_CDU_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<Pmdg737MSFSEventList.PMDG_CDU_Screen>(DEFINITIONS.PMDG_CDU_DEFINITION);

                    // The ONCE requests deliver the current screens immediately. The
                    // ON_SET/CHANGED subscriptions below then send data only when a screen
                    // changes, so without these first reads nothing would arrive until the first
                    // change.
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_0_ID, DATA_REQUESTS.READ_PMDG_CDU_0, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_1_ID, DATA_REQUESTS.READ_PMDG_CDU_1, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_0_ID, DATA_REQUESTS.READ_PMDG_CDU_0, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_1_ID, DATA_REQUESTS.READ_PMDG_CDU_1, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                }
                if (ascr.scriptId.Contains("PMDG_777_Data"))              //Special Client Init for PMDG 777
                {
                    currentPmdgType = PMDG_TYPE.B777MSFS;
                    Sim.ClearClientDataDefinition(DEFINITIONS.PMDG_DATA_DEFINITION);
                    // The area name is mapped to the same PMDG_DATA_ID that the other data block
                    // uses, so the loop refresh further down works for either aircraft type
                    // without checking which one is set.
                    Sim.MapClientDataNameToID(Pmdg777MSFSEventList.PMDG_DATA_NAME, CLIENT_DATA_AREAS.PMDG_DATA_ID);


                    pmdgStruct = new Pmdg777MSFSEventList.PMDG_Datastruct();
                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Pmdg777MSFSEventList.PMDG_Datastruct)));
                    Sim.AddToClientDataDefinition(DEFINITIONS.PMDG_DATA_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<Pmdg777MSFSEventList.PMDG_Datastruct>(DEFINITIONS.PMDG_DATA_DEFINITION);
                }
                if (ascr.scriptId.Contains("PMDG_777_CDU"))              //Special Client Init for PMDG 777
                {
                    currentPmdgType = PMDG_TYPE.B777MSFS;
                    Sim.ClearClientDataDefinition(DEFINITIONS.PMDG_CDU_DEFINITION);
                    Sim.MapClientDataNameToID(Pmdg777MSFSEventList.PMDG_CDU_0_NAME, CLIENT_DATA_AREAS.PMDG_CDU_0_ID);
                    Sim.MapClientDataNameToID(Pmdg777MSFSEventList.PMDG_CDU_1_NAME, CLIENT_DATA_AREAS.PMDG_CDU_1_ID);
                    // This variant maps and subscribes three screen areas instead of two, all
                    // through the one shared screen definition.
                    Sim.MapClientDataNameToID(Pmdg777MSFSEventList.PMDG_CDU_2_NAME, CLIENT_DATA_AREAS.PMDG_CDU_2_ID);

                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(Pmdg777MSFSEventList.PMDG_CDU_Screen)));
                    Sim.AddToClientDataDefinition(DEFINITIONS.PMDG_CDU_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<Pmdg777MSFSEventList.PMDG_CDU_Screen>(DEFINITIONS.PMDG_CDU_DEFINITION);

                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_0_ID, DATA_REQUESTS.READ_PMDG_CDU_0, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_1_ID, DATA_REQUESTS.READ_PMDG_CDU_1, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_2_ID, DATA_REQUESTS.READ_PMDG_CDU_2, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_0_ID, DATA_REQUESTS.READ_PMDG_CDU_0, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_1_ID, DATA_REQUESTS.READ_PMDG_CDU_1, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_CDU_2_ID, DATA_REQUESTS.READ_PMDG_CDU_2, DEFINITIONS.PMDG_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                }

                //Special Client Init for Aerosoft Vclass CRJ
                if (ascr.scriptId.EndsWith("ASCRJ_CDU"))
                {
                    Sim.ClearClientDataDefinition(DEFINITIONS.ASCRJ_CDU_DEFINITION);
                    // The client data area names are given as literal strings here, not as
                    // constants from an event list class.
                    Sim.MapClientDataNameToID("ASCRJ CDU1 Data", CLIENT_DATA_AREAS.ASCRJ_CDU_0_ID);
                    Sim.MapClientDataNameToID("ASCRJ CDU2 Data", CLIENT_DATA_AREAS.ASCRJ_CDU_1_ID);

                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(AsCrjMSFSEventList.cduDataStruct)));
                    Sim.AddToClientDataDefinition(DEFINITIONS.ASCRJ_CDU_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<AsCrjMSFSEventList.cduDataStruct>(DEFINITIONS.ASCRJ_CDU_DEFINITION);

                    Sim.RequestClientData(CLIENT_DATA_AREAS.ASCRJ_CDU_0_ID, DATA_REQUESTS.READ_ASCRJ_CDU_0, DEFINITIONS.ASCRJ_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.ASCRJ_CDU_1_ID, DATA_REQUESTS.READ_ASCRJ_CDU_1, DEFINITIONS.ASCRJ_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.ASCRJ_CDU_0_ID, DATA_REQUESTS.READ_ASCRJ_CDU_0, DEFINITIONS.ASCRJ_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.ASCRJ_CDU_1_ID, DATA_REQUESTS.READ_ASCRJ_CDU_1, DEFINITIONS.ASCRJ_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                }
                //Special Client Init for Leonardo SH MD-11
                if (ascr.scriptId.EndsWith("LSHMD_CDU"))
                {
                    Sim.ClearClientDataDefinition(DEFINITIONS.LSHMD_CDU_DEFINITION);
                    Sim.MapClientDataNameToID("MaddogX CDU1 Data Atrb", CLIENT_DATA_AREAS.LSHMD_CDU_0_ID);
                    Sim.MapClientDataNameToID("MaddogX CDU2 Data Atrb", CLIENT_DATA_AREAS.LSHMD_CDU_1_ID);

                    uint datStructSize = Convert.ToUInt32(Marshal.SizeOf(typeof(LshMDMSFSEventList.cduDataStruct)));
                    Sim.AddToClientDataDefinition(DEFINITIONS.LSHMD_CDU_DEFINITION, 0, datStructSize, 0.0f, 0);
                    RegisterClientDataDefineStruct<LshMDMSFSEventList.cduDataStruct>(DEFINITIONS.LSHMD_CDU_DEFINITION);

                    // Same pattern as above: one immediate read per area, then change-only updates
                    // on the same request ids.
                    Sim.RequestClientData(CLIENT_DATA_AREAS.LSHMD_CDU_0_ID, DATA_REQUESTS.READ_LSHMD_CDU_0, DEFINITIONS.LSHMD_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.LSHMD_CDU_1_ID, DATA_REQUESTS.READ_LSHMD_CDU_1, DEFINITIONS.LSHMD_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.LSHMD_CDU_0_ID, DATA_REQUESTS.READ_LSHMD_CDU_0, DEFINITIONS.LSHMD_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    Sim.RequestClientData(CLIENT_DATA_AREAS.LSHMD_CDU_1_ID, DATA_REQUESTS.READ_LSHMD_CDU_1, DEFINITIONS.LSHMD_CDU_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ON_SET, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                }
            }


            // The loop period restarts from the call that fires, not from the previous deadline.
            // With delay 1000 ms and calls every 300 ms, runs happen at 1200, 2400, 3600 ms after
            // load.
            if (ascr.type == AUTOSCRIPT_TYPE.LOOP)          //Handle Loop Scripts
            {
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - ascr.startedAt.Ticks);
                if (elapsed.TotalMilliseconds >= ascr.delayMilliseconds)
                {
                    ascr.startedAt = DateTime.Now;
                    // Data loop scripts for a configured aircraft type never run script code. Each
                    // period they only request one fresh copy of the data area and return. While
                    // currentPmdgType is still NONE, such an id falls through and is queued like
                    // any other loop script.
                    if (currentPmdgType != PMDG_TYPE.NONE && ascr.scriptId.Contains("PMDG_") && ascr.scriptId.EndsWith("_Data"))
                    {
                        Sim.RequestClientData(CLIENT_DATA_AREAS.PMDG_DATA_ID, DATA_REQUESTS.READ_PMDG_DATA, DEFINITIONS.PMDG_DATA_DEFINITION, SIMCONNECT_CLIENT_DATA_PERIOD.ONCE, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);       //Auto refresh Data-Struct on loop run - PMDG Aircraft only
                        return;
                    }
                    // Screen loop scripts are not queued while an aircraft type is set. Their
                    // updates arrive through the CHANGED subscriptions made at setup.
                    if (ascr.scriptId.Contains("PMDG_") && currentPmdgType != PMDG_TYPE.NONE && ascr.scriptId.EndsWith("_CDU"))
                        return;

                    // The first argument fills the slot that ExecuteRemoteScript uses for
                    // scriptVarValue, so auto scripts run with the value 1.
                    _scriptFiFo.Enqueue(new ScriptCall(1, ascr.scriptId, true));                                                // Queue Script
         
                }
            }
            else if (ascr.type == AUTOSCRIPT_TYPE.ONCE)          //Handle Startup Scripts
            {
                // The executed flag limits ONCE scripts to a single enqueue per AutoScript object,
                // once the delay since startedAt has passed.
                if (!ascr.executed)
                {
                    TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - ascr.startedAt.Ticks);
                    if (elapsed.TotalMilliseconds >= ascr.delayMilliseconds)
                    {
                        ascr.executed = true;
                        _scriptFiFo.Enqueue(new ScriptCall(1, ascr.scriptId));                                                 // Queue Script
                    }
                }

            }
            else if (ascr.type == AUTOSCRIPT_TYPE.FINALLY)          //Handle "FINALLY" Scripts
            {
                // FINALLY scripts ignore delayMilliseconds and are queued on the first call.
                // ClearScripts later drains _finalScriptFifo and runs them.
                if (!ascr.executed)
                {
                    ascr.executed = true;
                    _finalScriptFifo.Enqueue(new ScriptCall(1, ascr.scriptId));                                                 // Queue Script
                }

            }
        }

        // ===================================================================================================================================================
        // Funktionen für den Scriptparser



        public bool Processing
        {
            get
            {
                // Processing simply reports whether a SimConnect instance exists. Every remote
                // entry point below uses it, or Sim directly, as its gate.
                return (Sim != null);
            }
        }

        /// <summary>
        /// Text already in checkedScripts, or any text while Sim is null, is ignored. The method
        /// returns false on every path, so callers cannot tell from it whether anything was queued.
        /// </summary>
        public bool InitRemoteScriptCode(string scriptString)                  //Pre-Parse Remote Scripts from Web-API or other SURGE Applications
        {
            if (Sim != null && !checkedScripts.Contains(scriptString))
                _parseScriptFiFo.Enqueue(scriptString);
            return false;
        }
        /// <summary>
        /// An unknown scriptid, or a null Sim, does nothing. A script that was already parsed is
        /// still recorded on currentConfig when one exists.
        /// </summary>
        public void InitRemoteScript(string scriptid)                  //Pre-Parse Remote Scripts from Web-API or other SURGE Applications
        {
            var script = profile.GetScript(scriptid);

            if (Sim != null && script != null)
            {
                if (!checkedScripts.Contains(script.script))
                    _parseScriptFiFo.Enqueue(script.script);
                if (currentConfig != null)
                    currentConfig.AddRemoteScript(scriptid);
            }
        }

        //------------------------------------

        //Executes Pre-Defined Script Code
        public void ExecuteRemoteScriptCode(string scriptString)              //Execute Remote-Only-Aircraft Scripts from Masterless-Connect  (executes Code from Text-String, ScriptVar-Value set to Zero)
        {
            // The call returns at once. The text is only queued for preparation and runs later on
            // the worker's side.
            if (Processing)
                _prepareScriptFiFo.Enqueue(new ScriptCall(scriptString));
        }

        public void ExecuteRemoteScriptCodeBlocking(string scriptString)              //Execute Remote-Only-Aircraft Scripts from Masterless-Connect  (executes Code from Text-String, ScriptVar-Value set to Zero)
        {
            // Runs ProcessScript on the caller's thread, so the caller waits until the script has
            // been processed.
            if (Processing)
                ProcessScript(new ScriptCall(scriptString));
        }

        //Executes Stored Script
        public void ExecuteRemoteScript(string scriptId, double scriptVarValue)              //Execute Remote-Only-Aircraft Scripts from Masterless-Connect (executes pre-defined Script)
        {
            // An unparsed script is queued for preparation as a ScriptCall built from the script
            // object, which carries no scriptVarValue. Only an already-checked script is queued on
            // _scriptFiFo together with the value.
            if (Processing)
            {
                var script = profile.GetScript(scriptId);
                if (script != null)
                {
                    if (!checkedScripts.Contains(script.script))
                    {
                        _prepareScriptFiFo.Enqueue(new ScriptCall(script));
                        if (currentConfig != null)
                            currentConfig.AddRemoteScript(scriptId);
                    }
                    else
                        _scriptFiFo.Enqueue(new ScriptCall(scriptVarValue, scriptId));
                }
                // In offline mode the queues are processed right away, even when the script id was
                // not found.
                if (offlineMode)
                    Offline_PROCESS_SCRIPTS();
            }
        }

        /// <summary>
        /// ParseVariables runs first so that the name can be registered before the lookups.
        /// Simulator variables are searched before local ones, so on a name clash the simulator
        /// entry is returned. Null means neither cache holds the name.
        /// </summary>
        public LVarValue InitializeVariable(string varStr)
        {
            ParseVariables(varStr);
            LVarValue simVar;
            if (SimVarCache.SimulatorVariablesByName.TryGetValue(varStr, out simVar))
            {
                simVar.varStr = varStr;
                return simVar;
            }
            if (SimVarCache.LocalVariables.TryGetValue(varStr, out simVar))
            {
                simVar.varStr = varStr;
                return simVar;
            }
            return null;
        }

        /// <summary>
        /// Local variables are checked first here, which is the reverse of InitializeVariable.
        /// </summary>
        public double GetRemoteDoubleValueBlocking(string variable)
        {
            if (Processing)
            {
                LVarValue simVar;
                if (!SimVarCache.LocalVariables.TryGetValue(variable, out simVar) && !SimVarCache.SimulatorVariablesByName.TryGetValue(variable, out simVar))
                {
                    // An unknown name is run as script code synchronously, and then the thread
                    // sleeps for a second so the value can arrive. Each unknown name therefore
                    // costs at least one second. If the value is still missing, or Processing is
                    // false, the result is 0.0, which cannot be told apart from a real zero.
                    ExecuteRemoteScriptCodeBlocking(variable);
                    Thread.Sleep(1000);
                    if (SimVarCache.LocalVariables.TryGetValue(variable, out simVar))
                        return simVar.dVal;
                    if (SimVarCache.SimulatorVariablesByName.TryGetValue(variable, out simVar))
                        return simVar.dVal;
                    return 0.0d;
                }
                return simVar.dVal;
            }
            return 0.0d;
        }

        /// <summary>
        /// The first call for new text only queues it and returns 0.0. Once the text is in
        /// checkedScripts, later calls return GetRpnDoubleResult, so callers have to poll.
        /// </summary>
        public double GetRemoteScriptDoubleValue(string scriptString)              //Get Remote Script Results as double value from Web- or other internal API call(s) with JavaScript String
        {
            if (Processing)
            {
                if (!checkedScripts.Contains(scriptString))
                {
                    _prepareScriptFiFo.Enqueue(new ScriptCall(scriptString));
                    return 0.0;
                }
                return GetRpnDoubleResult(scriptString);
            }
            return 0.0d;

        }

        /// <summary>
        /// Follows the same first-call rule as the double version, but returns an empty string
        /// until the text has been checked.
        /// </summary>
        public string GetRemoteScriptStringValue(string scriptString)              //Get Remote Script Results as string from Web- or other internal API call(s) with JavaScript String
        {
            if (Processing)
            {
                if (!checkedScripts.Contains(scriptString))
                {
                    _prepareScriptFiFo.Enqueue(new ScriptCall(scriptString));
                    return "";
                }
                return GetRpnStringResult(scriptString);
            }
            return "";

        }

        public void AddSetVar(SimVar var)             //allow to add SimVar for Profile Action
        {
            // ClearScripts replaces lVarSetComm with a new object, so variables added here do not
            // survive a clear.
            lVarSetComm.ForceAddVar(var);
        }

        public int GetVariableSusIndexOff(string varName)
        {
            // Returns -1 for every name.
            return -1;
        }




        /// <summary>
        /// Clears all variables, counters, scripts etc.
        /// Re-Initializes all variables into new object
        /// </summary>
        public void ClearScripts()
        {
            profile.StartupLog($@"SH ClearScripts");
            ScriptCall sc;
            // Final scripts are run before anything is reset so they still see the current
            // variables and definitions. Their code is fetched by id because the queued call holds
            // only the id. Each failure is swallowed so the remaining scripts still run. This
            // drain happens even when Sim is null.
            while (_finalScriptFifo.TryDequeue(out sc))
            {
                try
                {
                    sc.scriptCode = profile.GetScriptCode(sc.scriptId);
                    ProcessScript(sc);
                }
                catch { }
            }
            if (Sim != null)
            {
                profile.ResetScriptCache();
                MainWindow.Instance.ClearLocalVariables();
                autoscriptTimer.Stop();
                exCounter.Clear();
                // Each SimConnect definition is cleared only when entries were registered for it.
                if (SimulatorVariablesByIndex.Count > 0)
                    Sim.ClearDataDefinition(DEFINITIONS.VARIABLE_GET_DATA);
                if (SimulatorStringVariablesByIndex.Count > 0)
                    Sim.ClearDataDefinition(DEFINITIONS.VARIABLE_GET_STRING_DATA);
                foreach (DEFINITIONS def in scriptVariableSetList.Values)
                {
                    Sim.ClearDataDefinition(def);
                }
                if (mapEvtToListener.Count > 0)
                    Sim.ClearNotificationGroup(NOTIFICATION_GROUPS.LISTEN_TO_GROUP);

                // The definition and tag counters restart from their base values together with the
                // clearing of the index dictionaries below, so new registrations begin again from
                // the start.
                currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;           //Variable for todays definition
                currentVarTag = 0;                                          //Variable for Todays Simvar Tag
                currentStringVarTag = 0;                                          //Variable for Todays Simvar Tag

                SimVarCache.SimulatorVariablesByName.Clear();
                SimulatorVariablesByIndex.Clear();
                SimulatorStringVariablesByIndex.Clear();
                scriptVariableSetList.Clear();
                SimVarCache.ScriptVariableErrorList.Clear();

                // With checkedScripts empty, every remote script text goes through the parse or
                // prepare queues again. The Get*Value calls return their defaults on the first
                // call again.
                checkedScripts.Clear();
                oneShotScripts.Clear();
                repeatingScripts.Clear();
                pausedScripts.Clear();

                // New comm objects discard any pending variables, including those added through
                // AddSetVar.
                lVarGetComm = new LVarGetCommObject();
                lVarSetComm = new LVarCommObject();
                lVarKeys.Clear();
                currentConfig = null;

                CloseTTS();
            }
        }


        void SpeechSyn_SpeakCompleted(ISpeechSynWrapper sender, bool moreToPlay)
        {
            // Queued texts are spoken one after another from this callback. When nothing is left
            // to play, (L:AdvTtsBusy) is set to 0 so scripts can see that speech has finished.
            if (moreToPlay)
            {
                sender.SpeakNextText();

            }
            else
            {
                SimVarCache.AddOrUpdateLvar("(L:AdvTtsBusy)", 0);
            }
        }

        void SpeechSynBlock_SpeakCompleted(SpeechSynWrapper sender, bool moreToPlay)
        {

        }


        void CloseTTS()
        {
            foreach (var tts in ttsStack.Values)
            {
            
                try
                {
                    // Detaching the handler first keeps a completion raised during Dispose from
                    // reaching SpeechSyn_SpeakCompleted. Errors from one engine do not stop the
                    // others from being disposed.
                    tts.SpeakCompleted -= SpeechSyn_SpeakCompleted;
                    tts.Dispose();
                }
                catch { }
            }

            ttsStack.Clear();
        }

        private void SetSoundVolume(string soundFile, int soundvol)
        {

            try
            {
                // The inner Uri builds an absolute file URI and the outer one reparses its
                // AbsoluteUri text. This gives the same key PlaySound stores; for example, a space
                // in the file name becomes %20. A file with no player is ignored, and path errors
                // are swallowed.
                var sPath = new Uri(new Uri(Path.Combine(profile.soundPath, soundFile)).AbsoluteUri);
                NAudioPlayerWrapper m = null;
                if (mediaPlayerTasks.TryGetValue(sPath, out m))
                {
                    m.SetVolume(soundvol);
                }

            }
            catch
            {

            }

        }

        private void SetSoundBalance(string soundFile, int balancepos)
        {

            try
            {
                // The key is built the same way as in SetSoundVolume, so only players started
                // through PlaySound with this file name are found.
                var sPath = new Uri(new Uri(Path.Combine(profile.soundPath, soundFile)).AbsoluteUri);
                NAudioPlayerWrapper m = null;
                if (mediaPlayerTasks.TryGetValue(sPath, out m))
                {
                    m.SetBalance(balancepos);
                }

            }
            catch
            {

            }

        }

        private void SetRandomSoundVolume(string soundDir, int soundvol)
        {

            try
            {
                // A missing directory changes nothing. Otherwise each player whose URI text
                // contains the directory URI text is adjusted, which includes files in subfolders.
                DirectoryInfo dinfo = new DirectoryInfo(Path.Combine(profile.soundPath, soundDir));
                if (dinfo.Exists)
                {
                    var d = new Uri(new Uri(dinfo.FullName).AbsoluteUri);
                    foreach (var s in mediaPlayerTasks.Keys)
                    {
                        if (s.ToString().Contains(d.ToString()))
                        {
                            mediaPlayerTasks[s].SetVolume(soundvol);
                        }
                    }

                }

            }
            catch
            {

            }

        }

        private void SetRandomSoundBalance(string soundDir, int balancepos)
        {

            try
            {
                // Matching works as in SetRandomSoundVolume: a substring test of each player's URI
                // text against the directory URI.
                DirectoryInfo dinfo = new DirectoryInfo(Path.Combine(profile.soundPath, soundDir));
                if (dinfo.Exists)
                {
                    var d = new Uri(new Uri(dinfo.FullName).AbsoluteUri);
                    foreach (var s in mediaPlayerTasks.Keys)
                    {
                        if (s.ToString().Contains(d.ToString()))
                        {
                            mediaPlayerTasks[s].SetBalance(balancepos);
                        }
                    }

                }

            }
            catch
            {

            }

        }



        void PlaySound(string soundFile, int devicenum, int soundvol, int soundbalance, string effectCsv, int duration, bool loop)
        {

            try
            {
                // StopSound is called with the same file name before a new player is created for
                // it.
                StopSound(soundFile);

                var m = new NAudioPlayerWrapper();
                var sPath = new Uri(new Uri(Path.Combine(profile.soundPath, soundFile)).AbsoluteUri);
                // Playback is started before the player is stored under its URI key. The
                // continuation removes the entry only when the task faults. Any exception thrown
                // here is swallowed, so a failed start is silent.
                var playTask = PlayAudioAsync(sPath, devicenum, soundvol, soundbalance, effectCsv, m, duration, loop);
                mediaPlayerTasks.Add(sPath, m);
                _ = playTask.ContinueWith(t => mediaPlayerTasks.Remove(sPath), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            catch
            {

            }

        }

    }
}
