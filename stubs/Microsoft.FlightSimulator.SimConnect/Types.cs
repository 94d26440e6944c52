// Stand-in for Microsoft.FlightSimulator.SimConnect: the message records, structs and enums the
// program's handlers read. No simulator runs here, so none of these records is ever received.
using System;

namespace Microsoft.FlightSimulator.SimConnect
{
    // The values the program names, with the numbers the simulator gives them.
    public enum SIMCONNECT_DATATYPE { INT64 = 2, FLOAT64 = 4, STRING32 = 6, STRING64 = 7, STRING256 = 9, WAYPOINT = 14 }
    public enum SIMCONNECT_PERIOD { NEVER = 0, ONCE = 1, VISUAL_FRAME = 2, SECOND = 4 }
    public enum SIMCONNECT_CLIENT_DATA_PERIOD { NEVER = 0, ONCE = 1, VISUAL_FRAME = 2, ON_SET = 3, SECOND = 4 }
    [Flags] public enum SIMCONNECT_DATA_REQUEST_FLAG : uint { DEFAULT = 0, TAGGED = 2 }
    [Flags] public enum SIMCONNECT_CLIENT_DATA_REQUEST_FLAG : uint { DEFAULT = 0, CHANGED = 1 }
    [Flags] public enum SIMCONNECT_DATA_SET_FLAG : uint { DEFAULT = 0 }
    [Flags] public enum SIMCONNECT_CLIENT_DATA_SET_FLAG : uint { DEFAULT = 0 }
    [Flags] public enum SIMCONNECT_CREATE_CLIENT_DATA_FLAG : uint { DEFAULT = 0 }
    [Flags] public enum SIMCONNECT_EVENT_FLAG : uint { DEFAULT = 0, GROUPID_IS_PRIORITY = 0x10 }
    public enum SIMCONNECT_FACILITY_LIST_TYPE { AIRPORT = 0, WAYPOINT = 1, NDB = 2, VOR = 3 }
    public enum SIMCONNECT_SIMOBJECT_TYPE { AIRCRAFT = 2 }
    public enum SIMCONNECT_TEXT_TYPE { PRINT_WHITE = 0x101 }
    [Flags] public enum SIMCONNECT_WAYPOINT_FLAGS : uint { SPEED_REQUESTED = 0x04, ON_GROUND = 0x00100000, WRAP_TO_FIRST = 0x00400000 }
    public enum SIMCONNECT_INPUT_EVENT_TYPE { DOUBLE = 0 }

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
    }

    public struct SIMCONNECT_DATA_FACILITY_NDB
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint fFrequency;
    }

    public struct SIMCONNECT_DATA_FACILITY_VOR
    {
        public string Ident;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public uint fFrequency;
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

    /// <summary>
    /// The real SIMCONNECT_RECV carries dwSize, dwVersion and dwID, which tell what kind of record
    /// was received; this stub's base record has no field.
    /// </summary>
    public class SIMCONNECT_RECV { }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
        public string szApplicationName;
        public uint dwApplicationVersionMajor;
        public uint dwApplicationVersionMinor;
        public uint dwSimConnectVersionMajor;
        public uint dwSimConnectVersionMinor;
        public uint dwSimConnectBuildMajor;
        public uint dwSimConnectBuildMinor;
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
        public uint dwSendID;
    }

    /// <summary>
    /// The real event record also carries uGroupID, the notification group of the event; this stub
    /// leaves it out.
    /// </summary>
    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uEventID;
        public uint dwData;
    }

    public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
    {
        public string szFileName;
    }

    public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public string szString;
    }

    /// <summary>
    /// The real record also carries the definition id, flags and the entry-number and out-of counts
    /// of a multi-part answer; this stub holds only request id, object id and data.
    /// </summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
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
        public SIMCONNECT_INPUT_EVENT_TYPE eType;
        public object[] Value;
    }

    public class SIMCONNECT_RECV_SUBSCRIBE_INPUT_EVENT : SIMCONNECT_RECV
    {
        public ulong Hash;
        public object[] Value;
    }
}
