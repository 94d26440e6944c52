/*
 * Pair of single-precision X and Y attributes; Clone, visible only inside the assembly, returns a
 * copy with the same values.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Shift")]
    public class Scale
    {
        [XmlAttribute("X")]
        public Single X;

        [XmlAttribute("Y")]
        public Single Y;

        internal Scale Clone()
        {
            return new Scale()
            {
                X = this.X,
                Y = this.Y
            };
        }
    }
}
