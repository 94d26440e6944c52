using System;
using System.Windows;
using System.Windows.Threading;
using Windows = System.Windows;

namespace TormeLia
{
    /// <summary>
    /// The MessageBox that closes itself after given amount of time.
    /// </summary>
    public partial class TimedMessageBox : Windows.Window
    {
        DispatcherTimer shutdownTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimedMessageBox"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="seconds">The number of seconds to show the window for.</param>
        public TimedMessageBox(string message, double seconds)
        {
            InitializeComponent();
            Loaded += TimedMessageBox_Loaded;
            lbContent.Text = message;

            // Zero or negative seconds create no timer, so the window stays until closed by hand.
            if (seconds > 0)
            {
                shutdownTimer = new DispatcherTimer();
                // Fractional seconds are kept as milliseconds, e.g. 2.5 gives 2500 ms.
                shutdownTimer.Interval = new TimeSpan(0, 0, 0, 0, Convert.ToInt32(1000 * seconds));
                shutdownTimer.Tick += ShutdownTimer_Tick;
            }
        }

        /// <summary>
        /// This overload takes whole seconds and sets custom background and text colours.
        /// </summary>
        public TimedMessageBox(string message, int seconds, Windows.Media.Color background, Windows.Media.Color foreground)
        {
            InitializeComponent();
            Background = new Windows.Media.SolidColorBrush(background);
            lbContent.Foreground = new Windows.Media.SolidColorBrush(foreground);
            Loaded += TimedMessageBox_Loaded;
            lbContent.Text = message;

            if (seconds > 0)
            {
                shutdownTimer = new DispatcherTimer();
                shutdownTimer.Interval = new TimeSpan(0, 0, 0, seconds);
                shutdownTimer.Tick += ShutdownTimer_Tick;
            }
        }

        #region Event handlers
        /// <summary>
        /// Handles the Tick event of the shutdownTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ShutdownTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick cannot fire again while the window closes.
            shutdownTimer.Stop();
            Close();
        }

        /// <summary>
        /// Handles the Loaded event of the TimedMessageBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TimedMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The countdown starts only when the window has loaded, so time spent before showing
            // is not counted.
            if (shutdownTimer != null)
            {
                shutdownTimer.Start();
            }
        }
        #endregion
        
        /// <summary>
        /// Shows the specified message for number of seconds.
        /// </summary>
        /// <param name="parent">The parent window, which will be blocked until the MessageBox closes.</param>
        /// <param name="message">The message to be shown.</param>
        /// <param name="seconds">The number of seconds to show the window for.</param>
        public static void Show(Windows.Window parent, string message, double seconds)
        {
            // Non-blocking; the caller goes on at once and the window closes itself.
            new TimedMessageBox(message, seconds) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = parent }.Show();
        }

        public static void ShowDialog(Windows.Window parent, string message, double seconds)
        {
            // Blocks the caller until the timer or the user closes the window.
            new TimedMessageBox(message, seconds) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = parent }.ShowDialog();
        }
    }

}
