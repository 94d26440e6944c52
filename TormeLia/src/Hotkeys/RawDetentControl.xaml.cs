/*
 * Row control for one Detent of a GlobalAxis, which RawAxisParams creates for each detent. Its
 * center and width boxes write straight into the shared Detent object and raise DetentsChanged.
 * The center is also passed through assignedAxis.Translate to show the matching axis value with
 * four decimals. Editing follows the parent window's rules: double-click to unlock, Enter or lost
 * focus to relock, an integer input filter and mouse-wheel stepping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace TormeLia.Hotkeys {
    /// <summary>
    /// Logique d'interaction pour RawDetentControl.xaml
    /// </summary>
    public partial class RawDetentControl : UserControl {
        Detent myDetent;
        GlobalAxis myAxis;
        /// <summary>
        /// The wheel's upper limit, taken from assignedAxis.deviceMax instead of from the axis
        /// type.
        /// </summary>
        double maxVal;

        public event EventHandler DetentsChanged;

        public RawDetentControl(GlobalAxis axax, Detent det) {
            InitializeComponent();
            this.myAxis = axax;
            this.myDetent = det;

            this.tbCenterRaw.Text = det.center.ToString();
            this.tbWidthRaw.Text = det.width.ToString();
            maxVal = myAxis.assignedAxis.deviceMax;
            this.tbAxisValue.Text = myAxis.assignedAxis.Translate(myDetent.center).ToString("F4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same stepping rules as the parent window's wheel handler, but bounded by maxVal: with
        /// maxVal 65535, a value of 65450 can step up by 1 but not by 100.
        /// </summary>
        private void TbVal_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            TextBox tb = (TextBox)sender;
            Point p = Mouse.GetPosition(tb);
            int curValue;
            if (!int.TryParse(tb.Text, out curValue)) { return; }
            if (e.Delta > 0) {
                if (p.X > (tb.Width / 2)) {
                    if (curValue < maxVal) { curValue++; }
                } else {
                    if (curValue < (maxVal - 100)) { curValue = curValue + 100; }
                }
            } else {
                if (p.X > (tb.Width / 2)) {
                    if (curValue > 0) { curValue--; }
                } else {
                    if (curValue > 100) { curValue = curValue - 100; }
                }
            }
            tb.Text = curValue.ToString();
        }

        private void tbCenterRaw_TextChanged(object sender, TextChangedEventArgs e) {
            int newCenter;
            // Non-integer text is ignored. Unlike the parent's margin boxes, this parses with
            // int.TryParse under the current culture.
            if (myDetent != null && int.TryParse(tbCenterRaw.Text, out newCenter)) {
                // The center is stored before the event is raised, and the translated label is
                // refreshed after it. Width changes do not refresh that label, because only the
                // center goes through Translate.
                myDetent.center = newCenter;

                if (this.DetentsChanged != null) { DetentsChanged(this, null); }

                this.tbAxisValue.Text = myAxis.assignedAxis.Translate(myDetent.center).ToString("F4", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The width is stored before DetentsChanged is raised, so listeners see the new width.
        /// </summary>
        private void tbWidthRaw_TextChanged(object sender, TextChangedEventArgs e) {
            int newWidth;
            if (myDetent != null && int.TryParse(tbWidthRaw.Text, out newWidth)) {
                myDetent.width = newWidth;
                if (this.DetentsChanged != null) { DetentsChanged(this, null); }
            }
        }

        private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            ((TextBox)sender).IsReadOnly = false;
        }
        /// <summary>
        /// Here Enter only relocks the box, and focus stays where it is.
        /// </summary>
        private void tbValue_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                ((TextBox)sender).IsReadOnly = true;
            }
        }
        private void tbValue_LostFocus(object sender, RoutedEventArgs e) {
            ((TextBox)sender).IsReadOnly = true;
        }

        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !Definitions.intRegex.IsMatch(e.Text);
        }

    }
}
