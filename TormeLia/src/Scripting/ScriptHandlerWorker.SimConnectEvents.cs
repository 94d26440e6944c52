/*
 * Handles the SimConnect callbacks for open, quit, event and exception, and the window's close,
 * connect and disconnect buttons. Received events become ScriptCall entries in _scriptFiFo.
 * Exception codes are counted in exCounter, which can raise the module's alert state or force a
 * reconnect. Disconnect runs the calls still in _finalScriptFifo before disposing Sim, then clears
 * the variable and event maps and resets the ID counters. Close stops the timers, releases players
 * and devices, disconnects if needed and removes the user environment variables.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Threading;
using HidLibrary;
using Microsoft.FlightSimulator.SimConnect;
using TormeLia;
using TormeLia.Audio;

namespace TormeLia.Scripting;

public partial class ScriptHandlerWorker : Window
{
    private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
    {
        profile.StartupLog("SH: Connected to Simulator " + data.szApplicationName +
                           " Version " + data.dwApplicationVersionMajor + "." +
                           data.dwApplicationVersionMinor + "." +
                           data.dwSimConnectBuildMajor);
        profile.StartupLog("SH: Connected to SimConnect Version " + data.dwSimConnectVersionMajor + "." +
                           data.dwSimConnectVersionMinor + " Build " + data.dwSimConnectBuildMajor + "." +
                           data.dwSimConnectBuildMinor);
        // The profile's LvarsInSimconnect setting is copied on every new connection, so a changed
        // profile takes effect after a reconnect.
        LvarsInSimconnect = profile.LvarsInSimconnect;
    }

    /// The case where the user closes the client
    private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
    {
        // Sim is cleared before Close(), so any later check of Sim != null, such as the one in
        // ButtonClose_Click, skips disposing this connection.
        Sim = null;
        Close();
    }

    private void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
    {
        // IDs from 5000 up to 7498 are listener events. For ID 5003, the value is cast to EVENTS
        // 5003, and each mapped script line is queued with dwData in front: dwData 1 and code " X
        // " give "1 X".
        if ((recEvent.uEventID >= 5000u) && (recEvent.uEventID < 7499u))
        {
            var evtListener = (EVENTS)recEvent.uEventID;
            if (mapListenerToCode.TryGetValue(evtListener, out var scriptCodeList))
                foreach (var scriptCode in scriptCodeList)
                        _scriptFiFo.Enqueue(new ScriptCall(recEvent.dwData+" "+scriptCode.Trim()));
            // Returning here keeps listener IDs out of the switch below.
            return;
        }
        switch (recEvent.uEventID)
        { 
            case 1:
                // Event 1 reports the pause state: dwData 1 means paused, and any other value
                // means running.
                if (recEvent.dwData == 1)
                    simpaused = true;
                else
                {
                    simpaused = false;
                    // When the sim resumes with ForceConnect set and a config loaded, the scripts
                    // are initialised again.
                    if (profile.ForceConnect && currentConfig != null)
                        InitScripts(currentConfig);
                }
                break;
        }
    }

    private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
    {
        // While forceError is set, the first exception 3 is absorbed and its send ID becomes the
        // baseline for "errloc". With a baseline of 100, a later send ID of 112 logs errloc 12.
        if ((data.dwException == 3) && (forceError))
        {
            forceError = false;
            forceErrorSendId = data.dwSendID;
            return;
        }

        if (data.dwException == 22) // object ID already in use: use next one
        {
            // This drops the head of createObjIdvars. It needs the list to be non-empty, or
            // RemoveAt throws ArgumentOutOfRangeException.
            createObjIdvars.RemoveAt(0);
            return;
        }
        if (data.dwException == 32) //  object is deleted: wrong index?
        {
            return;
        }

        if ((data.dwException == 25) && (currentPmdgType != 0)) // Looks like we connected to a PMDG aircraft without PMDG SDK - reset and try again
        {
            // There is no return here, so exception 25 is still counted below.
            currentPmdgType = PMDG_TYPE.NONE;
        }



        if ((data.dwException == 7) || (data.dwException == 19))
            profile.logIt("SH: Invalid Simulator Variable - check StartupLog - Ex " + data.dwException + " from send id " +
                          data.dwSendID + " errloc " + (data.dwSendID - forceErrorSendId));

        if (data.dwException == 3)
        {
            // Exception 3 is logged only when setter variables exist, and it always returns before
            // counting.
            if (scriptVariableSetList.Count > 0)
                profile.logIt("SH: unrecognized SimConnect ID - invalid event or setter variable? From send id " +
                              data.dwSendID + " errloc " + (data.dwSendID - forceErrorSendId));
            return;
        }

        // The first time a code arrives it is stored as 1, and each later one adds 1. Every 20th
        // is logged. Because the tests are equality checks, state 1 (yellow) is sent exactly at 50
        // and state 2 (red) exactly at 250.
        if (exCounter.TryGetValue(data.dwException, out var exCount))
        {
            var counting = exCount + 1;
            exCounter[data.dwException] = counting;
            if (counting % 20 == 0)
                profile.logIt("SH: Exception received: " + data.dwException + " counting " + counting);

            if (counting == 50)
            {   
                profile.logIt("SH: Exception received: " + data.dwException + " condition yellow " + counting);
                errorState = true;
                MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 1));
            }

            if (counting == 250)
            {
                profile.logIt("SH: Exception received: " + data.dwException + " condition red " + counting);
                errorState = true;
                MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 2));
            }
            // A threshold of 0 turns the restart off. With a threshold of 100, the restart first
            // fires at count 101.
            if ((counting > profile.ExceptionThreshold) && (profile.ExceptionThreshold!=0))
            {
                profile.logIt("SH: Too many exception received: restarting");
                // After a disconnect Sim is null, so the connect handler starts the connection
                // timer instead of toggling off.
                ButtonDisconnect_Click(null, null);
                ButtonConnect_Click(null, null);
            }
        }
        else
            exCounter.Add(data.dwException, 1);
    }

    /// Event handler for when the close button is clicked
    private void ButtonClose_Click(object sender, RoutedEventArgs e)
    {
         // The timers stop first so no new scripts fire while resources are released.
         voiceRecTimer.Stop();
         autoscriptTimer.Stop();
         ClearScripts();
         CloseHttpClient();
         ClearMediaPlayers();
         ClearHidDevices();
        if (Sim != null)
            ButtonDisconnect_Click(null, null);
        // A null sender tears everything down without closing the window.
        if (sender != null) Close();
        foreach (var evar in environmentVariables)
        {
            try {
                  // Setting each variable to null at User scope deletes it. Failures are ignored
                  // so the remaining variables are still removed.
                  Environment.SetEnvironmentVariable(evar, null, EnvironmentVariableTarget.User);
            }
            catch {
            }
        }
    }

    /// <summary>
    /// Clear all media players
    /// </summary>
    private void ClearMediaPlayers()
    {
        foreach (var p in mediaPlayerTasks.Values)
        {
            try
            {
                // Each task is cancelled on its own and any error is written to the console, so
                // one failure doesn't stop the rest. The dictionary is cleared afterwards either
                // way.
                p.Cancel();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message+e.StackTrace);
            }
        }
        mediaPlayerTasks.Clear();
        foreach (var s in signalStack.Values)
        {
            try
            {
                s.Cancel();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }

        signalStack.Clear();
    }

    /// <summary>
    /// Clear all HID Sockets
    /// </summary>
    private void ClearHidDevices()
    {
        foreach (var d in hidDevices.Values)
        {
            try
            {
                // The device is closed before it is disposed. A failing device is logged and
                // skipped, and hidDevices is still cleared.
                d.CloseDevice();
                d.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + e.StackTrace);
            }
        }

        hidDevices.Clear();
    }

    /// Event handler for when the connect button is clicked
    private void ButtonConnect_Click(object sender, RoutedEventArgs e)
    {
        // Connect to the sim if there is not a sim connection already made
        if (Sim == null)
        {
            connectionTimer.Start();
            // Calling the tick directly makes the first attempt at once instead of after one timer
            // interval.
            connectionTimer_Tick(null, null);
        }
        else
        {
            // Otherwise if there was a connection already there, disconnect
            connectionTimer.Stop();
            // The button acts as a toggle: pressing it while connected disconnects.
            ButtonDisconnect_Click(null, null);
        }
    }

    /// Event handler for when the disconnect button is clicked
    private void ButtonDisconnect_Click(object sender, RoutedEventArgs e)
    {
        connectionTimer.Stop();
        autoscriptTimer.Stop();
        // If there is a connection, disconnect
        if (Sim != null)
        {
            try
            {
                // Pending final calls run before Sim is disposed. Each call reloads its code from
                // the profile by scriptId, and a failing call is skipped so the rest still run.
                while (_finalScriptFifo.TryDequeue(out var scriptCall))
                {
                    try
                    {
                        scriptCall.scriptCode = profile.GetScriptCode(scriptCall.scriptId);
                        ProcessScript(scriptCall);
                    }
                    catch
                    {
                    }
                }
                ClearWriteStructures();
                Sim.Dispose();
            }
            catch
            {
            }
            // Sim is set to null even when the drain or Dispose throws.
            Sim = null;
        }
        EventAssignmentCache.Instance.ClearCache();
        // The queue is drained by dequeuing every entry, and the drained calls are discarded
        // without running.
        while (_scriptFiFo.TryDequeue(out var scriptCall1))
        {
            // clear the script fifo            
        }
        SimVarCache.SimulatorVariablesByName.Clear(); // clear cache of simvar names
        SimulatorVariablesByIndex.Clear();
        SimulatorStringVariablesByIndex.Clear();
        scriptVariableSetList.Clear();
        scriptKeyEventsList.Clear();
        SimVarCache.ScriptVariableErrorList.Clear();
        checkedScripts.Clear();
        pausedScripts.Clear();
        mapEvtToListener.Clear();
        mapListenerToCode.Clear();
        // The counters go back to their base values so the next connection assigns definition,
        // event and tag IDs from the start. This matches the maps cleared above.
        currentDef = DEFINITIONS.ASSIGNED_VARIABLE_BASE;
        currentEvent = EVENTS.ASSIGNED_EVENT_BASE; 
        currentEventListener = EVENTS.LISTEN_TO_EVENT_BASE; 
        currentVarTag = 0;
        currentStringVarTag = 0;
        CloseTTS();
    }
}
