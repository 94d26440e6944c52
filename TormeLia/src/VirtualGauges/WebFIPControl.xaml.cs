/*
 * Binds one DesktopFipDef to a combo box of gauges and a position label. The constructor lists the
 * gauges that have a definition and preselects the one whose File equals the saved gaugeName.
 * Picking another gauge stores the new name and lets the handler prepare it. When a web window
 * exists, it also switches that WebFip and reports its gaugeId. Movement is done by the handler
 * through the events, and the label is then read again from the definition.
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
    /// Entry of one web gauge in the handler's list: picks the gauge shown and raises the
    /// handler's actions. A click toggles the selection (red border).
    /// </summary>
    public partial class WebFIPControl : UserControl
    {
        public delegate void ControlSelected(DesktopFipDef _args);
        public event ControlSelected OnSelect;
        public delegate void ControlDeSelected(DesktopFipDef _args);
        public event ControlDeSelected OnDeSelect;
        public delegate void GaugeChange(int _args);
        public event GaugeChange OnGaugeChange;
        public delegate void MoveFullUp(DesktopFipDef _args);
        public event MoveFullUp OnMoveFullUp;
        public delegate void MoveFullLeft(DesktopFipDef _args);
        public event MoveFullLeft OnMoveFullLeft;
        public delegate void MoveFullDown(DesktopFipDef _args);
        public event MoveFullDown OnMoveFullDown;
        public delegate void MoveFullRight(DesktopFipDef _args);
        public event MoveFullRight OnMoveFullRight;
        public delegate void PrepareGauge(FlightSimGauge _args);
        public event PrepareGauge OnPrepareGauge;

        public DesktopFipDef myDefinition;
        public bool clicked = false;
        /// <summary>
        /// True while the constructor fills the combo box, so setting the saved selection there
        /// does not count as a user change.
        /// </summary>
        private bool loading = true;

        public WebFIPControl(DesktopFipDef def, List<FlightSimGauge> gaugeList)
        {
            InitializeComponent();
            myDefinition = def;
            foreach (FlightSimGauge g in gaugeList)
            {
                // Gauges without a gaugeDef are left out, because WebFip reads gaugeDef when it
                // builds its items. If several gauges share the saved File, the last one stays
                // selected; if none does, nothing is selected.
                if (g.gaugeDef == null) continue;
                cbGauges.Items.Add(g);
                if (g.File != null && g.File.Equals(def.gaugeName))
                    cbGauges.SelectedItem = g;
            }
            loading = false;
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            // Invariant F0 rounds to whole pixels whatever the user's culture, e.g. 12.6 shows as
            // 13.
            lbPos.Content = myDefinition.xPos.ToString("F0", CultureInfo.InvariantCulture) + ", " + myDefinition.yPos.ToString("F0", CultureInfo.InvariantCulture);
        }

        private void MainBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clicked = !clicked;
            MainBorder.Background = new SolidColorBrush(clicked ? Colors.Red : Colors.LightGray);
            if (clicked)
                OnSelect?.Invoke(myDefinition);
            else
                OnDeSelect?.Invoke(myDefinition);
        }

        /// <summary>
        /// The gauge's web images are rebuilt for the new gauge, then the handler resends them.
        /// </summary>
        private void cbGauges_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) or the constructor's own assignment stops here.
            if (loading || !(cbGauges.SelectedItem is FlightSimGauge gauge)) return;
            myDefinition.gaugeName = gauge.File;
            // The handler hook runs before SetCurrentGauge, which fetches the gauge's pictures
            // from the image manager. With no web window open, only the saved name changes.
            OnPrepareGauge?.Invoke(gauge);
            if (myDefinition.myWebFip != null)
            {
                myDefinition.myWebFip.SetCurrentGauge(gauge);
                OnGaugeChange?.Invoke(myDefinition.myWebFip.gaugeId);
            }
        }

        private void bUp_Click(object sender, RoutedEventArgs e)
        {
            // Invoking the event runs its handlers before returning, so the label read afterwards
            // shows whatever position they set.
            OnMoveFullUp?.Invoke(myDefinition);
            UpdateLabels();
        }

        private void bLeft_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullLeft?.Invoke(myDefinition);
            UpdateLabels();
        }

        private void bDown_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullDown?.Invoke(myDefinition);
            UpdateLabels();
        }

        private void bRight_Click(object sender, RoutedEventArgs e)
        {
            OnMoveFullRight?.Invoke(myDefinition);
            UpdateLabels();
        }
    }
}
