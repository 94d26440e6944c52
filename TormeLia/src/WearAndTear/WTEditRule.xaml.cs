/*
 * Edits a WTRule in place. A check box goes with each of the two scripts, and each box enables its
 * text box. Apply writes the description, scripts and frequency back only when the frequency
 * parses, then closes. Close leaves the rule unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.WearAndTear {
    public partial class WTEditRule : Window {
        private WTRule farRule;

        public WTEditRule(WTRule farRule) {
            InitializeComponent();

            this.farRule = farRule;
            tbDescr.Text = farRule.description;
            // The script box is filled and its check box is set only when the rule already has a
            // script, so an empty script starts unchecked.
            if (!string.IsNullOrEmpty(farRule.valuescript)) {
                cbValueScript.IsChecked = true;
                tbValueScript.Text = farRule.valuescript;
            }
            if (!string.IsNullOrEmpty(farRule.updatescript)) {
                cbUpdateScript.IsChecked = true;
                tbUpdateScript.Text = farRule.updatescript;
            }
            tbFrequency.Text = farRule.frequency.ToString() ?? "";
            // The frequency box allows 1 to 100 in steps of 1.
            tbFrequency.Min = 1;
            tbFrequency.Max = 100;
            tbFrequency.SmallIncrement = 1;
            tbFrequency.LargeIncrement = 1;
        }

        private void bApply_Click(object sender, RoutedEventArgs e) {
            // int.TryParse rejects empty or non-numeric text before anything is written to the rule.
            int frequency;
            if (!int.TryParse(tbFrequency.Text, out frequency)) {
                return;
            }
            farRule.description = tbDescr.Text;
            if (cbValueScript.IsChecked.Value) {
                farRule.valuescript = tbValueScript.Text;
            } else {
                // Unchecking the box removes the script by setting it to null. Any text left in
                // the box is ignored.
                farRule.valuescript = null;
            }
            if (cbUpdateScript.IsChecked.Value) {
                farRule.updatescript = tbUpdateScript.Text;
            } else {
                farRule.updatescript = null;
            }
            farRule.frequency = frequency;
            Close();
        }

        private void cbValueScript_Checked(object sender, RoutedEventArgs e) {
            tbValueScript.IsEnabled = true;
        }

        private void cbValueScript_Unchecked(object sender, RoutedEventArgs e) {
            tbValueScript.IsEnabled = false;
        }

        private void cbUpdateScript_Checked(object sender, RoutedEventArgs e) {
            tbUpdateScript.IsEnabled = true;
        }

        private void cbUpdateScript_Unchecked(object sender, RoutedEventArgs e) {
            tbUpdateScript.IsEnabled = false;
        }

        private void bClose_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void tbScript_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox textboxCurrent = (TextBox)sender;
            // Every "·" is replaced with a space. Setting Text raises this event again, but the
            // second pass finds no dot and leaves the text as it is.
            textboxCurrent.Text = textboxCurrent.Text.Replace("·", " ");
        }
    }
}
