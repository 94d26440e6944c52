/*
 * Shows grouped simulator events as a two-level tree of group labels and their events, and lets
 * the user narrow it with a case-insensitive substring filter. The tree is rebuilt from the same
 * group list at construction and after every filter change. Each rebuild also refills the filter
 * box from the stored filter history for this window's filter source. Double-clicking an event
 * raises OnItemSelected with the group label and event name, then closes the window.
 * Right-clicking an event copies its name to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for RpnOpsTree.xaml
    /// </summary>
    public partial class RpnOpsTree : Window
    {
        private string filter;
        /// <summary>
        /// When set, the next rebuild selects the tree item whose event Equals this one and then
        /// clears the field, so later rebuilds do not select it again.
        /// </summary>
        private FlightSimEvent selectedEvent;  // if this is set we will select this event in the tree.
        // The operator list, or another list shown the same way (AaoCmdTree), with its own filter history.
        private readonly List<FlightSimEventGroup> groups;
        private readonly FILTER_SOURCE filterSource;
        public RpnOpsTree() : this(RpnOpsList.Instance.groupedEvents, FILTER_SOURCE.RPNCMDTREE)
        {
        }

        /// <summary>
        /// Lets a subclass show a different group list with its own filter history.
        /// InitializeComponent must run before PopulateTreeView, because it creates tvEvents and
        /// tbFilter.
        /// </summary>
        protected RpnOpsTree(List<FlightSimEventGroup> groups, FILTER_SOURCE filterSource)
        {
            this.groups = groups;
            this.filterSource = filterSource;
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(RpnOpsTree_Loaded);
            filter = null;
            PopulateTreeView();
        }

        private void RpnOpsTree_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // we want the filter text box to have focus to start.
            tbFilter.Focus();
        }

        private void PopulateTreeView()
        {
            // we need to iterate through our groupedEvents class and build a tree of group, events
            TreeViewItem itemToSelect=null;
            tvEvents.Items.Clear();
            foreach (FlightSimEventGroup group in groups)
            {
                TreeViewItem tvItem = new TreeViewItem();
                tvItem.Header = group.Label;
                foreach (FlightSimEvent ev in group.events)
                {
                    TreeViewItem eventItem = new TreeViewItem();
                    // The "::" separator in this header is what the double-click and right-click
                    // handlers cut on to get the event name back.
                    eventItem.Header = ev.SimulatorEventName  + ":: " + ev.Description;
                    // The filter is tested against each event's "name:: description" text, never
                    // against the group label. For example, filter "gear" keeps "GEAR_UP:: Raise
                    // gear".
                    if (filter == null || eventItem.Header.ToString().ToLower().Contains(filter.ToLower()))
                    {
                        tvItem.Items.Add(eventItem);
                    }
                    if (selectedEvent != null && ev.Equals(selectedEvent))
                    {
                        itemToSelect = eventItem;
                        selectedEvent = null;
                    }
                }
                // A group with no matching event is left out of the tree entirely.
                if (tvItem.Items.Count > 0)
                {
                    tvEvents.Items.Add(tvItem);
                }
                if (itemToSelect != null)
                {
                    itemToSelect.IsSelected = true;
                    itemToSelect.BringIntoView();
                }
            }
            
            // This sorts only the top-level group items by label; events inside a group keep their
            // list order.
            tvEvents.Items.SortDescriptions.Clear();
            tvEvents.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            tvEvents.Items.Refresh();

            // The box is refilled on every rebuild, so a filter string saved in BFilter_Click
            // shows up right away.
            tbFilter.Items.Clear();
            foreach (String s in Definitions.Instance.GetFilterList(filterSource))
            {
                tbFilter.Items.Add(s);
            }
        }
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    
        // when someone double clicks on an group / event we are going to send out a ItemSelected event to anyone
        // listening.   The EventTreeSelection will hold the info about what the person selected.
        public delegate void ItemSelected(EventTreeSelection _args);
        public event RpnOpsTree.ItemSelected OnItemSelected;

        private void OnItemMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The handler acts on a group item that is not itself selected and looks through its
            // children for the selected event. The event name is the header text before the first
            // "::", so "GEAR_UP:: Raise gear" yields "GEAR_UP".
            if (sender is TreeViewItem && ((TreeViewItem)sender).IsSelected == false)
            {
                foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                {
                    if (item.IsSelected && item.Parent != null && item.Parent is TreeViewItem)
                    {
                        String groupName = ((TreeViewItem)item.Parent).Header.ToString();
                        String eventName = item.Header.ToString().Substring(0, item.Header.ToString().IndexOf("::"));
                        EventTreeSelection selection = new EventTreeSelection(groupName, eventName);
                        if (OnItemSelected != null)
                        {
                            OnItemSelected(selection);
                        }
                        this.Close();
                    }
                }
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            // Non-empty text becomes the filter and is saved to the history for this filter
            // source; empty text removes the filter.
            if (tbFilter.Text != null && tbFilter.Text.Length > 0)
            {
                filter = tbFilter.Text;
                Definitions.Instance.AddFilterString(filterSource, filter);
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
            foreach (TreeViewItem item in tvEvents.Items)
            {
                CollapseTreeviewItems(item);
            }
        }

        /// <summary>
        /// Collapses this item and every descendant, recursing wherever a child has children of its
        /// own.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;
            foreach (TreeViewItem childItem in Item.Items)
            {
                childItem.IsExpanded = false;
                if (childItem.HasItems)
                {
                    CollapseTreeviewItems(childItem);
                }
            }
        }

        private void OnItemMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (sender is TreeViewItem && ((TreeViewItem)sender).IsSelected == false)
                {
                    foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                    {
                        if (item.IsSelected && item.Parent != null && item.Parent is TreeViewItem)
                        {
                            // Keeps the header text before its first colon, with any ")" removed.
                            // For example, "GEAR_UP:: Raise gear" gives "GEAR_UP".
                            String itemText = item.Header.ToString().Substring(0, item.Header.ToString().IndexOf(":"));
                            itemText = itemText.Replace(")", "");
                            int pos = itemText.IndexOf(":");
                            if (pos > 0)
                            {
                                itemText = itemText.Substring(pos + 1);
                            }
                            // Any exception raised here or while trimming the text is swallowed,
                            // so a failed copy leaves the window as it was.
                            Clipboard.SetText(itemText);
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }

        }
        private void tbFilter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return applies the filter the same way the filter button does; BFilter_Click
                // does not read its arguments, so nulls are passed.
                BFilter_Click(null, null);
            }
        }
    }
}
