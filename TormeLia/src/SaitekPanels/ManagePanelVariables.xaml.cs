/*
 * Assigns a variable name or RPN expression (lVar) to each SaitekVariable slot of a Saitek device,
 * either as the device default or as an override for one aircraft. The list merges the device's
 * slots with the aircraft's overrides. The tree offers simulator variables, except the H and B var
 * groups, plus local variables, narrowed by an optional text filter. A double click in the tree,
 * or the RPN box, sets the selected row's lVar. BApply writes the rows into the device definition,
 * and BApplyToAc stores the rows that have an lVar as the aircraft's overrides.
 */
using TormeLia.SimConnectDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Interaction logic for ManagePanelVariables.xaml
    /// </summary>
    public partial class ManagePanelVariables : Window
    {
        private SaitekHardwareConfiguration farDefinition;
        /// <summary>
        /// Null when no aircraft is loaded. The list then holds the device's own SaitekVariable
        /// objects, so row edits change the defaults directly and the aircraft button stays
        /// disabled.
        /// </summary>
        private AircraftConfiguration currentAcConfig;

        /// <summary>
        /// Null means no filter. Otherwise it is a case-insensitive substring test on the tree item
        /// text.
        /// </summary>
        private string filter=null;

        public ManagePanelVariables(SaitekHardwareConfiguration farDefinition, AircraftConfiguration acConfig)
        {
            this.InitializeComponent();

            this.farDefinition = farDefinition;
            this.currentAcConfig = acConfig;

            // Creating an empty list lets the later loops read the overrides without a null check.
            if (this.currentAcConfig != null && this.currentAcConfig.overrideSaitekVariables == null)
            {
                this.currentAcConfig.overrideSaitekVariables = new List<SaitekVariable>();
            }

            if(acConfig == null)
            {
                this.bApplyToAc.IsEnabled = false;
            }

            this.Title = "Assign variables to be displayed on " + farDefinition.DeviceType;
            this.PopulateListView();
            this.PopulateTreeView();
        }
        /// <summary>
        /// Builds one row per device slot, in device order. An aircraft override with the same
        /// varId is listed as that same object, so row edits change the override in place.
        /// </summary>
        private void PopulateListView()
        {
            this.lvAssign.Items.Clear();
            foreach (SaitekVariable saiVar in this.farDefinition.saitekVariables)
            {
                bool stillAdd = false;
                if(this.currentAcConfig != null && this.currentAcConfig.overrideSaitekVariables != null)
                {
                    foreach(SaitekVariable acSaiVar in this.currentAcConfig.overrideSaitekVariables)
                    {
                        if(acSaiVar.varId == saiVar.varId)
                        {
                            this.lvAssign.Items.Add(acSaiVar);
                            stillAdd = true;
                            break;
                        }
                    }
                }

                if (!stillAdd)
                {
                    // With an aircraft loaded a copy is listed, so row edits leave the default alone.
                    this.lvAssign.Items.Add(this.currentAcConfig != null ? saiVar.Clone() : saiVar);
                }
            }
        }

        private void PopulateTreeView()
        {
            this.tvEvents.Items.Clear();
            // the profile variables
            foreach (FlightSimVariableGroup fsGrp in FlightSimVariableList.Instance.groupedVars)
            {
                // Groups labelled HVAR_GROUP or BVAR_GROUP are left out of the tree.
                if (!fsGrp.Label.Equals(Definitions.HVAR_GROUP) && !fsGrp.Label.Equals(Definitions.BVAR_GROUP))
                {
                    TreeViewItem grpItem = new TreeViewItem();
                    grpItem.Header = fsGrp.Label;

                    foreach (FlightSimVariable fsEv in fsGrp.variables)
                    {
                        TreeViewItem evItem = new TreeViewItem();
                        if (fsEv.SimulatorVariableUnit != null && fsEv.SimulatorVariableUnit != String.Empty)
                        {
                            // Example: header "X:", name "N" and unit "U" give "(X:N, U)". Without
                            // a unit it is "(X:N)".
                            evItem.Header = "(" + fsEv.Header + fsEv.SimulatorVariableName + ", " + fsEv.SimulatorVariableUnit + ")";
                        }
                        else
                        {
                            evItem.Header = "(" + fsEv.Header + fsEv.SimulatorVariableName + ")";
                        }

                        if(this.filter==null || evItem.Header.ToString().ToLower().Contains(this.filter.ToLower()))
                        {
                            grpItem.Items.Add(evItem);
                        }
                    }
                    // A group is shown only if at least one of its variables passed the filter.
                    if(grpItem.Items.Count > 0)
                    {
                        this.tvEvents.Items.Add(grpItem);
                    }
                }
            }

            // the locally defined variables
            TreeViewItem localItem = new TreeViewItem();
            localItem.Header = "AAO local";
            foreach (string lVar in SimVarCache.LocalVariables.Keys)
            {
                // Local variable names containing a comma are not offered.
                if (!lVar.Contains(","))
                {
                    TreeViewItem varItem = new TreeViewItem();
                    varItem.Header = lVar;
                    if (this.filter == null || varItem.Header.ToString().ToLower().Contains(this.filter.ToLower()))
                    {
                        localItem.Items.Add(varItem);
                    }
                }
            }
            if (localItem.Items.Count > 0)
            {
                this.tvEvents.Items.Add(localItem);
            }

            // The placeholder also appears when the filter matches nothing.
            if (this.tvEvents.Items.Count == 0)
            {
                TreeViewItem emptyItem = new TreeViewItem();
                emptyItem.Header = "Please scan for LVars first with \"Scripting->Read LVars from sim\"!";
                this.tvEvents.Items.Add(emptyItem);
            }

            // Sorts only the top-level groups by Header. Items inside each group keep their source
            // order.
            this.tvEvents.Items.SortDescriptions.Clear();
            this.tvEvents.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Header", System.ComponentModel.ListSortDirection.Ascending));
            this.tvEvents.Items.Refresh();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.lvAssign.SelectedItem != null)
            {
                // When the event comes from an unselected item, its direct children are searched
                // for the selected one and that header becomes the lVar. A selected sender is not
                // used itself.
                if (sender is TreeViewItem && !((TreeViewItem)sender).IsSelected)
                {
                    foreach (TreeViewItem item in ((TreeViewItem)sender).Items)
                    {
                        if (item.IsSelected)
                        {
                            ((SaitekVariable)this.lvAssign.SelectedItem).lVar = item.Header.ToString();
                            break;
                        }
                    }
                }

                // Refreshing the list makes the changed lVar visible, since SaitekVariable raises
                // no change notification.
                this.lvAssign.Items.Refresh();
            }
        }

        private void BFilter_Click(object sender, RoutedEventArgs e)
        {
            if(this.tbFilter.Text != null && this.tbFilter.Text.Length > 0)
            {
                this.filter = this.tbFilter.Text;
            }
            else
            {
                this.filter = null;
            }
            this.PopulateTreeView();
        }

        private void BClearFilter_Click(object sender, RoutedEventArgs e)
        {
            this.filter = null;
            this.PopulateTreeView();
        }

        /// <summary>
        /// The null lVar is copied into the default by BApply. It also makes the row drop out of
        /// the overrides in BApplyToAc.
        /// </summary>
        private void BClearEvent_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvAssign.SelectedItem != null)
            {
                ((SaitekVariable)this.lvAssign.SelectedItem).lVar = null;
                this.lvAssign.Items.Refresh();
            }
        }

        /// <summary>
        /// Clearing the overrides and rebuilding lists the device defaults again, as copies when an
        /// aircraft is loaded.
        /// </summary>
        private void BResetToDefault_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentAcConfig != null && this.currentAcConfig.overrideSaitekVariables!=null)
            {
                this.currentAcConfig.overrideSaitekVariables.Clear();
            }
            this.PopulateListView();
        }

        private void BApply_Click(object sender, RoutedEventArgs e)
        {
            // Copies each row's lVar into the device slot with the same varId and appends rows
            // with no match. With an aircraft loaded, the rows hold aircraft values, which then
            // also become the defaults.
            foreach (SaitekVariable saiVar in this.lvAssign.Items)
            {
                bool stillAdd = false;
                foreach (SaitekVariable farVar in this.farDefinition.saitekVariables)
                {
                    if (farVar.varId == saiVar.varId)
                    {
                        farVar.lVar = saiVar.lVar;
                        stillAdd = true;
                        break;
                    }
                }
                if (!stillAdd)
                {
                    this.farDefinition.saitekVariables.Add(saiVar);
                }
            }

            MessageBox.Show("Saved");
        }

        private void BApplyToAc_Click(object sender, RoutedEventArgs e)
        {
            if (this.currentAcConfig == null)
            {
                return;
            }

            // The old overrides are replaced. Rows with a null or empty lVar are left out, so
            // those slots fall back to the device default.
            this.currentAcConfig.overrideSaitekVariables = new List<SaitekVariable>();
            foreach (SaitekVariable var in this.lvAssign.Items)
            {
                if (var.lVar != null && var.lVar.Length > 0)
                {
                    bool added = false;
                    foreach (SaitekVariable acSaiVar in this.currentAcConfig.overrideSaitekVariables)
                    {
                        if (acSaiVar.varId == var.varId)
                        {
                            acSaiVar.lVar = var.lVar;
                            added = true;
                            break;
                        }
                    }

                    if (!added)
                    {
                        // The row object itself is added, so the list and the override list share
                        // objects until PopulateListView runs again.
                        this.currentAcConfig.overrideSaitekVariables.Add(var);
                    }
                }
            }

            Definitions.Instance.configChanged = true;
            // Sets the shared configChanged flag and calls ResetAllLists on the aircraft after its
            // overrides change.
            this.currentAcConfig.ResetAllLists();

            MessageBox.Show("Saved to " + this.currentAcConfig.aircraftId);
        }

        private void bApplyRpn_Click(object sender, RoutedEventArgs e)
        {
            if (this.lvAssign.SelectedItem != null)
            {
                ((SaitekVariable)this.lvAssign.SelectedItem).lVar = tbRpn.Text;
                this.lvAssign.Items.Refresh();
            }
        }

        private void OnListViewItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.lvAssign.SelectedItem != null)
            {
                // Loads the row's lVar into the RPN box so it can be edited and written back with
                // bApplyRpn_Click.
                this.tbRpn.Text = ((SaitekVariable)this.lvAssign.SelectedItem).lVar;
            }
        }
    }
}
