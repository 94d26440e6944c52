/*
 * Shows a gauge definition's visibility expression and lets the user toggle selection and a
 * forced-visible flag. Clicks raise OnSelect or OnDeSelect with the definition's Visible part, not
 * the definition itself. ShowMe, HideMe and the bVisible button all write forceVisible on the
 * definition and colour the button to match: OrangeRed when forced and AntiqueWhite when not.
 * Unlike the other editor rows, it has no guid and no equality.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges.Editor
{
    /// <summary>
    /// Interaction logic for VisibilityControl.xaml
    /// </summary>
    public partial class VisibilityControl : System.Windows.Controls.UserControl
    {

        public delegate void ControlSelected(Visible _args);
        public event ControlSelected OnSelect;

        public delegate void ControlDeSelected(Visible _args);
        public event ControlDeSelected OnDeSelect;

        public bool selected = false;
        /// <summary>
        /// Holds the whole gauge definition, while the events carry only its Visible part.
        /// </summary>
        public GaugeDefinition myElement;

        public VisibilityControl(GaugeDefinition gauProc)
        {
            InitializeComponent();

            myElement = gauProc;

            // Reads Visible.RPN directly, so the definition must already have a Visible part when
            // the row is built.
            tbType.Text = ((GaugeDefinition)gauProc).Visible.RPN;
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.selected)
            {
                MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
            }
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.selected)
            {
                MainBorder.Background = new SolidColorBrush(Colors.DimGray);
            }
        }

        /// <summary>
        /// The first click selects the row in DarkOrange and raises OnSelect. The next click
        /// returns it to the hover gray and raises OnDeSelect.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.selected)
            {
                this.selected = true;
                MainBorder.Background = new SolidColorBrush(Colors.DarkOrange);
                if (OnSelect != null)
                {
                    OnSelect(((GaugeDefinition)myElement).Visible);
                }
            }
            else
            {
                this.selected = false;
                MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
                if (OnDeSelect != null)
                {
                    OnDeSelect(((GaugeDefinition)myElement).Visible);
                }
            }

        }

        /// <summary>
        /// Sets the flag on the shared definition, so anything reading forceVisible sees the change
        /// at once.
        /// </summary>
        public void ShowMe()
        {
            ((GaugeDefinition)myElement).forceVisible = true;
            this.bVisible.Foreground = new SolidColorBrush(Colors.OrangeRed);
        }

        /// <summary>
        /// Clears the flag and restores the button's normal colour.
        /// </summary>
        public void HideMe()
        {
            ((GaugeDefinition)myElement).forceVisible = false;
            this.bVisible.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
        }

        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Acts as a toggle. The clearing branch repeats what HideMe does, and the setting branch
        /// calls ShowMe.
        /// </summary>
        private void bVisible_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (((GaugeDefinition)myElement).forceVisible)
            {
                ((GaugeDefinition)myElement).forceVisible = false;
                this.bVisible.Foreground = new SolidColorBrush(Colors.AntiqueWhite);
            }
            else
            {
                ShowMe();

            }
        }
    }
}
