/*
 * XML root wrapper that serializes a list of desktop web window definitions under one element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges
{
    [XmlRoot(ElementName = "DesktopWebList")]
    public class DesktopWebList
    {
        public List<DesktopWebDef> FipsList { get; set; }    
    }
}
