/*
 * Finds sim event numbers by their description and declares the data names, IDs, definition
 * numbers and packed marshaling layout for three CDU screens.
 */
using TormeLia.SimConnectDefinitions;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;

namespace TormeLia.PMDG
{
    public partial class Pmdg777MSFSEventList {

        // Get the sim event value by its description
        private int getEvtVal(string evtStr) {
            // Linear scan, and the first event whose description matches exactly and
            // case-sensitively wins, so any later duplicates are ignored.
            foreach (FlightSimEvent evt in simEvents) {
                if (evt.Description.Equals(evtStr)) {
                    // int.Parse throws if the remaining text is not an integer.
                    return int.Parse(evt.SimulatorEventName.Substring(1)); // substring 1 skips the prefix character of the event name
                }
            }
            // Zero means no match, so a caller cannot tell it apart from an event numbered 0.
            return 0;
        }

        public static string PMDG_DATA_NAME = "PMDG_777X_Data";
        public static string PMDG_CDU_0_NAME = "PMDG_777X_CDU_0";
        public static string PMDG_CDU_1_NAME = "PMDG_777X_CDU_1";
        public static string PMDG_CDU_2_NAME = "PMDG_777X_CDU_2";
        public static int PMDG_CDU_0_ID = 0x4E477835;
        public static int PMDG_CDU_1_ID = 0x4E477836;
        public static int PMDG_CDU_2_ID = 0x4E477837;

        public static int PMDG_CDU_0_DEFINITION = 0x4E477838;
        public static int PMDG_CDU_1_DEFINITION = 0x4E477839;
        public static int PMDG_CDU_2_DEFINITION = 0x4E47783A;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_CDU_Screen {
            /// <summary>
            /// 24 × 14 × 3 = 1008 bytes, and with Pack = 1 plus the trailing Powered byte the
            /// struct spans 1009 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24 * 14 * 3)]
            public byte[] row;
            public byte Powered;
        };
    }
}
