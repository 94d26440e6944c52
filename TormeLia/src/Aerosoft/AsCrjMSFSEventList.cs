using System.Runtime.InteropServices;

namespace TormeLia.Aerosoft
{
    /// <summary>
    /// Aerosoft CRJ for MSFS. Only its CDU screens are read (client data areas "ASCRJ CDU1 Data"
    /// and "ASCRJ CDU2 Data", mapped in ScriptHandlerWorker); no event list of the aircraft is in
    /// this tree, so the class holds just the screen block.
    /// </summary>
    public class AsCrjMSFSEventList
    {
        /// <summary>
        /// One CDU screen: 24 columns by 14 rows, two bytes per cell (character, then attribute),
        /// as StreamAsCRJCduScreen reads it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cduDataStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24 * 14 * 2, ArraySubType = UnmanagedType.U1)]
            public byte[] cdu;
        }
    }
}
