/*
 * Click action read from XML: an Event name and a Repeat flag as attributes, and an optional Value
 * element.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Click")]
    public class Click
    {
        [XmlAttribute("Event")]
        public String Event;
        [XmlElement("Value")]
        public Value Value;
        [XmlAttribute("Repeat")]
        public String Repeat;

        /// <summary>
        /// The Value is cloned, so the copy can be edited apart from the source.
        /// </summary>
        public Click Clone()
        {
            return new Click()
            {
                Event = Event,
                Value = this.Value != null ? this.Value.Clone() : null,
                Repeat = Repeat
            };
        }
    }
}
