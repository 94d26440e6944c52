/*
 * A window that maintains the user script group names in the shared Definitions instance. It can
 * add, rename and delete groups. Each change is written with WriteTempScriptsDatabase and followed
 * by PopulateListbox, which re-sorts the names and clears the name box. Deleting a group also
 * removes its scripts after confirmation. Renaming moves each script to the new group and passes
 * its old id to UpdateScriptId.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for ScriptGroups.xaml
    /// </summary>
    public partial class ScriptGroups : Window
    {
        private Definitions profile = Definitions.Instance;
        public ScriptGroups()
        {
            this.InitializeComponent();
            this.Loaded += ScriptGroups_Loaded;

            PopulateListbox();
        }

        private void ScriptGroups_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PopulateListbox()
        {
            this.lbScriptGroups.Items.Clear();
            // Sorts the shared list in place, so other users of UserScriptGroups also see it
            // sorted.
            this.profile.UserScriptGroups.Sort();
            foreach (string item in this.profile.UserScriptGroups)
            {
                this.lbScriptGroups.Items.Add(item);
            }
            // The name box is cleared on every refresh, including after a cancelled action.
            tbGroupName.Text = "";
        }

        private void LbScriptGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbScriptGroups.SelectedItem != null)
            {
                tbGroupName.Text = (string)lbScriptGroups.SelectedItem;
            }
        }

        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbScriptGroups.SelectedItem != null)
            {
                // The scripts are collected first and removed later, so UserScripts is not changed
                // while it is being enumerated. The count appears in the confirmation text.
                List<Script> deleteList = new List<Script>();
                string groupToDelete = null;
                foreach (string grp in profile.UserScriptGroups)
                {
                    if (grp.Equals(lbScriptGroups.SelectedItem))
                    {
                        groupToDelete = grp;

                        foreach (Script script in profile.UserScripts)
                        {
                            if (script.group.Equals(grp))
                            {
                                deleteList.Add(script);
                            }
                        }
                    }
                }
                if (groupToDelete != null)
                {
                    if (AaoMessageBox.Show(this, "Deleting <" + groupToDelete + "> will remove " + deleteList.Count.ToString() + " Scripts!\n\n Do you want to continue?", "Delete group", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        profile.UserScriptGroups.Remove(groupToDelete);
                        foreach (Script script in deleteList)
                        {
                            // Remove uses Script.Equals, so it deletes the first script with the
                            // same label and group.
                            profile.UserScripts.Remove(script);
                        }

                        profile.WriteTempScriptsDatabase();
                    }
                }
            }
            // Runs even when nothing was selected or the user answered No.
            PopulateListbox();
        }

        private void BAdd_Click(object sender, RoutedEventArgs e)
        {
            // An empty name is ignored. An exact, case-sensitive duplicate stops the add after the
            // message.
            if (tbGroupName.Text != null && tbGroupName.Text.Length > 0)
            {
                foreach (string item in profile.UserScriptGroups)
                {
                    if (item.Equals(tbGroupName.Text))
                    {
                        if (AaoMessageBox.Show(this, "Group name already exists!", "Add group", MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                }

                profile.UserScriptGroups.Add(tbGroupName.Text);
                profile.WriteTempScriptsDatabase();
                PopulateListbox();
            }
        }

        private void BChange_Click(object sender, RoutedEventArgs e)
        {
            if (lbScriptGroups.SelectedItem != null && tbGroupName.Text != null && tbGroupName.Text.Length > 0)
            {
                foreach (string item in profile.UserScriptGroups)
                {
                    if (item.Equals(tbGroupName.Text))
                    {
                        if (AaoMessageBox.Show(this, "Group name already exists!", "Change group", MessageBoxButton.OK) == MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                }
                if (AaoMessageBox.Show(this, "Do you really want to change the group name?\nThis will invalidate all external references to the scripts in this group.", "Change group", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    return;
                }

                // The list is changed inside its own foreach. The break after the change keeps the
                // enumerator from advancing, which would throw.
                foreach (string grp in profile.UserScriptGroups)
                {
                    if (grp.Equals(lbScriptGroups.SelectedItem))
                    {
                        profile.UserScriptGroups.Add(tbGroupName.Text);

                        foreach (Script script in profile.UserScripts)
                        {
                            if (script.group.Equals(grp))
                            {
                                // The old id is captured before group changes, because scriptId is
                                // computed from group: "Old-Beacon" becomes "New-Beacon".
                                string sid = script.scriptId ?? "";

                                script.group = tbGroupName.Text;
                                profile.UpdateScriptId(sid, script);
                            }
                        }
                        // The new name is added before the old one is removed, so the group list
                        // is never missing either name during the move.
                        profile.UserScriptGroups.Remove(grp);
                        profile.WriteTempScriptsDatabase();
                        break;
                    }
                }
                PopulateListbox();
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
