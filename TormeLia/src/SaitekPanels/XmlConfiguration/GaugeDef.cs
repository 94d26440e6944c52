/*
 * Defines configuration types mapped to XML by XmlSerializer through element and attribute names,
 * each with a Clone method for copying. Input, Release and Roll copy nested Value, Scale and
 * Nonlinearity objects through their own Clone methods, while Redirect copies its urlScript
 * reference as-is. Macro equality comes from a per-instance editor Guid that is never serialized.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    /// <summary>
    /// Font, layout and value settings for an input field, with scripted height and color alongside
    /// the fixed ones.
    /// </summary>
    [XmlRoot(ElementName = "Input")]
    public class Input
    {
        [XmlElement(ElementName = "FontFace")]
        public string FontFace;
        [XmlElement(ElementName = "FontHeight")]
        public int FontHeight;
        [XmlElement(ElementName = "Width")]
        public int Width;
        [XmlElement(ElementName = "FontHeightScript")]
        public Value FontHeightScript;
        [XmlElement(ElementName = "FontColor")]
        public string FontColor;
        [XmlElement(ElementName = "FontColorScript")]
        public Value FontColorScript;
        [XmlElement(ElementName = "Bold")]
        public bool Bold;
        [XmlElement(ElementName = "HorizontalAlign")]
        public string HorizontalAlign;
        [XmlElement(ElementName = "Value")]
        public Value Value;
        [XmlElement(ElementName = "Variable")]
        public string Variable;

        /// <summary>
        /// Strings and value types are copied directly; each non-null Value goes through its own
        /// Clone, and null stays null.
        /// </summary>
        public Input Clone()
        {
            return new Input
            {
                FontFace = FontFace,
                FontHeight = FontHeight,
                Width = Width,
                FontHeightScript = FontHeightScript != null ? FontHeightScript.Clone() : null,
                FontColor = FontColor,
                FontColorScript = FontColorScript != null ? FontColorScript.Clone() : null,
                Bold = Bold,
                HorizontalAlign = HorizontalAlign,
                Value = Value != null ? Value.Clone() : null,
                Variable = Variable
            };
        }
    }
    [XmlRoot(ElementName = "Redirect")]
    public class Redirect
    {
        [XmlElement(ElementName = "Url")]
        public string url;
        [XmlElement(ElementName = "UrlScript")]
        public Value urlScript;

        /// <summary>
        /// url and urlScript are assigned as-is, so the copy and the original share one urlScript
        /// instance.
        /// </summary>
        public Redirect Clone()
        {
            return new Redirect
            {
                url = url,
                urlScript = urlScript
            };
        }
    }
    [XmlRoot(ElementName = "Release")]
    public class Release
    {
        [XmlAttribute("Event")]
        public string Event;
        [XmlElement("Value")]
        public Value Value;

        public Release Clone()
        {
            return new Release
            {
                Event = Event,
                Value = Value != null ? Value.Clone() : null
            };
        }
    }
    [XmlRoot(ElementName = "Macro")]
    public class Macro : IEquatable<Macro>
    {
        [XmlAttribute("Name")]
        public string Name;

        /// <summary>
        /// Generated per instance and not written to XML, so a macro's identity lasts only while
        /// the object is in memory.
        /// </summary>
        [XmlIgnore]
        public Guid editorGuid = Guid.NewGuid();

        [XmlText]
        public string Text {get;set;}

        /// <summary>
        /// Equality ignores Name and Text: two macros are equal only when they share the same
        /// editorGuid.
        /// </summary>
        public bool Equals(Macro other)
        {
            return editorGuid.Equals(other.editorGuid);
        }

        /// <summary>
        /// The copy gets a fresh editorGuid from the field initializer, so it is not Equal to the
        /// original.
        /// </summary>
        public Macro Clone()
        {
            return new Macro
            {
                Name = Name,
                Text = Text
            };
        }
    }
    [XmlRoot(ElementName = "Roll")]
    public class Roll
    {
        [XmlElement(ElementName = "Value")]
        public Value Value;
        [XmlElement(ElementName = "Scale")]
        public Scale Scale;
        [XmlElement(ElementName = "Nonlinearity")]
        public Nonlinearity nonLinearity;

        /// <summary>
        /// Each nested object is copied through its own Clone, and null stays null.
        /// </summary>
        public Roll Clone()
        {
            return new Roll
            {
                Value = Value != null ? Value.Clone() : null,
                Scale = Scale != null ? Scale.Clone() : null,
                nonLinearity = nonLinearity != null ? nonLinearity.Clone() : null
            };
        }
    }
}
