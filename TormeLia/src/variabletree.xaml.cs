/*
 * Shows a filterable tree window of simulator variables, events, local variables, arrays and
 * mappings, and reports the item a user double-clicks through events. The constructor stores which
 * kinds of entry may appear and builds the tree once. Each radio-button click, filter apply or
 * filter clear calls PopulateTreeView again, which clears the tree and rebuilds every group from
 * shared lists and caches. The filter field and the multiSelect flag are state shared between
 * rebuilding and selection handling. The window position is saved on close and restored on load.
 */
using TormeLia.Helpers;
using TormeLia.MsfsBvarHook;
using TormeLia.Properties;
using TormeLia.SimConnectDefinitions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace TormeLia 
{
    public partial class VariableTree : Window {

        /// <summary>
        /// Current filter text; null means every entry is shown. Matching is a case-insensitive
        /// substring test on the whole header, description included.
        /// </summary>
        string filter;
        public delegate void ItemSelected(EventTreeSelection _args);
        public event ItemSelected OnItemSelected;
        public event ItemSelected OnItemMultiSelected;
        bool includeSimvars;
        bool includeHVars;
        bool includeTags;
        bool includeUndocumented;
        bool includeLVars;
        bool includeArrays;
        bool includeBVarGet;
        bool includeBVarSet;
        /// <summary>
        /// True while left Shift is held; a double-click then goes to OnItemMultiSelected and the
        /// window stays open.
        /// </summary>
        bool multiSelect;

        public VariableTree(bool includeSimvars, bool includeHVars, bool includeTags, bool includeUndocumented, bool includeLVars, bool includeBVarGet, bool includeBVarSet, bool includeArrays) {
            InitializeComponent();
            Loaded += VariableTree_Loaded;
            Closing += VariableTree_Closing;
            this.filter = null;
            this.includeSimvars = includeSimvars;
            this.includeHVars = includeHVars;
            this.includeTags = includeTags;
            this.includeUndocumented = includeUndocumented;
            this.includeLVars = includeLVars;
            this.includeBVarGet = includeBVarGet;
            this.includeBVarSet = includeBVarSet;
            this.includeArrays = includeArrays;

            if(includeLVars == false) {
                // Hide radiobutton
                rbLVars.Visibility=Visibility.Hidden;
            }

            // The tree is built here, before Loaded fires, so it is already filled when the window
            // first appears.
            PopulateTreeView();
        }

        private void VariableTree_Closing(object sender, CancelEventArgs e) {
            try {
                Settings.Default.VariableTreeWindowLocationLeft = this.Left;
                Settings.Default.VariableTreeWindowLocationTop = this.Top;
                // Any failure to store or save the position is ignored so that closing is never
                // blocked.
                Settings.Default.Save();
            }catch { }
        }

        private void VariableTree_Loaded(object sender, RoutedEventArgs e) {
            try {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = Settings.Default.VariableTreeWindowLocationLeft;
                this.Top = Settings.Default.VariableTreeWindowLocationTop;
            } catch {
                // If the stored position cannot be applied, the window falls back to being centred
                // on its owner.
                this.WindowStartupLocation=WindowStartupLocation.CenterOwner;
            }
            tbFilter.Focus();
        }

        private void PopulateTreeView() {
            // The tree is rebuilt from scratch on every call. The radio buttons choose the
            // section: Variables, L-vars, Aircraft or User vars.
            tvEvents.Items.Clear();
            System.Windows.Controls.TreeViewItem lvarTi = null;
            // Under Variables, the L-var group is skipped. Under L-vars, only that group is kept
            // and remembered in lvarTi, so later blocks can add more local variables to it.
            if (includeSimvars && (rbVariables.IsChecked == true || rbLVars.IsChecked==true)) {  // we need the lvar group to be defined, as (>L:...) can be added to it
                foreach (FlightSimVariableGroup fsvg in FlightSimVariableList.Instance.groupedVars) {
                    System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                    ti.Header=fsvg.Label;
                    if (fsvg.Label.Equals(Definitions.LVAR_GROUP)) {
                        if(rbVariables.IsChecked == true) {
                            continue;
                        }
                        lvarTi = ti;
                    }else if(rbLVars.IsChecked==true) {
                        continue;
                    }
                    foreach (FlightSimVariable fsv in fsvg.variables) {
                        // Entries with the "L:" prefix appear only in the L-vars view.
                        if(fsv.Header=="L:" && rbLVars.IsChecked==false) {
                            continue;
                        }
                        System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                        // With a unit the header reads "(A:NAME, unit)"; without one it reads
                        // "(A:NAME)". Either way the description and settable flag follow after "
                        // | ", and the selection handlers cut the header at that bar.
                        if(fsv.SimulatorVariableUnit != null && fsv.SimulatorVariableUnit != string.Empty) {
                            tiVar.Header = "(" + fsv.Header + fsv.SimulatorVariableName + ", " + fsv.SimulatorVariableUnit + ")";
                        } else {
                            tiVar.Header = "(" + fsv.Header + fsv.SimulatorVariableName + ")";
                        }
                        tiVar.Header += " | " + fsv.Description + " Settable: " + fsv.Settable;

                        if (filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ti.Items.Add(tiVar);
                        }
                    }
                    // Groups left empty by the filter are not added to the tree.
                    if (ti.Items.Count > 0) {
                        tvEvents.Items.Add(ti);
                    }
                }

                // AAO added input events
                System.Windows.Controls.TreeViewItem iegTi = new System.Windows.Controls.TreeViewItem();
                iegTi.Header=Definitions.IE_GROUP;
                // Input events form one group with headers of the form "name| (IE:)". The group is
                // sorted by header and shown in both the Variables and the L-vars view.
                foreach (string ieName in SimVarCache.InputEvents.Keys) {
                    System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                    tiVar.Header=ieName + "| (IE:)";

                    if (filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        iegTi.Items.Add(tiVar);
                    }
                }
                if (iegTi.Items.Count > 0) {
                    iegTi.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
                    tvEvents.Items.Add(iegTi);
                }
            }


            if (includeSimvars && rbLVars.IsChecked==true) {
                System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                ti.Header="Active local AAO variables" ;
                foreach (string varName in SimVarCache.LocalVariables.Keys) {
                    // Keys with no comma, or string-typed keys, go in this group. Numeric keys
                    // with a comma are listed under the L-var group further down instead.
                    if(!varName.Contains(",") || varName.Contains(", String")) {
                        System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                        tiVar.Header=varName + "| Settable: Y";

                        if(filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ti.Items.Add(tiVar);
                        }
                    }
                }
                if (ti.Items.Count > 0) {
                    tvEvents.Items.Add(ti);
                }
            }

            if (includeSimvars && includeArrays && rbLVars.IsChecked == true) {
                System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                ti.Header="Active local arrays and hashmaps";
                foreach (string varName in RPNGlobal.internalStacks.Keys) {
                    System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                    // Only stacks that are StringStack or NumericalStack get an entry, labelled
                    // STRARR or NUMARR; any other stack type is left out.
                    if(RPNGlobal.internalStacks[varName] is StringStack) {
                        tiVar.Header="(STRARR:" + varName + ")| Settable: Y";
                        if(filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ti.Items.Add(tiVar);
                        }
                    }else if(RPNGlobal.internalStacks[varName] is NumericalStack) {
                        tiVar.Header="(NUMARR:" + varName + ")| Settable: Y";
                        if (filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ti.Items.Add(tiVar) ;
                        }
                    }
                }
                foreach (string varName in RPNGlobal.internalHashMaps.Keys) {
                    System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                    tiVar.Header="(HASHMAP:" + varName + ")| Settable: Y";
                    if(filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        ti.Items.Add(tiVar);
                    }
                }
                if(ti.Items.Count > 0) {
                    tvEvents.Items.Add(ti);
                }
            }

            if (includeSimvars && rbAircraft.IsChecked == true) {
                // Aircraft specific (aircraft.js global variables)
                foreach (FlightSimVariableGroup fsvg in AircraftInterfaceList.Instance.groupedVars) {
                    System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                    ti.Header=fsvg.Label;
                    foreach (FlightSimVariable fsv in fsvg.variables) {
                        System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                        if (fsv.SimulatorVariableUnit != null && fsv.SimulatorVariableUnit != string.Empty) {
                            tiVar.Header = "(" + fsv.Header + fsv.SimulatorVariableName + ", " + fsv.SimulatorVariableUnit + ")";
                        } else {
                            tiVar.Header = "(" + fsv.Header + fsv.SimulatorVariableName + ")";
                        }
                        tiVar.Header += " | " + fsv.Description + " Settable: " + fsv.Settable;

                        if (filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            ti.Items.Add(tiVar);
                        }
                    }
                    if (ti.Items.Count > 0) {
                        tvEvents.Items.Add(ti);
                    }
                }
            }

            if(includeSimvars && rbUserVars.IsChecked == true) {
                // Branches are created on first sight of each group name and shared by later
                // variables of that group. A branch is shown only if at least one entry survives
                // the filter.
                Dictionary<string, System.Windows.Controls.TreeViewItem> customBranchItems = new Dictionary<string, System.Windows.Controls.TreeViewItem>();
                // Custom variables and onfoot actions
                foreach (SimConnectDefinitions.FlightSimVariable fsvg in Definitions.Instance.custEvtDb.customVariables) {
                    System.Windows.Controls.TreeViewItem customBranchItem;
                    if (!customBranchItems.TryGetValue(fsvg.Group, out customBranchItem)) {
                        customBranchItem=new System.Windows.Controls.TreeViewItem();
                        customBranchItem.Header=fsvg.Group;
                        customBranchItems.Add(fsvg.Group, customBranchItem);
                    }
                    // Custom entries with an H: or K: header are left out here, though their group
                    // branch is still created and then dropped if it stays empty.
                    if (!fsvg.Header.Equals("H:") && !fsvg.Header.Equals("K:")) {
                        System.Windows.Controls.TreeViewItem tiVar = new System.Windows.Controls.TreeViewItem();
                        // The header "NAME| 1 (>X:)" makes the selection handlers return only
                        // NAME, the text before the bar.
                        tiVar.Header=fsvg.SimulatorVariableName + "| 1 (>" + fsvg.Header + ")";
                        if (filter == null || tiVar.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            customBranchItem.Items.Add(tiVar);
                        }
                    }
                }
                foreach(System.Windows.Controls.TreeViewItem ti in customBranchItems.Values) {
                    if (ti.Items.Count > 0) {
                        tvEvents.Items.Add(ti);
                    }
                }
            }

            if (rbVariables.IsChecked == true) {
                // HTML-events
                System.Windows.Controls.TreeViewItem tiH = new System.Windows.Controls.TreeViewItem();
                tiH.Header=Definitions.HVAR_GROUP;

                System.Windows.Controls.TreeViewItem tiTags = new System.Windows.Controls.TreeViewItem();
                tiTags.Header="XML-Tags";

                foreach (string s in MsfsHTMLEvents.Instance.htmlEvents) {
                    // Names starting with "Tag" go to the XML-Tags group when tags are included;
                    // every other name goes to the HVAR group when H-vars are included.
                    if (s.StartsWith("Tag")) {
                        if(includeTags) {
                            System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                            tiName.Header=s + "| Settable: N";
                            if(filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                                tiTags.Items.Add(tiName);
                            }
                        }
                    }else if (includeHVars) {
                        System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                        tiName.Header=s + ", Number | Settable: Y";
                        if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            tiH.Items.Add(tiName);
                        }
                    }
                }
                if (tiH.Items.Count > 0) {
                    tvEvents.Items.Add(tiH);
                }
                if (tiTags.Items.Count > 0) {
                    tvEvents.Items.Add(tiTags);
                }

                //Undocumented
                System.Windows.Controls.TreeViewItem tiUD = new System.Windows.Controls.TreeViewItem();
                tiUD.Header = "Undocumented";
                // The Undocumented group is filled only when simulator variables are included.
                if (includeSimvars) {
                    foreach (string s in MsfsHTMLEvents.Instance.simVars) {
                        System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                        tiName.Header=s + " |  Settable: -";
                        if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            tiUD.Items.Add(tiName);
                        }
                    }
                    if (tiUD.Items.Count > 0) {
                        tvEvents.Items.Add(tiUD);
                    }
                }
            }
            // wasNull records whether lvarTi had to be created here. A group taken from the
            // variable list may already be in the tree, so only a newly created group is added at
            // the end of this block.
            bool wasNull = false;
            if (lvarTi==null) {
                wasNull=true;
                lvarTi=new System.Windows.Controls.TreeViewItem();
                lvarTi.Header=Definitions.LVAR_GROUP;
            }
            
            if (includeLVars && rbLVars.IsChecked==true) {
                // LVARs
                foreach (string s in MsfsHTMLEvents.Instance.lvars) {
                    System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                    tiName.Header=s + " | Settable: Y";
                    if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                        lvarTi.Items.Add(tiName);
                    }
                }
                if (wasNull && lvarTi.Items.Count > 0) {
                    tvEvents.Items.Add(lvarTi);
                }
            }

            if (rbLVars.IsChecked==true) {
                // BVARs
                System.Windows.Controls.TreeViewItem tiBv = new System.Windows.Controls.TreeViewItem();
                tiBv.Header=Definitions.BVAR_GROUP;
                foreach (string s in MsfsHTMLEvents.Instance.bvars) {
                    // The prefix test runs on an uppercase copy: names starting "(>B" are setters
                    // and need includeBVarSet, names starting "(B" are getters and need
                    // includeBVarGet.
                    if ((s.ToUpper().StartsWith("(>B") && includeBVarSet) ||( s.ToUpper().StartsWith("(B") && includeBVarGet) ){
                        System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                        tiName.Header=s + " | Settable: Y";
                        if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            tiBv.Items.Add(tiName);
                        }
                    }
                }
                if (includeBVarGet || includeBVarSet) {
                    foreach (BVarMappingProfile bmp in Definitions.Instance.bvarMappingsDB.mappingProfiles) {
                        foreach (LVarBVarMapping mapping in bmp.mappings) {
                            System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                            // The first character of the L-var name is dropped and "(>" put in its
                            // place, so a value of "(L:X)" gives a header starting "(>L:X) | "
                            // followed by the B-var setter.
                            tiName.Header="(>" + mapping.LVarGetVariable.Substring(1) + " | " + mapping.BVarSetVariable;
                            if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                                tiBv.Items.Add(tiName);
                            }
                        }

                    }
                }
                if (tiBv.Items.Count > 0) {
                    tvEvents.Items.Add(tiBv);
                }
            }

            if (includeLVars && rbLVars.IsChecked==true) {
                // AAO local variables
                bool wasAaoVarNull=false;

                // lvarTi was already set above, so in practice this branch never runs and
                // wasAaoVarNull stays false. That is why this block checks whether the group is
                // already in the tree before adding it.
                if (lvarTi==null) {
                    lvarTi=new System.Windows.Controls.TreeViewItem();
                    lvarTi.Header=Definitions.LVAR_GROUP;
                    wasAaoVarNull=true;
                }
                foreach (string s in SimVarCache.LocalVariables.Keys) {
                    // Only numeric, comma-typed local variables without ">" are listed here. This
                    // is the other half of the split made for the "Active local AAO variables"
                    // group.
                    if (s.Contains(",") && !s.Contains(", String") && !s.Contains(">")) {
                        System.Windows.Controls.TreeViewItem tiName = new System.Windows.Controls.TreeViewItem();
                        tiName.Header=s + " | Settable: Y";
                        if (filter == null || tiName.Header.ToString().ToLower().Contains(filter.ToLower())) {
                            if (!lvarTi.Items.Contains(tiName)) { //  avoid duplicate "L:" entry
                                lvarTi.Items.Add(tiName);
                            }
                        }
                    }
                }
                // The tree check also covers an L-var group that came from the variable list but
                // was left out of the tree because it was empty at that point.
                if ((wasAaoVarNull || !tvEvents.Items.Contains(lvarTi)) && lvarTi.Items.Count > 0) {
                    tvEvents.Items.Add(lvarTi);
                }
            }
            // Old sort descriptions are cleared first, so repeated rebuilds do not pile up
            // duplicate sort keys.
            tvEvents.Items.SortDescriptions.Clear();
            tvEvents.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
            tvEvents.Items.Refresh();


            // The filter box's dropdown is refilled from the stored filter history for this
            // window.
            tbFilter.Items.Clear();
            foreach (string s in Definitions.Instance.GetFilterList(FILTER_SOURCE.VARIABLETREE)) {
                tbFilter.Items.Add(s);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // The handler is attached to a group item, and the selected child is found among its
            // items. A group that is itself selected is ignored.
            if (sender is System.Windows.Controls.TreeViewItem && !((System.Windows.Controls.TreeViewItem)sender).IsSelected) {
                foreach (System.Windows.Controls.TreeViewItem tsu in ((System.Windows.Controls.TreeViewItem)sender).Items) {
                    if (tsu.IsSelected) {
                        string group = ((System.Windows.Controls.TreeViewItem)tsu.Parent).Header.ToString();
                        // The selection is the header text before the first "|", trimmed, so
                        // "(A:ALT, feet) | Altitude" gives "(A:ALT, feet)".
                        string selection = tsu.Header.ToString().Substring(0, tsu.Header.ToString().IndexOf("|")).Trim();
                        if (selection.EndsWith(",")) {
                            selection=selection.Substring(0, selection.Length - 1);
                        }
                        // For array entries, marked by "[]" in the header, index 0 is inserted
                        // before a closing ")" or else appended.
                        if (tsu.Header.ToString().Contains("[]")) {
                            if (selection.EndsWith(")")) {
                                selection=selection.Substring(0, selection.Length - 1) + "[0])";
                            } else {
                                selection+="[0]";
                            }
                        }
                        EventTreeSelection treeSelection = new EventTreeSelection(group, selection);
                        // Holding Shift or the right button sends the item to the multi-select
                        // handler, and continue keeps the window open for more picks.
                        if (OnItemMultiSelected != null && (multiSelect || e.RightButton==MouseButtonState.Pressed)) {
                            OnItemMultiSelected.Invoke(treeSelection);
                            continue;    // don't close if we call multi select
                        }
                        if (OnItemSelected != null) {
                            OnItemSelected.Invoke(treeSelection);
                        }
                        // Only HTML-group entries that are tags or contain "#" leave the window
                        // open after a single selection; every other selection closes it.
                        if(!treeSelection.group.StartsWith("HTML")  // don't close if we select an existing #tag or another keyword (which might contain a #tag)
                            || (!treeSelection.eventId.StartsWith("Tag") && !treeSelection.eventId.Contains("#"))) {
                            Close();
                        }
                    }
                }
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e) {
            if (tbFilter.Text != null && tbFilter.Text.Length > 0) {
                // A non-empty filter is also stored in the filter history before the tree is
                // rebuilt.
                filter = tbFilter.Text;
                Definitions.Instance.AddFilterString(FILTER_SOURCE.VARIABLETREE, filter);
            } else {
                filter=null;
            }
            PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e) {
            filter=null;
            PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e) {
            // The button text shows the current state: "<" means expanded, so a click collapses
            // every top-level group and its descendants.
            if(bCollapse.Content.ToString() == "<") {
                bCollapse.Content=">";
                foreach (System.Windows.Controls.TreeViewItem tvi in tvEvents.Items) {
                    CollapseTreeviewItems(tvi);
                }
            } else {
                bCollapse.Content="<";
                foreach (System.Windows.Controls.TreeViewItem tvi in tvEvents.Items) {
                    ExpandTreeviewItems(tvi);
                }
            }
        }

        /// <summary>
        /// Recurses into every child that has items, so each level of nesting is collapsed.
        /// </summary>
        private void CollapseTreeviewItems(System.Windows.Controls.TreeViewItem Item) {
            Item.IsExpanded=false;
            foreach (System.Windows.Controls.TreeViewItem TVI in Item.Items) {
                TVI.IsExpanded=false;
                if (TVI.HasItems)
                    CollapseTreeviewItems(TVI);
            }
        }

        /// <summary>
        /// Recurses into every child that has items, so each level of nesting is expanded.
        /// </summary>
        private void ExpandTreeviewItems(System.Windows.Controls.TreeViewItem Item) {
            Item.IsExpanded=true;
            foreach (System.Windows.Controls.TreeViewItem TVI in Item.Items) {
                TVI.IsExpanded=true;
                if (TVI.HasItems)
                    ExpandTreeviewItems(TVI);
            }
        }


        /// <summary>
        /// Right click selection to clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                if (sender is System.Windows.Controls.TreeViewItem && !((System.Windows.Controls.TreeViewItem)sender).IsSelected) {
                    foreach (System.Windows.Controls.TreeViewItem tsu in ((System.Windows.Controls.TreeViewItem)sender).Items) {
                        if (tsu.IsSelected) {
                            // The copied text drops every ")" and, when a ":" follows the first
                            // character, everything up to and including it. So "(A:ALT, feet) |
                            // ..." copies "ALT, feet".
                            string selection = tsu.Header.ToString().Substring(0, tsu.Header.ToString().IndexOf("|")).Trim().Replace(")", "");
                            int selStart = selection.IndexOf(":");
                            if (selStart > 0) {
                                selection=selection.Substring(selStart + 1);
                            }
                            Clipboard.SetText(selection);
                            break;
                        }
                    }
                }
            }catch { }
        }

        private void tbFilter_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Return) {
                // Enter applies the filter just like the filter button.
                BFilter_Click(null, null);
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only left Shift turns multi-select on.
            if(e.Key==Key.LeftShift) {
                multiSelect=true;
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
            // Releasing any key turns multi-select off again.
            multiSelect=false;
        }

        private void rbEvents_Click(object sender, RoutedEventArgs e) {
            // Switching the radio button rebuilds the tree for the chosen section, keeping the
            // current filter.
            PopulateTreeView();
        }
    }
}
