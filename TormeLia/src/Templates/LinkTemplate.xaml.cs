using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.Templates
{
    /// <summary>
    /// Chooses the templates linked to a configuration (AircraftConfiguration.linkedTemplates).
    /// A template that already links back to the configuration cannot be linked, since the
    /// merged views would never finish building.
    /// </summary>
    public partial class LinkTemplate : Window
    {
        private AircraftConfiguration config;

        public LinkTemplate(AircraftConfiguration config)
        {
            InitializeComponent();
            this.config = config;
            Definitions profile = Definitions.Instance;
            List<string> names = new List<string>();
            foreach (AircraftConfiguration templ in profile.configDb.templates)
            {
                if (!templ.aircraftId.Equals(config.aircraftId))
                {
                    names.Add(templ.aircraftId);
                }
            }
            names.Sort();
            foreach (string name in names)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = name;
                ci.IsChecked = config.linkedTemplates != null && config.linkedTemplates.Contains(name);
                // A template that reaches this configuration through its own links would close a
                // loop.
                ci.IsEnabled = !CheckIfLinkedRecursive(profile.GetTemplate(name), config.aircraftId, profile);
                lbTemplates.Items.Add(ci);
            }
        }

        /// <summary>
        /// True when config links templateId, directly or through the templates it links.
        /// </summary>
        public static bool CheckIfLinkedRecursive(AircraftConfiguration config, string templateId, Definitions profile)
        {
            return CheckIfLinkedRecursive(config, templateId, profile, new HashSet<string>());
        }

        private static bool CheckIfLinkedRecursive(AircraftConfiguration config, string templateId, Definitions profile, HashSet<string> visited)
        {
            if (config == null || config.linkedTemplates == null || !visited.Add(config.aircraftId))
            {
                return false;
            }
            foreach (string linked in config.linkedTemplates)
            {
                if (linked.Equals(templateId))
                {
                    return true;
                }
                if (CheckIfLinkedRecursive(profile.GetTemplate(linked), templateId, profile, visited))
                {
                    return true;
                }
            }
            return false;
        }

        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            List<string> linked = new List<string>();
            foreach (CheckableItem ci in lbTemplates.Items)
            {
                if (ci.IsChecked)
                {
                    linked.Add(ci.Value);
                }
            }
            config.linkedTemplates = linked;
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
