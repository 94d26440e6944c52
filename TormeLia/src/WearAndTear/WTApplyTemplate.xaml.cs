/*
 * Shows a tree of stored wear-and-tear templates, taken from Definitions.Instance, and copies the
 * systems the user checks into the config passed to the constructor. Each template is a top-level
 * node with no Tag, and each of its systems is a child node whose Tag holds the WTSystem. On
 * Apply, every checked child is cloned into the config and the window closes. The preview key
 * handlers keep the shiftOn flag, which lets a shift-click on a template check a whole run of
 * templates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace TormeLia.WearAndTear {
    public partial class WTApplyTemplate : Window {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// True only while the left Shift key is held over the tree; the right Shift key is not
        /// tracked.
        /// </summary>
        private bool shiftOn;
        private WTConfig currentConfig;

        public WTApplyTemplate(WTConfig currentConfig) {
            InitializeComponent();
            this.currentConfig = currentConfig;
            // The tree is filled once the window has loaded.
            Loaded += ScriptExporter_Loaded;
        }

        private void ScriptExporter_Loaded(object sender, RoutedEventArgs e) {
            List<CheckableItem> items = new List<CheckableItem>();
            foreach (WTConfig template in profile.wtTemplatesDB.templates) {
                CheckableItem item = new CheckableItem();
                item.Value = template.description;
                // Only template nodes get a Children list, and they have no Tag. This lets the
                // other handlers tell templates from systems.
                item.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
                items.Add(item);
                foreach (WTSystem system in template.systems) {
                    CheckableItem cheki = new CheckableItem();
                    cheki.Value = system.description;
                    cheki.Tag = system;
                    item.Children.Add(cheki);
                }
            }
            tvItems.ItemsSource = items;
        }

        private void bApply_Click(object sender, RoutedEventArgs e) {
            foreach (CheckableItem item in tvItems.ItemsSource) {
                if (item.Children != null) {
                    foreach (CheckableItem cheki in item.Children) {
                        if (cheki.IsChecked && cheki.Tag != null) {
                            if (currentConfig.systems == null)
                                currentConfig.systems = new List<WTSystem>();
                            // The system is cloned so the config does not share the template's
                            // object. A missing systems list is created first so AddSystem has a
                            // list to work on.
                            currentConfig.AddSystem(((WTSystem)cheki.Tag).clone());
                        }
                    }
                }
            }
            Close();
        }

        private void Tmb_Closed(object sender, EventArgs e) {
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void tvItems_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift)
                shiftOn = true;
        }

        private void tvItems_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.LeftShift)
                shiftOn = false;
        }

        private void OnItemMouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) {
                // Template nodes are not the only items in the tree. Shift-clicking a child system
                // node just checks it, because the Tag test below skips the range logic.
                CheckableItem clickedItem = (CheckableItem)((TreeViewItem)sender).Header;
                if (!clickedItem.IsChecked && shiftOn) {
                    clickedItem.IsChecked = true;
                    if (clickedItem.Tag == null) {
                        bool checkItem = false;
                        // Walks the top-level templates in order from the first checked one down
                        // to the clicked one and checks each of them. For example, with A, B, C
                        // and D where only B is checked, shift-clicking D checks B and C, and the
                        // return stops the loop at D, which is already checked. If nothing above
                        // it is checked, only the clicked template is checked.
                        foreach (CheckableItem item in tvItems.Items) {
                            if (item.IsChecked)
                                checkItem = true;
                            if (item == clickedItem)
                                return;
                            if (checkItem)
                                item.IsChecked = true;
                        }
                    }
                }
            }
        }

        private void cbCheckAll_Click(object sender, RoutedEventArgs e) {
            // Only the top-level template items are set here.
            foreach (CheckableItem item in tvItems.Items)
                item.IsChecked = cbCheckAll.IsChecked.Value;
        }
    }
}
