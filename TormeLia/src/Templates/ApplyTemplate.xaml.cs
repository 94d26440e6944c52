using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.Templates
{
    /// <summary>
    /// Picks a template to apply to a configuration. The handler of OnApplyAcTemplate does the
    /// work: it replaces the configuration with the template (overwrite) or merges it.
    /// </summary>
    public partial class ApplyTemplate : Window
    {
        public delegate void ApplyAcTemplateDelegate(ApplyTemplateCommObj trns);
        public event ApplyAcTemplateDelegate OnApplyAcTemplate;

        private AircraftConfiguration config;

        /// <param name="config">The configuration the template is applied to; it is not offered
        /// as a template itself.</param>
        /// <param name="allowOverwrite">Whether the caller can replace the configuration; if not,
        /// the template is always merged.</param>
        public ApplyTemplate(AircraftConfiguration config, bool allowOverwrite)
        {
            InitializeComponent();
            this.config = config;
            cbOverwrite.IsEnabled = allowOverwrite;
            List<string> names = new List<string>();
            foreach (AircraftConfiguration templ in Definitions.Instance.configDb.templates)
            {
                if (config == null || !templ.aircraftId.Equals(config.aircraftId))
                {
                    names.Add(templ.aircraftId);
                }
            }
            names.Sort();
            foreach (string name in names)
            {
                lbTemplates.Items.Add(name);
            }
            this.Loaded += ApplyTemplate_Loaded;
            this.Closing += ApplyTemplate_Closing;
        }

        /// <summary>
        /// The window opens where it was last closed, as the other dialogs do; without a usable
        /// saved location it centres on its owner.
        /// </summary>
        private void ApplyTemplate_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = Properties.Settings.Default.ApplyTemplateWindowLocationLeft;
                this.Top = Properties.Settings.Default.ApplyTemplateWindowLocationTop;
            }
            catch
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void ApplyTemplate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Properties.Settings.Default.ApplyTemplateWindowLocationLeft = this.Left;
                Properties.Settings.Default.ApplyTemplateWindowLocationTop = this.Top;
                Properties.Settings.Default.Save();
            }
            catch { }
        }

        private void BApply_Click(object sender, RoutedEventArgs e)
        {
            if (lbTemplates.SelectedItem == null)
            {
                return;
            }
            ApplyTemplateCommObj trns = new ApplyTemplateCommObj((string)lbTemplates.SelectedItem, cbOverwrite.IsEnabled && cbOverwrite.IsChecked == true);
            Close();
            OnApplyAcTemplate?.Invoke(trns);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
