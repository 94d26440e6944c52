/*
 * Builds the application-wide list of control layers, each an index with a border and a foreground
 * brush. Reset first adds four built-in layers with indices 0 to 3 and hard-coded brushes, then
 * appends user layers read from records that hold their colours as strings. ControlLayerXml
 * converts between the brush-based ControlLayer and that string form. ControlLayerLabel pairs a
 * layer index with a text label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace TormeLia
{
    public class ControlLayerList
    {
        /// <summary>
        /// Shared static list; Reset clears and refills this same instance, so any code holding the
        /// reference sees the new contents.
        /// </summary>
        public static List<ControlLayer> ControlLayers = new List<ControlLayer>();

        public static void Reset(List<ControlLayerXml> userLayers)
        {
            ControlLayers.Clear();
            ControlLayers.Add(new ControlLayer(0, Brushes.Black, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3d3d3d"))));
            ControlLayers.Add(new ControlLayer(1, Brushes.Yellow, Brushes.Black));
            ControlLayers.Add(new ControlLayer(2, Brushes.OrangeRed, Brushes.Black));
            ControlLayers.Add(new ControlLayer(3, Brushes.LawnGreen, Brushes.Black));
            // Sorts the caller's list in place through CompareTo, so user layers are appended in
            // ascending index order after the four built-in ones.
            userLayers.Sort();
            foreach (ControlLayerXml c in userLayers)
                ControlLayers.Add(c.GetLayer());
        }
    }

    public class ControlLayer
    {
        public int index;
        public SolidColorBrush border;
        public SolidColorBrush foreground;

        public ControlLayer() { }
        public ControlLayer(int idx, SolidColorBrush border, SolidColorBrush foreground) 
        {
            index = idx;
            this.border = border;
            this.foreground = foreground;
        }
    }
    public class ControlLayerXml : IComparable<ControlLayerXml>
    {
        public int index;
        public string border;
        public string foreground;

        public ControlLayerXml() { }
        public ControlLayerXml(ControlLayer cl)
        {
            index = cl.index;
            // Brush ToString gives the colour as a string such as #FF000000, which GetLayer later
            // parses back with ColorConverter.
            border = cl.border.ToString();
            foreground = cl.foreground.ToString();
        }

        public int CompareTo(ControlLayerXml other)
        {
            return index.CompareTo(other.index);
        }

        public ControlLayer GetLayer()
        {
            // ConvertFromString throws if border or foreground is not a recognised colour string,
            // so a bad record fails inside Reset partway through the list.
            return new ControlLayer(index, new SolidColorBrush((Color)ColorConverter.ConvertFromString(border)),
                                  new SolidColorBrush((Color)ColorConverter.ConvertFromString(foreground)));
        }
    }
    public class ControlLayerLabel: IEquatable<ControlLayerLabel>
    {
        public int index;
        public string label;

        public ControlLayerLabel() { }
        public ControlLayerLabel(int idx, string label)
        {
            index = idx;
            this.label = label;
        }

        public bool Equals(ControlLayerLabel other)
        {
            // Equality looks only at index, so two labels with different text but the same index
            // are equal; other must not be null.
            return index == other.index;
        }

        public ControlLayerLabel Clone()
        {
            return new ControlLayerLabel(index, label);
        }
    }
}
