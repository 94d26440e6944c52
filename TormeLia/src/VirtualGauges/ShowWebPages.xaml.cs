/*
 * Builds a list of addresses for the HTML pages under the profile's webServerPath and lets the
 * user open one. Each file's path relative to that folder, with its separators turned into
 * slashes, is appended to the web API base address on WebAPIPort. For example, root\sub\a.html
 * becomes the base plus sub/a.html. The double click and the Open button both go through
 * OpenSelected.
 */
using System;
using System.IO;
using System.Windows;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Lists the pages of the web API's folder by the address the web API serves them under;
    /// a double click opens one in the browser.
    /// </summary>
    public partial class ShowWebPages : Window
    {
        public ShowWebPages()
        {
            InitializeComponent();
            Definitions profile = Definitions.Instance;
            string baseUrl = "http://localhost:" + profile.WebAPIPort + "/webapi/";
            // A missing or unreadable folder leaves the list empty. The pattern *.htm* matches
            // both .htm and .html files.
            try
            {
                string root = Path.GetFullPath(profile.webServerPath);
                foreach (string file in Directory.GetFiles(root, "*.htm*", SearchOption.AllDirectories))
                {
                    lbPages.Items.Add(baseUrl + file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'));
                }
            }
            catch { }
        }

        private void OpenSelected()
        {
            if (lbPages.SelectedItem is string url)
            {
                try
                {
                    // The address is passed to Process.Start, and any failure is ignored.
                    System.Diagnostics.Process.Start(url);
                }
                catch { }
            }
        }

        private void lbPages_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenSelected();
        }

        private void bOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenSelected();
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
