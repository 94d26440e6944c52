/*
 * A WPF dialog that edits the Input settings and the optional visibility expression of one
 * configuration element. On load it copies the element's values into the form controls, and for
 * font height and font color it picks whether the literal field or the RPN script field is active.
 * On Apply it writes the controls back into the element object it holds, creating that element and
 * its Input when they are null, and then raises OnApplyChanges. The R, G and B boxes rebuild the
 * hex color text, and RepaintExample turns that text into a brush for the preview label.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class InputEditor : Window
    {
        /// <summary>
        /// Shared converter that RepaintExample uses to turn a "#RRGGBB" string into the preview
        /// brush.
        /// </summary>
        private System.Windows.Media.BrushConverter converter = new BrushConverter();
        public delegate void ApplyChanges();
        /// <summary>
        /// Raised after Apply finishes without an exception and carries no arguments, so
        /// subscribers must re-read the element object the dialog wrote into.
        /// </summary>
        public event ApplyChanges OnApplyChanges;
        private SaitekPanels.XmlConfiguration.Element myEle;
        /// <summary>
        /// The element may be null: Loaded then leaves the form at its defaults, and Apply creates
        /// a new element.
        /// </summary>
        public InputEditor(SaitekPanels.XmlConfiguration.Element ele)
        {
            InitializeComponent();
            this.myEle = ele;

            // Bounds for the numeric boxes: each color channel is limited to one byte, 0 to 255,
            // and the width to 10 through 1000.
            tbFontColorR.Min = 0; tbFontColorR.Max = 255;
            tbFontColorG.Min = 0; tbFontColorG.Max = 255;
            tbFontColorB.Min = 0; tbFontColorB.Max = 255;

            tbWidth.Min = 10; tbWidth.Max = 1000;

            // Filling the controls waits for Loaded rather than running in the constructor.
            this.Loaded += new RoutedEventHandler(InputEditor_Loaded);
        }

        private void InputEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (myEle == null) return;
            // Without an Input, only the visibility part below is filled.
            if (myEle.Input != null) { 
                tbVariable.Text = myEle.Input.Variable;
                tbValue.Text = (myEle.Input.Value != null) ? myEle.Input.Value.RPN : "";
                tbFontFace.Text = myEle.Input.FontFace;

                tbFontHeight.Text = myEle.Input.FontHeight.ToString();

                tbWidth.Text = myEle.Input.Width.ToString();

                // Exactly one button of each radio pair is checked here, and that choice decides
                // whether Apply stores the script or the literal value.
                if (myEle.Input.FontHeightScript != null)
                {
                    tbFontHeightScript.Text = myEle.Input.FontHeightScript.RPN;
                    rbFontHeightScript.IsChecked = true;
                }
                else
                {
                    rbFontHeight.IsChecked = true;
                }
                if (myEle.Input.FontColor != null)
                {
                    // Only an 8-character color is split into channels. Characters 2-3, 4-5 and
                    // 6-7 after the two-character prefix are read as hex pairs, so "0x1A2B3C"
                    // gives R 26, G 43, B 60. Other lengths still reach tbFontColor but leave the
                    // channel boxes unchanged.
                    if (myEle.Input.FontColor.Length == 8)
                    {
                        tbFontColorR.Text = Convert.ToInt32("0x" + myEle.Input.FontColor.Substring(2, 2), 16).ToString();
                        tbFontColorG.Text = Convert.ToInt32("0x" + myEle.Input.FontColor.Substring(4, 2), 16).ToString();
                        tbFontColorB.Text = Convert.ToInt32("0x" + myEle.Input.FontColor.Substring(6, 2), 16).ToString();
                    }
                    tbFontColor.Text = myEle.Input.FontColor;
                }
                if (myEle.Input.FontColorScript != null)
                {
                    tbFontColorScript.Text = myEle.Input.FontColorScript.RPN;
                    rbFontColorScript.IsChecked = true;
                }
                else
                {
                    rbFontColor.IsChecked = true;
                }
                // Matched on the first letter, ignoring case: left is index 0, center 1, right 2.
                // Any other text leaves the combo box selection as it was.
                if (myEle.Input.HorizontalAlign != null) {
                    if (myEle.Input.HorizontalAlign.ToLower().StartsWith("l"))
                    {
                        cbHorizontalAlign.SelectedIndex = 0;
                    }
                    else if (myEle.Input.HorizontalAlign.ToLower().StartsWith("r"))
                    {
                        cbHorizontalAlign.SelectedIndex = 2;
                    }
                    else if (myEle.Input.HorizontalAlign.ToLower().StartsWith("c"))
                    {
                        cbHorizontalAlign.SelectedIndex = 1;
                    }
                }
                if (myEle.Input.Bold)
                {
                    cbBold.IsChecked = true;
                }
            }
            // Visible is read whether or not Input exists, and its expression is taken from
            // Visible.Value.RPN.
            if (myEle.Visible != null)
            {
                this.cbVisibility.IsChecked = true;
                this.tbVisibleValue.Text = myEle.Visible.Value.RPN;
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The checkbox only dims or restores the visibility group; the group's controls stay
        /// enabled either way.
        /// </summary>
        private void cbVisibility_Checked(object sender, RoutedEventArgs e)
        {
            this.grdVisibility.Opacity = 1.0;
        }

        private void cbVisibility_Unchecked(object sender, RoutedEventArgs e)
        {
            this.grdVisibility.Opacity = 0.50;
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // Turns the Apply button black as visible feedback that the click ran.
            bApply.Background = Brushes.Black;
            try
            {
                if (myEle == null)
                {
                    // A new element also gets a fresh Position besides the Input created below.
                    myEle = new SaitekPanels.XmlConfiguration.Element();
                    myEle.Position = new SaitekPanels.XmlConfiguration.Position();
                }
                if (myEle.Input == null)
                {
                    myEle.Input = new SaitekPanels.XmlConfiguration.Input();
                }
                myEle.Input.Variable = tbVariable.Text;
                myEle.Input.Width = System.Convert.ToInt32(tbWidth.numValue);

                // An empty value box leaves any existing Input.Value untouched rather than
                // clearing it.
                if (tbValue.Text != String.Empty)
                {
                    myEle.Input.Value = new SaitekPanels.XmlConfiguration.Value();
                    myEle.Input.Value.RPN = tbValue.Text;
                }
                // On save, choosing the literal clears FontHeightScript, but choosing the script
                // leaves the old FontHeight in place.
                if (rbFontHeightScript.IsChecked.Value)
                {
                    myEle.Input.FontHeightScript = new SaitekPanels.XmlConfiguration.Value();
                    myEle.Input.FontHeightScript.RPN = tbFontHeightScript.Text;
                }
                else
                {
                    myEle.Input.FontHeightScript = null;
                    // A non-integer height throws here. The catch below swallows it, so the fields
                    // already assigned stay changed and OnApplyChanges is not raised.
                    myEle.Input.FontHeight = int.Parse(tbFontHeight.Text, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (rbFontColorScript.IsChecked.Value)
                {
                    myEle.Input.FontColorScript = new SaitekPanels.XmlConfiguration.Value();
                    myEle.Input.FontColorScript.RPN = tbFontColorScript.Text;
                }
                else
                {
                    myEle.Input.FontColorScript = null;
                    myEle.Input.FontColor = tbFontColor.Text;
                }
                // Stores the combo box's display text, which Loaded later maps back to an index by
                // its first letter.
                myEle.Input.HorizontalAlign = cbHorizontalAlign.Text;
                myEle.Input.Bold = cbBold.IsChecked.Value;
                // When the box is checked but the text is empty, the existing Visible is kept;
                // when it is unchecked, Visible is removed.
                if (cbVisibility.IsChecked.Value)
                {
                    if (!String.IsNullOrEmpty(tbVisibleValue.Text))
                    {
                        // The expression is stored twice, on Visible.RPN and on Visible.Value.RPN;
                        // Loaded reads it back from Value.RPN.
                        SaitekPanels.XmlConfiguration.Visible visible = new SaitekPanels.XmlConfiguration.Visible();
                        visible.RPN = tbVisibleValue.Text;
                        visible.Value = new SaitekPanels.XmlConfiguration.Value();
                        visible.Value.RPN = tbVisibleValue.Text;
                        myEle.Visible = visible; 
                    }
                }
                else
                {
                    myEle.Visible = null;
                }
                if (OnApplyChanges != null)
                {
                    OnApplyChanges();
                 }
            }
            catch (Exception ex)
            {
                // Errors go only to the console, and the dialog stays open.
                Console.WriteLine(ex.Message);
            }
        }

        private void HeightRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tbFontHeight.IsEnabled = true;
            this.tbFontHeightScript.IsEnabled = false;
        }

        private void HeightRadioButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tbFontHeight.IsEnabled = false;
            this.tbFontHeightScript.IsEnabled = true;
        }

        private void ColorRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tbFontColor.IsEnabled = true;
            this.tbFontColorScript.IsEnabled = false;
        }

        private void ColorRadioButton_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.tbFontColor.IsEnabled = false;
            this.tbFontColorScript.IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds tbFontColor as "0x" plus uppercase hex for each channel, so R 255, G 128, B 0
        /// gives "0xFF8000". X2 pads to at least two digits, so a value above 255 yields more. The
        /// null checks cover calls made before all three boxes exist. A box that does not parse as
        /// an integer ends the method silently and leaves the color text unchanged.
        /// </summary>
        private void nudColorChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (tbFontColorR != null &&
                    tbFontColorR.Text != null &&
                    tbFontColorG != null &&
                    tbFontColorG.Text != null &&
                    tbFontColorB != null &&
                    tbFontColorB.Text != null)
                {
                    string strColor = "0x";
                    strColor += (int.Parse(tbFontColorR.Text)).ToString("X2");
                    strColor += (int.Parse(tbFontColorG.Text)).ToString("X2");
                    strColor += (int.Parse(tbFontColorB.Text)).ToString("X2");

                    this.tbFontColor.Text = strColor;
                }
            }
            catch { }
        }

        /// <summary>
        /// Repaints the example.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RepaintExample(object sender, System.Windows.RoutedEventArgs e)
        {
            // Returns early while the preview label does not exist yet.
            if (this.lbExample == null) return;
            string strColor = "#000000";
            try
            {
                if (this.tbFontColor.Text != null && this.tbFontColor.Text.Length > 0)
                {
                    // The stored "0x" form becomes "#RRGGBB" for BrushConverter; an empty box
                    // falls back to black.
                    strColor = tbFontColor.Text.Replace("0x", "#");
                }
                this.lbExample.Foreground = (System.Windows.Media.Brush)converter.ConvertFromString(strColor);
                this.tbFontColor.Foreground = System.Windows.Media.Brushes.Black;
            }
            catch
            {
                // Unparseable color text turns the box red and leaves the preview's previous brush
                // in place.
                this.tbFontColor.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }
        }
        private void rbFontHeightScript_Checked(object sender, RoutedEventArgs e)
        {
            tbFontHeightScript.IsEnabled = true;
        }

        private void rbFontHeightScript_Unchecked(object sender, RoutedEventArgs e)
        {
            // Leaving script mode also clears the script text, so switching back starts from an
            // empty box.
            this.tbFontHeightScript.Text = "";
            this.tbFontHeightScript.IsEnabled = false;
        }

        private void rbFontColorScript_Checked(object sender, RoutedEventArgs e)
        {
            tbFontColorScript.IsEnabled = true;
        }

        private void rbFontColorScript_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same as the height script: unchecking empties and disables the color script box.
            this.tbFontColorScript.Text = "";
            this.tbFontColorScript.IsEnabled = false;
        }
    }
}
