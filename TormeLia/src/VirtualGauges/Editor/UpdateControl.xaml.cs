/*
 * Shows one update entry by its script text and turns clicks into selection events. A mouse-down
 * toggles the selected flag, recolours the border DarkRed or back to the hover gray, and raises
 * OnSelect or OnDeSelect with the update. Hover colours are skipped while selected, wheel events
 * are marked handled, and equality rests on a per-instance guid.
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
    /// Interaction logic for UpdateControl.xaml
    /// </summary>
    public partial class UpdateControl : System.Windows.Controls.UserControl, IEquatable<System.Windows.Controls.UserControl>
    {

        public delegate void ControlSelected(Update _args);
        public event ControlSelected OnSelect;

        public delegate void ControlDeSelected(Update _args);
        public event ControlDeSelected OnDeSelect;

        /// <summary>
        /// Changed only by MainBorder_MouseDown; the hover handlers read it so the DarkRed
        /// selection colour survives the pointer leaving.
        /// </summary>
        public bool selected = false;
        public Update myElement;
        /// <summary>
        /// New for each instance, so two rows for the same update still compare unequal.
        /// </summary>
        public Guid guid = Guid.NewGuid();

        public UpdateControl(Update upd)
        {
            InitializeComponent();

            myElement = upd;

            tbType.Text = ((Update)upd).Script;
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
        /// The first click selects the row and raises OnSelect. The second click deselects it to
        /// the hover gray, because the pointer is still over the row, and raises OnDeSelect.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.selected)
            {
                this.selected = true;
                MainBorder.Background = new SolidColorBrush(Colors.DarkRed);
                if (OnSelect != null)
                {
                    OnSelect(myElement);
                }
            }
            else
            {
                this.selected = false;
                MainBorder.Background = new SolidColorBrush(Colors.SlateGray);
                if (OnDeSelect != null)
                {
                    OnDeSelect(myElement);
                }
            }
        }

        private void MainBorder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Keeps enclosing elements that skip handled events, such as a scroll viewer, from
            // reacting to the wheel over this row.
            e.Handled = true;
        }

        public bool Equals(UserControl other)
        {
            // The guid is compared whether the other row is an element, update, macro or mouse
            // area control; any other type is never equal.
            if (other is ElementControl)
            {
                return this.guid.Equals(((ElementControl)other).guid);
            }
            else
            if (other is UpdateControl)
            {
                return this.guid.Equals(((UpdateControl)other).guid);
            }
            else
            if (other is MacroControl)
            {
                return this.guid.Equals(((MacroControl)other).guid);
            }
            else
            if (other is MouseAreaControl)
            {
                return this.guid.Equals(((MouseAreaControl)other).guid);
            }

            return false;
        }
    }
}
