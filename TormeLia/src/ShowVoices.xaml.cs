using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia
{
    /// <summary>
    /// Lists the voices of a cloud TTS service by locale; the selected voice is shown as a script
    /// names it ("ENGINE|voice") so it can be copied into a script.
    /// </summary>
    public partial class ShowVoices : Window
    {
        public ShowVoices(string service, Dictionary<string, List<VoiceWrapper>> voices)
        {
            InitializeComponent();
            this.Title = service + " voices";
            // The GPT list comes without locales: its keys are the voice names themselves.
            string engine = service.Equals("GPT") ? SpeechEngine.CHATGPT.ToString() : service.ToUpper();
            foreach (KeyValuePair<string, List<VoiceWrapper>> locale in voices)
            {
                TreeViewItem tvLocale = new TreeViewItem();
                tvLocale.Header = locale.Key;
                tvLocale.Tag = locale.Value.Count == 0 ? engine + "|" + locale.Key : "";
                foreach (VoiceWrapper vw in locale.Value)
                {
                    TreeViewItem tvVoice = new TreeViewItem();
                    tvVoice.Header = vw.displayName;
                    tvVoice.Tag = engine + "|" + vw.stringKey;
                    tvLocale.Items.Add(tvVoice);
                }
                tvVoices.Items.Add(tvLocale);
            }
        }

        private void TvVoices_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            tbKey.Text = item != null ? (string)item.Tag : "";
        }
    }
}
