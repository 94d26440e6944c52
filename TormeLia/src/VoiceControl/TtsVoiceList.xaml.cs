/*
 * Fills the list from the voices System.Speech reports as installed, then compares the OneCore
 * voice tokens in the registry with the SAPI ones: each OneCore token that has no SAPI key of the
 * same name is collected. The button that opens CopyWinRTVoices is enabled only when at least one
 * such token was found. After that dialog closes, the same load runs again, so the list and the
 * collected tokens are rebuilt from the registry.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Speech.Synthesis;
using System.Windows;

namespace TormeLia.VoiceControl
{
    /// <summary>
    /// Lists the installed Windows voices by the name a script selects them with. The WinRT
    /// (OneCore) voices that are not yet Windows voices can be handed on to CopyWinRTVoices.
    /// </summary>
    public partial class TtsVoiceList : Window
    {
        private List<string> winRtVoices = new List<string>();

        public TtsVoiceList()
        {
            InitializeComponent();
            Topmost = Definitions.Instance.BringToFront;
            this.Loaded += TtsVoiceList_Loaded;
        }

        private void TtsVoiceList_Loaded(object sender, RoutedEventArgs e)
        {
            lbVoices.Items.Clear();
            using (SpeechSynthesizer synth = new SpeechSynthesizer())
            {
                foreach (InstalledVoice iv in synth.GetInstalledVoices())
                    lbVoices.Items.Add(iv.VoiceInfo.Name);
            }

            winRtVoices.Clear();
            try
            {
                using (RegistryKey oneCore = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Speech_OneCore\\Voices\\Tokens"))
                using (RegistryKey sapi = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Speech\\Voices\\Tokens"))
                {
                    if (oneCore != null)
                    {
                        foreach (string token in oneCore.GetSubKeyNames())
                        {
                            // A missing SAPI Tokens key means there is no SAPI voice at all, so
                            // every OneCore token is collected.
                            if (sapi == null || sapi.OpenSubKey(token) == null)
                                winRtVoices.Add(token);
                        }
                    }
                }
            }
            catch { }
            // Any exception while reading the registry is swallowed, so the button's state rests
            // only on the tokens collected before it.
            bWinRtVoices.IsEnabled = winRtVoices.Count > 0;
        }

        private void bWinRtVoices_Click(object sender, RoutedEventArgs e)
        {
            CopyWinRTVoices dlg = new CopyWinRTVoices(winRtVoices);
            dlg.Owner = this;
            dlg.ShowDialog();
            // Null arguments are fine here because the handler reads neither of them.
            TtsVoiceList_Loaded(null, null);
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
