/*
 * A window that lists plugin executables with one checkbox each, where checked means enabled. On
 * load it scans profile.pluginsPath and its immediate subfolders for .exe files. Only the close
 * button writes the checkbox states back into profile.DisabledPlugins.
 */
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace TormeLia.Plugins
{
    public partial class PluginConfig : Window
    {
        /// <summary>
        /// Backs the tree view; PopulateTreeView refills it, and cbCheckAll_Click changes its
        /// items.
        /// </summary>
        private readonly List<CheckableItem> treeContent = new();
        Definitions profile = Definitions.Instance;

        public PluginConfig()
        {
            InitializeComponent();

            Loaded += AddonPortConfigs_Loaded;
            Closing += AddonPortConfigs_Closing;
        }

        private void AddonPortConfigs_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void AddonPortConfigs_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateTreeView();
        }

        private void PopulateTreeView()
        {
            treeContent.Clear();

            // A missing plugins folder leaves the list empty instead of failing.
            DirectoryInfo pluginRootDir = new(profile.pluginsPath);
            List<string> plugins = new();
            if (pluginRootDir.Exists)
            {
                foreach (var exeFile in pluginRootDir.GetFiles("*.exe"))
                {
                    // Names are de-duplicated by file name only. The root is scanned first, then
                    // subfolders in the order GetDirectories returns them. A later exe with a
                    // listed name is not shown again and shares that entry's enabled state.
                    if (!plugins.Contains(exeFile.Name))
                    {
                        plugins.Add(exeFile.Name);
                        AddElementToTree(exeFile.Name, profile.DisabledPlugins.Contains(exeFile.Name));
                    }
                }
                foreach (var dir in pluginRootDir.GetDirectories())
                {
                    foreach (var exeFile in dir.GetFiles("*.exe"))
                    {
                        if (!plugins.Contains(exeFile.Name))
                        {
                            plugins.Add(exeFile.Name);
                            AddElementToTree(exeFile.Name, profile.DisabledPlugins.Contains(exeFile.Name));
                        }
                    }
                }
            }
            tvItems.ItemsSource = treeContent;
        }
        private void AddElementToTree(string fileName, bool disabled)
        {
            CheckableItem item = new();
            item.Value = fileName;
            // An unchecked item means the plugin is disabled; IsEnabled and Foreground are set the
            // same for every item.
            item.IsChecked = !disabled;
            item.IsEnabled = true;
            item.Foreground = Brushes.Black;
            treeContent.Add(item);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            // Syncs each listed item: a checked item is removed from the disabled list, and an
            // unchecked one is added once. Entries for plugins that are no longer found stay
            // untouched.
            foreach (CheckableItem item in tvItems.Items)
            {
                if (item.IsChecked)
                {
                    if (profile.DisabledPlugins.Contains(item.Value))
                    {
                        profile.DisabledPlugins.Remove(item.Value);
                    }
                }
                else
                {
                    if (!profile.DisabledPlugins.Contains(item.Value))
                    {
                        profile.DisabledPlugins.Add(item.Value);
                    }
                }
            }
            Close();
        }

        private void cbCheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckableItem item in treeContent)
            {
                // Only the in-memory items change here; nothing reaches profile.DisabledPlugins
                // until the close button is pressed.
                item.IsChecked = cbCheckAll.IsChecked.Value;
            }
        }
    }
}
