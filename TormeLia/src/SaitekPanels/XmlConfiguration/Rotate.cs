/*
 * Rotation of an element driven by a Value, with an optional nonlinearity table; Clone deep-copies
 * both and keeps absent parts null.
 */
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Rotate")]
    public class Rotate
    {
        [XmlElement(ElementName = "Value")]
        public Value Value;


        [XmlElement(ElementName = "Nonlinearity")]
        public Nonlinearity nonLinearity;

        public Rotate Clone()
        {
            return new Rotate()
            {
                Value = this.Value != null ? this.Value.Clone() : null,
                nonLinearity = nonLinearity != null ? nonLinearity.Clone() : null,
            };
        }
    }
}
