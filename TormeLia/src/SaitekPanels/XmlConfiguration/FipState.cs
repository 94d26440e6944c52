/*
 * Stores one device's Serial, Name, LedState and font size as attributes of a Fip element; the
 * class has no behaviour of its own.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Fip")]
    public class FipState
    {
        [XmlAttribute("Serial")]
        public string Serial;
        [XmlAttribute("Name")]
        public string Name;
        [XmlAttribute("LedState")]
        public Int32 LedState;
        [XmlAttribute("FontSize")]
        public Single fontSize;
    }
}
