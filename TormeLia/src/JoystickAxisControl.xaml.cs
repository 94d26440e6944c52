using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TormeLia
{
    /// <summary>
    /// One axis assignment in the main window's axis panel: what it drives and from which device
    /// axis. A click selects or deselects it (OnSelect/OnDeSelect). In advanced mode it shows the
    /// output range and the current raw position, and Raw opens the device range settings.
    /// </summary>
    public partial class JoystickAxisControl : UserControl
    {
        public delegate void Select(GlobalAxis _args);
        public event Select OnSelect;
        public event Select OnDeSelect;

        public GlobalAxis myDefinition;
        public TreeViewItem tvItem;
        private readonly bool attached;
        private bool selected;
        private Hotkeys.RawAxisParams rawDlg;
        private readonly DispatcherTimer valueTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        private static readonly Brush NormalBackground = new SolidColorBrush(Color.FromRgb(0x3D, 0x3D, 0x3D));
        private static readonly Brush SelectedBackground = Brushes.DarkSlateBlue;

        public JoystickAxisControl(GlobalAxis definition, bool attached)
        {
            InitializeComponent();
            myDefinition = definition;
            this.attached = attached;
            lbAxis.Text = ActionString ?? "";
            lbAssigned.Text = myDefinition.Assigned;
            // Without an assigned device axis, the min and max labels keep their initial content.
            if (myDefinition.assignedAxis != null)
            {
                lbAxMin.Content = myDefinition.assignedAxis.MinValue.ToString("F0");
                lbAxMax.Content = myDefinition.assignedAxis.MaxValue.ToString("F0");
            }
            Visibility advanced = Definitions.Instance.AxisAdvancedMode ? Visibility.Visible : Visibility.Hidden;
            lbAxMin.Visibility = advanced;
            lbAxVal.Visibility = advanced;
            lbAxMax.Visibility = advanced;
            bRaw.Visibility = advanced;
            LayerChange();
            SetCompactView();
            UpdateLock();
            valueTimer.Tick += ValueTimer_Tick;
            // Starting on Loaded and stopping on Unloaded keeps the 200 ms refresh from running
            // while the control is out of the visual tree.
            Loaded += (s, e) => valueTimer.Start();
            Unloaded += (s, e) => valueTimer.Stop();
        }

        public string ActionString
        {
            // An empty or null Label falls back to Action, which may itself be null; callers
            // therefore add ?? "".
            get { return string.IsNullOrEmpty(myDefinition.Label) ? myDefinition.Action : myDefinition.Label; }
        }

        public Brush ItemForeground
        {
            get
            {
                // An unattached control is always gray, even for a layer-exclusive assignment.
                if (!attached)
                    return Brushes.Gray;
                return myDefinition.LayerExclusive ? Brushes.Orange : Brushes.White;
            }
        }

        public void LayerChange()
        {
            // A ControlLayer outside the list leaves the border brush as it was.
            if (myDefinition.ControlLayer >= 0 && myDefinition.ControlLayer < ControlLayerList.ControlLayers.Count)
                MainBorder.BorderBrush = ControlLayerList.ControlLayers[myDefinition.ControlLayer].border;
            lbAxis.Foreground = ItemForeground;
            if (tvItem != null)
                tvItem.Foreground = ItemForeground;
        }

        public void SetCompactView()
        {
            lbAssigned.Visibility = Definitions.Instance.AxisPanelCollapsed ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// While change dialogs are protected, the device range settings cannot be opened.
        /// </summary>
        public void UpdateLock()
        {
            bRaw.IsEnabled = !Definitions.Instance.ProtectChangeDlgs;
        }

        private void ValueTimer_Tick(object sender, EventArgs e)
        {
            // The shown value is refreshed only while the advanced-mode labels are visible.
            if (lbAxVal.Visibility == Visibility.Visible && myDefinition.valueStack != null)
                lbAxVal.Content = myDefinition.CurrentValue.ToString();
            // The open raw dialog shows the live position and its translated value.
            if (rawDlg != null && myDefinition.valueStack != null && myDefinition.valueStack.Count > 0)
                rawDlg.UpdateCurrentValue(myDefinition.CurrentValue, myDefinition.assignedAxis.Translate(myDefinition.CurrentValue));
        }

        private void BRaw_Click(object sender, RoutedEventArgs e)
        {
            Hotkeys.RawAxisParams dlg = new Hotkeys.RawAxisParams(ActionString ?? "", myDefinition);
            dlg.Owner = Window.GetWindow(this);
            dlg.MarginsChanged += (s, a) => Definitions.Instance.configChanged = true;
            dlg.DetentsChanged += (s, a) => Definitions.Instance.configChanged = true;
            // ShowDialog blocks but keeps the dispatcher running, so timer ticks reach the dialog
            // through rawDlg only while it is open.
            rawDlg = dlg;
            dlg.ShowDialog();
            rawDlg = null;
        }

        private void MainBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Selection state is kept per control; each click flips it and reports this definition
            // through OnSelect or OnDeSelect.
            selected = !selected;
            MainBorder.Background = selected ? SelectedBackground : NormalBackground;
            if (selected)
                OnSelect?.Invoke(myDefinition);
            else
                OnDeSelect?.Invoke(myDefinition);
        }
    }
}
