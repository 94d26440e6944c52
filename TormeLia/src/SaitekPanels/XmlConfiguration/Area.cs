/*
 * Maps one clickable mouse region of a gauge to and from XML: visibility, position, size, cursor,
 * click, release and wheel actions. Child regions nest inside it as repeated Area elements. Fields
 * marked XmlIgnore hold editor and runtime state that is never written to the file. Clone builds
 * an independent copy of the serialized sub-objects.
 */
using TormeLia.VirtualGauges.Editor;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Area")]
    public class Area
    {
        /// <summary>
        /// There is no wrapper element, so each child Area appears directly inside this one.
        /// </summary>
        [XmlElement(ElementName = "Area")]
        public List<Area> areas;

        [XmlElement(ElementName = "Visible")]
        public Visible Visible;

        [XmlElement(ElementName = "Position")]
        public Position Position;

        [XmlElement(ElementName = "Size")]
        public Size Size;

        [XmlElement(ElementName = "Cursor")]
        public Cursor Cursor;

        [XmlElement(ElementName = "Click")]
        public Click Click;

        [XmlElement(ElementName = "Release")]
        public Release Release;

        [XmlElement(ElementName = "Wheel")]
        public Wheel Wheel;

        [XmlElement(ElementName = "Repeat")]
        public bool Repeat;

        [XmlIgnore]
        public object CursorArea;

        [XmlIgnore]
        public Guid guid;

        /// <summary>
        /// Reading this throws InvalidCastException if the stored object is not a MouseAreaControl.
        /// </summary>
        [XmlIgnore]
        public MouseAreaControl editorControl { get { return (MouseAreaControl)editorControlObj; } set { editorControlObj = value; } }
        // held as object: the definition then loads without the WPF assemblies (as under Mono)
        private object editorControlObj;

        /// <summary>
        /// Copies each present sub-object through its own Clone. Child areas, CursorArea, guid and
        /// the editor control are left at their defaults.
        /// </summary>
        public Area Clone()
        {
            return new Area()
            {
                Visible = this.Visible != null ? this.Visible.Clone() : null,
                Position = this.Position != null ? this.Position.Clone() : null,
                Size = this.Size != null ? this.Size.Clone() : null,
                Cursor = this.Cursor != null ? this.Cursor.Clone() : null,
                Click = this.Click != null ? this.Click.Clone() : null,
                Release = this.Release != null ? this.Release.Clone() : null,
                Wheel = this.Wheel != null ? this.Wheel.Clone() : null,
                Repeat = Repeat,
            };
        }
    }
}
