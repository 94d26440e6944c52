/*
 * Fills a drop-down with "(none)" followed by every BVar mapping profile sorted by name,
 * preselects the one whose guid the current aircraft configuration holds, and on save writes the
 * chosen guid back into that configuration. When no aircraft configuration is loaded, the list and
 * the save button are disabled, so the window only shows the profiles.
 */
using System;
using System.Windows;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// Chooses which BVar mapping profile the current aircraft uses
    /// (AircraftConfiguration.bVarProfileGuid); the script handler activates that profile's
    /// mappings when the aircraft is loaded and deactivates the others.
    /// </summary>
    public partial class ManageMappings : Window
    {
        /// <summary>
        /// A plain string item, so it fails the cast to BVarMappingProfile in BSave_Click and saves
        /// as Guid.Empty.
        /// </summary>
        private const string NoProfile = "(none)";
        private AircraftConfiguration config;

        public ManageMappings()
        {
            InitializeComponent();
            config = MainWindow.Instance.currentConfig;
            cmbProfiles.Items.Add(NoProfile);
            cmbProfiles.SelectedIndex = 0;
            // Sorts the shared database list in place by name, case-insensitively, through
            // BVarMappingProfile.CompareTo.
            Definitions.Instance.bvarMappingsDB.mappingProfiles.Sort();
            foreach (BVarMappingProfile prof in Definitions.Instance.bvarMappingsDB.mappingProfiles)
            {
                cmbProfiles.Items.Add(prof);
                // A guid that matches no profile, such as Guid.Empty or a removed profile, leaves
                // "(none)" selected.
                if (config != null && prof.guid.Equals(config.bVarProfileGuid))
                {
                    cmbProfiles.SelectedItem = prof;
                }
            }
            if (config == null)
            {
                cmbProfiles.IsEnabled = false;
                bSave.IsEnabled = false;
            }
            else
            {
                lbAircraft.Content = config.aircraftId;
            }
        }

        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            BVarMappingProfile prof = cmbProfiles.SelectedItem as BVarMappingProfile;
            config.bVarProfileGuid = prof != null ? prof.guid : Guid.Empty;
            // Marks the profile as changed so the new guid gets saved.
            Definitions.Instance.configChanged = true;
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
