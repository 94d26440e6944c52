/*
 * Sets up the worker's SimConnect session in one pass: it attaches handlers for every kind of
 * message it wants, subscribes to the Pause, Crashed, SimStart and SimStop system events, maps
 * slew and freeze toggles into notification groups, and builds the position and AI traffic data
 * definitions. It then creates named client data areas, several for getting variables and one for
 * setting them, that carry JSON payloads as fixed-size byte blocks. It zero-fills them and asks
 * for their contents every visual frame when they change. Replies reach the handlers through
 * request ids that line up with the area ids. The method shares simpaused, lvarGetJson,
 * lvarSetJson and ClearToWriteLvars with the rest of the class, and sets ClearToWriteLvars only
 * once every step has succeeded.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TormeLia.Scripting {
    public partial class ScriptHandlerWorker : Window {
        #region SimConnect SIMVAR INFORMATION AND CALLBACKS
        /// <summary>
        /// Must run on a live Sim.Connect before any handler can fire. The steps are ordered:
        /// handlers are attached before anything is subscribed or requested, and each data
        /// definition is filled before its struct is registered.
        /// </summary>
        private void InitDataRequest() {
            // The worker assumes the sim is running until a Pause event arrives through the
            // handler attached below.
            simpaused = false;
            // The first SimConnect call that throws skips every later step, so a failure can leave
            // registration partly done.
            try {
                // Sim.Connect Callbacks
                Sim.Connect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                // Each += adds another delegate, so running this method twice on the same
                // Sim.Connect would deliver each message to its handler twice.
                Sim.Connect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                Sim.Connect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);
                Sim.Connect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
                Sim.Connect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);
                Sim.Connect.OnRecvClientData += new SimConnect.RecvClientDataEventHandler(Simconnect_OnRecvClientData);
                Sim.Connect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(Simconnect_OnRecvAssignedObjectId);
                Sim.Connect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(Simconnect_OnRecvAirportList);
                Sim.Connect.OnRecvVorList += new SimConnect.RecvVorListEventHandler(Simconnect_OnRecvVorList);
                Sim.Connect.OnRecvNdbList += new SimConnect.RecvNdbListEventHandler(Simconnect_OnRecvNdbList);
                Sim.Connect.OnRecvWaypointList += new SimConnect.RecvWaypointListEventHandler(Simconnect_OnRecvWaypointList);
                Sim.Connect.OnRecvWeatherObservation += new SimConnect.RecvWeatherObservationEventHandler(Simconnect_OnRecvWeatherObservation);
                Sim.Connect.OnRecvGetInputEvent += new SimConnect.RecvGetInputEventEventHandler(Connect_OnRecvGetInputEvent);

                // This one handler receives both the system events subscribed below and the mapped
                // client events such as SLEW_TOGGLE, told apart by the event id in the received
                // structure.
                Sim.Connect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // SIMCONNECT EVENTS
                Sim.Connect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                // The quoted names are SimConnect's fixed system event names; the EVENTS value is
                // the id that comes back with each notification.
                Sim.Connect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");
                Sim.Connect.SubscribeToSystemEvent(EVENTS.SIMSTOP, "SimStop");

                // SIMCONNET VAR REQUESTS
                // "VARIABLE_GET_DATA" and "VARIABLE_GET_STRING_DATA"
                Sim.Connect.RegisterDataDefineStruct<variableDataStruct>(DEFINITIONS.VARIABLE_GET_DATA);
                Sim.Connect.RegisterDataDefineStruct<variableStrDataStruct>(DEFINITIONS.VARIABLE_GET_STRING_DATA);

                //warp speed slew 
                Sim.Connect.MapClientEventToSimEvent(EVENTS.SLEW_TOGGLE, "SLEW_TOGGLE");
                // Passing false for maskable lets the slew toggle still reach the sim and other
                // clients after this client is notified.
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.EVENT_GROUP, EVENTS.SLEW_TOGGLE, false);
                // Only EVENT_GROUP is given a priority here; the highest priority puts this client
                // ahead of lower-priority groups for the slew toggle.
                Sim.Connect.SetNotificationGroupPriority(NOTIFICATION_GROUPS.EVENT_GROUP, SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST);

                    // Mapping gives each freeze toggle a client event id in the same way as the
                    // slew toggle, but in OBJECT_HANDLER_GROUP instead.
                    Sim.Connect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);
        
                
                Sim.Connect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);
            

                
                Sim.Connect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
                Sim.Connect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.OBJECT_HANDLER_GROUP, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);

                // set latitude, longitude, altitude, heading variables
                Sim.Connect.AddToDataDefinition(DEFINITIONS.POSITION_DATA, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // SimConnect packs definition fields in the order they are added, so
                // acPositionStruct must declare latitude, longitude, altitude and true heading as
                // four doubles in this order.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.POSITION_DATA, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.POSITION_DATA, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.POSITION_DATA, "PLANE HEADING DEGREES TRUE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The struct is registered only after its fields are defined, so the wrapper can
                // unpack incoming POSITION_DATA blocks into acPositionStruct.
                Sim.Connect.RegisterDataDefineStruct<acPositionStruct>(DEFINITIONS.POSITION_DATA);


                // Register Struct for AI traffic
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETD", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Every AI_DATASTRUCT entry must match aiDataStruct field by field and in order.
                // INT64 entries map to 8-byte integers, FLOAT64 entries to doubles, and STRING256
                // and STRING64 entries to fixed text of 256 and 64 bytes.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETA", "seconds", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // A Bool simvar is read as INT64, so the struct field holds 0 or 1, not a bool.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The unit asked for is radians, so pitch and bank arrive in radians despite the
                // simvar names. Heading, three lines below, does arrive in degrees.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE HEADING DEGREES GYRO", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The body velocities are along the aircraft's own axes, in feet per second.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Vertical speed is asked for in feet per second, not feet per minute, so any
                // value shown per minute must be multiplied by 60.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "MACH MAX OPERATE", "Mach", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The suffixes :1 to :4 index engines one to four. Each value arrives as an
                // integer, so fractional percentages are not kept.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG PROPELLER LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG PROPELLER LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG PROPELLER LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG PROPELLER LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The flaps handle comes as a detent index, not an angle or percentage.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The static CG height and pitch describe the aircraft at rest on the ground, in
                // feet and radians.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // Gear extension is the only percentage here read as FLOAT64, so it keeps its
                // fractional part.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // The spoiler and control surface positions use the Position unit, not degrees.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SPOILERS HANDLE POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "RUDDER POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ELEVATOR POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AILERON POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // With the BCD16 unit the frequency arrives as its BCD-encoded number stored in a
                // double, not as MHz, so it needs decoding before it is shown.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "COM ACTIVE FREQUENCY:1", "Frequency BCD16", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                
                // The light, smoke and retractable gear flags follow the same Bool-as-INT64 rule
                // as IS USER SIM.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT STROBE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT LANDING", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT BEACON", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT NAV", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SMOKE ENABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // String simvars take a null unit; TITLE is the only 256-byte field, and every
                // string after it takes 64 bytes.
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC MODEL", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC TYPE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC TOAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ASSIGNED RUNWAY", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ASSIGNED PARKING", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                Sim.Connect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The same ordering rule as POSITION_DATA applies: aiDataStruct is bound only
                // after all its fields are defined.
                Sim.Connect.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATASTRUCT);
                //Object Handlers
                Sim.Connect.AddToDataDefinition(DEFINITIONS.OBJECT_WAYPOINTS, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0.0f, SimConnect.SIMCONNECT_UNUSED);


                // Map lvar get client areas
                for (CLIENT_DATA_AREAS caRequest = CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_BASE; caRequest <= CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END; caRequest++) {
                    // Each get area is named with the fixed prefix plus the area's numeric enum
                    // value, so an area whose value is 7 is named MelbetraJsonGetContainer_7.
                    // Whatever reads or writes these areas on the sim side must build the same
                    // names. Because the loop uses <=, the count is END minus BASE plus one.
                    string caIDStr = "MelbetraJsonGetContainer_" + ((uint)caRequest).ToString();
                    // A client data name must be mapped to an id before the area can be created
                    // under that id.
                    Sim.Connect.MapClientDataNameToID(caIDStr, caRequest);
                    // Each area is CLIENT_AREA_SIZE bytes; the DEFAULT flag leaves it writable by
                    // other clients, which is how payloads come back into it.
                    Sim.Connect.CreateClientData(caRequest, CLIENT_AREA_SIZE, SIMCONNECT_CREATE_CLIENT_DATA_FLAG.DEFAULT);
                }

                // create set variable client area
                Sim.Connect.MapClientDataNameToID("MelbetraJsonSetContainer", CLIENT_DATA_AREAS.JSON_SET_CLIENT_AREA);
                // The single set area is named without a numeric suffix and has the same size as
                // the get areas.
                Sim.Connect.CreateClientData(CLIENT_DATA_AREAS.JSON_SET_CLIENT_AREA, CLIENT_AREA_SIZE, SIMCONNECT_CREATE_CLIENT_DATA_FLAG.DEFAULT);

                //Lvar get and set string client area
                Sim.Connect.AddToClientDataDefinition(DEFINITIONS.JSON_STRING, 0, CLIENT_AREA_SIZE, 0.0f, 0);
                // One definition covers the whole area from offset 0, and every get area and the
                // set area share it. The json array in caJsonStruct must therefore be exactly
                // CLIENT_AREA_SIZE bytes long to match it.
                RegisterClientDataDefineStruct<caJsonStruct>(DEFINITIONS.JSON_STRING);


                // The buffer is CLIENT_AREA_SIZE zero bytes, and the loop below writes this same
                // buffer into every get area.
                lvarGetJson.json = new byte[CLIENT_AREA_SIZE];
                for (int i = 0; i < CLIENT_AREA_SIZE; i++) lvarGetJson.json[i] = 0;

                // Request ids move in step with area ids: the nth get area is read under
                // READ_JSON_DATA_GET_BASE plus n. The client data handler can therefore tell which
                // area a reply came from. This needs as many consecutive DATA_REQUESTS values as
                // there are get areas.
                DATA_REQUESTS requestArea = DATA_REQUESTS.READ_JSON_DATA_GET_BASE;
                for (CLIENT_DATA_AREAS caRequest = CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_BASE; caRequest <= CLIENT_DATA_AREAS.JSON_GET_CLIENT_AREA_END; caRequest++) {
                    // Each area is cleared before it is requested, so it starts out empty.
                    Sim.SetClientData(caRequest, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarGetJson);
                    // VISUAL_FRAME with the CHANGED flag sends the area's block only on frames
                    // when its contents differ. An unchanged area produces no replies.
                    Sim.RequestClientData(caRequest, requestArea, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_PERIOD.VISUAL_FRAME, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);
                    // Adding one to the enum moves to the next request id, keeping it paired with
                    // the next area in the loop.
                    requestArea++;
                }

                // initialize variable set struct
                lvarSetJson.json = new byte[CLIENT_AREA_SIZE];
                // The set buffer is a separate CLIENT_AREA_SIZE block of zeros, so writes to the
                // set area do not share memory with lvarGetJson.
                for (int i = 0; i < CLIENT_AREA_SIZE; i++) lvarSetJson.json[i] = 0;

                // request var set client area data            
                Sim.SetClientData(CLIENT_DATA_AREAS.JSON_SET_CLIENT_AREA, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, lvarSetJson);
                // The set area is requested under its own id, READ_JSON_DATA_SET, so its replies
                // cannot be mistaken for those of any get area.
                Sim.RequestClientData(CLIENT_DATA_AREAS.JSON_SET_CLIENT_AREA, DATA_REQUESTS.READ_JSON_DATA_SET, DEFINITIONS.JSON_STRING, SIMCONNECT_CLIENT_DATA_PERIOD.VISUAL_FRAME, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED);

                // This is reached only when every call above has succeeded. Any exception leaves
                // the flag at its earlier value.
                ClearToWriteLvars = true;
            }
            catch (Exception exception) {
                // The exception is only logged and is not rethrown, so callers learn of a failure
                // only through ClearToWriteLvars. The message is joined to the prefix with no
                // separator.
                profile.logIt("Exception in initDataRequest" + exception.Message);
                profile.logIt(exception.StackTrace);
            }
        }
        #endregion
    }
}
