/*
 * Holds state shared across the MainWindow partial class and the identifier and layout types it
 * exchanges with SimConnect. Static concurrent queues can be filled and drained from different
 * threads; they carry input events, port names, executable paths, offline-mode names and wear
 * configurations. Plain static lists hold web API servers, their active flags and plugin handlers.
 * The enums give numeric IDs for events, data requests, definitions, client data areas, input
 * groups and notification groups. The structs fix the byte layout of the data SimConnect copies
 * in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using System.Timers;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using System.Management;
using System.IO.Ports;
using System.Speech.Synthesis;
using NAudio.Midi;
using NAudio.Wave;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using HidLibrary;
using System.Drawing;
using System.Drawing.Drawing2D;
using Image = System.Drawing.Image;
using System.Collections.Concurrent;

using NAudio.CoreAudioApi;
using SharpDX.DirectInput;
using SharpDX.Win32;
using SharpDX.XInput;
using System.Windows.Interop;
using Candle;
using System.Net.Sockets;
using System.Web;
using System.Security.Cryptography;
using System.Diagnostics.Eventing.Reader;

namespace TormeLia
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    /// 

    public partial class MainWindow : Window
    {

        /// <summary>
        /// ConcurrentQueue allows enqueue and dequeue from different threads without extra locking.
        /// Being static and readonly, the queue is one shared instance and only its contents
        /// change.
        /// </summary>
        public static readonly ConcurrentQueue<InputEvent> _InputEventQueue = new ConcurrentQueue<InputEvent>();
        public static readonly ConcurrentQueue<String> _webApiPorts = new ConcurrentQueue<String>();
        /// <summary>
        /// Unlike the queues, List&lt;T&gt; gives no thread synchronisation. The field is also not
        /// readonly, so the whole list can be replaced as well as changed.
        /// </summary>
        public static List <WebAPI.WebAPIAjaxServer> webApiHandler = new List <WebAPI.WebAPIAjaxServer> ();
        public static List<bool> webApiHandlerActive = new List<bool> ();
        public static readonly ConcurrentQueue<String> _pluginExes = new ConcurrentQueue<String>();
        public static List<Plugins.PluginHandler> pluginHandler = new List<Plugins.PluginHandler> ();

        public static readonly ConcurrentQueue<String> _offlineModeOnScripts = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<String> _offlineModeOnDeskFips = new ConcurrentQueue<string> ();
        public static readonly ConcurrentQueue<String> _offlineModeOnDeskWebs = new ConcurrentQueue<string> ();
        public static readonly ConcurrentQueue<String> _offlineModeOnWebFips = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<String> _offlineModeOnSaitekPanels = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<String> _offlineModeOnSaitekFips = new ConcurrentQueue<string>();
        public static readonly ConcurrentQueue<WearAndTear.WTConfig> _wtConf = new ConcurrentQueue<WearAndTear.WTConfig>();

        /// <summary>
        /// Members without explicit values are numbered by position from 0, so NO_EVENT is 0 and
        /// OFFLINE_MODE_DUMMY_EVENT is 23.
        /// </summary>
        public enum EVENTS
        {
            NO_EVENT,
            PAUSE,
            CRASHED,
            FLIGHTLOAD,
            AIRCRAFTLOAD,
            FLIGHTPLANLOAD,
            SIMSTART,
            SIMSTOP,
            SIM,
            VIEW,
            SLEW_TOGGLE,
            MFD_ZOOM_IN,
            MFD_ZOOM_OUT,
            MFD_PAGE_UP,
            MFD_PAGE_DOWN,
            MFD_SHOW_APTS,
            MFD_SHOW_VORS,
            MFD_SHOW_NDBS,
            MFD_SHOW_WPTS,
            MFD_SHOW_TCAS,
            GPS_FLIGHTPLAN_BUTTON,
            SCREENSHOT,
            DISPLAY_FLIGHTPLAN,
            OFFLINE_MODE_DUMMY_EVENT,
            /// <summary>
            /// Names the receiving handlers use for the events subscribed and bound above.
            /// </summary>
            AIRCRAFT_LOADED = AIRCRAFTLOAD,
            FLIGHT_PLAN_ACTIVATED = FLIGHTPLANLOAD,
            PAUSE_EX1 = PAUSE,
            AORMFDANGLE_START = MFD_ZOOM_IN,
            AORMFDANGLE_STOP = MFD_ZOOM_OUT,
            AORMFDMENU = MFD_PAGE_UP,
            AORMFDBACK = MFD_PAGE_DOWN,
            AORMFDAIRPORT = MFD_SHOW_APTS,
            AORMFDVOR = MFD_SHOW_VORS,
            AORMFDNDB = MFD_SHOW_NDBS,
            AORMFDWAYPOINT = MFD_SHOW_WPTS,
            AORMFDTCAS = MFD_SHOW_TCAS,
            RELOAD_FLIGHTPLAN = GPS_FLIGHTPLAN_BUTTON,
            PRINT_SCREEN = SCREENSHOT,
            ACTIVATE_FLIGHTPLAN = DISPLAY_FLIGHTPLAN,
            /// <summary>
            /// The range 1000 to 4999 lies above every named member, the highest being 23, so
            /// numbers taken from it cannot clash with them.
            /// </summary>
            ASSIGNED_EVENT_BASE = 1000,
            ASSIGNED_EVENT_END = 4999
        };
        public enum DATA_REQUESTS
        {
            REQUEST_AC_DATA,
            SYSTEM_STATE,
            USER_DATA_LOOP,
            POSINIT_LOOP,
            FLIGHTPLAN_ACTIVE,
            WEB_API_UPDATE_LOOP,
            RELOAD_FLIGHTPLAN_LOOP,
            GET_LVAR_DEFS,
            GET_EVENTS,
            GET_INPUT_EVENTS,
            GET_INPUT_EVENT_VALUE
        }
        /// <summary>
        /// Named definitions run from 0 to 6, and the 1000 to 4999 range likewise stays clear of
        /// them.
        /// </summary>
        public enum DEFINITIONS
        {
            NO_DEFINITION,
            AC_DATA,
            USER_DATA,
            VARIABLE_GET_DATA,
            INPUT_EVENT_VAR,
            CAUSE_ERROR,
            JSON_STRING,
            ASSIGNED_VARIABLE_BASE = 1000,
            ASSIGNED_VARIABLE_END = 4999
        };
        public enum CLIENT_DATA_AREAS
        {
            JSON_LVAR_DEF_CLIENT_AREA = 3
        };
        public enum INPUT_GROUPS
        {
            HOTKEY_GROUP
        }
        public enum INPUT_EVENTS
        {
            /// <summary>
            /// NOOP is fixed at 300, which keeps it apart from the hotkey range 1000 to 4999.
            /// </summary>
            NOOP = 300,
            HOTKEY_EVENT_BASE = 1000,
            HOTKEY_EVENT_END = 4999
        }
        public enum NOTIFICATION_GROUPS
        {
            EVENT_GROUP,
            MIDI_GROUP,
            GPS_GROUP,
        }

        public enum InputEventType
        {
            DOUBLE,
            STRING
        }
        /// <summary>
        /// Holds a single double, so the struct is 8 bytes long.
        /// </summary>
        private struct GetInputEventDouble
        { //Gives for every InputEvent separate variables
            public double value;
        }

        private struct GetInputEventString
        {  //Gives for every InputEvent separate variables
            /// <summary>
            /// ByValTStr with SizeConst 256 marshals the string as a fixed 256-character buffer
            /// inside the struct, and longer text is cut off.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string value;
        };



        /// <summary>
        /// Sequential layout with Pack = 1 places fields in declared order with no padding, so the
        /// struct matches the raw bytes field by field. The title and category buffers, 256
        /// characters each, follow each other directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string category;
        };
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct axisValueStruct
        {
            public double dValue;
        };

        /// <summary>
        /// Four doubles followed by two Int64 fields give 48 bytes with no padding. Reordering a
        /// field or changing its type shifts every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct userDataStruct
        {
            public double latitude;
            public double longitude;
            public double altitude;
            public double staticCG;
            public Int64 groundSpeed;
            public Int64 simOnGround;
        };
        /// <summary>
        /// json is marshalled as an inline byte array of exactly CLIENT_AREA_SIZE bytes, not as a
        /// pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct caJsonStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = CLIENT_AREA_SIZE)]
            public byte[] json;
        }

        /// <summary>
        /// Two 32-bit ints in order, the same shape as the Win32 POINT structure.
        /// </summary>
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }
    }
}
