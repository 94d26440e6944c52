/*
 * Dialog that edits the ChatGPT API key held on the shared Definitions instance. The key is loaded
 * into the text box when the window loads and written back only by Apply; Close discards any
 * edits.
 */
using System.Windows;

namespace TormeLia
{
    public partial class ChatGptSettings : Window
    {
        private Definitions profile = Definitions.Instance;

        public ChatGptSettings()
        {
            InitializeComponent();
            this.Loaded += GlobalSettings_Loaded;
        }

        private void GlobalSettings_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbApiKey.Text = profile.ChatGptApiKey == null ? "" : profile.ChatGptApiKey;
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                profile.ChatGptApiKey = this.tbApiKey.Text;
                this.Close();
            } catch { }
        }
    }
}
