/*
 * Lists every aircraft configuration that has a wear-and-tear configuration, by aircraft id. On
 * double-click or the select button, it raises OnSelect with a clone of the chosen aircraft's
 * wear-and-tear configuration and closes. The subscriber can then change that clone without
 * touching the stored aircraft configuration.
 */
namespace TormeLia.WearAndTear {
    using System;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using TormeLia;
    using System.Windows.Input;


    /// <summary>
    /// Interaction logic for WTSelectConfig.xaml
    /// </summary>
    public partial class WTSelectConfig : Window {

        private Definitions profile = Definitions.Instance;


        public WTSelectConfig() {
            InitializeComponent();
            PopulateListBox();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void PopulateListBox() {
            this.lbTemplates.Items.Clear();

            // Only aircraft ids are listed, so selection later finds the configuration again by
            // comparing ids.
            foreach (AircraftConfiguration c in profile.configDb.acConfigs) {
                if (c.wearTearConfig != null) {
                    this.lbTemplates.Items.Add(c.aircraftId);
                }
            }
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }


            // The loop does not stop at the first match; every configuration whose id equals the
            // selected string is passed to OnSelect.
            foreach (AircraftConfiguration a in profile.configDb.acConfigs) {
                if (a.aircraftId.Equals(this.lbTemplates.SelectedItem)) {
                    if (OnSelect != null) {
                        OnSelect(a.wearTearConfig.clone());
                    }
                    this.Close();
                }
            }
        }

        private void Select_Click(object sender, RoutedEventArgs e) {
            if (this.lbTemplates.SelectedItem == null) {
                return;
            }


            foreach (AircraftConfiguration a in profile.configDb.acConfigs) {
                if (a.aircraftId.Equals(this.lbTemplates.SelectedItem)) {
                    if (OnSelect != null) {
                        OnSelect(a.wearTearConfig.clone());
                    }
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Receives the cloned configuration picked by the user.
        /// </summary>
        public delegate void ConfigSelected(WTConfig _args);

        public event ConfigSelected OnSelect;


    }
}
