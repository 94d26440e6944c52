/*
 * X and Y coordinates read as attributes of a Position element; Clone returns a new instance with
 * the same values.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Position")]
    public class Position
    {
        [XmlAttribute("X")]
        public Single X;

        [XmlAttribute("Y")]
        public Single Y;

        public Position Clone()
        {
            return new Position()
            {
                X = X,
                Y = Y
            };
        }
    }
}
