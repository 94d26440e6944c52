/*
 * Defines XML-serializable containers for desktop tile definitions: a root wrapper around a list
 * of definitions, and a titled template that adds a guid and lock and hide flags to its own list.
 * Templates sort by title, and Clone builds a new list filled by calling Clone on each definition.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.VirtualGauges
{
    [XmlRoot(ElementName = "DesktopFipList")]
    public class DesktopFipList
    {
        public List<DesktopFipDef> FipsList { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the root; FipsList
        /// stays null until it is set.
        /// </summary>
        public DesktopFipList() { }
    }

    /// <summary>
    /// One user-defined tile template on the desktop overlay.
    /// </summary>
    public class DesktopFipTemplate : IComparable<DesktopFipTemplate>
    {
        public Guid   guid         { get; set; }
        public string title        { get; set; }
        public bool   fipslocked   { get; set; }
        public bool   fipscanhide  { get; set; }
        public List<DesktopFipDef> FipsList { get; set; }

        /// <summary>
        /// Ordering uses culture-sensitive string comparison of the titles.
        /// </summary>
        public int CompareTo(DesktopFipTemplate other) => title.CompareTo(other.title);
        public override string ToString()              => title;

        public DesktopFipTemplate Clone()
        {
            var clone = new DesktopFipTemplate
            {
                guid        = guid,
                title       = title,
                fipslocked  = fipslocked,
                fipscanhide = fipscanhide,
                FipsList    = new List<DesktopFipDef>()
            };
            // The guid is copied as is, so a clone keeps the source's identity while its list is
            // separate.
            foreach (var d in FipsList)
                clone.FipsList.Add(d.Clone());
            return clone;
        }
    }
}
