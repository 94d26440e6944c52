/*
 * Table of nonlinearity items, read as repeated Item elements, that can be sorted in place by
 * input Value or by Y and deep-cloned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    [XmlRoot(ElementName = "Nonlinearity")]
    public class Nonlinearity
    {
        [XmlElement(ElementName = "Item")]
        public List<NonLinearityItem> items;

        public void SortItemsByValue()
        {
            if (items != null)
            {
                // List.Sort is not stable, so items with equal keys may change order; a null list
                // is left alone.
                items.Sort((t1, t2) => t1.Value.CompareTo(t2.Value));
            }
        }

        public void SortItemsByY()
        {
            if (items != null)
            {
                items.Sort((t1, t2) => t1.Y.CompareTo(t2.Y));
            }
        }

        public Nonlinearity Clone()
        {
            // Each item is cloned, and a null list stays null in the copy.
            Nonlinearity k = new Nonlinearity();
            if (this.items != null)
            {
                k.items = new List<NonLinearityItem>();
                foreach (var it in this.items)
                {
                    k.items.Add(it.Clone());
                }
            }
            return k;
        }
    }
}
