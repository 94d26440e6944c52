// Stand-in for Microsoft.FlightSimulator.SimConnect: the message records, structs and enums the
// program's handlers read. No simulator runs here, so none of these records is ever received.
using System;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE { INVALID, INT32, INT64, FLOAT32, FLOAT64, STRING8, STRING32, STRING64, STRING128, STRING256, STRING260, STRINGV, INITPOSITION, MARKERSTATE, WAYPOINT, LATLONALT, XYZ }
    public enum SIMCONNECT_PERIOD { NEVER, ONCE, VISUAL_FRAME, SIM_FRAME, SECOND }
    public enum SIMCONNECT_CLIENT_DATA_PERIOD { NEVER, ONCE, VISUAL_FRAME, ON_SET, SECOND }
    [Flags] public enum SIMCONNECT_DATA_REQUEST_FLAG : uint { DEFAULT = 0, CHANGED = 1, TAGGED = 2 }
    [Flags] public enum SIMCONNECT_CLIENT_DATA_REQUEST_FLAG : uint { DEFAULT = 0, CHANGED = 1, TAGGED = 2 }
    [Flags] public enum SIMCONNECT_DATA_SET_FLAG : uint { DEFAULT = 0, TAGGED = 1 }
    [Flags] public enum SIMCONNECT_CLIENT_DATA_SET_FLAG : uint { DEFAULT = 0, TAGGED = 1 }
    [Flags] public enum SIMCONNECT_CREATE_CLIENT_DATA_FLAG : uint { DEFAULT = 0, READ_ONLY = 1 }
    [Flags] public enum SIMCONNECT_EVENT_FLAG : uint { DEFAULT = 0, FAST_REPEAT_TIMER = 1, SLOW_REPEAT_TIMER = 2, GROUPID_IS_PRIORITY = 0x10 }
    public enum SIMCONNECT_FACILITY_LIST_TYPE { AIRPORT, WAYPOINT, NDB, VOR, COUNT }
    public enum SIMCONNECT_SIMOBJECT_TYPE { USER, ALL, AIRCRAFT, HELICOPTER, BOAT, GROUND }
    public enum SIMCONNECT_TEXT_TYPE { SCROLL_BLACK, PRINT_BLACK = 0x100 }
    [Flags] public enum SIMCONNECT_WAYPOINT_FLAGS : uint { NONE = 0, SPEED_REQUESTED = 0x04, THROTTLE_REQUESTED = 0x08, COMPUTE_VERTICAL_SPEED = 0x10, ALTITUDE_IS_AGL = 0x20, ON_GROUND = 0x00100000, REVERSE = 0x00200000, WRAP_TO_FIRST = 0x00400000 }
    public enum SIMCONNECT_INPUT_EVENT_TYPE { DOUBLE, STRING }

    public struct SIMCONNECT_DATA_INITPOSITION
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Pitch;
        public double Bank;
        public double Heading;
        public uint OnGround;
        public uint Airspeed;
    }

    public struct SIMCONNECT_DATA_WAYPOINT
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint Flags;
        public double ktsSpeed;
        public double percentThrottle;
    }

    public struct SIMCONNECT_DATA_FACILITY_AIRPORT
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    public struct SIMCONNECT_DATA_FACILITY_WAYPOINT
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public float fMagVar;
    }

    public struct SIMCONNECT_DATA_FACILITY_NDB
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public float fMagVar;
        public uint fFrequency;
    }

    public struct SIMCONNECT_DATA_FACILITY_VOR
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public float fMagVar;
        public uint fFrequency;
        public uint Flags;
        public float fLocalizer;
        public double GlideLat;
        public double GlideLon;
        public double GlideAlt;
        public float fGlideSlopeAngle;
    }

    public struct SIMCONNECT_INPUT_EVENT_DESCRIPTOR
    {
        public string Name;
        public ulong Hash;
        public SIMCONNECT_INPUT_EVENT_TYPE eType;
    }

    public class SIMCONNECT_RECV
    {
        public uint dwSize;
        public uint dwVersion;
        public uint dwID;
    }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
        public string szApplicationName;
        public uint dwApplicationVersionMajor;
        public uint dwApplicationVersionMinor;
        public uint dwApplicationBuildMajor;
        public uint dwApplicationBuildMinor;
        public uint dwSimConnectVersionMajor;
        public uint dwSimConnectVersionMinor;
        public uint dwSimConnectBuildMajor;
        public uint dwSimConnectBuildMinor;
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
        public uint dwSendID;
        public uint dwIndex;
    }

    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uGroupID;
        public uint uEventID;
        public uint dwData;
    }

    public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
    {
        public string szFileName;
        public uint dwFlags;
    }

    public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwInteger;
        public float fFloat;
        public string szString;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
        public uint dwDefineID;
        public uint dwFlags;
        public uint dwentrynumber;
        public uint dwoutof;
        public uint dwDefineCount;
        public object[] dwData;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA { }

    public class SIMCONNECT_RECV_CLIENT_DATA : SIMCONNECT_RECV_SIMOBJECT_DATA { }

    public class SIMCONNECT_RECV_ASSIGNED_OBJECT_ID : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
    }

    public class SIMCONNECT_RECV_WEATHER_OBSERVATION : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public string szMetar;
    }

    public class SIMCONNECT_RECV_FACILITIES_LIST : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwArraySize;
        public uint dwEntryNumber;
        public uint dwOutOf;
        public object[] rgData;
    }

    public class SIMCONNECT_RECV_AIRPORT_LIST : SIMCONNECT_RECV_FACILITIES_LIST { }
    public class SIMCONNECT_RECV_WAYPOINT_LIST : SIMCONNECT_RECV_FACILITIES_LIST { }
    public class SIMCONNECT_RECV_NDB_LIST : SIMCONNECT_RECV_FACILITIES_LIST { }
    public class SIMCONNECT_RECV_VOR_LIST : SIMCONNECT_RECV_FACILITIES_LIST { }
    public class SIMCONNECT_RECV_ENUMERATE_INPUT_EVENTS : SIMCONNECT_RECV_FACILITIES_LIST { }

    public class SIMCONNECT_RECV_ENUMERATE_INPUT_EVENT_PARAMS : SIMCONNECT_RECV
    {
        public ulong Hash;
        public string Value;
    }

    public class SIMCONNECT_RECV_GET_INPUT_EVENT : SIMCONNECT_RECV
    {
        public uint RequestID;
        public SIMCONNECT_INPUT_EVENT_TYPE eType;
        public object[] Value;
    }

    public class SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT : SIMCONNECT_RECV
    {
        public ulong Hash;
        public SIMCONNECT_INPUT_EVENT_TYPE eType;
        public object[] Value;
    }
}
