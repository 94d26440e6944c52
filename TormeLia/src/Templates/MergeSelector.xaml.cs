/*
 * Lets the user pick which parts of a template go into a merge. The constructor stores the result
 * of CloneTo on the given configuration. The Loaded handler builds a checkable tree of its
 * buttons, axes, Saitek event overrides and autoscripts, and enables a layout checkbox for each
 * layout GUID that is set. BMerge_Click then strips unchecked entries and unticked layouts from
 * that stored configuration, calls ResetAllLists and passes it to OnActionsChosen subscribers
 * before closing. Closing by any other route raises no event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Controls.CheckBox;

namespace TormeLia.Templates
{
    /// <summary>
    /// Interaction logic for MergeSelector.xaml
    /// </summary>
    public partial class MergeSelector : Window
    {
        public delegate void TemplateActionDelegate(AircraftConfiguration ttm);
        /// <summary>
        /// Raised from BMerge_Click with the trimmed configuration; TemplateEditor subscribes so it
        /// can add the chosen entries to the template being edited.
        /// </summary>
        public event TemplateActionDelegate OnActionsChosen;

        /// <summary>
        /// Every tree item's Tag points into this configuration, and BMerge_Click removes entries
        /// from its lists, so the tree and this object must stay paired.
        /// </summary>
        private AircraftConfiguration templateToMerge;

        public MergeSelector(AircraftConfiguration ttm)
        {
            InitializeComponent();
            Loaded += ScriptExporter_Loaded;
            // Keeps the CloneTo result, so every later removal acts on that object rather than
            // through the caller's ttm reference.
            templateToMerge = ttm.CloneTo("cloned");
        }

        private void ScriptExporter_Loaded(object sender, RoutedEventArgs e)
        {
            List<CheckableItem> subs = new List<CheckableItem>();
            CheckableItem topItem = new CheckableItem();
            topItem.Value = "Buttons";
            topItem.IsChecked = true;
            topItem.Children = new ObservableCollection<CheckableItem>();
            int hashcode = 0;
            foreach (GlobalHotkey button in templateToMerge.buttons)
            {
                // The counter runs on across the buttons and then the axes, so every entry gets a
                // distinct number: with three buttons they get 0, 1 and 2, and the first axis gets
                // 3.
                button.hashcode = hashcode++;
                CheckableItem item = new CheckableItem();
                item.IsChecked = true;
                // A non-empty label wins. Otherwise the text is built from the down event, then
                // the up event on a new line, then a VK marker. For example, a button with only a
                // down event and a virtual key shows "↓ " plus the event text and " (VK)"; one
                // with only a virtual key shows "VK: " plus its assigned event.
                if ((button.Label != null) && (button.Label.Length > 0))
                {
                    item.Value = button.Label;
                }
                else
                {
                    if (button.downEvent != null)
                    {
                        item.Value = "↓ " + button.downEvent.DisplayString;
                    }
                    if (button.upEvent != null)
                    {
                        if (item.Value.Length == 0)
                        {
                            item.Value = "↑ " + button.upEvent.DisplayString;
                        }
                        else
                        {
                            item.Value += "\n↑ " + button.upEvent.DisplayString;
                        }
                    }
                    if (button.HasVirtualKey())
                    {
                        if (item.Value.Length == 0)
                        {
                            item.Value = "VK: " + button.AssignedVirtualEvent;
                        }
                        else
                        {
                            item.Value += " (VK)";
                        }
                    }
                }
                // The Tag keeps the button object itself so BMerge_Click can remove it by
                // reference.
                item.Tag = button;
                topItem.Children.Add(item);
            }
            // Groups with no entries are left out of the tree, so the merge loop only sees groups
            // that have children.
            if (topItem.Children.Count > 0)
            {
                subs.Add(topItem);
            }
            topItem = new CheckableItem();
            topItem.Value = "Axis";
            topItem.IsChecked = true;
            topItem.Children = new ObservableCollection<CheckableItem>();
            foreach (GlobalAxis axis in templateToMerge.axis)
            {
                axis.hashcode = hashcode++;
                CheckableItem item = new CheckableItem();
                item.IsChecked = true;
                if (axis.Label != null && axis.Label.Length > 0)
                {
                    item.Value = axis.Label;
                }
                else
                {
                    item.Value = axis.assignedAxis.Label;
                }
                // A virtual key or virtual axis replaces the text chosen above, even a label, with
                // the assigned virtual event prefixed by an arrow for its trigger direction; a
                // direction other than the three listed gets no arrow.
                if (axis.assignedAxis.HasVirtualKey()
                    || axis.assignedAxis.HasVirtualAxis())
                {
                    item.Value = axis.assignedAxis.AssignedVirtualEvent;
                    switch (axis.assignedAxis.triggerDir)
                    {
                        case TRIGGER_DIRECTION.BOTH: item.Value = "↓↑ " + item.Value; break;
                        case TRIGGER_DIRECTION.UP: item.Value = "↑ " + item.Value; break;
                        case TRIGGER_DIRECTION.DOWN: item.Value = "↓ " + item.Value; break;
                    }
                }
                item.Tag = axis;
                topItem.Children.Add(item);
            }
            if (topItem.Children.Count > 0)
            {
                subs.Add(topItem);
            }
            topItem = new CheckableItem();
            topItem.Value = "SaitekEvent override";
            topItem.IsChecked = true;
            topItem.Children = new ObservableCollection<CheckableItem>();
            foreach (SaitekPanels.SaitekEvent se in templateToMerge.overrideSaitekEvents)
            {
                CheckableItem item = new CheckableItem();
                item.IsChecked = true;
                item.Value = se.sevent.ToString();
                item.Tag = se;
                topItem.Children.Add(item);
            }
            if (topItem.Children.Count > 0)
            {
                subs.Add(topItem);
            }
            topItem = new CheckableItem();
            topItem.Value = "Autoscripts";
            topItem.IsChecked = true;
            topItem.Children = new ObservableCollection<CheckableItem>();
            foreach (Scripting.AutoScript scr in templateToMerge.autoScripts)
            {
                CheckableItem item = new CheckableItem();
                item.IsChecked = true;
                item.Value = scr.scriptId;
                item.Tag = scr;
                topItem.Children.Add(item);
            }
            if (topItem.Children.Count > 0)
            {
                subs.Add(topItem);
            }

            // Each layout checkbox is ticked and enabled only when the matching GUID is set; with
            // an empty GUID it keeps its initial state.
            if (!templateToMerge.desktopGaugesTemplateGuid.Equals(Guid.Empty))
            {
                cbDesktopFipsLayout.IsChecked = true;
                cbDesktopFipsLayout.IsEnabled = true;
            }

            if (!templateToMerge.webGaugesTemplateGuid.Equals(Guid.Empty))
            {
                cbWebFipsLayout.IsChecked = true;
                cbWebFipsLayout.IsEnabled = true;
            }

            if (!templateToMerge.desktopWebsTemplateGuid.Equals(Guid.Empty))
            {
                cbDeskWebLayout.IsChecked = true;
                cbDeskWebLayout.IsEnabled = true;
            }

            // Assigning the list binds the tree; BMerge_Click reads the same list back through
            // ItemsSource.
            tvItems.ItemsSource = subs;
        }

        private void Tmb_Closed(object sender, EventArgs e)
        {
            Close();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BMerge_Click(object sender, RoutedEventArgs e)
        {
            // Only unchecked children are acted on; each Tag is tested against all four entry
            // types and removed from the matching list of the stored configuration.
            foreach (CheckableItem topItem in (IEnumerable<CheckableItem>)tvItems.ItemsSource)
            {
                if (topItem.Children != null)
                {
                    foreach (CheckableItem item in topItem.Children)
                    {
                        if (item.IsChecked == false && item.Tag != null)
                        {
                            if (item.Tag is GlobalHotkey)
                            {
                                this.templateToMerge.buttons.Remove(((GlobalHotkey)item.Tag));
                            }
                            if (item.Tag is GlobalAxis)
                            {
                                this.templateToMerge.axis.Remove((GlobalAxis)item.Tag);
                            }
                            if (item.Tag is SaitekPanels.SaitekEvent)
                            {
                                this.templateToMerge.overrideSaitekEvents.Remove((SaitekPanels.SaitekEvent)item.Tag);
                            }
                            if (item.Tag is Scripting.AutoScript)
                            {
                                this.templateToMerge.autoScripts.Remove((Scripting.AutoScript)item.Tag);
                            }
                        }
                    }
                }                
            }

            // A layout GUID is cleared only if it was set and its checkbox was unticked; an empty
            // GUID stays empty whatever the box shows.
            if (!templateToMerge.desktopGaugesTemplateGuid.Equals(Guid.Empty))
            {
                if (!cbDesktopFipsLayout.IsChecked.Value)
                {
                    templateToMerge.desktopGaugesTemplateGuid = Guid.Empty;
                }
            }

            if (!templateToMerge.webGaugesTemplateGuid.Equals(Guid.Empty))
            {
                if (!cbWebFipsLayout.IsChecked.Value)
                {
                    templateToMerge.webGaugesTemplateGuid = Guid.Empty;
                }
            }

            if (!templateToMerge.desktopWebsTemplateGuid.Equals(Guid.Empty))
            {
                if (!cbDeskWebLayout.IsChecked.Value)
                {
                    templateToMerge.desktopWebsTemplateGuid = Guid.Empty;
                }
            }

            // Runs after every removal and GUID change, so it works on the final trimmed
            // configuration before subscribers get it.
            this.templateToMerge.ResetAllLists();

            // With no subscriber the trimmed configuration is dropped, yet the window still
            // closes.
            if (OnActionsChosen != null)
            {
                OnActionsChosen(this.templateToMerge);
            }
            Close();
        }
    }
}
