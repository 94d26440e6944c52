/*
 * Shows the current configuration's axes, buttons, Saitek event overrides and autoscripts as a
 * tree and reports a double-clicked entry through OnItemSelected. The dialog stays open after a
 * pick, so each double-click raises the event again; it closes through Cancel or the window frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.Templates
{
    /// <summary>
    /// Interaction logic for SelectFromCurrent.xaml
    /// </summary>
    public partial class SelectFromCurrent : Window
    {
        public delegate void ItemSelected(object _args);
        public event ItemSelected OnItemSelected;

        public SelectFromCurrent()
        {
            InitializeComponent();            
            PopulateTreeView();
        }

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The check on sender lets through only the call for the selected item itself, so a
            // double-click does not also report its group header. Headers carry no Tag and would
            // pass null, which AddAssignment in TemplateEditor ignores.
            if (tvTemplate.SelectedItem != null && sender == tvTemplate.SelectedItem)
            {
                if (OnItemSelected != null)
                {
                    OnItemSelected((((TreeViewItem)tvTemplate.SelectedItem).Tag));
                }
            }
        }

        private void PopulateTreeView()
        {
            // Reads MainWindow.Instance.currentConfig; TemplateEditor disables the button that
            // opens this dialog when that configuration is missing at construction.
            tvTemplate.Items.Clear();
            TreeViewItem axiss = new TreeViewItem();
            axiss.Header = "Axis";
            foreach (GlobalAxis axis in MainWindow.Instance.currentConfig.axis)
            {
                TreeViewItem item = new TreeViewItem();
                // An axis with no assigned axis, or one whose ToString gives null, shows "not
                // assigned" instead of a label.
                item.Header = axis.Action + " --> " + (axis.assignedAxis?.ToString() != null ? axis.assignedAxis.Label : "not assigned");
                item.Tag = axis;
                axiss.Items.Add(item);
            }
            // Each group is added only when it has entries, and it is expanded so its items show
            // without a click.
            if (axiss.Items.Count > 0)
            {
                tvTemplate.Items.Add(axiss);
            }
            axiss.IsExpanded = true;

            TreeViewItem hotkeys = new TreeViewItem();
            hotkeys.Header = "Buttons";
            foreach (GlobalHotkey hk in MainWindow.Instance.currentConfig.buttons)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = hk.Action + " --> " + hk.Assigned;
                item.Tag = hk;
                hotkeys.Items.Add(item);
            }
            if (hotkeys.Items.Count > 0)
            {
                tvTemplate.Items.Add(hotkeys);
            }
            hotkeys.IsExpanded = true;
            TreeViewItem saitekEvents = new TreeViewItem();
            saitekEvents.Header = "Override Saitek Events";
            foreach (SaitekPanels.SaitekEvent seo in MainWindow.Instance.currentConfig.overrideSaitekEvents)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = seo.sevent.ToString();
                item.Tag = seo;
                saitekEvents.Items.Add(item);
            }
            if (saitekEvents.Items.Count > 0)
            {
                tvTemplate.Items.Add(saitekEvents);
            }
            saitekEvents.IsExpanded = true;
            TreeViewItem autoScripts = new TreeViewItem();
            autoScripts.Header = "Aircraft AutoScripts";
            foreach (Scripting.AutoScript scr in MainWindow.Instance.currentConfig.autoScripts)
            {
                TreeViewItem item = new TreeViewItem();
                item.Header = scr.scriptId;
                item.Tag = scr;
                autoScripts.Items.Add(item);
            }
            if (autoScripts.Items.Count > 0)
            {
                tvTemplate.Items.Add(autoScripts);
            }
            autoScripts.IsExpanded = true;
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
