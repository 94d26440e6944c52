/*
 * A window for editing the list of automated scripts attached to one aircraft configuration. The
 * group combo box fills the script combo box. Picking a script resolves it through
 * Definitions.GetScript by its "group-label" id. Add updates the entry with the same scriptId or
 * appends a new one; Remove deletes the selected entry. After each change the code calls
 * ResetAutoscripts, sets configChanged and rebuilds the list box. Selecting a list entry loads its
 * script, delay and timing back into the editors. Closing the window calls ResetAllLists on the
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ManageAutoSCripts.xaml
    /// </summary>
    public partial class ManageAutoScripts : Window
    {
        private AircraftConfiguration myConfig;

        public ManageAutoScripts(AircraftConfiguration config)
        {
            this.InitializeComponent();
            this.Topmost = TormeLia.Definitions.Instance.BringToFront;
            this.Loaded += this.ManageAutoScripts_Loaded;
            this.Closing += ManageAutoScripts_Closing;

            myConfig = config;
            this.Title = "Manage automated scripts for " + config.aircraftId;
            // A configuration may arrive without a list; an empty one is created so the Sort, Add
            // and Remove calls below can run.
            if (myConfig.autoScripts == null)
            { myConfig.autoScripts = new List<AutoScript>(); }
            // This sorts the shared UserScripts list in place. That order decides the label order
            // in PopulateScriptbox and the search order in LoadItem.
            Definitions.Instance.UserScripts.Sort();
            PopulateListbox();
        }

        private void ManageAutoScripts_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs however the window is closed, including the Close button and the title bar.
            myConfig.ResetAllLists();
        }

        private void ManageAutoScripts_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from adding the groups twice.
            this.cbGroups.Items.Clear();
            foreach(string s in Definitions.Instance.AllScriptGroups)
            {
                this.cbGroups.Items.Add(s);
            }
        }

        private void PopulateListbox()
        {
            myConfig.autoScripts.Sort();
            // Setting ItemsSource to null first makes the list box rebind even when AllAutoScripts
            // returns the same instance as before.
            this.lbScriptList.ItemsSource = null;
            this.lbScriptList.ItemsSource = myConfig.AllAutoScripts;
        }

        /// <summary>
        /// Set by cbGroups_SelectionChanged. It is null while no group is selected, and then no
        /// script can be resolved.
        /// </summary>
        private string selectedGroupId;
        /// <summary>
        /// The script that BKeyAdd_Click will add or update; null blocks adding.
        /// </summary>
        private Script selectedScript = null;
        private void CbScripts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbScripts.SelectedItem!=null && selectedGroupId!=null)
            {
                // The id has the same form as Script.scriptId: group "Lights" and label "Beacon"
                // give "Lights-Beacon".
                this.selectedScript = Definitions.Instance.GetScript(selectedGroupId + "-" + this.cbScripts.SelectedItem.ToString());
            }
            else
            {
                this.selectedScript = null;
            }
        }

        /// <summary>
        /// Finds the user script whose scriptId matches the entry and copies its settings into the
        /// editors. If nothing matches, the editors are left unchanged.
        /// </summary>
        private void LoadItem(AutoScript ascr)
        {

            foreach (Script script in Definitions.Instance.UserScripts)
            {
                if (script.scriptId.Equals(ascr.scriptId))
                {
                    try
                    {
                        // The group must be selected before the label. Its SelectionChanged
                        // handler rebuilds cbScripts, and only then can the label be found there.
                        this.cbGroups.SelectedItem = script.group;
                        this.cbScripts.SelectedItem = script.label;

                        this.tbDelayValue.Text = ascr.delayMilliseconds.ToString() ?? "";
                        // LOOP checks Loop and Begin, ONCE checks Single and Begin, and FINALLY
                        // checks Single and End. Any other type leaves the radio buttons as they
                        // were.
                        if(ascr.type==AUTOSCRIPT_TYPE.LOOP)
                        {
                            this.rbSingle.IsChecked = false;
                            this.rbLoop.IsChecked = true;
                            this.rbBegin.IsChecked = true;
                        }
                        else if (ascr.type == AUTOSCRIPT_TYPE.ONCE)
                        {
                            this.rbSingle.IsChecked = true;
                            this.rbLoop.IsChecked = false;
                            this.rbBegin.IsChecked = true;
                        }
                        else if (ascr.type == AUTOSCRIPT_TYPE.FINALLY)
                        {
                            this.rbSingle.IsChecked = true;
                            this.rbLoop.IsChecked = false;
                            this.rbEnd.IsChecked = true;
                        }

                        return;
                    }
                    catch
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The mouse wheel changes the delay by 1 when the pointer is more than 25 px into the box,
        /// and by 100 nearer its left edge. Text that is not an integer is left alone.
        /// </summary>
        private void TbDelayValue_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Point mousePos = System.Windows.Input.Mouse.GetPosition((TextBox)sender);
            int val;
            if (!int.TryParse(this.tbDelayValue.Text, out val)) { return; }
            if (e.Delta > 0)
            {
                if (mousePos.X > 25)
                {
                    val++;
                }
                else
                {
                    val+= 100;
                }
            }
            if (e.Delta < 0)
            {
                // Scrolling down, a fine step needs a value above 50, so 51 becomes 50 and 50
                // stays. A coarse step needs at least 200, so 250 becomes 150 and 150 stays. A
                // fine step refused at 50 or below never falls through to the coarse step.
                if (mousePos.X > 25 && val > 50)
                {
                    val--;
                }
                else if (val >= 200)
                {
                    val -= 100;
                }
            }
            this.tbDelayValue.Text = val.ToString() ?? "";
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BKeyRemove_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection. After removal the list, flag and view are
            // refreshed the same way as after an add.
            if (lbScriptList.SelectedItem!=null)
            {
                myConfig.autoScripts.Remove((AutoScript)lbScriptList.SelectedItem);
                myConfig.ResetAutoscripts();
                Definitions.Instance.configChanged = true;
                PopulateListbox();
            }
        }

        private void BKeyAdd_Click(object sender, RoutedEventArgs e)
        {
            if (selectedScript!=null)
            {
                int delay;
                // A delay that is not an integer cancels the add silently.
                if (!int.TryParse(this.tbDelayValue.Text, out delay)) { return; }
                // look for existing scriptId in config
                foreach(AutoScript ascr in myConfig.autoScripts)
                {
                    if(ascr.scriptId.Equals(selectedScript.scriptId))
                    {
                        // Loop gives LOOP. Otherwise Begin gives ONCE. Otherwise the type is
                        // FINALLY.
                        ascr.type = rbLoop.IsChecked.Value ? AUTOSCRIPT_TYPE.LOOP : rbBegin.IsChecked.Value ? AUTOSCRIPT_TYPE.ONCE : AUTOSCRIPT_TYPE.FINALLY;
                        ascr.delayMilliseconds = delay;
                        // Updated entries are held at 50 ms or more, so 20 becomes 50.
                        if (ascr.delayMilliseconds < 50) { ascr.delayMilliseconds = 50; }
                        myConfig.ResetAutoscripts();
                        Definitions.Instance.configChanged = true;
                        PopulateListbox();
                        // Only the first entry with this scriptId is updated.
                        return;
                    }
                }
                // when scriptId not found create a new entry
                AutoScript newScript = new AutoScript();

                newScript.type = rbLoop.IsChecked.Value ? AUTOSCRIPT_TYPE.LOOP : rbBegin.IsChecked.Value ? AUTOSCRIPT_TYPE.ONCE : AUTOSCRIPT_TYPE.FINALLY;
                newScript.delayMilliseconds = delay;
                newScript.scriptId = selectedScript.scriptId;
                Definitions.Instance.configChanged = true;
                myConfig.autoScripts.Add(newScript);
                Definitions.Instance.configChanged = true;
                myConfig.ResetAutoscripts();
                PopulateListbox();
            }
        }

        private void LbScriptList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbScriptList.SelectedItem!=null)
            {
                LoadItem((AutoScript)lbScriptList.SelectedItem);
            }
        }

        /// <summary>
        /// Clearing the group leaves the script combo box empty, because PopulateScriptbox adds
        /// nothing when selectedGroupId is null.
        /// </summary>
        private void cbGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbGroups.SelectedItem != null)
            {
                selectedGroupId = this.cbGroups.SelectedItem.ToString();
            }
            else
            {
                selectedGroupId = null;
            }
            PopulateScriptbox();
        }
        /// <summary>
        /// Lists the labels of the user scripts in the selected group, in UserScripts order. Group
        /// names are compared exactly.
        /// </summary>
        private void PopulateScriptbox()
        {
            this.cbScripts.Items.Clear();
            if (selectedGroupId != null)
            {
                foreach (Script macro in Definitions.Instance.UserScripts)
                {
                    if (macro.group.Equals(selectedGroupId))
                    {
                        this.cbScripts.Items.Add(macro.label);
                    }
                }
            }
        }
    }
}
