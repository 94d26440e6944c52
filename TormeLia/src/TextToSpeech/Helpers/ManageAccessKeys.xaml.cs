/*
 * Loads the Azure and AWS keys and regions from the profile into text boxes, showing null as
 * empty. Apply writes the trimmed texts back and closes. Close discards all edits.
 */
using System.Windows;

namespace TormeLia.TextToSpeech.Helpers
{
    /// <summary>
    /// Edits the keys and regions of the Azure and AWS Polly text to speech services.
    /// </summary>
    public partial class ManageAccessKeys : Window
    {
        /// <summary>
        /// This is the shared Definitions.Instance, so Apply changes the live profile object
        /// directly. Nothing in this window writes it to disk.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        public ManageAccessKeys()
        {
            InitializeComponent();
            tbAzureKey.Text = profile.AzureKey ?? "";
            tbAzureRegion.Text = profile.AzureRegion ?? "";
            tbAwsAccessKey.Text = profile.AwsAccessKey ?? "";
            tbAwsAccessSecret.Text = profile.AwsAccessSecret ?? "";
            tbAwsRegion.Text = profile.AwsRegion ?? "";
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            // An empty box stores an empty string, not null.
            profile.AzureKey = tbAzureKey.Text.Trim();
            profile.AzureRegion = tbAzureRegion.Text.Trim();
            profile.AwsAccessKey = tbAwsAccessKey.Text.Trim();
            profile.AwsAccessSecret = tbAwsAccessSecret.Text.Trim();
            profile.AwsRegion = tbAwsRegion.Text.Trim();
            Close();
        }
    }
}
