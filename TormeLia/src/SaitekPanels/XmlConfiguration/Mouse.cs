/*
 * Mouse element grouping a gauge's clickable regions, each one a repeated Area child.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Mouse")]
    public class Mouse
    {
        [XmlElement(ElementName = "Area")]
        public List<Area> areas;
    }
}
