/*
 * Shows one background image in the editor list. The constructor copies the image's name and size
 * into labels, and the hover handlers switch the border between two grays. Any two
 * BackgroundControl instances compare as equal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges.Editor
{
    /// <summary>
    /// Interaction logic for BackgroundControl.xaml
    /// </summary>
    public partial class BackgroundControl : System.Windows.Controls.UserControl, IEquatable<System.Windows.Controls.UserControl>
    {

        /// <summary>
        /// Public so other code can read back the image this row shows.
        /// </summary>
        public TormeLia.SaitekPanels.XmlConfiguration.Image myElement;

        public BackgroundControl(TormeLia.SaitekPanels.XmlConfiguration.Image img)
        {
            InitializeComponent();

            myElement = img;

            tbType.Text = "Background: " + img.Name;

            // Width and height become whole numbers shown as "width, height", so a 640 by 480
            // image reads "640, 480".
            lbXYSize.Content = Convert.ToInt32(img.Width).ToString() + ", " + Convert.ToInt32(img.Height).ToString();
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            MainBorder.Background = new SolidColorBrush(Colors.DimGray);
        }

        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled in the preview phase stops enclosing elements that
            // skip handled events, such as a scroll viewer, from reacting to it.
            e.Handled = true;
        }

        public bool Equals(UserControl other)
        {
            // Equality ignores which image is held, so two BackgroundControl rows always match;
            // every other control type gives false.
            if (other is BackgroundControl)
            {
                return true;
            }

            return false;
        }
    }
}
