/*
 * Mirrors one DesktopWebDef in a list entry. The constructor fills the address, zoom and flag
 * controls from the definition, and edits confirmed with Enter or a check box are written back
 * into that same definition object. After an edit the attached window is told to reload or zoom:
 * the WinForms form if there is one, otherwise the WPF window. Reset, movement and browser-kind
 * changes are not done here; the control raises events carrying the definition and leaves the work
 * to their subscribers. Selection lives in clicked and changes only through SetSelected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Entry of one app/web panel in the handler's list: edits the address, zoom and flags of the
    /// definition and raises the handler's actions. A click toggles the selection (red border).
    /// </summary>
    public partial class DesktopWebControl : UserControl
    {
        public delegate void ControlSelected(DesktopWebDef _args);
        public event ControlSelected OnSelect;
        public delegate void ControlDeSelected(DesktopWebDef _args);
        public event ControlDeSelected OnDeSelect;
        public delegate void ResetPosAndSize(DesktopWebDef _args);
        public event ResetPosAndSize OnResetPosAndSize;
        public delegate void MoveFullUp(DesktopWebDef _args);
        public event MoveFullUp OnMoveFullUp;
        public delegate void MoveFullLeft(DesktopWebDef _args);
        public event MoveFullLeft OnMoveFullLeft;
        public delegate void MoveFullDown(DesktopWebDef _args);
        public event MoveFullDown OnMoveFullDown;
        public delegate void MoveFullRight(DesktopWebDef _args);
        public event MoveFullRight OnMoveFullRight;
        public delegate void ChangeWebType(DesktopWebDef _args);
        public event ChangeWebType OnChangeWebType;

        /// <summary>
        /// Shared with the handler and the window. Every edit below writes straight into this
        /// object, so the window picks up the new url, zoom or flags the next time it navigates.
        /// </summary>
        public DesktopWebDef myDefinition;
        public bool clicked = false;

        public DesktopWebControl(DesktopWebDef def)
        {
            InitializeComponent();
            myDefinition = def;
            // A null url shows as an empty box, and the zoom shows as its integer text, e.g. 100.
            tbUrl.Text = def.url ?? "";
            tbZoom.Text = def.zoom.ToString();
            SetCheckboxes();
            UpdateLabels();
        }

        /// <summary>
        /// Picks the WinForms form when one is attached, otherwise the WPF window. That is null
        /// when no window is open, which is why callers use ?. on it.
        /// </summary>
        private IDesktopWebWindow PanelWindow
        {
            get { return myDefinition.myForm != null ? (IDesktopWebWindow)myDefinition.myForm : myDefinition.myWpf; }
        }

        /// <summary>
        /// Shows the flags; "minimize" applies to a program panel, "chromium" to a web panel.
        /// </summary>
        public void SetCheckboxes()
        {
            // A panel counts as a program window only when a WinForms form is attached and reports
            // isApp. With the WPF window or no window it is a web panel, and the result is also
            // stored in appwindow.
            bool isApp = myDefinition.myForm != null && myDefinition.myForm.isApp;
            myDefinition.appwindow = isApp;
            cbMinimize.IsChecked = myDefinition.minimize;
            cbMinimize.IsEnabled = isApp;
            cbChromium.IsChecked = myDefinition.chromium;
            cbChromium.IsEnabled = !isApp;
        }

        public void UpdateLabels()
        {
            lbPos.Content = myDefinition.xPos + ", " + myDefinition.yPos;
            lbSize.Content = myDefinition.xSize + " x " + myDefinition.ySize;
        }

        public void SetSelected(bool selected)
        {
            clicked = selected;
            MainBorder.Background = new SolidColorBrush(selected ? Colors.Red : Colors.LightGray);
            if (selected)
                OnSelect?.Invoke(myDefinition);
            else
                OnDeSelect?.Invoke(myDefinition);
        }

        private void MainBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks that start in the address or zoom box are meant for typing, so they leave the
            // selection alone.
            if (e.OriginalSource is TextBox) return;
            SetSelected(!clicked);
        }

        private void tbUrl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            myDefinition.url = tbUrl.Text;
            PanelWindow?.Navigate();
        }

        private void tbZoom_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            // Text that is not a whole number, such as 12.5 or an empty box, is ignored and the
            // old zoom stays. A WinForms form zooms in place, while the WPF window applies the
            // zoom inside Navigate, e.g. 125 becomes a zoom factor of 1.25.
            if (int.TryParse(tbZoom.Text, out int zoom))
            {
                myDefinition.zoom = zoom;
                if (myDefinition.myForm != null)
                    myDefinition.myForm.Zoom();
                else
                    PanelWindow?.Navigate();
            }
        }

        private void cbMinimize_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it to true maps the indeterminate state
            // to false.
            myDefinition.minimize = cbMinimize.IsChecked == true;
            PanelWindow?.Navigate();
        }

        private void cbChromium_Click(object sender, RoutedEventArgs e)
        {
            myDefinition.chromium = cbChromium.IsChecked == true;
            // The new flag takes effect only through the handler; no window call is made here.
            OnChangeWebType?.Invoke(myDefinition);
        }

        private void bReset_Click(object sender, RoutedEventArgs e)
        {
            OnResetPosAndSize?.Invoke(myDefinition);
        }

        private void bUp_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullUp?.Invoke(myDefinition);
        }

        private void bLeft_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullLeft?.Invoke(myDefinition);
        }

        private void bDown_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullDown?.Invoke(myDefinition);
        }

        private void bRight_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullRight?.Invoke(myDefinition);
        }
    }
}
