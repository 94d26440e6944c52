using System;
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Runs script code typed in by hand through the script handler, as the script file runner
    /// does with files.
    /// </summary>
    public partial class ScriptRun : Window
    {
        public ScriptRun()
        {
            InitializeComponent();
        }

        private void BRun_Click(object sender, RoutedEventArgs e)
        {
            if (tbScript.Text != null && tbScript.Text.Trim().Length > 0)
            {
                Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(tbScript.Text);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
