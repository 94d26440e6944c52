/*
 * Window for building, loading, updating and deleting scripts that drive the LEDs of one Saitek
 * BIP panel. It shows a BIP index selector and 24 BipScriptItem rows for LEDs 0 to 23. Picking a
 * stored script makes every row parse it for its own LED. Saving or updating joins the non-empty
 * fragments of all rows for the chosen BIP index into one script in the group "Saitek BIP
 * scripts", stored through the Definitions singleton. After the confirmation box closes,
 * Tmb_Closed reloads the script list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TormeLia.Scripting;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Interaction logic for ManageBipScript.xaml
    /// </summary>
    public partial class ManageBipScript : Window
    {
        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Script that Update and Delete act on. It is set by selecting from the list or by
        /// Tmb_Closed, and cleared on delete.
        /// </summary>
        private Script currentScript = null;
        /// <summary>
        /// Script handed from save or update to Tmb_Closed.
        /// </summary>
        private Script newScr;

        public ManageBipScript(int numBips)
        {
            this.InitializeComponent();
            this.InitScriptCombobox();
            
            // Items are the strings "0" to numBips-1, parsed back with int.Parse when saving. With
            // numBips of 1 or less, only "0" is offered.
            this.cbBIPs.Items.Add("0");
            for (int i = 1; i < numBips; i++)
            {
                this.cbBIPs.Items.Add(i.ToString());
            }

            this.cbBIPs.SelectedIndex = 0;

            // The row's index becomes the LED number in "(>BIP:b:l)".
            for (int i = 0; i < 24; i++)
            {
                this.itemPanel.Children.Add(new BipScriptItem(i));
            }
        }

        private void InitScriptCombobox()
        {
            this.cbScripts.Items.Clear();
            Definitions.Instance.UserScripts.Sort();
            // Only BipScripts whose group is "Saitek BIP scripts" are listed, in the order
            // BipScripts holds them.
            foreach (Script scr in Definitions.Instance.BipScripts)
            {
                if (scr.group.Equals("Saitek BIP scripts"))
                {
                    this.cbScripts.Items.Add(scr);
                }
            }
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CbBipScripts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.cbScripts.SelectedItem != null)
            {
                Script scr = (Script)this.cbScripts.SelectedItem;

                // Each row picks out the fragment for its own LED and ignores the rest. cbBIPs is
                // not changed.
                foreach (BipScriptItem item in this.itemPanel.Children)
                {
                    item.Populate(scr);
                }
                this.currentScript = scr;
                this.tbScriptname.Text = scr.label;
                this.bUpdate.IsEnabled = true;
            }
        }

        private void BSaveNew_Click(object sender, RoutedEventArgs e)
        {
            string scrScript = "";
            int bipId = int.Parse(this.cbBIPs.SelectedItem.ToString());
            // Example: rows 0 and 3 filled with BIP 1 give "c0 if{ 1 } els{ 0 } (>BIP:1:0) c3 if{
            // 2 } els{ 0 } (>BIP:1:3) ", trimmed before storing.
            foreach (BipScriptItem item in this.itemPanel.Children)
            {
                string help = item.GetScriptText(bipId);
                if (help != null && help.Length > 0)
                {
                    scrScript += item.GetScriptText(bipId) + " ";
                }
            }

            if (this.tbScriptname.Text != null && this.tbScriptname.Text.Length > 0 && scrScript != null && scrScript.Length > 0)
            {
                // Any occurrence of the name as a substring triggers the warning. Saving goes
                // ahead anyway.
                if(scrScript.Contains(tbScriptname.Text))
                {
                    TimedMessageBox.Show(this, "Warning, a script should not call itself, this can cause an endless loop!", 2);
                }

                newScr = new Script();
                newScr.label = tbScriptname.Text;
                newScr.group = "Saitek BIP scripts";
                // remove the space replacement marker
                newScr.script = scrScript.Replace("·", " ").Trim();

                // A false result is reported to the user as a duplicate name, and nothing else
                // changes.
                if (Definitions.Instance.AddNewScript(newScr, false, false))
                {
                    TimedMessageBox tmb = new TimedMessageBox("Script saved", 2);
                    tmb.Closed += Tmb_Closed;
                    tmb.Owner = this;
                    tmb.ShowDialog();
                }
                else
                {
                    TimedMessageBox.Show(this, "Duplicate script name, please choose another one!", 3);

                }
            }
            else
            {
                TimedMessageBox.Show(this, "Script name or code empty - not saved", 3);
            }
        }

        /// <summary>
        /// Shared by save and update: reloads the list once the confirmation closes, and sets
        /// currentScript from newScr, which after an update holds the updated script.
        /// </summary>
        private void Tmb_Closed(object sender, EventArgs e)
        {
            this.currentScript = newScr;
            this.InitScriptCombobox();
        }

        private void BUpdate_Click(object sender, RoutedEventArgs e)
        {

            // Null when nothing has been selected or saved yet, or after a delete.
            if(currentScript == null)
            {
                return;
            }

            string scrScript = "";
            int bipId = int.Parse(this.cbBIPs.SelectedItem.ToString());
            foreach (BipScriptItem item in this.itemPanel.Children)
            {
                string help = item.GetScriptText(bipId);
                if (help != null && help.Length > 0)
                {
                    scrScript += item.GetScriptText(bipId) + " ";
                }
            }

            // With an empty name or no filled row, the update is silently skipped.
            if (this.tbScriptname.Text != null && this.tbScriptname.Text.Length > 0 && scrScript != null && scrScript.Length > 0)
            {
                if (scrScript.Contains(tbScriptname.Text))
                {
                    TimedMessageBox.Show(this, "Warning, a script should not call itself, this can cause an endless loop!", 2);
                }

                Script updScr = new Script();
                updScr.label = tbScriptname.Text;
                updScr.group = "Saitek BIP scripts";
                // remove space replacement marker!
                updScr.script = scrScript.Replace("·", " ").Trim();

                // The stored entry is found by the selected script's scriptId, not by the name in
                // the text box, so changing the name updates the same entry.
                Definitions.Instance.UpdateScript(this.currentScript.scriptId, updScr, false);

                newScr = updScr;
                TimedMessageBox tmb = new TimedMessageBox("Script updated", 2);
                tmb.Closed += Tmb_Closed;
                tmb.Owner = this;
                tmb.ShowDialog();
            }
        }

        private void BDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.tbScriptname.Text != null && this.tbScriptname.Text.Length > 0 && this.currentScript != null)
            {
                if (AaoMessageBox.Show(this, "Do you really want to delete <" + this.tbScriptname.Text + ">?", "AxisAndOhs", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string scriptName = this.tbScriptname.Text;
                    // The key is built from the group constant and the name in the text box, not
                    // from currentScript.
                    Definitions.Instance.DeleteScript(Definitions.BIP_SCRIPT_GROUP + "-" + scriptName, false);
                    this.currentScript = null;
                    this.bUpdate.IsEnabled = false;
                    this.tbScriptname.Text = "";

                    // The deleted entry is removed from the combo box directly instead of
                    // reloading the list.
                    foreach (Object item in this.cbScripts.Items)
                    {
                        if (((Script)item).label.Equals(scriptName))
                        {
                            this.cbScripts.Items.Remove(item);
                            break;
                        }
                    }

                    this.cbScripts.SelectedItem = null;
                }
            }
        }
    }
}
