/*
 * Shows one macro in the editor list and turns mouse input into events. A mouse-down toggles the
 * selected flag, recolours the border and raises OnSelect or OnDeSelect with the macro. The up and
 * down buttons raise move events so a listener can reorder it. Hover colouring is skipped while
 * the row is selected so the selection colour stays, and equality rests on a per-instance guid.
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
    /// Interaction logic for MacroControl.xaml
    /// </summary>
    public partial class MacroControl : System.Windows.Controls.UserControl, IEquatable<System.Windows.Controls.UserControl>
    {

        public delegate void ControlSelected(Macro _args);
        public event ControlSelected OnSelect;

        public delegate void ControlDeSelected(Macro _args);
        public event ControlDeSelected OnDeSelect;

        public delegate void MoveElementUp(Macro _args);
        public event MoveElementUp OnMoveElementUp;

        public delegate void MoveElementDown(Macro _args);
        public event MoveElementDown OnMoveElementDown;

        /// <summary>
        /// Changed only by MainBorder_MouseDown; the hover handlers read it so they leave the
        /// selection colour alone.
        /// </summary>
        public bool selected = false;
        public Macro myElement;
        /// <summary>
        /// New for each instance, so two rows built from the same macro still compare unequal.
        /// </summary>
        public Guid guid = Guid.NewGuid();

        public MacroControl(Macro mcr)
        {
            InitializeComponent();

            myElement = mcr;

            tbType.Text = "Macro: " + mcr.Name;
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
        /// Each click flips the state. The first click selects the row, turns it DarkBlue and
        /// raises OnSelect. The next click deselects it, sets the hover gray because the pointer is
        /// still over the row, and raises OnDeSelect.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.selected)
            {
                this.selected = true;
                MainBorder.Background = new SolidColorBrush(Colors.DarkBlue);
                if (OnSelect != null)
                {
                    OnSelect((Macro)myElement);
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
            e.Handled = true;
        }

        private void cbGauges_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void bUp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // This control only reports the request; the listener does any reordering.
            if (OnMoveElementUp != null)
            {
                OnMoveElementUp(myElement);
            }
        }

        private void bDn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveElementDown != null)
            {
                OnMoveElementDown(myElement);
            }

        }

        public bool Equals(UserControl other)
        {
            // The guid is compared whether the other row is an element, update, macro or mouse
            // area control; any other control type is never equal.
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
