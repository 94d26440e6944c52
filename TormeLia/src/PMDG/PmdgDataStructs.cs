using System.Runtime.InteropServices;

// The PMDG aircraft publish their cockpit state in a client data area whose layout is given by
// each aircraft's own SDK header. That header is not part of this tree, so the data structs below
// hold no fields yet: ScriptHandlerWorker reads "(PMDG:name)" variables by reflection on the
// struct's fields and AircraftInterfaceList lists those fields, so with no fields nothing is read
// or listed. The fields go here, in SDK order, once the header is at hand.
namespace TormeLia.PMDG
{
    public partial class Pmdg737NGXEventList
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }
    }

    public partial class Pmdg747EventList
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }
    }

    public partial class Pmdg777EventList
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }
    }

    public partial class Pmdg777MSFSEventList
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }
    }

    public partial class Pmdg737MSFSEventList
    {
        // Client data areas of the 737 for MSFS, which keeps the NG3 names of its SDK.
        public static string PMDG_DATA_NAME = "PMDG_NG3_Data";
        public static string PMDG_CDU_0_NAME = "PMDG_NG3_CDU_0";
        public static string PMDG_CDU_1_NAME = "PMDG_NG3_CDU_1";

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }

        /// <summary>
        /// Same screen block as the other PMDG CDUs: 24 columns by 14 rows, three bytes per cell,
        /// then the power flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_CDU_Screen
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24 * 14 * 3)]
            public byte[] row;
            public byte Powered;
        }
    }

    /// <summary>
    /// PMDG 737 NG3 (the Prepar3D 737): its data area and CDU screens, read like the NGX's.
    /// </summary>
    public class Pmdg737NG3EventList
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_Datastruct
        {
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PMDG_CDU_Screen
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24 * 14 * 3)]
            public byte[] row;
            public byte Powered;
        }
    }
}
