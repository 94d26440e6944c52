/*
 * Lets the user edit one aircraft's wear-and-tear configuration through a working copy. The
 * constructor clones the passed configuration, and the editing handlers change only that copy
 * until Apply writes its description, disabled flag and a fresh clone of its systems back to the
 * original. A tree view lists each system with its rules and consequences as children, each node
 * carrying its object in Tag, and is rebuilt from the copy after every change. Double-clicking a
 * system opens one non-modal system editor and sets halted on the original until Apply or closing
 * this window clears it. Deleting the whole configuration is left to subscribers of OnClearConfig.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.WearAndTear
{
    public partial class WTEditConfig : Window
    {

        /// <summary>
        /// Raised only after the user confirms the clear prompt; the window deletes nothing itself
        /// and closes right after raising it.
        /// </summary>
        public delegate void ClearConfig();
        public event ClearConfig OnClearConfig;

        /// <summary>
        /// The caller's configuration: only Apply, the double-click handler and Closing write to
        /// it.
        /// </summary>
        private WTConfig farConfig;
        /// <summary>
        /// Working clone that all edits, applied templates and copies from another aircraft change;
        /// it is set in the constructor and never replaced.
        /// </summary>
        private WTConfig currentConfig;
        /// <summary>
        /// The open system editor, or null; it allows at most one such editor and is reset when
        /// that editor closes.
        /// </summary>
        private WTEditSystem editDialog;

        public WTEditConfig(WTConfig farConfig, String acname)
        {
            InitializeComponent();
            this.Loaded += WTEditConfig_Loaded;
            this.Closing += WTEditConfig_Closing;
            this.farConfig = farConfig;

            this.Title = "Edit Configuration for " + acname;

            // The clone is made before the radio buttons are set, so they show the copy, which is
            // what their click handlers later change.
            currentConfig = farConfig.clone();
            
            rbEnabled.IsChecked = !currentConfig.disabled;
            rbDisabled.IsChecked = currentConfig.disabled;
        }

        private void WTEditConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Whether or not edits were applied, the original leaves the halted state set when a
            // system editor opened, and any open child editor closes with this window.
            farConfig.halted = false;
            if (editDialog != null)
            {
                editDialog.Close();
            }
        }

        private void WTEditConfig_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateTreeView();
        }

        private void PopulateTreeView()
        {
            // Clearing and rebuilding from currentConfig is how the tree stays in step with the
            // data, so expansion and selection are lost on every rebuild.
            tvSystems.Items.Clear();
            if (currentConfig != null && currentConfig.systems != null)
            {
                foreach (WTSystem sys in currentConfig.systems)
                {
                    // Top-level nodes hold the WTSystem in Tag; the remove, up and down handlers
                    // cast it back from there, so only systems may sit at this level.
                    TreeViewItem tvSubItem = new TreeViewItem();
                    tvSubItem.Header = sys.description;
                    tvSubItem.Tag = sys;
                    // Rules are listed before consequences under each system; a null list just
                    // leaves that group out.
                    if (sys.rules != null)
                    {
                        foreach (WTRule rule in sys.rules)
                        {
                            TreeViewItem tvSubSubItem = new TreeViewItem();
                            tvSubSubItem.Header = "Rule: " + rule.description;
                            tvSubSubItem.Tag = rule;
                            tvSubItem.Items.Add(tvSubSubItem);
                        }
                    }
                    if (sys.consequences != null)
                    {
                        foreach (WTConsequence consq in sys.consequences)
                        {
                            TreeViewItem tvSubSubSubItem = new TreeViewItem();
                            tvSubSubSubItem.Header = "Consequence: " + consq.description;
                            tvSubSubSubItem.Tag = consq;
                            tvSubItem.Items.Add(tvSubSubSubItem);
                        }
                    }
                    tvSystems.Items.Add(tvSubItem);
                }
            }
        }

        #region Events

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                // While a system editor is open, further double-clicks are ignored rather than
                // opening a second one.
                if (editDialog == null)
                {
                    Object o = ((TreeViewItem)sender).Tag;

                    // Rule and consequence nodes carry other Tag types and open nothing here; they
                    // are edited from within the system editor.
                    if (o != null && o is WTSystem)
                    {
                        // The editor gets the working copy's system object, so its edits reach the
                        // original only after Apply.
                        farConfig.halted = true;
                        editDialog = new WTEditSystem((WTSystem)o);
                        editDialog.Closed += EditDialog_Closed;
                        editDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        editDialog.Show();
                    }
                }
            }
            e.Handled = true;
        }

        private void EditDialog_Closed(object sender, System.EventArgs e)
        {
            // Also used for the template dialog's Closed event; clearing the field lets a new
            // system editor open, and the rebuild shows any changed descriptions, rules or
            // consequences.
            editDialog = null;
            PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Only top-level items are walked here; CollapseTreeviewItems descends into each one.
            foreach (TreeViewItem tvItem in this.tvSystems.Items)
            {
                CollapseTreeviewItems(tvItem);
            }
        }

        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;

            foreach (TreeViewItem Temp in Item.Items)
            {
                Temp.IsExpanded = false;
                if (Temp.HasItems)
                {
                    CollapseTreeviewItems(Temp);
                }
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bAddSystem_Click(object sender, RoutedEventArgs e)
        {
            // A configuration without a systems list is given an empty one first, so there is a
            // list to add to.
            if (currentConfig.systems == null)
            {
                currentConfig.systems = new System.Collections.Generic.List<WTSystem>();
            }

            WTSystem tmpSystem = new WTSystem();
            tmpSystem.description = "new";
            // Empty rule and consequence lists are created because the system editor adds to them
            // without checking for null.
            tmpSystem.rules = new System.Collections.Generic.List<WTRule>();
            tmpSystem.consequences = new System.Collections.Generic.List<WTConsequence>();
            // The tree is rebuilt here, so the new system shows up at once.
            currentConfig.AddSystem(tmpSystem);
            PopulateTreeView();
        }

        private void bRemoveSystem_Click(object sender, RoutedEventArgs e)
        {
            // Only top-level items are checked, so a selected rule or consequence row removes
            // nothing; the loop stops at the first match.
            foreach (TreeViewItem trItem in this.tvSystems.Items)
            {
                if (trItem.IsSelected)
                {
                    currentConfig.RemoveSystem((WTSystem)trItem.Tag);
                    PopulateTreeView();
                    break;
                }
            }
        }

        private void rbEnabled_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                // Disabled is the inverse of the enabled button, so checking it stores false.
                this.currentConfig.disabled = !(bool)rbEnabled.IsChecked;
            }
        }

        private void rbDisabled_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                this.currentConfig.disabled = (bool)rbDisabled.IsChecked;
            }
        }

        /// <summary>
        /// A copy of the systems list is handed over, so later edits in this window reach the
        /// live configuration only through another Apply.
        /// </summary>
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            farConfig.description = currentConfig.description;
            farConfig.disabled = currentConfig.disabled;
            farConfig.systems = currentConfig.clone().systems;
            farConfig.halted = false;

            TimedMessageBox.Show(this, "Changes have been applied", 2);
        }

        private void bAddTemplate_Click(object sender, RoutedEventArgs e)
        {
            // The modal template dialog gets the working copy itself; its Closed handler rebuilds
            // the tree from whatever it changed.
            WTApplyTemplate wtTemplateDialog = new WTApplyTemplate(this.currentConfig);
            wtTemplateDialog.Closed += EditDialog_Closed;
            wtTemplateDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wtTemplateDialog.ShowDialog();
        }

        private void bUp_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvSystems.Items)
            {
                if (trItem.IsSelected)
                {
                    WTSystem selectedSystem = (WTSystem)(trItem.Tag);
                    // Swaps the selected system with its predecessor: with systems A, B, C and B
                    // selected, i = 1 matches and the list becomes B, A, C. A selected first
                    // system fails i > 0, so nothing moves.
                    for (int i = 0; i < currentConfig.systems.Count; i++)
                    {
                        if (currentConfig.systems[i].Equals(selectedSystem) && i > 0)
                        {
                            currentConfig.systems[i] = currentConfig.systems[i - 1];
                            currentConfig.systems[i - 1] = selectedSystem;
                            PopulateTreeView();
                            return;
                        }
                    }
                }
            }
        }

        private void bDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvSystems.Items)
            {
                if (trItem.IsSelected)
                {
                    WTSystem selectedSystem = (WTSystem)(trItem.Tag);
                    for (int i = 0; i < currentConfig.systems.Count; i++)
                    {
                        // Mirror of the up move: with A, B, C and B selected the list becomes A,
                        // C, B. The last system stays put because i must be below Count - 1.
                        if (currentConfig.systems[i].Equals(selectedSystem) && i < (currentConfig.systems.Count - 1))
                        {
                            currentConfig.systems[i] = currentConfig.systems[i + 1];
                            currentConfig.systems[i + 1] = selectedSystem;
                            PopulateTreeView();
                            return;
                        }
                    }
                }
            }
        }

        private void bClearConfig_Click(object sender, RoutedEventArgs e)
        {
            if (AaoMessageBox.Show(this, "Do you really want to delete the W+T configuration for this aircraft?", "Wear And Tear simulation", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            
            // With no subscriber the window just closes and nothing is deleted.
            if (OnClearConfig != null)
            {
                OnClearConfig();
            }
            this.Close();
        }

        private void bSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                // A clone, rather than the working copy itself, is added to the template list
                // shared through Definitions.Instance.
                WTConfig newtempl = currentConfig.clone();
                Definitions.Instance.wtTemplatesDB.templates.Add(newtempl);
                TimedMessageBox.Show(this, "Saved as template", 2);
            }
        }

        private void bCopyFromAc_Click(object sender, RoutedEventArgs e)
        {
            // The selection dialog is modal and reports its choice through OnSelect.
            WTSelectConfig selDialog = new WTSelectConfig();
            selDialog.OnSelect += this.SelDialog_OnSelect;
            selDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            selDialog.ShowDialog();  
        }

        /// <summary>
        /// The select dialog hands over a clone, so its system objects are added as they are, and
        /// the tree is rebuilt here.
        /// </summary>
        private void SelDialog_OnSelect(WTConfig _args)
        {
            // Existing systems are dropped first, so the copied systems replace rather than join
            // them.
            currentConfig.systems.Clear();
            currentConfig.systems.AddRange(_args.systems);
            PopulateTreeView();
        }

        #endregion


    }




}
