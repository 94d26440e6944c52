/*
 * A numbered row control for one control layer: the constructor stores the layer index and shows
 * it in the label, and the hosting window toggles the public selected flag.
 */
using System;
using System.Windows.Controls;

namespace TormeLia.Hotkeys
{
    /// <summary>
    /// Interaktionslogik für ControlLayerControl.xaml
    /// </summary>
    public partial class ControlLayerControl : UserControl, IEquatable<ControlLayerControl>
    {
        public bool selected = false;
        public int index;
        public ControlLayerControl(int idx)
        {
            InitializeComponent();
            index = idx;
            lbIndex.Content = idx.ToString();
        }

        /// <summary>
        /// Two rows count as equal when their layer indices match, whatever their colours or
        /// selection.
        /// </summary>
        public bool Equals(ControlLayerControl other)
        {
            return (this.index == other.index);
       }
    }
}
