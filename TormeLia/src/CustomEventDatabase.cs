/*
 * XML root, named CustomEventDatabase, holding user-defined simulator events and simulator
 * variables.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia
{
    [XmlRoot(ElementName = "CustomEventDatabase")]
    public class CustomEventDatabase
    {
        public List<SimConnectDefinitions.FlightSimEvent> customEvents;
        public List<SimConnectDefinitions.FlightSimVariable> customVariables;
    }
}
