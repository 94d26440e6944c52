/*
 * Edits the profile's list of global auto-scripts, each pairing a user script with a run type and
 * a delay in milliseconds. Picking a group fills the script dropdown, and picking a script there
 * resolves the Script that Add will use. Add updates the entry with the same scriptId, or appends
 * a new one. Picking an entry in the list pushes its settings back into the controls. Adding a new
 * entry and removing one both write the temporary scripts database and rebuild the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TormeLia.Scripting {
    public partial class ManageGlobalScripts : Window {
        /// <summary>
        /// Holds the Definitions singleton as it was when the window was built; the other methods
        /// reach the same object through this field or through Definitions.Instance.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Text of the group chosen in cbGroups, or null when none is chosen; it is combined with a
        /// label to look up a script.
        /// </summary>
        private string selectedGroupId;
        /// <summary>
        /// Script that Add acts on; it stays null until both a group and a script label are chosen.
        /// </summary>
        private Script selectedScript = null;

        public ManageGlobalScripts() {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            Loaded += ManageGlobalScripts_Loaded;
            // Sorts UserScripts before any dropdown is built from them, so PopulateScriptbox lists
            // labels in sorted order.
            Definitions.Instance.UserScripts.Sort();
            PopulateListbox();
        }

        private void ManageGlobalScripts_Loaded(object sender, RoutedEventArgs e) {
            // populate groups dropdownselect
            cbGroups.Items.Clear();
            // Groups are filled on Loaded rather than in the constructor, and the box is cleared
            // first so the groups are not added twice.
            foreach (var i in Definitions.Instance.AllScriptGroups) {
                cbGroups.Items.Add(i);
            }
        }

        private void PopulateListbox() {
            profile.GlobalScripts.Sort();
            // GlobalScripts is the same list instance each time, so ItemsSource is cleared before
            // being set again; this makes the ListBox show items added or removed since the last
            // call.
            lbScriptList.ItemsSource = null;
            lbScriptList.ItemsSource = profile.GlobalScripts;
        }
    
        private void CbScripts_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if ((cbScripts.SelectedItem != null) && (selectedGroupId != null)) {
                // The lookup key is the group and the label joined by a dash, e.g. group "Lights"
                // and label "Taxi" give "Lights-Taxi".
                selectedScript = Definitions.Instance.GetScript(selectedGroupId + "-" + cbScripts.SelectedItem.ToString());
            } else
                selectedScript = null;
        }

        /// <summary>
        /// Finds the user script that matches the entry and shows the entry in the controls.
        /// Setting cbGroups first runs cbGroups_SelectionChanged, which refills cbScripts, so the
        /// label can be selected afterwards. Selecting the label then sets selectedScript through
        /// CbScripts_SelectionChanged.
        /// </summary>
        private void LoadItem(AutoScript ascr) {
            foreach (var script in Definitions.Instance.UserScripts) {
                if (script.scriptId.Equals(ascr.scriptId)) {
                    try {
                        cbGroups.SelectedItem = script.group;
                        cbScripts.SelectedItem = script.label;
                        tbDelayValue.Text = ascr.delayMilliseconds.ToString() ?? "";

                        // Reverses Add's mapping: LOOP sets Loop and Begin, ONCE sets Single and
                        // Begin, and FINALLY sets Single and End.
                        if (ascr.type == AUTOSCRIPT_TYPE.LOOP) {
                            rbSingle.IsChecked = false;
                            rbLoop.IsChecked = true;
                            rbBegin.IsChecked = true;
                        }
                        else if (ascr.type == AUTOSCRIPT_TYPE.ONCE) {
                            rbSingle.IsChecked = true;
                            rbLoop.IsChecked = false;
                            rbBegin.IsChecked = true;
                        }
                        else if (ascr.type == AUTOSCRIPT_TYPE.FINALLY) {
                            rbSingle.IsChecked = true;
                            rbLoop.IsChecked = false;
                            rbEnd.IsChecked = true;
                        }
                        return;
                    }
                    catch {
                        return;
                    }
                }
            }

        }
    
        private void TbDelayValue_MouseWheel(object sender, MouseWheelEventArgs e) {
            Point position = Mouse.GetPosition((System.Windows.Controls.TextBox)sender);
            // Ignores the wheel if the box holds non-numeric text.
            int val;
            if (!int.TryParse(tbDelayValue.Text, out val))
                return;

            if (e.Delta > 0) {
                // Points right of x = 25 in the box step by 1 and points left of it step by 100,
                // e.g. scrolling up at the left edge turns 300 into 400.
                if (position.X > 25) {
                    val += 1;
                }
                else
                    val += 100;
            }

            if (e.Delta < 0) {
                if (position.X > 25) {
                    // The checks keep a value that starts at 50 or more from falling below 50: 51
                    // scrolled down on the right gives 50, while 50 stays 50. On the left, 199
                    // stays 199 and 200 becomes 100.
                    if (val >= 51)
                        val -= 1;
                }
                else {
                    if (val >= 200)
                        val -= 100;
                }
            }
            this.tbDelayValue.Text = val.ToString() ?? "";
        }

        private void BClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void BKeyRemove_Click(object sender, RoutedEventArgs e) {
            if (lbScriptList.SelectedItem != null) {
                profile.GlobalScripts.Remove((AutoScript)lbScriptList.SelectedItem);
                profile.WriteTempScriptsDatabase();
                PopulateListbox();
            }
        }

        private void BKeyAdd_Click(object sender, RoutedEventArgs e) {
            if (selectedScript != null) {
                int delay;
                // A delay that does not parse aborts the add, leaving the list unchanged.
                if (!int.TryParse(tbDelayValue.Text, out delay))
                    return;
                foreach (var ascr in profile.GlobalScripts) {
                    if (ascr.scriptId.Equals(selectedScript.scriptId)) {
                        // Loop gives LOOP. Otherwise Begin gives ONCE, and anything else gives
                        // FINALLY.
                        ascr.type = (rbLoop.IsChecked.Value ? AUTOSCRIPT_TYPE.LOOP : rbBegin.IsChecked.Value ? AUTOSCRIPT_TYPE.ONCE : AUTOSCRIPT_TYPE.FINALLY);
                        ascr.delayMilliseconds = delay;
                        // Delays below 50 ms are raised to 50, e.g. 10 is stored as 50.
                        if (ascr.delayMilliseconds < 50)
                            ascr.delayMilliseconds = 50;
                        // Updating an existing entry only flags configChanged. The temporary
                        // database is not written on this path.
                        Definitions.Instance.configChanged = true;
                        PopulateListbox();
                        return;
                    }
                }
                AutoScript newAscr = new AutoScript();
                newAscr.type = rbLoop.IsChecked.Value ? AUTOSCRIPT_TYPE.LOOP : rbBegin.IsChecked.Value ? AUTOSCRIPT_TYPE.ONCE : AUTOSCRIPT_TYPE.FINALLY;
                newAscr.delayMilliseconds = delay;
                if (newAscr.delayMilliseconds < 50)
                    newAscr.delayMilliseconds = 50;
                newAscr.scriptId = selectedScript.scriptId;
                profile.GlobalScripts.Add(newAscr);
                profile.WriteTempScriptsDatabase();
                PopulateListbox();
            }
        }

        private void LbScriptList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (lbScriptList.SelectedItem != null) {
                // Clearing the selection, which happens when PopulateListbox resets ItemsSource,
                // leaves the controls untouched.
                LoadItem((AutoScript)lbScriptList.SelectedItem);
            }
        }

        private void cbGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (cbGroups.SelectedItem != null) {
                selectedGroupId = cbGroups.SelectedItem.ToString();
            }
            else {
                selectedGroupId = null;
            }
            PopulateScriptbox();
        }

        private void PopulateScriptbox() {
            // Cleared before refilling so labels from the previous group do not remain. With no
            // group chosen, the box stays empty.
            cbScripts.Items.Clear();
            if (selectedGroupId != null) {
                foreach (var scr in Definitions.Instance.UserScripts) {
                    if (scr.group.Equals(selectedGroupId)) {
                        cbScripts.Items.Add(scr.label);
                    }
                }
            }

        }
    }

}
