/*
 * Shows a gauge background image in a WPF dialog, lets the user pick a PNG from disk and edit its
 * pixel width and height, then stores the result through the ImageManager under the DESKTOP_FIP
 * requester; a list item control for non-linearity entries follows. The editor keeps one working
 * Bitmap in bimg. Loaded fills it from the manager and the Load button replaces it from a file.
 * The size boxes write into the Image element, and Apply resizes bimg to those sizes and registers
 * or stores it before raising OnApplyChanges. The item control keeps a selected flag that its
 * hover and click handlers respect, and compares items by value and by guid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using TormeLia.SaitekPanels.XmlConfiguration;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Xml.Schema;

namespace TormeLia.VirtualGauges.Editor
{
    public partial class BackgroundEditor : Window
    {

        /// <summary>
        /// ele may be null for a new background; the Loaded handler then shows nothing, and Apply
        /// creates the element.
        /// </summary>
        public BackgroundEditor(string gaugeName, SaitekPanels.XmlConfiguration.Image ele, ImageManager manager)
        {
            this.InitializeComponent();
            this.myEle = ele;
            this.gaugeName = gaugeName;
            this.myImgManager = manager;
            this.myHelper = new GaugeHelper();


            // Preview sizing waits for Loaded because brdImage.ActualWidth and ActualHeight are
            // zero until WPF has laid out the window.
            this.Loaded += ImageEditor_Loaded;
        }

        private void ImageEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.myEle != null)
            {
                this.bimg = this.myImgManager.GetImage(IMAGE_REQUESTER.DESKTOP_FIP, this.gaugeName, this.myEle.Name);
                // A null result, for example an unknown name, leaves the name, the preview and the
                // size boxes empty.
                if (this.bimg != null)
                {
                    this.tbImgName.Text = this.myEle.Name;
                    if (this.myEle.Name.ToLower().EndsWith("bmp"))
                        this.img.Source = this.myHelper.BmpToImageSource(this.bimg);
                    else
                        this.img.Source = this.myHelper.PngToImageSource(this.bimg);
                    // Setting these texts fires the TextChanged handlers, so myEle.Width and
                    // Height take the bitmap's pixel size here; the fitted preview size below then
                    // replaces the img size those handlers set.
                    this.nudImgWidth.Text = (this.bimg.Width.ToString());
                    this.nudImgHeight.Text = (this.bimg.Height.ToString());
                    // Fits the preview inside the border and keeps its proportions: a 400x200
                    // bitmap gives 2.0, so in a 300-wide border img becomes 300x150; a square or
                    // taller bitmap takes the branch that fits to the height.
                    this.aspectRatio = Convert.ToDouble(this.bimg.Width) / Convert.ToDouble(this.bimg.Height);
                    if (this.bimg.Width > this.bimg.Height)
                    {
                        img.Width = this.brdImage.ActualWidth;
                        img.Height = img.Width / this.aspectRatio;
                    }
                    else
                    {
                        img.Height = this.brdImage.ActualHeight;
                        img.Width = img.Height * this.aspectRatio;
                    }
                }
            }
        }

        public delegate void ApplyChanges();
        public event ApplyChanges OnApplyChanges;

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bLoad_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = "*.png";
            dlg.DefaultExt = ".png"; // Required file extension
            dlg.InitialDirectory = Definitions.Instance.userDocumentsPath + System.IO.Path.DirectorySeparatorChar + "TormeLia Files" + System.IO.Path.DirectorySeparatorChar + "UserGauges";
            dlg.Filter = "PNG Image (.png)|*.png";
            Nullable<bool> result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and only true (a file accepted) loads anything,
            // so cancelling keeps the current image.
            if (result == true)
            {
                // Keeping imgFile makes Apply register the image from this path rather than store
                // bimg directly.
                this.imgFile = new FileInfo(dlg.FileName);
                this.tbImgName.Text = this.imgFile.Name;
                // Bitmap needs its source stream for its lifetime; a copy is taken before the
                // stream is closed so bimg does not depend on it.
                using (FileStream fs = this.imgFile.OpenRead())
                using (Bitmap loaded = new Bitmap(fs))
                {
                    this.bimg = new Bitmap(loaded);
                }
                if (this.imgFile.Name.ToLower().EndsWith("bmp"))
                    this.img.Source = this.myHelper.BmpToImageSource(this.bimg);
                else
                    this.img.Source = this.myHelper.PngToImageSource(this.bimg);

                // Uses the same fitting rule as on load, but measured against imgCanvas instead of
                // brdImage.
                this.aspectRatio = Convert.ToDouble(this.bimg.Width) / Convert.ToDouble(this.bimg.Height);
                if (this.bimg.Width > this.bimg.Height)
                {
                    img.Width = this.imgCanvas.ActualWidth;
                    img.Height = img.Width / this.aspectRatio;
                }
                else
                {
                    img.Height = this.imgCanvas.ActualHeight;
                    img.Width = img.Height * this.aspectRatio;
                }

                // These run after the fitting above, so when myEle exists their TextChanged
                // handlers reset img to the bitmap's pixel size and copy that size into myEle,
                // which is what Apply compares against.
                this.nudImgWidth.Text = (this.bimg.Width.ToString());
                this.nudImgHeight.Text = (this.bimg.Height.ToString());
            }
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // Marks the button black as soon as Apply is pressed, whether or not the rest
            // succeeds.
            this.bApply.Background = System.Windows.Media.Brushes.Black;
            try
            {
                if (this.myEle == null)
                {
                    // A new element gets no values from the size boxes, because those handlers had
                    // no element to write to.
                    this.myEle = new SaitekPanels.XmlConfiguration.Image();
                }
                // With an empty name nothing is stored, but OnApplyChanges is still raised below.
                if (!String.IsNullOrEmpty(this.tbImgName.Text))
                {
                    this.myEle.Name = this.tbImgName.Text;
                    // Width and Height come from the size boxes; for example, typing 128 as the
                    // width of a 256x256 image makes the sizes differ, so bimg is resized to
                    // 128x256 and sizechanged is set.
                    int newWidth = this.myEle.Width;
                    int newHeight = this.myEle.Height;

                    // If no image was loaded or found, bimg is null, this throws, and the catch
                    // below writes the message to the console and shows it to the user.
                    if (newWidth != this.bimg.Width ||
                        newHeight != this.bimg.Height)
                    {
                        this.bimg = ImageManager.ResizeImage(this.bimg, newWidth, newHeight);
                        this.myEle.sizechanged = true;
                    }

                    // Records the final size twice, as width,height,width,height; a 64x32 bitmap
                    // gives "64,32,64,32".
                    this.myEle.ImageSizes = this.bimg.Width.ToString() + "," + this.bimg.Height.ToString() + "," + this.bimg.Width.ToString() + "," + this.bimg.Height.ToString();
                    if (this.imgFile != null)
                    {
                        this.myImgManager.RegisterImage(IMAGE_REQUESTER.DESKTOP_FIP, this.imgFile.FullName, this.gaugeName, this.myEle);
                    }
                    else
                    {
                        this.myImgManager.SetImage(IMAGE_REQUESTER.DESKTOP_FIP, this.gaugeName, this.myEle.Name, this.bimg);
                    }
                }

                // Listeners run only after the image has been handed to the manager, and an
                // exception thrown by them also lands in the catch below.
                if (this.OnApplyChanges != null)
                    this.OnApplyChanges();
            }
            catch (Exception e1)
            {
                System.Console.WriteLine(e1.Message ?? "");
                MessageBox.Show(e1.Message);
            }
        }

        private void nudImgWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Text that does not parse, such as an empty box or "12a", throws and is ignored,
                // so myEle keeps its last valid width; the same happens while myEle is null.
                this.myEle.Width = Int32.Parse(this.nudImgWidth.Text);
                img.Width = this.myEle.Width;
            }
            catch { }
        }

        private void nudImgHeight_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Mirrors the width handler, for the height.
                this.myEle.Height = Int32.Parse(this.nudImgHeight.Text);
                img.Height = this.myEle.Height;
            }
            catch { }
        }

        private SaitekPanels.XmlConfiguration.Image myEle;
        private String gaugeName;
        private GaugeHelper myHelper;
        private Bitmap bimg;
        private FileInfo imgFile;
        private ImageManager myImgManager;
        private double aspectRatio = 1d;
    }



    public partial class NonLinItemControl : UserControl, IComparable<NonLinItemControl>, IEquatable<Object>
    {
        /// <summary>
        /// While this is true, the hover handlers leave the red selection colour in place.
        /// </summary>
        public bool selected;
        /// <summary>
        /// Each control gets its own id at construction, and Equals compares only this value.
        /// </summary>
        public Guid guid = Guid.NewGuid();
        
        public NonLinItemControl(SaitekPanels.XmlConfiguration.NonLinearityItem ele)
        {
            this.InitializeComponent();
            this.nudXPos.MinWidth = 30;
            this.nudYPos.MinWidth = 30;
            this.nudDegrees.MinWidth = 30;

            // Values are written with the invariant culture, so CompareTo, which parses them the
            // same way, reads them back on any user locale.
            this.tbValue.Text = ele.Value.ToString(CultureInfo.InvariantCulture);
            if (ele.IsDegrees)
            {
                this.rbDegrees.IsChecked = true;
                // Uses _degrees, falling back to _degreesUp when it is null.
                this.nudDegrees.Text = ele._degrees ?? ele._degreesUp;
            }
            else
            {
                this.rbXY.IsChecked = true;
                this.nudXPos.Text = ele.X.ToString(CultureInfo.InvariantCulture);
                this.nudYPos.Text = ele.Y.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (selected)
                return;
            this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
            return;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (selected)
                return;
            this.MainBorder.Background = new SolidColorBrush(Colors.DimGray);
        }

        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click toggles selection; deselecting shows SlateGray, the hover colour, because
            // the pointer is still over the border.
            if (this.selected)
            {
                this.selected = false;
                this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
            }
            else
            {
                this.selected = true;
                this.MainBorder.Background = new SolidColorBrush(Colors.Red);
            }
        }

        public void MainBorder_Select()
        {
            this.selected = true;
            this.MainBorder.Background = new SolidColorBrush(Colors.Red);
            // BringIntoView asks an enclosing scroll viewer to scroll this item into sight when
            // selection is made in code rather than by a click.
            this.BringIntoView();
        }

        public void MainBorder_DeSelect()
        {
            this.selected = false;
            this.MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
        }

        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }

        private void nudDegrees_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void rbDegrees_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void rbDegrees_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Orders by the numeric value in tbValue, so "9.5" sorts before "10" even though string
        /// order would not; if either text fails to parse, or other is null, the result is -1.
        /// </summary>
        public int CompareTo(NonLinItemControl other)
        {
            try
            {
                Double first = Double.Parse(this.tbValue.Text, CultureInfo.InvariantCulture);
                return first.CompareTo(Double.Parse(other.tbValue.Text, CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return -1; ;
            }
        }

        private void nudXPos_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void nudYPos_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Two controls match only when their guid fields are equal, so distinct instances differ
        /// even with identical values unless a guid is copied from one to the other.
        /// </summary>
        public bool Equals(object other)
        {
            return guid.Equals(((NonLinItemControl)other).guid);
        }
    }
}
