/*
 * Root of a gauge definition file: name, version, visibility, redirect, initialize and update
 * scripts, macros, background image, elements and mouse areas. The lists use XmlElement without a
 * wrapper, so their items appear as repeated siblings. Clone makes new lists but mostly shares
 * their contents with the source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Gauge")]
    public class GaugeDefinition
    {
        [XmlAttribute("Name")]
        public String Name;

        [XmlAttribute("Version")]
        public String Version;

        [XmlElement(ElementName = "Visible")]
        public Visible Visible;

        [XmlElement(ElementName = "Redirect")]
        public Redirect redirect;

        [XmlElement(ElementName = "Initialize")]
        public Update initialize;

        [XmlElement(ElementName = "Update")]
        public List<Update> updates;

        [XmlElement(ElementName = "Macro")]
        public List<Macro> macros;

        [XmlElement(ElementName = "Image")]
        public Image background;

        [XmlElement(ElementName = "Element")]
        public List<Element> elements;
        
        [XmlElement(ElementName = "Mouse")]
        public List<Mouse> mouses;

        [XmlIgnore]
        public bool forceVisible; // This gauge has to be visible in edit mode

        public GaugeDefinition Clone()
        {
            GaugeDefinition k = new GaugeDefinition();
            k.Name = Name;
            k.Version = Version;
            // Visible, background, redirect and initialize are shared with the source, not copied.
            k.Visible = Visible;
            k.background = background;
            k.redirect = this.redirect;
            if (elements != null)
            {
                k.elements = new List<Element>();
                foreach (var e in elements)
                {
                    // Element.Clone is shallow, but it gives each copy a new editorGuid, so the
                    // copies count as distinct in lookups.
                    k.elements.Add(e.Clone());
                }
            }

            if (mouses != null)
            {
                k.mouses = new List<Mouse>();
                foreach (var e in mouses)
                {
                    k.mouses.Add(e);
                }
            }

            k.initialize = this.initialize;

            if (updates != null)
            {
                k.updates = new List<Update>();
                // Updates and macros are the same objects as in the source; only the lists are
                // new.
                k.updates.AddRange(updates);
            }
            if (macros != null)
            {
                k.macros = new List<Macro>();
                k.macros.AddRange(macros);
            }
            // forceVisible is not copied and stays false on the copy.
            return k;
        }
    }
}
