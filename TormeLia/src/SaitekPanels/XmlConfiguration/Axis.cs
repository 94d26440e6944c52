/*
 * Holds the X, Y and PointsTo attributes of an image axis; Clone copies all three into a new
 * instance.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Axis")]
    public class Axis
    {
        [XmlAttribute("X")]
        public Single X;

        [XmlAttribute("Y")]
        public Single Y;

        [XmlAttribute("PointsTo")]
        public String PointsTo;

        /// <summary>
        /// The members are value types or immutable strings, so the copy shares nothing that can
        /// change.
        /// </summary>
        internal Axis Clone()
        {
            return new Axis()
            {
                X = X,
                Y = Y,
                PointsTo = this.PointsTo
            };
        }
    }
}
