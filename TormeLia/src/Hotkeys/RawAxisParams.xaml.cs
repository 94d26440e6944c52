/*
 * Window that edits the raw calibration of one GlobalAxis in place. The constructor sets the raw
 * range from the axis type, fills the margin, center and dead-zone boxes, and adds one
 * RawDetentControl per detent. Each edit that parses is written straight into
 * myDefinition.assignedAxis and announced through MarginsChanged, while detent edits reach the
 * caller through DetentsChanged. Boxes stay read-only until double-clicked, accept only input
 * matched by Definitions.intRegex, and can also be stepped with the mouse wheel.
 * UpdateCurrentValue is called from outside to show the live raw reading next to its translated
 * axis value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Globalization;

namespace TormeLia.Hotkeys {
    /// <summary>
    /// Logique d'interaction pour RawAxisParams.xaml
    /// </summary>
    public partial class RawAxisParams : Window {
        /// <summary>
        /// Upper bound of the raw range: 65535 for joystick axes, 127 for MIDI.
        /// </summary>
        GlobalAxis myDefinition;
        /// <summary>
        /// Stays 0 when AxisType is neither JOYSTICK nor MIDI. It is the upper limit for wheel
        /// stepping and also appears in the title.
        /// </summary>
        double axMax;

        /// <summary>
        /// Raised with null EventArgs after any margin, center or dead-zone box parses. The
        /// non-linear dead-zone checkbox raises no event.
        /// </summary>
        public event EventHandler MarginsChanged;
        public event EventHandler DetentsChanged;

        /// <summary>
        /// Edits are written into the passed GlobalAxis as they are typed. There is no apply step,
        /// and bClose only calls Close.
        /// </summary>
        public RawAxisParams(string label, GlobalAxis axaxf) {
            InitializeComponent();
            myDefinition = axaxf;
            lbAction.Text = label;

            lbType.Content = myDefinition.Assigned;
            if (myDefinition.AxisType == AXIS_TYPE.JOYSTICK) {
                axMax = 65535;
            } else if (myDefinition.AxisType == AXIS_TYPE.MIDI) {
                axMax = 127;
            }
            this.Title = "Edit Axis RAW parameters (0 - " + axMax.ToString() + ")";

            // The stored values are doubles, and Convert.ToInt32 rounds them for display to the
            // nearest even integer on ties, so 12.5 shows as 12 and 13.5 as 14.
            tbLeftMargin.Text = Convert.ToInt32(myDefinition.assignedAxis.leftMargin).ToString();
            // The right margin is stored negated, so it is shown as its absolute value: a stored
            // -200 appears as 200, and tbRightMargin_TextChanged negates it again on the way back.
            tbRightMargin.Text = Convert.ToInt32(Math.Abs(myDefinition.assignedAxis.rightMargin)).ToString();
            tbCenterPoint.Text = Convert.ToInt32(myDefinition.assignedAxis.deviceCenter).ToString();
            tbDeadZone.Text = Convert.ToInt32(myDefinition.assignedAxis.deadzone).ToString();
            cbDeadZoneNonLin.IsChecked = myDefinition.assignedAxis.nonlineardeadzone;

            // A null detent list leaves the panel empty. Every control gets the same GlobalAxis,
            // and its DetentsChanged is re-raised by this window.
            if (myDefinition.detents != null) {
                foreach (var det in myDefinition.detents) {
                    var rdc = new RawDetentControl(myDefinition, det);
                    rdc.DetentsChanged += Rdc_DetentsChanged;
                    this.detentPanel.Children.Add(rdc);
                }

            }
        }

        /// <summary>
        /// Forwards with this window as sender instead of the detent control, so listeners cannot
        /// tell which detent changed.
        /// </summary>
        private void Rdc_DetentsChanged(object sender, EventArgs e) {
            if (this.DetentsChanged != null) { DetentsChanged(this, null); }
        }

        /// <summary>
        /// The right half of the box steps by 1 and the left half by 100, and non-integer text is
        /// left untouched. Steps that would leave the range are skipped, not clamped: with axMax
        /// 127, +100 only works below 27 and -100 only above 100, so 60 cannot go down by 100.
        /// </summary>
        private void TbRaw_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            TextBox tb = (TextBox)sender;
            Point p = Mouse.GetPosition(tb);
            int curValue;
            if (!int.TryParse(tb.Text, out curValue)) { return; }
            if (e.Delta > 0) {
                if (p.X > (tb.Width / 2)) {
                    if (curValue < axMax) { curValue++; }
                } else {
                    if (curValue < (axMax - 100)) { curValue = curValue + 100; }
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

        private void BClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        private void tbLeftMargin_TextChanged(object sender, TextChangedEventArgs e) {
            double newValue;
            // Parsing uses the invariant culture with thousands separators allowed, so "1,500"
            // reads as 1500. Text that fails to parse is ignored and the old value is kept. The
            // event fires before the value is stored, so a handler reading assignedAxis still sees
            // the previous left margin.
            if (myDefinition != null && double.TryParse(tbLeftMargin.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newValue)) {
                if (this.MarginsChanged != null) { MarginsChanged(this, null); }
                myDefinition.assignedAxis.leftMargin = newValue;
            }
        }

        private void tbRightMargin_TextChanged(object sender, TextChangedEventArgs e) {
            double newValue;
            if (myDefinition != null && double.TryParse(tbRightMargin.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newValue)) {
                if (this.MarginsChanged != null) { MarginsChanged(this, null); }
                // Stored negated, so typing 300 sets rightMargin to -300.
                myDefinition.assignedAxis.rightMargin = -1 * newValue;
            }
        }

        private void tbCenterPoint_TextChanged(object sender, TextChangedEventArgs e) {
            double newValue;
            if (myDefinition != null && double.TryParse(tbCenterPoint.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newValue)) {
                if (this.MarginsChanged != null) { MarginsChanged(this, null); }
                myDefinition.assignedAxis.deviceCenter = newValue;
            }
        }

        private void tbDeadZone_TextChanged(object sender, TextChangedEventArgs e) {
            double newValue;
            if (myDefinition != null && double.TryParse(tbDeadZone.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newValue)) {
                if (this.MarginsChanged != null) { MarginsChanged(this, null); }
                myDefinition.assignedAxis.deadzone = newValue;
            }
        }

        /// <summary>
        /// Double-clicking unlocks a box for typing. Enter or losing focus locks it again, and
        /// Enter also moves focus to bClose.
        /// </summary>
        private void tbValue_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            ((TextBox)sender).IsReadOnly = false;
        }
        private void tbValue_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                ((TextBox)sender).IsReadOnly = true;
                this.bClose.Focus();
            }
        }
        private void tbValue_LostFocus(object sender, RoutedEventArgs e) {
            ((TextBox)sender).IsReadOnly = true;
        }
        private void tbValue_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Marks as handled, and so drops, any typed text that intRegex does not match.
            e.Handled = !Definitions.intRegex.IsMatch(e.Text);
        }

        /// <summary>
        /// Shows four decimals when MaxValue and MinValue are at most 2 apart: with a range of
        /// -1..1, 0.53217 shows as 0.5322. With a wider range such as 0..1000, 532.7 shows as 533.
        /// </summary>
        internal void UpdateCurrentValue(int rawValue, double axVal) {
            tbRawValue.Text = rawValue.ToString();
            if (Math.Abs(myDefinition.assignedAxis.MaxValue - myDefinition.assignedAxis.MinValue) <= 2) {
                tbAxisValue.Text = axVal.ToString("F4", CultureInfo.InvariantCulture);
            } else {
                tbAxisValue.Text = axVal.ToString("F0", CultureInfo.InvariantCulture);
            }

        }

        private void cbDeadZoneNonLin_Click(object sender, RoutedEventArgs e) {
            // Written directly, and no MarginsChanged is raised for this change.
            myDefinition.assignedAxis.nonlineardeadzone = (bool)cbDeadZoneNonLin.IsChecked;
        }
    }
}
