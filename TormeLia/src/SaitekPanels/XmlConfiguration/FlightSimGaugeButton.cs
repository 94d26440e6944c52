/*
 * One button binding with Id, Name and Event attributes; it is a plain data holder with no logic.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Button")]
    public class FlightSimGaugeButton
    {
        [XmlAttribute("Id")]
        public Int32 Id;
        
        [XmlAttribute("Name")]
        public String Name;
        
        [XmlAttribute("Event")]
        public String Event;
    }
}
