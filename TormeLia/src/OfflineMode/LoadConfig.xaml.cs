/*
 * Lists the aircraft ids of all stored configurations in sorted order and, on Load, passes the
 * selected id to whoever subscribed to OnLoadAcConfig.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.OfflineMode
{
    /// <summary>
    /// Picks the aircraft configuration to work with when no simulator is connected; the
    /// OnLoadAcConfig handler loads it.
    /// </summary>
    public partial class LoadConfig : Window
    {
        public delegate void LoadAcConfigDelegate(string configName);
        public event LoadAcConfigDelegate OnLoadAcConfig;

        public LoadConfig()
        {
            InitializeComponent();
            List<string> names = new List<string>();
            // Each configuration adds its id, so two configurations with the same id show up
            // twice.
            foreach (AircraftConfiguration cfg in Definitions.Instance.configDb.acConfigs)
            {
                names.Add(cfg.aircraftId);
            }
            names.Sort();
            foreach (string name in names)
            {
                lbConfigs.Items.Add(name);
            }
        }

        private void BLoad_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the button does nothing and the window stays open.
            if (lbConfigs.SelectedItem == null)
            {
                return;
            }
            string configName = (string)lbConfigs.SelectedItem;
            // The window closes before the handler runs, so the handler works with the window
            // already gone.
            Close();
            OnLoadAcConfig?.Invoke(configName);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
