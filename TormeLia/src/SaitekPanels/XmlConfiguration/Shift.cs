/*
 * Shift of an element driven by a Value, optionally with a Scale element and a nonlinearity table.
 */
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Shift")]
    public class Shift
    {
        [XmlElement(ElementName = "Value")]
        public Value Value;

        [XmlElement(ElementName = "Scale")]
        public Scale Scale;

        [XmlElement(ElementName = "Nonlinearity")]
        public Nonlinearity nonLinearity;

        public Shift Clone()
        {
            // Parts that are null on the source stay null on the copy; present parts are cloned,
            // so the copy shares none of them.
            Shift k = new Shift();
            if (Value != null)
            {
                k.Value = Value.Clone();
            }
            if (Scale != null)
            {
                k.Scale = Scale.Clone();
            }
            if (nonLinearity != null)
            {
                k.nonLinearity = nonLinearity.Clone();
            }
            return k;
        }
    }
}
