/*
 * Shows a picker window that gathers simulator events, scripts, local variables, input events,
 * HTML events, aircraft events and user-defined entries from several shared lists into one
 * two-level tree. When the user double-clicks an item, the window reports it to subscribers and
 * closes. Constructor flags decide which sources may appear at all, the checked radio button
 * decides which of them are shown, and a case-insensitive filter string narrows the leaves. Each
 * radio change, filter change or custom event input rebuilds the whole tree through
 * PopulateTreeView, which also preselects and highlights the event passed to the constructor the
 * first time it is found. Two test buttons turn the selected leaf into a one-line script command
 * and send it to the script handler, and window position is restored from settings on load and
 * saved on close.
 */
using System;
using System.Drawing.Drawing2D;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.Collections.Generic;
using System.ComponentModel;
using TormeLia.SimConnectDefinitions;
using TormeLia.Scripting;

namespace TormeLia {
    /// <summary>
    /// Interaktionslogik für EventTree.xaml
    /// </summary>
    public partial class EventTree : Window {
        /// <summary>
        /// Raised from a double-click on a leaf, carrying its group header, the text around the
        /// name and the name itself; the window closes right after raising it.
        /// </summary>
        public delegate void ItemSelected(EventTreeSelection _args);
        /// <summary>
        /// Raised by the custom event button, instead of opening the input dialog, whenever a
        /// subscriber is attached.
        /// </summary>
        public delegate void BackToDialog();

        /// <summary>
        /// Filter text matched case-insensitively against whole leaf headers; null means every leaf
        /// is shown.
        /// </summary>
        private string filter;
        /// <summary>
        /// Event to preselect; it is set to null as soon as its first match is found during a
        /// rebuild, so later rebuilds (filter or radio changes) preselect nothing.
        /// </summary>
        private FlightSimEvent selectedEvent;
        /// <summary>
        /// These include flags are fixed for the life of the window and decide which sources
        /// PopulateTreeView and GetSelectedRadio consult at all; the radio buttons only choose
        /// among the allowed sources.
        /// </summary>
        private bool includeKeyEvents;
        private bool includeLocalVariables;
        private bool includeHtmlEvents;
        private bool includeTags;
        private bool includeEventAxis;
        private bool includeInputEvents;

        public event ItemSelected OnItemSelected;
        public event BackToDialog OnBackToDialog;

        public EventTree(FlightSimEvent selectedEvent, bool includeKeyEvents, bool includeLVars, bool includeHtmlEvents, bool includeTags, bool includeEventAxis, bool includeInputEvents) {
            InitializeComponent();
            Loaded += EventTree_Loaded;
            Closing += EventTree_Closing;

            this.filter = null;
            this.selectedEvent = selectedEvent;
            this.includeKeyEvents = includeKeyEvents;
            this.includeLocalVariables = includeLVars;
            this.includeHtmlEvents = includeHtmlEvents;
            this.includeTags = includeTags;
            this.includeEventAxis = includeEventAxis;
            this.includeInputEvents = includeInputEvents;

            // Radios for excluded sources are hidden, since the sections they would show are never
            // built; Hidden keeps their layout space.
            if (!includeLVars) {
                rbLVars.Visibility = Visibility.Hidden;
            }
            if (!includeInputEvents) {
                rbIEs.Visibility = Visibility.Hidden;
            }

            // The radio must be checked before PopulateTreeView runs, because that method reads
            // IsChecked to decide what to build and clears selectedEvent on its first match; if no
            // source holds the event, the radio checked in XAML stays in effect.
            if (this.selectedEvent != null) {
                RadioButton temp = GetSelectedRadio();
                if (temp != null) {
                    temp.IsChecked = true;
                }
            }
            PopulateTreeView();
        }

        /// <summary>
        /// Stores the current position for the next opening; any settings error is swallowed so the
        /// window still closes.
        /// </summary>
        private void EventTree_Closing(object sender, CancelEventArgs e) {
            try {
                Properties.Settings.Default.EventTreeWindowLocationLeft = this.Left;
                Properties.Settings.Default.EventTreeWindowLocationTop = this.Top;
                Properties.Settings.Default.Save();
            }
            catch {
                // do nothing
            }
        }

        /// <summary>
        /// Moves the window to the saved position, falling back to centering over the owner if
        /// reading the settings throws; focus goes to the filter box so typing and pressing Return
        /// filters right away.
        /// </summary>
        private void EventTree_Loaded(object sender, RoutedEventArgs e) {
            try {
                WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.EventTreeWindowLocationLeft;
                Top = Properties.Settings.Default.EventTreeWindowLocationTop;
            }
            catch {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            tbFilter.Focus();
        }

        /// <summary>
        /// Rebuilds the tree from scratch. Each source adds one or more group nodes whose leaf
        /// headers have the form "name| detail", and a group is added only if the filter left it at
        /// least one leaf. Sections run in a fixed order, so if a name occurs in several sources,
        /// the first one reached becomes selectedItem.
        /// </summary>
        private void PopulateTreeView() {
            TreeViewItem selectedItem = null;
            tvEvents.Items.Clear();
            foreach (FlightSimEventGroup group in FlightSimEventList.Instance.groupedEvents) {
                // The axis group is found by its exact label and is dropped unless the constructor
                // allowed axis events.
                if (!includeEventAxis && group.Label.Equals("!! Flight control axis")) {
                    continue;
                }
                TreeViewItem item = new TreeViewItem();
                item.Header = group.Label;
                foreach (FlightSimEvent eve in group.events) {
                    // Scripts show only under the Scripts radio, and all other event types only
                    // under the Events radio; with any other radio checked, every leaf is skipped
                    // and no group from this list reaches the tree.
                    if (!((rbScripts.IsChecked == true && eve.type == FS_EVENT_TYPE.SCRIPT) || (rbEvents.IsChecked == true && eve.type != FS_EVENT_TYPE.SCRIPT))) {
                        continue;
                    }
                    TreeViewItem subItem = new TreeViewItem();
                    // BVAR events get a "B:" header prefix, which OnItemMouseDoubleClick uses to
                    // strip the prefix and report the group as "!BVAR!".
                    if (eve.type == FS_EVENT_TYPE.BVAR) {
                        subItem.Header = "B:" + eve.SimulatorEventName + "| " + eve.Description;
                    }
                    else {
                        subItem.Header = eve.SimulatorEventName + "| " + eve.Description;
                    }
                    // Case-insensitive substring test on the whole header, so the description is
                    // searched too; e.g. filter "gear" keeps the header "X| Gear up".
                    if (filter == null || subItem.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        item.Items.Add(subItem);
                    }
                    // The match test runs even for leaves the filter dropped, and clearing
                    // selectedEvent means only the first match is highlighted.
                    if (selectedEvent != null && eve.Equals(selectedEvent)) {
                        selectedItem = subItem;
                        selectedEvent = null;
                    }
                }
                if (item.Items.Count > 0) {
                    tvEvents.Items.Add(item);
                }

            }

            // Aircraft interface events use the same header and selection rules as the shared
            // event list, but are not split by script type.
            if (rbAircraft.IsChecked == true) {
                foreach (FlightSimEventGroup group in AircraftInterfaceList.Instance.groupedEvents) {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = group.Label;
                    foreach (FlightSimEvent eve in group.events) {
                        TreeViewItem subItem = new TreeViewItem();
                        if (eve.type == FS_EVENT_TYPE.BVAR) {
                            subItem.Header = "B:" + eve.SimulatorEventName + "| " + eve.Description;
                        }
                        else {
                            subItem.Header = eve.SimulatorEventName + "| " + eve.Description;
                        }
                        if (filter == null || subItem.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            item.Items.Add(subItem);
                        }
                        if (selectedEvent != null && eve.Equals(selectedEvent)) {
                            selectedItem = subItem;
                            selectedEvent = null;
                        }
                    }
                    if (item.Items.Count > 0) {
                        tvEvents.Items.Add(item);
                    }

                }
            }

            // Local variables come from two places: the L-variable group of the shared variable
            // list, and the keys of the live local variable cache.
            if (includeLocalVariables && rbLVars.IsChecked == true) {
                TreeViewItem localVar = new TreeViewItem();
                localVar.Header = Definitions.LVAR_GROUP;
                TreeViewItem aao = new TreeViewItem();
                aao.Header = "Local AAO variables";
                foreach (FlightSimVariableGroup group in FlightSimVariableList.Instance.groupedVars) {
                    if (group.Label.Equals(Definitions.LVAR_GROUP)) {
                        foreach (FlightSimVariable lvar in group.variables) {
                            // no SimConnect functions
                            if (lvar.SimulatorVariableName.Contains("String")) {
                                continue;
                            }
                            TreeViewItem item = new TreeViewItem();
                            // The "(>L:)" detail is what the test buttons look for through "L:" to
                            // build an L: command.
                            item.Header = lvar.SimulatorVariableName + "| 1 (>L:)";
                            if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                                localVar.Items.Add(item);
                            }
                            if (selectedEvent != null && lvar.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                                selectedItem = item;
                                selectedEvent = null;
                            }
                        }
                        // Only the first group carrying the L-variable label is read.
                        break;
                    }
                }
                // Cache keys containing a comma join the L-variable group, and all others go to
                // the separate AAO group; e.g. "A, Number" lands in the L-variable node and "A" in
                // the AAO node. These leaves never take part in preselection.
                foreach (string key in SimVarCache.LocalVariables.Keys) {
                    // no SimConnect functions
                    if (key.Contains("String")) {
                        continue;
                    }
                    TreeViewItem item = new TreeViewItem();
                    item.Header = key + "| Settable: Y";
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        if (key.Contains(",")) {
                            localVar.Items.Add(item);
                        }
                        else {
                            aao.Items.Add(item);
                        }
                    }
                }
                if (aao.Items.Count > 0) {
                    tvEvents.Items.Add(aao);
                }

                if (localVar.Items.Count > 0) {
                    tvEvents.Items.Add(localVar);
                }

            }

            if (includeInputEvents && rbIEs.IsChecked == true) {
                // Input events are grouped by the text before the first underscore: "ABC_DEF" goes
                // to group "ABC", while "ABC" (no underscore) or "_ABC" (index 0) falls into the
                // default input event group. The dictionary ensures that each prefix gets exactly
                // one node.
                Dictionary<string, TreeViewItem> c = new Dictionary<string, TreeViewItem>();
                foreach (string key in SimVarCache.InputEvents.Keys) {
                    string groupKey = Definitions.IE_GROUP;
                    int index = key.IndexOf('_');
                    if (index > 0) {
                        groupKey = key.Substring(0, index);
                    }
                    TreeViewItem ie;
                    if (!c.TryGetValue(groupKey, out ie)) {
                        ie = new TreeViewItem();
                        ie.Header = groupKey;
                        c.Add(groupKey, ie);
                    }
                    TreeViewItem item = new TreeViewItem();
                    item.Header = key + "| 1 (>IE:)";
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        ie.Items.Add(item);
                    }
                    if (selectedEvent != null && key.Equals(selectedEvent.SimulatorEventName)) {
                        selectedItem = item;
                        selectedEvent = null;
                    }
                }
                foreach (TreeViewItem item in c.Values) {
                    if (item.Items.Count > 0) {
                        // Leaves inside each input event group are sorted by header; the top-level
                        // groups are sorted together at the end of the rebuild.
                        item.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
                        tvEvents.Items.Add(item);
                    }
                }
            }

            // KEY events carry no detail after the bar, so their header is just "name|", and
            // neither test button finds a type marker in it.
            if (includeKeyEvents && rbEvents.IsChecked == true) {
                TreeViewItem keyItem = new TreeViewItem();
                keyItem.Header = "KEY-Events";
                foreach (string keyName in KeyEventList.Instance.keyEvents.Keys) {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = keyName + "|";
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        keyItem.Items.Add(item);
                    }
                    if (selectedEvent != null && keyName.Equals(selectedEvent.SimulatorEventName)) {
                        selectedItem = item;
                        selectedEvent = null;
                    }
                }
                if (keyItem.Items.Count > 0) {
                    tvEvents.Items.Add(keyItem);
                }
            }

            if (includeHtmlEvents && rbEvents.IsChecked == true) {
                TreeViewItem htmlItem = new TreeViewItem();
                htmlItem.Header = Definitions.HVAR_GROUP;
                foreach (string htmlEvent in MsfsHTMLEvents.Instance.htmlEvents) {
                    // Without tag support, entries containing "#" or starting with "Tag" are left
                    // out.
                    if (!includeTags && (htmlEvent.Contains("#") || htmlEvent.StartsWith("Tag"))) {
                        continue;
                    }
                    TreeViewItem item = new TreeViewItem();
                    item.Header = htmlEvent + "| 1 (>H:)";
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        htmlItem.Items.Add(item);
                    }
                    if (selectedEvent != null && htmlEvent.Equals(selectedEvent.SimulatorEventName)) {
                        selectedItem = item;
                        selectedEvent = null;
                    }
                }
                if (htmlItem.Items.Count > 0) {
                    tvEvents.Items.Add(htmlItem);
                }
            }

            // Event names collected from files are shown under the Events radio regardless of the
            // include flags.
            if (rbEvents.IsChecked == true) {
                TreeViewItem internalItem = new TreeViewItem();
                internalItem.Header = "Found in files";
                foreach (string internalEvent in MsfsHTMLEvents.Instance.simEvents) {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = internalEvent + "|";
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        internalItem.Items.Add(item);
                    }
                    if (selectedEvent != null && internalEvent.Equals(selectedEvent.SimulatorEventName)) {
                        selectedItem = item;
                        selectedEvent = null;
                    }
                }
                if (internalItem.Items.Count > 0) {
                    tvEvents.Items.Add(internalItem);
                }
            }

            // User entries are grouped by their own Group value, with events and variables sharing
            // one node per group name.
            if (rbUserEvents.IsChecked == true) {
                Dictionary<string, TreeViewItem> c = new Dictionary<string, TreeViewItem>();
                foreach (FlightSimEvent eve in Definitions.Instance.custEvtDb.customEvents) {
                    TreeViewItem ue;
                    if (!c.TryGetValue(eve.Group, out ue)) {
                        ue = new TreeViewItem();
                        ue.Header = eve.Group;
                        c.Add(eve.Group, ue);
                    }
                    TreeViewItem item = new TreeViewItem();
                    if (eve.type == FS_EVENT_TYPE.BVAR) {
                        item.Header = "B:" + eve.SimulatorEventName + "| " + eve.Description;
                    }
                    else {
                        item.Header = eve.SimulatorEventName + "| " + eve.Description;
                    }
                    if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        ue.Items.Add(item);
                    }
                    if (selectedEvent != null && eve.Equals(selectedEvent)) {
                        selectedItem = item;
                        selectedEvent = null;
                    }
                }
                // A custom variable becomes a leaf only for header "H:" (if HTML events are
                // allowed), "K:" (always) or "L:" (if local variables are allowed); any other
                // header creates a group node with no leaves, which the loop below drops.
                foreach (FlightSimVariable eve in Definitions.Instance.custEvtDb.customVariables) {
                    TreeViewItem ue;
                    if (!c.TryGetValue(eve.Group, out ue)) {
                        ue = new TreeViewItem();
                        ue.Header = eve.Group;
                        c.Add(eve.Group, ue);
                    }
                    if (eve.Header.Equals("H:") && includeHtmlEvents) {
                        TreeViewItem item = new TreeViewItem();
                        item.Header = eve.SimulatorVariableName + "| 1 (>H:)";
                        if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ue.Items.Add(item);
                        }
                        if (selectedEvent != null && eve.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                            selectedItem = item;
                            selectedEvent = null;
                        }
                    }
                    if (eve.Header.Equals("K:")) {
                        TreeViewItem item = new TreeViewItem();
                        item.Header = eve.SimulatorVariableName + "| 1 (>K:)";
                        if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ue.Items.Add(item);
                        }
                        if (selectedEvent != null && eve.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                            selectedItem = item;
                            selectedEvent = null;
                        }
                    }
                    if (eve.Header.Equals("L:") && includeLocalVariables) {
                        TreeViewItem item = new TreeViewItem();
                        item.Header = eve.SimulatorVariableName + "| 1 (>L:)";
                        if (filter == null || item.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ue.Items.Add(item);
                        }
                        if (selectedEvent != null && eve.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                            selectedItem = item;
                            selectedEvent = null;
                        }
                    }
                }
                foreach (TreeViewItem item in c.Values) {
                    if (item.Items.Count > 0) {
                        tvEvents.Items.Add(item);
                    }
                }
            }


            // Clearing first keeps repeated rebuilds from stacking sort descriptions; sorting by
            // Header orders the groups alphabetically.
            tvEvents.Items.SortDescriptions.Clear();
            tvEvents.Items.SortDescriptions.Add(new SortDescription("Header", ListSortDirection.Ascending));
            tvEvents.Items.Refresh();
            // The preselected leaf is selected, tinted and scrolled into view; the collapse button
            // text "<" means the next click collapses every node.
            if (selectedItem != null) {
                selectedItem.IsSelected = true;
                selectedItem.Background = Brushes.LightCyan;
                selectedItem.BringIntoView();
                bCollapse.Content = "<";
            }

            // The filter box list is refilled from the stored filter history on every rebuild, so
            // a string just added by BFilter_Click appears at once.
            tbFilter.Items.Clear();
            foreach (string s in Definitions.Instance.GetFilterList(FILTER_SOURCE.EVENTTREE)) {
                tbFilter.Items.Add(s);
            }

        }

        private void BClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Acts only when raised on a node that is not itself selected, then looks for the selected
        /// leaf among that node's direct children, so a leaf's double-click is handled by its group
        /// node. For "B:XYZ| text", the bar is at index 5, giving the name "XYZ" and the prefix
        /// "B:". For "XYZ| 1 (&gt;L:)", the name is "XYZ" and the prefix is "| 1 (&gt;L:)", which
        /// is the bar and everything after it.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected) {
                foreach (TreeViewItem item in ((TreeViewItem)sender).Items) {
                    if (item.IsSelected && item.Parent != null && item.Parent is TreeViewItem) {
                        string group = ((TreeViewItem)item.Parent).Header.ToString();
                        string eventName = "";
                        string prefix = "";
                        string data = item.Header.ToString();
                        if (data.StartsWith("B:")) {
                            eventName = data.Substring(2, data.IndexOf("|", 3) - 2);
                            prefix = data.Substring(0, 2);
                            group = "!BVAR!";
                        }
                        else {
                            eventName = data.Substring(0, data.IndexOf("|"));
                            prefix = data.Substring(data.IndexOf("|"));
                        }

                        EventTreeSelection selection = new EventTreeSelection(group, prefix, eventName);

                        if (OnItemSelected != null) {
                            OnItemSelected(selection);
                        }
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// A non-empty filter is saved in the event tree history before the rebuild, and an empty
        /// box clears the filter.
        /// </summary>
        private void BFilter_Click(object sender, RoutedEventArgs e) {
            if (tbFilter.Text != null && tbFilter.Text.Length > 0) {
                filter = tbFilter.Text;
                Definitions.Instance.AddFilterString(FILTER_SOURCE.EVENTTREE, filter);
            }
            else {
                filter = null;
            }
            PopulateTreeView();
        }

        /// <summary>
        /// Clears the filter without touching the history, so the rebuild shows every leaf again.
        /// </summary>
        private void BClearFilter_Click(object sender, RoutedEventArgs e) {
            filter = null;
            PopulateTreeView();
        }

        /// <summary>
        /// The button text holds the state: "&lt;" collapses all nodes and switches the text to
        /// "&gt;", while anything else expands all nodes and switches back to "&lt;".
        /// </summary>
        private void bCollapse_Click(object sender, RoutedEventArgs e) {
            if (bCollapse.Content.ToString() == "<") {
                bCollapse.Content = ">";
                foreach (TreeViewItem item in tvEvents.Items) {
                    CollapseTreeviewItems(item);
                }
            }
            else {
                bCollapse.Content = "<";
                foreach (TreeViewItem item in tvEvents.Items) {
                    ExpandTreeviewItems(item);
                }
            }
        }

        /// <summary>
        /// Recursively sets IsExpanded on the node and all its descendants; recursion stops at
        /// leaves because they have no items. ExpandTreeviewItems mirrors this with true.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem Item) {
            Item.IsExpanded = false;
            foreach (TreeViewItem item in Item.Items) {
                item.IsExpanded = false;
                if (item.HasItems) {
                    CollapseTreeviewItems(item);
                }
            }
        }

        private void ExpandTreeviewItems(TreeViewItem Item) {
            Item.IsExpanded = true;
            foreach (TreeViewItem item in Item.Items) {
                item.IsExpanded = true;
                if (item.HasItems) {
                    ExpandTreeviewItems(item);
                }
            }
        }

        /// <summary>
        /// Copies the name part of the selected leaf (the text before the first bar, with ")"
        /// removed) to the clipboard, finding the leaf through the same parent-node search as the
        /// double-click handler. Exceptions, such as a header without a bar or a busy clipboard,
        /// are ignored.
        /// </summary>
        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected) {
                    foreach (TreeViewItem item in ((TreeViewItem)sender).Items) {
                        if (item.IsSelected && item.Parent != null && item.Parent is TreeViewItem) {
                            string desc = item.Header.ToString().Substring(0, item.Header.ToString().IndexOf("|")).Replace(")", "");
                            int index = desc.IndexOf("|");
                            if (index > 0) {
                                desc = desc.Substring(index + 1);
                            }
                            Clipboard.SetText(desc);
                            break;
                        }
                    }
                }
            }
            catch {
                // do nothing
            }
        }

        /// <summary>
        /// Return in the filter box applies the filter; BFilter_Click ignores its sender and
        /// arguments, so passing nulls is fine.
        /// </summary>
        private void tbFilter_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                BFilter_Click(null, null);
            }
        }

        /// <summary>
        /// Sends value 0 to the selected leaf. The name is the header text before the first bar. A
        /// name found in the shared simulator event list becomes a K: command; otherwise the
        /// header's detail text decides, checking "IE:", then "L:", then "H:". A leaf matching none
        /// of these, such as a KEY event absent from that list, sends nothing.
        /// </summary>
        private void bTest0_Click(object sender, RoutedEventArgs e) {
            if ((tvEvents.SelectedItem != null && ((TreeViewItem)tvEvents.SelectedItem).Parent != null)) {
                string command = null;
                string ename = ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Substring(0, ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().IndexOf("|")).Replace(")", "");
                int index = ename.IndexOf("|");
                if (index > 0) {
                    ename = ename.Substring(index + 1);
                }
                // SimProcs
                foreach (FlightSimEvent fe in FlightSimEventList.Instance.simEvents) {
                    if(ename.Equals(fe.SimulatorEventName)) {
                        command = "SIMPROC:0 (>K:" + ename + ")";
                        break;
                    }
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("IE:")) {
                    command = "0 (>IE:" + ename + ")";
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("L:")) {
                    command = "0 (>L:" + ename + ", Number)";
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("H:")) {
                    command = "SIMPROC:0 (>H:" + ename + ", Number)";
                }
                if (command != null) {
                    ScriptHandler.Instance.ExecuteRemoteScriptCode(command);
                }
            }
        }

        /// <summary>
        /// Same name extraction and lookup order as bTest0_Click, sending 1 instead of 0.
        /// </summary>
        private void bTest1_Click(object sender, RoutedEventArgs e) {
            if ((tvEvents.SelectedItem != null && ((TreeViewItem)tvEvents.SelectedItem).Parent != null)) {
                string command = null;
                string ename = ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Substring(0, ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().IndexOf("|")).Replace(")", "");
                int index = ename.IndexOf("|");
                if (index > 0) {
                    ename = ename.Substring(index + 1);
                }
                // SimProcs
                foreach (FlightSimEvent fe in FlightSimEventList.Instance.simEvents) {
                    if (ename.Equals(fe.SimulatorEventName)) {
                        command = "SIMPROC:1 (>K:" + ename + ")";
                        break;
                    }
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("IE:")) {
                    command = "1 (>IE:" + ename + ")";
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("L:")) {
                    command = "SIMPROC:1 (>L:" + ename + ", Number)";
                }
                if (command == null && ((TreeViewItem)tvEvents.SelectedItem).Header.ToString().Contains("H:")) {
                    command = "SIMPROC:1 (>H:" + ename + ", Number)";
                }
                if (command != null) {
                    ScriptHandler.Instance.ExecuteRemoteScriptCode(command);
                }
            }
        }

        private void tvEvents_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// With a subscriber attached, control returns to the calling dialog and this window
        /// closes. Otherwise a modal custom event dialog opens, told whether the test buttons are
        /// enabled, and its completion triggers a rebuild so the new entry shows up.
        /// </summary>
        private void bCustomEvent_Click(object sender, RoutedEventArgs e) {
            if (OnBackToDialog != null) {
                OnBackToDialog();
                Close();
                return;
            }

            InputCustomEvent inputEvent = new InputCustomEvent(bTest0.IsEnabled);
            inputEvent.Owner = this;
            inputEvent.OnInputFinished += ImpDlg_OnInputFinished;
            inputEvent.ShowDialog();
        }

        /// <summary>
        /// Rebuilds so a custom event just entered appears under its group; the event passed in is
        /// not used for preselection.
        /// </summary>
        private void ImpDlg_OnInputFinished(FlightSimEvent _args) {
            PopulateTreeView();
        }

        /// <summary>
        /// Rebuilds on a radio change, because the checked radio decides which sources are listed.
        /// </summary>
        private void rbEvents_Click(object sender, RoutedEventArgs e) {
            PopulateTreeView();
        }

        /// <summary>
        /// Finds the radio whose view contains selectedEvent by searching the sources in a fixed
        /// order and returning on the first hit. The order is: the shared event list (Scripts or
        /// Events), L-variables and comma-free cache keys, input events, KEY events, HTML events,
        /// names found in files, user events and variables, and finally aircraft events. Returns
        /// null when no event was passed or nothing matches.
        /// </summary>
        private RadioButton GetSelectedRadio() {
            if (selectedEvent != null) {
                foreach (FlightSimEventGroup group in FlightSimEventList.Instance.groupedEvents) {
                    foreach (FlightSimEvent eve in group.events) {
                        if (eve.Equals(selectedEvent)) {
                            if(eve.type == FS_EVENT_TYPE.SCRIPT) {
                                return rbScripts;
                            }
                            return rbEvents;
                        }
                    }
                }
                if (includeLocalVariables) {

                    foreach (FlightSimVariableGroup group in FlightSimVariableList.Instance.groupedVars) {
                        if (group.Label.Equals(Definitions.LVAR_GROUP)) {
                            foreach (FlightSimVariable lvar in group.variables) {
                                if (lvar.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                                    return rbLVars;
                                }
                            }
                            break;
                        }
                    }
                    foreach (string key in SimVarCache.LocalVariables.Keys) {
                        // Only comma-free cache keys are matched here, i.e. the ones
                        // PopulateTreeView puts in the AAO group.
                        if (!key.Contains(",") && key.Equals(selectedEvent.SimulatorEventName)) {
                            return rbLVars;
                        }
                    }
                }
                if (includeInputEvents) {
                    foreach (string key in SimVarCache.InputEvents.Keys) {
                        if (key.Equals(selectedEvent.SimulatorEventName)) {
                            return rbIEs;
                        }
                    }
                }
                if (includeKeyEvents) {
                    foreach (string key in KeyEventList.Instance.keyEvents.Keys) {
                        if (key.Equals(selectedEvent.SimulatorEventName)) {
                            return rbEvents;
                        }
                    }
                }
                if (includeHtmlEvents) {
                    foreach (string key in MsfsHTMLEvents.Instance.htmlEvents) {
                        if (key.Equals(selectedEvent.SimulatorEventName)) {
                            return rbEvents;
                        }
                    }
                }
                TreeViewItem internalItem = new TreeViewItem();
                internalItem.Header = "Found in files";
                foreach (string internalEvent in MsfsHTMLEvents.Instance.simEvents) {
                    if (internalEvent.Equals(selectedEvent.SimulatorEventName)) {
                        return rbEvents;
                    }
                }
                foreach (FlightSimEvent ev in Definitions.Instance.custEvtDb.customEvents) {
                    if (ev.Equals(selectedEvent)) {
                        return rbUserEvents;
                    }
                }
                foreach (FlightSimVariable ev in Definitions.Instance.custEvtDb.customVariables) {
                    if (ev.SimulatorVariableName.Equals(selectedEvent.SimulatorEventName)) {
                        return rbUserEvents;
                    }
                }
                foreach (FlightSimEventGroup group in AircraftInterfaceList.Instance.groupedEvents) {
                    foreach (FlightSimEvent eve in group.events) {
                        if (eve.Equals(selectedEvent)) {
                            return rbAircraft;
                        }
                    }
                }
            }
            return null;
        }
    }
}
