/*
 * Root FipList element holding each Fip child as a FipState entry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "FipList")]
    public class SaiFlightFip
    {
        [XmlElement("Fip")]
        public List<FipState> fiplist;
    }
}
