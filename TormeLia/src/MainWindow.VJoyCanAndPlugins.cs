/*
 * Part of the main window that wires menu and button handlers to optional subsystems: the action
 * recorder, script windows, database backup and restore, window-position reset, voice grammars,
 * vJoy and ViGEm output, template-linked control visibility, drag-and-drop import, CAN devices,
 * plugin executables and hex parsing. Background workers are started on new threads whose
 * procedures store the created object back into shared fields such as actionRecorder,
 * canDeviceHandler and desktopWebHandler, and those fields are cleared again on failure or when
 * the worker's window closes. Start methods check these fields so a second worker is not created
 * while one exists. Values for a new thread are handed over through the _pluginExes and
 * _offlineModeOnDeskWebs queues, which the thread procedure drains. Stop methods set a _stop flag
 * or enqueue a stop request and drop the references without joining the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using TormeLia.vJoySdk;
using TormeLia.SimConnectDefinitions;
using TormeLia.VoiceControl;
using TormeLia.Scripting;
using TormeLia.Recording;
using TormeLia.Templates;
using TormeLia.Helpers;
using TormeLia.PortUpdater;
using TormeLia.VirtualGauges;
using TormeLia.vMouseSdk;
using TormeLia.ViGEmSdk;
using TormeLia.Plugins;
using System.Windows.Controls.Primitives;


namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Action recorder commands
        /// <summary>
        /// Runs on the worker thread made by StartActionRecorder, so actionRecorder only becomes
        /// non-null once this thread gets here. If construction or Start throws, both fields are
        /// cleared so the next StartActionRecorder call can start a fresh thread.
        /// </summary>
        private void ThreadProcActionRecorder()
        {
            try
            {
                actionRecorder = new ActionRecorder();
                actionRecorder.Start();
            }
            catch (Exception e)
            {
                profile.StartupLog("Couldn't start ActionRecorder " + e.Message);
                actionRecorder = null;
                actionRecorderThread = null;
            }
        }
        /// <summary>
        /// The recording flag and label are set before the worker exists. Because
        /// actionRecorderThread is assigned right away while actionRecorder is assigned later on
        /// the worker, a second call in that gap enters the outer check but is stopped by the
        /// thread check, so only one worker is started.
        /// </summary>
        public void StartActionRecorder()
        {
            if (actionRecorder == null)
            {
                try
                {
                    profile.RecordingActive = true;
                    lbRecording.Visibility = Visibility.Visible;
                    if (actionRecorderThread == null)
                    {
                        actionRecorderThread = new Thread(new ThreadStart(ThreadProcActionRecorder));
                        actionRecorderThread.Start();
                    }
                }
                catch (Exception e)
                {
                    profile.StartupLog("Couldn't start ActionRecorder " + e.Message);
                    actionRecorder = null;
                    actionRecorderThread = null;
                }
            }
        }
        /// <summary>
        /// The UI flag and label are reset even when no recorder exists. The recorder is only
        /// signalled through its _stop field and the thread is not joined. If the worker has not
        /// assigned actionRecorder yet, only the flag and label change here.
        /// </summary>
        public void StopActionRecorder()
        {
            profile.RecordingActive = false;
            lbRecording.Visibility = Visibility.Hidden;

            if (actionRecorder != null)
            {
                try
                {
                    actionRecorder._stop = true;
                    actionRecorderThread = null;
                }
                catch { }
                actionRecorder = null;
            }
        }
        #endregion

        #region script commands
        /// <summary>
        /// Opens the script file runner only while a simulator connection object exists, and at
        /// most one at a time. The Closing handler clears the field so a later click can open a new
        /// window.
        /// </summary>
        private void bRunScriptFiles_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                if (scriptFileRunner == null)
                {
                    scriptFileRunner = new ScriptFileRunner();
                    scriptFileRunner.Closing += ScriptFileRunner_Closing;
                    scriptFileRunner.Show();
                }
            }
        }

        private void ScriptFileRunner_Closing(object sender, CancelEventArgs e)
        {
            scriptFileRunner = null;
        }

        /// <summary>
        /// Same single-instance pattern as the script file runner: the window is only created while
        /// Sim is set and scriptRun is null.
        /// </summary>
        private void bRunScripts_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                if (scriptRun == null)
                {
                    scriptRun = new ScriptRun();
                    scriptRun.Closing += ScriptRun_Closing;
                    scriptRun.Show();
                }
            }
        }

        private void ScriptRun_Closing(object sender, CancelEventArgs e)
        {
            scriptRun = null;
        }

        /// <summary>
        /// A running action recorder is stopped before the recorder dialog is opened, so the two do
        /// not record at the same time from this path.
        /// </summary>
        private void bRecordScripts_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null)
            {
                if (scriptRecorder == null)
                {
                    if (actionRecorder != null)
                    {
                        StopActionRecorder();
                    }
                    scriptRecorder = new ActionRecorderDialog();
                    scriptRecorder.Closing += ScriptRecorder_Closing;
                    scriptRecorder.Show();
                }
            }
        }

        private void ScriptRecorder_Closing(object sender, CancelEventArgs e)
        {
            scriptRecorder = null;
        }
        /// <summary>
        /// Only queues the checklist-clear call on the script handler's FIFO; the handler executes
        /// it later on its own schedule, not within this click.
        /// </summary>
        private void bClearChkLst_Click(object sender, RoutedEventArgs e)
        {
            if (ScriptHandler.Instance != null)
            {
                ScriptHandler.Instance._scriptFiFo.Enqueue(new ScriptCall("(CLR_CHKLSTS)"));
            }
        }

        /// <summary>
        /// Stores the setting only; nothing is reconnected here.
        /// </summary>
        private void bNetworked_Click(object sender, RoutedEventArgs e)
        {
            profile.SimConnectNetworked = bNetworked.IsChecked;
        }

        /// <summary>
        /// Modal dialog; GSdlg_Closed runs once it closes and before ShowDialog returns.
        /// </summary>
        private void bAddonPorts_Click(object sender, RoutedEventArgs e)
        {
            AddonPortConfigs dlg = new AddonPortConfigs();
            dlg.Owner = this;
            dlg.Closed += GSdlg_Closed;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Needs both a simulator object and a running script handler thread. A checked state sends
        /// OPENOBSERVER. An unchecked state sends CLOSEOBSERVER only when sender is non-null, so a
        /// call made from code with a null sender leaves the observer open. Errors from the script
        /// handler are swallowed in both cases.
        /// </summary>
        private void bWatchScript_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null && scriptHandlerThread != null)
            {
                if (bWatchScript.IsChecked)
                {
                    try
                    {
                        ScriptHandler.Instance.ExecuteRemoteScriptCode("OPENOBSERVER");
                    }
                    catch { }
                }
                else if (sender != null)
                {
                    try
                    {
                        ScriptHandler.Instance.ExecuteRemoteScriptCode("CLOSEOBSERVER");
                    }
                    catch { }
                }
            }
        }

        #endregion

        /// <summary>
        /// CreateDBBackup returns the path of the archive it wrote, which is shown to the user; any
        /// failure is reported with its message instead of being thrown.
        /// </summary>
        private void ButtonBackupDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string backupPath = profile.CreateDBBackup();
                AaoMessageBox.Show(this, "Backup <" + backupPath + "> has been written.");
            }
            catch (Exception ex)
            {
                AaoMessageBox.Show(this, "Error when trying to write the backup file!\n" + ex.Message);
            }
        }

        /// <summary>
        /// Picks a .zip from the documents folder, asks for confirmation, then restores and shuts
        /// the application down. Cancelling either the file dialog or the Yes/No prompt leaves
        /// everything unchanged.
        /// </summary>
        private void ButtonRestoreDb_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.FileName = "*.zip";
            openFileDialog.DefaultExt = ".zip";
            openFileDialog.InitialDirectory = profile.documentsPath;
            openFileDialog.Filter = "AAO Backup (.zip)|*.zip";
            if (openFileDialog.ShowDialog() == true)
            {
                if (AaoMessageBox.Show(this, "This will overwrite your current database!\nAre you sure that you want to do this?", "AAO", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The handler is called directly with null sender and arguments to disconnect
                    // before the database files are replaced.
                    ButtonDisconnect_Click(null, null);
                    profile.RestoreDBBackup(openFileDialog.FileName);
                    AaoMessageBox.Show(this, "Backup <" + openFileDialog.FileName + "> has been restored,\nshutting down now.");
                    // WindowClosing no longer writes the profile over the restored files.
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// The manual path is resolved relative to the directory of the executing assembly, not the
        /// working directory. Process.Start with a plain path opens the file with its associated
        /// program. A missing file or any error does nothing.
        /// </summary>
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Definitions.usermanualpath);
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch { }
        }
        /// <summary>
        /// Reports true only when both vJoy DLLs sit next to the executing assembly; any exception,
        /// such as a failing path lookup, yields false.
        /// </summary>
        private bool CheckVJoy()
        {
            try
            {
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "vJoyInterface.dll")) &&
                    File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "vJoyInterfaceWrap.dll")))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Same check as CheckVJoy, for the single ViGEm client DLL next to the executing assembly.
        /// </summary>
        private bool CheckViGEm()
        {
            try
            {
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Nefarius.ViGEm.Client.dll")))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Builds the bounding box around every screen. For example, screens at (0,0,1920x1080) and
        /// (1920,0,2560x1440) give left 0, top 0, right 4480 and bottom 1440. Only the saved
        /// top-left corner of the main window is tested, with inclusive edges, so a window starting
        /// at exactly x = 4480 still counts as on screen.
        /// </summary>
        private void CheckScreenSizes()
        {
            // Starting from MaxValue and MinValue makes the first screen set all four edges
            // through Math.Min and Math.Max.
            int left, top;
            left = top = Int32.MaxValue;
            int right, bottom;
            right = bottom = Int32.MinValue;

            foreach (Screen s in Screen.AllScreens)
            {
                Rectangle r = s.Bounds;

                left = Math.Min(left, r.X);
                top = Math.Min(top, r.Y);
                right = Math.Max(right, r.Right);
                bottom = Math.Max(bottom, r.Bottom);
            }
            if (Properties.Settings.Default.MainWindowLocationLeft < left || Properties.Settings.Default.MainWindowLocationLeft > right ||
                Properties.Settings.Default.MainWindowLocationTop < top || Properties.Settings.Default.MainWindowLocationTop > bottom)
            {
                // The user is asked before anything is reset; Cpr_OnYes only runs if the dialog
                // raises OnYes.
                var cpr = new ConfirmPositionReset();
                cpr.OnYes += Cpr_OnYes;
                cpr.ShowDialog();
            }
        }

        /// <summary>
        /// Sets the stored left and top of the main window and of every dialog listed here to 0, so
        /// they reopen at the top-left corner of the primary coordinate origin.
        /// </summary>
        private void Cpr_OnYes()
        {
            Properties.Settings.Default.MainWindowLocationLeft = 0d;
            Properties.Settings.Default.MainWindowLocationTop = 0d;
            Properties.Settings.Default.WebFipWindowLocationLeft = 0d;
            Properties.Settings.Default.WebFipWindowLocationTop = 0d;
            Properties.Settings.Default.DesktopFipWindowLocationLeft = 0d;
            Properties.Settings.Default.DesktopFipWindowLocationTop = 0d;
            Properties.Settings.Default.EditScriptsWindowLocationLeft = 0d;
            Properties.Settings.Default.EditScriptsWindowLocationTop = 0d;
            Properties.Settings.Default.ChangeButtonWindowLocationLeft = 0d;
            Properties.Settings.Default.ChangeButtonWindowLocationTop = 0d;
            Properties.Settings.Default.AddButtonWindowLocationLeft = 0d;
            Properties.Settings.Default.AddButtonWindowLocationTop = 0d;
            Properties.Settings.Default.AddAxisWindowLocationLeft = 0d;
            Properties.Settings.Default.AddAxisWindowLocationTop = 0d;
            Properties.Settings.Default.ChangeAxisWindowLocationLeft = 0d;
            Properties.Settings.Default.ChangeAxisWindowLocationTop = 0d;
            Properties.Settings.Default.EventTreeWindowLocationLeft = 0d;
            Properties.Settings.Default.EventTreeWindowLocationTop = 0d;
            Properties.Settings.Default.VariableTreeWindowLocationLeft = 0d;
            Properties.Settings.Default.VariableTreeWindowLocationTop = 0d;
            Properties.Settings.Default.EventObserverWindowLocationLeft = 0d;
            Properties.Settings.Default.EventObserverWindowLocationTop = 0d;
            Properties.Settings.Default.ApplyTemplateWindowLocationLeft = 0d;
            Properties.Settings.Default.ApplyTemplateWindowLocationTop = 0d;
            Properties.Settings.Default.VariableObserverWindowLocationLeft = 0d;
            Properties.Settings.Default.VariableObserverWindowLocationTop = 0d;
            Properties.Settings.Default.ActionRecorderDialogWindowLocationLeft = 0d;
            Properties.Settings.Default.ActionRecorderDialogWindowLocationTop = 0d;
            Properties.Settings.Default.ScriptObserverWindowLocationLeft = 0d;
            Properties.Settings.Default.ScriptObserverWindowLocationTop = 0d;
        }

        /// <summary>
        /// Resets all stored positions and also moves the main window immediately.
        /// WindowStartupLocation is set to Manual so that Left and Top are honoured.
        /// </summary>
        private void cbResetDialogs_Click(object sender, RoutedEventArgs e)
        {
            Cpr_OnYes();
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = Properties.Settings.Default.MainWindowLocationLeft;
            Top = Properties.Settings.Default.MainWindowLocationTop;
        }

        #region voice commands
        /// <summary>
        /// If the recognizer is not running, it is started and this call polls for it every 100 ms.
        /// loopCntr++ &lt; 50 allows at most 50 sleeps, so the caller blocks for up to about 5
        /// seconds. If voiceRecog is still null after that, the grammar is silently dropped.
        /// </summary>
        public void AddCustomGrammer(string gramNam, List<string> choices)
        {
            if (voiceRecog == null)
            {
                StartVoiceRecognition();
                int loopCntr = 0;
                while (voiceRecog == null && loopCntr++ < 50)
                {
                    Thread.Sleep(100);
                }
            }
            if (voiceRecog != null)
            {
                // The request is queued rather than applied here, so the recognizer picks it up on
                // its own side; this variant carries the word list and leaves fileName unset.
                GrammarHolder gh = new GrammarHolder();
                gh.gramNam = gramNam;
                gh.choices = choices;
                voiceRecog._gramQueue.Enqueue(gh);
            }
        }
        /// <summary>
        /// Same start-and-wait logic as the list overload, with up to 50 waits of 100 ms, but the
        /// holder carries a file name instead of choices.
        /// </summary>
        public void AddCustomGrammer(string gramNam, string fromFile)
        {
            if (voiceRecog == null)
            {
                StartVoiceRecognition();
                int loopCntr = 0;
                while (voiceRecog == null && loopCntr++ < 50)
                {
                    Thread.Sleep(100);
                }
            }
            if (voiceRecog != null)
            {
                GrammarHolder gh = new GrammarHolder();
                gh.gramNam = gramNam;
                gh.fileName = fromFile;
                voiceRecog._gramQueue.Enqueue(gh);
            }
        }
        /// <summary>
        /// Unlike the add methods, this never starts the recognizer; with no recognizer running the
        /// request is dropped. The holder carries only the name, with choices and fileName both
        /// null.
        /// </summary>
        public void RemoveCustomGrammer(string gramNam)
        {
            if (voiceRecog != null)
            {
                GrammarHolder gh = new GrammarHolder();
                gh.gramNam = gramNam;
                gh.choices = null;
                gh.fileName = null;
                voiceRecog._gramQueue.Enqueue(gh);
            }
        }
        #endregion
        #region always on top, vJoy commands
        /// <summary>
        /// Persists the checkbox state and applies it to the window at once.
        /// </summary>
        private void ButtonTopMost_Click(object sender, RoutedEventArgs e)
        {
            profile.BringToFront = ButtonTopMost.IsChecked;
            Topmost = profile.BringToFront;
        }
        /// <summary>
        /// Creates the wrapper only when none exists. On a failed StartUp the setting and both menu
        /// entries are disabled, but the wrapper stays assigned, so later calls do not try StartUp
        /// again until StopvJoy clears it.
        /// </summary>
        private void StartvJoy()
        {
            if (vJoystick == null)
            {
                vJoystick = new VJoyWrapper();
                if (vJoystick.StartUp())
                {
                    bShowvJoyDevices.IsEnabled = true;
                }
                else
                {
                    profile.VJoyEnabled = false;
                    bEnablevJoy.IsChecked = false;
                    bEnablevJoy.IsEnabled = false;
                    bShowvJoyDevices.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// ShutDown is only called on an existing wrapper, but the field is cleared in every case
        /// so StartvJoy can create a new one.
        /// </summary>
        private void StopvJoy()
        {
            if (vJoystick != null)
            {
                vJoystick.ShutDown();
            }
            vJoystick = null;
        }
        /// <summary>
        /// Forces the setting and the menu check on before starting. Setting IsChecked in code does
        /// not raise the Click handler, so this does not loop back into bEnableViGem_Click. A
        /// failed StartUp discards the wrapper, so the next call retries, unlike StartvJoy.
        /// </summary>
        private void StartViGEm()
        {
            profile.ViGEmEnabled = true;
            if (bEnableViGem.IsChecked == false)
            {
                bEnableViGem.IsChecked = true;
            }
            if (viGemWrapper == null)
            {
                viGemWrapper = new ViGEmWrapper();
                if (!viGemWrapper.StartUp())
                {
                    viGemWrapper = null;
                }
            }
        }
        /// <summary>
        /// Mirrors StopvJoy: shuts down an existing wrapper and always clears the field.
        /// </summary>
        private void StopViGEm()
        {
            if (viGemWrapper != null)
            {
                viGemWrapper.ShutDown();
            }
            viGemWrapper = null;
        }

        /// <summary>
        /// Checking starts vJoy; unchecking only stores false and does not call StopvJoy.
        /// </summary>
        private void bEnablevJoy_Click(object sender, RoutedEventArgs e)
        {
            profile.VJoyEnabled = bEnablevJoy.IsChecked;
            if (profile.VJoyEnabled)
            {
                StartvJoy();
            }
        }
        private void bShowvJoyDevices_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new VJoyDeviceList();
            dlg.Owner = this;
            dlg.ShowDialog();
        }
        #endregion
        #region event controller template commands
        /// <summary>
        /// The link dialog is only offered for a loaded configuration whose loadFromMaster flag is
        /// false.
        /// </summary>
        private void bLinkTemplate_Click(object sender, RoutedEventArgs e)
        {
            if (currentConfig != null)
            {
                if (!currentConfig.loadFromMaster)
                {
                    LinkTemplate dlg = new LinkTemplate(currentConfig);
                    dlg.Closed += LinkTmplDlg_Closed;
                    dlg.Owner = this;
                    dlg.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Runs after the modal link dialog closes. The profile is flagged as changed whether or
        /// not links were edited, and the joystick hooks are released before the active joysticks
        /// are set up again.
        /// </summary>
        private void LinkTmplDlg_Closed(object sender, EventArgs e)
        {
            profile.configChanged = true;
            UnHook();
            InitActiveJoysticks();
        }

        /// <summary>
        /// The "+" / "-" text doubles as the state: "+" means linked buttons are hidden, so a click
        /// shows them and switches the text to "-", and the next click hides them again. Only
        /// controls whose definition has fromTemplate set are touched, in both the panel and the
        /// tree view.
        /// </summary>
        private void bToggleLinkedButtons_Click(object sender, RoutedEventArgs e)
        {
            Visibility mode = Visibility.Hidden;
            if (tbToggleLinkButtons.Text.Equals("+"))
            {
                mode = Visibility.Visible;
                tbToggleLinkButtons.Text = "-";
            }
            else
            {
                mode = Visibility.Hidden;
                tbToggleLinkButtons.Text = "+";
            }
            // Every child of buttonPanel must be a ButtonEventControl and every tree item's Tag
            // one too; any other element makes the cast throw.
            foreach (ButtonEventControl bc in buttonPanel.Children)
            {
                if (bc.myDefinition.fromTemplate)
                {
                    bc.Visibility = mode;
                }
            }
            foreach (TreeViewItem tvi in tvButtons.Items)
            {
                if (((ButtonEventControl)tvi.Tag).myDefinition.fromTemplate)
                {
                    tvi.Visibility = mode;
                }
            }
        }
        /// <summary>
        /// Same toggle as bToggleLinkedButtons_Click, applied to axis controls in axisPanel and
        /// tvAxis, using tbToggleLinkAxis as the state marker.
        /// </summary>
        private void bToggleLinkedAxis_Click(object sender, RoutedEventArgs e)
        {
            Visibility mode = Visibility.Hidden;
            if (tbToggleLinkAxis.Text.Equals("+"))
            {
                mode = Visibility.Visible;
                tbToggleLinkAxis.Text = "-";
            }
            else
            {
                mode = Visibility.Hidden;
                tbToggleLinkAxis.Text = "+";
            }
            foreach (JoystickAxisControl bc in axisPanel.Children)
            {
                if (bc.myDefinition.fromTemplate)
                {
                    bc.Visibility = mode;
                }
            }
            foreach (TreeViewItem tvi in tvAxis.Items)
            {
                if (((JoystickAxisControl)tvi.Tag).myDefinition.fromTemplate)
                {
                    tvi.Visibility = mode;
                }
            }
        }
        /// <summary>
        /// After storing the setting both panels are re-sorted. When a panel is in tree view mode,
        /// its tree handler is re-run with null arguments so the tree reflects the new default.
        /// </summary>
        private void cbLinkedElements_Click(object sender, RoutedEventArgs e)
        {
            profile.LinksClosedByDefault = cbLinkedElements.IsChecked;
            SortAxisPanel();
            SortButtonPanel();
            if (profile.ButtonPanelTreeViewMode)
            {
                bTreePanels_Click(null, null);
            }
            if (profile.AxisPanelTreeViewMode)
            {
                bTreeAxisPanels_Click(null, null);
            }
        }
        #endregion

        /// <summary>
        /// Like the vJoy entry, unchecking only stores false and does not stop ViGEm.
        /// </summary>
        private void bEnableViGem_Click(object sender, RoutedEventArgs e)
        {
            profile.ViGEmEnabled = bEnableViGem.IsChecked;
            if (profile.ViGEmEnabled)
            {
                StartViGEm();
            }
        }

        /// <summary>
        /// A checked entry opens the tracker offset by 100 from the main window; the position is
        /// set after Show. Unchecking closes it, which raises MyTracker_Closed to clear the field.
        /// </summary>
        private void bTrackMouse_Click(object sender, RoutedEventArgs e)
        {
            if (bTrackMouse.IsChecked)
            {
                myTracker = new MouseTracker();
                myTracker.Closed += MyTracker_Closed;
                myTracker.WindowStartupLocation = WindowStartupLocation.Manual;
                myTracker.Show();
                myTracker.Left = this.Left + 100;
                myTracker.Top = this.Top + 100;
            }
            else
            {
                myTracker.Close();
            }
        }
        /// <summary>
        /// Also reached when the user closes the tracker window directly, so the menu check is
        /// cleared to match.
        /// </summary>
        private void MyTracker_Closed(object sender, EventArgs e)
        {
            myTracker = null;
            bTrackMouse.IsChecked = false;
        }

        private void ButtonAutoStartSim_Click(object sender, RoutedEventArgs e)
        {
            profile.AutoStartSimulator = ButtonAutoStartSim.IsChecked;
        }


        private void bAddonWebFipPorts_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AddonFIPPortConfigs();
            dlg.Owner = this;
            dlg.Closed += GSdlg_Closed;
            dlg.ShowDialog();
        }

        private void bInputVars_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is told whether a simulator connection object exists.
            var dlg = new InputCustomVariable(Sim != null);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void bInputEvents_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new InputCustomEvent(Sim != null);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Desktop webs only start while Sim is set. In offline mode the current aircraft id is
        /// queued for the new thread, followed by a 500 ms pause. The worker thread is STA because
        /// it hosts a WPF window. Disabling enqueues a stop request on the handler rather than
        /// closing it directly.
        /// </summary>
        private void bDeskWeb_Click(object sender, RoutedEventArgs e)
        {
            profile.EnableDektopWebs = bDeskWeb.IsChecked;
            if (profile.EnableDektopWebs)
            {
                if (Sim != null)
                {
                    if (Sim is SimConnectWrapperOffline)
                    {
                        // Consumed by ThreadProcDesktopWebs when it builds the handler.
                        _offlineModeOnDeskWebs.Enqueue(this.currentConfig.aircraftId);
                        Thread.Sleep(500);
                    }
                    _signal.Set();
                    if (desktopWebHandlerThread == null)
                    {
                        desktopWebHandlerThread = new Thread(new ThreadStart(ThreadProcDesktopWebs));
                        desktopWebHandlerThread.SetApartmentState(ApartmentState.STA);
                        desktopWebHandlerThread.Start();
                    }
                }
            }
            else
            {
                if (desktopWebHandler != null)
                {
                    desktopWebHandler._stop.Enqueue(true);
                }
            }
        }

        /// <summary>
        /// Drains the whole queue and keeps only the last entry; a null entry becomes an empty
        /// string. With an empty queue (online mode), cfgId stays null. ShowDialog blocks this
        /// thread until the window closes.
        /// </summary>
        private void ThreadProcDesktopWebs()
        {
            string cfgId = null;
            string cfg;
            while (_offlineModeOnDeskWebs.TryDequeue(out cfg))
            {
                cfgId = cfg ?? "";
            }
            desktopWebHandler = new DesktopWebHandler(cfgId);
            desktopWebHandler.Closed += DesktopWebHandler_Closed;
            desktopWebHandler.ShowDialog();
        }

        /// <summary>
        /// Clearing both fields lets the next enable start a new thread and window.
        /// </summary>
        private void DesktopWebHandler_Closed(object sender, EventArgs e)
        {
            desktopWebHandler = null;
            desktopWebHandlerThread = null;
        }

        /// <summary>
        /// Auto offline mode and auto connect are kept exclusive: turning offline mode on switches
        /// auto connect off, but turning it off leaves auto connect as it is.
        /// </summary>
        private void ButtonAutoOffline_Click(object sender, RoutedEventArgs e)
        {
            if (ButtonAutoOffline.IsChecked)
            {
                profile.AutoOfflineMode = true;
                profile.AutoConnect = false;
                ButtonAutoConnect.IsChecked = false;
            }
            else
            {
                profile.AutoOfflineMode = false;
            }
        }

        /// <summary>
        /// The auto-load config can only be set while connected in offline mode with a config
        /// loaded; otherwise the check is reverted and the stored config cleared. The header is
        /// always refreshed, showing "None" when no config is stored.
        /// </summary>
        private void ButtonAutoOfflineProfile_Click(object sender, RoutedEventArgs e)
        {
            if (Sim != null && Sim is SimConnectWrapperOffline && currentConfig != null)
            {
                if (ButtonAutoOfflineProfile.IsChecked)
                {
                    profile.AutoOfflineConfig = currentConfig.aircraftId;
                    profile.AutoConnect = false;
                    ButtonAutoConnect.IsChecked = false;
                }
                else
                {
                    profile.AutoOfflineConfig = null;
                }
            }
            else
            {
                ButtonAutoOfflineProfile.IsChecked = false;
                profile.AutoOfflineConfig = null;
            }
            ButtonAutoOfflineProfile.Header = "Load config: " + (profile.AutoOfflineConfig != null ? profile.AutoOfflineConfig : "None");
        }

        /// <summary>
        /// For any dropped files, the timers are paused while a config is loaded, and a database
        /// backup is written before importing, even if nothing turns out to be importable.
        /// </summary>
        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    if (currentConfig != null)
                    {
                        joystickTimer.Stop();
                        processingTimer.Stop();
                    }
                    profile.CreateDBBackup();
                    DropImportHandler dih = new DropImportHandler(midiInputDevices, midiOutputDevices, allJoysticks);
                    DropImportResult result = dih.Process(files);
                    // The message counts each category. For example, 2 templates and 1 script give
                    // "Imported 2 Template 1 Script files".
                    if (result.Count > 0)
                    {
                        string msg = "Imported";
                        if (result.templates.Count > 0)
                        {
                            msg += " " + result.templates.Count.ToString() + " Template";
                        }
                        if (result.scripts.Count > 0)
                        {
                            msg += " " + result.scripts.Count.ToString() + " Script";
                        }
                        if (result.bvarmaps.Count > 0)
                        {
                            msg += " " + result.bvarmaps.Count.ToString() + " BVarMap";
                        }
                        if (result.gaugelayouts.Count > 0)
                        {
                            msg += " " + result.gaugelayouts.Count.ToString() + " GaugeLayout";
                        }
                        if (result.desklayouts.Count > 0)
                        {
                            msg += " " + result.desklayouts.Count.ToString() + " AppLayout";
                        }
                        if (result.varEvents.Count > 0)
                        {
                            msg += " " + result.varEvents.Count.ToString() + " Event/Variables";
                        }
                        msg += " files";
                        if (currentConfig != null)
                        {
                            // Offers to link each imported template that is not the current
                            // aircraft and not already linked, directly or through other links.
                            // The loop stops after the first Yes, so at most one template is
                            // linked per drop.
                            foreach (var t in result.templates)
                            {
                                if (!t.Equals(currentConfig.aircraftId))
                                {
                                    if (!LinkTemplate.CheckIfLinkedRecursive(currentConfig, t, profile))
                                    {
                                        if (AaoMessageBox.Show(this, "Do you want to link template <" + t + "> to your current aircraft?", "AAO", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                        {
                                            if (currentConfig.linkedTemplates == null)
                                            {
                                                currentConfig.linkedTemplates = new List<string>();
                                            }
                                            currentConfig.linkedTemplates.Add(t);
                                            break;
                                        }
                                    }
                                }
                            }
                            // User scripts and joysticks are re-initialised after any successful
                            // import while a config is loaded, whether or not a template was
                            // linked.
                            InitUserScripts();
                            InitActiveJoysticks();
                        }

                        TimedMessageBox.Show(this, msg, 4);
                    }
                    else
                    {
                        TimedMessageBox.Show(this, "No valid import file found", 2);
                    }

                    // The timers stopped earlier are resumed under the same condition that paused
                    // them.
                    if (currentConfig != null)
                    {
                        joystickTimer.Start();
                        processingTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Appends the template name passed in as the object argument to the current config's
        /// links, creating the list on first use.
        /// </summary>
        private void Drop_Ynomb_YesClicked(object _args)
        {
            if (currentConfig.linkedTemplates == null)
            {
                currentConfig.linkedTemplates = new List<string>();
            }
            currentConfig.linkedTemplates.Add((string)_args);
        }
        private void ButtonMinimizeToSystemTray_Click(object sender, RoutedEventArgs e)
        {
            profile.MinimizeToSystemTray = ButtonMinimizeToSystemTray.IsChecked;
        }

        private void bWebFipsTransparent_Click(object sender, RoutedEventArgs e)
        {
            profile.WebFipsTransparent = bWebFipsTransparent.IsChecked;
        }

        /// <summary>
        /// The interface is always stopped first, so re-enabling restarts it with a fresh handler.
        /// </summary>
        private void bEnableCAN_Click(object sender, RoutedEventArgs e)
        {
            profile.CanDevicesEnabled = bEnableCAN.IsChecked;
            StopCanInterface();
            if (profile.CanDevicesEnabled)
            {
                StartCanInterface();
            }
        }

        /// <summary>
        /// Opens at most one non-modal selection window; closing it restarts the interface so a
        /// running handler is recreated.
        /// </summary>
        private void bSelectCANDevices_Click(object sender, RoutedEventArgs e)
        {
            if (canDlg == null)
            {
                canDlg = new CAN.CANInterfaceSelection();
                canDlg.Closed += CanDlg_Closed;
                canDlg.Owner = this;
                canDlg.Show();
            }
        }

        private void CanDlg_Closed(object sender, EventArgs e)
        {
            canDlg = null;
            StopCanInterface();
            if (profile.CanDevicesEnabled)
            {
                StartCanInterface();
            }
        }
        /// <summary>
        /// _signal is set before the handler thread starts. A new thread is only made when none is
        /// recorded, and a failure to start clears the field.
        /// </summary>
        private void StartCanInterface()
        {
            try
            {
                _signal.Set();
                if (canDeviceHandlerThread == null)
                {
                    canDeviceHandlerThread = new Thread(new ThreadStart(ThreadProcCanDeviceHandlerThread));
                    canDeviceHandlerThread.Start();
                }
            }
            catch (Exception e)
            {
                profile.StartupLog("Couldn't start CAN interface " + e.Message);
                canDeviceHandlerThread = null;
            }
        }

        /// <summary>
        /// Only acts once the handler object exists. If the thread is still inside the handler's
        /// constructor, canDeviceHandler is null and nothing is stopped here.
        /// </summary>
        private void StopCanInterface()
        {
            try
            {
                if (canDeviceHandler != null)
                {
                    canDeviceHandler._stop = true;
                    canDeviceHandlerThread = null;
                    canDeviceHandler = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// The handler's constructor runs on this thread. On failure both fields are cleared so
        /// StartCanInterface can try again.
        /// </summary>
        private void ThreadProcCanDeviceHandlerThread()
        {
            try
            {
                canDeviceHandler = new TormeLia.CAN.CANDeviceHandler();
            }
            catch (Exception e)
            {
                profile.StartupLog("Couldn't start CAN interface " + e.Message);
                canDeviceHandlerThread = null;
                canDeviceHandler = null;
            }
        }

        /// <summary>
        /// Scans the plugins folder and its immediate subfolders, one level deep, for .exe files.
        /// Names are deduplicated by file name only, so a top-level exe wins over a same-named one
        /// in a subfolder. Disabled names are skipped. A missing folder starts nothing.
        /// </summary>
        private void StartPlugins()
        {
            try
            {
                _signal.Set();
                DirectoryInfo di = new DirectoryInfo(profile.pluginsPath);
                List<string> filenames = new List<string>();
                if (di.Exists)
                {
                    foreach (FileInfo file in di.GetFiles("*.exe"))
                    {
                        if (!filenames.Contains(file.Name) && !profile.DisabledPlugins.Contains(file.Name))
                        {
                            filenames.Add(file.Name);
                            // One path is enqueued for each thread started, so every thread
                            // dequeues exactly one path, though not necessarily the one enqueued
                            // just before it.
                            _pluginExes.Enqueue(file.FullName);
                            Thread y = new Thread(new ThreadStart(ThreadProcPluginHandler));
                            y.Start();
                        }
                    }
                    foreach (var subDir in di.GetDirectories())
                    {
                        foreach (FileInfo file in subDir.GetFiles("*.exe"))
                        {
                            if (!filenames.Contains(file.Name) && !profile.DisabledPlugins.Contains(file.Name))
                            {
                                filenames.Add(file.Name);
                                _pluginExes.Enqueue(file.FullName);
                                Thread y = new Thread(new ThreadStart(ThreadProcPluginHandler));
                                y.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                profile.StartupLog("Couldn't start Plugins " + e.Message);
            }
        }
        /// <summary>
        /// Sets _stop on each handler and then always clears the list, even when signalling throws
        /// part way.
        /// </summary>
        private void StopPlugins()
        {
            try
            {
                for (int i = 0; i < pluginHandler.Count; i++)
                {
                    pluginHandler[i]._stop = true;
                }
            }
            catch { }
            pluginHandler.Clear();
        }
        /// <summary>
        /// Takes one path from the queue and records the handler only if Start succeeds. If the
        /// constructor throws before dequeuing, the log shows an empty name.
        /// </summary>
        private void ThreadProcPluginHandler()
        {
            string fileName = "";
            try
            {
                PluginHandler ph = new PluginHandler();
                if (_pluginExes.TryDequeue(out fileName))
                {
                    if (ph.Start(fileName))
                    {
                        pluginHandler.Add(ph);
                    }
                    else
                    {
                        profile.StartupLog("Couldn't start Plugin <" + fileName + ">");
                    }
                }
            }
            catch (Exception e)
            {
                profile.StartupLog("Couldn't start Plugin <" + fileName + "> " + e.Message);
            }
        }
        /// <summary>
        /// Odd-length input returns null. Each pair of characters makes one byte, high nibble
        /// first. For example, "1F" gives ('1' = 1 &lt;&lt; 4) + ('F' = 15) = 31. Characters are
        /// not validated, so input outside hex digits produces unchecked values.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                return null;
            }
            byte[] arr = new byte[hex.Length >> 1];
            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }
            return arr;
        }

        /// <summary>
        /// Maps by character code. Codes below 58 are digits and subtract 48, so '7' gives 7. Codes
        /// below 97 are treated as uppercase and subtract 55, so 'B' = 66 gives 11. All others are
        /// treated as lowercase and subtract 87, so 'b' = 98 gives 11.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = (int)hex;
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }

        /// <summary>
        /// Toggles the CAN monitor: the first click opens it and the next closes it, which runs
        /// CanObs_Closed.
        /// </summary>
        private void bObserverCAN_Click(object sender, RoutedEventArgs e)
        {
            if (canObs == null)
            {
                canObs = new CAN.CANMonitor();
                canObs.Closed += CanObs_Closed;
                canObs.Show();
            }
            else
            {
                canObs.Close();
            }
        }

        /// <summary>
        /// Also runs when the user closes the monitor directly, so the toggle is unchecked to
        /// match.
        /// </summary>
        private void CanObs_Closed(object sender, EventArgs e)
        {
            bObserverCAN.IsChecked = false;
            canObs = null;
        }
    }
}
