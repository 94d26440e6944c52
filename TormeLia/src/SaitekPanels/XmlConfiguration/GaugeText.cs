/*
 * Text settings for a gauge element read from XML: font face, height, colour, bold, italic,
 * alignment and scrolling, with Value holding the text itself. Font height, colour and both
 * alignments each have a fixed field and a separate optional script Value. A script stays null
 * unless the XML has its element. XmlIgnore members keep drawing state for scrolling text and the
 * last strings built.
 */
using System;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "GaugeText")]
    public class GaugeText
    {
        [XmlElement(ElementName = "FontFace")]
        public String FontFace;

        [XmlElement(ElementName = "FontHeight")]
        public Int32 FontHeight;

        [XmlElement(ElementName = "FontHeightScript")]
        public Value FontHeightScript = null;

        [XmlElement(ElementName = "FontColor")]
        public String FontColor;

        [XmlElement(ElementName = "FontColorScript")]
        public Value FontColorScript = null;

        [XmlElement(ElementName = "Bold")]
        public Boolean Bold;

        [XmlElement(ElementName = "Italic")]
        public Boolean Italic;

        [XmlElement(ElementName = "HorizontalAlign")]
        public string HorizontalAlign;

        [XmlElement(ElementName = "HorizontalAlignScript")]
        public Value HorizontalAlignScript = null;

        [XmlElement(ElementName = "VerticalAlign")]
        public string VerticalAlign;

        [XmlElement(ElementName = "VerticalAlignScript")]
        public Value VerticalAlignScript = null;

        [XmlElement(ElementName = "Value")]
        public Value Value;

        [XmlElement(ElementName = "ScrollDirection")]
        public string ScrollDirection;

        [XmlElement(ElementName = "ScrollSpeed")]
        public Double ScrollSpeed;

        [XmlElement(ElementName = "ScrollWrap")]
        public bool ScrollWrap;

        // Attributes for scroll only
        [XmlIgnore]
        public double tshift;
        [XmlIgnore]
        public double scrollx;
        [XmlIgnore]
        public double scrolly;
        /// <summary>
        /// Reading this throws InvalidCastException when the stored object is not a TextBlock.
        /// </summary>
        [XmlIgnore]
        public TextBlock chk { get { return (TextBlock)chkObj; } set { chkObj = value; } }
        // held as object: the definition then loads without the WPF assemblies (as under Mono)
        private object chkObj;
        [XmlIgnore]
        public String lastString;
        [XmlIgnore]
        public String displayString;

        /// <summary>
        /// Copies style, value and scroll settings.
        /// </summary>
        public GaugeText Clone()
        {
            // Script values and Value are cloned, so the copy's scripts can be edited alone. The
            // runtime fields tshift, scrollx, scrolly, chk, lastString and displayString are not
            // copied, so a clone starts with zero scroll offsets and no text block.
            return new GaugeText()
            {
                FontFace = FontFace,
                FontHeight = FontHeight,
                FontHeightScript = FontHeightScript != null ? FontHeightScript.Clone() : null,
                FontColor = FontColor,
                FontColorScript = FontColorScript != null ? FontColorScript.Clone() : null,
                Bold = Bold,
                Italic = Italic,
                HorizontalAlign = HorizontalAlign,
                VerticalAlign = VerticalAlign,
                HorizontalAlignScript = HorizontalAlignScript != null ? HorizontalAlignScript.Clone() : null,
                VerticalAlignScript = VerticalAlignScript != null ? VerticalAlignScript.Clone() : null,
                Value = this.Value != null ? this.Value.Clone() : null,
                ScrollDirection = ScrollDirection,
                ScrollSpeed = ScrollSpeed,
                ScrollWrap = ScrollWrap
            };
        }
    }
}
