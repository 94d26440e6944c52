using System;
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Asks for one line of text. ShowDialog returns the text typed, or null when cancelled.
    /// </summary>
    public partial class InputBox : Window
    {
        public InputBox(string prompt)
        {
            InitializeComponent();
            tbPrompt.Text = prompt;
            tbInput.Focus();
        }

        public new string ShowDialog()
        {
            return base.ShowDialog() == true ? tbInput.Text : null;
        }

        private void BOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
