/*
 * Dialog for global settings held in the Definitions singleton: the SimConnect refresh rate, the
 * fixed-shift radio option, and one SaitekConfigControl per hardware configuration, each given the
 * aircraft configuration passed in. The refresh rate is edited on a local copy that only the close
 * button writes back, while the checkbox changes the shared profile at once.
 */
using TormeLia.SimConnectDefinitions;using System.Windows;
using System.Windows.Controls;using System.Xml.Serialization;
using System;
using System.Windows.Input;



using System.Security.Cryptography;


namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Interaction logic for ManageConfigurations.xaml
    /// </summary>
    public partial class ManageConfigurations : Window
    {
        private Definitions profile = Definitions.Instance;
        private int localRefreshHz;

        

        public ManageConfigurations(AircraftConfiguration acConfig)
        {

            InitializeComponent();

            localRefreshHz = profile.SimConnectRefreshRateHz;
            tbRefresh.Text = profile.SimConnectRefreshRateHz + "";

            cbFixShift.IsChecked = profile.SaitekRadioFixedShift;

            devicesPanel.Children.Clear();

            // Sorts the shared list in place, so the new order stays in Definitions.Instance after
            // the dialog closes.
            profile.SaitekConfigurations.Sort();
            foreach(SaitekHardwareConfiguration hConfig in profile.SaitekConfigurations)
            {
                SaitekConfigControl sconfigc = new SaitekConfigControl(hConfig, acConfig);
                devicesPanel.Children.Add(sconfigc);
            }
        }
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            profile.SimConnectRefreshRateHz = localRefreshHz;
            this.Close();
        }

        private void TbRefresh_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch moves the rate by one, kept within 1 to 25 Hz; at 25 an upward
            // scroll leaves it at 25.
            if (e.Delta > 0 && localRefreshHz < 25)
            {
                localRefreshHz++;
            }
            if (e.Delta < 0 && localRefreshHz > 1)
            {
                localRefreshHz--;
            }
            tbRefresh.Text = localRefreshHz + "";
        }

        private void cbFixShift_Click(object sender, RoutedEventArgs e)
        {
            profile.SaitekRadioFixedShift = !profile.SaitekRadioFixedShift;
        }
    }
}
