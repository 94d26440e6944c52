/*
 * Lets the user pick the speech recognition engine and edit the mic timeout and four confidence
 * thresholds held in the shared profile. The constructor fills the combo box and text boxes from
 * the profile. cbEngine_SelectionChanged enables or disables the confidence boxes for the chosen
 * engine, and bApply_Click writes everything back and closes. Combo indexes 0, 1 and 2 mean
 * Windows, Azure and Cortana in the constructor, the selection handler and Apply alike, so the
 * Items order must stay as added.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia
{
    public partial class VoiceRecConfig : Window
    {
        Definitions profile = Definitions.Instance;

        public VoiceRecConfig()
        {
            InitializeComponent();

            this.Loaded += MouseSensitivity_Loaded;

            cbEngine.Items.Add("Windows");
            cbEngine.Items.Add("Azure");
            cbEngine.Items.Add("Cortana");

            // Values are shown as whole numbers ("F0"), the form the wheel handler and Apply parse
            // back with int.Parse.
            tbMicTimout.Text = "" + profile.SpeechRecognizerMicTimeout.ToString("F0");
            tbGlobalConf.Text = "" + profile.SpeechRecognizerGlobalConfidence.ToString("F0");
            tbNumConf.Text = "" + profile.SpeechRecognizerNumericConfidence.ToString("F0");
            tbNatoConf.Text = "" + profile.SpeechRecognizerNatoConfidence.ToString("F0");
            tbSpeechConf.Text = "" + profile.SpeechRecognizerGrammarConfidence.ToString("F0");

            switch (profile.VoiceRecEngine)
            {
                case VOICE_REC_ENGINE.WINDOWS: cbEngine.SelectedIndex = 0; break;
                case VOICE_REC_ENGINE.AZURE: cbEngine.SelectedIndex = 1; break;
                case VOICE_REC_ENGINE.CORTANA: cbEngine.SelectedIndex = 2; break;
                // An engine other than these three leaves the combo with no selection.
                default: break;
            }
        }
        void MouseSensitivity_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything; only bApply_Click saves to the profile.
            this.Close();
        }

        private void cbEngine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Windows uses the four confidence thresholds, so they are editable there, while Azure
            // and Cortana disable them. The mic timeout box stays enabled for every engine.
            if (cbEngine.SelectedIndex == 0)
            {
                tbGlobalConf.IsEnabled = true;
                tbNatoConf.IsEnabled = true;
                tbNumConf.IsEnabled = true;
                tbSpeechConf.IsEnabled = true;
                bClose.IsEnabled = true;
                lbAzure1.Visibility = Visibility.Hidden;
                lbAzure2.Visibility = Visibility.Hidden;
            }
            else
            if (cbEngine.SelectedIndex == 1)
            {
                tbGlobalConf.IsEnabled = false;
                tbNatoConf.IsEnabled = false;
                tbNumConf.IsEnabled = false;
                tbSpeechConf.IsEnabled = false;
                // Azure without both a key and a region shows the two Azure labels and disables
                // bClose. The labels are hidden again only when Windows or Cortana is chosen.
                if (AzureAccessKeysPresent == false)
                {
                    cbEngine.ToolTip = "Requires Microsoft Cognitive Services Account";
                    lbAzure1.Visibility = Visibility.Visible;
                    lbAzure2.Visibility = Visibility.Visible;
                    bClose.IsEnabled = false;
                }
                else
                    bClose.IsEnabled = true;

            }
            else
            if (cbEngine.SelectedIndex == 2)
            {
                tbGlobalConf.IsEnabled = false;
                tbNatoConf.IsEnabled = false;
                tbNumConf.IsEnabled = false;
                tbSpeechConf.IsEnabled = false;
                bClose.IsEnabled = true;
                lbAzure1.Visibility = Visibility.Hidden;
                lbAzure2.Visibility = Visibility.Hidden;
            }
        }

        private void NumTb_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.IsEnabled)
            {
                // Each wheel notch moves the value by one within 0 to 100, so 100 scrolled up
                // stays 100 and 0 scrolled down stays 0. The text must already be a whole number,
                // or int.Parse throws.
                int value = int.Parse(tb.Text);
                if (e.Delta > 0)
                {
                    if (value < 100)
                        value += 1;
                }
                else
                {
                    if (value > 0)
                        value -= 1;
                }
                tb.Text = "" + value.ToString("F0");
            }
        }

        private bool AzureAccessKeysPresent
        {
            get
            {
                // True only when both the key and the region are non-null and non-empty.
                if (profile.AzureKey != null && profile.AzureKey.Length > 0 &&
                    profile.AzureRegion != null && profile.AzureRegion.Length > 0)
                    return true;
                return false;
            }
        }
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // With no selection (index -1), the engine setting is left unchanged.
            if (cbEngine.SelectedIndex == 0) profile.VoiceRecEngine = VOICE_REC_ENGINE.WINDOWS;
            else
            if (cbEngine.SelectedIndex == 1) profile.VoiceRecEngine = VOICE_REC_ENGINE.AZURE;
            else
            if (cbEngine.SelectedIndex == 2) profile.VoiceRecEngine = VOICE_REC_ENGINE.CORTANA;

            // The boxes are parsed in order. If one is not a whole number, int.Parse throws; the
            // values assigned before it stay in the profile and the window remains open.
            profile.SpeechRecognizerMicTimeout = int.Parse(tbMicTimout.Text);
            profile.SpeechRecognizerGlobalConfidence = int.Parse(tbGlobalConf.Text);
            profile.SpeechRecognizerNumericConfidence = int.Parse(tbNumConf.Text);
            profile.SpeechRecognizerNatoConfidence = int.Parse(tbNatoConf.Text);
            profile.SpeechRecognizerGrammarConfidence = int.Parse(tbSpeechConf.Text);

            Close();
        }
    }
}
