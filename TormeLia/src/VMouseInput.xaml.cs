/*
 * The dialog reads the action index, the button name from the selected combo item and the trimmed
 * x, y and wheel texts, and passes them to ToCommand. Only a non-null command is raised through
 * OnInputComplete. The window closes either way.
 */
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Builds one virtual mouse script command: button down/up ((VMOBD:btn), (VMOBU:btn), with
    /// |x|y when a position is given), set position (VMOXY:x|y), relative move (VMOMV:x|y) or
    /// wheel (VMOWH:val, with |x|y when given).
    /// </summary>
    public partial class VMouseInput : Window
    {
        public delegate void InputComplete(string _args);
        public event InputComplete OnInputComplete;

        public VMouseInput()
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
        }

        /// <summary>
        /// action is the index in the action list: 0 down, 1 up, 2 set position, 3 move, 4 wheel.
        /// Values are copied in as typed, not parsed, and a position counts only when both x and y
        /// are filled. For example, action 0 with button "Left", x "10" and y "" gives
        /// "(VMOBD:Left)". Null means nothing usable: set position or move without a position,
        /// wheel without a value, or an unknown index.
        /// </summary>
        public static string ToCommand(int action, string button, string x, string y, string wheel)
        {
            bool hasPos = x.Length > 0 && y.Length > 0;
            string pos = hasPos ? "|" + x + "|" + y : "";
            switch (action)
            {
                case 0: return "(VMOBD:" + button + pos + ")";
                case 1: return "(VMOBU:" + button + pos + ")";
                case 2: return hasPos ? "(VMOXY:" + x + "|" + y + ")" : null;
                case 3: return hasPos ? "(VMOMV:" + x + "|" + y + ")" : null;
                case 4: return wheel.Length > 0 ? "(VMOWH:" + wheel + pos + ")" : null;
            }
            return null;
        }

        private void BOk_Click(object sender, RoutedEventArgs e)
        {
            string button = ((System.Windows.Controls.ComboBoxItem)cbButton.SelectedItem).Content.ToString();
            string cmd = ToCommand(cbAction.SelectedIndex, button, tbX.Text.Trim(), tbY.Text.Trim(), tbWheel.Text.Trim());
            if (cmd != null)
                OnInputComplete?.Invoke(cmd);
            Close();
        }

        private void BCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
