/*
 * Moves data between the simulator connection and the shared SimVarCache.LocalVariables
 * dictionary. Receive handlers store METAR text, build facility lists as delimited strings, record
 * the IDs of created objects and fill in input-event values taken in order from pending queues.
 * WriteLVarsGet serializes the watched variables to ASCII JSON and spreads them over a range of
 * client data areas, zeroing the areas it does not use. WriteLVarsSet packs pending variable
 * writes and scripts into one set area under a size budget and queues again whatever does not fit.
 * These methods use the Sim connection and fields such as lVarGetComm, lVarSetComm and cdaCounter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using TormeLia.WebAPI.JSON;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptHandlerWorker.xaml
    /// </summary>
    public partial class ScriptHandlerWorker : Window
    {
        #region SimConnect Variables, CDAs and Event Enumerations

        /// <summary>
        /// Pairs each input-event reply with the first pending LVarValue in InputEventResultStack,
        /// so replies must arrive in the order the requests were queued. A reply that is not of
        /// DOUBLE type still removes its entry, and that entry keeps its old value.
        /// </summary>
        private void Connect_OnRecvGetInputEvent(SimConnect sender, SIMCONNECT_RECV_GET_INPUT_EVENT data)
        {
            if (InputEventResultStack.Count>0)
            {
                LVarValue lvar =  InputEventResultStack[0];
                InputEventResultStack.RemoveAt(0);
                if (data.eType == SIMCONNECT_INPUT_EVENT_TYPE.DOUBLE)
                    lvar.dVal = (double)data.Value[0];                

            }


        }

            /// <summary>
            /// Keeps the latest METAR text in the "(L:AaoMetar, String)" cache entry and turns a
            /// null METAR into an empty string. The entry is created on the first observation and
            /// overwritten after that.
            /// </summary>
            private void Simconnect_OnRecvWeatherObservation(SimConnect sender, SIMCONNECT_RECV_WEATHER_OBSERVATION data)
        {
            if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoMetar, String)"))
                SimVarCache.LocalVariables.Add("(L:AaoMetar, String)", new LVarValue(data.szMetar==null ? "": data.szMetar));
            else
                SimVarCache.LocalVariables["(L:AaoMetar, String)"].strVal = data.szMetar==null ? "" : data.szMetar;
        }

        /// <summary>
        /// Appends one "ident,lat,lon,alt|" record per waypoint to the cached list string, for
        /// example "ABC,47.123456,8.543210,1200|". The cache key must already exist, or the indexer
        /// throws KeyNotFoundException. Invariant culture keeps '.' as the decimal point, so ','
        /// only ever separates fields.
        /// </summary>
        private void Simconnect_OnRecvWaypointList(SimConnect sender, SIMCONNECT_RECV_WAYPOINT_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_WAYPOINT wp in data.rgData)
            {

                string ap = wp.Ident + "," + wp.Latitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Longitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Altitude.ToString("F0", CultureInfo.InvariantCulture) + "|";
                SimVarCache.LocalVariables["(L:AaoWaypointList, String)"].strVal += ap;

            }
        }

        /// <summary>
        /// Builds the same records as the waypoint list, with the frequency added as a fifth field
        /// rounded to a whole number. The "(L:AaoNdbList, String)" entry must already exist.
        /// </summary>
        private void Simconnect_OnRecvNdbList(SimConnect sender, SIMCONNECT_RECV_NDB_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_NDB wp in data.rgData)
            {

                string ap = wp.Ident + "," + wp.Latitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Longitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Altitude.ToString("F0", CultureInfo.InvariantCulture) + "," + wp.fFrequency.ToString("F0", CultureInfo.InvariantCulture) + "|";
                SimVarCache.LocalVariables["(L:AaoNdbList, String)"].strVal += ap;

            }
        }

        /// <summary>
        /// Each VOR record carries ten comma-separated fields: position, glide-slope position and
        /// altitude, glide-slope angle, localizer and frequency, ending with '|'. Records
        /// accumulate in "(L:AaoVorList, String)".
        /// </summary>
        private void Simconnect_OnRecvVorList(SimConnect sender, SIMCONNECT_RECV_VOR_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_VOR wp in data.rgData)
            {
                string ap = wp.Ident + "," + wp.Latitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Longitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Altitude.ToString("F0", CultureInfo.InvariantCulture) + "," + wp.GlideLat.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.GlideLon.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.GlideAlt.ToString("F0", CultureInfo.InvariantCulture) + "," + wp.fGlideSlopeAngle.ToString("F2", CultureInfo.InvariantCulture) + "," + wp.fLocalizer.ToString("F2", CultureInfo.InvariantCulture) + "," + wp.fFrequency.ToString("F0", CultureInfo.InvariantCulture) + "|";
                SimVarCache.LocalVariables["(L:AaoVorList, String)"].strVal += ap;
            }
        }

        /// <summary>
        /// Airport records use the same four-field layout as waypoints and are appended to
        /// "(L:AaoAirportList, String)".
        /// </summary>
        private void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            foreach (SIMCONNECT_DATA_FACILITY_AIRPORT wp in data.rgData)
            {
                string ap = wp.Ident + "," + wp.Latitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Longitude.ToString("F6", CultureInfo.InvariantCulture) + "," + wp.Altitude.ToString("F0", CultureInfo.InvariantCulture) + "|";
                SimVarCache.LocalVariables["(L:AaoAirportList, String)"].strVal += ap;
            }
        }

        private void Simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            try
            {
                // Only request ID 22 is handled. Each reply uses the first entry of
                // createObjIdvars, which has the form "name|freeze".
                if (data.dwRequestID == 22)
                {
                    try
                    {
                        // The entry is removed before it is parsed, so a malformed entry is
                        // dropped and its exception is swallowed by the catch below. For example,
                        // "MyObj|1" stores the object ID in "(L:MyObj)" and freezes the object.
                        string lvarfreeze = createObjIdvars[0]; createObjIdvars.RemoveAt(0);
                        string[] splitres = lvarfreeze.Split('|');
                        string lvar = "(L:" + splitres[0] + ")";

                        int freeze = int.Parse(splitres[1]);
                        if (SimVarCache.LocalVariables.ContainsKey(lvar))
                            SimVarCache.LocalVariables[lvar].dVal = data.dwObjectID;
                        else
                        {
                            LVarValue lvarv = new LVarValue((double)data.dwObjectID);
                            SimVarCache.LocalVariables.Add(lvar, lvarv);
                        }
                        // Sends the altitude, position and attitude freeze toggles to the new
                        // object, only when the freeze flag is exactly 1.
                        if (freeze==1)
                        {
                            Sim.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                            Sim.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                            Sim.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }
                    catch { }


                }
            }
            catch { }
        }



        /// <summary>
        /// Registers T as the layout for client data received under dwID. Nothing is registered
        /// while there is no connection.
        /// </summary>
        public void RegisterClientDataDefineStruct<T>(Enum dwID)
        {
            if (Sim.Connect != null)
            {
                Sim.Connect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
            }
        }

        private void WriteLVarsGet()
        {

            try
            {
                // Re-publishes only when the watched list changed or cdaImbalance is set.
                // cdaCounter is rebuilt from scratch and maps each area index to the number of
                // variables written into it.
                if (lVarGetComm.HasChanged() || cdaImbalance)
                {
                    cdaCounter.Clear(); cdaImbalance = false;
                    CLIENT_DATA_AREAS index = CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_BASE;
                    LVarGetCommObject localGetVarComm = new LVarGetCommObject();
                    foreach (SimVar v in lVarGetComm.lvars)
                    {
                        // keep the value cache hot
                        if (SimVarCache.LocalVariables.ContainsKey(v.var))
                            v.value = SimVarCache.LocalVariables[v.var].dVal;
                        else
                            SimVarCache.LocalVariables.Add(v.var, new LVarValue(v.value));

                        // capture simvars and strip out the braces
                        if (v.var.StartsWith("(SIMVAL:"))
                        {
                            SimVar simv = new SimVar();
                            simv.var = v.var.Replace("(SIMVAL:", "");
                            // Removes the "(SIMVAL:" prefix and the closing brace, so
                            // "(SIMVAL:PLANE ALTITUDE)" becomes "PLANE ALTITUDE".
                            simv.var = simv.var.Substring(0, simv.var.Length - 1);
                            localGetVarComm.AddVar(simv);
                        }
                        else
                            localGetVarComm.AddVar(v);

                        // will the new list exceed the client area size?
                        string candidate = JsonConvert.SerializeObject(localGetVarComm, new DoubleJsonConverter());
                        // The whole candidate packet is serialized after each addition. This
                        // measures its real ASCII byte length, including JSON overhead, against
                        // the area size.
                        if (Encoding.ASCII.GetBytes(candidate).Length > CLIENT_AREA_SIZE)
                        {
                            // write the completed packet
                            localGetVarComm.RemoveLastVar();  // no room left for this item
                            WriteGetStructure(localGetVarComm, index);
                            cdaCounter.Add((uint)index, localGetVarComm.lvars.Count);
                            localGetVarComm = new LVarGetCommObject();

                            // start a new packet with the variable that has just been inserted into the bulk (but didn't fit in the previous iteration)
                            if (v.var.StartsWith("(SIMVAL:"))
                            {
                                SimVar simv = new SimVar();
                                simv.var = v.var.Replace("(SIMVAL:", "");
                                simv.var = simv.var.Substring(0, simv.var.Length - 1);
                                localGetVarComm.AddVar(simv);
                            }
                            else
                                localGetVarComm.AddVar(v);

                            // Later packets go to the next consecutive client data area.
                            index++;
                        }

                        // When the areas run out, the remaining variables are not published in
                        // this pass.
                        if (index > CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END)
                        {
                            profile.logIt("Lvar read overflow");
                            break; // out of client data areas
                        }
                    }

                    // Writes the last, partly filled packet if it still has a free area.
                    if (localGetVarComm.HasLvars() && index <= CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END)
                    {
                        
                        cdaCounter.Add((uint)index, localGetVarComm.lvars.Count);
                        WriteGetStructure(localGetVarComm, index);
                    }

                    // blank out all remaining unwritten packet(s) in the latest batch being published
                    lvarGetJson.json = new byte[CLIENT_AREA_SIZE];
                    for (int i = 0; i < CLIENT_AREA_SIZE; i++) lvarGetJson.json[i] = 0;
                    // The zeroed buffer is written to every area after the current index. This
                    // stops areas from an earlier, longer publish from still holding stale JSON.
                    index++; // move on to the next packet

                    for (; index <= CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END; index++)
                    {
                        Sim.SetClientData(index, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarGetJson);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Serializes one packet and copies it into a buffer of exactly CLIENT_AREA_SIZE bytes,
        /// with zeros after the text. The caller must keep the JSON within that size, or CopyTo
        /// throws.
        /// </summary>
        private void WriteGetStructure(LVarGetCommObject localGetVarComm, CLIENT_DATA_AREAS cda)
        {
            
            string localSerialized = JsonConvert.SerializeObject(localGetVarComm, new DoubleJsonConverter());
            byte[] localBytes = Encoding.ASCII.GetBytes(localSerialized);
            caJsonStruct tmpStruct = new caJsonStruct();
            tmpStruct.json = new byte[CLIENT_AREA_SIZE];
            for (int i = 0; i < CLIENT_AREA_SIZE; i++) tmpStruct.json[i] = 0;
            localBytes.CopyTo(tmpStruct.json, 0);

            Sim.SetClientData(cda, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, tmpStruct); // ASCII JSON
        }

        /// <summary>
        /// Writes an all-zero buffer to every get area from BASE to END.
        /// </summary>
        private void ClearWriteStructures()
        {
            lvarGetJson.json = new byte[CLIENT_AREA_SIZE];
            for (int i = 0; i < CLIENT_AREA_SIZE; i++) lvarGetJson.json[i] = 0;
            for (CLIENT_DATA_AREAS ix = CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_BASE; ix <= CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END; ix++)
            {
                Sim.SetClientData(ix, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarGetJson);
            }
        }

        

        /// <summary>
        /// Sends at most one set packet per call. Items are taken in list order until the next one
        /// would push the summed length past CLIENT_AREA_SIZE - 512, which leaves room for the JSON
        /// structure around them.
        /// </summary>
        private void WriteLVarsSet()
        {
            try
            {
                // This method sets the flag to false and resets it to true only when an exception
                // occurs.
                ClearToWriteLvars = false;
                LVarCommObject localSetVarComm = new LVarCommObject();

                int lengthWritten = 0;
                int sentVars = 0, sentScripts = 0;
                if (lVarSetComm.HasLvars())
                {

                    // The bvar trigger is added once per request to the pending list itself, so it
                    // is sent, or re-queued, like any other variable.
                    if (addBvarTrigger)
                    {
                        addBvarTrigger = false;
                        lVarSetComm.ForceAddVar(bvarMapTrigger);
                    }

                    foreach (SimVar svar in lVarSetComm.lvars)
                    {
                        // Stops at the first variable that does not fit, so order is kept. For
                        // example, with a budget of 600 and lengths 300 and 400, only the first is
                        // sent now.
                        if (lengthWritten + svar.length() > CLIENT_AREA_SIZE - 512)
                            break;

                        localSetVarComm.ForceAddVar(svar);
                        lengthWritten += svar.length();
                        sentVars++;
                    }
                }

                if (lVarSetComm.HasScripts())
                {
                    foreach (TormeLia.WebAPI.JSON.Script s in lVarSetComm.scripts)
                    {
                        // Scripts share the budget left over by the variables, and the same
                        // first-misfit rule applies.
                        if (lengthWritten + s.length() > CLIENT_AREA_SIZE - 512)
                            break;

                        localSetVarComm.AddScript(s);
                        lengthWritten += s.length();
                        sentScripts++;
                    }
                }

                // When nothing fit or nothing was pending, no area is written and the pending
                // lists are left as they are.
                if (lengthWritten > 0)
                {
                    string localSerialized = JsonConvert.SerializeObject(localSetVarComm);
                    byte[] localBytes = Encoding.ASCII.GetBytes(localSerialized);
                    caJsonStruct tmpStruct = new caJsonStruct();
                    tmpStruct.json = new byte[CLIENT_AREA_SIZE];
                    for (int i = 0; i < CLIENT_AREA_SIZE; i++) tmpStruct.json[i] = 0;
                    localBytes.CopyTo(tmpStruct.json, 0);


                    Sim.SetClientData(CLIENT_DATA_AREAS.JSON_SET_CLIENT_AREA, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, tmpStruct); // ASCII JSON

                    // The pending list is cleared, and variables and scripts skipped for lack of
                    // room are queued again for the next write.
                    List<SimVar> skippedVars = lVarSetComm.HasLvars() ? lVarSetComm.lvars.Skip(sentVars).ToList() : new List<SimVar>();
                    List<TormeLia.WebAPI.JSON.Script> skippedScripts = lVarSetComm.HasScripts() ? lVarSetComm.scripts.Skip(sentScripts).ToList() : new List<TormeLia.WebAPI.JSON.Script>();
                    lVarSetComm.Clear();
                    foreach (SimVar sv in skippedVars) lVarSetComm.ForceAddVar(sv);
                    foreach (TormeLia.WebAPI.JSON.Script sc in skippedScripts) lVarSetComm.AddScript(sc);
                }
            }
            catch (Exception e)
            {
                ClearToWriteLvars = true;
                profile.logIt("SH setLvars " + e.Message);
                profile.logIt(e.StackTrace);
            }
        }
#endregion
    }
}
