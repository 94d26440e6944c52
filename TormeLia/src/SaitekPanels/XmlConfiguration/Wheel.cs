/*
 * Wheel actions read from XML: UpEvent and DownEvent attributes, each with an optional ValueUp or
 * ValueDown element. Clone copies the events and clones each present value, leaving absent ones
 * null.
 */
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Wheel")]
    public class Wheel
    {
        [XmlAttribute("UpEvent")]
        public string UpEvent;
        [XmlElement("ValueUp")]
        public Value ValueUp;
        [XmlAttribute("DownEvent")]
        public string DownEvent;
        [XmlElement("ValueDown")]
        public Value ValueDown;

        internal Wheel Clone()
        {
            return new Wheel()
            {
                UpEvent = UpEvent,
                ValueUp = ValueUp != null ? ValueUp.Clone() : null,
                DownEvent = DownEvent,
                ValueDown = ValueDown != null ? ValueDown.Clone() : null
            };
        }
    }
}
