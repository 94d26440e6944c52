/*
 * Declares four public name strings and a packed struct that maps a fixed 1009-byte unmanaged
 * block onto a byte array plus one trailing byte.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.TextFormatting;
using static TormeLia.PMDG.Pmdg777EventList;

namespace TormeLia.PMDG
{
    public partial class Pmdg777EventList{
        public static string PMDG_DATA_NAME = "PMDG_777X_Data";
        public static string PMDG_CDU_0_NAME = "PMDG_777X_CDU_0";
        public static string PMDG_CDU_1_NAME = "PMDG_777X_CDU_1";
        public static string PMDG_CDU_2_NAME = "PMDG_777X_CDU_2";

        /// <summary>
        /// Pack = 1 removes padding, so Powered sits directly at offset 1008.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_CDU_Screen
        {
            /// <summary>
            /// ByValArray embeds exactly 1008 bytes inline rather than a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1008)] public byte[]
                row;
            public Byte Powered;
        }
    }
}
