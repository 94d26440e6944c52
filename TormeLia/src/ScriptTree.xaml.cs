/*
 * Window listing the script-type events from the shared flight-sim event list, grouped under their
 * group labels. A case-insensitive text filter can narrow the list. PopulateTreeView rebuilds the
 * whole tree whenever the filter changes and reloads the filter dropdown from the history kept in
 * Definitions. Double-clicking an event raises OnItemSelected with its group, name and
 * description, then closes the window. Right-clicking copies the event name to the clipboard.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia
{
    /// <summary>
    /// Interactionslogik für ScriptTree.xaml
    /// </summary>
    public partial class ScriptTree : Window
    {
        public delegate void ItemSelected(EventTreeSelection _args);

        /// <summary>
        /// Raised from the double-click handler just before the window closes; it may have no
        /// subscribers.
        /// </summary>
        public event ItemSelected OnItemSelected;

        /// <summary>
        /// Null means every script event is shown.
        /// </summary>
        private string filter;

        public ScriptTree()
        {
            InitializeComponent();

            this.Loaded += ScriptTree_Loaded;
            this.Closing += ScriptTree_Closing;
            filter = null;

            // The filter is cleared first, so the first fill shows every script event.
            PopulateTreeView();
        }

        private void ScriptTree_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void ScriptTree_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the filter box lets the user start typing a filter at once.
            tbFilter.Focus();
        }

        private void PopulateTreeView()
        {
            tvEvents.Items.Clear();

            foreach (SimConnectDefinitions.FlightSimEventGroup group in SimConnectDefinitions.FlightSimEventList.Instance.groupedEvents)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = group.Label;
                foreach (SimConnectDefinitions.FlightSimEvent evt in group.events)
                {
                    // Events of any other type are skipped entirely.
                    if (evt.type == SimConnectDefinitions.FS_EVENT_TYPE.SCRIPT)
                    {
                        TreeViewItem subItem = new TreeViewItem();
                        // The "name: description" format matters: both mouse handlers split the
                        // header at the first ':', so they must stay in step with this.
                        subItem.Header = evt.SimulatorEventName + ": " + evt.Description;

                        // The filter is matched against the combined header, so it finds text in
                        // both names and descriptions.
                        if (filter == null || subItem.Header.ToString().ToLower().Contains(filter.ToLower()))
                        {
                            item.Items.Add(subItem);
                        }
                    }
                }
                // Groups with no matching event are left out.
                if(item.Items.Count > 0)
                {
                    tvEvents.Items.Add(item);
                }
            }
            tvEvents.Items.SortDescriptions.Clear();
            // Sorting by Header applies to the top-level group items; events inside a group keep
            // list order.
            tvEvents.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            tvEvents.Items.Refresh();

            // The dropdown is refilled from the saved filter history for this tree.
            tbFilter.Items.Clear();
            foreach (string str in Definitions.Instance.GetFilterList(FILTER_SOURCE.EVENTTREE))
            {
                tbFilter.Items.Add(str);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                // The handler acts only when called for an unselected item, then searches that
                // item's direct children for the selected event. In practice this means the group,
                // not the event itself.
                if (!((TreeViewItem)sender).IsSelected)
                {
                    foreach (TreeViewItem sender_item in ((TreeViewItem)sender).Items)
                    {
                        if (sender_item.IsSelected)
                        {
                            if (sender_item.Parent != null && sender_item.Parent is TreeViewItem)
                            {
                                string suite = ((TreeViewItem)sender_item.Parent).Header.ToString();
                                // Example: "ABC: does X" gives evt "ABC" and desc ": does X"; desc
                                // keeps the colon and the space.
                                string evt = sender_item.Header.ToString().Substring(0, sender_item.Header.ToString().IndexOf(":"));
                                string desc = sender_item.Header.ToString().Substring(sender_item.Header.ToString().IndexOf(":"));
                                // The constructor takes the group, then the description, then the
                                // event name.
                                EventTreeSelection selection = new EventTreeSelection(suite, desc, evt);
                                if (OnItemSelected != null)
                                {
                                    OnItemSelected(selection);
                                }
                                this.Close();
                            }
                        }
                    }
                }
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            // Non-empty text becomes the filter and is saved to the history; empty text clears the
            // filter.
            if(tbFilter.Text != null && tbFilter.Text.Length > 0)
            {
                filter = tbFilter.Text;
                Definitions.Instance.AddFilterString(FILTER_SOURCE.EVENTTREE, filter);
            }
            else
            {
                filter = null;
            }  
            PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e)
        {
            filter = null;
            PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem Item in tvEvents.Items)
            {
                CollapseTreeviewItems(Item);
            }
        }

        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;

            foreach (TreeViewItem item in Item.Items)
            {
                item.IsExpanded = false;
                if (item.HasItems)
                {
                    // Recursing collapses items at any depth, not just the group level.
                    CollapseTreeviewItems(item);
                }
            }

        }

        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem)
                {
                    if (!((TreeViewItem)sender).IsSelected)
                    {
                        foreach (TreeViewItem sender_item in ((TreeViewItem)sender).Items)
                        {
                            if (sender_item.IsSelected)
                            {
                                if (sender_item.Parent != null && sender_item.Parent is TreeViewItem)
                                {
                                    // The copied text is the part before the first ':' with every
                                    // ')' removed, so "X)Y: desc" copies "XY". Any exception, such
                                    // as a clipboard failure, is swallowed by the outer catch.
                                    string copytext = sender_item.Header.ToString().Substring(0, sender_item.Header.ToString().IndexOf(":")).Replace(")", "");
                                    int endpos = copytext.IndexOf(":");
                                    if (endpos > 0)
                                    {
                                        copytext = copytext.Substring(endpos + 1);
                                    }
                                    Clipboard.SetText(copytext);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void tbFilter_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter reuses the filter button's handler, which reads neither of its arguments,
                // so passing nulls is harmless.
                BFilter_Click(null, null);
            }
        }


    }
}
