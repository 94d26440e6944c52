/*
 * Shows the aircraft configurations of the configuration database in a two-level tree and lets the
 * user filter, edit, clone or delete them. PopulateTreeView groups configurations under the last
 * folder name of their air file path, or of their aircraft id when that path is missing. It sorts
 * groups and entries by their text. Each entry carries its configuration in Tag, which the edit,
 * clone and delete handlers read back. Each change to the filter or the database is followed by a
 * full rebuild of the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.Database
{
    /// <summary>
    /// Interaktionslogik für ConfigManager.xaml
    /// </summary>
    public partial class ConfigManager : Window
    {
        private Definitions defi = Definitions.Instance;
        /// <summary>
        /// Null means no filtering; BFilter_Click sets it and BClearFilter_Click clears it.
        /// </summary>
        private string filter = null;

        public ConfigManager()
        {
            InitializeComponent();
            Topmost = Definitions.Instance.BringToFront;
            PopulateTreeView();
        }

        private void PopulateTreeView()
        {
            tvProfiles.Items.Clear();
            Dictionary<string, List<TvHelper>> dictionary = new Dictionary<string, List<TvHelper>>();
            foreach (AircraftConfiguration config in defi.configDb.acConfigs)
            {
                // A configuration is hidden only when both ids are present and neither contains
                // the filter, ignoring case; if either id is null, the configuration stays listed.
                if (filter != null && config.aircraftId != null && !config.aircraftId.ToLower().Contains(filter.ToLower())
                    && config.airFileId != null && !config.airFileId.ToLower().Contains(filter.ToLower()))
                {
                    continue;
                }
                // Example with backslash separators: airFileId "A\B\C\c.air" first loses its file
                // name to become "A\B\C", then keeps only its last segment, so the group key is
                // "C". An aircraftId with no separator is used whole.
                string key = config.airFileId;
                if (key != null)
                {
                    int n = key.LastIndexOf(Path.DirectorySeparatorChar);
                    // The n > 0 test leaves a path whose only separator is at position 0 untouched
                    // here; the second trim below still removes that leading separator.
                    if (n > 0)
                        key = key.Substring(0, n);
                }
                else
                {
                    key = config.aircraftId;
                }
                int i = key.LastIndexOf(Path.DirectorySeparatorChar);
                if (i >= 0)
                {
                    key = key.Substring(i + 1);
                }
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, new List<TvHelper>());
                }
                string tvtext = config.aircraftId;
                if (config.loadFromMaster)
                    tvtext += " [CLONE]";
                if (config.airFileId == null)
                    tvtext += " [!no reference!]";
                dictionary[key].Add(new TvHelper(tvtext, config));
            }
            // Group keys and each group's entries are sorted so the tree order does not depend on
            // database order; entries compare by header text through TvHelper.
            List<string> keys = new List<string>();
            keys.AddRange(dictionary.Keys);
            keys.Sort();
            foreach (string key in keys)
            {
                TreeViewItem treeViewItem = new TreeViewItem();
                treeViewItem.Header = key;
                dictionary[key].Sort();
                TreeViewItem childItem;
                foreach (TvHelper hlp in dictionary[key])
                {
                    childItem = new TreeViewItem();
                    childItem.Header = hlp.header;
                    childItem.Tag = hlp.cfg;
                    // Only entries get the double-click handler, because group headers carry no
                    // Tag.
                    childItem.MouseDoubleClick += new MouseButtonEventHandler(AcItem_MouseDoubleClick);
                    treeViewItem.Items.Add(childItem);
                }
                tvProfiles.Items.Add(treeViewItem);
            }            
        }

        /// <summary>
        /// ConfigurationEditor works on its own copies and writes them back into the configuration
        /// only when its Save is used.
        /// </summary>
        private void AcItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem t = (TreeViewItem)sender;
            if (t.Tag != null && t.Tag is AircraftConfiguration)
            {
                // edit aircraft configuration
                ConfigurationEditor ce = new ConfigurationEditor((AircraftConfiguration)t.Tag);
                ce.Owner = this;
                ce.ShowDialog();
            }
        }
        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Turns a configuration with an air file reference into a clone. The flag is set before
        /// GetConfigByAirfileId is asked; if that returns null, the flag is reset and nothing else
        /// changes. Otherwise Clear is called on the configuration and the database is marked as
        /// changed. A group header, a configuration without a reference, or one already cloned is
        /// ignored.
        /// </summary>
        private void bClone_Click(object sender, RoutedEventArgs e)
        {
            if (tvProfiles.SelectedItem != null)
            {
                TreeViewItem tvItem = (TreeViewItem)tvProfiles.SelectedItem;
                if(tvItem.Tag != null)
                {
                    AircraftConfiguration cfg = (AircraftConfiguration)tvItem.Tag;
                    if (cfg.airFileId != null)
                    {
                        if (!cfg.loadFromMaster)
                        {
                            cfg.loadFromMaster = true;
                            if (defi.GetConfigByAirfileId(cfg.airFileId) == null)
                            {
                                cfg.loadFromMaster = false;
                                return;
                            }
                            cfg.Clear();
                            defi.configChanged = true;
                            // repopulate the tree
                            PopulateTreeView();
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// A selected entry removes just its configuration; a selected group header, which has no
        /// Tag, removes every configuration listed under it.
        /// </summary>
        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            if (tvProfiles.SelectedItem != null)
            {
                TreeViewItem tvItem = (TreeViewItem)tvProfiles.SelectedItem;
                // delete  configuration or all sub configs
                if (tvItem.Tag != null)
                {
                    AircraftConfiguration cfg = (AircraftConfiguration)tvItem.Tag;
                    defi.configDb.acConfigs.Remove(cfg);
                    // repopulate the tree
                    PopulateTreeView();
                    return;
                }
                foreach (TreeViewItem ti in tvItem.Items)
                {
                    if (ti.Tag != null)
                    {
                        AircraftConfiguration cfg = (AircraftConfiguration)ti.Tag;
                        defi.configDb.acConfigs.Remove(cfg);
                    }
                }
                // repopulate the tree
                PopulateTreeView();
            }
        }

        private void bEdit_Click(object sender, RoutedEventArgs e)
        {
            if (tvProfiles.SelectedItem != null)
            {
                TreeViewItem tvItem = (TreeViewItem)tvProfiles.SelectedItem;
                if (tvItem.Tag != null && tvItem.Tag is AircraftConfiguration)
                {
                    // edit aircraft configuration
                    ConfigurationEditor ce = new ConfigurationEditor((AircraftConfiguration)tvItem.Tag);
                    ce.Owner = this;
                    ce.ShowDialog();
                }
            }
        }

        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Passing null arguments works because BFilter_Click does not use them.
                BFilter_Click(null, null);
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            // Empty text clears the filter, so pressing Return in an empty box shows every
            // configuration.
            if (tbFilter.Text != null && tbFilter.Text.Length > 0)
                filter = tbFilter.Text;
            else
                filter = null;
            PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e)
        {
            filter = null;
            PopulateTreeView();
        }
    }

    /// <summary>
    /// Orders and compares tree entries by header text only, so two configurations with identical
    /// headers compare equal; the configuration itself plays no part.
    /// </summary>
    class TvHelper : IEquatable<TvHelper>, IComparable<TvHelper>
    {
        public string header;
        public AircraftConfiguration cfg;
        public TvHelper(string head, AircraftConfiguration acfg)
        {
            header = head;
            cfg = acfg;
        }

        public int CompareTo(TvHelper other)
        {
            return header.CompareTo(other.header);
        }

        public bool Equals(TvHelper other)
        {
            return header.Equals(other.header);
        }
    }
}
