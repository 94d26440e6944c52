/*
 * Window that shows a live action recording and saves it as a script. Start asks MainWindow to
 * start its recorder, turns off that recorder's autosave and starts a 50 ms DispatcherTimer. Each
 * tick moves new lines from DumpAllRecordings into the list box as RecEvent items, and because
 * dumping empties the recorder's list, each line appears once. Stop, Save and closing the window
 * all stop the recorder and the timer. Save writes the list box contents, with or without their
 * WAIT prefixes, to a user-chosen file, and the window position is kept in application settings.
 */
using TormeLia.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TormeLia.Recording
{
    public partial class ActionRecorderDialog : Window
    {
        DispatcherTimer dataTimer;
        Definitions profile = Definitions.Instance;

        public ActionRecorderDialog()
        {
            InitializeComponent();

            dataTimer = new DispatcherTimer();
            dataTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            dataTimer.Tick += DataTimer_Tick;
            this.Loaded += new System.Windows.RoutedEventHandler(ActionRecorderDialog_Loaded);
            Closing += ActionRecorderDialog_Closing;
        }

        private void DataTimer_Tick(object sender, System.EventArgs e)
        {
            // The recorder may be null before MainWindow creates it, and in that case the tick
            // does nothing.
            if (MainWindow.Instance.actionRecorder != null)
            {
                List<string> allEvents = MainWindow.Instance.actionRecorder.DumpAllRecordings();
                if (allEvents != null)
                {
                    foreach (string evStr in allEvents)
                    {
                        RecEvent ev = new RecEvent(evStr);
                        lbRecording.Items.Add(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Stops recording first so the recorder is not left running after the window closes;
        /// failures when saving settings are ignored.
        /// </summary>
        private void ActionRecorderDialog_Closing(object sender, CancelEventArgs e)
        {
            bStop_Click(null, null);
            dataTimer.Stop();
            try
            {
                Settings.Default.ActionRecorderDialogWindowLocationLeft = this.Left;
                Settings.Default.ActionRecorderDialogWindowLocationTop = this.Top;
                Settings.Default.Save();
            }
            catch { }
        }

        private void ActionRecorderDialog_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the stored position cannot be read or applied, the window is centred on its owner
            // instead.
            try
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                this.Left = Settings.Default.ActionRecorderDialogWindowLocationLeft;
                this.Top = Settings.Default.ActionRecorderDialogWindowLocationTop;
            }
            catch
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
        }

        private void bStart_Click(object sender, RoutedEventArgs e)
        {
            bStart.IsEnabled = false;
            bStop.IsEnabled = true;
            MainWindow.Instance.StartActionRecorder();
            // Blocks the UI thread for one second before touching the recorder. Turning autosave
            // off then keeps Stop from writing the timestamped file, so the list box is the only
            // output.
            Thread.Sleep(1000);
            MainWindow.Instance.actionRecorder._autosave = false;//make sure we leave the file untouched
            dataTimer.Start();
        }

        private void bStop_Click(object sender, RoutedEventArgs e)
        {
            bStart.IsEnabled = true;
            bStop.IsEnabled = false;
            MainWindow.Instance.StopActionRecorder();
            dataTimer.Stop();
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bSave_Click(object sender, RoutedEventArgs e)
        {
            bStop_Click(null, null);
            // Answering No strips each line's "(WAIT:n) " prefix through RecEvent.ScriptString.
            bool addTimecode = true;
            if (AaoMessageBox.Show(this, "Include timecode?", "AAO", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                addTimecode = false;
            }

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.FileName = "AaoRecordedScript.txt"; // Default file name
            dialog.DefaultExt = ".txt"; // Default file extension
            dialog.InitialDirectory = Definitions.Instance.scriptsPath;
            dialog.Filter = "AAO script files (.txt)|*.txt";

            if (dialog.ShowDialog() == true)
            {
                using (StreamWriter writer = new StreamWriter(dialog.FileName, false))
                {
                    foreach (RecEvent ev in lbRecording.Items)
                    {
                        // Each line is trimmed of surrounding whitespace, and an existing file is
                        // overwritten.
                        writer.WriteLine(ev.ScriptString(addTimecode).Trim());
                    }
                }
                if (AaoMessageBox.Show(this, "Recording saved.\nOpen in Editor?", "AAO", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Process.Start("notepad.exe", dialog.FileName);
                }
            }
        }

        private void lbRecording_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void bClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the display; lines already dumped from the recorder cannot be brought
            // back.
            lbRecording.Items.Clear();
        }
    }
}
