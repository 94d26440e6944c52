/*
 * Root GaugeList element holding each Gauge child as a FlightSimGauge entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "GaugeList")]
    public class LogiFlightSim
    {
        [XmlElement(ElementName = "Gauge")]
        public List<FlightSimGauge> GaugeList;
    }
}
