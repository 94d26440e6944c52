using Microsoft.FlightSimulator.SimConnect;
using System;

namespace TormeLia
{
    /// <summary>
    /// Wrapper class for SimConnect COM object functions.
    /// </summary>
    public class SimConnectWrapper
    {
        /// <summary>
        /// Reference to the SimConnect object.
        /// </summary>
        public SimConnect Connect;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimConnectWrapper"/> class.
        /// </summary>
        /// <param name="sc">The sc.</param>
        public SimConnectWrapper(SimConnect sc)
        {
            // The wrapper does not create the connection; it stores the one passed in and disposes
            // it in Dispose.
            Connect = sc;
        }

        /// <summary>
        /// Disposes of the SimConnect object gracefully.
        /// </summary>
        public virtual void Dispose()
        {
            // A null connection is allowed so Dispose can run before a connection exists; every
            // other method calls Connect directly and relies on its catch.
            if (Connect != null)
            {
                Connect.Dispose();
            }
        }

        /// <summary>
        /// Requests the data from a client sandbox area.
        /// </summary>
        /// <param name="area">The client data area enum.</param>
        /// <param name="req">The request enum.</param>
        /// <param name="def">The definition enum.</param>
        /// <param name="period">The data period.</param>
        /// <param name="flag">The flag enum.</param>
        public virtual void RequestClientData(Enum area, Enum req, Enum def, SIMCONNECT_CLIENT_DATA_PERIOD period, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG flag)
        {
            // All SimConnect errors, including a null connection, are swallowed here, so callers
            // get no sign that the request failed.
            try
            {
                // The trailing zeros pass no origin, interval or limit, so data arrives on every
                // period tick from the start.
                Connect.RequestClientData(area, req, def, period, flag, 0, 0, 0);
            }
            catch { }
        }

        /// <summary>
        /// Clears the data from a client sandbox area.
        /// </summary>
        /// <param name="area">The client data area enum.</param>
        public virtual void ClearDataDefinition(Enum area)
        {
            try { Connect.ClearDataDefinition(area); }
            catch { }
        }

        /// <summary>
        /// Unsubscribes from a notification group.
        /// </summary>
        /// <param name="noteGroup">The notification group enum.</param>
        public virtual void ClearNotificationGroup(Enum noteGroup)
        {
            try { Connect.ClearNotificationGroup(noteGroup); }
            catch { }
        }

        /// <summary>
        /// Puts data into a client sandbox area.
        /// </summary>
        /// <param name="area">The client data area enum.</param>
        /// <param name="def">The definition enum.</param>
        /// <param name="flag">The data set flag.</param>
        /// <param name="obj">The object to set.</param>
        public virtual void SetClientData(Enum area, Enum def, SIMCONNECT_CLIENT_DATA_SET_FLAG flag, Object obj)
        {
            // Reserved argument is passed as zero.
            try { Connect.SetClientData(area, def, flag, 0, obj); }
            catch { }
        }

        /// <summary>
        /// Requests the system state.
        /// </summary>
        /// <param name="req">The request enum.</param>
        /// <param name="act">The action enum.</param>
        public virtual void RequestSystemState(Enum req, String act)
        {
            try { Connect.RequestSystemState(req, act); }
            catch { }
        }

        /// <summary>
        /// Requests the data from a sim object.
        /// </summary>
        /// <param name="req">The request emum.</param>
        /// <param name="def">The definition enum.</param>
        /// <param name="objId">The object identifier.</param>
        /// <param name="period">The data period.</param>
        /// <param name="flag">The data flag.</param>
        public virtual int RequestDataOnSimObject(Enum req, Enum def, uint objId, SIMCONNECT_PERIOD period, SIMCONNECT_DATA_REQUEST_FLAG flag)
        {
            try
            {
                // The trailing zeros pass no origin, interval or limit.
                Connect.RequestDataOnSimObject(req, def, objId, period, flag, 0, 0, 0);
                // Unlike the other wrappers this reports failure: 0 when the call was accepted, -1
                // when it threw.
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Sets the data in a sim object.
        /// </summary>
        /// <param name="def">The definition enum.</param>
        /// <param name="objId">The object identifier.</param>
        /// <param name="flag">The data set flag.</param>
        /// <param name="obj">The object to set.</param>
        public virtual void SetDataOnSimObject(Enum def, uint objId, SIMCONNECT_DATA_SET_FLAG flag, Object obj)
        {
            try { Connect.SetDataOnSimObject(def, objId, flag, obj); }
            catch { }
        }

        /// <summary>
        /// Sends an event to SimConnect.
        /// </summary>
        /// <param name="objId">The object identifier.</param>
        /// <param name="evt">The event enum.</param>
        /// <param name="val">The data value.</param>
        /// <param name="group">The group enum.</param>
        /// <param name="flag">The event flag.</param>
        public virtual void TransmitClientEvent(uint objId, Enum evt, uint val, Enum group, SIMCONNECT_EVENT_FLAG flag)
        {
            try { Connect.TransmitClientEvent(objId, evt, val, group, flag); }
            catch { }
        }

        /// <summary>
        /// Sends an event to SimConnect with 5x data parameters.
        /// </summary>
        /// <param name="objId">The object identifier.</param>
        /// <param name="evt">The event enum.</param>
        /// <param name="group">The group enum.</param>
        /// <param name="flag">The event flag.</param>
        /// <param name="val0">The first parameter.</param>
        /// <param name="val1">The second parameter.</param>
        /// <param name="val2">The third parameter.</param>
        /// <param name="val3">The forth parameter.</param>
        /// <param name="val4">The fifth parameter.</param>
        public virtual void TransmitClientEvent_EX1(uint objId, Enum evt, Enum group, SIMCONNECT_EVENT_FLAG flag, uint val0, uint val1, uint val2, uint val3, uint val4)
        {
            try { Connect.TransmitClientEvent_EX1(objId, evt, group, flag, val0, val1, val2, val3, val4); }
            catch { }
        }

        /// <summary>
        /// Loads a flight.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        public virtual void FlightLoad(string szFileName)
        {
            try { Connect.FlightLoad(szFileName); }
            catch { }
        }

        /// <summary>
        /// Saves a flight.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        /// <param name="szTitle">The sz title.</param>
        /// <param name="szDescription">The sz description.</param>
        /// <param name="Flags">The flags.</param>
        public virtual void FlightSave(string szFileName, string szTitle, string szDescription, uint Flags)
        {
            try { Connect.FlightSave(szFileName, szTitle, szDescription, Flags); }
            catch { }
        }

        /// <summary>
        /// Adds an item to a data definition group.
        /// </summary>
        /// <param name="DefineID">The definition enum.</param>
        /// <param name="DatumName">The sim var name.</param>
        /// <param name="UnitsName">The sim var unit name.</param>
        /// <param name="DatumType">The type of the datum.</param>
        /// <param name="fEpsilon">The float epsilon.</param>
        /// <param name="DatumID">The datum identifier.</param>
        public virtual void AddToDataDefinition(Enum DefineID, String DatumName, String UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon = 0.0f, uint DatumID = 0xffffffff)
        {
            // 0xffffffff is the SimConnect value for an unused datum ID.
            try { Connect.AddToDataDefinition(DefineID, DatumName, UnitsName, DatumType, fEpsilon, DatumID); }
            catch { }
        }

        /// <summary>
        /// Maps the client event to a sim event.
        /// </summary>
        /// <param name="EventID">The event identifier.</param>
        /// <param name="EventName">Name of the event.</param>
        public virtual void MapClientEventToSimEvent(Enum EventID, String EventName = null)
        {
            try { Connect.MapClientEventToSimEvent(EventID, EventName); }
            catch { }
        }

        /// <summary>
        /// Adds an event to a notification group.
        /// </summary>
        /// <param name="GroupID">The group identifier.</param>
        /// <param name="EventID">The event identifier.</param>
        /// <param name="bMaskable">if set to <c>true</c> [b maskable].</param>
        public virtual void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable = false)
        {
            try { Connect.AddClientEventToNotificationGroup(GroupID, EventID, bMaskable); }
            catch { }
        }

        /// <summary>
        /// Registers a SimConnect data structure.
        /// </summary>
        /// <typeparam name="T">The data structure class.</typeparam>
        /// <param name="currentDef">The definition enum.</param>
        public virtual void RegisterDataDefineStruct<T>(Enum currentDef)
        {
            try { Connect.RegisterDataDefineStruct<T>(currentDef); }
            catch { }
        }

        /// <summary>
        /// Registers a SimConnect client data structure.
        /// </summary>
        /// <typeparam name="T">The class of the client data structure.</typeparam>
        /// <param name="currentDef">The definition enum.</param>
        public virtual void RegisterClientDataDefineStruct<T>(Enum currentDef)
        {
            // Client data arrives in SIMCONNECT_RECV_CLIENT_DATA messages, so the struct is
            // registered against that message type rather than the sim-object data type.
            try { Connect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(currentDef); }
            catch { }
        }

        /// <summary>
        /// Clears a SimConnect client sandbox.
        /// </summary>
        /// <param name="DefineID">The definition enum.</param>
        public virtual void ClearClientDataDefinition(Enum DefineID)
        {
            try { Connect.ClearClientDataDefinition(DefineID); }
            catch { }
        }

        /// <summary>
        /// Maps the client data name to ID.
        /// </summary>
        /// <param name="szClientDataName">Name of the sz client data.</param>
        /// <param name="ClientDataID">The client data identifier.</param>
        public virtual void MapClientDataNameToID(string szClientDataName, Enum ClientDataID)
        {
            try { Connect.MapClientDataNameToID(szClientDataName, ClientDataID); }
            catch { }
        }

        /// <summary>
        /// Adds to client data definition.
        /// </summary>
        /// <param name="DefineID">The define identifier.</param>
        /// <param name="dwOffset">The dw offset.</param>
        /// <param name="dwSizeOrType">Type of the dw size or.</param>
        /// <param name="fEpsilon">The f epsilon.</param>
        /// <param name="DatumID">The datum identifier.</param>
        public virtual void AddToClientDataDefinition(Enum DefineID, uint dwOffset, uint dwSizeOrType, float fEpsilon = 0, uint DatumID = 0xffffffff)
        {
            // 0xffffffff is the SimConnect value for an unused datum ID.
            try { Connect.AddToClientDataDefinition(DefineID, dwOffset, dwSizeOrType, fEpsilon, DatumID); }
            catch { }
        }

        /// <summary>
        /// Loads a flight plan.
        /// </summary>
        /// <param name="szFileName">Name of the sz file.</param>
        public virtual void FlightPlanLoad(string szFileName)
        {
            try { Connect.FlightPlanLoad(szFileName); }
            catch { }
        }

        /// <summary>
        /// Creates a simulation object.
        /// </summary>
        /// <param name="szContainerTitle">Name of the sz container.</param>
        /// <param name="InitPos">The initialize position.</param>
        /// <param name="RequestID">The request identifier.</param>
        public virtual void AICreateSimulatedObject(string szContainerTitle, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
            try { Connect.AICreateSimulatedObject(szContainerTitle, InitPos, RequestID); }
            catch { }
        }

        /// <summary>
        /// Removes a simulation object.
        /// </summary>
        /// <param name="objId">The object identifier.</param>
        /// <param name="RequestID">The request identifier.</param>
        public virtual void AIRemoveObject(uint objId, Enum RequestID)
        {
            try { Connect.AIRemoveObject(objId, RequestID); }
            catch { }
        }

        /// <summary>
        /// Requests a list of simulation facilities.
        /// </summary>
        /// <param name="type">The facility type.</param>
        /// <param name="RequestID">The request identifier.</param>
        public virtual void RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID)
        {
            try { Connect.RequestFacilitiesList(type, RequestID); }
            catch { }
        }

        /// <summary>
        /// Requests a list of simulation facilities with details.
        /// </summary>
        /// <param name="type">The facility type.</param>
        /// <param name="RequestID">The request identifier.</param>
        public virtual void RequestFacilitiesListEx1(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID)
        {
            try { Connect.RequestFacilitiesList_EX1(type, RequestID); }
            catch { }
        }

        /// <summary>
        /// Requests data on a simulation object type.
        /// </summary>
        /// <param name="RequestID">The request identifier.</param>
        /// <param name="DefineId">The define identifier.</param>
        /// <param name="dwRadiusMeters">The dw radius meters.</param>
        /// <param name="type">The type.</param>
        public virtual void RequestDataOnSimObjectType(Enum RequestID, Enum DefineId, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            try { Connect.RequestDataOnSimObjectType(RequestID, DefineId, dwRadiusMeters, type); }
            catch { }
        }

        /// <summary>
        /// Displays text in the simulator.
        /// </summary>
        /// <param name="type">The text type.</param>
        /// <param name="msgDuration">The duration.</param>
        /// <param name="EventId">The event identifier.</param>
        /// <param name="msgText">The text variable.</param>
        public virtual void Text(SIMCONNECT_TEXT_TYPE type, float msgDuration, Enum EventId, String msgText)
        {
            try { Connect.Text(type, msgDuration, EventId, msgText); }
            catch { }
        }
    }
}
