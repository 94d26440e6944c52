/*
 * Holds string names for shared data areas and a fixed byte layout for marshalling CDU screen data
 * from unmanaged memory.
 */
using System.Runtime.InteropServices;

namespace TormeLia.PMDG
{
    public partial class Pmdg747EventList
    {
        public static string PMDG_DATA_NAME = "PMDG_747QOTSII_Data";
        public static string PMDG_CDU_0_NAME = "PMDG_747QOTSII_CDU_0";
        public static string PMDG_CDU_1_NAME = "PMDG_747QOTSII_CDU_1";
        public static string PMDG_CDU_2_NAME = "PMDG_747QOTSII_CDU_2";

        /// <summary>
        /// Pack = 1 leaves no padding, so the struct spans exactly 1008 + 4 = 1012 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_CDU_Screen
        {
            /// <summary>
            /// Marshalled inline as exactly 1008 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1008)]
            public byte[] row;
            public byte Powered;
            public byte MenuVirtualPower;
            public byte Disabled;
            public byte isMonochrome;
        }
    }
}
