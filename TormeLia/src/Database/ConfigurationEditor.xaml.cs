/*
 * Edits a working copy of one aircraft configuration. The constructor clones its axes, buttons,
 * override events and auto scripts into local lists, numbering each cloned axis and button.
 * PopulateTreeView shows the non-empty lists as checkable categories. Delete, controller
 * replacement and template merging act only on these local lists. Save copies them back into the
 * configuration and marks the definitions as changed, while closing without Save leaves the
 * configuration as it was. Template merging runs through two dialogs and three handlers:
 * ApplyTemplate reports a template name, MergeSelector reports the chosen actions, and
 * MergeSel_OnActionsChosen appends clones of them.
 */
using TormeLia.SaitekPanels;
using TormeLia.Scripting;
using TormeLia.Templates;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.Database
{
    /// <summary>
    /// Interaktionslogik für ConfigurationEditor.xaml
    /// </summary>
    public partial class ConfigurationEditor : Window
    {
        /// <summary>
        /// The configuration being edited; it is changed only in BSave_Click.
        /// </summary>
        private AircraftConfiguration myConfig;
        /// <summary>
        /// Counter passed to SetHashcode for each cloned axis and button, shared by both lists and
        /// by later template merges. Example: 2 axes and 3 buttons get 0–1 and 2–4, and the next
        /// merged item gets 5.
        /// </summary>
        private int localHashcode = 0;

        /// <summary>
        /// Working copies shown in the tree; check boxes and Tag refer to these objects, not to the
        /// configuration's own items.
        /// </summary>
        List<GlobalAxis> axis = new List<GlobalAxis>();
        List<GlobalHotkey> buttons = new List<GlobalHotkey>();
        List<SaitekEvent> overrideSaitekEvents = new List<SaitekEvent>();
        List<AutoScript> autoScripts = new List<AutoScript>();
        
        public ConfigurationEditor(AircraftConfiguration config)
        {
            InitializeComponent();
            myConfig = config;
            Title = "Edit template <" + config.aircraftId + ">";                        
            Topmost = Definitions.Instance.BringToFront;
            foreach (GlobalAxis ga in config.axis)
            {
                GlobalAxis ga2 = ga.Clone();
                ga2.SetHashcode(localHashcode++);
                axis.Add(ga2);
            }
            foreach (GlobalHotkey gh in config.buttons)
            {
                GlobalHotkey gh2 = gh.Clone();
                gh2.SetHashcode(localHashcode++);
                buttons.Add(gh2);
            }
            foreach(SaitekEvent se in config.overrideSaitekEvents)
            {
                overrideSaitekEvents.Add(se.Clone());
            }
            foreach (AutoScript script in config.autoScripts)
            {
                autoScripts.Add(script.Clone());
            }
            PopulateTreeView();
        }

        /// <summary>
        /// Rebuilds the tree from scratch, so every check mark is cleared after each change. A
        /// category appears only when it holds at least one item.
        /// </summary>
        private void PopulateTreeView()
        {
            tvTemplate.Items.Clear();
            CheckableItem ciAxis = new CheckableItem();
            ciAxis.Value = "Axis";
            ciAxis.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            ciAxis.IsEnabled = true;
            foreach (GlobalAxis a in axis)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = a.Action + " --> " + a.Assigned;
                ci.Tag = a;
                ci.IsEnabled = true;
                ciAxis.Children.Add(ci);
            }
            if (ciAxis.Children.Count > 0)
            {
                tvTemplate.Items.Add(ciAxis);
            }
            CheckableItem ciButton = new CheckableItem();
            ciButton.Value = "Buttons";
            ciButton.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            ciButton.IsEnabled = true;
            foreach (GlobalHotkey a in buttons)
            {
                CheckableItem ci = new CheckableItem();
                // MIDI and joystick buttons show no prefix; any other button type is prefixed with
                // its enum name followed by ": ".
                string b_type = a.ButtonType != BUTTON_TYPE.MIDI && a.ButtonType != BUTTON_TYPE.JOYSTICK ? a.ButtonType.ToString() + ": " : "";
                ci.Value = a.Action + " --> " + b_type  + a.Assigned;
                ci.Tag = a;
                ci.IsEnabled = true;
                ciButton.Children.Add(ci);
            }
            if (ciButton.Children.Count > 0)
            {
                tvTemplate.Items.Add(ciButton);
            }
            CheckableItem ciSe = new CheckableItem();
            ciSe.Value = "Override Saitek Events";
            ciSe.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            ciSe.IsEnabled = true;
            foreach (SaitekEvent a in overrideSaitekEvents)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = a.sevent.ToString();
                ci.Tag = a;
                ci.IsEnabled = true;
                ciSe.Children.Add(ci);
            }
            if (ciSe.Children.Count > 0)
            {
                tvTemplate.Items.Add(ciSe);
            }
            CheckableItem ciSc = new CheckableItem();
            ciSc.Value = "Aircraft AutoScripts";
            ciSc.Children = new System.Collections.ObjectModel.ObservableCollection<CheckableItem>();
            ciSc.IsEnabled = true;
            foreach (AutoScript a in autoScripts)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = a.scriptId;
                ci.Tag = a;
                ci.IsEnabled = true;
                ciSc.Children.Add(ci);
            }
            if (ciSc.Children.Count > 0)
            {
                tvTemplate.Items.Add(ciSc);
            }
        }

        private void BSave_Click(object sender, RoutedEventArgs e)
        {
            // Clear and AddRange keep the configuration's own list instances, which now hold the
            // working objects themselves rather than further copies.
            myConfig.axis.Clear();
            myConfig.axis.AddRange(axis);
            myConfig.buttons.Clear();
            myConfig.buttons.AddRange(buttons);
            myConfig.overrideSaitekEvents.Clear();
            myConfig.overrideSaitekEvents.AddRange(overrideSaitekEvents);
            myConfig.autoScripts.Clear();
            myConfig.autoScripts.AddRange(autoScripts);
            // Each script with a myScript value is passed to UpdateScript before ResetAllLists
            // runs and the change flag is set.
            foreach (AutoScript script in myConfig.autoScripts)
            {
                if (script.myScript != null)
                    Definitions.Instance.UpdateScript(script.myScript, true);
            }
            myConfig.ResetAllLists();
            Definitions.Instance.configChanged = true;
            Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Tests each type in turn and removes the object from the list whose type it matches.
        /// </summary>
        private void DeleteAssignment(object assi)
        {
            if (assi != null)
            {
                if (assi is GlobalAxis)
                    axis.Remove((GlobalAxis)assi);
                if (assi is GlobalHotkey)
                    buttons.Remove((GlobalHotkey)assi);
                if (assi is SaitekEvent)
                    overrideSaitekEvents.Remove((SaitekEvent)assi);
                if (assi is AutoScript)
                    autoScripts.Remove((AutoScript)assi);
            }
        }
        
        private void bDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // Items are removed from the working lists, not from the tree collections being looped
            // over, so the loop is not disturbed; the rebuild afterwards drops them from view.
            foreach (CheckableItem hri in tvTemplate.Items)
            {
                if (hri.Children != null)
                {
                    foreach (CheckableItem ri in hri.Children)
                    {
                        if (ri.IsChecked && ri.Tag != null)
                        {
                            DeleteAssignment(ri.Tag);
                        }
                    }
                }
            }
            PopulateTreeView();
        }

        private void bChangeController_Click(object sender, RoutedEventArgs e)
        {
            // Override Saitek events are never collected, so ReplaceDevice sees only axes, buttons
            // and scripts.
            List<GlobalAxis> ga_list = new List<GlobalAxis>();
            List<GlobalHotkey> gh_list = new List<GlobalHotkey>();
            List<AutoScript> scr_list = new List<AutoScript>();
            foreach (CheckableItem hri in tvTemplate.Items)
            {
                if (hri.Children != null)
                {
                    foreach (CheckableItem ri in hri.Children)
                    {
                        if (ri.IsChecked && ri.Tag != null)
                        {
                            if (ri.Tag is GlobalAxis)
                                ga_list.Add((GlobalAxis)ri.Tag);
                            if (ri.Tag is GlobalHotkey)
                                gh_list.Add((GlobalHotkey)ri.Tag);
                            if (ri.Tag is AutoScript)
                                scr_list.Add((AutoScript)ri.Tag);
                        }
                    }
                }
            }
            // With nothing checked, a message box is shown, and the method returns when the box
            // reports OK.
            if (ga_list.Count + gh_list.Count + scr_list.Count == 0)
            {
                if (AaoMessageBox.Show(this, "Please select items first", "Config Editor", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    return;
                }
            }
            // ReplaceDevice receives the working objects themselves, not clones, and the tree is
            // not rebuilt after the dialog closes.
            ReplaceDevice rd = new ReplaceDevice(ga_list, gh_list, scr_list);
            rd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            rd.ShowDialog();
        }

        private void bApplyTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (myConfig == null)
                return;
            // The result arrives through OnApplyAcTemplate, handled by CfgDlg_OnApplyAcTemplate,
            // rather than through ShowDialog's return value.
            ApplyTemplate apc = new ApplyTemplate(myConfig, false);
            apc.OnApplyAcTemplate += new ApplyTemplate.ApplyAcTemplateDelegate(CfgDlg_OnApplyAcTemplate);
            apc.Owner = this;
            apc.ShowDialog();
        }

        private void CfgDlg_OnApplyAcTemplate(ApplyTemplateCommObj trns)
        {
            //OK! So let's start with importing the actions of the template
            AircraftConfiguration ftempl = Definitions.Instance.GetTemplate(trns.templateName);
            // A template name that GetTemplate cannot resolve ends the merge without opening
            // another dialog.
            if (ftempl != null)
            {
                // The chosen actions come back through OnActionsChosen as a configuration passed
                // to MergeSel_OnActionsChosen.
                MergeSelector msel = new MergeSelector(ftempl);
                msel.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                msel.OnActionsChosen += new MergeSelector.TemplateActionDelegate(MergeSel_OnActionsChosen);
                msel.Owner = this;
                msel.ShowDialog();
            }
        }

        private void MergeSel_OnActionsChosen(AircraftConfiguration ftempl)
        {
            // Template items are appended to the existing ones without any duplicate check, each
            // as a clone with the next local number, so applying the same template twice lists its
            // items twice.
            foreach (GlobalAxis ga in ftempl.axis)
            {
                GlobalAxis ga2 = ga.Clone();
                ga2.SetHashcode(localHashcode++);
                axis.Add(ga2);
            }
            foreach (GlobalHotkey gh in ftempl.buttons)
            {
                GlobalHotkey gh2 = gh.Clone();
                gh2.SetHashcode(localHashcode++);
                buttons.Add(gh2);
            }
            foreach (SaitekEvent se in ftempl.overrideSaitekEvents)
            {
                overrideSaitekEvents.Add(se.Clone());
            }
            foreach (AutoScript script in ftempl.autoScripts)
            {
                autoScripts.Add(script.Clone());
            }
            PopulateTreeView();
        }        
    }
}
