/*
 * Lets the user edit a wear-and-tear configuration through a working copy, and writes that copy
 * back only when Apply is pressed. The constructor clones the passed configuration into
 * currentConfig, and every tree edit, reorder, add, remove and applied template works on that
 * clone. The tree view is rebuilt from currentConfig after each change. The passed configuration's
 * halted flag is set while a system editor is open and cleared on Apply or when this window
 * closes. Only one system editor can be open at a time; its Closed handler clears the reference
 * and refreshes the tree.
 */
namespace TormeLia.WearAndTear {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using TormeLia;
    using System.Windows.Input;
    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for WTEditTemplate.xaml
    /// </summary>
    public partial class WTEditTemplate : Window {

        /// <summary>
        /// The configuration handed in by the caller; it is changed only in bApply_Click and the
        /// halted flag.
        /// </summary>
        private WTConfig farConfig;
        /// <summary>
        /// Working clone that all edits in this window go to until Apply copies them across.
        /// </summary>
        private WTConfig currentConfig;
        public WTEditTemplate(WTConfig farConfig) {
            InitializeComponent();
            this.Loaded += WTEditConfig_Loaded;
            this.Closing += WTEditConfig_Closing;
            this.farConfig = farConfig;
            this.currentConfig = farConfig.clone();
        }

        /// <summary>
        /// Clears halted even if the user never pressed Apply. It also closes any open system
        /// editor, whose Closed handler then resets editDialog and rebuilds the tree.
        /// </summary>
        private void WTEditConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.farConfig.halted = false;
            if (this.editDialog != null)
            {
                this.editDialog.Close();
            }
            
        }

        private void WTEditConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // The title comes from the caller's configuration, and Apply writes the text box back
            // to it.
            this.tbTitle.Text = this.farConfig.description;
            this.PopulateTreeView();

        }

        /// <summary>
        /// Rebuilds the whole tree. There is one top-level item per system and one child per rule
        /// and per consequence. Each item's Tag holds the model object, and the click handlers use
        /// it to find what was selected. A null configuration, systems list, rules list or
        /// consequences list yields no items at that level.
        /// </summary>
        private void PopulateTreeView()
        {
            this.tvSystems.Items.Clear();
            if (this.currentConfig != null && this.currentConfig.systems != null)
            {
                foreach (WTSystem sys in this.currentConfig.systems)
                {
                    TreeViewItem item = new TreeViewItem();
                    item.Header = sys.description;
                    item.Tag = sys;

                    if (sys.rules != null)
                    {
                        foreach (WTRule r in sys.rules)
                        {
                            TreeViewItem ri = new TreeViewItem();
                            ri.Header = "Rule: " + r.description;
                            ri.Tag = r;
                            item.Items.Add(ri);
                        }
                    }

                    if (sys.consequences != null)
                    {
                        foreach (WTConsequence c in sys.consequences)
                        {
                            TreeViewItem ci = new TreeViewItem();
                            ci.Header = "Consequence: " + c.description;
                            ci.Tag = c;
                            item.Items.Add(ci);
                        }
                    }


                    this.tvSystems.Items.Add(item);
                }
            }
        }


        /// <summary>
        /// Opens a non-modal system editor for a double-clicked system item. The editDialog check
        /// blocks a second editor while one is open.
        /// </summary>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem && this.editDialog == null)
            {
                TreeViewItem item = (TreeViewItem)sender;
                Object o = item.Tag;
                if (o != null && o is WTSystem)
                {
                    this.farConfig.halted = true;
                    this.editDialog = new WTEditSystem((WTSystem)o);
                    this.editDialog.Closed += EditDialog_Closed;
                    this.editDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.editDialog.Show();
                }
            }
            // Marking the event handled stops the bubbling double-click from reaching parent
            // items. Without it, a double-click on a rule or consequence child would also trigger
            // its system item and open an editor.
            e.Handled = true;
        }

        /// <summary>
        /// The system editor that is open, or null; a second one can be opened only while this is
        /// null.
        /// </summary>
        WTEditSystem editDialog;

        private void EditDialog_Closed(object sender, EventArgs e)
        {
            this.editDialog = null;
            PopulateTreeView();
        }

        private void bCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem item in this.tvSystems.Items)
            {
                this.CollapseTreeviewItems(item);
            }
        }

        /// <summary>
        /// Recursively collapses an item and every descendant that has children.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;
            foreach (TreeViewItem item in Item.Items)
            {
                item.IsExpanded = false;
                if (item.HasItems)
                {
                    this.CollapseTreeviewItems(item);
                }
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bAddSystem_Click(object sender, RoutedEventArgs e)
        {
            WTSystem sys = new WTSystem();
            sys.description = "new";
            sys.rules = new List<WTRule>();
            sys.consequences = new List<WTConsequence>();
            this.currentConfig.AddSystem(sys);
            this.PopulateTreeView();
        }

        /// <summary>
        /// Only top-level items are scanned, so nothing is removed when a rule or consequence child
        /// is selected. The break is needed because PopulateTreeView has just cleared and refilled
        /// the collection being enumerated.
        /// </summary>
        private void bRemoveSystem_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem item in this.tvSystems.Items)
            {
                if (item.IsSelected)
                {
                    Object o = item.Tag;

                    this.currentConfig.RemoveSystem((WTSystem)o);

                    this.PopulateTreeView();
                    break;
                }
            }


        }

        /// <summary>
        /// Copies the title, disabled flag and systems from the working copy to the caller's
        /// configuration and clears halted; the window stays open.
        /// </summary>
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            this.farConfig.description = this.tbTitle.Text;
            this.farConfig.disabled = this.currentConfig.disabled;
            this.farConfig.systems = this.currentConfig.systems;
            this.farConfig.halted = false;
        }

        private void bAddTemplate_Click(object sender, RoutedEventArgs e) {
            // The template dialog is modal and changes currentConfig directly. Sharing
            // EditDialog_Closed makes the tree rebuild once it closes.
            WTApplyTemplate app = new WTApplyTemplate(this.currentConfig);
            app.Closed += EditDialog_Closed;
            app.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            app.ShowDialog();
        }


        /// <summary>
        /// Moves the selected system one place earlier by swapping it with its predecessor. For
        /// example, [A, B, C] with B selected becomes [B, A, C]. The first system stays where it
        /// is, and a selected child item matches no top-level item, so nothing moves.
        /// </summary>
        private void bUp_Click(object sender, RoutedEventArgs e)
        {
            foreach (TreeViewItem item in this.tvSystems.Items)
            {
                if (item.IsSelected)
                {
                    Object o = item.Tag;
                    WTSystem s = (WTSystem)o;

                    for (int i = 0; i < currentConfig.systems.Count; i++)
                    {
                        // The position is found with the system's own Equals and not by reference.
                        if (currentConfig.systems[i].Equals(s))
                        {
                            if (i > 0)
                            {
                                this.currentConfig.systems[i] = this.currentConfig.systems[i - 1];
                                this.currentConfig.systems[i - 1] = s;
                                this.PopulateTreeView();
                            }

                            break;
                        }
                    }
                    break;
                }
            }
        }


        /// <summary>
        /// Mirror of bUp_Click: swaps the selected system with its successor. For example, [A, B,
        /// C] with B selected becomes [A, C, B], and the last system stays put.
        /// </summary>
        private void bDown_Click(object sender, RoutedEventArgs e)
        {

            foreach (TreeViewItem item in this.tvSystems.Items)
            {
                if (item.IsSelected)
                {
                    Object o = item.Tag;
                    WTSystem s = (WTSystem)o;

                    for (int i = 0; i < currentConfig.systems.Count; i++)
                    {
                        if (currentConfig.systems[i].Equals(s))
                        {
                            if (i < this.currentConfig.systems.Count - 1)
                            {
                                this.currentConfig.systems[i] = this.currentConfig.systems[i + 1];
                                this.currentConfig.systems[i + 1] = s;
                                this.PopulateTreeView();
                            }

                            break;
                        }
                    }
                    break;
                }
            }
        }
    }
}
