using System.Windows;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Shows the FIP gauges of the profile's gauge configuration, the list FIPHandler pages
    /// through.
    /// </summary>
    public partial class SaitekFipManagement : Window
    {
        private Definitions profile = Definitions.Instance;

        public SaitekFipManagement()
        {
            InitializeComponent();

            if (profile.saitekGauges != null && profile.saitekGauges.config != null && profile.saitekGauges.config.GaugeList != null)
            {
                foreach (FlightSimGauge fsg in profile.saitekGauges.config.GaugeList)
                {
                    lbGauges.Items.Add(fsg);
                }
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
