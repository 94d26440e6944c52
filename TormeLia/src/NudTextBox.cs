/*
 * Numeric text box that is read-only by default and changed with the mouse wheel. Scrolling over
 * the right half steps by SmallIncrement and over the left half by LargeIncrement, clamped to Min
 * and Max. A double-click makes it editable until Return or loss of focus, and every text change
 * is parsed into numValue. Holding left Ctrl switches to steps of 0.01 and 0.1 until any key is
 * released.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace TormeLia
{
    public class NudTextBox : TextBox
    {
        /// <summary>
        /// Current number; the TextChanged handler keeps it in step with Text, and the wheel
        /// handler writes it back to Text.
        /// </summary>
        public double numValue;
        /// <summary>
        /// With Min and Max both left at 0 there is no clamping; setting either one makes both
        /// bounds apply.
        /// </summary>
        public double Max { get; set; } = 0;
        public double Min { get; set; } = 0;
        public double LargeIncrement { get; set; }
        public double SmallIncrement { get; set; }
        public bool OverridePrecision { get; set; } = false;

        private bool HighPrecision = false;
        public NudTextBox() : base()
        {
            IsReadOnly = true;
            Background = Brushes.LightGray;
            TextAlignment = TextAlignment.Center;
            Cursor = Cursors.SizeNS;

            PreviewMouseWheel += tbValue_MouseWheel;
            PreviewMouseDoubleClick += tbValue_MouseDoubleClick;
            PreviewTextInput += tbValue_PreviewTextInput;
            TextChanged += tbValue_TextChanged;
            PreviewKeyDown += tbValue_PreviewKeyDown;
            KeyUp += NudTextBox_KeyUp;
            LostFocus += tbValue_LostFocus;
            LargeIncrement = 100;
            SmallIncrement = 1;
        }

        /// <summary>
        /// Releasing any key ends high precision, not only left Ctrl.
        /// </summary>
        private void NudTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            HighPrecision = false;
        }

        private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IsReadOnly = false;
            Background = Brushes.White;
            e.Handled = true;
        }
        private void tbValue_LostFocus(object sender, RoutedEventArgs e)
        {
            Background = Brushes.LightGray;
            IsReadOnly = true;
        }

        private void tbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Background = Brushes.LightGray;
                IsReadOnly = true;
                return;
            }
            // Delete sets the value to 0 with empty text, and it does so even while the box is
            // read-only.
            if (e.Key == Key.Delete)
            {
                numValue = 0;
                Text = "";
                return;
            }

            if (e.Key == Key.LeftCtrl)
            {
                HighPrecision = true;
                return;
            }
        }

        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }
        private void tbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A lone minus sign is kept so that a negative number can be typed; numValue keeps
                // its previous value meanwhile.
                if (Text.Equals("-"))
                    return;
                // Commas are stripped before parsing with the invariant culture, so "1,234.5"
                // becomes 1234.5; assigning Text here re-enters this handler once with the
                // comma-free text.
                if (Text.Contains(","))
                    Text = Text.Replace(",", "");
                numValue = double.Parse(Text, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Unparsable text is cleared, while numValue keeps its last parsed value.
                Text = "";
            }
        }

        private void tbValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point mousePos = Mouse.GetPosition(this);

            double largeInc = LargeIncrement;
            double smallInc = SmallIncrement;
            bool showDecimals = false;
            // Decimals are shown when either increment has a fractional part; for example, a
            // SmallIncrement of 0.5 selects F2 formatting.
            if (smallInc - Math.Truncate(smallInc) > 0 || largeInc - Math.Truncate(largeInc) > 0)
                showDecimals = true;

            bool localOverridePrecision = OverridePrecision;
            // OverridePrecision applies only while the absolute value is at most 1. At 0.5 a wheel
            // step is 0.01 or 0.1, but at 2.0 the normal increments apply.
            if (localOverridePrecision && (Math.Abs(numValue) > 1))
                localOverridePrecision = false;

            if (HighPrecision | localOverridePrecision)
            {
                largeInc = 0.1;
                smallInc = 0.01;
                showDecimals = true;
            }
            if (e.Delta > 0)
            {
                if (mousePos.X > (ActualWidth / 2))
                {
                    numValue += smallInc;
                }
                else
                {
                    numValue += largeInc;
                }
                // Only Max is checked on the way up and only Min on the way down. With Min 0 and
                // Max 10, a value of 9.5 stepped up by 1 clamps to 10.
                if ((Max != 0 || Min != 0) && numValue > Max)
                    numValue = Max;
            }
            else
            {
                if (mousePos.X > (ActualWidth / 2))
                {
                    numValue -= smallInc;
                }
                else
                {
                    numValue -= largeInc;
                }
                if (Max != 0 || Min != 0)
                    if (numValue < Min)
                        numValue = Min;
            }

            // The formatted text goes through TextChanged, which parses it back into numValue, so
            // the value ends up rounded: 3.456 becomes 3.46 with F2, or 3 with F0.
            if (showDecimals)
                Text = numValue.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            else
                Text = numValue.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) ?? "";

            e.Handled = true;
        }
    }
}
