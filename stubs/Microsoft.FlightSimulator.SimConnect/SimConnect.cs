// Stand-in for Microsoft.FlightSimulator.SimConnect, the flight simulator's managed client library.
// The simulator is a host program that is not here: opening a connection fails with a COMException,
// as the real library does when no simulator runs, so the program's own "waiting for SimConnect"
// and offline paths run. On Windows the real DLL takes the place of this assembly.
using System;
using System.Runtime.InteropServices;
using System.Threading;

// The events are raised by messages from the simulator, which never come here.
#pragma warning disable CS0067

namespace Microsoft.FlightSimulator.SimConnect
{
    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_UNUSED = 0xFFFFFFFF;
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;
        public const uint SIMCONNECT_GROUP_PRIORITY_HIGHEST = 1;
        public const uint SIMCONNECT_GROUP_PRIORITY_HIGHEST_MASKABLE = 10000000;

        // E_FAIL, the error the real library reports when it finds no simulator to open.
        private const int E_FAIL = unchecked((int)0x80004005);

        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);
        public delegate void RecvEventFilenameEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data);
        public delegate void RecvSystemStateEventHandler(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE data);
        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        public delegate void RecvClientDataEventHandler(SimConnect sender, SIMCONNECT_RECV_CLIENT_DATA data);
        public delegate void RecvAssignedObjectIdEventHandler(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data);
        public delegate void RecvAirportListEventHandler(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data);
        public delegate void RecvNdbListEventHandler(SimConnect sender, SIMCONNECT_RECV_NDB_LIST data);
        public delegate void RecvVorListEventHandler(SimConnect sender, SIMCONNECT_RECV_VOR_LIST data);
        public delegate void RecvWaypointListEventHandler(SimConnect sender, SIMCONNECT_RECV_WAYPOINT_LIST data);
        public delegate void RecvWeatherObservationEventHandler(SimConnect sender, SIMCONNECT_RECV_WEATHER_OBSERVATION data);
        public delegate void RecvEnumerateInputEventsEventHandler(SimConnect sender, SIMCONNECT_RECV_ENUMERATE_INPUT_EVENTS data);
        public delegate void RecvEnumerateInputEventParamsEventHandler(SimConnect sender, SIMCONNECT_RECV_ENUMERATE_INPUT_EVENT_PARAMS data);
        public delegate void RecvGetInputEventEventHandler(SimConnect sender, SIMCONNECT_RECV_GET_INPUT_EVENT data);
        public delegate void RecvSubscribeInputEventEventHandler(SimConnect sender, SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT data);

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvEventEventHandler OnRecvEvent;
        public event RecvEventFilenameEventHandler OnRecvEventFilename;
        public event RecvSystemStateEventHandler OnRecvSystemState;
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        public event RecvClientDataEventHandler OnRecvClientData;
        public event RecvAssignedObjectIdEventHandler OnRecvAssignedObjectId;
        public event RecvAirportListEventHandler OnRecvAirportList;
        public event RecvNdbListEventHandler OnRecvNdbList;
        public event RecvVorListEventHandler OnRecvVorList;
        public event RecvWaypointListEventHandler OnRecvWaypointList;
        public event RecvWeatherObservationEventHandler OnRecvWeatherObservation;
        public event RecvEnumerateInputEventsEventHandler OnRecvEnumerateInputEvents;
        public event RecvEnumerateInputEventParamsEventHandler OnRecvEnumerateInputEventParams;
        public event RecvGetInputEventEventHandler OnRecvGetInputEvent;
        public event RecvSubscribeInputEventEventHandler OnRecvSubscribeInputEvent;

        /// <summary>Opens a connection to the simulator; none runs here, so this always fails.</summary>
        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            throw new COMException("No simulator is running to connect to.", E_FAIL);
        }

        // No instance can be opened, so every call below reports the missing connection.
        private static COMException NotOpen() => new COMException("SimConnect is not connected.", E_FAIL);

        public void Dispose() { }

        /// <summary>
        /// In the real library, ReceiveMessage dispatches queued simulator messages to the OnRecv
        /// events. Here it and every call after it throw without reading their arguments, and they
        /// can't be reached at all because the constructor never returns an instance.
        /// </summary>
        public void ReceiveMessage() => throw NotOpen();
        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID) => throw NotOpen();
        public void RegisterDataDefineStruct<T>(Enum dwID) => throw NotOpen();
        public void RegisterStruct<RECV, T>(Enum dwID) where RECV : SIMCONNECT_RECV => throw NotOpen();
        public void ClearDataDefinition(Enum DefineID) => throw NotOpen();
        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit) => throw NotOpen();
        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type) => throw NotOpen();
        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet) => throw NotOpen();
        public void MapClientEventToSimEvent(Enum EventID, string EventName) => throw NotOpen();
        public void TransmitClientEvent(uint ObjectID, Enum EventID, uint dwData, Enum GroupID, SIMCONNECT_EVENT_FLAG Flags) => throw NotOpen();
        public void TransmitClientEvent_EX1(uint ObjectID, Enum EventID, Enum GroupID, SIMCONNECT_EVENT_FLAG Flags, uint dwData0, uint dwData1, uint dwData2, uint dwData3, uint dwData4) => throw NotOpen();
        public void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable) => throw NotOpen();
        public void ClearNotificationGroup(Enum GroupID) => throw NotOpen();
        public void SetNotificationGroupPriority(Enum GroupID, uint uPriority) => throw NotOpen();
        public void SubscribeToSystemEvent(Enum EventID, string SystemEventName) => throw NotOpen();
        public void RequestSystemState(Enum RequestID, string szState) => throw NotOpen();
        public void MapInputEventToClientEvent(Enum GroupID, string szInputDefinition, Enum DownEventID, uint DownValue, Enum UpEventID, uint UpValue, bool bMaskable) => throw NotOpen();
        public void RemoveInputEvent(Enum GroupID, string szInputDefinition) => throw NotOpen();
        public void SetInputGroupState(Enum GroupID, uint dwState) => throw NotOpen();
        public void SetInputGroupPriority(Enum GroupID, uint uPriority) => throw NotOpen();
        public void MapClientDataNameToID(string szClientDataName, Enum ClientDataID) => throw NotOpen();
        public void CreateClientData(Enum ClientDataID, uint dwSize, SIMCONNECT_CREATE_CLIENT_DATA_FLAG Flags) => throw NotOpen();
        public void AddToClientDataDefinition(Enum DefineID, uint dwOffset, uint dwSizeOrType, float fEpsilon, uint DatumID) => throw NotOpen();
        public void ClearClientDataDefinition(Enum DefineID) => throw NotOpen();
        public void RequestClientData(Enum ClientDataID, Enum RequestID, Enum DefineID, SIMCONNECT_CLIENT_DATA_PERIOD Period, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit) => throw NotOpen();
        public void SetClientData(Enum ClientDataID, Enum DefineID, SIMCONNECT_CLIENT_DATA_SET_FLAG Flags, uint dwReserved, object pDataSet) => throw NotOpen();
        public void FlightLoad(string szFileName) => throw NotOpen();
        public void FlightSave(string szFileName, string szTitle, string szDescription, uint Flags) => throw NotOpen();
        public void FlightPlanLoad(string szFileName) => throw NotOpen();
        public void AICreateSimulatedObject(string szContainerTitle, SIMCONNECT_DATA_INITPOSITION InitPos, Enum RequestID) => throw NotOpen();
        public void AIRemoveObject(uint ObjectID, Enum RequestID) => throw NotOpen();
        public void RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID) => throw NotOpen();
        public void RequestFacilitiesList_EX1(SIMCONNECT_FACILITY_LIST_TYPE type, Enum RequestID) => throw NotOpen();
        public void Text(SIMCONNECT_TEXT_TYPE type, float fTimeSeconds, Enum EventID, object pDataSet) => throw NotOpen();
        public void WeatherRequestObservationAtNearestStation(Enum RequestID, float lat, float lon) => throw NotOpen();
        public void WeatherRequestInterpolatedObservation(Enum RequestID, float lat, float lon, float alt) => throw NotOpen();
        public void WeatherRequestObservationAtStation(Enum RequestID, string szICAO) => throw NotOpen();
        public void WeatherSetObservation(uint Seconds, string szMETAR) => throw NotOpen();
        public void WeatherSetModeTheme(string szThemeName) => throw NotOpen();
        public void WeatherSetModeGlobal() => throw NotOpen();
        public void WeatherSetModeCustom() => throw NotOpen();
        public void EnumerateInputEvents(Enum RequestID) => throw NotOpen();
        public void GetInputEvent(Enum RequestID, ulong Hash) => throw NotOpen();
        public void SetInputEvent(ulong Hash, object Value) => throw NotOpen();
        public void SubscribeInputEvent(ulong Hash) => throw NotOpen();
        public void UnsubscribeInputEvent(ulong Hash) => throw NotOpen();
    }
}
