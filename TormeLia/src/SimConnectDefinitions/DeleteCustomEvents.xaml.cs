/*
 * Lets the user remove custom events and custom variables by working on private copies of the
 * profile's custom database lists. On load the copies are filled, then SortLists regroups them by
 * Group label into groupedEvents and groupedVars, and PopulateTreeView rebuilds the tree from
 * those groups, with each leaf's Tag holding its item. Deleting only shrinks the copies and
 * redraws the tree. Save writes the copies back and refreshes the global event and variable lists;
 * Cancel closes and discards every deletion.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.SimConnectDefinitions {
    /// <summary>
    /// Interaktionslogik für DeleteCustomEvents.xaml
    /// </summary>
    public partial class DeleteCustomEvents : Window {

        Definitions profile = Definitions.Instance;

        /// <summary>
        /// Working copy that DeleteAssignment removes from; the database list is left alone until
        /// BSave_Click.
        /// </summary>
        List<FlightSimEvent> simEvents = new List<FlightSimEvent>();
        /// <summary>
        /// Rebuilt from scratch on each SortLists call, so after that call it always mirrors
        /// simEvents.
        /// </summary>
        public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();

        List<FlightSimVariable> simVars = new List<FlightSimVariable>();
        public List<FlightSimVariableGroup> groupedVars = new List<FlightSimVariableGroup>();

        public DeleteCustomEvents() {
            InitializeComponent();
            Loaded += ImportCustomEvents_Loaded;
        }

        private void ImportCustomEvents_Loaded(object sender, RoutedEventArgs e) {

            // AddRange copies references into new lists, so removing from simEvents or simVars
            // leaves the database lists intact while the item objects stay shared.
            simEvents.AddRange(profile.custEvtDb.customEvents);
            simVars.AddRange(profile.custEvtDb.customVariables);

            PopulateTreeView();
        }

        private void PopulateTreeView() {
            // Regrouping first lets the tree reflect the latest deletions, and clearing the items
            // stops repeated calls from stacking duplicate nodes.
            SortLists();
            tvTemplate.Items.Clear();

            var tviEvents = new TreeViewItem();
            tviEvents.Header = "Events";

            foreach (FlightSimEventGroup group in groupedEvents)
            {
                TreeViewItem tvg = new TreeViewItem();
                tvg.Header = group.Label;

                foreach (FlightSimEvent assignment in group.events)
                {
                    TreeViewItem tvi = new TreeViewItem();
                    // The leaf text depends on the type: a SINGLE event named X reads "(K:X)", a
                    // BVAR reads "(B:X)", and any other type reads "(X)".
                    if (assignment.type == FS_EVENT_TYPE.BVAR) {
                        tvi.Header = "(B:" + assignment.SimulatorEventName + ")";
                    }
                    else if (assignment.type == FS_EVENT_TYPE.SINGLE) {
                        tvi.Header = "(K:" + assignment.SimulatorEventName + ")";
                    }
                    else {
                        tvi.Header = "(" + assignment.SimulatorEventName + ")";
                    }
                    // bDeleteItem_Click reads this Tag to find which item to remove.
                    tvi.Tag = assignment;
                    tvg.Items.Add(tvi);
                }
                if (tvg.Items.Count > 0)
                {
                    tviEvents.Items.Add(tvg);
                }
                tvg.IsExpanded = true;
            }

            // The "Events" head is added only if some group has leaves, so with no custom events
            // the tree shows no Events node.
            if (tviEvents.Items.Count > 0) {
                tvTemplate.Items.Add(tviEvents);
            }
            tviEvents.IsExpanded = true;

            var tviVars = new TreeViewItem();
            tviVars.Header = "Variables";

            foreach (FlightSimVariableGroup group in groupedVars)
            {
                TreeViewItem tvg = new TreeViewItem();
                tvg.Header = group.Label;

                foreach (FlightSimVariable variable in group.variables)
                {
                    TreeViewItem tvi = new TreeViewItem();

                    // For example, Header "L", name "X" and unit "Number" give "(L:X, Number)".
                    tvi.Header = "(" + variable.Header + ":" + variable.SimulatorVariableName + ", " + variable.SimulatorVariableUnit + ")";
                    tvi.Tag = variable;
                    tvg.Items.Add(tvi);
                }
                if (tvg.Items.Count > 0)
                {
                    tviVars.Items.Add(tvg);
                }
                tvg.IsExpanded = true;
            }

            if (tviVars.Items.Count > 0) {
                tvTemplate.Items.Add(tviVars);
            }
            tviVars.IsExpanded = true;
        }

        private void BSave_Click(object sender, RoutedEventArgs e) {
            // The lists are cleared and refilled in place rather than swapped, so anything holding
            // these list objects sees the new contents.
            profile.custEvtDb.customEvents.Clear();
            foreach (FlightSimEvent evt in simEvents) {
                profile.custEvtDb.customEvents.Add(evt);
            }

            profile.custEvtDb.customVariables.Clear();
            foreach (FlightSimVariable v in simVars) {
                profile.custEvtDb.customVariables.Add(v);
            }

            FlightSimEventList.Instance.Reset();
            FlightSimEventList.Instance.SortLists();
            FlightSimVariableList.Instance.Reset();
            FlightSimVariableList.Instance.SortLists();

            Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void DeleteAssignment(object assi) {

            // A null Tag, such as that of a node built without one, is ignored, and a Tag of any
            // other type matches neither check and removes nothing.
            if (assi == null) {
                return;
            }
            if (assi is FlightSimEvent) {
                simEvents.Remove((FlightSimEvent)assi);
            }
            if (assi is FlightSimVariable) {
                simVars.Remove((FlightSimVariable)assi);
            }
        }

        private void bDeleteItem_Click(object sender, RoutedEventArgs e) {
            if (tvTemplate.SelectedItem != null) {
                var v = (TreeViewItem)tvTemplate.SelectedItem;
                // A node with no parent, or one that sits directly in the TreeView, is a head
                // node, and selecting it does nothing.
                if ((v.Parent == null) || (v.Parent is TreeView)) {
                    // do not kill the head nodes ;D
                    return;
                }

                if ((v.Items != null) && (v.Items.Count > 0)) {
                    // node is a group
                    if (AaoMessageBox.Show(this, "Really delete group " + v.Header + "?", "Custom events", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {

                        // Iterating v.Items here is fine because only simEvents and simVars
                        // change; the tree itself is rebuilt afterwards.
                        foreach (TreeViewItem n in v.Items) {
                            DeleteAssignment(n.Tag);
                        }
                    }
                }
                else {
                    DeleteAssignment(v.Tag);
                }

                // The tree is redrawn even when the user answers No, which leaves it the same as
                // before.
                PopulateTreeView();
            }
        }

        /// <summary>
        /// Each item is placed by a linear scan of the existing groups by Label. A group is created
        /// only when no label matches, so labels stay unique and each item lands in exactly one
        /// group. For example, Groups "B", "A", "B" give group A with one item and group B with
        /// two.
        /// </summary>
        public void SortLists() {
            simEvents.Sort();
            groupedEvents.Clear();
            foreach (var evt in simEvents) {
                bool found = false;
                foreach (var evtGrp in groupedEvents) {
                    if (evtGrp.Label.Equals(evt.Group)) {
                        found = true;
                        evtGrp.events.Add(evt);
                    }
                }

                if (!found) {
                    FlightSimEventGroup evtGrp = new FlightSimEventGroup(evt.Group);
                    evtGrp.events.Add(evt);
                    groupedEvents.Add(evtGrp);
                }
            }

            groupedEvents.Sort();
            foreach (FlightSimEventGroup group in groupedEvents) {
                // Events are sorted again inside each group. Variables are not, but they were
                // grouped from the already sorted simVars, so within each group they keep that
                // order.
                group.events.Sort();
            }

            simVars.Sort();

            groupedVars.Clear();
            foreach (var evt in simVars) {
                bool found = false;
                foreach (var evtGrp in groupedVars) {
                    if (evtGrp.Label.Equals(evt.Group)) {
                        found = true;
                        evtGrp.variables.Add(evt);
                    }
                }

                if (!found) {
                    FlightSimVariableGroup evtGrp = new FlightSimVariableGroup(evt.Group);
                    evtGrp.variables.Add(evt);
                    groupedVars.Add(evtGrp);
                }
            }
            groupedVars.Sort();
        }
    }
}
