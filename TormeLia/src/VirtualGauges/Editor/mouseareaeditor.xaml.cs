/*
 * Edits the mouse behaviour of one Area in place. On load it copies the area's click, release,
 * wheel, visibility and cursor settings into the form. Apply writes the form back onto the same
 * Area object and raises OnApplyChanges. The radio button handlers enable either the click/release
 * fields or the wheel fields. The visibility checkbox only changes the opacity of its grid. The
 * caller sees the edits through the Area reference it passed in, because nothing is returned.
 */
using TormeLia.SaitekPanels.XmlConfiguration;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class MouseAreaEditor : Window
    {
        /// <summary>
        /// Carries no arguments, so subscribers must read the edited Area themselves.
        /// </summary>
        public delegate void ApplyChanges();
        public event ApplyChanges OnApplyChanges;

        /// <summary>
        /// Shared by the Loaded handler and Apply, which both read and write this object directly.
        /// </summary>
        Area myEle;
        private BrushConverter converter = new BrushConverter();
        public MouseAreaEditor(Area ele)
        {
            InitializeComponent();
            myEle = ele;
            // The form is filled once the window has loaded. Setting rbButton or rbWheel there
            // also runs their Checked handlers, which enable the matching input fields.
            Loaded += InputEditor_Loaded;
        }

        private void InputEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Either a click or a release selects button mode. The Repeat flag is only shown when
            // a click exists.
            if (myEle.Click != null)
            {
                rbButton.IsChecked = true;
                cbClick.IsChecked = true;
                tbClickEvent.Text = myEle.Click.Event;
                // A null Value leaves the text box at the value it already holds, which is how
                // Apply's "0" case comes back.
                if (myEle.Click.Value != null)
                {
                    tbClickValue.Text = myEle.Click.Value.RPN;
                }
                if (myEle.Repeat)
                {
                    cbRepeat.IsChecked = true;
                }
            }
            if (myEle.Release != null)
            {
                rbButton.IsChecked = true;
                cbRelease.IsChecked = true;
                tbReleaseEvent.Text = myEle.Release.Event;
                if (myEle.Release.Value != null)
                {
                    tbReleaseValue.Text = myEle.Release.Value.RPN;
                }
            }
            // The event names are copied even when null. The value boxes are filled only when the
            // matching Value object exists.
            if (myEle.Wheel != null)
            {
                rbWheel.IsChecked = true;

                tbWheelUpEvent.Text = myEle.Wheel.UpEvent;
                if (myEle.Wheel.ValueUp != null)
                {
                    tbWheelUpValue.Text = myEle.Wheel.ValueUp.RPN;
                }
                tbWheelDownEvent.Text = myEle.Wheel.DownEvent;
                if (myEle.Wheel.ValueDown != null)
                {
                    tbWheelDownValue.Text = myEle.Wheel.ValueDown.RPN;
                }
            }
            if (myEle.Visible != null)
            {
                cbVisibility.IsChecked = true;
                // The box shows Visible.Value.RPN. Apply writes the same text to both Visible.RPN
                // and Value.RPN.
                tbVisibleValue.Text = myEle.Visible.Value.RPN;
            }
            if (myEle.Cursor != null)
            {
                // Matches the stored Type string against each item's Content. If nothing matches,
                // the combo keeps its current selection.
                foreach (System.Windows.Controls.ComboBoxItem item in cbCursors.Items)
                {
                    if (item.Content.Equals(myEle.Cursor.Type))
                    {
                        cbCursors.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void cbVisibility_Checked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = 1;
        }

        private void cbVisibility_Unchecked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = 0.5;
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // The button turns black on every Apply, and nothing in this class resets it.
            bApply.Background = Brushes.Black;
            try
            {
                // A fresh Area gets empty Position and Size objects. It lives only in myEle, so
                // the caller's reference does not see it.
                if (myEle == null)
                {
                    myEle = new Area();
                    myEle.Position = new Position();
                    myEle.Size = new TormeLia.SaitekPanels.XmlConfiguration.Size();

                }
                if (cbVisibility.IsChecked.Value)
                {
                    // With the box ticked but the text empty, any existing Visible is kept
                    // unchanged rather than cleared.
                    if (!String.IsNullOrEmpty(tbVisibleValue.Text))
                    {
                        Visible vis = new Visible();
                        vis.RPN = tbVisibleValue.Text;
                        vis.Value = new Value();
                        vis.Value.RPN = tbVisibleValue.Text;
                        myEle.Visible = vis;
                    }
                }
                else
                {
                    myEle.Visible = null;
                }
                // Index 0 means "no cursor". Any other item's Content becomes Cursor.Type, the
                // same string Loaded matches on.
                if (cbCursors.SelectedIndex != 0)
                {
                    myEle.Cursor = new Cursor();
                    System.Windows.Controls.ComboBoxItem item = (System.Windows.Controls.ComboBoxItem)cbCursors.SelectedItem;
                    myEle.Cursor.Type = item.Content.ToString();
                }
                else
                {
                    myEle.Cursor = null;
                }

                /**
                 *  Click and Release
                 */
                if (cbClick.IsChecked.Value)
                {
                    // Ticking Click discards any wheel setup and builds a new Click. A value of
                    // exactly "0" leaves Click.Value null. For example, typing "0" saves no Value,
                    // and on reopening the value box is not filled from it.
                    myEle.Wheel = null;
                    myEle.Click = new Click();
                    myEle.Click.Event = tbClickEvent.Text;
                    if (tbClickValue.Text != "0")
                    {
                        myEle.Click.Value = new Value();
                        myEle.Click.Value.RPN = tbClickValue.Text;
                    }
                    // Repeat is written only here. With Click unticked, the previous Repeat flag
                    // stays on the Area.
                    myEle.Repeat = cbRepeat.IsChecked.Value;
                }
                else
                {
                    myEle.Click = null;
                }
                if (cbRelease.IsChecked.Value)
                {
                    // Release follows the same "0" rule as Click and also clears Wheel.
                    myEle.Wheel = null;
                    myEle.Release = new Release();
                    myEle.Release.Event = tbReleaseEvent.Text;
                    if (tbReleaseValue.Text != "0")
                    {
                        myEle.Release.Value = new Value();
                        myEle.Release.Value.RPN = tbReleaseValue.Text;
                    }
                }
                else
                {
                    myEle.Release = null;
                }
                // Wheel mode is handled last, so it wins: Click and Release are nulled even if
                // their boxes are ticked. When Wheel mode is off and neither box is ticked, an
                // existing Wheel is left as it was.
                if (rbWheel.IsChecked.Value)
                {
                    myEle.Click = null;
                    myEle.Release = null;
                    myEle.Wheel = new Wheel();
                    myEle.Wheel.DownEvent = tbWheelDownEvent.Text;
                    if (tbWheelDownValue.Text != "0")
                    {
                        myEle.Wheel.ValueDown = new Value();
                        myEle.Wheel.ValueDown.RPN = tbWheelDownValue.Text;
                    }
                    myEle.Wheel.UpEvent = tbWheelUpEvent.Text;
                    if (tbWheelUpValue.Text != "0")
                    {
                        myEle.Wheel.ValueUp = new Value();
                        myEle.Wheel.ValueUp.RPN = tbWheelUpValue.Text;
                    }
                }
                // Raised only after every field has been written.
                if (OnApplyChanges != null)
                {
                    OnApplyChanges.Invoke();
                }
            }
            catch(Exception ex)
            {
                // Exceptions are only written to the console. Fields assigned before the failure
                // stay changed, and OnApplyChanges is not raised.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// cbRepeat is not toggled with the other button-mode controls.
        /// </summary>
        private void rbButton_Checked(object sender, RoutedEventArgs e)
        {
            cbClick.IsEnabled = true;
            cbRelease.IsEnabled = true;
            tbClickEvent.IsEnabled = true;
            tbClickValue.IsEnabled = true;
            tbReleaseEvent.IsEnabled = true;
            tbReleaseValue.IsEnabled = true;
        }

        private void rbButton_Unchecked(object sender, RoutedEventArgs e)
        {
            cbClick.IsEnabled = false;
            cbRelease.IsEnabled = false;
            tbClickEvent.IsEnabled = false;
            tbClickValue.IsEnabled = false;
            tbReleaseEvent.IsEnabled = false;
            tbReleaseValue.IsEnabled = false;
        }

        /// <summary>
        /// The wheel fields are enabled only while rbWheel is checked. The matching Unchecked
        /// handler disables them again.
        /// </summary>
        private void rbWheel_Checked(object sender, RoutedEventArgs e)
        {
            tbWheelDownEvent.IsEnabled = true;
            tbWheelDownValue.IsEnabled = true;
            tbWheelUpEvent.IsEnabled = true;
            tbWheelUpValue.IsEnabled = true;
        }

        private void rbWheel_Unchecked(object sender, RoutedEventArgs e)
        {
            tbWheelDownEvent.IsEnabled = false;
            tbWheelDownValue.IsEnabled = false;
            tbWheelUpEvent.IsEnabled = false;
            tbWheelUpValue.IsEnabled = false;
        }
    }
}
