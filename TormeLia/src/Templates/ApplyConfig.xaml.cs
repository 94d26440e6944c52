/*
 * Lists the ids of all stored aircraft configurations except the current aircraft's, sorted. The
 * chosen id is raised through OnApplyAcConfig once the window has closed. The actual copying is
 * left entirely to the handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.Templates
{
    /// <summary>
    /// Picks another aircraft's configuration; the OnApplyAcConfig handler copies it over the
    /// current one.
    /// </summary>
    public partial class ApplyConfig : Window
    {
        public delegate void ApplyAcConfigDelegate(string configName);
        public event ApplyAcConfigDelegate OnApplyAcConfig;

        public ApplyConfig(string aircraftId)
        {
            InitializeComponent();
            List<string> names = new List<string>();
            foreach (AircraftConfiguration cfg in Definitions.Instance.configDb.acConfigs)
            {
                // Equals is case-sensitive, so only an exact id match is left out. The configName
                // passed to the event is therefore the other configuration's aircraftId.
                if (!cfg.aircraftId.Equals(aircraftId))
                {
                    names.Add(cfg.aircraftId);
                }
            }
            names.Sort();
            foreach (string name in names)
            {
                lbConfigs.Items.Add(name);
            }
        }

        private void BApply_Click(object sender, RoutedEventArgs e)
        {
            if (lbConfigs.SelectedItem == null)
            {
                return;
            }
            string configName = (string)lbConfigs.SelectedItem;
            // Close runs before the handler is invoked, so the handler works with this dialog
            // already gone.
            Close();
            OnApplyAcConfig?.Invoke(configName);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
