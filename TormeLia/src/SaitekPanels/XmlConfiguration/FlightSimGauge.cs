/*
 * Entry in the gauge list file: a timeout, the folder and file of a gauge definition, and button
 * bindings as repeated Button elements. The loaded GaugeDefinition and the base folder exist only
 * at runtime. ToString and CompareTo both use the loaded definition's Name, so sorting orders
 * gauges by name once their definitions are loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Gauge")]
    public class FlightSimGauge : IComparable<FlightSimGauge>
    {
        [XmlAttribute("Timeout")]
        public Int32 Timeout;
        
        [XmlAttribute("RootFolder")]
        public String RootFolder;
        
        [XmlAttribute("File")]
        public String File;

        [XmlElement(ElementName = "Button")]
        public List<FlightSimGaugeButton> buttons;


        [XmlIgnore]
        public GaugeDefinition gaugeDef;

        [XmlIgnore]
        public String baseFolder;

        public override string ToString()
        {
            if (gaugeDef != null)
            {
                return gaugeDef.Name;
            }
            else
            {
                return base.ToString();
            }
        }

        public FlightSimGauge Clone()
        {
            FlightSimGauge k = new FlightSimGauge()
            {
                Timeout = this.Timeout,
                RootFolder = this.RootFolder,
                File = this.File,
                buttons = new List<FlightSimGaugeButton>(),
            };
            // buttons must not be null here, because AddRange rejects null; the new list holds the
            // same button objects.
            k.buttons.AddRange(this.buttons);
            // Copies the definition only when one is loaded.
            k.gaugeDef = this.gaugeDef != null ? this.gaugeDef.Clone() : null;
            k.baseFolder = this.baseFolder;
            return k;
        }

        public int CompareTo(FlightSimGauge other)
        {
            if (gaugeDef != null && other.gaugeDef != null)
            {
                return gaugeDef.Name.CompareTo(other.gaugeDef.Name);
            }
            else
            {
                // Unless both definitions are loaded, the two gauges count as equal.
                return 0;
            }
        }
    }
}
