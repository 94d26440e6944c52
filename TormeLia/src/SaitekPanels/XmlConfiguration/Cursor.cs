/*
 * Holds the Type attribute naming a mouse area's cursor; Clone returns a new instance with the
 * same Type.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Area")]
    public class Cursor
    {
        [XmlAttribute("Type")]
        public String Type;

        public Cursor Clone()
        {
            return new Cursor()
            {
                Type = Type
            };
        }
    }
}
