/*
 * Window that shows script text in tbScript and stays on top when
 * Definitions.Instance.BringToFront is set. Closing it clears InternalClipboard, and the text is
 * replaced, appended or cleared through the three public methods.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Interaction logic for DebugWindow.xaml
    /// </summary>
    public partial class DebugWindow : Window
    {
        public DebugWindow()
        {
            InitializeComponent();
            Closing += DebugWindow_Closing;
            Topmost = Definitions.Instance.BringToFront;
        }
        private void DebugWindow_Closing(object sender, CancelEventArgs e)
        {
            InternalClipboard.Clear();
        }

        public void Clear()
        {
            tbScript.Text = "";
        }
        public void SetText(string text)
        {
            // Collapses each doubled "\n\r\n\r" separator into a single one.
            tbScript.Text = text.Replace("\n\r\n\r", "\n\r");
        }
        public void AddLine(string text)
        {
            // Lines are joined with "\n\r", so the first line is written without a separator.
            if (tbScript.Text.Length == 0)
            {
                tbScript.Text = text;
            }
            else
            {
                tbScript.Text += "\n\r" + text;
            }
        }

    }
}
