/*
 * Dialog that creates a custom K: or B: event from a name, description and group, and stores it
 * through profile.AddCustomEvent. When an OnInputFinished handler is attached, the new event is
 * passed to it and the window closes. Without a handler the window stays open for more entries and
 * refreshes its group list. Closing by any path resets and re-sorts the global event list. The
 * test buttons run a script that sends 0 or 1 to the typed event, and pressing V parses clipboard
 * text and saves at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia.SimConnectDefinitions {
    /// <summary>
    /// Interaktionslogik für InputCustomEvent.xaml
    /// </summary>
    public partial class InputCustomEvent : Window {

        public delegate void ItemSelected(FlightSimEvent _args);
        public event ItemSelected OnInputFinished;

        Definitions profile = Definitions.Instance;

        public InputCustomEvent(bool enableTestButton) {
            InitializeComponent();
            Loaded += InputCustomEvent_Loaded;
            Closing += InputCustomEvent_Closing;

            if (!enableTestButton) {
                // Hidden keeps the buttons' layout space, unlike Collapsed.
                bTest0.Visibility = Visibility.Hidden;
                bTest1.Visibility = Visibility.Hidden;
            }
        }

        private void InputCustomEvent_Loaded(object sender, RoutedEventArgs e) {
            PopulateComboBox();
        }

        private void PopulateComboBox() {
            cbGroupName.Items.Clear();
            foreach (string s in profile.GetCustomGroups()) {
                cbGroupName.Items.Add(s);
            }
        }

        private void InputCustomEvent_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Because this runs on every close, including Cancel, the global list picks up events
            // saved while the dialog was open.
            FlightSimEventList.Instance.Reset();
            FlightSimEventList.Instance.SortLists();
        }

        private void BSave_Click(object sender, RoutedEventArgs e) {
            // An empty name saves nothing, and an empty group box falls back to "Custom".
            if (tbVarName.Text.Length > 0) {
                string group = "Custom";
                if (cbGroupName.Text.Length > 0) {
                    group = cbGroupName.Text;
                }
                FlightSimEvent evt = null;
                // Only "K:" or "B:" creates an event. "K:" keeps the type set by the constructor
                // and "B:" sets BVAR; any other selection leaves evt null, so nothing is saved or
                // shown.
                if (cbType.SelectedItem.Equals("K:")) {
                    evt = new FlightSimEvent(group, tbVarName.Text, tbDesc.Text);
                    profile.AddCustomEvent(evt);
                }
                else if (cbType.SelectedItem.Equals("B:")) {
                    evt = new FlightSimEvent(group, tbVarName.Text, tbDesc.Text);
                    evt.type = FS_EVENT_TYPE.BVAR;
                    profile.AddCustomEvent(evt);
                }

                if (evt != null) {
                    if (OnInputFinished != null) {
                        OnInputFinished(evt);
                        Close();
                    }
                    else {
                        // The combo box is refilled so that a group just created appears for the
                        // next entry.
                        PopulateComboBox();
                        TimedMessageBox.Show(this, "Saved", 1);
                    }
                }
            }
        }

        private void BCancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void bTest0_Click(object sender, RoutedEventArgs e) {
            // With type "K:" and name X this sends "0 (>K:X)".
            string cmd = "0 (>" + cbType.SelectedItem.ToString() + tbVarName.Text + ")";
            Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(cmd);
        }

        private void bTest1_Click(object sender, RoutedEventArgs e) {
            string cmd = "1 (>" + cbType.SelectedItem.ToString() + tbVarName.Text + ")";
            Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(cmd);
        }

        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            // Fires on release of V. Brackets and '>' are stripped, so clipboard "(>B:X)" becomes
            // "B:X" and sets type "B:" and name "X". Any exception is swallowed, and the paste
            // does nothing.
            if (e.Key == Key.V) {
                try {
                    string text = Clipboard.GetText();
                    if (text != null) {
                        text = text.Replace("(", "").Replace(")", "").Replace(">", "").Trim();
                        if (text.StartsWith("K:") || text.StartsWith("B:")) {
                            cbType.Text = text.Substring(0, 2);
                            tbVarName.Text = text.Substring(2);
                            BSave_Click(null, null);
                        }
                    }
                }
                catch { }
            }
        }
    }
}
