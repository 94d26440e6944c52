/*
 * Confirmation dialog where Yes raises OnYes for subscribers and then closes, and No only closes
 * without raising anything.
 */
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.Helpers
{
    /// <summary>
    /// Interaction logic for ConfirmPositionReset.xaml
    /// </summary>
    public partial class ConfirmPositionReset : Window
    {
        public ConfirmPositionReset()
        {
            InitializeComponent();
        }

        public delegate void ResetWindowPositions();
        public event ResetWindowPositions OnYes;

        private void bYes_Click(object sender, RoutedEventArgs e)
        {
            // Handlers run before Close, while the dialog is still open; with no subscribers this
            // does nothing.
            OnYes?.Invoke();

            Close();
        }

        private void bNo_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
