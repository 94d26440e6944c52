/*
 * Collects a name and a background image for a new gauge definition. Load reads a PNG or BMP into
 * a Bitmap, shows a preview, and fills the size boxes with the pixel dimensions. The size box
 * handlers push the typed numbers into the background's Width and Height and into the preview.
 * Apply rejects a name already used in either gauge list of the Definitions singleton, resizes the
 * bitmap when the sizes were edited, registers it with the ImageManager, raises OnCreateGauge and
 * closes.
 */
using TormeLia.SaitekPanels.XmlConfiguration;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Image = TormeLia.SaitekPanels.XmlConfiguration.Image;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class NewGaugeDialog : Window
    {
        public delegate void CreateGauge(GaugeDefinition _args);
        public event CreateGauge OnCreateGauge;

        private GaugeDefinition newGauge;
        /// <summary>
        /// Width divided by height of the loaded bitmap. For example, 400x200 gives 2.0.
        /// </summary>
        private double aspectRatio = 1.0;
        Bitmap bimg;
        System.IO.FileInfo imgFile;
        private ImageManager myImgManager;

        GaugeHelper myHelper = new GaugeHelper();
        private Definitions profile = Definitions.Instance;

        public NewGaugeDialog(ImageManager manager)
        {
            InitializeComponent();

            // Built up front so the size handlers can write to background before any image is
            // loaded.
            newGauge = new GaugeDefinition();
            newGauge.background = new Image();
            newGauge.mouses = new List<Mouse>();
            newGauge.elements = new List<Element>();
            myImgManager = manager;
        }

        private void bLoad_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = Definitions.Instance.userDocumentsPath + System.IO.Path.DirectorySeparatorChar + @"TormeLia Files" + System.IO.Path.DirectorySeparatorChar + @"UserGauges";
            dlg.Filter = "Images|*.png;*.bmp";
            // Process open file dialog box results
            if (dlg.ShowDialog() == true)
            {
                imgFile = new System.IO.FileInfo(dlg.FileName);
                newGauge.background.Name = imgFile.Name;
                using (System.IO.FileStream fs = imgFile.OpenRead())
                {
                    // A Bitmap read from a stream needs that stream for its whole life. A copy is
                    // therefore kept, and both the first bitmap and the file stream are disposed,
                    // which releases the file.
                    using (Bitmap loaded = new Bitmap(fs)) bimg = new Bitmap(loaded);
                }
                // The extension test is case-insensitive, and anything not ending in "bmp" goes
                // through the PNG converter.
                if (imgFile.Name.ToLower().EndsWith("bmp"))
                {
                    img.Source = myHelper.BmpToImageSource(bimg);
                }
                else
                {
                    img.Source = myHelper.PngToImageSource(bimg);
                }
                // update
                aspectRatio = (Convert.ToDouble(bimg.Width) / Convert.ToDouble(bimg.Height));
                // Fits the preview to the canvas along the longer side. For example, a 400x200
                // image on a 300-wide canvas becomes 300x150.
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
                // Changing these texts fires the TextChanged handlers, which set img Width and
                // Height to the pixel size. That replaces the fitted size above whenever the text
                // actually changes.
                nudXSize.Text = bimg.Width.ToString();
                nudYSize.Text = bimg.Height.ToString();
                // Apply needs both a name and an image. tbGaugeName_TextChanged covers the case
                // where the name is typed after loading.
                if (tbGaugeName.Text != string.Empty) bApply.IsEnabled = true;
            }
        }

        private void nudXSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (newGauge != null && newGauge.background != null)
                {
                    // Non-numeric text makes int.Parse throw. The empty catch leaves Width at its
                    // last valid value.
                    newGauge.background.Width = int.Parse(nudXSize.Text);
                    img.Width = newGauge.background.Width;
                }
            }
            catch
            {

            }
        }

        private void nudYSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (newGauge != null && newGauge.background != null)
                {
                    // Same rule as the width box: an unparsable height is ignored and the last
                    // valid Height stays.
                    newGauge.background.Height = int.Parse(nudYSize.Text);
                    img.Height = newGauge.background.Height;
                }
            }
            catch
            {

            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            if (bimg != null && tbGaugeName.Text != string.Empty)
            {
                bool nameOk = true;
                // The name must be unique across both gauge lists, using a case-sensitive Equals.
                // Gauges with a null name are skipped.
                foreach (FlightSimGauge gauge in profile.melbetraGauges.config.GaugeList)
                {
                    if (gauge.gaugeDef.Name != null && gauge.gaugeDef.Name.Equals(tbGaugeName.Text))
                    {
                        nameOk = false;
                        break;
                    }
                }
                if (nameOk)
                {
                    foreach (FlightSimGauge gauge in profile.userGauges.config.GaugeList)
                    {
                        if (gauge.gaugeDef.Name != null && gauge.gaugeDef.Name.Equals(tbGaugeName.Text))
                        {
                            nameOk = false;
                            break;
                        }
                    }
                }
                if (nameOk && OnCreateGauge != null)
                {
                    int width = newGauge.background.Width;
                    int height = newGauge.background.Height;
                    // The target size comes from the size boxes. The bitmap is resized only if it
                    // differs from the loaded pixels.
                    if (width != bimg.Width || height != bimg.Height)
                    {
                        bimg = ImageManager.ResizeImage(bimg, width, height);
                    }
                    newGauge.Name = tbGaugeName.Text;
                    // Registers the possibly resized bitmap under the gauge name, together with
                    // the background Image object.
                    myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, bimg, newGauge.Name, newGauge.background);
                    OnCreateGauge.Invoke(newGauge);
                    Close();
                }
                else TimedMessageBox.Show(this, "Gauge Name already in use!", 4.0);
            }
        }

        private void tbGaugeName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only enables Apply. Clearing the name does not disable it again, but bApply_Click
            // rechecks the name.
            if (bimg != null) bApply.IsEnabled = true;
        }
    }
}
