using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TormeLia
{
    /// <summary>
    /// One button assignment in the main window's button panel: what it does and what triggers
    /// it. A click selects or deselects it (OnSelect/OnDeSelect); it lights up while the button
    /// is held. Border colour shows the control layer, grey text an unattached device, orange an
    /// assignment that a higher layer overrides.
    /// </summary>
    public partial class ButtonEventControl : UserControl
    {
        public delegate void Select(GlobalHotkey _args);
        public event Select OnSelect;
        public event Select OnDeSelect;

        public GlobalHotkey myDefinition;
        public TreeViewItem tvItem;
        private readonly bool attached;
        private bool selected;

        private static readonly Brush PressedBackground = Brushes.SteelBlue;
        private static readonly Brush NormalBackground = new SolidColorBrush(Color.FromRgb(0x3D, 0x3D, 0x3D));
        private static readonly Brush SelectedBackground = Brushes.DarkSlateBlue;

        public ButtonEventControl(GlobalHotkey definition, bool attached)
        {
            InitializeComponent();
            myDefinition = definition;
            this.attached = attached;
            lbAction.Text = ActionString ?? "";
            lbAssigned.Text = myDefinition.Assigned;
            LayerChange();
            SetCompactView();
        }

        /// <summary>
        /// The label when one is set, else the assigned action; null when nothing is assigned.
        /// </summary>
        public string ActionString
        {
            get { return string.IsNullOrEmpty(myDefinition.Label) ? myDefinition.Action : myDefinition.Label; }
        }

        public Brush ItemForeground
        {
            get
            {
                if (!attached)
                    return Brushes.Gray;
                return myDefinition.LayerExclusive ? Brushes.Orange : Brushes.White;
            }
        }

        public void LayerChange()
        {
            if (myDefinition.ControlLayer >= 0 && myDefinition.ControlLayer < ControlLayerList.ControlLayers.Count)
                MainBorder.BorderBrush = ControlLayerList.ControlLayers[myDefinition.ControlLayer].border;
            lbAction.Foreground = ItemForeground;
            if (tvItem != null)
                tvItem.Foreground = ItemForeground;
        }

        /// <summary>
        /// Applies the profile's collapsed setting: the compact view shows the action only.
        /// </summary>
        public void SetCompactView()
        {
            lbAssigned.Visibility = Definitions.Instance.ButtonPanelCollapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Lights the control while the button is held; with findButton a press also brings it
        /// into view (and selects its tree entry).
        /// </summary>
        public void HandleButtonClick(bool pressed, bool findButton)
        {
            MainBorder.Background = pressed ? PressedBackground : (selected ? SelectedBackground : NormalBackground);
            if (pressed && findButton)
            {
                BringIntoView();
                if (tvItem != null)
                {
                    tvItem.IsSelected = true;
                    tvItem.BringIntoView();
                }
            }
        }

        private void MainBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            selected = !selected;
            MainBorder.Background = selected ? SelectedBackground : NormalBackground;
            if (selected)
                OnSelect?.Invoke(myDefinition);
            else
                OnDeSelect?.Invoke(myDefinition);
        }
    }
}
