/*
 * Describes one desktop web window for the XML profile: its URL, screen position and size, zoom
 * and display flags, keyed by a Guid. It also holds runtime references to the live window objects,
 * which the serializer skips.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges
{
    [XmlRoot(ElementName = "DesktopWebDef")]
    public class DesktopWebDef : IEquatable<DesktopWebDef>, IComparable<DesktopWebDef>
    {
        // The windows are held as object so that the definition (and the profile holding it) can be
        // serialized without the WPF assemblies, as under Mono in the tests.
        private object form, wpf, control;
        /// <summary>
        /// XmlIgnore keeps these runtime window references out of the saved XML, so only the plain
        /// settings below are written.
        /// </summary>
        [XmlIgnore]
        public DesktopWebForm myForm { get { return (DesktopWebForm)form; } set { form = value; } }
        [XmlIgnore]
        public DesktopWebWpf myWpf { get { return (DesktopWebWpf)wpf; } set { wpf = value; } }
        [XmlIgnore]
        public DesktopWebControl myControl { get { return (DesktopWebControl)control; } set { control = value; } }

        public Guid myGuid { get; set; }
        public string url { get; set; }
        public int xPos { get; set; }
        public int yPos { get; set; }
        public int xSize { get; set; }
        public int ySize { get; set; }
        public int zoom { get; set; }
        public bool minimize { get; set; }
        public bool chromium { get; set; }
        public bool appwindow { get; set; }

        public DesktopWebDef Clone()
        {
            // The copy gets a new Guid and no window references, so it stands as a separate
            // definition that shares no identity with the live window.
            return new DesktopWebDef() { myGuid = Guid.NewGuid(), url=url, xPos=xPos, yPos=yPos, xSize=xSize, ySize=ySize, zoom=zoom, minimize=minimize, chromium=chromium };
        }

        public bool Equals(DesktopWebDef other)
        {
            // Only identity and geometry are compared: two definitions with the same Guid,
            // position and size are equal even if url, zoom or flags differ.
            return myGuid.Equals(other.myGuid) && xPos == other.xPos && yPos == other.yPos && xSize == other.xSize && ySize == other.ySize;
        }

        public int CompareTo(DesktopWebDef other)
        {
            // Ordering uses the Guid alone, so a sorted list follows Guid order, not screen
            // position.
            return myGuid.CompareTo(other.myGuid);
        }

    }
}
