/*
 * Edits a template's entries through its own lists of cloned entries and hands them to the
 * template only on Save. The constructor clones each of the template's five lists into fields and
 * builds a checkable tree from them; every later action changes those lists and rebuilds the tree
 * with PopulateTreeView. Entries can be added from the current configuration through
 * SelectFromCurrent, deleted or passed to ReplaceDevice by ticking them, or merged in from another
 * template via ApplyTemplate and MergeSelector. Save passes the lists to the template and flags
 * the configuration as changed, while Cancel just closes and drops the working lists.
 */
using TormeLia.SaitekPanels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.Templates
{
    /// <summary>
    /// Interaction logic for TemplateEditor.xaml
    /// </summary>
    public partial class TemplateEditor : Window
    {
        /// <summary>
        /// The template being edited; after construction only BSave_Click and bApplyTemplate_Click
        /// use it.
        /// </summary>
        private AircraftConfiguration templ;
        /// <summary>
        /// These working lists are what the tree shows, and each tree item's Tag is one of their
        /// objects, so removal by reference works.
        /// </summary>
        private List<GlobalAxis> axis = new List<GlobalAxis>();
        private List<GlobalHotkey> buttons = new List<GlobalHotkey>();
        private List<SaitekEvent> overrideSaitekEvents = new List<SaitekEvent>();
        private List<SaitekVariable> overrideSaitekVariables = new List<SaitekVariable>();
        private List<Scripting.AutoScript> autoScripts = new List<Scripting.AutoScript>();
        /// <summary>
        /// Shared counter for SetHashcode on axes and buttons. A template with two axes and three
        /// buttons numbers the axes 0 and 1 and the buttons 2 to 4, and a later merge continues at
        /// 5.
        /// </summary>
        private int localHashcode;

        public TemplateEditor(AircraftConfiguration templ)
        {
            InitializeComponent();
            // Whether the editor stays on top follows the BringToFront setting.
            Topmost = Definitions.Instance.BringToFront;
            this.templ = templ;
            this.Title = "Edit template <" + templ.aircraftId + ">";
            localHashcode = 0;

            foreach (GlobalAxis t in templ.axis)
            {
                GlobalAxis axi = t.Clone();
                axi.SetHashcode(localHashcode++);
                axis.Add(axi);
            }
            foreach (GlobalHotkey t in templ.buttons)
            {
                GlobalHotkey but = t.Clone();
                but.SetHashcode(localHashcode++);
                buttons.Add(but);
            }
            foreach (SaitekPanels.SaitekEvent t in templ.overrideSaitekEvents)
            {
                overrideSaitekEvents.Add(t.Clone());
            }
            foreach (SaitekVariable t in templ.overrideSaitekVariables)
            {
                overrideSaitekVariables.Add(t.Clone());
            }
            foreach (Scripting.AutoScript t in templ.autoScripts)
            {
                autoScripts.Add(t.Clone());
            }
            PopulateTreeView();
            // Adding pulls entries from the current configuration through SelectFromCurrent, so
            // the button is disabled when there is none.
            if (MainWindow.Instance.currentConfig == null)
            {
                this.bAddItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each call builds new items from the working lists, so ticks set before are not carried
        /// over. Groups without entries are left out.
        /// </summary>
        private void PopulateTreeView()
        {
            tvTemplate.Items.Clear();
            CheckableItem axiss = new CheckableItem();
            axiss.Value = "Axis";
            axiss.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            axiss.IsEnabled = true;
            foreach (GlobalAxis axis in this.axis)
            {
                CheckableItem item = new CheckableItem();
                item.Value = axis.Action + " --> " + axis.Assigned;
                item.Tag = axis;
                item.IsEnabled = true;
                axiss.Children.Add(item);
            }
            if (axiss.Children.Count > 0)
            {
                tvTemplate.Items.Add(axiss);
            }

            CheckableItem hotkeys = new CheckableItem();
            hotkeys.Value = "Buttons";
            hotkeys.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            hotkeys.IsEnabled = true;
            foreach (GlobalHotkey hk in buttons)
            {
                CheckableItem item = new CheckableItem();
                // MIDI and joystick entries show just the assignment; other button types get their
                // type name and a colon in front.
                string bt = (hk.ButtonType == BUTTON_TYPE.MIDI || hk.ButtonType == BUTTON_TYPE.JOYSTICK) ? "" : hk.ButtonType.ToString() + ": ";
                item.Value = hk.Action + " --> " + bt + hk.Assigned;
                item.Tag = hk;
                item.IsEnabled = true;
                hotkeys.Children.Add(item);
            }
            if (hotkeys.Children.Count > 0)
            {
                tvTemplate.Items.Add(hotkeys);
            }

            CheckableItem saitekEvents = new CheckableItem();
            saitekEvents.Value = "Override Saitek Events";
            saitekEvents.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            saitekEvents.IsEnabled = true;
            foreach (SaitekEvent seo in overrideSaitekEvents)
            {
                CheckableItem item = new CheckableItem();
                // Each override's label pairs its event with the text of its down event.
                item.Value = seo.sevent.ToString() + " -> " + seo.downEvent.DisplayString;
                item.Tag = seo;
                item.IsEnabled = true;
                saitekEvents.Children.Add(item);
            }
            if (saitekEvents.Children.Count > 0)
            {
                tvTemplate.Items.Add(saitekEvents);
            }

            CheckableItem saitekVariables = new CheckableItem();
            saitekVariables.Value = "Override Saitek Variables";
            saitekVariables.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            saitekVariables.IsEnabled = true;
            foreach (SaitekVariable svo in overrideSaitekVariables)
            {
                CheckableItem item = new CheckableItem();
                item.Value = svo.varId.ToString() + " -> " + svo.lVar;
                item.Tag = svo;
                item.IsEnabled = true;
                saitekVariables.Children.Add(item);
            }
            if (saitekVariables.Children.Count > 0)
            {
                tvTemplate.Items.Add(saitekVariables);
            }

            CheckableItem autoScripts = new CheckableItem();
            autoScripts.Value = "Aircraft AutoScripts";
            autoScripts.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            autoScripts.IsEnabled = true;
            foreach (Scripting.AutoScript scr in this.autoScripts)
            {
                CheckableItem item = new CheckableItem();
                item.Value = scr.scriptId;
                item.Tag = scr;
                item.IsEnabled = true;
                autoScripts.Children.Add(item);
            }
            if (autoScripts.Children.Count > 0)
            {
                tvTemplate.Items.Add(autoScripts);
            }
        }

        /// <summary>
        /// Hands each working list to the template through its Add...Range methods. It then
        /// refreshes every autoscript's script through Definitions before resetting the template's
        /// lists and marking the configuration as changed.
        /// </summary>
        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            templ.AddAxisRange(axis);
            templ.AddButtonRange(buttons);
            templ.AddOverrideSaitekEventsRange(overrideSaitekEvents);
            templ.AddOverrideSaitekVariablesRange(overrideSaitekVariables);
            templ.AddAutoScriptsRange(autoScripts);
            // Loops over the template's autoscripts after the range call and skips any whose
            // myScript is null.
            foreach (Scripting.AutoScript scr in templ.autoScripts)
            {
                if (scr.myScript != null)
                {
                    Definitions.Instance.UpdateScript(scr.myScript, true);
                }
            }
            templ.ResetAllLists();
            Definitions.Instance.configChanged = true;
            Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Appends a clone of the picked entry to the matching working list, so the editor's lists
        /// hold clones rather than the current configuration's own objects. Null, as a group header
        /// would give, is ignored. Saitek variables are not handled here, since SelectFromCurrent
        /// offers none.
        /// </summary>
        private void AddAssignment(object assi)
        {
            if (assi == null)
            {
                return;
            }
            if (assi is GlobalAxis)
            {
                axis.Add(((GlobalAxis)assi).Clone());
            }
            if (assi is GlobalHotkey)
            {
                buttons.Add(((GlobalHotkey)assi).Clone());
            }
            if (assi is SaitekPanels.SaitekEvent)
            {
                overrideSaitekEvents.Add(((SaitekPanels.SaitekEvent)assi).Clone());
            }
            if (assi is Scripting.AutoScript)
            {
                autoScripts.Add(((Scripting.AutoScript)assi).Clone());
            }
            PopulateTreeView();
        }

        /// <summary>
        /// Removes the given object by reference from whichever working list matches its type. It
        /// does not rebuild the tree, so callers call PopulateTreeView afterwards.
        /// </summary>
        private void DeleteAssignment(object assi)
        {
            if (assi == null)
            {
                return;
            }
            if (assi is GlobalAxis)
            {
                axis.Remove((GlobalAxis)assi);
            }
            if (assi is GlobalHotkey)
            {
                buttons.Remove((GlobalHotkey)assi);
            }
            if (assi is SaitekPanels.SaitekEvent)
            {
                overrideSaitekEvents.Remove((SaitekPanels.SaitekEvent)assi);
            }
            if (assi is SaitekPanels.SaitekVariable)
            {
                overrideSaitekVariables.Remove((SaitekPanels.SaitekVariable)assi);
            }
            if (assi is Scripting.AutoScript)
            {
                autoScripts.Remove((Scripting.AutoScript)assi);
            }
        }

        /// <summary>
        /// Deletes every ticked entry from the working lists while walking the tree's items, which
        /// are not changed during the walk, then rebuilds the tree once.
        /// </summary>
        private void bDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckableItem topItem in (System.Collections.IEnumerable)tvTemplate.Items)
            {
                if (topItem.Children != null)
                {
                    foreach (CheckableItem item in topItem.Children)
                    {
                        if (item.IsChecked == true && item.Tag != null)
                        {
                            DeleteAssignment(item.Tag);
                        }
                    }
                }
            }
            PopulateTreeView();
        }

        private void BAddItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the picker modally. Each double-clicked entry there arrives in
            // SelCurr_OnItemSelected and is added at once, so picking the same entry twice adds
            // two copies.
            SelectFromCurrent ctd = new SelectFromCurrent();
            ctd.OnItemSelected += SelCurr_OnItemSelected;
            ctd.Owner = this;
            ctd.ShowDialog();
        }

        private void SelCurr_OnItemSelected(object _args)
        {
            AddAssignment(_args);
            PopulateTreeView();
        }

        /// <summary>
        /// Collects the ticked axes, buttons and autoscripts, ignoring Saitek overrides, and passes
        /// those very working-list objects to ReplaceDevice. Whatever it changes on them therefore
        /// shows up in the lists Save hands to the template.
        /// </summary>
        private void bChangeController_Click(object sender, RoutedEventArgs e)
        {
            List<GlobalAxis> changeAxis = new List<GlobalAxis>();
            List<GlobalHotkey> changeButitons = new List<GlobalHotkey>();
            List<Scripting.AutoScript> changeScripts = new List<Scripting.AutoScript>();
            foreach (CheckableItem topItem in (System.Collections.IEnumerable)tvTemplate.Items)
            {
                if (topItem.Children != null)
                {
                    foreach (CheckableItem item in topItem.Children)
                    {
                        if (item.IsChecked == true && item.Tag != null)
                        {
                            if (item.Tag is GlobalAxis)
                            {
                                changeAxis.Add((GlobalAxis)item.Tag);
                            }
                            if (item.Tag is GlobalHotkey)
                            {
                                changeButitons.Add(((GlobalHotkey)item.Tag));
                            }
                            if (item.Tag is Scripting.AutoScript)
                            {
                                changeScripts.Add(((Scripting.AutoScript)item.Tag));
                            }
                        }
                    }
                }
            }
            int sum = changeAxis.Count + changeButitons.Count + changeScripts.Count;
            // With nothing ticked, a message asks for a selection and the method returns once it
            // is confirmed.
            if (sum == 0)
            {
                if (TormeLia.AaoMessageBox.Show(this, "Please select items first", "Template Editor", MessageBoxButton.OK) == MessageBoxResult.OK) return;
            }            
            ReplaceDevice rd = new ReplaceDevice(changeAxis, changeButitons, changeScripts);
            rd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            rd.ShowDialog();
        }

        private void bApplyTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Opens ApplyTemplate for this template; its choice comes back through
            // CfgDlg_OnApplyAcTemplate.
            if (templ == null) return;
                ApplyTemplate at = new ApplyTemplate(templ, false);
            at.OnApplyAcTemplate += CfgDlg_OnApplyAcTemplate;
            at.Owner = this;
            at.ShowDialog();
        }

        private void CfgDlg_OnApplyAcTemplate(ApplyTemplateCommObj trns)
        {
            // Looks up the chosen template by name. If none is found nothing happens; otherwise
            // MergeSelector lets the user trim it and reports back to MergeSel_OnActionsChosen.
            AircraftConfiguration ftempl = Definitions.Instance.GetTemplate(trns.templateName);
            if (ftempl != null)
            {
                MergeSelector ms = new MergeSelector(ftempl);
                ms.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ms.OnActionsChosen += MergeSel_OnActionsChosen;
                ms.Owner = this;
                ms.ShowDialog();                
            }
        }

        /// <summary>
        /// Appends clones of every entry in the trimmed template to the working lists, numbering
        /// axes and buttons on from localHashcode, then rebuilds the tree.
        /// </summary>
        private void MergeSel_OnActionsChosen(AircraftConfiguration ftempl)
        {
            foreach (GlobalAxis ax in ftempl.axis)
            {
                GlobalAxis axi = ax.Clone();
                axi.SetHashcode(localHashcode++);
                axis.Add(axi);
            }
            foreach (GlobalHotkey bu in ftempl.buttons)
            {
                GlobalHotkey but = bu.Clone();
                but.SetHashcode(localHashcode++);
                buttons.Add(but);
            }
            foreach (SaitekPanels.SaitekEvent se in ftempl.overrideSaitekEvents)
            {
                overrideSaitekEvents.Add(se.Clone());
            }
            foreach (SaitekVariable se in ftempl.overrideSaitekVariables)
            {
                overrideSaitekVariables.Add(se.Clone());
            }
            foreach (Scripting.AutoScript sc in ftempl.autoScripts)
            {
                autoScripts.Add(sc.Clone());
            }
            PopulateTreeView();
        }
    }
}
