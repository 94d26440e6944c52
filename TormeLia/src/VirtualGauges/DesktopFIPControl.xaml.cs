/*
 * Shows one desktop gauge entry: a combo of the gauges that have a loaded definition, the entry's
 * position and size, and a set of buttons. Each button and the selection toggle only raise an
 * event carrying the entry's DesktopFipDef, leaving the work to the subscribers. Choosing another
 * gauge also writes its file into the definition and switches the entry's open gauge window, if
 * there is one. The loading flag keeps the constructor's own selection from counting as a user's
 * choice.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Entry of one desktop gauge in the handler's list: picks the gauge shown, shows position
    /// and size, and raises the handler's actions. A click toggles the selection (red border).
    /// </summary>
    public partial class DesktopFIPControl : UserControl
    {
        public delegate void ControlSelected(DesktopFipDef _args);
        public event ControlSelected OnSelect;
        public delegate void ControlDeSelected(DesktopFipDef _args);
        public event ControlDeSelected OnDeSelect;
        public delegate void ResetPosAndSize(DesktopFipDef _args);
        public event ResetPosAndSize OnResetPosAndSize;
        public delegate void ReloadConfig(DesktopFipDef _args);
        public event ReloadConfig OnReloadConfig;
        public delegate void PrepareGauge(FlightSimGauge _args);
        public event PrepareGauge OnPrepareGauge;
        public delegate void MoveFullUp(DesktopFipDef _args);
        public event MoveFullUp OnMoveFullUp;
        public delegate void MoveFullLeft(DesktopFipDef _args);
        public event MoveFullLeft OnMoveFullLeft;
        public delegate void MoveFullDown(DesktopFipDef _args);
        public event MoveFullDown OnMoveFullDown;
        public delegate void MoveFullRight(DesktopFipDef _args);
        public event MoveFullRight OnMoveFullRight;

        /// <summary>
        /// The events pass this definition, and a change of gauge writes gaugeName into it.
        /// </summary>
        public DesktopFipDef myDefinition;
        public bool clicked = false;
        /// <summary>
        /// Stays true until the constructor has filled the combo, because setting SelectedItem
        /// there raises SelectionChanged, which must not report a change or switch the window.
        /// </summary>
        private bool loading = true;

        public DesktopFIPControl(DesktopFipDef def, List<FlightSimGauge> gaugeList)
        {
            InitializeComponent();
            myDefinition = def;
            foreach (FlightSimGauge g in gaugeList)
            {
                // Gauges whose definition was not loaded are left out, so a saved gaugeName that
                // points at one leaves the combo with no selection.
                if (g.gaugeDef == null) continue;
                cbGauges.Items.Add(g);
                if (g.File != null && g.File.Equals(def.gaugeName))
                    cbGauges.SelectedItem = g;
            }
            loading = false;
            UpdateLabels();
        }

        public void UpdateLabels()
        {
            // F0 with the invariant culture gives whole numbers in the same form on every machine;
            // for example, xPos 100.6 and yPos 50 show as "101, 50", and a size of 240 by 240
            // shows as "240 x 240".
            lbPos.Content = myDefinition.xPos.ToString("F0", CultureInfo.InvariantCulture) + ", " + myDefinition.yPos.ToString("F0", CultureInfo.InvariantCulture);
            lbSize.Content = myDefinition.xSize.ToString("F0", CultureInfo.InvariantCulture) + " x " + myDefinition.ySize.ToString("F0", CultureInfo.InvariantCulture);
        }

        public void SetSelected(bool selected)
        {
            // The new state is not compared with the old one, so SetSelected(true) on an entry
            // that is already selected raises OnSelect again.
            clicked = selected;
            MainBorder.Background = new SolidColorBrush(selected ? Colors.Red : Colors.LightGray);
            if (selected)
                OnSelect?.Invoke(myDefinition);
            else
                OnDeSelect?.Invoke(myDefinition);
        }

        private void MainBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each click flips the state: the first click selects and the second deselects.
            SetSelected(!clicked);
        }

        private void cbGauges_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern check also rejects a cleared selection, which is null.
            if (loading || !(cbGauges.SelectedItem is FlightSimGauge gauge)) return;
            myDefinition.gaugeName = gauge.File;
            // Subscribers run before the window switches to the gauge. With no window open, only
            // the definition and the subscribers see the change.
            OnPrepareGauge?.Invoke(gauge);
            if (myDefinition.myFip != null)
                myDefinition.myFip.SetCurrentGauge(gauge);
        }

        private void bReset_Click(object sender, RoutedEventArgs e)
        {
            // The labels do not follow any change a subscriber makes until UpdateLabels is called.
            OnResetPosAndSize?.Invoke(myDefinition);
        }

        private void bReload_Click(object sender, RoutedEventArgs e)
        {
            OnReloadConfig?.Invoke(myDefinition);
        }

        private void bUp_Click(object sender, RoutedEventArgs e)
        {
            // Each of the four move buttons raises its own event, so the direction is carried by
            // which event fires, not by an argument.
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
