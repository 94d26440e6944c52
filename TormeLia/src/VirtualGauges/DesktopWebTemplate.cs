/*
 * A named set of desktop web window definitions, with flags for a locked layout and hideable
 * windows. Templates sort by title and copy deeply.
 */
using System;
using System.Collections.Generic;

namespace TormeLia.VirtualGauges
{
    public class DesktopWebTemplate : IComparable<DesktopWebTemplate>
    {
        public Guid guid { get; set;  }
        public string title { get; set; }
        public bool fipslocked { get; set; }
        public bool fipscanhide { get; set; }
        
        public List<DesktopWebDef> FipsList { get; set;  }

        public int CompareTo(DesktopWebTemplate other)
        {
            // Uses the culture-sensitive string comparison, so List.Sort in the manager orders
            // templates alphabetically by title.
            return this.title.CompareTo(other.title);
        }

        public override string ToString()
        {
            return title;
        }

        public DesktopWebTemplate Clone()
        {
            DesktopWebTemplate clone = new DesktopWebTemplate();
            clone.guid = guid;
            clone.title = title;
            clone.fipslocked = fipslocked;
            clone.fipscanhide = fipscanhide;
            clone.FipsList = new List<DesktopWebDef>();
            // Each definition is cloned, so the copy's windows get new Guids while the template
            // keeps its own guid; FipsList must not be null here.
            foreach (DesktopWebDef fd in FipsList)
            {
                clone.FipsList.Add(fd.Clone());
            }

            return clone;
        }
    }
}
