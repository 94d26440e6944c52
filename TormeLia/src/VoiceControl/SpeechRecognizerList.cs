/*
 * Window for choosing the speech recognizer locale. It lists each installed System.Speech
 * recognizer as "culture | display name", and a double-click copies an entry into the text box.
 * Closing saves the text box value to the profile.
 */
using System.Windows;
using System.Speech.Recognition;
using System;

namespace TormeLia.VoiceControl
{
    public partial class SpeechRecognizerList : Window
    {
        Definitions profile = Definitions.Instance;

        public SpeechRecognizerList()
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;

            this.Loaded += SpeechRecognizerList_Loaded;
        }

        private void SpeechRecognizerList_Loaded(object sender, RoutedEventArgs e)
        {
			tbLocale.Text = profile.SpeechRecognizerLocale != null ? profile.SpeechRecognizerLocale : "Windows default";
            lbVoices.Items.Clear();
            foreach (RecognizerInfo ri in SpeechRecognitionEngine.InstalledRecognizers())
            {
                lbVoices.Items.Add(ri.Culture.Name + " | " + ri.Culture.DisplayName);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
			// "Windows default" maps to null, which CortanaVoiceRecognizer treats as no locale to
			// publish. For a list entry such as "en-US | English", stopping one character before
			// the bar drops the space and stores "en-US"; other text is stored as typed.
			if (tbLocale.Text.Equals("Windows default")) {
				profile.SpeechRecognizerLocale = null;
			} else if (tbLocale.Text.IndexOf("|") > 0) {
				profile.SpeechRecognizerLocale = tbLocale.Text.Substring(0, tbLocale.Text.IndexOf("|") - 1);
			} else {
				profile.SpeechRecognizerLocale = tbLocale.Text;
            }
            this.Close();
        }

        private void bClearLanguage_Click(object sender, RoutedEventArgs e)
        {
			tbLocale.Text = "Windows default";
        }

        private void lbVoices_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lbVoices.SelectedItem != null)
            {
                tbLocale.Text = lbVoices.SelectedItem.ToString();
            }
        }
    }
}
