/*
 * Implements every SimConnectWrapper operation shown here as a no-op, so code that holds a
 * SimConnectWrapper can call it without a simulator connection. The constructor passes null to the
 * base constructor, and no override reads or writes any state. Data requests and sends, data
 * definitions, event mappings and transmissions, notification groups, AI object calls, flight
 * saves, flight plan loads and text messages are all dropped. The one value-returning call,
 * RequestDataOnSimObject, reports 0. Dispose has nothing to release, since nothing is opened.
 */
using System;

using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia
{
    public class SimConnectWrapperOffline : SimConnectWrapper
    {
        /// <summary>
        /// Passes null to the base constructor; none of the overrides below uses anything the base
        /// holds.
        /// </summary>
        public SimConnectWrapperOffline() : base(null)
        {
        }

        public override void Dispose()
        {
        }

        public override void RequestClientData(Enum area, Enum req, Enum def, SIMCONNECT_CLIENT_DATA_PERIOD period, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG flag)
        {
        }

        public override void ClearDataDefinition(Enum area)
        {
        }

        public override void SetClientData(Enum area, Enum def, SIMCONNECT_CLIENT_DATA_SET_FLAG flag, object obj)
        {
        }

        public override void RequestSystemState(Enum req, String act)
        {
        }

        /// <summary>
        /// Returns 0 whatever the request, definition, object id, period or flags, without asking
        /// for any data.
        /// </summary>
        public override int RequestDataOnSimObject(Enum req, Enum def, UInt32 objId, SIMCONNECT_PERIOD period, SIMCONNECT_DATA_REQUEST_FLAG flag)
        {
            return 0;
        }

        public override void SetDataOnSimObject(Enum def, UInt32 objId, SIMCONNECT_DATA_SET_FLAG flag, object obj)
        {
        }

        public override void TransmitClientEvent(UInt32 objId, Enum evt, UInt32 val, Enum group, SIMCONNECT_EVENT_FLAG flag)
        {
        }

        /// <summary>
        /// The five extra values are ignored just like the single value of TransmitClientEvent.
        /// </summary>
        public override void TransmitClientEvent_EX1(UInt32 objId, Enum evt, Enum group, SIMCONNECT_EVENT_FLAG flag, uint val0, uint val1, uint val2, uint val3, uint val4)
        {
        }

        public override void FlightSave(String szFileName, String szTitle, String szDescription, UInt32 Flags)
        {
        }

        public override void ClearNotificationGroup(Enum noteGroup)
        {
        }

        public override void AddToDataDefinition(Enum DefineID, String DatumName, String UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, UInt32 DatumID)
        {
        }

        public override void MapClientEventToSimEvent(Enum EventID, String EventName)
        {
        }

        public override void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable)
        {
        }

        /// <summary>
        /// T is never inspected, so whatever type is given, no layout is registered.
        /// </summary>
        public override void RegisterDataDefineStruct<T>(Enum currentDef)
        {
        }

        /// <summary>
        /// Same as RegisterDataDefineStruct: the type argument is accepted and ignored.
        /// </summary>
        public override void RegisterClientDataDefineStruct<T>(Enum currentDef)
        {
        }

        public override void ClearClientDataDefinition(Enum DefineID)
        {
        }

        public override void MapClientDataNameToID(String szClientDataName, Enum ClientDataID)
        {
        }

        public override void AddToClientDataDefinition(Enum DefineID, UInt32 dwOffset, UInt32 dwSizeOrType, float fEpsilon, UInt32 DatumID)
        {
        }

        public override void FlightPlanLoad(String szFileName)
        {
        }

        public override void AICreateSimulatedObject(String szContainerTitle, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID)
        {
        }

        public override void AIRemoveObject(UInt32 objId, Enum RequestID)
        {
        }

        /// <summary>
        /// Text messages are dropped; nothing is shown or recorded.
        /// </summary>
        public override void Text(SIMCONNECT_TEXT_TYPE type, float msgDuration, Enum EventId, String msgText)
        {
        }

        public override void RequestFacilitiesListEx1(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID)
        {
        }
    }
}
