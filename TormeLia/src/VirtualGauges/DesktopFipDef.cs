using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// One gauge tile of a desktop or web FIP layout: the gauge file it shows and where it sits.
    /// Saved with the profile like its sibling DesktopWebDef; the windows are not saved.
    /// </summary>
    [XmlRoot(ElementName = "DesktopFipDef")]
    public class DesktopFipDef
    {
        // The windows are held as object so that the definition (and the profile holding it) can be
        // loaded and serialized without the WPF assemblies, as under Mono in the tests.
        private object fip;
        private object webFip;

        [XmlIgnore]
        public DesktopFIP myFip { get { return (DesktopFIP)fip; } set { fip = value; } }
        [XmlIgnore]
        public WebFip myWebFip { get { return (WebFip)webFip; } set { webFip = value; } }

        public string gaugeName { get; set; }
        public double xPos { get; set; }
        public double yPos { get; set; }
        public double xSize { get; set; }
        public double ySize { get; set; }

        /// <summary>
        /// Copies the saved values only; the clone has no window attached.
        /// </summary>
        public DesktopFipDef Clone()
        {
            return new DesktopFipDef() { gaugeName = gaugeName, xPos = xPos, yPos = yPos, xSize = xSize, ySize = ySize };
        }
    }

    /// <summary>
    /// Offset by which gauge fipid was moved; the handlers move the other selected gauges by it.
    /// </summary>
    public class DesktopFipLocationChangeParam : EventArgs
    {
        public int fipid;
        public double x;
        public double y;

        public DesktopFipLocationChangeParam(int fipid, double x, double y)
        {
            this.fipid = fipid;
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Export/backup file of desktop or web FIP layouts (AAO_DesktopFips_Layout.xml, AAO_WebFips_Layout.xml).
    /// </summary>
    [XmlRoot(ElementName = "DesktopFipTemplateList")]
    public class DesktopFipTemplateList
    {
        public List<DesktopFipTemplate> layouts { get; set; }
    }

    /// <summary>
    /// Export/backup file of app/web window layouts (AAO_AppWeb_Layout.xml).
    /// </summary>
    [XmlRoot(ElementName = "DesktopWebTemplateList")]
    public class DesktopWebTemplateList
    {
        public List<DesktopWebTemplate> layouts { get; set; }
    }

    /// <summary>
    /// A window-state request queued for a gauge handler: the action and the gauge it targets,
    /// by index or by name (a name set wins over the index).
    /// </summary>
    public class GaugeState
    {
        public GAUGE_STATE_ACTION action;
        public int index;
        public string gaugeName;
        public string varName;

        public GaugeState(GAUGE_STATE_ACTION action)
        {
            this.action = action;
        }

        public GaugeState(GAUGE_STATE_ACTION action, int index)
        {
            this.action = action;
            this.index = index;
        }

        public GaugeState(GAUGE_STATE_ACTION action, string gaugeName)
        {
            this.action = action;
            this.gaugeName = gaugeName;
        }
    }

    /// <summary>
    /// A value typed into an input element of a web gauge: gauge id, 1-based element number and text.
    /// </summary>
    public class WebInputEvent
    {
        public int gaugeId;
        public int elenum;
        public string value;

        public WebInputEvent(int gaugeId, int elenum, string value)
        {
            this.gaugeId = gaugeId;
            this.elenum = elenum;
            this.value = value;
        }
    }
}
