/*
 * A dialog window for defining a custom flight-sim variable from a group, a type, a name, a unit
 * and a description, and storing it through the shared `Definitions` instance. The group combo box
 * is refilled from the stored custom groups when the window loads and after each save. The two
 * test buttons build a one-line script that writes 0 or 1 to the entered variable and send it to
 * `ScriptHandler`. Pasting text of the form "(>L:Name, Unit)" fills the fields and saves at once.
 * Closing the window resets and re-sorts the shared `FlightSimVariableList`.
 */
using System;
using System.Windows;
using TormeLia.Scripting;

namespace TormeLia.SimConnectDefinitions {
    public partial class InputCustomVariable : Window {
        private Definitions profile = Definitions.Instance;

        public InputCustomVariable (bool enableTestButton) {
            InitializeComponent();
            Loaded += new RoutedEventHandler(InputCustomEvent_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(InputCustomEvent_Closing);
            // When testing is disabled the buttons are hidden, not collapsed, so they still take
            // up their place in the layout.
            if (!enableTestButton)
            {
                this.bTest0.Visibility = Visibility.Hidden;
                this.bTest1.Visibility = Visibility.Hidden;
            }
        }

        private void InputCustomEvent_Loaded (object sender, RoutedEventArgs e) {
            PopulateComboBox();
        }

        private void PopulateComboBox () {
            cbGroupName.Items.Clear();
            var groups = profile.GetCustomGroups();
            foreach (string s in groups) {
                cbGroupName.Items.Add(s);
            }
        }

        private void InputCustomEvent_Closing (object sender, System.ComponentModel.CancelEventArgs e) {
            FlightSimVariableList.Instance.Reset();
            FlightSimVariableList.Instance.SortLists();
        }

        /// <summary>
        /// Nothing happens if the name is empty. An empty group box falls back to "Custom
        /// Variables".
        /// </summary>
        private void BSave_Click (object sender, RoutedEventArgs e) {
            if (tbVarName.Text.Length > 0) {
                string group = "Custom Variables";
                if (cbGroupName.Text.Length > 0) {
                    group = cbGroupName.Text;
                }
                // A variable is added only when a unit is given; the combo refresh and the "Saved"
                // message run either way.
                if (tbVarUnit.Text.Length > 0) {
                    var newVar = new FlightSimVariable(group,
                                                        cbType.SelectedItem.ToString(),
                                                        tbVarName.Text.Trim(),
                                                        tbVarUnit.Text.Trim(),
                                                        tbDesc.Text,
                                                        "N");
                    profile.AddCustomVariable(newVar);
                }
                PopulateComboBox();
                TimedMessageBox.Show(this, "Saved", 1);
            }
        }

        private void BCancel_Click (object sender, RoutedEventArgs e) {
            this.Close();
        }
                
        /// <summary>
        /// The type text is joined directly to the name, so type "L:", name "Foo" and unit "Bool"
        /// give "0 (&gt;L:Foo, Bool)". Without a unit the result is "0 (&gt;L:Foo)".
        /// </summary>
        private void bTest0_Click (object sender, RoutedEventArgs e) {
            string scriptCode = "0 (>" + cbType.SelectedItem.ToString() + tbVarName.Text.Trim() + (tbVarUnit.Text.Length > 0 ? ", " + tbVarUnit.Text.Trim() : "") + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(scriptCode);
        }

        private void bTest1_Click (object sender, RoutedEventArgs e) {
            string scriptCode = "1 (>" + cbType.SelectedItem.ToString() + tbVarName.Text.Trim() + (tbVarUnit.Text.Length > 0 ? ", " + tbVarUnit.Text.Trim() : "") + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(scriptCode);
        }

        /// <summary>
        /// This reacts to any V key-up, not only Ctrl+V. For example, "(&gt;L:Foo, Bool)" loses its
        /// parentheses and "&gt;" to become "L:Foo, Bool". That splits into unit "Bool", type "L:"
        /// and name "Foo", which are then saved.
        /// </summary>
        private void Window_PreviewKeyUp (object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.V) {
                try {
                    string text = Clipboard.GetText();
                    if (text != null) {
                        text = text.Replace("(", "").Replace(")", "").Replace(">", "").Trim();
                        if (text.StartsWith("A:") || text.StartsWith("L:") || text.StartsWith("H:") || text.StartsWith("Z:")) {
                            string[] split = text.Split(',');
                            // Text without a comma is ignored. Only the first two comma-separated
                            // parts are used.
                            if (split.Length > 1) {
                                this.tbVarUnit.Text = split[1].Trim();
                                this.cbType.Text = split[0].Substring(0, 2).Trim();
                                this.tbVarName.Text = split[0].Substring(2).Trim();
                                this.BSave_Click(null, null);
                            }
                        }
                    }
                } catch {
                }
            }

        }
    }
}
