using System;
using System.Collections.Generic;
using System.Windows;
using TormeLia.SaitekPanels.XmlConfiguration;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// The FIP pages (the profile's saitekGauges list, SaitekGauges.xml) that FIPHandler pages
    /// through: pages are added from the gauges there are (the shipped set and the user's gauges)
    /// and removed; Save writes the list, which the FIP handler shows on its next start.
    /// </summary>
    public partial class SaitekFipManagement : Window
    {
        private Definitions profile = Definitions.Instance;

        public SaitekFipManagement()
        {
            InitializeComponent();

            foreach (GaugesDefinitionFile list in new GaugesDefinitionFile[] { profile.melbetraGauges, profile.userGauges })
            {
                if (list != null && list.config != null && list.config.GaugeList != null)
                {
                    foreach (FlightSimGauge fsg in list.config.GaugeList)
                    {
                        if (fsg.gaugeDef != null)
                            lbAllGauges.Items.Add(fsg);
                    }
                }
            }
            if (profile.saitekGauges.config.GaugeList != null)
            {
                foreach (FlightSimGauge fsg in profile.saitekGauges.config.GaugeList)
                {
                    lbGauges.Items.Add(fsg);
                }
            }
        }

        private void bAdd_Click(object sender, RoutedEventArgs e)
        {
            if (lbAllGauges.SelectedItem is FlightSimGauge fsg)
            {
                // shipped gauges lie in the same folder as the page list, so their relative path holds
                lbGauges.Items.Add(new FlightSimGauge() { RootFolder = fsg.RootFolder, File = fsg.File, buttons = fsg.buttons, gaugeDef = fsg.gaugeDef });
            }
        }

        private void bRemove_Click(object sender, RoutedEventArgs e)
        {
            if (lbGauges.SelectedItem != null)
                lbGauges.Items.Remove(lbGauges.SelectedItem);
        }

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            List<FlightSimGauge> pages = new List<FlightSimGauge>();
            foreach (FlightSimGauge fsg in lbGauges.Items)
                pages.Add(fsg);
            profile.saitekGauges.config.GaugeList = pages;
            try
            {
                profile.WriteSaitekGauges();
            }
            catch (Exception ex)
            {
                TimedMessageBox.Show(this, "Error saving the FIP pages: " + ex.Message, 3);
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
