/*
 * Holds one private constant for this partial class's other parts.
 */
using Microsoft.FlightSimulator.SimConnect;

namespace TormeLia.PMDG
{
    public partial class Pmdg737MSFSEventList
    {
        /// <summary>
        /// Private, so only code inside this class can read it.
        /// </summary>
        private const int THIRD_PARTY_EVENT_ID_MIN = 0x00011000;

    }
}
