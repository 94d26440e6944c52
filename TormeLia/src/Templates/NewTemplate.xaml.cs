/*
 * Checks the trimmed name against the existing templates and adds config.CloneTo(name) to the
 * profile's template list. It then sets configChanged so the profile is marked as modified. On an
 * empty or already used name the dialog stays open.
 */
using System;
using System.Windows;

namespace TormeLia.Templates
{
    /// <summary>
    /// Saves a copy of a configuration as a new template under the name typed in.
    /// </summary>
    public partial class NewTemplate : Window
    {
        private AircraftConfiguration config;

        public NewTemplate(AircraftConfiguration config)
        {
            InitializeComponent();
            this.config = config;
            // The box is prefilled with the configuration's own id as a proposed name.
            tbName.Text = config.aircraftId;
            tbName.Focus();
        }

        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            Definitions profile = Definitions.Instance;
            // A duplicate name is refused with a timed message instead of replacing the existing
            // template.
            if (profile.GetTemplate(name) != null)
            {
                TimedMessageBox.ShowDialog(this, "Template <" + name + "> already exists.", 3.0);
                return;
            }
            profile.configDb.templates.Add(config.CloneTo(name));
            profile.configChanged = true;
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
