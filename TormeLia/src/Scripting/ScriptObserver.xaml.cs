/*
 * Shows a running log of script text with timestamps, plus a line of variable counters, and
 * remembers where the window was placed. The position is read from the user settings when the
 * window loads and written back when it closes. List and counter updates go through the
 * dispatcher, so callers on any thread can use them.
 */
using System;
using System.Windows;

namespace TormeLia.Scripting
{
    /// <summary>
    /// Shows the scripts the script handler runs, as it prepares and evaluates them, and the number
    /// of variables it reads.
    /// </summary>
    public partial class ScriptObserver : Window
    {
        public ScriptObserver()
        {
            InitializeComponent();
            Loaded += ScriptObserver_Loaded;
            Closing += ScriptObserver_Closing;
        }

        private void ScriptObserver_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Left and Top come from the saved settings; if reading them throws, the catch
                // falls back to centring on the owner.
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = Properties.Settings.Default.ScriptObserverWindowLocationLeft;
                Top = Properties.Settings.Default.ScriptObserverWindowLocationTop;
            }
            catch
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private void ScriptObserver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Any failure while saving the position is swallowed, so the window still closes.
                Properties.Settings.Default.ScriptObserverWindowLocationLeft = Left;
                Properties.Settings.Default.ScriptObserverWindowLocationTop = Top;
                Properties.Settings.Default.Save();
            }
            catch
            { }
        }

        /// <summary>
        /// Scripts also run on other threads, so the line is added on the window's own thread.
        /// </summary>
        public void AddScriptString(string scriptStr)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each entry starts with the local time to the millisecond, e.g. "14:03:07.250
                // code", and the list then scrolls to this newest, last item.
                lbScripts.Items.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + scriptStr);
                lbScripts.ScrollIntoView(lbScripts.Items[lbScripts.Items.Count - 1]);
            }));
        }

        public void SetVarCounters(int simVars, int lvarsToRead)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Example: SetVarCounters(12, 3) shows "Variables: 12  LVars queried: 3".
                tbCounters.Text = "Variables: " + simVars + "  LVars queried: " + lvarsToRead;
            }));
        }

        private void BClear_Click(object sender, RoutedEventArgs e)
        {
            lbScripts.Items.Clear();
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
