/*
 * Holds the names and numeric IDs for a SimConnect data area, plus a byte-packed struct whose
 * fixed layout lets CDU screen data be marshaled directly.
 */
using System.Runtime.InteropServices;
using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia.PMDG
{
    public partial class Pmdg737NGXEventList
    {
        // 737 NGX Data area and definition values
        public static string PMDG_DATA_NAME = "PMDG_NGX_Data";
        public static string PMDG_CDU_0_NAME = "PMDG_NGX_CDU_0";
        public static string PMDG_CDU_1_NAME = "PMDG_NGX_CDU_1";
        public static uint PMDG_DATA_ID = 0x4E473331;
        public static uint PMDG_DATA_DEFINITION = 0x4E473332;

        /// <summary>
        /// Struct for the CDU
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct PMDG_CDU_Screen
        {
            /// <summary>
            /// The array is marshaled inline at a fixed length of 24 * 6 * 7 = 1008 single bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24 * 6 * 7, ArraySubType = UnmanagedType.U1)]
            public byte[] row;

            /// <summary>
            /// Pack = 1 places this byte at offset 1008, with no padding, for 1009 bytes in all.
            /// </summary>
            public byte Powered;
        };
    }
}
