/*
 * Integer X and Y attributes of a Size element; Clone returns a new instance with the same values.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Size")]
    public class Size
    {
        [XmlAttribute("X")]
        public Int32 X;
        [XmlAttribute("Y")]
        public Int32 Y;

        public Size Clone()
        {
            return new Size()
            {
                X = this.X,
                Y = this.Y
            };
        }
    }
}
