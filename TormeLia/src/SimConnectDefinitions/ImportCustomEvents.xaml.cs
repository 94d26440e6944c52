/*
 * Reads user events and variables from a CSV file chosen when the window loads and shows them in a
 * tree with an "Events" and a "Variables" branch. Single entries or whole branches can be removed
 * there. Save hands what is left to the shared Definitions profile. The events and vars lists are
 * the state that parsing, deleting and saving share; the tree is rebuilt from them after every
 * change. The two deleted indices carry the position of a removed item across a rebuild, so that
 * slot is selected again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.SimConnectDefinitions {
    /// <summary>
    /// Interaction logic for ImportCustomEvents.xaml
    /// </summary>
    public partial class ImportCustomEvents : Window {
        /// <summary>
        /// Taken once, when the window is constructed.
        /// </summary>
        Definitions profile = Definitions.Instance;
        List<FlightSimEvent> events = new List<FlightSimEvent>();
        List<FlightSimVariable> vars = new List<FlightSimVariable>();

        /// <summary>
        /// A value of -1 means there is no selection to restore. PopulateTreeView sets both back to
        /// -1 after every rebuild.
        /// </summary>
        int deletedGroupIndex = -1;
        int deletedItemIndex = -1;

        public ImportCustomEvents() {
            this.InitializeComponent();
            this.Loaded += ImportCustomEvents_Loaded;
        }

        private void ImportCustomEvents_Loaded(object sender, RoutedEventArgs e) {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.FileName = "*.csv";
            openFileDialog.DefaultExt = ".csv";
            openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            openFileDialog.Filter = "Event-Variable file (.csv)|*.csv";
            // If the dialog is cancelled, nothing is read and the tree stays empty.
            if (openFileDialog.ShowDialog() == true) {
                using (System.IO.StreamReader sr = new StreamReader(openFileDialog.FileName)) {
                    String line = sr.ReadLine();
                    while (line != null) {
                        // Splitting ignores quotes, so a comma inside a description shifts the
                        // columns: "K,FOO,a, b" gives 4 columns, with " b" taken as the group.
                        string[] values = line.Split(new char[] { ',' });
                        int len = values.Length;
                        // Split always returns at least one element, so values[0] exists even on
                        // an empty line. Lines whose first column matches no type letter, such as
                        // a header row, are skipped.
                        if (values[0].Equals("K") || values[0].Equals("B")) {
                            // a line with an event
                            // 0: event data type, K: K, B: Bit
                            // 1: event name
                            // 2: event description, optional
                            // 3: event group, optional
                            if (len < 2) { line = sr.ReadLine(); continue; }

                            string s = tbName.Text;
                            string d = "User import";
                            if (len >= 3) d = values[2];
                            // The group is taken only when there are exactly 4 columns. For
                            // "K,FOO,desc,grp,extra" the group stays the text box value, while the
                            // description is still "desc".
                            if (len == 4) s = values[3];
                            FlightSimEvent fse = new FlightSimEvent(s, values[1], d);
                            // "K" maps to SINGLE and "B" maps to BVAR.
                            fse.type = (values[0].Equals("K")) ? FS_EVENT_TYPE.SINGLE : FS_EVENT_TYPE.BVAR;
                            events.Add(fse);
                        } else if (values[0].Equals("A") || values[0].Equals("L") || values[0].Equals("H") || values[0].Equals("E") || values[0].Equals("P") || values[0].Equals("C") || values[0].Equals("Z")) {
                            // a line with a variable
                            // 0: variable type
                            // 1: variable name
                            // 2: variable unit
                            // 3: variable description, optional
                            // 4: variable group, optional
                            if (len < 3) { line = sr.ReadLine(); continue; }

                            string s = tbName.Text;
                            string d = "User import";
                            if (len >= 4) d = values[3];
                            // The same exact-count rule applies here: the group is read only when
                            // there are exactly 5 columns.
                            if (len == 5) s = values[4];
                            // The prefix is the type letter plus a colon, so "L" becomes "L:".
                            // Every imported variable is flagged settable "Y".
                            FlightSimVariable fsv = new FlightSimVariable(s, values[0] + ":", values[1], values[2], d, "Y");
                            vars.Add(fsv);
                        }
                        line = sr.ReadLine();
                    }
                }
                PopulateTreeView();
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the lists. Branch numbers are counted as 0 for events and 1
        /// for variables, and these are compared with deletedGroupIndex.
        /// </summary>
        private void PopulateTreeView() {
            tvTemplate.Items.Clear();
            int groupIndex = 0;
            int itemIndex = 0;
            TreeViewItem allEvents = new TreeViewItem();
            allEvents.Header = "Events";
            // When a selection is being restored, the branch is marked first, then the item now at
            // the deleted position. With three events and the second one deleted, index 1 now
            // holds the former third event. If the last item was deleted, no item has that index,
            // so only the branch is marked.
            if (deletedGroupIndex == groupIndex) allEvents.IsSelected = true;
            foreach (FlightSimEvent evt in events) {
                TreeViewItem evtItem = new TreeViewItem();
                evtItem.Header = "(K:" + evt.SimulatorEventName + ")";
                evtItem.Tag = evt;
                allEvents.Items.Add(evtItem);
                if (deletedGroupIndex == groupIndex) {
                    // itemIndex only advances inside the branch being restored, so it counts items
                    // of that branch alone.
                    if (deletedItemIndex == itemIndex++) evtItem.IsSelected = true;                    
                }

            }
            // An empty branch is left out of the tree.
            if (allEvents.Items.Count > 0) tvTemplate.Items.Add(allEvents);
            allEvents.IsExpanded = true;

            TreeViewItem allVars = new TreeViewItem();
            allVars.Header = "Variables";
            ++groupIndex;
            itemIndex = 0;
            if (deletedGroupIndex == groupIndex) allVars.IsSelected = true;
            foreach (FlightSimVariable var in vars) {
                TreeViewItem varItem = new TreeViewItem();
                // The label reads "(L:NAME, unit) description", and the ", unit" part is dropped
                // when the unit is null or empty.
                if (var.SimulatorVariableUnit != null && var.SimulatorVariableUnit.Length > 0) varItem.Header = "(" + var.Header + var.SimulatorVariableName + ", " + var.SimulatorVariableUnit + ")" + (var.Description != null ? " " + var.Description : "");
                else varItem.Header = "(" + var.Header + var.SimulatorVariableName + ")" + (var.Description != null ? " " + var.Description : "");
                varItem.Tag = var;
                allVars.Items.Add(varItem);
                if (deletedGroupIndex == groupIndex) {
                    if (deletedItemIndex == itemIndex++) varItem.IsSelected = true;
                }
            }
            if (allVars.Items.Count > 0) tvTemplate.Items.Add(allVars);
            allVars.IsExpanded = true;
            deletedGroupIndex = -1;
            deletedItemIndex = -1;
        }

        /// <summary>
        /// Nothing reaches the profile before Save, so Cancel or closing the window discards
        /// everything parsed. Each shared list is reset and then sorted only after all entries have
        /// been added.
        /// </summary>
        private void BSave_Click(object sender, RoutedEventArgs e) {
            foreach (FlightSimEvent evt in events) profile.AddCustomEvent(evt);
            foreach (FlightSimVariable var in vars) profile.AddCustomVariable(var);
            FlightSimEventList.Instance.Reset();
            FlightSimEventList.Instance.SortLists();
            FlightSimVariableList.Instance.Reset();
            FlightSimVariableList.Instance.SortLists();
            this.Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Removal goes through Equals. For variables that compares names only, so the first
        /// variable in the list with the same name is the one removed.
        /// </summary>
        private void DeleteAssignment(Object assi) {
            if (assi == null) {
                return;
            }
            if (assi is FlightSimEvent) {
                events.Remove((FlightSimEvent)assi);
            }
            if (assi is FlightSimVariable) {
                vars.Remove((FlightSimVariable)assi);
            }
        }

        private void bDeleteItem_Click(object sender, RoutedEventArgs e) {
            if (tvTemplate.SelectedItem != null) {
                TreeViewItem assiItem = (TreeViewItem)tvTemplate.SelectedItem;
                // Only branch nodes have a null Tag; entry nodes carry their event or variable.
                if (assiItem.Tag == null) {
                    // delete whole group
                    if (AaoMessageBox.Show(this, "Really delete group " + assiItem.Header + "?", "Event import", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                        // The loop walks the tree nodes but removes items from the backing lists,
                        // and the tree itself is not changed until the rebuild. After a branch is
                        // deleted, the indices stay -1, so no selection is restored.
                        foreach (TreeViewItem item in assiItem.Items) {
                            DeleteAssignment(item.Tag);
                        }
                    }
                } else {
                    // Both positions are recorded before removal so that PopulateTreeView can
                    // select the entry that moves into the freed slot.
                    deletedGroupIndex = tvTemplate.Items.IndexOf(assiItem.Parent);
                    deletedItemIndex = ((TreeViewItem)assiItem.Parent).Items.IndexOf(assiItem);
                    DeleteAssignment(assiItem.Tag);
                }
                // The rebuild also runs when branch deletion was declined.
                PopulateTreeView();
            }
        }
    }
}
