/*
 * Edits one gauge element's image and its optional axis, visibility, shift, second shift, rotate,
 * roll and mask settings, writing changes straight into the Element passed to the constructor. On
 * Loaded the form is filled from that element. Each section's checkbox enables or greys out its
 * grid. The preview canvas shows the bitmap with a red axis cross and a cyan mask box, both scaled
 * to the displayed size. Apply parses the form back into new section objects, raises
 * OnApplyChanges and then reloads the form from the element. The rotate, shift, second shift and
 * roll test buttons drive that section's RPN text on a 100 ms DispatcherTimer and restore it at
 * the end, and double-clicking a nonlinearity list opens a modal editor that refills the list.
 */
using TormeLia.SaitekPanels.XmlConfiguration;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Bitmap = System.Drawing.Bitmap;
using Image = TormeLia.SaitekPanels.XmlConfiguration.Image;

namespace TormeLia.VirtualGauges.Editor
{
    /// <summary>
    /// Interaction logic for ImageEditor.xaml
    /// </summary>
    public partial class ImageEditor : Window
    {
        #region members

        /// <summary>
        /// Gauge name passed to the image manager together with the image name, both to look up and
        /// to register bitmaps.
        /// </summary>
        private string gaugeName;

        /// <summary>
        /// Element being edited. Apply, the size handlers and the nonlinearity and test handlers
        /// all write into this same object, so the caller sees the changes without anything being
        /// copied back.
        /// </summary>
        private Element myEle;
        /// <summary>
        /// Width divided by height of the current image. It keeps the preview's proportions when
        /// the image is fitted or zoomed, and stays 1.0 until an image is loaded.
        /// </summary>
        double aspectRatio = 1.0;
        GaugeHelper myHelper;
        /// <summary>
        /// Bitmap currently shown in the preview, taken from the image manager on load or from a
        /// picked file. PaintMaskBox scales against its pixel size.
        /// </summary>
        Bitmap bimg;
        /// <summary>
        /// Set only after a file is picked in this window. While it is non-null, Apply uses bimg
        /// and registers this file instead of looking the image up by name.
        /// </summary>
        FileInfo imgFile;

        /// <summary>
        /// Overlay shapes on imgCanvas. They are created on first paint and are null while not
        /// shown.
        /// </summary>
        System.Windows.Shapes.Polyline axisCross;
        System.Windows.Shapes.Rectangle maskBox;

        /// <summary>
        /// Source of bitmaps by requester, gauge and image name, and the target of RegisterImage on
        /// Apply.
        /// </summary>
        private ImageManager myImgManager;

        /// <summary>
        /// Nonlinearity ListBox whose editor is open. Nle_OnApplyChanges refills this list, so it
        /// is set before each editor is shown.
        /// </summary>
        ListBox currentNonLinLB;
        /// <summary>
        /// State of the rotate test: the timer, the RPN text and nonlinearity to restore
        /// afterwards, and the value written on the next tick. The shift, second shift and roll
        /// groups below follow the same pattern.
        /// </summary>
        DispatcherTimer testRotateTimer;
        string origVal;
        Nonlinearity origNonLin;
        double rotDeg;
        DispatcherTimer testShiftTimer;
        string origShiftVal;
        Nonlinearity origShiftNonLin;
        double shiftVal;
        DispatcherTimer testShiftBTimer;
        string origShiftBVal;
        Nonlinearity origShiftBNonLin;
        double shiftBVal;
        DispatcherTimer testRollTimer;
        string origRollVal;
        Nonlinearity origRollNonLin;
        double rollVal;
        #endregion

        #region constructors

        /// <summary>
        /// Only stores references and sizes controls here. The form is filled in
        /// ImageEditor_Loaded, after layout, because fitting the preview reads
        /// imgCanvas.ActualWidth and ActualHeight, which stay 0 until the window is laid out.
        /// </summary>
        public ImageEditor(string gaugeName, Element ele, ImageManager manager)
        {
            InitializeComponent();
            this.gaugeName = gaugeName;

            this.myEle = ele;
            this.gaugeName = gaugeName;

            myImgManager = manager;

            myHelper = new GaugeHelper();

            this.Loaded += ImageEditor_Loaded;

            // A minimum width of 60 keeps the numeric fields readable when their grids shrink.
            tbAxisXValue.MinWidth = 60;
            tbAxisYValue.MinWidth = 60;

            tbRotateMinValue.MinWidth = 60;
            tbRotateMaxValue.MinWidth = 60;

            tbShiftMinValue.MinWidth = 60;
            tbShiftMaxValue.MinWidth = 60;
            tbShiftScaleXValue.MinWidth = 60;
            tbShiftScaleYValue.MinWidth = 60;

            tbShiftBMinValue.MinWidth = 60;
            tbShiftBMaxValue.MinWidth = 60;
            tbShiftBScaleXValue.MinWidth = 60;
            tbShiftBScaleYValue.MinWidth = 60;

            tbRollMinValue.MinWidth = 60;
            tbRollMaxValue.MinWidth = 60;
            tbRollScaleXValue.MinWidth = 60;
            tbRollScaleYValue.MinWidth = 60;

            tbMaskAxisXValue.MinWidth = 60;
            tbMaskAxisYValue.MinWidth = 60;

            // Axis spinners step by half a pixel, or by 10 for a large step.
            tbAxisXValue.SmallIncrement = 0.5;
            tbAxisXValue.LargeIncrement = 10;
            tbAxisYValue.SmallIncrement = 0.5;
            tbAxisYValue.LargeIncrement = 10;

            // Image size spinners are bounded from 0 to 4096. The TextChanged handlers below parse
            // the text without checking this range themselves.
            nudImgWidth.Min = 0;
            nudImgWidth.Max = 4096;
            nudImgHeight.Min = 0;
            nudImgHeight.Max = 4096;
        }

        #endregion

        #region eventhandling

        /// <summary>
        /// save changes
        /// </summary>
        public event ApplyChanges OnApplyChanges;
        /// <summary>
        /// delegation
        /// </summary>
        public delegate void ApplyChanges();

        #endregion

        #region private methods

        /// <summary>
        /// values to edit
        /// </summary>
        private void ImageEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The four fixed direction strings. A stored PointsTo is selected below only when it
            // equals one of them exactly.
            cbAxisPointsTo.Items.Clear();
            cbAxisPointsTo.Items.Add("North");
            cbAxisPointsTo.Items.Add("South");
            cbAxisPointsTo.Items.Add("East");
            cbAxisPointsTo.Items.Add("West");

            // Lists are cleared first because this method runs again after every Apply, and adding
            // again would duplicate the entries.
            lbShiftNonLin.Items.Clear();
            lbShiftBNonLin.Items.Clear();
            lbRotateNonLin.Items.Clear();
            lbRollNonLin.Items.Clear();

            // All section grids start disabled. Setting a checkbox to true below raises its
            // Checked handler, which enables the grid, but only if the box was not already
            // checked.
            DisableGridChildren(grdVisibility);
            DisableGridChildren(grdRotate);
            DisableGridChildren(grdShift);
            DisableGridChildren(grdShiftB);
            DisableGridChildren(grdRoll);
            DisableGridChildren(grdAXis);
            DisableGridChildren(grdMask);

            #region image data

            // With no Image on the element, the preview, name and sizes are left untouched and the
            // axis section is not filled.
            if (myEle.Image != null)
            {
                // The bitmap is looked up under the gauge name and the element's stored image
                // name. If it is not found, the preview part is skipped but the axis part below
                // still runs.
                bimg = myImgManager.GetImage(IMAGE_REQUESTER.DESKTOP_FIP, gaugeName, myEle.Image.Name);
                if (bimg != null)
                {
                    tbImgName.Text = myEle.Image.Name;

                    // Names ending in "bmp", in any letter case, go through the BMP converter.
                    // Every other name is treated as PNG.
                    if (myEle.Image.Name.ToLower().EndsWith("bmp"))
                    {
                        img.Source = myHelper.BmpToImageSource(bimg);
                    }
                    else
                    {
                        img.Source = myHelper.PngToImageSource(bimg);
                    }

                    // Sizes come from the element's stored width and height, not from the bitmap's
                    // pixels. For 400 by 200 the ratio is 2.0. A stored height of 0 gives an
                    // infinite or NaN ratio rather than an exception, since the division is done
                    // in double.
                    nudImgWidth.Text = myEle.Image.Width + "";
                    nudImgHeight.Text = myEle.Image.Height + "";
                    aspectRatio = Convert.ToDouble(myEle.Image.Width) / Convert.ToDouble(myEle.Image.Height);

                    // Fits the preview to the canvas along the longer side. A 400 by 200 image on
                    // a canvas 300 wide becomes 300 by 150, and a 200 by 400 image on a canvas 300
                    // high becomes 150 by 300. Square images take the height branch.
                    if (myEle.Image.Width > myEle.Image.Height)
                    {
                        img.Width = imgCanvas.ActualWidth;
                        img.Height = img.Width / aspectRatio;
                    }
                    else
                    {
                        img.Height = imgCanvas.ActualHeight;
                        img.Width = img.Height * aspectRatio;
                    }
                }

                if (myEle.Image.Axis != null)
                {
                    // Checking first lets cbAxis_Checked fill default centre values and draw the
                    // cross when the box was unchecked. The stored values then overwrite those
                    // defaults, and the explicit PaintAxisCross call places the cross from both
                    // final values.
                    cbAxis.IsChecked = true;

                    // Invariant culture keeps a decimal point, matching the invariant parse in
                    // Apply and PaintAxisCross.
                    tbAxisXValue.Text = myEle.Image.Axis.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbAxisYValue.Text = myEle.Image.Axis.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    PaintAxisCross();

                    if (!string.IsNullOrEmpty(myEle.Image.Axis.PointsTo))
                    {
                        cbAxisPointsTo.SelectedItem = myEle.Image.Axis.PointsTo;
                    }
                }
            }

            #endregion

            #region visibility data

            // Visibility is shown from Value.RPN. Apply writes the same text into both Visible.RPN
            // and Visible.Value.RPN.
            if (myEle.Visible != null)
            {
                cbVisibility.IsChecked = true;

                tbVisibleValue.Text = myEle.Visible.Value.RPN;
            }

            #endregion

            #region shift data

            if (myEle.Shift != null)
            {
                cbShift.IsChecked = true;

                tbShiftValue.Text = myEle.Shift.Value.RPN;
                // Minimum and maximum are stored as strings and copied unchanged. A null bound
                // leaves its text box with whatever it held before.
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
                    tbShiftScaleXValue.Text = myEle.Shift.Scale.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbShiftScaleYValue.Text = myEle.Shift.Scale.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                // Each stored nonlinearity item becomes one ListBox entry. Apply later rebuilds
                // the list from these entries in the same order.
                if (myEle.Shift.nonLinearity != null)
                {
                    foreach (NonLinearityItem xx in myEle.Shift.nonLinearity.items)
                    {
                        lbShiftNonLin.Items.Add(xx);
                    }
                }
            }

            #endregion

            #region shiftB data

            // The second shift section is filled the same way as the first, into its own controls.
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
                    tbShiftBScaleXValue.Text = myEle.ShiftB.Scale.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbShiftBScaleYValue.Text = myEle.ShiftB.Scale.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                if (myEle.ShiftB.nonLinearity != null)
                {
                    foreach (NonLinearityItem xx in myEle.ShiftB.nonLinearity.items)
                    {
                        lbShiftBNonLin.Items.Add(xx);
                    }
                }
            }

            #endregion

            #region rotate data

            // Rotate has a range and a nonlinearity but no scale fields.
            if (myEle.Rotate != null)
            {
                cbRotate.IsChecked = true;

                tbRotateValue.Text = myEle.Rotate.Value.RPN;
                if (myEle.Rotate.Value._minimum != null)
                {
                    tbRotateMinValue.Text = myEle.Rotate.Value._minimum;
                }
                if (myEle.Rotate.Value._maximum != null)
                {
                    tbRotateMaxValue.Text = myEle.Rotate.Value._maximum;
                }

                if (myEle.Rotate.nonLinearity != null)
                {
                    foreach (NonLinearityItem xx in myEle.Rotate.nonLinearity.items)
                    {
                        lbRotateNonLin.Items.Add(xx);
                    }
                }
            }

            #endregion

            #region mask data

            if (myEle.MaskImage != null)
            {
                cbMask.IsChecked = true;

                // Mask width and height are shown as text. A mask without an Axis shows 0 and 0,
                // so Apply, which parses these boxes without an emptiness check, finds numbers
                // there.
                tbMaskWidth.Text = myEle.MaskImage.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);
                tbMaskHeight.Text = myEle.MaskImage.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (myEle.MaskImage.Axis != null)
                {
                    tbMaskAxisXValue.Text = myEle.MaskImage.Axis.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbMaskAxisYValue.Text = myEle.MaskImage.Axis.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    tbMaskAxisXValue.Text = "0";
                    tbMaskAxisYValue.Text = "0";
                }

                // Drawn after the width and height texts are set, since PaintMaskBox reads them.
                PaintMaskBox();
            }

            #endregion

            #region roll data

            // Roll is filled like shift, with range, scale and nonlinearity.
            if (myEle.Roll != null)
            {
                cbRoll.IsChecked = true;

                tbRollValue.Text = myEle.Roll.Value.RPN;
                if (myEle.Roll.Value._minimum != null)
                {
                    tbRollMinValue.Text = myEle.Roll.Value._minimum;
                }
                if (myEle.Roll.Value._maximum != null)
                {
                    tbRollMaxValue.Text = myEle.Roll.Value._maximum;
                }

                if (myEle.Roll.Scale != null)
                {
                    tbRollScaleXValue.Text = myEle.Roll.Scale.X.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    tbRollScaleYValue.Text = myEle.Roll.Scale.Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                if (myEle.Roll.nonLinearity != null)
                {
                    foreach (NonLinearityItem xx in myEle.Roll.nonLinearity.items)
                    {
                        lbRollNonLin.Items.Add(xx);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Closes without applying. Changes already written into the element, such as by Apply, the
        /// size spinners or a file pick, stay there.
        /// </summary>
        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the user pick a PNG or BMP, shows it in the preview and puts its pixel size into
        /// the spinners. Nothing is registered with the image manager until Apply.
        /// </summary>
        private void bLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            // Starts in the user-gauge folder under the user documents path.
            op.InitialDirectory = Definitions.Instance.userDocumentsPath + Path.DirectorySeparatorChar + "TormeLia Files" + Path.DirectorySeparatorChar + "UserGauges";
            op.Filter = "Images|*.png;*.bmp";
            if (op.ShowDialog() == true)
            {
                // An element without an image gets an empty Image, so the size handlers and Apply
                // have an object to write into.
                if (myEle.Image == null)
                {
                    myEle.Image = new Image();
                }

                imgFile = new FileInfo(op.FileName);
        
                // Clears the element's guid once a new file is chosen.
                myEle.guid = null;

                tbImgName.Text = imgFile.Name;

                // GDI+ keeps reading from the stream a Bitmap was created from. The loaded bitmap
                // is therefore copied into a new one before the stream and the original are
                // disposed, and the copy no longer depends on the file.
                using (FileStream fs = imgFile.OpenRead())
                {
                    using (Bitmap loaded = new Bitmap(fs)) bimg = new Bitmap(loaded);
                }

                if (imgFile.Name.ToLower().EndsWith("bmp"))
                {
                    img.Source = myHelper.BmpToImageSource(bimg);
                }
                else
                {
                    img.Source = myHelper.PngToImageSource(bimg);
                }

                // Unlike the Loaded path, the ratio and spinner values here come from the bitmap's
                // own pixel size. A 128 by 64 file gives a ratio of 2.0, and the spinners show 128
                // and 64.
                aspectRatio = Convert.ToDouble(bimg.Width) / Convert.ToDouble(bimg.Height);

                if (bimg.Width > bimg.Height)
                {
                    img.Width = imgCanvas.ActualWidth;
                    img.Height = img.Width / aspectRatio;
                }
                else
                {
                    img.Height = imgCanvas.ActualHeight;
                    img.Width = img.Height * aspectRatio;
                }

                nudImgWidth.Text = bimg.Width + "";
                nudImgHeight.Text = bimg.Height + "";
            }
        }

        private void bLoadMask_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Each section's checkbox pair works the same way. Checking restores full opacity and
        /// enables the grid's controls. Unchecking greys the grid to half opacity and disables
        /// them.
        /// </summary>
        private void cbRotate_Checked(object sender, RoutedEventArgs e)
        {
            grdRotate.Opacity = 1;
            EnableGridChildren(grdRotate);
        }

        private void cbRotate_Unchecked(object sender, RoutedEventArgs e)
        {
            grdRotate.Opacity = 0.5;
            DisableGridChildren(grdRotate);
        }

        private void cbShift_Checked(object sender, RoutedEventArgs e)
        {
            grdShift.Opacity = 1;
            EnableGridChildren(grdShift);
        }

        private void cbShift_Unchecked(object sender, RoutedEventArgs e)
        {
            grdShift.Opacity = 0.5;
            DisableGridChildren(grdShift);
        }

        private void cbShiftB_Checked(object sender, RoutedEventArgs e)
        {
            grdShiftB.Opacity = 1;
            EnableGridChildren(grdShiftB);
        }

        private void cbShiftB_Unchecked(object sender, RoutedEventArgs e)
        {
            grdShiftB.Opacity = 0.5;
            DisableGridChildren(grdShiftB);
        }

        /// <summary>
        /// Empty axis fields default to the image centre: half the element's stored width and
        /// height, with one decimal. For example, 200 by 120 gives 100.0 and 60.0. An empty
        /// direction selects the first entry, North.
        /// </summary>
        private void cbAxis_Checked(object sender, RoutedEventArgs e)
        {
            grdAXis.Opacity = 1;
            EnableGridChildren(grdAXis);

            if (String.IsNullOrEmpty(tbAxisXValue.Text))
            {
                tbAxisXValue.Text = (myEle.Image.Width / 2).ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (String.IsNullOrEmpty(tbAxisYValue.Text))
            {
                tbAxisYValue.Text = (myEle.Image.Height / 2).ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            }
            if (String.IsNullOrEmpty(cbAxisPointsTo.Text))
            {
                cbAxisPointsTo.SelectedIndex = 0;
            }

            PaintAxisCross();
        }

        /// <summary>
        /// Removes the cross from the canvas and drops the reference, so the next PaintAxisCross
        /// builds a fresh one.
        /// </summary>
        private void cbAxis_Unchecked(object sender, RoutedEventArgs e)
        {
            grdAXis.Opacity = 0.5;
            DisableGridChildren(grdAXis);

            if (axisCross != null)
            {
                imgCanvas.Children.Remove(axisCross);
                axisCross = null;
            }
        }

        private void cbVisibility_Checked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = 1;
            EnableGridChildren(grdVisibility);
        }

        private void cbVisibility_Unchecked(object sender, RoutedEventArgs e)
        {
            grdVisibility.Opacity = 0.5;
            DisableGridChildren(grdVisibility);
        }

        /// <summary>
        /// Zooms the preview in 10 pixel steps per wheel event in either direction, whatever the
        /// Delta size. Shrinking stops once the width is 20 or less, so a width of 25 can still
        /// drop to 15. Height follows from aspectRatio, and both overlays are repainted to stay on
        /// the resized image.
        /// </summary>
        private void img_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                img.Width = img.Width + 10;
            }
            else
            {
                if (img.Width > 20)
                {
                    img.Width = img.Width - 10;
                }
            }
            img.Height = img.Width / aspectRatio;

            PaintAxisCross();
            PaintMaskBox();
        }

        /// <summary>
        /// Rebuilds every section of the element from the form. A checked section with an empty
        /// value box keeps its existing object, while an unchecked section is set to null.
        /// </summary>
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            bApply.Background = Brushes.Black;

            try
            {
                // When a new file was picked, its bitmap is used. Otherwise the bitmap is looked up
                // under the name currently stored on the element. If this yields null, none of the
                // sections below are written, but listeners are still notified and the form is
                // reloaded.
                Bitmap img = imgFile != null ? bimg : myImgManager.GetImage(IMAGE_REQUESTER.DESKTOP_FIP, gaugeName, myEle.Image.Name);
                // In this method img names this Bitmap, which hides the preview control field of
                // the same name.
                if (img != null)
                {
                    #region checkelement

                    if (myEle == null)
                    {
                        myEle = new Element();
                        myEle.Position = new Position();
                    }

                    if (myEle.Image == null)
                    {
                        myEle.Image = new Image();
                    }

                    #endregion

                    // An empty image name skips every section below, so only the element checks
                    // above change anything.
                    if (!string.IsNullOrEmpty(tbImgName.Text))
                    {
                        myEle.Image.Name = tbImgName.Text;
                        if (imgFile != null)
                        {
                            // The sizes string repeats the bitmap's width and height twice. For
                            // example, 400 by 200 gives "400,200,400,200".
                            myEle.Image.ImageSizes = img.Width + "," + img.Height + "," + img.Width + "," + img.Height;

                            // Registration passes the picked file's full path. imgFile is not
                            // cleared afterwards, so each later Apply in this window registers it
                            // again.
                            myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, imgFile.FullName, gaugeName, myEle.Image);
                        }

                        #region axis

                        // Axis coordinates are parsed with the invariant culture, so "12.5" is
                        // read with a decimal point. Text that is not a number, such as "abc",
                        // throws into the catch.
                        if (cbAxis.IsChecked.Value)
                        {
                            Axis ax = new Axis();
                            ax.X = float.Parse(tbAxisXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                            ax.Y = float.Parse(tbAxisYValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                            // PointsTo is left unset when nothing is selected.
                            if (!string.IsNullOrEmpty(cbAxisPointsTo.Text))
                            {
                                ax.PointsTo = cbAxisPointsTo.Text;
                            }
                            myEle.Image.Axis = ax;
                        }
                        else
                        {
                            myEle.Image.Axis = null;
                        }

                        #endregion

                        #region visibility

                        if (cbVisibility.IsChecked.Value)
                        {
                            // With the box checked but the value empty, the current Visible stays
                            // as it is rather than being cleared.
                            if (!string.IsNullOrEmpty(tbVisibleValue.Text))
                            {
                                Visible v = new Visible();
                                v.RPN = tbVisibleValue.Text;
                                v.Value = new Value();
                                v.Value.RPN = tbVisibleValue.Text;
                                myEle.Visible = v;
                            }
                        }
                        else
                        {
                            myEle.Visible = null;
                        }

                        #endregion

                        #region shift

                        if (cbShift.IsChecked.Value)
                        {
                            if (!string.IsNullOrEmpty(tbShiftValue.Text))
                            {
                                // A new Shift replaces the old one, so nothing that is not rebuilt
                                // from the form is carried over.
                                Shift s = new Shift();

                                s.Value = new Value();
                                s.Value.RPN = tbShiftValue.Text;

                                // Bounds are parsed and written back in invariant form, which
                                // normalises them; for example, "1.50" becomes "1.5".
                                if (!string.IsNullOrEmpty(tbShiftMinValue.Text))
                                {
                                    s.Value._minimum = float.Parse(tbShiftMinValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (!string.IsNullOrEmpty(tbShiftMaxValue.Text))
                                {
                                    s.Value._maximum = float.Parse(tbShiftMaxValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }

                                // A range of 0 to 0 means no range. For example, "0.0" and "0"
                                // both normalise to "0", and then both bounds are dropped. A range
                                // with only one bound at 0, such as 0 to 90, is kept.
                                if (s.Value._minimum != null && s.Value._maximum != null)
                                {
                                    if (s.Value._minimum.Equals("0") == true && s.Value._maximum.Equals("0") == true)
                                    {
                                        s.Value._minimum = null;
                                        s.Value._maximum = null;
                                    }
                                }

                                // A Scale is created as soon as either box has text. When only X
                                // is given, Y keeps whatever value a new Scale holds.
                                if (!string.IsNullOrEmpty(tbShiftScaleXValue.Text))
                                {
                                    s.Scale = new Scale();
                                    s.Scale.X = float.Parse(tbShiftScaleXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (!string.IsNullOrEmpty(tbShiftScaleYValue.Text))
                                {
                                    if (s.Scale == null)
                                    {
                                        s.Scale = new Scale();
                                    }
                                    s.Scale.Y = float.Parse(tbShiftScaleYValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                // A scale of 0 by 0 is dropped, just as an empty range is.
                                if (s.Scale != null && s.Scale.X == 0 && s.Scale.Y == 0)
                                {
                                    s.Scale = null;
                                }

                                // The nonlinearity is rebuilt from the ListBox in display order.
                                // An empty list removes it.
                                if (lbShiftNonLin.Items.Count > 0)
                                {
                                    Nonlinearity nle = new Nonlinearity();
                                    nle.items = new List<NonLinearityItem>();
                                    foreach (NonLinearityItem xx in lbShiftNonLin.Items)
                                    {
                                        nle.items.Add(xx);
                                    }
                                    s.nonLinearity = nle;
                                }
                                else
                                {
                                    s.nonLinearity = null;
                                }

                                myEle.Shift = s;
                            }
                        }
                        else
                        {
                            myEle.Shift = null;
                        }

                        #endregion

                        #region shiftB

                        // The second shift follows the shift rules exactly, reading its own ShiftB
                        // controls.
                        if (cbShiftB.IsChecked.Value)
                        {
                            if (!string.IsNullOrEmpty(tbShiftBValue.Text))
                            {
                                Shift s = new Shift();

                                s.Value = new Value();
                                s.Value.RPN = tbShiftBValue.Text;

                                if (!string.IsNullOrEmpty(tbShiftBMinValue.Text))
                                {
                                    s.Value._minimum = float.Parse(tbShiftBMinValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (!string.IsNullOrEmpty(tbShiftBMaxValue.Text))
                                {
                                    s.Value._maximum = float.Parse(tbShiftBMaxValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (s.Value._minimum != null && s.Value._maximum != null)
                                {
                                    if (s.Value._minimum.Equals("0") == true && s.Value._maximum.Equals("0") == true)
                                    {
                                        s.Value._minimum = null;
                                        s.Value._maximum = null;
                                    }
                                }

                                if (!string.IsNullOrEmpty(tbShiftBScaleXValue.Text))
                                {
                                    s.Scale = new Scale();
                                    s.Scale.X = float.Parse(tbShiftBScaleXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (!string.IsNullOrEmpty(tbShiftBScaleYValue.Text))
                                {
                                    if (s.Scale == null)
                                    {
                                        s.Scale = new Scale();
                                    }
                                    s.Scale.Y = float.Parse(tbShiftBScaleYValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (s.Scale != null && s.Scale.X == 0 && s.Scale.Y == 0)
                                {
                                    s.Scale = null;
                                }

                                if (lbShiftBNonLin.Items.Count > 0)
                                {
                                    Nonlinearity nle = new Nonlinearity();
                                    nle.items = new List<NonLinearityItem>();
                                    foreach (NonLinearityItem xx in lbShiftBNonLin.Items)
                                    {
                                        nle.items.Add(xx);
                                    }
                                    s.nonLinearity = nle;
                                }
                                else
                                {
                                    s.nonLinearity = null;
                                }

                                myEle.ShiftB = s;
                            }
                        }
                        else
                        {
                            myEle.ShiftB = null;
                        }
                        #endregion

                        #region rotate

                        // Rotate follows the same rules for value, range and nonlinearity, and has
                        // no scale.
                        if (cbRotate.IsChecked.Value)
                        {
                            if (!string.IsNullOrEmpty(tbRotateValue.Text))
                            {
                                Rotate r = new Rotate();

                                r.Value = new Value();
                                r.Value.RPN = tbRotateValue.Text;

                                if (!string.IsNullOrEmpty(tbRotateMinValue.Text))
                                {
                                    r.Value._minimum = float.Parse(tbRotateMinValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (!string.IsNullOrEmpty(tbRotateMaxValue.Text))
                                {
                                    r.Value._maximum = float.Parse(tbRotateMaxValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (r.Value._minimum != null && r.Value._maximum != null)
                                {
                                    if (r.Value._minimum.Equals("0") == true && r.Value._maximum.Equals("0") == true)
                                    {
                                        r.Value._minimum = null;
                                        r.Value._maximum = null;
                                    }
                                }

                                if (lbRotateNonLin.Items.Count > 0)
                                {
                                    Nonlinearity nle = new Nonlinearity();
                                    nle.items = new List<NonLinearityItem>();
                                    foreach (NonLinearityItem xx in lbRotateNonLin.Items)
                                    {
                                        nle.items.Add(xx);
                                    }
                                    r.nonLinearity = nle;
                                }
                                else
                                {
                                    r.nonLinearity = null;
                                }

                                myEle.Rotate = r;
                            }
                        }
                        else
                        {
                            myEle.Rotate = null;
                        }

                        #endregion

                        #region roll

                        // Roll follows the shift rules, including scale.
                        if (cbRoll.IsChecked.Value)
                        {
                            if (!string.IsNullOrEmpty(tbRollValue.Text))
                            {
                                Roll r = new Roll();

                                r.Value = new Value();
                                r.Value.RPN = tbRollValue.Text;

                                if (!string.IsNullOrEmpty(tbRollMinValue.Text))
                                {
                                    r.Value._minimum = float.Parse(tbRollMinValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (!string.IsNullOrEmpty(tbRollMaxValue.Text))
                                {
                                    r.Value._maximum = float.Parse(tbRollMaxValue.Text, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (r.Value._minimum != null && r.Value._maximum != null)
                                {
                                    if (r.Value._minimum.Equals("0") == true && r.Value._maximum.Equals("0") == true)
                                    {
                                        r.Value._minimum = null;
                                        r.Value._maximum = null;
                                    }
                                }

                                if (!string.IsNullOrEmpty(tbRollScaleXValue.Text))
                                {
                                    r.Scale = new Scale();
                                    r.Scale.X = float.Parse(tbRollScaleXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (!string.IsNullOrEmpty(tbRollScaleYValue.Text))
                                {
                                    if (r.Scale == null)
                                    {
                                        r.Scale = new Scale();
                                    }
                                    r.Scale.Y = float.Parse(tbRollScaleYValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                                }

                                if (r.Scale != null && r.Scale.X == 0 && r.Scale.Y == 0)
                                {
                                    r.Scale = null;
                                }

                                if (lbRollNonLin.Items.Count > 0)
                                {
                                    Nonlinearity nle = new Nonlinearity();
                                    nle.items = new List<NonLinearityItem>();
                                    foreach (NonLinearityItem xx in lbRollNonLin.Items)
                                    {
                                        nle.items.Add(xx);
                                    }
                                    r.nonLinearity = nle;
                                }
                                else
                                {
                                    r.nonLinearity = null;
                                }

                                myEle.Roll = r;
                            }
                        }
                        else
                        {
                            myEle.Roll = null;
                        }

                        #endregion

                        #region _mask

                        // The mask is always rebuilt with the fixed name "mask". Width and height
                        // must be whole numbers, so "64.5" throws into the catch.
                        if (cbMask.IsChecked.Value)
                        {
                            Image mimg = new Image();
                            mimg.Name = "mask";
                            // Width and height are joined and then doubled. For example, 64 and 32
                            // give "64,32" and then "64,32,64,32".
                            mimg.ImageSizes = int.Parse(tbMaskWidth.Text, System.Globalization.CultureInfo.InvariantCulture) + "," + int.Parse(tbMaskHeight.Text, System.Globalization.CultureInfo.InvariantCulture);
                            mimg.ImageSizes = mimg.ImageSizes + "," + mimg.ImageSizes;

                            // The mask axis comes straight from its text boxes, which the Loaded
                            // handler sets to 0 when no axis is stored.
                            Axis ax = new Axis();
                            ax.X = float.Parse(tbMaskAxisXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                            ax.Y = float.Parse(tbMaskAxisYValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                            mimg.Axis = ax;

                            myEle.MaskImage = mimg;
                        }
                        else
                        {
                            myEle.MaskImage = null;
                        }
                        #endregion

                    }


                }

                // Listeners are notified after the element is updated. They are also notified when
                // no bitmap was found and nothing was written.
                if (OnApplyChanges != null)
                {
                    OnApplyChanges.Invoke();
                }

                // Refills the form from the updated element. That call disables every grid, and
                // checkboxes that were already checked raise no Checked event, so their grids are
                // enabled again here.
                ImageEditor_Loaded(null, null);
                if (cbVisibility.IsChecked.Value) EnableGridChildren(grdVisibility);
                if (cbRotate.IsChecked.Value) EnableGridChildren(grdRotate);
                if (cbShift.IsChecked.Value) EnableGridChildren(grdShift);
                if (cbShiftB.IsChecked.Value) EnableGridChildren(grdShiftB);
                if (cbRoll.IsChecked.Value) EnableGridChildren(grdRoll);
                if (cbAxis.IsChecked.Value) EnableGridChildren(grdAXis);
                if (cbMask.IsChecked.Value) EnableGridChildren(grdMask);
            }
            catch (Exception ex)
            {
                // A failure is written to the console and shown to the user. The window stays
                // open and the element may be partly updated.
                Console.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        private void cbRoll_Checked(object sender, RoutedEventArgs e)
        {
            grdRoll.Opacity = 1;
            EnableGridChildren(grdRoll);
        }

        private void cbRoll_Unchecked(object sender, RoutedEventArgs e)
        {
            grdRoll.Opacity = 0.5;
            DisableGridChildren(grdRoll);
        }

        /// <summary>
        /// The roll section is tied to the mask. Checking the mask allows roll to be checked;
        /// unchecking it unchecks roll, whose handler then disables the roll grid.
        /// </summary>
        private void cbMask_Checked(object sender, RoutedEventArgs e)
        {
            grdMask.Opacity = 1;
            EnableGridChildren(grdMask);
            cbRoll.IsEnabled = true;
            PaintMaskBox();
        }

        private void cbMask_Unchecked(object sender, RoutedEventArgs e)
        {
            grdMask.Opacity = 0.5;
            DisableGridChildren(grdMask);
            cbRoll.IsEnabled = false;
            cbRoll.IsChecked = false;
        }

        /// <summary>
        /// Every child of the grid must be a Control. The cast in the loop throws for any other
        /// element type, such as a TextBlock.
        /// </summary>
        private void EnableGridChildren(Grid grd)
        {
            foreach (Control item in grd.Children)
            {
                item.IsEnabled = true;
            }
        }

        private void DisableGridChildren(Grid grd)
        {
            foreach (Control item in grd.Children)
            {
                item.IsEnabled = false;
            }
        }

        /// <summary>
        /// Places the red cross at the axis point, scaled from image pixels to preview size. Any
        /// exception, including a parse failure or a missing Image, is swallowed, so the cross
        /// stays where it was or is not drawn.
        /// </summary>
        private void PaintAxisCross()
        {
            try
            {
                double x = double.Parse(tbAxisXValue.Text, System.Globalization.CultureInfo.InvariantCulture);
                double y = double.Parse(tbAxisYValue.Text, System.Globalization.CultureInfo.InvariantCulture);

                if (cbAxis.IsChecked.Value)
                {
                    if (axisCross == null)
                    {
                        axisCross = new System.Windows.Shapes.Polyline();
                        // One polyline draws both arms. It goes out to -10 and +10 horizontally,
                        // back to the centre, then from -10 to +10 vertically. The cross is 20
                        // pixels wide and tall, with its centre at the shape's origin.
                        PointCollection pc = new PointCollection();
                        pc.Add(new Point(0, 0));
                        pc.Add(new Point(-10, 0));
                        pc.Add(new Point(10, 0));

                        pc.Add(new Point(0, 0));
                        pc.Add(new Point(0, -10));
                        pc.Add(new Point(0, 10));
                        pc.Add(new Point(0, 0));

                        axisCross.Points = pc;

                        axisCross.Stroke = System.Windows.Media.Brushes.Red;
                        axisCross.StrokeThickness = 1;

                        imgCanvas.Children.Add(axisCross);
                    }

                    // Scaling uses the element's stored size. A 400 pixel wide image shown 300
                    // wide gives 0.75, so an axis X of 200 puts the cross centre at 150.
                    double dscaleX = img.Width / myEle.Image.Width;
                    double dscaleY = img.Height / myEle.Image.Height;

                    Canvas.SetLeft(axisCross, (x) * dscaleX);
                    Canvas.SetTop(axisCross, (y) * dscaleY);
                }
                else
                {
                    if (axisCross != null)
                    {
                        imgCanvas.Children.Remove(axisCross);
                        axisCross = null;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws the cyan mask outline at the preview's top-left corner, sized from the mask text
        /// boxes. It does nothing while the element has no MaskImage, so checking the mask box
        /// before an Apply shows nothing. The mask axis fields do not move the box.
        /// </summary>
        private void PaintMaskBox()
        {
            try
            {
                double x = double.Parse(tbMaskWidth.Text, System.Globalization.CultureInfo.InvariantCulture);
                double y = double.Parse(tbMaskHeight.Text, System.Globalization.CultureInfo.InvariantCulture);

                if (myEle.MaskImage != null)
                {
                    if (maskBox == null)
                    {
                        // This first size is replaced right below by the scaled one.
                        maskBox = new System.Windows.Shapes.Rectangle()
                        {
                            Width = x,
                            Height = y,
                            Fill = Brushes.Transparent,
                            Stroke = Brushes.Cyan,
                            StrokeThickness = 1
                        };
                        imgCanvas.Children.Add(maskBox);
                    }

                    // Scaling here uses the bitmap's pixel size rather than the element's stored
                    // size. With no bitmap loaded, the exception is swallowed by the catch.
                    double dscaleX = img.Width / bimg.Width;
                    double dscaleY = img.Height / bimg.Height;

                    // A 64 by 32 mask on a 400 by 200 bitmap shown at 300 by 150 is drawn at 48 by
                    // 24.
                    maskBox.Width = x * dscaleX;
                    maskBox.Height = y * dscaleY;

                    Canvas.SetLeft(maskBox, 0);
                    Canvas.SetTop(maskBox, 0);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each edit of the X text repaints the cross. A partly typed value that fails to parse
        /// leaves the cross where it was.
        /// </summary>
        private void tbAxisXValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            PaintAxisCross();
        }

        /// <summary>
        /// Each edit of the width text resizes the mask box, with the same silent handling of
        /// unparsable text.
        /// </summary>
        private void tbMaskWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            PaintMaskBox();
        }

        /// <summary>
        /// Opens the nonlinearity editor for the shift list, but only while shift is checked. Any
        /// missing Shift, Value or nonLinearity object is first created on the element, so the
        /// section can exist on the element before any Apply.
        /// </summary>
        private void lbShiftNonLin_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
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

                // The editor is modal, so only one list is current at a time, and the shared
                // Nle_OnApplyChanges knows which list to refill.
                currentNonLinLB = (ListBox)sender;

                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB);
                nle.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nle.Owner = this;
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        /// <summary>
        /// Replaces the current list's entries with the editor's result, in its order. The
        /// element's nonlinearity items are set only by the next Apply, which reads the list.
        /// </summary>
        private void Nle_OnApplyChanges(Nonlinearity _args)
        {
            currentNonLinLB.Items.Clear();
            foreach (NonLinearityItem xx in _args.items)
            {
                currentNonLinLB.Items.Add(xx);
            }
        }

        /// <summary>
        /// The second shift, rotate and roll lists open the editor the same way. Each is guarded by
        /// its own checkbox and creates its own section on the element.
        /// </summary>
        private void lbShiftBNonLin_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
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

                currentNonLinLB = (ListBox)sender;

                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB);
                nle.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nle.Owner = this;
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        private void lbRotateNonLin_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (cbRotate.IsChecked.Value)
            {
                if (myEle.Rotate == null)
                {
                    myEle.Rotate = new Rotate();
                    myEle.Rotate.Value = new Value();
                }
                if (myEle.Rotate.nonLinearity == null)
                {
                    myEle.Rotate.nonLinearity = new Nonlinearity();
                }

                currentNonLinLB = (ListBox)sender;

                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB);
                nle.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nle.Owner = this;
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        private void lbRollNonLin_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (cbRoll.IsChecked.Value)
            {
                if (myEle.Roll == null)
                {
                    myEle.Roll = new Roll();
                    myEle.Roll.Value = new Value();
                }
                if (myEle.Roll.nonLinearity == null)
                {
                    myEle.Roll.nonLinearity = new Nonlinearity();
                }

                currentNonLinLB = (ListBox)sender;

                NonLinearityEditor nle = new NonLinearityEditor(currentNonLinLB);
                nle.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                nle.Owner = this;
                nle.OnApplyChanges += Nle_OnApplyChanges;
                nle.ShowDialog();
            }
        }

        /// <summary>
        /// Animates the rotate value by overwriting the element's RPN text on each tick. It uses
        /// the range and nonlinearity already on the element, not unapplied form edits, and needs a
        /// Rotate with a Value. The button stays disabled until the run ends, so two rotate runs
        /// cannot overlap.
        /// </summary>
        private void bTestRotate_Click(object sender, RoutedEventArgs e)
        {
            if (cbRotate.IsChecked.Value && myEle.Rotate != null && myEle.Rotate.Value != null)
            {
                testRotateTimer = new DispatcherTimer();
                testRotateTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testRotateTimer.Tick += TestRotateTimer_Tick;

                origVal = myEle.Rotate.Value.RPN;
                bTestRotate.IsEnabled = false;
                // With both bounds set, the run starts at the minimum and the nonlinearity stays
                // active. Otherwise the nonlinearity is taken off for the run, kept in origNonLin,
                // and the run starts at 0.
                if (myEle.Rotate.Value._minimum != null && myEle.Rotate.Value._maximum != null)
                {
                    rotDeg = double.Parse(myEle.Rotate.Value._minimum, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    origNonLin = myEle.Rotate.nonLinearity;
                    myEle.Rotate.nonLinearity = null;

                    rotDeg = 0;
                }
                testRotateTimer.Start();
            }
        }

        /// <summary>
        /// In range mode each step is a thirty-sixth of the range. For 0 to 180 the step is 5, and
        /// 0, 5, and so on up to 180 are written over 37 ticks, about 3.7 s; on the tick that
        /// passes 180 the original text is put back. A maximum not above the minimum gives a step
        /// of 0 or less, which stops the run after the first tick.
        /// </summary>
        private void TestRotateTimer_Tick(object sender, EventArgs e)
        {
            if (myEle.Rotate.Value._minimum != null && myEle.Rotate.Value._maximum != null)
            {
                myEle.Rotate.Value.RPN = rotDeg.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                double rotateStep = (double.Parse(myEle.Rotate.Value._maximum, System.Globalization.CultureInfo.InvariantCulture) - double.Parse(myEle.Rotate.Value._minimum, System.Globalization.CultureInfo.InvariantCulture)) / 36;
                rotDeg += rotateStep;
                if (rotateStep <= 0 || rotDeg > double.Parse(myEle.Rotate.Value._maximum, System.Globalization.CultureInfo.InvariantCulture))
                {
                    testRotateTimer.Stop();
                    bTestRotate.IsEnabled = true;
                    myEle.Rotate.Value.RPN = origVal;
                }
            }
            else
            {
                // Without a range, angles from 0 to 360 in 10 degree steps are written with the "
                // dgrd" suffix over 37 ticks. After that the original text and nonlinearity are
                // restored.
                myEle.Rotate.Value.RPN = rotDeg.ToString("F4", System.Globalization.CultureInfo.InvariantCulture) + " dgrd";
                rotDeg += 10;
                if (rotDeg > 360)
                {
                    testRotateTimer.Stop();
                    bTestRotate.IsEnabled = true;
                    myEle.Rotate.Value.RPN = origVal;
                    myEle.Rotate.nonLinearity = origNonLin;
                }
            }
        }

        /// <summary>
        /// Runs the same kind of test for shift, with origShiftVal, origShiftNonLin and shiftVal as
        /// its saved state.
        /// </summary>
        private void bTestShift_Click(object sender, RoutedEventArgs e)
        {
            if (cbShift.IsChecked.Value && myEle.Shift != null && myEle.Shift.Value != null)
            {
                testShiftTimer = new DispatcherTimer();
                testShiftTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testShiftTimer.Tick += TestShiftTimer_Tick;

                origShiftVal = myEle.Shift.Value.RPN;
                bTestShift.IsEnabled = false;

                if (myEle.Shift.Value._minimum != null && myEle.Shift.Value._maximum != null)
                {
                    shiftVal = double.Parse(myEle.Shift.Value._minimum, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    origShiftNonLin = myEle.Shift.nonLinearity;
                    myEle.Shift.nonLinearity = null;

                    shiftVal = 0;
                }
                testShiftTimer.Start();
            }
        }

        /// <summary>
        /// Unlike the rotate tick, the current value is written before the mode check and without a
        /// suffix, in the shortest invariant form, such as 2.5 or 100.
        /// </summary>
        private void TestShiftTimer_Tick(object sender, EventArgs e)
        {
            myEle.Shift.Value.RPN = shiftVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (myEle.Shift.Value._minimum != null && myEle.Shift.Value._maximum != null)
            {
                double shiftStep = (double.Parse(myEle.Shift.Value._maximum, System.Globalization.CultureInfo.InvariantCulture) - double.Parse(myEle.Shift.Value._minimum, System.Globalization.CultureInfo.InvariantCulture)) / 36;
                shiftVal += shiftStep;
                if (shiftStep <= 0 || shiftVal > double.Parse(myEle.Shift.Value._maximum, System.Globalization.CultureInfo.InvariantCulture))
                {
                    testShiftTimer.Stop();
                    bTestShift.IsEnabled = true;
                    myEle.Shift.Value.RPN = origShiftVal;
                }
            }
            else
            {
                // Without a range the values run 0, 1, and so on up to 100, which is 101 ticks or
                // about 10 s. Then the original text and nonlinearity come back.
                shiftVal += 1;
                if (shiftVal > 100)
                {
                    testShiftTimer.Stop();
                    bTestShift.IsEnabled = true;
                    myEle.Shift.Value.RPN = origShiftVal;
                    myEle.Shift.nonLinearity = origShiftNonLin;
                }
            }
        }

        /// <summary>
        /// The second shift test repeats the shift test on ShiftB, with its own timer and saved
        /// state.
        /// </summary>
        private void bTestShiftB_Click(object sender, RoutedEventArgs e)
        {
            if (cbShiftB.IsChecked.Value && myEle.ShiftB != null && myEle.ShiftB.Value != null)
            {
                testShiftBTimer = new DispatcherTimer();
                testShiftBTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testShiftBTimer.Tick += TestShiftBTimer_Tick;

                origShiftBVal = myEle.ShiftB.Value.RPN;
                bTestShiftB.IsEnabled = false;

                if (myEle.ShiftB.Value._minimum != null && myEle.ShiftB.Value._maximum != null)
                {
                    shiftBVal = double.Parse(myEle.ShiftB.Value._minimum, System.Globalization.CultureInfo.InvariantCulture);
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

        private void TestShiftBTimer_Tick(object sender, EventArgs e)
        {
            myEle.ShiftB.Value.RPN = shiftBVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (myEle.ShiftB.Value._minimum != null && myEle.ShiftB.Value._maximum != null)
            {
                double shiftBStep = (double.Parse(myEle.ShiftB.Value._maximum, System.Globalization.CultureInfo.InvariantCulture) - double.Parse(myEle.ShiftB.Value._minimum, System.Globalization.CultureInfo.InvariantCulture)) / 36;
                shiftBVal += shiftBStep;
                if (shiftBStep <= 0 || shiftBVal > double.Parse(myEle.ShiftB.Value._maximum, System.Globalization.CultureInfo.InvariantCulture))
                {
                    testShiftBTimer.Stop();
                    bTestShiftB.IsEnabled = true;
                    myEle.ShiftB.Value.RPN = origShiftBVal;
                }
            }
            else
            {
                shiftBVal += 1;
                if (shiftBVal > 100)
                {
                    testShiftBTimer.Stop();
                    bTestShiftB.IsEnabled = true;
                    myEle.ShiftB.Value.RPN = origShiftBVal;
                    myEle.ShiftB.nonLinearity = origShiftBNonLin;
                }
            }
        }

        /// <summary>
        /// The roll test repeats the shift test on Roll, with its own timer and saved state, so it
        /// can run alongside the other tests.
        /// </summary>
        private void bTestRoll_Click(object sender, RoutedEventArgs e)
        {
            if (cbRoll.IsChecked.Value && myEle.Roll != null && myEle.Roll.Value != null)
            {
                testRollTimer = new DispatcherTimer();
                testRollTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                testRollTimer.Tick += TestRollTimer_Tick;

                origRollVal = myEle.Roll.Value.RPN;
                bTestRoll.IsEnabled = false;

                if (myEle.Roll.Value._minimum != null && myEle.Roll.Value._maximum != null)
                {
                    rollVal = double.Parse(myEle.Roll.Value._minimum, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    origRollNonLin = myEle.Roll.nonLinearity;
                    myEle.Roll.nonLinearity = null;

                    rollVal = 0;
                }
                testRollTimer.Start();
            }
        }

        /// <summary>
        /// Each tick reads the bounds again from the element, so the mode follows the element's
        /// current values rather than the choice made at the click.
        /// </summary>
        private void TestRollTimer_Tick(object sender, EventArgs e)
        {
            myEle.Roll.Value.RPN = rollVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (myEle.Roll.Value._minimum != null && myEle.Roll.Value._maximum != null)
            {
                double rollStep = (double.Parse(myEle.Roll.Value._maximum, System.Globalization.CultureInfo.InvariantCulture) - double.Parse(myEle.Roll.Value._minimum, System.Globalization.CultureInfo.InvariantCulture)) / 36;
                rollVal += rollStep;
                if (rollStep <= 0 || rollVal > double.Parse(myEle.Roll.Value._maximum, System.Globalization.CultureInfo.InvariantCulture))
                {
                    testRollTimer.Stop();
                    bTestRoll.IsEnabled = true;
                    myEle.Roll.Value.RPN = origRollVal;
                }
            }
            else
            {
                rollVal += 1;
                if (rollVal > 100)
                {
                    testRollTimer.Stop();
                    bTestRoll.IsEnabled = true;
                    myEle.Roll.Value.RPN = origRollVal;
                    myEle.Roll.nonLinearity = origRollNonLin;
                }
            }
        }

        /// <summary>
        /// Image names starting with "RoutePicture", compared case-sensitively, force a stored size
        /// of 320 by 320 and show it in the spinners.
        /// </summary>
        private void tbImgName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (tbImgName.Text != null && tbImgName.Text.StartsWith("RoutePicture"))
            {
                myEle.Image.Width = 320;
                myEle.Image.Height = 320;

                nudImgWidth.Text = myEle.Image.Width + "";
                nudImgHeight.Text = myEle.Image.Height + "";
            }
        }

        /// <summary>
        /// Writes the spinner text into the element's stored width on every change. Text that is
        /// not a whole number, including an empty box, is ignored, and the previous width stays.
        /// </summary>
        private void nudImgWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                myEle.Image.Width = Int32.Parse(nudImgWidth.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the spinner text into the stored height, ignoring text that does not parse in the
        /// same way.
        /// </summary>
        private void nudImgHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                myEle.Image.Height = Int32.Parse(nudImgHeight.Text);
            }
            catch
            {
            }
        }
        #endregion
    }
}
