using System.Collections.Generic;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.TFDi
{
    /// <summary>
    /// Catalogue of the TFDi MD-11's bindable commands and readable values, merged into
    /// AircraftInterfaceList like the LeonardoSH and PMDG catalogues. No list of this aircraft's
    /// events or variables is in this tree, so both lists start empty.
    /// </summary>
    public class TFDiMD11MSFSEventList
    {
        public List<FlightSimEvent> simEvents = new List<FlightSimEvent>();
        public List<FlightSimVariable> simVars = new List<FlightSimVariable>();
    }
}
