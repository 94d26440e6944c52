/*
 * Connects the main window to a SimConnect session and turns its callbacks into application state.
 * InitDataRequest registers the callbacks, subscribes to system events, binds MFD and screenshot
 * key events, defines the user and aircraft data layouts and creates a shared client data area; it
 * has to run before any of the requests answered below can arrive. Aircraft data replies pick or
 * build the AircraftConfiguration for the loaded aircraft and then start input event enumeration.
 * That enumeration fills the name-to-hash map in SimVarCache.InputEvents, which is later used to
 * name subscribed input event values. The client data handler runs a text handshake through one
 * buffer, lvarDefJson: it writes a request word and reads back JSON batches of local variable
 * names or event names until the list is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using TormeLia.WebAPI.JSON;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;

namespace TormeLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs once per new connection. Handlers are attached before the subscriptions and
        /// requests so that no reply arrives without a listener. All steps run in order inside one
        /// try, so an exception in any call skips every setup step after it and is only logged.
        /// </summary>
        private void InitDataRequest()
        {
            // Every new connection starts in the unpaused state.
            simpaused = false;
            try
            {
                // listen to connect and quit msgs !
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                // Open and quit messages drive the session life cycle: the open handler asks for
                // the AircraftLoaded state, and the quit handler tears the session down.
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);

                // SimData Event Handler
                Sim.Connect.OnRecvSimobjectData +=
                    new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);

                // Input event enumeration and subscription handlers:
                Sim.Connect.OnRecvEnumerateInputEvents += new SimConnect.RecvEnumerateInputEventsEventHandler(
                    Connect_OnRecvEnumerateInputEvents); 
                // Parameter enumeration replies are matched back to names through the same hash
                // map that the enumerate handler fills.
                Sim.Connect.OnRecvEnumerateInputEventParams += new SimConnect.RecvEnumerateInputEventParamsEventHandler(
                    Connect_OnRecvEnumerateInputEventParams);
                // Subscribed input event values arrive here and are named through
                // SimVarCache.InputEvents, so enumeration must have filled that map first.
                Sim.Connect.OnRecvSubscribeInputEvent += new SimConnect.RecvSubscribeInputEventEventHandler(
                    Connect_OnRecvSubscribeInputEvent);
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // Subscribe to important system events:
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                // Each system event is tied to an EVENTS member. Plain notifications come back
                // through simconnect_OnRecvEvent.
                Sim.Connect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.SIMSTOP, "SimStop");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.SIM, "Sim");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.VIEW, "View");
                // FlightLoaded, AircraftLoaded and FlightPlanActivated notifications carry a file
                // name, so they are delivered to this separate filename handler rather than the
                // plain event handler.
                Sim.Connect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);
                Sim.Connect.SubscribeToSystemEvent(EVENTS.FLIGHTLOAD, "FlightLoaded");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.AIRCRAFTLOAD, "AircraftLoaded");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.FLIGHTPLANLOAD, "FlightPlanActivated");

                // MFD Zoom In/Out bindings and Interception:
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_ZOOMIN_BUTTON",
                    EVENTS.MFD_ZOOM_IN);
                // BindEvent goes through the shared EventAssignmentCache, which maps each sim
                // event name onto a client event id on this connection. The zoom and page knob
                // bindings let the window follow the MFD controls.
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_ZOOMOUT_BUTTON",
                    EVENTS.MFD_ZOOM_OUT);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_PAGE_KNOB_INC",
                    EVENTS.MFD_PAGE_UP);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_PAGE_KNOB_DEC",
                    EVENTS.MFD_PAGE_DOWN);
                // GPS FLIGHTPLAN BINDING:
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "GPS_FLIGHTPLAN_BUTTON",
                    EVENTS.GPS_FLIGHTPLAN_BUTTON);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_FLIGHTPLAN_BUTTON",
                    EVENTS.DISPLAY_FLIGHTPLAN);

                // Bind SoftkeyFunctions:
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_SOFTKEY1",
                    EVENTS.MFD_SHOW_APTS);
                // Softkeys 1 to 5 map in order onto the airport, VOR, NDB, waypoint and TCAS
                // display events.
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_SOFTKEY2",
                    EVENTS.MFD_SHOW_VORS);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_SOFTKEY3",
                    EVENTS.MFD_SHOW_NDBS);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_SOFTKEY4",
                    EVENTS.MFD_SHOW_WPTS);
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "G1000_MFD_SOFTKEY5",
                    EVENTS.MFD_SHOW_TCAS);

                // Attach softkey events to notification group:
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_ZOOM_IN, false);
                // An event reaches simconnect_OnRecvEvent only once it belongs to a notification
                // group. The false argument leaves each event unmasked, so the simulator still
                // acts on the press while this client is told about it.
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_ZOOM_OUT, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_PAGE_UP, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_PAGE_DOWN, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_SHOW_APTS, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_SHOW_VORS, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_SHOW_NDBS, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_SHOW_WPTS, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, EVENTS.MFD_SHOW_TCAS, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, 
                    EVENTS.GPS_FLIGHTPLAN_BUTTON, false);
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GPS_GROUP, 
                    EVENTS.DISPLAY_FLIGHTPLAN,false);
                // The highest maskable priority places this group at the top of the maskable
                // notification order.
                Sim.Connect.SetNotificationGroupPriority(NOTIFICATION_GROUPS.GPS_GROUP, 
                    SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST_MASKABLE);

                // Handle Screenshot events
                EventAssignmentCache.Instance.BindEvent(Sim.Connect, "CAPTURE_SCREENSHOT",
                    EVENTS.SCREENSHOT);
                // The screenshot key joins EVENT_GROUP instead of the GPS group, so it gets the
                // priority set for that group further down.
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENT_GROUP, 
                    EVENTS.SCREENSHOT, false);

                // Define Simvars to monitor
                // User data:
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The order of these USER_DATA fields must match the field order of
                // userDataStruct, because SimConnect fills the registered struct by position, not
                // by name.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED); 
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Ground speed is requested as INT64, so it arrives as a whole number of knots
                // rather than a fraction.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.INT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED);
                // SIM ON GROUND in Bool units arrives as 0 or 1 in a 64-bit integer.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.USER_DATA, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64,
                    0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Registering the struct after its last field lets USER_DATA replies be cast to
                // userDataStruct in simconnect_OnRecvSimobjectData.
                Sim.Connect.RegisterDataDefineStruct<userDataStruct>(DEFINITIONS.USER_DATA);
                // Aircraft title and atc type
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE",
                    null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Both strings use a null unit and fixed 256-byte slots, so acStruct has to mirror
                // that layout in the same order.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY",
                    null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);

                // Register structures
                Sim.Connect.RegisterStruct<SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT, GetInputEventString>(InputEventType.STRING);
                // DOUBLE input event replies are unmarshalled as GetInputEventDouble, which is the
                // cast Connect_OnRecvSubscribeInputEvent relies on. STRING replies get
                // GetInputEventString instead.
                Sim.Connect.RegisterStruct<SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT, GetInputEventDouble>(InputEventType.DOUBLE);

                // SLEW_TOGGLE is mapped directly rather than through EventAssignmentCache. It
                // joins EVENT_GROUP so its notifications reach simconnect_OnRecvEvent.
                Sim.Connect.MapClientEventToSimEvent(EVENTS.SLEW_TOGGLE, "SLEW_TOGGLE");
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENT_GROUP, EVENTS.SLEW_TOGGLE, false);
                // EVENT_GROUP uses the highest non-maskable priority, and this covers both
                // SCREENSHOT and SLEW_TOGGLE.
                Sim.Connect.SetNotificationGroupPriority(NOTIFICATION_GROUPS.EVENT_GROUP, SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST);


                // Replies to the client data requests are routed to Simconnect_OnRecvClientData
                // and split there by request id.
                Sim.Connect.OnRecvClientData += new SimConnect.RecvClientDataEventHandler(Simconnect_OnRecvClientData);

                // Client data areas are shared by name, so any other module that exchanges JSON
                // with this window has to map the same name.
                Sim.Connect.MapClientDataNameToID("MelbetraJsonLvContainer", 
                    CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA);
                // The area is CLIENT_AREA_SIZE bytes long. The buffer written to it,
                // lvarDefJson.json, is cleared over that same length before each reuse.
                Sim.Connect.CreateClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA, CLIENT_AREA_SIZE, 
                    SIMCONNECT_CREATE_CLIENT_DATA_FLAG.DEFAULT);
                // One definition spans the whole area from offset 0, so each read or write moves
                // all CLIENT_AREA_SIZE bytes as a single block.
                Sim.Connect.AddToClientDataDefinition(DEFINITIONS.JSON_STRING, 
                    0, CLIENT_AREA_SIZE, 0.0f, 0);
                // Goes through the helper below so that client data replies for JSON_STRING are
                // unmarshalled into caJsonStruct.
                this.RegisterClientDataDefineStruct<caJsonStruct>(DEFINITIONS.JSON_STRING);
            }
            catch (Exception e)
            {
                // Only the message and stack trace are logged. The connection stays open with
                // whatever setup steps finished before the exception.
                profile.logIt("Exception in initDataRequest" + e.Message);
                profile.logIt(e.StackTrace);
            }
        }

        /// <summary>
        /// Pairs a client data definition id with the managed struct T. SIMCONNECT_RECV_CLIENT_DATA
        /// replies under that id then arrive in dwData already converted to T.
        /// </summary>
        public void RegisterClientDataDefineStruct<T>(Enum dwID) {
            Sim.Connect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
            }

        /// <summary>
        /// Sends the enumeration request again on each tick. Connect_OnRecvEnumerateInputEvents
        /// stops the timer on its first reply, so the request is retried only until the sim
        /// answers. The method is also called directly with null arguments when aircraft data
        /// arrives, which is why neither argument is used.
        /// </summary>
        private void EnumInputEventTimer_Tick( object sender, EventArgs e)
        {
            // Sim is set to null on quit, so ticks that fire after the session ended do nothing.
            if ( Sim != null)
            {
                if (Definitions.TrackStartup) {
                    profile.StartupLog("Calling EnumerateInputEvents");
                }
                // Clearing first keeps hashes from a previously loaded aircraft from matching
                // values of the new one.
                SimVarCache.InputEvents.Clear();
                Sim.Connect.EnumerateInputEvents(DATA_REQUESTS.GET_INPUT_EVENTS);
            } 
        }

        /// <summary>
        /// Fills the name-to-hash map that both input event handlers search. Only DOUBLE events are
        /// stored, which matches the GetInputEventDouble cast used when subscribed values arrive.
        /// </summary>
        void Connect_OnRecvEnumerateInputEvents(SimConnect sender, SIMCONNECT_RECV_ENUMERATE_INPUT_EVENTS data) {
            if (Definitions.TrackStartup) {
                profile.StartupLog("Enumerating Input Events");
            }

            // Any reply counts as success and ends the retry loop that EnumInputEventTimer_Tick
            // drives.
            enumInputEventTimer.Stop();
            foreach (SIMCONNECT_INPUT_EVENT_DESCRIPTOR evt in (System.Array)data.rgData)
            {
                if (evt.eType == SIMCONNECT_INPUT_EVENT_TYPE.DOUBLE) {
                    // A repeated name keeps the latest hash.
                    SimVarCache.InputEvents[evt.Name] = evt.Hash;
                }
            }
        }

        /// <summary>
        /// Finds the name for a parameter reply by scanning every map entry for its hash, then
        /// writes the name and parameter text to the console. If two names share a hash, both are
        /// printed.
        /// </summary>
        void Connect_OnRecvEnumerateInputEventParams(SimConnect sender, SIMCONNECT_RECV_ENUMERATE_INPUT_EVENT_PARAMS data) {
            foreach ( KeyValuePair<string, ulong > pair in SimVarCache.InputEvents)
            {
                if (pair.Value == data.Hash)
                {
                    Console.WriteLine("   IEV Param: <" +pair.Key + "><"+ data.Value + ">");
                }
            }
        }

        /// <summary>
        /// Turns a subscribed input event value into a named value for eventObserver. The hash is
        /// looked up by a linear scan of the map; the first match wins and the scan stops there.
        /// Replies whose hash is not in the map, or that arrive while no observer is set, are
        /// dropped.
        /// </summary>
        void Connect_OnRecvSubscribeInputEvent(SimConnect sender, SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT data)
        {
            if (eventObserver != null) {
                foreach (KeyValuePair<string, ulong> pair in SimVarCache.InputEvents) {
                    if (pair.Value == data.Hash) {
                        try {
                            // SIMCONNECT_DATATYPE.DOUBLE:
                            GetInputEventDouble pVal = (GetInputEventDouble)data.Value[0];
                            eventObserver.AddInputEventString(pair.Key, pVal.value);
                        }
                        catch {

                        }
                        return;
                    }
                }
            }
        }

        /*********************************************************************************/
        /** CLIENT DATA Handler of JSON callback
         *  https://www.codeproject.com/Questions/637949/
         *  Parsing-text-acquired-from-a-Microsoft-FlightSim*/
        private void Simconnect_OnRecvClientData(SimConnect sender, SIMCONNECT_RECV_CLIENT_DATA data)
        {
            // Both branches share one area and the lvarDefJson buffer in the same handshake: this
            // side writes a request word, the other side replaces it with JSON, and while the word
            // is still there the reply is not ready. Any exception, including a JSON parse error,
            // ends the callback without logging.
            try
            {
                DATA_REQUESTS dataRequest = (DATA_REQUESTS)data.dwRequestID;
                switch (dataRequest)
                {
                    case DATA_REQUESTS.GET_LVAR_DEFS:
                        // lvarDefCounter counts callbacks since the last batch request. Replies 1
                        // and 2 are skipped, replies 3 to 10 are read, and the 11th ends the scan
                        // as failed. For example, if the area still holds GetVars through replies
                        // 3 to 10, reply 11 takes the failure path.
                        ++this.lvarDefCounter;
                        if (this.lvarDefCounter < 3)
                        {
                            return;
                        }
                        if (this.lvarDefCounter > 10)
                        {
                            // Period NEVER stops the recurring GET_LVAR_DEFS delivery, so no
                            // further callbacks arrive for this scan.
                            Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                DATA_REQUESTS.GET_LVAR_DEFS, DEFINITIONS.JSON_STRING,
                                SIMCONNECT_CLIENT_DATA_PERIOD.NEVER,
                                SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                            this.lvarDefCounter = 0;
                            lvarDefMsg.Close();
                            TimedMessageBox.Show(this,"Collection failed!", 3.0);
                            return;
                        }
                        caJsonStruct dynLVar = (caJsonStruct)((Array)data.dwData).GetValue(0);
                        // The fixed-size buffer is padded with zero bytes, so trailing NULs are
                        // trimmed before the text is compared or parsed.
                        string stringLVar = Encoding.ASCII.GetString(dynLVar.json).Trim(new Char[] { '\0' });

                        // GetVars is the request word this side wrote. Seeing it come back means
                        // the other side has not yet replaced it with JSON.
                        if ( stringLVar.StartsWith("GetVars") ) {
                            return; // still hanging in there!
                        }
                        var lvarComm = JsonConvert.DeserializeObject<LvarDefCommObj>(stringLVar);
                        if ( lvarComm != null && lvarComm.lvars != null ) {
                            foreach (string lvar in lvarComm.lvars) {
                                // cnt and end are control words inside the list, not variable
                                // names, so they are kept out of the collected set. Names already
                                // collected in earlier batches are skipped as well.
                                if (!lvar.Equals("cnt") && !lvar.Equals("end"))
                                {
                                    if (!lVarDefComm.lvars.Contains(lvar)) {
                                        this.lVarDefComm.lvars.Add(lvar);
                                    }
                                    
                                }
                            }
                       
                            // A cnt entry marks a partial batch. The counter restarts at 0 and
                            // GetVars is written again to ask for the next batch.
                            if (lvarComm.lvars.Contains("cnt")) // if cnt, we still miss something!
                            {
                                this.lvarDefCounter = 0;
                                byte[] strBytes = Encoding.ASCII.GetBytes("GetVars");
                                // The whole buffer is zeroed before the shorter request word is
                                // copied in. Otherwise bytes from an older, longer JSON text would
                                // remain after the word and be read back as part of it.
                                for (int idx = 0; idx < CLIENT_AREA_SIZE; ++idx)
                                {
                                    this.lvarDefJson.json[idx] = 0;
                                }
                                strBytes.CopyTo(lvarDefJson.json,0);
                                Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                    DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT,
                                    this.lvarDefJson);
                            }
                            else
                            {
                                // No cnt means the list is complete. The recurring request is
                                // stopped, and the buffer is written back with its first byte
                                // cleared.
                                Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                    DATA_REQUESTS.GET_LVAR_DEFS, DEFINITIONS.JSON_STRING,
                                    SIMCONNECT_CLIENT_DATA_PERIOD.NEVER,
                                    SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.DEFAULT);
                                lvarDefJson.json[0] = 0;
                                Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                    DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT,
                                    this.lvarDefJson);
                                foreach (string lvar in lVarDefComm.lvars)
                                {
                                    // Duplicates were already filtered during collection, so each
                                    // name is added once, and the lists are sorted once after all
                                    // names are in.
                                    FlightSimVariableList.Instance.AddLocalSimvar(lvar);
                                }

                                FlightSimVariableList.Instance.SortLists();
                                try
                                {
                                    // Writes one line per variable in the form L,name (e.g.
                                    // L,SOME_VAR) into lvarscan.csv under profile.configPath,
                                    // overwriting any earlier file. A write failure does not stop
                                    // the success message.
                                    using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(profile.configPath,
                                        "lvarscan.csv"))) {
                                        foreach (string lvar in lVarDefComm.lvars)
                                        {
                                            sw.WriteLine("L,"+ lvar);
                                        }
                                    }
                                }
                                catch
                                {
                                    // ignore
                                }

                                lvarDefMsg.Close();                                 
                                TimedMessageBox.Show(this,"LVARs collected!", 3.0);
                            }
                        }
                        break;

                    case DATA_REQUESTS.GET_EVENTS:
                        // Event collection uses the same buffer and area as the LVAR scan, but
                        // with its own request word, StartCollectEvents, and without a retry
                        // counter.
                        caJsonStruct dynEventsFromFS = (caJsonStruct)((Array)data.dwData).GetValue(0);
                        string stringEventsFromFS = Encoding.ASCII.GetString(dynEventsFromFS.json).Trim(new Char[] { '\0' });
                        if (stringEventsFromFS.StartsWith("StartCollectEvents")) {
                            return; // still hanging in
                        }
                        var eventsComm = JsonConvert.DeserializeObject<LvarDefCommObj>(stringEventsFromFS);
                        if (eventsComm != null && eventsComm.events != null &&
                            eventObserver != null) {
                            // The loop stops before the last list entry, so a list of 4 names
                            // passes indices 0 to 2 to the observer.
                            for (int idx = 0; idx < eventsComm.events.Count - 1; ++idx) {
                                eventObserver.AddEventString(eventsComm.events[idx]);
                            }
                        }

                        // After every reply that is not still pending, the request word is written
                        // back to ask for the next batch. This happens even when parsing yields
                        // nothing or no observer is set. The buffer is zeroed first so no
                        // remainder of the previous JSON is left behind.
                        byte[] strBytesEV = Encoding.ASCII.GetBytes("StartCollectEvents");
                        for (int idx = 0; idx < CLIENT_AREA_SIZE; ++idx) {
                            this.lvarDefJson.json[idx] = 0;
                        }

                        strBytesEV.CopyTo(this.lvarDefJson.json, 0);
                        Sim.SetClientData(CLIENT_DATA_AREAS.JSON_LVAR_DEF_CLIENT_AREA,
                                    DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT,
                                    this.lvarDefJson);
                        break;
                }
            }
            catch { }
        }

        /***********************************************************/
        /** REQUESTED DATA CALLBACK HANDLER
         ************************************************************/
        private void simconnect_OnRecvSimobjectData(SimConnect sender,
            SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            string dbgMsg = "root";
            try
            {
                // The request id chosen when the data was requested tells which struct the payload
                // holds: acStruct for REQUEST_AC_DATA, userDataStruct for the position and reload
                // loops.
                DATA_REQUESTS dataRequest = (DATA_REQUESTS)data.dwRequestID;
                switch (dataRequest)
                {
                    // Get aircraft title and configuration
                    case DATA_REQUESTS.REQUEST_AC_DATA:
                        // Resolves the configuration for the loaded aircraft: first the one saved
                        // under its title, otherwise a master keyed by airFile, otherwise a new
                        // one. The master indicators and lock are hidden first and shown again
                        // only when a master is used.
                        currentAircraftTitle = (acStruct)data.dwData[0];
                        ClearConfig();
                        spLoadedFromMaster.Visibility = Visibility.Hidden;
                        rectLock.Visibility = Visibility.Hidden;
                        cbLoadedFromMaster.IsChecked = false;
                        lbLoadedFromMaster.Content = "";
                        if (Definitions.TrackStartup) {
                            profile.StartupLog("REQUEST_AC_DATA for <" + currentAircraftTitle.title
                                + "> airfile <" + airFile + ">");
                        }
                        // A config marked loadFromMaster is refreshed from its master on every
                        // load, so edits to the master show up here. If that master no longer
                        // exists, the config is dropped and the branch below rebuilds it.
                        currentConfig = profile.GetConfig(currentAircraftTitle.title);
                        if (currentConfig != null && currentConfig.loadFromMaster) {
                            // we refresh from master to get any changed values:
                            AircraftConfiguration masterConfig = profile.GetConfigByAirfileId(airFile);
                            if (masterConfig != null)
                            {
                                spLoadedFromMaster.Visibility = Visibility.Visible;
                                rectLock.Visibility = Visibility.Visible;
                                cbLoadedFromMaster.IsChecked = true;
                                lbLoadedFromMaster.Content = masterConfig.aircraftId;
                                currentConfig.Clear();
                                currentConfig.CloneMergeControls(masterConfig);
                            }
                            else
                            {
                                currentConfig = null;
                            }
                        }
                        // Reached both when no config exists for the title and when its master has
                        // gone. A clone of the master inherits loadFromMaster so it keeps
                        // following that master; otherwise a new config keyed by title and airFile
                        // is created. Either result is added to profile.configDb.acConfigs.
                        if (currentConfig == null)
                        {
                            AircraftConfiguration masterConfig = profile.GetConfigByAirfileId(airFile);
                            if (masterConfig != null) {
                                spLoadedFromMaster.Visibility = Visibility.Visible;
                                rectLock.Visibility = Visibility.Visible;
                                cbLoadedFromMaster.IsChecked = true;
                                lbLoadedFromMaster.Content = masterConfig.aircraftId;
                                currentConfig = masterConfig.CloneTo(currentAircraftTitle.title);
                                currentConfig.loadFromMaster = true;
                            } else {
                                // create new config!
                                currentConfig = new AircraftConfiguration(currentAircraftTitle.title, airFile);
                            }
                            profile.configDb.acConfigs.Add(currentConfig);
                        }

                        // A null or empty airFile leaves the stored id untouched. A different,
                        // non-empty airFile replaces it and sets profile.configChanged.
                        if (airFile != null && airFile.Length > 0) {
                            if (currentConfig.airFileId == null ||
                                currentConfig.airFileId.Length == 0 ||
                                !currentConfig.airFileId.Equals(airFile)) {
                                currentConfig.airFileId = airFile;
                                profile.configChanged = true;
                            }
                        }

                        // Per-aircraft setup follows the config choice. Local variables are
                        // cleared and input events are enumerated again; then scripts and
                        // joysticks are initialised and the FlightPlan system state is requested.
                        ProcessingActive = true;
                        topLabel.Text = currentAircraftTitle.title;
                        ClearLocalVariables();
                        // The timer is started only if it is idle, and the tick is run at once so
                        // the first enumeration request does not wait a full interval.
                        if (!enumInputEventTimer.IsEnabled) {
                            enumInputEventTimer.Start();
                            EnumInputEventTimer_Tick(null, null);
                        }

                        InitUserScripts();
                        InitActiveJoysticks();
                        Sim.RequestSystemState(DATA_REQUESTS.FLIGHTPLAN_ACTIVE, "FlightPlan");
                        break;

                    // A position counts as set once the absolute sum of latitude and longitude
                    // exceeds 0.1 degrees. For example, 0.0 and 0.05 gives 0.05 and sends another
                    // one-shot request, while 47.2 and 8.5 gives 55.7 and sets
                    // PositionInitialized.
                    case DATA_REQUESTS.POSINIT_LOOP:
                        currentAircraftData = (userDataStruct)data.dwData[0];
                        ++PosInitCounter;

                        if (Definitions.TrackStartup) {
                            profile.StartupLog("PL (" + PosInitCounter.ToString() + ") "
                                + currentAircraftData.latitude.ToString() + " "
                                + currentAircraftData.longitude.ToString() + " "
                                + currentAircraftData.altitude.ToString() + " "
                                + currentAircraftData.staticCG.ToString());
                        }
                        if (Math.Abs(currentAircraftData.latitude + currentAircraftData.longitude) > 0.1D) {
                            PositionInitialized = true;
                            // PosInitCounter has to be exactly 1, so aircraft data is requested
                            // from here only when the very first reply already carries a position
                            // while no configuration is loaded and the simulation is running.
                            if ( currentConfig == null && PosInitCounter == 1 && SimulationRunning) {
                                if (Definitions.TrackStartup) {
                                    profile.StartupLog("POSINIT_LOOP called AC data");
                                }

                                Sim.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA,
                                    SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE,
                                    SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                            }
                        } else {
                            Sim.RequestDataOnSimObject(DATA_REQUESTS.POSINIT_LOOP, DEFINITIONS.USER_DATA,
                                SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE,
                                SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                        }
                        break;
                    // Only stores the latest position; this case sends no request of its own.
                    case DATA_REQUESTS.USER_DATA_LOOP:
                        currentAircraftData = (userDataStruct)data.dwData[0];
                        break;

                    case DATA_REQUESTS.RELOAD_FLIGHTPLAN_LOOP:
                        // Waits for profile.tempFlightFile to appear by re-requesting one-shot
                        // user data as a polling tick. reloadCount is not reset here, so polling
                        // stops and reloadPlan is cleared once the count reaches 10.
                        if (reloadPlan) {
                            if (System.IO.File.Exists(profile.tempFlightFile)) {
                                reloadPlan = false;
                                bFlightPlan.IsEnabled = true;
                                // The extension check ignores case. A .flt file is parsed by
                                // SavedSimText and any other file by SavedSimXml. In both cases
                                // the current plan's waypoints are replaced rather than appended,
                                // and only if a plan exists.
                                if (profile.tempFlightFile.ToLower().EndsWith(".flt")) {
                                    SavedSimText s = new SavedSimText(profile.tempFlightFile);
                                    if (currentPlan != null) {
                                        currentPlan.waypoints.Clear();
                                        currentPlan.waypoints.AddRange(s.waypoints);
                                    }
                                } else {
                                    SavedSimXml s = new SavedSimXml(profile.tempFlightFile);
                                    if (currentPlan != null) {
                                        currentPlan.waypoints.Clear();
                                        currentPlan.waypoints.AddRange(s.waypoints);
                                    }
                                }

                            } else {
                                ++reloadCount;
                                if (reloadCount < 10) {
                                    Sim.RequestDataOnSimObject(
                                        DATA_REQUESTS.RELOAD_FLIGHTPLAN_LOOP,
                                        DEFINITIONS.USER_DATA,
                                        SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                        SIMCONNECT_PERIOD.ONCE,
                                        SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT);
                                } else {
                                    reloadPlan = false;
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                profile.logIt("simconnect_OnRecvSimobjectData " + dbgMsg + " EXCEPTION!");
                profile.logIt(ex.GetType().ToString());
                profile.logIt(ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Uses a default limit of 0x3FFF, which is 16383, so values are clamped to the range
        /// -16383 to 16383.
        /// </summary>
        private uint EncodeDouble(double val)
        {
            return EncodeDouble(val, 0x3FFF);
        }

        /// <summary>
        /// Returns the 32-bit two's complement pattern of the rounded value. A limit of 0 turns
        /// clamping off. Convert rounds half to even, so 2.5 gives 2. Trace for a negative value:
        /// -2.0 becomes -2, plus 1 gives -1, and 4294967295 minus 1 gives 4294967294, i.e.
        /// 0xFFFFFFFE, the pattern of -2.
        /// </summary>
        private uint EncodeDouble(double val, int limit)
        {
            // With the default limit, 20000 clamps to 16383 and -20000 to -16383 before encoding.
            if (limit != 0)
            {
                if (val > limit)
                {
                    val = limit;
                }
                if (val < -limit)
                {
                    val = -limit;
                }
            }
            if (val >= 0)
            {
                return Convert.ToUInt32(val);
            }
            else
            {
                // Adding 1 before adding UInt32.MaxValue produces the wraparound, so -1 maps to
                // 4294967295. A small negative such as -0.3 rounds to 0, plus 1 gives 1, which is
                // forced back to 0, so it encodes as 0xFFFFFFFF, the same as -1.
                int foo = Convert.ToInt32(val) + 1;
                if (foo > 0)
                {
                    foo = 0;
                }
                return Convert.ToUInt32(UInt32.MaxValue + foo);
            }
        }

        /********************************************************/
        /** STANDARD STUFF BELOW */
        /********************************************************/


        private void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            // Once the connection is open, the AircraftLoaded state is requested. The reply comes
            // back under the SYSTEM_STATE request id to the system state handler attached in
            // InitDataRequest.
            Sim.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
        }

        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // Sim is cleared before the disconnect routine runs, so the timer tick's null check
            // keeps it from using the closed session.
            Sim = null;
            ButtonDisconnect_Click(null, null); // Simulating a disconnect-event.
            // When the profile connects or starts automatically, the window closes along with the
            // simulator.
            if (profile.AutoConnect || profile.AutoStart) {
                this.Close();
            }
        }
    }
}
