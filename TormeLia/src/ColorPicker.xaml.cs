/*
 * Opens on a colour string and parses it with WPF's ColorConverter, falling back to white when
 * parsing fails, then loads the four sliders from it. The preview rectangle follows the sliders as
 * they move, and OK reports the slider colour and closes.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace TormeLia
{
    /// <summary>
    /// Edits a colour with ARGB sliders; OK hands it to OnColorPicked as "#AARRGGBB".
    /// </summary>
    public partial class ColorPicker : Window
    {
        public delegate void ColorPickedDelegate(string color);
        public event ColorPickedDelegate OnColorPicked;

        /// <summary>
        /// Stays set until all four sliders are filled, so their change events during construction
        /// do not paint a half-set colour; the preview is painted once afterwards.
        /// </summary>
        private bool loading = true;

        public ColorPicker(string color)
        {
            InitializeComponent();
            Color c = Colors.White;
            try
            {
                c = (Color)ColorConverter.ConvertFromString(color);
            }
            catch
            {
            }
            slA.Value = c.A;
            slR.Value = c.R;
            slG.Value = c.G;
            slB.Value = c.B;
            loading = false;
            rPreview.Fill = new SolidColorBrush(CurrentColor);
        }

        private Color CurrentColor
        {
            // The byte cast drops the fraction of a slider value: 127.9 becomes 127.
            get { return Color.FromArgb((byte)slA.Value, (byte)slR.Value, (byte)slG.Value, (byte)slB.Value); }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!loading)
            {
                rPreview.Fill = new SolidColorBrush(CurrentColor);
            }
        }

        private void BOk_Click(object sender, RoutedEventArgs e)
        {
            OnColorPicked?.Invoke(CurrentColor.ToString());
            Close();
        }
    }
}
