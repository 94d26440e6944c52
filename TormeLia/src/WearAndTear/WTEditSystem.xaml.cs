/*
 * Edits one WTSystem in place: its description, optional variable name, rules and consequences are
 * changed on the object passed to the constructor, with no copy and no apply step. Two tree views
 * show each rule and each consequence as a node whose Tag holds the object, with untagged child
 * rows listing its fields. Each view is rebuilt and fully expanded after every change to its list.
 * Double-clicking a rule or consequence opens a non-modal child editor, but only while no other
 * child editor is open; its Closed handler clears the field and rebuilds the matching view.
 * Closing this window also closes an open child editor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.WearAndTear
{
    public partial class WTEditSystem : Window
    {
        /// <summary>
        /// Edited directly, so the caller's object sees every change as it is made, including text
        /// typed into the boxes.
        /// </summary>
        private WTSystem currentSystem;
        /// <summary>
        /// Open rule editor or null; together with editConsqDialog it allows only one child editor
        /// at a time.
        /// </summary>
        private WTEditRule editRuleDialog;
        private WTEditConsequence editConsqDialog;
        /// <summary>
        /// These two flags tell the toggle buttons what to do next; the populate methods set them
        /// true because they expand every node.
        /// </summary>
        private bool rulesExpanded = true;
        private bool consequencesExpanded = true;

        public WTEditSystem(WTSystem currentSystem)
        {
            InitializeComponent();
            this.Loaded += WTEditConfig_Loaded;
            this.Closing += WTEditSystem_Closing;
            this.currentSystem = currentSystem;
        }

        private void WTEditSystem_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (editRuleDialog != null)
                editRuleDialog.Close();
            if (editConsqDialog != null)
                editConsqDialog.Close();
        }

        private void WTEditConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting the text boxes fires their TextChanged handlers, which write the same values
            // back to currentSystem.
            this.tbSystemDesc.Text = currentSystem.description;
            // The variable box is filled and the checkbox ticked only when a name exists;
            // otherwise the checkbox keeps its XAML state.
            if (!String.IsNullOrEmpty(currentSystem.lvar))
            {
                this.tbLVar.Text = currentSystem.lvar;
                this.cbLVar.IsChecked = true;
            }

            PopulateRuleView();
            PopulateConsequenceView();
        }

        private void PopulateRuleView()
        {
            // Rebuilt from scratch, so any selection in the rule view is lost after each rebuild.
            tvRules.Items.Clear();
            if (currentSystem != null && currentSystem.rules != null)
            {
                foreach (WTRule rule in currentSystem.rules)
                {
                    // Top-level rows carry the WTRule in Tag; the detail rows below have no Tag,
                    // which is how remove, move and double-click tell them apart.
                    TreeViewItem tvRuleItem = new TreeViewItem();
                    tvRuleItem.Header = rule.description;
                    tvRuleItem.Tag = rule;

                    TreeViewItem ti = new TreeViewItem();
                    // Frequency is always listed; the two script rows appear only when their text
                    // is non-empty.
                    ti.Header = "Frequency: " + Convert.ToString(rule.frequency);
                    tvRuleItem.Items.Add(ti);

                    if (!String.IsNullOrEmpty(rule.valuescript))
                    {
                        ti = new TreeViewItem();
                        ti.Header = "Value Script: " + rule.valuescript;
                        tvRuleItem.Items.Add(ti);
                    }

                    if (!String.IsNullOrEmpty(rule.updatescript))
                    {
                        ti = new TreeViewItem();
                        ti.Header = "Update Script: " + rule.updatescript;
                        tvRuleItem.Items.Add(ti);
                    }

                    tvRules.Items.Add(tvRuleItem);
                }
            }
            // Expanding after the rebuild shows the details at once and puts the toggle back into
            // its collapse state.
            ExpandTreeviewItems(this.tvRules);
            rulesExpanded = true;
        }

        private void PopulateConsequenceView()
        {
            tvConsequences.Items.Clear();
            if (currentSystem != null && currentSystem.consequences != null)
            {
                foreach (WTConsequence consq in currentSystem.consequences)
                {
                    TreeViewItem tvConsqItem = new TreeViewItem();
                    tvConsqItem.Header = consq.description;
                    tvConsqItem.Tag = consq;

                    TreeViewItem ti = new TreeViewItem();
                    // Only thresholdMin is shown; a null script is displayed as an empty string.
                    ti.Header = "Threshold: " + Convert.ToString(consq.thresholdMin);
                    tvConsqItem.Items.Add(ti);

                    ti = new TreeViewItem();
                    ti.Header = "Script: " + (consq.script != null ? consq.script : "");
                    tvConsqItem.Items.Add(ti);

                    ti = new TreeViewItem();
                    ti.Header = "Continuous: " + (consq.continuous ? "true" : "false");
                    tvConsqItem.Items.Add(ti);

                    ti = new TreeViewItem();
                    ti.Header = "Fired: " + (consq.fired ? "true" : "false");
                    tvConsqItem.Items.Add(ti);

                    tvConsequences.Items.Add(tvConsqItem);

                }
            }
            ExpandTreeviewItems(this.tvConsequences);
            consequencesExpanded = true;
        }


        private void ExpandTreeviewItems(TreeView tv)
        {
            // Only top-level nodes change state; detail rows have no children, so one level shows
            // or hides everything.
            foreach (TreeViewItem tvItem in tv.Items)
            {
                tvItem.IsExpanded = true;
                foreach (object item in tvItem.Items)
                {
                    TreeViewItem subItem = (TreeViewItem)item;
                    tvItem.IsExpanded = true;
                }
            }
        }

        private void CollapseTreeviewItems(TreeView tv)
        {
            foreach (TreeViewItem tvItem in tv.Items)
            {
                tvItem.IsExpanded = false;
                foreach (object item in tvItem.Items)
                {
                    TreeViewItem subItem = (TreeViewItem)item;
                    tvItem.IsExpanded = false;
                }
            }
        }

        #region Events

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem)
            {
                Object o = ((TreeViewItem)sender).Tag;

                // Detail rows have a null Tag and match neither type, so double-clicking them
                // opens nothing.
                if (o is WTRule)
                {
                    // A new editor opens only while neither child editor is open.
                    if (editRuleDialog == null && editConsqDialog == null)
                    {
                        editRuleDialog = new WTEditRule((WTRule)o);
                        editRuleDialog.Closed += EditRuleDialog_Closed;
                        editRuleDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        editRuleDialog.Show();
                    }
                }

                if (o is WTConsequence)
                {
                    if (editRuleDialog == null && editConsqDialog == null)
                    {
                        editConsqDialog = new WTEditConsequence((WTConsequence)o);
                        editConsqDialog.Closed += EditConsqDialog_Closed;
                        editConsqDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        editConsqDialog.Show();
                    }
                }
            }
            e.Handled = true;
        }

        private void EditRuleDialog_Closed(object sender, System.EventArgs e)
        {
            // Clearing the field lets the next double-click open an editor, and the rebuild shows
            // the edited rule.
            editRuleDialog = null;
            PopulateRuleView();
        }

        private void EditConsqDialog_Closed(object sender, System.EventArgs e)
        {
            editConsqDialog = null;
            PopulateConsequenceView();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bAddConsequence_Click(object sender, RoutedEventArgs e)
        {
            WTConsequence tmpConstq = new WTConsequence();
            tmpConstq.description = "new";
            // Requires a non-null consequences list; systems added in WTEditConfig are created
            // with one.
            currentSystem.consequences.Add(tmpConstq);
            PopulateConsequenceView();
        }

        private void bRemoveConsequence_Click(object sender, RoutedEventArgs e)
        {
            if (tvConsequences.SelectedItem != null)
            {
                // The selection may be a detail row whose Tag is null, in which case nothing is
                // removed.
                if (((TreeViewItem)tvConsequences.SelectedItem).Tag is WTConsequence)
                {
                    WTConsequence tmp = (WTConsequence)((TreeViewItem)tvConsequences.SelectedItem).Tag;
                    currentSystem.consequences.Remove(tmp);
                    PopulateConsequenceView();
                }
            }
        }

        /* RULES */
        /*********************************************************************************/
        private void bAddRule_Click(object sender, RoutedEventArgs e)
        {
            WTRule tmpRule = new WTRule();
            tmpRule.description = "new";
            // New rules start with frequency 1, shown in the tree as "Frequency: 1".
            tmpRule.frequency = 1;
            // Requires a non-null rules list, like the consequence add above.
            currentSystem.rules.Add(tmpRule);
            PopulateRuleView();
        }

        private void bRemoveRule_Click(object sender, RoutedEventArgs e)
        {
            if (tvRules.SelectedItem != null)
            {
                if (((TreeViewItem)tvRules.SelectedItem).Tag is WTRule)
                {
                    WTRule tmp = (WTRule)((TreeViewItem)tvRules.SelectedItem).Tag;
                    currentSystem.rules.Remove(tmp);
                    PopulateRuleView();
                }
            }
        }
        #endregion

        private void bReset_Click(object sender, RoutedEventArgs e)
        {
            if (currentSystem != null)
            {
                // Both views are rebuilt afterwards so that they show the system as Reset leaves
                // it.
                currentSystem.Reset();
                PopulateRuleView();
                PopulateConsequenceView();
            }
        }

        private void tbSystemDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Written on every keystroke; there is no cancel, so the caller sees the text as
            // typed.
            if (currentSystem != null)
                currentSystem.description = this.tbSystemDesc.Text;
        }

        private void bCollapseRules_Click(object sender, RoutedEventArgs e)
        {
            // The flag decides the direction: the first click after a rebuild collapses, the next
            // one expands.
            if (rulesExpanded)
            {
                CollapseTreeviewItems(this.tvRules);
                rulesExpanded = false;
            }
            else
            {
                ExpandTreeviewItems(this.tvRules);
                rulesExpanded = true;
            }
        }

        private void bCollapseConsq_Click(object sender, RoutedEventArgs e)
        {
            if (consequencesExpanded)
            {
                CollapseTreeviewItems(this.tvConsequences);
                consequencesExpanded = false;
            }
            else
            {
                ExpandTreeviewItems(this.tvConsequences);
                consequencesExpanded = true;
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only enables the box; lvar is unchanged until the text changes.
            this.tbLVar.IsEnabled = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the text fires tbLVar_TextChanged, which stores an empty string in lvar, so
            // unticking removes the variable from the system.
            this.tbLVar.Text = "";
            this.tbLVar.IsEnabled = false;
        }

        private void tbLVar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change, including those from Loaded and from unticking the checkbox, is
            // written straight to lvar.
            currentSystem.lvar = this.tbLVar.Text;

        }

        private void bRuleUp_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvRules.Items)
            {
                if (trItem.IsSelected)
                {
                    WTRule selectedRule = (WTRule)(trItem.Tag);
                    // Swaps with the previous rule: rules R1, R2, R3 with R3 selected give R1, R3,
                    // R2. A selected first rule stays since i > 0 fails, and a selected detail row
                    // moves nothing because only top-level rows are checked.
                    for (int i = 0; i < currentSystem.rules.Count; i++)
                    {
                        if (currentSystem.rules[i].Equals(selectedRule) && i > 0)
                        {
                            currentSystem.rules[i] = currentSystem.rules[i - 1];
                            currentSystem.rules[i - 1] = selectedRule;
                            PopulateRuleView();
                            return;
                        }
                    }
                }
            }
        }

        private void bRuleDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvRules.Items)
            {
                if (trItem.IsSelected)
                {
                    WTRule selectedRule = (WTRule)(trItem.Tag);
                    for (int i = 0; i < currentSystem.rules.Count; i++)
                    {
                        // Same swap downwards: with R1 selected the list becomes R2, R1, R3; the
                        // last rule cannot move since i must be below Count - 1.
                        if (currentSystem.rules[i].Equals(selectedRule) && i < (currentSystem.rules.Count - 1))
                        {
                            currentSystem.rules[i] = currentSystem.rules[i + 1];
                            currentSystem.rules[i + 1] = selectedRule;
                            PopulateRuleView();
                            return;
                        }
                    }
                }
            }
        }

        private void bConsqUp_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvConsequences.Items)
            {
                if (trItem.IsSelected)
                {
                    WTConsequence selectedConsq = (WTConsequence)(trItem.Tag);
                    for (int i = 0; i < currentSystem.consequences.Count; i++)
                    {
                        // Consequences move the same way as rules: C1, C2 with C2 selected becomes
                        // C2, C1.
                        if (currentSystem.consequences[i].Equals(selectedConsq) && i > 0)
                        {
                            currentSystem.consequences[i] = currentSystem.consequences[i - 1];
                            currentSystem.consequences[i - 1] = selectedConsq;
                            PopulateConsequenceView();
                            return;
                        }
                    }
                }
            }
        }

        private void bConsqDown_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem trItem in this.tvConsequences.Items)
            {
                if (trItem.IsSelected)
                {
                    WTConsequence selectedConsq = (WTConsequence)(trItem.Tag);
                    for (int i = 0; i < currentSystem.consequences.Count; i++)
                    {
                        // Downward move for consequences: C1, C2 with C1 selected becomes C2, C1,
                        // and the last one stays.
                        if (currentSystem.consequences[i].Equals(selectedConsq) && i < (currentSystem.consequences.Count - 1))
                        {
                            currentSystem.consequences[i] = currentSystem.consequences[i + 1];
                            currentSystem.consequences[i + 1] = selectedConsq;
                            PopulateConsequenceView();
                            return;
                        }
                    }
                }
            }
        }
    }
}
