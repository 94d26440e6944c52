/*
 * Describes one drawable gauge element as read from XML, with optional image, mask, shift, rotate,
 * roll, text, input, visibility and scale parts. XmlIgnore members carry editor state, and
 * editorGuid gives each instance its own identity. Equals compares only that identity, so list
 * lookups that use IEquatable, such as Contains or Remove, find an element by instance and never
 * match its clones. Clone shares the sub-objects with the source, while DeepClone copies them;
 * both start with a fresh editorGuid and a null guid.
 */
using TormeLia.VirtualGauges.Editor;
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Gauge")]
    public class Element : IEquatable<Element>
    {
        [XmlElement(ElementName = "Position")]
        public Position Position;

        [XmlElement(ElementName = "MaskImage")]
        public Image MaskImage;

        [XmlElement(ElementName = "Image")]
        public Image Image;

        [XmlElement(ElementName = "Shift")]
        public Shift Shift;

        [XmlElement(ElementName = "ShiftB")]
        public Shift ShiftB;

        [XmlElement(ElementName = "Rotate")]
        public Rotate Rotate;

        [XmlElement(ElementName = "Roll")]
        public Roll Roll;

        [XmlElement(ElementName = "GaugeText")]
        public GaugeText GaugeText;

        [XmlElement(ElementName = "Input")]
        public Input Input;

        [XmlElement(ElementName = "Visible")]
        public Visible Visible;
        [XmlElement(ElementName = "SizeScale")]
        public String SizeScale;

        [XmlElement(ElementName = "Comment")]
        public String comment;



        [XmlIgnore]
        public String guid;

        /// <summary>
        /// Reading this throws InvalidCastException when the stored object is not an
        /// ElementControl.
        /// </summary>
        [XmlIgnore]
        public ElementControl editorControl { get { return (ElementControl)editorControlObj; } set { editorControlObj = value; } }
        // held as object: the definition then loads without the WPF assemblies (as under Mono)
        private object editorControlObj;

        /// <summary>
        /// Set per instance, so every new Element, including each clone, gets a distinct value.
        /// </summary>
        [XmlIgnore]
        public Guid editorGuid = Guid.NewGuid();

        [XmlIgnore]
        public bool forceVisible = false; // this element has to be visible in edit mode

        [XmlIgnore]
        public bool forceHidden = false; // this element has to be hidden in edit mode

        /// <summary>
        /// This is not serialized; Clone carries it over, but DeepClone leaves it null.
        /// </summary>
        [XmlIgnore]
        public Value SizeScaleValue;

        /// <summary>
        /// Shallow copy: the new element refers to the same Position, Image, Shift and other part
        /// objects, so editing a part changes both elements. The comment is not copied.
        /// </summary>
        public Element Clone()
        {
            return new Element()
            {
                Position = this.Position,
                MaskImage = MaskImage,
                Image = this.Image,
                Shift = this.Shift,
                ShiftB = ShiftB,
                Roll = this.Roll,
                Rotate = this.Rotate,
                GaugeText = this.GaugeText,
                Input = this.Input,
                Visible = this.Visible,
                SizeScale = SizeScale,
                SizeScaleValue = SizeScaleValue,
                guid = null
            };
        }

        /// <summary>
        /// Each present part is cloned through its own Clone, so edits to the copy leave the source
        /// untouched. SizeScaleValue, the editor control and the force flags are not carried over.
        /// </summary>
        public Element DeepClone()
        {
            return new Element()
            {
                Position = this.Position != null ? this.Position.Clone() : null,
                MaskImage = MaskImage != null ? MaskImage.Clone() : null,
                Image = this.Image != null ? this.Image.Clone() : null,
                Shift = this.Shift != null ? this.Shift.Clone() : null,
                ShiftB = ShiftB != null ? ShiftB.Clone() : null,
                Roll = this.Roll != null ? this.Roll.Clone() : null,
                Rotate = this.Rotate != null ? this.Rotate.Clone() : null,
                GaugeText = this.GaugeText != null ? this.GaugeText.Clone() : null,
                Input = this.Input != null ? this.Input.Clone() : null,
                Visible = this.Visible != null ? this.Visible.Clone() : null,
                SizeScale = this.SizeScale,
                comment = comment,
                guid = null
            };
        }


        public bool Equals(Element other)
        {
            return this.editorGuid.Equals(other.editorGuid);
        }
    }
}
