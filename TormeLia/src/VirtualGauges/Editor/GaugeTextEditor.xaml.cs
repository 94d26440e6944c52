/*
 * A WPF window edits the text settings of one gauge element, plus its optional visibility,
 * scrolling and two shift sections. When the window loads, the form is filled from the element's
 * GaugeText, Visible, Shift and ShiftB objects. Apply reads the form back into that same element
 * object, raises OnApplyChanges and then reloads the form. Helper dialogs edit the RPN value and
 * the nonlinearity lists, and both routes feed back into the form or the element. Two timer-driven
 * tests animate a shift by rewriting its RPN with numbers, then restore what was there before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;
using System.Globalization;
using System.Windows.Threading;
using System.Windows.Input;

namespace TormeLia.VirtualGauges.Editor
{
    /// <summary>
    /// Interaction logic for GaugeTextEditor.xaml
    /// </summary>
    public partial class GaugeTextEditor : Window
    {
        // for OnApplyChanges event
        public delegate void ApplyChanges();
        /// <summary>
        /// Raised after a successful Apply, once every change has been written into myEle; it
        /// carries no arguments, so listeners read the element they passed to the constructor.
        /// </summary>
        public event ApplyChanges OnApplyChanges;
        /// <summary>
        /// Shared by RepaintExample to turn the colour text, after "0x" becomes "#", into a Brush.
        /// </summary>
        BrushConverter converter = new BrushConverter();

        /// <summary>
        /// The element being edited. Apply changes this object in place and does not copy it, and
        /// the test timers and helper dialogs also read and change it.
        /// </summary>
        Element myEle;
        /// <summary>
        /// The shift list whose double-click opened the nonlinearity editor, so the single
        /// Nle_OnApplyChanges handler knows which list to refill.
        /// </summary>
        ListBox currentNonLinLB;

        // for testing
        DispatcherTimer testShiftTimer;
        /// <summary>
        /// The RPN text and nonlinearity that were saved when a test started, and the running test
        /// value; the tick handler restores the saved ones when the run ends.
        /// </summary>
        string origShiftVal;
        Nonlinearity origShiftNonLin;
        double shiftVal;
        DispatcherTimer testShiftBTimer;
        string origShiftBVal;
        Nonlinearity origShiftBNonLin;
        double shiftBVal;

        // constructor
        public GaugeTextEditor(Element ele)
        {

            // The named controls only exist after InitializeComponent, so every setting below must
            // come after it.
            InitializeComponent();

            // store settings
            myEle = ele;

            // fix NudTextBox Widths
            tbShiftMinValue.MinWidth = 60;
            // The shift minimum, maximum and scale boxes all get the same minimum width.
            tbShiftMaxValue.MinWidth = 60;
            tbShiftScaleXValue.MinWidth = 60;
            tbShiftScaleYValue.MinWidth = 60;

            tbShiftBMinValue.MinWidth = 60;
            tbShiftBMaxValue.MinWidth = 60;
            tbShiftBScaleXValue.MinWidth = 60;
            tbShiftBScaleYValue.MinWidth = 60;

            // fix color NudTextBoxes
            tbFontColorR.Min = 0;
            // Each colour channel is limited to the byte range 0 to 255, which matches the two hex
            // digits per channel that nudColorChanged writes.
            tbFontColorR.Max = 255;
            tbFontColorG.Min = 0;
            tbFontColorG.Max = 255;
            tbFontColorB.Min = 0;
            tbFontColorB.Max = 255;

            // fix number NudTextBoxes
            tbScrollSpeed.Min = 0;
            // The scroll speed runs from 0 to 10 in steps of 0.1 for both small and large
            // increments; Apply reads it back through numValue.
            tbScrollSpeed.Max = 10;
            tbScrollSpeed.SmallIncrement = .1;
            tbScrollSpeed.LargeIncrement = .1;

            // event stuff
            this.Loaded += GaugeTextEditor_Loaded;
        }

        // window loaded
        void GaugeTextEditor_Loaded(object sender, RoutedEventArgs e)
        {

            // clear listboxes
            lbShiftNonLin.Items.Clear();
            // Both lists are cleared first because this method also runs again after every Apply;
            // without the clear, the nonlinearity items would be added a second time.
            lbShiftBNonLin.Items.Clear();

            // disable optional things in the UI
            if (cbVisibility.IsChecked != true) DisableGridChildren(grdVisibility);
            // Each section is checked before the element's values are loaded, so on first load it
            // starts disabled; when the code below ticks its checkbox, the matching _Checked
            // handler enables it again.
            if (cbScroll.IsChecked != true) DisableGridChildren(grdScroll);
            if (cbShift.IsChecked != true) DisableGridChildren(grdShift);
            if (cbShiftB.IsChecked != true) DisableGridChildren(grdShiftB);

            // set UI values
            if (myEle.GaugeText != null)
            {

                // A missing Value shows an empty box, and Apply then refuses to save until one is
                // entered.
                tbValue.Text = myEle.GaugeText.Value != null ? myEle.GaugeText.Value.RPN : "";
                tbFontFace.Text = myEle.GaugeText.FontFace;
                tbFontHeight.Text = myEle.GaugeText.FontHeight.ToString() ?? "";
                // A height script takes precedence: when one exists its radio button is selected,
                // and the numeric height stays in its box but is not used.
                if (myEle.GaugeText.FontHeightScript != null)
                {
                    tbFontHeightScript.Text = myEle.GaugeText.FontHeightScript.RPN;
                    rbFontHeightScript.IsChecked = true;
                }
                else
                {
                    rbFontHeight.IsChecked = true;
                }
                if (myEle.GaugeText.FontColor != null)
                {
                    // 0xAARRGGBB <- saved format
                    if (myEle.GaugeText.FontColor.Length == 8)
                    {
                        // The stored form is "0x" followed by RRGGBB. For "0xFF8000", the parts at
                        // offsets 2, 4 and 6 are "FF", "80" and "00", which give R=255, G=128 and
                        // B=0. Colours of any other length fill only the raw text box.
                        tbFontColorR.Text = Convert.ToInt32("0x" + myEle.GaugeText.FontColor.Substring(2, 2), 16).ToString() ?? "";
                        tbFontColorG.Text = Convert.ToInt32("0x" + myEle.GaugeText.FontColor.Substring(4, 2), 16).ToString() ?? "";
                        tbFontColorB.Text = Convert.ToInt32("0x" + myEle.GaugeText.FontColor.Substring(6, 2), 16).ToString() ?? "";
                    }
                    // The raw stored string is always shown, even when it could not be split into
                    // channels.
                    tbFontColor.Text = myEle.GaugeText.FontColor ?? "";
                }
                if (myEle.GaugeText.FontColorScript != null)
                {
                    tbFontColorScript.Text = myEle.GaugeText.FontColorScript.RPN;
                    rbFontColorScript.IsChecked = true;
                }
                else
                {
                    rbFontColor.IsChecked = true;
                }

                // A literal alignment is checked before the script, so when both are present the
                // script is not shown.
                if (myEle.GaugeText.HorizontalAlign != null)
                {
                    rbHA.IsChecked = true;
                    // Only the first letter is compared, ignoring case: l gives 0, c gives 1 and r
                    // gives 2. Any other text leaves the combobox selection as it was.
                    if (myEle.GaugeText.HorizontalAlign.ToLower().StartsWith("l"))
                    {
                        cbHorizontalAlign.SelectedIndex = 0;
                    }
                    else if (myEle.GaugeText.HorizontalAlign.ToLower().StartsWith("r"))
                    {
                        cbHorizontalAlign.SelectedIndex = 2;
                    }
                    else if (myEle.GaugeText.HorizontalAlign.ToLower().StartsWith("c"))
                    {
                        cbHorizontalAlign.SelectedIndex = 1;
                    }
                }
                else if (myEle.GaugeText.HorizontalAlignScript != null)
                {
                    rbHAScript.IsChecked = true;
                    tbHorizontalAlignScript.Text = myEle.GaugeText.HorizontalAlignScript.RPN;
                }

                if (myEle.GaugeText.VerticalAlign != null)
                {
                    rbVA.IsChecked = true;
                    // Vertical alignment is matched on its first letter: t, b or c.
                    if (myEle.GaugeText.VerticalAlign.ToLower().StartsWith("t"))
                    {
                        cbVerticalAlign.SelectedIndex = 0;
                    }
                    else if (myEle.GaugeText.VerticalAlign.ToLower().StartsWith("b"))
                    {
                        cbVerticalAlign.SelectedIndex = 2;
                    }
                    else if (myEle.GaugeText.VerticalAlign.ToLower().StartsWith("c"))
                    {
                        cbVerticalAlign.SelectedIndex = 1;
                    }
                }
                else if (myEle.GaugeText.VerticalAlignScript != null)
                {
                    rbVAScript.IsChecked = true;
                    tbVerticalAlignScript.Text = myEle.GaugeText.VerticalAlignScript.RPN;
                }

                // Bold and Italic are only ever ticked here, never cleared; after a reload the
                // boxes already show what the user applied.
                if (myEle.GaugeText.Bold)
                {
                    cbBold.IsChecked = true;
                }
                if (myEle.GaugeText.Italic)
                {
                    cbItalic.IsChecked = true;
                }
                // A non-null ScrollDirection is what marks scrolling as on. The speed is shown
                // with two decimals in invariant culture, so 1.5 appears as "1.50".
                if (myEle.GaugeText.ScrollDirection != null)
                {
                    cbScroll.IsChecked = true;
                    cbScrollWrap.IsChecked = myEle.GaugeText.ScrollWrap;
                    tbScrollSpeed.Text = myEle.GaugeText.ScrollSpeed.ToString("F2", CultureInfo.InvariantCulture) ?? "";
                    tbScrollSpeed.IsEnabled = true;
                    // The first letter picks the direction, ignoring case: l gives 0, r gives 1, u
                    // gives 2 and d gives 3.
                    if (myEle.GaugeText.ScrollDirection.ToLower().StartsWith("l"))
                    {
                        cbScrollDir.SelectedIndex = 0;
                    }
                    else if (myEle.GaugeText.ScrollDirection.ToLower().StartsWith("r"))
                    {
                        cbScrollDir.SelectedIndex = 1;
                    }
                    else if (myEle.GaugeText.ScrollDirection.ToLower().StartsWith("u"))
                    {
                        cbScrollDir.SelectedIndex = 2;
                    }
                    else if (myEle.GaugeText.ScrollDirection.ToLower().StartsWith("d"))
                    {
                        cbScrollDir.SelectedIndex = 3;
                    }
                }
            }
            // The Visible element is shown through its nested Value.RPN, which is one of the two
            // places Apply writes the same text to.
            if (myEle.Visible != null)
            {
                cbVisibility.IsChecked = true;
                tbVisibleValue.Text = myEle.Visible.Value.RPN;
            }

            // Shift is shown only when the element has one. Its minimum and maximum are strings
            // and are copied as they are stored.
            if (myEle.Shift != null)
            {
                cbShift.IsChecked = true;
                tbShiftValue.Text = myEle.Shift.Value.RPN;
                if (myEle.Shift.Value._minimum != null)
                {
                    tbShiftMinValue.Text = myEle.Shift.Value._minimum;
                }
                if (myEle.Shift.Value._maximum != null)
                {
                    tbShiftMaxValue.Text = myEle.Shift.Value._maximum;
                }
                if (myEle.Shift.Scale != null)
                {
                    // Scale values are written in invariant culture so that Apply's invariant
                    // float.Parse can read them back.
                    tbShiftScaleXValue.Text = myEle.Shift.Scale.X.ToString(CultureInfo.InvariantCulture) ?? "";
                    tbShiftScaleYValue.Text = myEle.Shift.Scale.Y.ToString(CultureInfo.InvariantCulture) ?? "";
                }
                if (myEle.Shift.nonLinearity != null)
                {
                    // The list holds the element's own NonLinearityItem objects; Apply later
                    // copies these same objects into a new list.
                    foreach (var item in myEle.Shift.nonLinearity.items)
                    {
                        lbShiftNonLin.Items.Add(item);
                    }
                }

            }
            // ShiftB is filled in exactly the same way as Shift, into its own set of controls.
            if (myEle.ShiftB != null)
            {
                cbShiftB.IsChecked = true;
                tbShiftBValue.Text = myEle.ShiftB.Value.RPN;
                if (myEle.ShiftB.Value._minimum != null)
                {
                    tbShiftBMinValue.Text = myEle.ShiftB.Value._minimum;
                }
                if (myEle.ShiftB.Value._maximum != null)
                {
                    tbShiftBMaxValue.Text = myEle.ShiftB.Value._maximum;
                }
                if (myEle.ShiftB.Scale != null)
                {
                    tbShiftBScaleXValue.Text = myEle.ShiftB.Scale.X.ToString(CultureInfo.InvariantCulture) ?? "";
                    tbShiftBScaleYValue.Text = myEle.ShiftB.Scale.Y.ToString(CultureInfo.InvariantCulture) ?? "";
                }
                if (myEle.ShiftB.nonLinearity != null)
                {
                    foreach (var item in myEle.ShiftB.nonLinearity.items)
                    {
                        lbShiftBNonLin.Items.Add(item);
                    }
                }
            }
        }

        // close button
        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing does not run Apply, so form edits that were not applied are not written into
            // the element.
            this.Close();
        }

        // shift checkbox changed
        private void cbShift_Checked(object sender, RoutedEventArgs e)
        {
            // A section at full opacity is active; when its box is unchecked, opacity .5 dims the
            // disabled controls.
            grdShift.Opacity = 1;
            EnableGridChildren(grdShift);
        }

        // shift checkbox changed
        private void cbShift_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking only greys out the section. The element itself loses its Shift only when
            // Apply runs with the box unchecked.
            grdShift.Opacity = .5;
            DisableGridChildren(grdShift);
        }

        // shiftB checkbox changed
        private void cbShiftB_Checked(object sender, RoutedEventArgs e)
        {
            grdShiftB.Opacity = 1;
            EnableGridChildren(grdShiftB);
        }

        // shiftB checkbox changed
        private void cbShiftB_Unchecked(object sender, RoutedEventArgs e)
        {
            grdShiftB.Opacity = .5;
            DisableGridChildren(grdShiftB);
        }

        // visibilty checkbox changed
        private void cbVisibility_Checked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = 1;
            EnableGridChildren(grdVisibility);
        }

        // visibilty checkbox changed
        private void cbVisibility_Unchecked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = .5;
            DisableGridChildren(grdVisibility);
        }

        // apply button clicked
        private void bApply_Click(object sender, RoutedEventArgs e)
        {

            // set the apply button back to black
            bApply.Background = Brushes.Black;
            // Every parse below can throw, and all of them land in one catch that shows the
            // message.
            try
            {
                // value required
                if (String.IsNullOrEmpty(tbValue.Text))
                {
                    // The method returns before anything on the element is touched, so an empty
                    // value changes nothing.
                    new TimedMessageBox("Value cannot be empty!", 2) { Owner = this }.ShowDialog();
                    return;
                }

                // create properties if not exists
                if (myEle == null)
                {
                    // With no element given, a new one with a Position is created, but only this
                    // window holds a reference to it.
                    myEle = new Element();
                    myEle.Position = new Position();
                }
                if (myEle.GaugeText == null)
                {
                    // GaugeText and its Value are created together, so the RPN assignment below
                    // always has an object to write to.
                    myEle.GaugeText = new GaugeText();
                    myEle.GaugeText.Value = new Value();
                }

                // process UI changes
                myEle.GaugeText.Value.RPN = tbValue.Text;
                // An empty font face keeps whatever face was stored before, so it cannot be
                // cleared from here.
                if (!String.IsNullOrEmpty(tbFontFace.Text))
                {
                    myEle.GaugeText.FontFace = tbFontFace.Text;
                }
                if (rbFontHeightScript.IsChecked == true)
                {
                    // Choosing the script stores only the script; the previous numeric FontHeight
                    // is left in the element as it was.
                    myEle.GaugeText.FontHeightScript = new Value();
                    myEle.GaugeText.FontHeightScript.RPN = tbFontHeightScript.Text;
                }
                else
                {
                    myEle.GaugeText.FontHeightScript = null;
                    // A non-numeric or empty height throws here; the catch below reports it and
                    // the later fields of this Apply are left unchanged.
                    myEle.GaugeText.FontHeight = Int32.Parse(tbFontHeight.Text, CultureInfo.InvariantCulture);
                }
                if (rbFontColorScript.IsChecked == true)
                {
                    myEle.GaugeText.FontColorScript = new Value();
                    myEle.GaugeText.FontColorScript.RPN = tbFontColorScript.Text;
                }
                else
                {
                    myEle.GaugeText.FontColorScript = null;
                    // The colour text is stored exactly as typed or as built by nudColorChanged,
                    // so the element keeps the "0x" form.
                    myEle.GaugeText.FontColor = tbFontColor.Text;
                }
                if (rbHA.IsChecked == true)
                {
                    // The combobox's display text is stored, and Loaded matches it again on its
                    // first letter.
                    myEle.GaugeText.HorizontalAlign = cbHorizontalAlign.Text;
                    myEle.GaugeText.HorizontalAlignScript = null;
                }
                else if (tbHorizontalAlignScript.Text != null && tbHorizontalAlignScript.Text.Length > 0)
                {
                    myEle.GaugeText.HorizontalAlign = null;
                    myEle.GaugeText.HorizontalAlignScript = new Value();
                    myEle.GaugeText.HorizontalAlignScript.RPN = tbHorizontalAlignScript.Text;
                }
                else
                {
                    // Without a literal alignment or a script text, only the script is cleared; an
                    // older HorizontalAlign value stays on the element.
                    myEle.GaugeText.HorizontalAlignScript = null;
                }
                if (rbVA.IsChecked == true)
                {
                    myEle.GaugeText.VerticalAlign = cbVerticalAlign.Text;
                    myEle.GaugeText.VerticalAlignScript = null;
                }
                else if (tbVerticalAlignScript.Text != null && tbVerticalAlignScript.Text.Length > 0)
                {
                    myEle.GaugeText.VerticalAlign = null;
                    myEle.GaugeText.VerticalAlignScript = new Value();
                    myEle.GaugeText.VerticalAlignScript.RPN = tbVerticalAlignScript.Text;
                }
                else
                {
                    // The same rule as for horizontal alignment: clearing the script leaves an
                    // older VerticalAlign on the element.
                    myEle.GaugeText.VerticalAlignScript = null;
                }
                // IsChecked is read as a bool here; the checkbox value becomes the stored flag
                // directly.
                myEle.GaugeText.Bold = cbBold.IsChecked.Value;
                myEle.GaugeText.Italic = cbItalic.IsChecked.Value;
                if (cbVisibility.IsChecked == true)
                {
                    if (!String.IsNullOrEmpty(tbVisibleValue.Text))
                    {
                        // The same text goes into both Visible.RPN and Visible.Value.RPN; Loaded
                        // reads it back through Value.RPN.
                        Visible v = new Visible();
                        v.RPN = tbVisibleValue.Text;
                        v.Value = new Value();
                        v.Value.RPN = tbVisibleValue.Text;
                        myEle.Visible = v;
                    }
                }
                else
                {
                    // The branch above replaces Visible only when text is present, so a ticked box
                    // with empty text keeps the old Visible. Here an unticked box removes it.
                    myEle.Visible = null;
                }
                if (cbScroll.IsChecked == true)
                {
                    // A null ScrollDirection means no scrolling, so when scrolling is off the
                    // speed and wrap values are left as they were.
                    myEle.GaugeText.ScrollDirection = cbScrollDir.Text;
                    myEle.GaugeText.ScrollSpeed = tbScrollSpeed.numValue;
                    myEle.GaugeText.ScrollWrap = cbScrollWrap.IsChecked.Value;
                }
                else
                {
                    myEle.GaugeText.ScrollDirection = null;
                }
                if (cbShift.IsChecked == true)
                {
                    if (!String.IsNullOrEmpty(tbShiftValue.Text))
                    {
                        // A new Shift object is built from scratch, so anything on the old one
                        // that the form does not show is dropped when it replaces myEle.Shift.
                        Shift s = new Shift();
                        s.Value = new Value();
                        s.Value.RPN = tbShiftValue.Text;
                        if (!String.IsNullOrEmpty(tbShiftMinValue.Text))
                        {
                            // Parsing and then reformatting normalises the text: "1.50" is stored
                            // as "1.5", and text that is not a number throws into the catch.
                            s.Value._minimum = float.Parse(tbShiftMinValue.Text, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) ?? "";
                        }
                        if (!String.IsNullOrEmpty(tbShiftMaxValue.Text))
                        {
                            s.Value._maximum = float.Parse(tbShiftMaxValue.Text, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) ?? "";
                        }
                        // Minimum 0 together with maximum 0 is treated as no range. Both are
                        // cleared, and the shift test then uses its 0 to 100 mode.
                        if (s.Value._minimum != null && s.Value._maximum != null &&
                            s.Value._minimum.Equals("0") && s.Value._maximum.Equals("0"))
                        {
                            s.Value._minimum = null;
                            s.Value._maximum = null;
                        }
                        if (!String.IsNullOrEmpty(tbShiftScaleXValue.Text))
                        {
                            // Scale is created only when X or Y has text. If only Y is given, X
                            // keeps its default.
                            s.Scale = new Scale();
                            s.Scale.X = float.Parse(tbShiftScaleXValue.Text, CultureInfo.InvariantCulture);
                        }
                        if (!String.IsNullOrEmpty(tbShiftScaleYValue.Text))
                        {
                            if (s.Scale == null)
                            {
                                s.Scale = new Scale();
                            }
                            s.Scale.Y = float.Parse(tbShiftScaleYValue.Text, CultureInfo.InvariantCulture);
                        }
                        // A scale whose X and Y are both 0 is dropped, so "0" in both boxes means
                        // no scale.
                        if (s.Scale != null && s.Scale.X == 0 && s.Scale.Y == 0)
                        {
                            s.Scale = null;
                        }
                        if (lbShiftNonLin.Items.Count > 0)
                        {
                            Nonlinearity nl = new Nonlinearity();
                            nl.items = new List<NonLinearityItem>();
                            foreach (var item in lbShiftNonLin.Items)
                            {
                                // Each entry is copied by reference with an "as" cast, so the list
                                // built here holds the same item objects that were in the ListBox.
                                nl.items.Add((item as NonLinearityItem));
                            }
                            s.nonLinearity = nl;
                        }
                        // Shift is replaced only when its value text is non-empty; a ticked
                        // section with an empty value keeps the old Shift.
                        myEle.Shift = s;
                    }
                }
                else
                {
                    myEle.Shift = null;
                }
                if (cbShiftB.IsChecked == true)
                {
                    if (!String.IsNullOrEmpty(tbShiftBValue.Text))
                    {
                        // ShiftB is built with the same steps and normalisation rules as Shift,
                        // from its own controls.
                        Shift s = new Shift();
                        s.Value = new Value();
                        s.Value.RPN = tbShiftBValue.Text;
                        if (!String.IsNullOrEmpty(tbShiftBMinValue.Text))
                        {
                            s.Value._minimum = float.Parse(tbShiftBMinValue.Text, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) ?? "";
                        }
                        if (!String.IsNullOrEmpty(tbShiftBMaxValue.Text))
                        {
                            s.Value._maximum = float.Parse(tbShiftBMaxValue.Text, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) ?? "";
                        }
                        if (s.Value._minimum != null && s.Value._maximum != null &&
                            s.Value._minimum.Equals("0") && s.Value._maximum.Equals("0"))
                        {
                            s.Value._minimum = null;
                            s.Value._maximum = null;
                        }
                        if (!String.IsNullOrEmpty(tbShiftBScaleXValue.Text))
                        {
                            s.Scale = new Scale();
                            s.Scale.X = float.Parse(tbShiftBScaleXValue.Text, CultureInfo.InvariantCulture);
                        }
                        if (!String.IsNullOrEmpty(tbShiftBScaleYValue.Text))
                        {
                            if (s.Scale == null)
                            {
                                s.Scale = new Scale();
                            }
                            s.Scale.Y = float.Parse(tbShiftBScaleYValue.Text, CultureInfo.InvariantCulture);
                        }
                        if (s.Scale != null && s.Scale.X == 0 && s.Scale.Y == 0)
                        {
                            s.Scale = null;
                        }
                        if (lbShiftBNonLin.Items.Count > 0)
                        {
                            Nonlinearity nl = new Nonlinearity();
                            nl.items = new List<NonLinearityItem>();
                            foreach (var item in lbShiftBNonLin.Items)
                            {
                                nl.items.Add((item as NonLinearityItem));
                            }
                            s.nonLinearity = nl;
                        }
                        myEle.ShiftB = s;
                    }
                }
                else
                {
                    myEle.ShiftB = null;
                }

                // call any listeners
                if (OnApplyChanges != null)
                {
                    // Listeners run only after every field was written without an exception. The
                    // reload that follows refills the form from the element, showing the
                    // normalised values, for example "1.5" for "1.50".
                    OnApplyChanges();
                }

                // reload data
                GaugeTextEditor_Loaded(null, null);
            }
            catch (Exception exc)
            {
                // When an exception occurs, the fields assigned before the failing step stay
                // changed on the element, while the listeners and the reload are skipped.
                Console.WriteLine(exc.Message ?? "");
                new TimedMessageBox(exc.Message ?? "", 2) { Owner = this }.ShowDialog();
            }
        }

        // Height/Script radio buttons changed
        private void HeightRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // When the numeric height is selected its box is enabled and the script box is
            // disabled; Unchecked does the reverse.
            this.tbFontHeight.IsEnabled = true;
            this.tbFontHeightScript.IsEnabled = false;
        }
        private void HeightRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.tbFontHeight.IsEnabled = false;
            this.tbFontHeightScript.IsEnabled = true;
        }

        // Color/Script radio buttons changed
        private void ColorRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The same toggle as for the height, applied to the literal colour text and the colour
            // script box.
            this.tbFontColor.IsEnabled = true;
            this.tbFontColorScript.IsEnabled = false;
        }

        // Color/Script radio buttons changed
        private void ColorRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.tbFontColor.IsEnabled = false;
            this.tbFontColorScript.IsEnabled = true;
        }

        // quick update R/G/B color
        private void nudColorChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The guard lets the handler return while the colour boxes are still null, so
                // calls that come before the controls exist do nothing.
                if (tbFontColorR == null || tbFontColorR.Text == null ||
                    tbFontColorG == null || tbFontColorG.Text == null ||
                    tbFontColorB == null || tbFontColorB.Text == null)
                {
                    return;
                }
                String val = "0x";
                // Each channel becomes two uppercase hex digits: R=255, G=128 and B=0 give
                // "0xFF8000". Any text that does not parse goes to the empty catch, and
                // tbFontColor keeps its previous value.
                val += Int32.Parse(tbFontColorR.Text).ToString("X2");
                val += Int32.Parse(tbFontColorG.Text).ToString("X2");
                val += Int32.Parse(tbFontColorB.Text).ToString("X2");
                tbFontColor.Text = val;
            }
            catch
            {
            }
        }

        // example
        private void RepaintExample(object sender, RoutedEventArgs e)
        {
            // The handler returns while lbExample is still null, so a call before the label exists
            // does nothing.
            if (lbExample == null)
            {
                return;
            }
            String origVal = "#000000";
            try
            {
                if (tbFontColor.Text != null && tbFontColor.Text.Length > 0)
                {
                    // "0xFF8000" becomes "#FF8000", the form that BrushConverter accepts. An empty
                    // colour falls back to black.
                    origVal = tbFontColor.Text.Replace("0x", "#");
                }
                lbExample.Foreground = (Brush)converter.ConvertFromString(origVal);
                if (cbBold.IsChecked.Value)
                {
                    lbExample.FontWeight = FontWeights.Bold;
                }
                else
                {
                    lbExample.FontWeight = FontWeights.Normal;
                }
                if (cbItalic.IsChecked.Value)
                {
                    lbExample.FontStyle = FontStyles.Italic;
                }
                else
                {
                    lbExample.FontStyle = FontStyles.Normal;
                }
                // The colour text turns black when the preview could be drawn and red when
                // conversion failed, which tells the user the colour string is invalid.
                tbFontColor.Foreground = Brushes.Black;
            }
            catch
            {
                tbFontColor.Foreground = Brushes.Red;
            }
        }

        // open NonLinearityEditor when doubleclicked - Shift
        private void lbShiftNonLin_MouseDoubleClick(object sender, MouseButtonEventArgs e)  // Shift
        {
            // The list opens the editor only while its section is ticked. Shift and its
            // nonlinearity are created on the element first, so a later test run has objects to
            // read.
            if (cbShift.IsChecked.Value)
            {
                if (myEle.Shift == null)
                {
                    myEle.Shift = new Shift();
                    myEle.Shift.Value = new Value();
                }
                if (myEle.Shift.nonLinearity == null)
                {
                    myEle.Shift.nonLinearity = new Nonlinearity();
                }
                // The sender is stored so that the shared callback refills the list that was
                // clicked, not always the Shift list.
                currentNonLinLB = sender as ListBox;
                // The editor receives the ListBox and works on it; the element gets the items only
                // on the next Apply.
                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = this };
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        // populate the ListBox from the NonLinearityEditor
        void Nle_OnApplyChanges(Nonlinearity _args)
        {
            // The list's contents are replaced in full by the editor's items. myEle is not touched
            // here.
            currentNonLinLB.Items.Clear();
            foreach (var item in _args.items)
            {
                currentNonLinLB.Items.Add(item);
            }
        }

        // open NonLinearityEditor when doubleclicked - ShiftB
        private void lbShiftBNonLin_MouseDoubleClick(object sender, MouseButtonEventArgs e)  // ShiftB
        {
            // The same flow as for Shift, using the ShiftB checkbox and objects.
            if (cbShiftB.IsChecked.Value)
            {
                if (myEle.ShiftB == null)
                {
                    myEle.ShiftB = new Shift();
                    myEle.ShiftB.Value = new Value();
                }
                if (myEle.ShiftB.nonLinearity == null)
                {
                    myEle.ShiftB.nonLinearity = new Nonlinearity();
                }
                currentNonLinLB = sender as ListBox;
                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB) { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = this };
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        // test shift - start
        private void bTestShift_Click(object sender, RoutedEventArgs e)
        {
            // The test runs on the last applied Shift, not on what is currently typed in the form.
            if (cbShift.IsChecked.Value && myEle.Shift != null && myEle.Shift.Value != null)
            {
                testShiftTimer = new DispatcherTimer();
                // The tick runs every 100 ms. The button stays disabled until the run ends, so a
                // second timer cannot start and overwrite the shared test fields.
                testShiftTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testShiftTimer.Tick += TestShiftTimer_Tick;
                origShiftVal = myEle.Shift.Value.RPN;
                bTestShift.IsEnabled = false;
                if (myEle.Shift.Value._minimum != null && myEle.Shift.Value._maximum != null)
                {
                    // When both bounds are set, the run starts at the minimum and the nonlinearity
                    // stays in place.
                    shiftVal = double.Parse(myEle.Shift.Value._minimum, CultureInfo.InvariantCulture);
                }
                else
                {
                    // Without a range the nonlinearity is set aside for the run and put back when
                    // it ends.
                    origShiftNonLin = myEle.Shift.nonLinearity;
                    myEle.Shift.nonLinearity = null;
                    shiftVal = 0;
                }
                testShiftTimer.Start();
            }
        }

        // test shift - tick
        void TestShiftTimer_Tick(object sender, EventArgs e)
        {
            // Each tick first writes the current number as the RPN, then advances it, so the first
            // tick shows the start value.
            myEle.Shift.Value.RPN = shiftVal.ToString(CultureInfo.InvariantCulture) ?? "";
            if (myEle.Shift.Value._minimum != null && myEle.Shift.Value._maximum != null)
            {
                // The range is split into 36 steps. With minimum 0 and maximum 360 the step is 10,
                // so 0, 10, up to 360 are written over 37 ticks, and the run stops when the value
                // reaches 370.
                double shiftStep = (double.Parse(myEle.Shift.Value._maximum, CultureInfo.InvariantCulture) - double.Parse(myEle.Shift.Value._minimum, CultureInfo.InvariantCulture)) / 36;
                shiftVal += shiftStep;
                // A step of zero or less, which happens when the maximum is not above the minimum,
                // ends the run after one tick.
                if (shiftStep <= 0 || shiftVal > double.Parse(myEle.Shift.Value._maximum, CultureInfo.InvariantCulture))
                {
                    testShiftTimer.Stop();
                    bTestShift.IsEnabled = true;
                    myEle.Shift.Value.RPN = origShiftVal;
                }
            }
            else
            {
                // Without a range the values 0 to 100 are written over 101 ticks, about ten
                // seconds, and then the saved RPN and nonlinearity are restored.
                shiftVal++;
                if (shiftVal > 100)
                {
                    testShiftTimer.Stop();
                    bTestShift.IsEnabled = true;
                    myEle.Shift.Value.RPN = origShiftVal;
                    myEle.Shift.nonLinearity = origShiftNonLin;
                }
            }
        }

        // test shiftB - start
        private void bTestShiftB_Click(object sender, RoutedEventArgs e)
        {
            // ShiftB's test repeats the Shift test with its own timer and saved fields, so both
            // can run at the same time.
            if (cbShiftB.IsChecked.Value && myEle.ShiftB != null && myEle.ShiftB.Value != null)
            {
                testShiftBTimer = new DispatcherTimer();
                testShiftBTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testShiftBTimer.Tick += TestShiftBTimer_Tick;
                origShiftBVal = myEle.ShiftB.Value.RPN;
                bTestShiftB.IsEnabled = false;
                if (myEle.ShiftB.Value._minimum != null && myEle.ShiftB.Value._maximum != null)
                {
                    shiftBVal = double.Parse(myEle.ShiftB.Value._minimum, CultureInfo.InvariantCulture);
                }
                else
                {
                    origShiftBNonLin = myEle.ShiftB.nonLinearity;
                    myEle.ShiftB.nonLinearity = null;
                    shiftBVal = 0;
                }
                testShiftBTimer.Start();
            }
        }

        // test shiftB - tick
        void TestShiftBTimer_Tick(object sender, EventArgs e)
        {
            // The same stepping as TestShiftTimer_Tick: 36 steps across the range, or 0 to 100
            // when there is none.
            myEle.ShiftB.Value.RPN = shiftBVal.ToString(CultureInfo.InvariantCulture) ?? "";
            if (myEle.ShiftB.Value._minimum != null && myEle.ShiftB.Value._maximum != null)
            {
                double shiftBStep = (double.Parse(myEle.ShiftB.Value._maximum, CultureInfo.InvariantCulture) - double.Parse(myEle.ShiftB.Value._minimum, CultureInfo.InvariantCulture)) / 36;
                shiftBVal += shiftBStep;
                if (shiftBStep <= 0 || shiftBVal > double.Parse(myEle.ShiftB.Value._maximum, CultureInfo.InvariantCulture))
                {
                    testShiftBTimer.Stop();
                    bTestShiftB.IsEnabled = true;
                    myEle.ShiftB.Value.RPN = origShiftBVal;
                }
            }
            else
            {
                shiftBVal++;
                if (shiftBVal > 100)
                {
                    testShiftBTimer.Stop();
                    bTestShiftB.IsEnabled = true;
                    myEle.ShiftB.Value.RPN = origShiftBVal;
                    myEle.ShiftB.nonLinearity = origShiftBNonLin;
                }
            }
        }

        // show the RPN Creator
        private void bCreateRPN_Click(object sender, RoutedEventArgs e)
        {
            // On an element that has never been applied GaugeText is created here, as Apply does.
            if (myEle.GaugeText == null)
            {
                myEle.GaugeText = new GaugeText();
                myEle.GaugeText.Value = new Value();
            }
            // The RPN editor receives the live Value object, not a copy of its text.
            RPNTextEditor rte = new RPNTextEditor(myEle.GaugeText.Value);
            rte.OnApplyChanges += Rte_OnApplyChanges;
            rte.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            rte.Owner = this;
            rte.ShowDialog();
        }

        // take the value back from the rptCreator
        void Rte_OnApplyChanges(Value _args)
        {
            // The returned RPN goes into the element at once, before any Apply, and into the text
            // box so that the next Apply stores the same text.
            myEle.GaugeText.Value.RPN = _args.RPN;
            tbValue.Text = _args.RPN;
        }

        // script option chosen - VerticalAlign
        private void rbVAScript_Checked(object sender, RoutedEventArgs e)
        {
            // Enabling the script box is all that is needed here, because the literal combobox
            // stays editable.
            tbVerticalAlignScript.IsEnabled = true;
        }

        // script option chosen - HorizontalAlign
        private void rbHAScript_Checked(object sender, RoutedEventArgs e)
        {
            tbHorizontalAlignScript.IsEnabled = true;
        }

        // HorizontalAlign script no longer used
        private void rbHAScript_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the text makes Apply's non-empty script check fail, so Apply removes the
            // old script.
            tbHorizontalAlignScript.Text = "";
            tbHorizontalAlignScript.IsEnabled = false;
        }

        // VerticalAlign script no longer used
        private void rbVAScript_Unchecked(object sender, RoutedEventArgs e)
        {
            tbVerticalAlignScript.Text = "";
            tbVerticalAlignScript.IsEnabled = false;
        }

        // script option chosen - FontHeight
        private void rbFontHeightScript_Checked(object sender, RoutedEventArgs e)
        {
            // Together with HeightRadioButton_Unchecked, this also enables the script box when the
            // script option is chosen.
            tbFontHeightScript.IsEnabled = true;
        }

        // FontHeight script no longer used
        private void rbFontHeightScript_Unchecked(object sender, RoutedEventArgs e)
        {
            // The script text is cleared when it is no longer used, but Apply already ignores it
            // once the numeric height is selected.
            tbFontHeightScript.Text = "";
            tbFontHeightScript.IsEnabled = false;
        }

        // script option chosen - FontColor
        private void rbFontColorScript_Checked(object sender, RoutedEventArgs e)
        {
            // This enables the colour script box for input.
            tbFontColorScript.IsEnabled = true;
        }

        // FontColor script no longer used
        private void rbFontColorScript_Unchecked(object sender, RoutedEventArgs e)
        {
            // When the literal colour is chosen, Apply sets FontColorScript to null whatever this
            // box contains.
            tbFontColorScript.Text = "";
            tbFontColorScript.IsEnabled = false;
        }

        // enable all grid children
        private void EnableGridChildren(Grid grd)
        {
            // Every direct child of the grid is cast to Control and enabled; nested children
            // follow their parent's IsEnabled.
            foreach (var ele in grd.Children)
            {
                (ele as Control).IsEnabled = true;
            }
        }

        // disable all grid children
        private void DisableGridChildren(Grid grd)
        {
            // The mirror of EnableGridChildren, used by Loaded and by every _Unchecked handler.
            foreach (var ele in grd.Children)
            {
                (ele as Control).IsEnabled = false;
            }
        }

        /// <summary>
        /// Scroll uses the same opacity and enable pattern as the other optional sections.
        /// </summary>
        private void cbScroll_Checked(object sender, RoutedEventArgs e)
        {
            grdScroll.Opacity = 1;
            EnableGridChildren(grdScroll);
        }

        /// <summary>
        /// Unchecking only dims the controls; scrolling is removed from the element on the next
        /// Apply, by setting ScrollDirection to null.
        /// </summary>
        private void cbScroll_Unchecked(object sender, RoutedEventArgs e)
        {
            grdScroll.Opacity = .5;
            DisableGridChildren(grdScroll);
        }

    }
}
