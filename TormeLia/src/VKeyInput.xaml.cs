using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TormeLia
{
    /// <summary>
    /// Records a key combination and hands it on as script commands: each key pressed in order
    /// ((VKD:vk), virtual key code in decimal), then released in reverse order ((VKU:vk)).
    /// </summary>
    public partial class VKeyInput : Window
    {
        public delegate void InputComplete(string _args);
        public event InputComplete OnInputComplete;

        private readonly List<int> keys = new List<int>();

        public VKeyInput()
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            int vk = KeyInterop.VirtualKeyFromKey(key);
            if (vk != 0 && !keys.Contains(vk))
            {
                keys.Add(vk);
                tbKeys.Text += (tbKeys.Text.Length > 0 ? " + " : "") + key.ToString();
            }
            e.Handled = true;
        }

        /// <summary>
        /// The commands for the recorded keys, e.g. Ctrl+A gives "(VKD:17) (VKD:65) (VKU:65) (VKU:17)".
        /// </summary>
        public static string ToCommands(List<int> keys)
        {
            List<string> parts = new List<string>();
            foreach (int vk in keys)
                parts.Add("(VKD:" + vk + ")");
            for (int i = keys.Count - 1; i >= 0; i--)
                parts.Add("(VKU:" + keys[i] + ")");
            return string.Join(" ", parts);
        }

        private void BClear_Click(object sender, RoutedEventArgs e)
        {
            keys.Clear();
            tbKeys.Text = "";
        }

        private void BOk_Click(object sender, RoutedEventArgs e)
        {
            if (keys.Count > 0)
                OnInputComplete?.Invoke(ToCommands(keys));
            Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
