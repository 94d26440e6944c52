/*
 * Handles several main-window controls. It publishes one joystick's axis and slider readings as a
 * comma-separated string L-var in SimVarCache, switches joystickTimer's tick interval and queues
 * pause, unpause and dictation commands to the voice recognizer. It also adjusts the error
 * threshold with the mouse wheel and rescans devices. Settings live on the shared profile object.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TormeLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Finds the joystick whose instance GUID string equals guid and stores its X, Y, Z, three
        /// rotations and each slider as one string such as "100,200,...". If nothing matches, or
        /// reading throws, the L-var is still written with whatever was built, possibly empty.
        /// </summary>
        public void GetJoystickAxis(string guid, string lvarname)
        {
            string varname;
            string values = "";

            varname = "(L:" + lvarname + ", String)";
            try
            {
                foreach (ActiveJoystick candidate in this.allJoysticks)
                {
                    if (candidate.joystick.Information.InstanceGuid.ToString().Equals(guid))
                    {
                        SharpDX.DirectInput.JoystickState state = new SharpDX.DirectInput.JoystickState();
                        candidate.joystick.GetCurrentState(ref state);
                        values += state.X.ToString() + ",";
                        values += state.Y.ToString() + ",";
                        values += state.Z.ToString() + ",";
                        values += state.RotationX.ToString() + ",";
                        values += state.RotationY.ToString() + ",";
                        values += state.RotationZ.ToString() + ",";
                        for (int j = 0; j < state.Sliders.Length; j++)
                        {
                            values += state.Sliders[j] + ",";
                        }
                        // Stops at the first match, so only the first joystick with that GUID is
                        // read.
                        break;
                    }
                }
            }
            catch
            {

            }
            // Removes the trailing comma; an empty string is stored unchanged.
            if (values.Length > 1)
            {
                values = values.Substring(0, values.Length - 1);
            }
            SimVarCache.AddOrUpdateLvar(varname, values);
        }

        private void bConfigureSpeechRecog_Click(object sender, RoutedEventArgs e)
        {
            VoiceRecConfig voiceRecConfig = new VoiceRecConfig();
            voiceRecConfig.Owner = this;
            voiceRecConfig.ShowDialog();
            return;
        }

        private void cbJoystickHighSens_Click(object sender, RoutedEventArgs e)
        {
            profile.AxisHighSensitivityMode = cbJoystickHighSens.IsChecked == true;
            // The mode is also exposed to the L-var cache as 1 or 0.
            SimVarCache.AddOrUpdateLvar("(L:AaoJoystickHighSensitivity)", (double)(profile.AxisHighSensitivityMode ? 1 : 0));
            // The timer is stopped while its interval changes (27 ms in high sensitivity, 55 ms
            // otherwise) and restarted only if it was already running, so a stopped timer stays
            // stopped.
            bool timerEnabled = false;
            if (joystickTimer.IsEnabled)
            {
                joystickTimer.Stop();
                timerEnabled = true;
            }
            if (profile.AxisHighSensitivityMode == true)
            {
                joystickTimer.Interval = new TimeSpan(0, 0, 0, 0, 27);

            }
            else
            {
                joystickTimer.Interval = new TimeSpan(0, 0, 0, 0, 55);

            }
            if (timerEnabled)
            {
                joystickTimer.Start();
            }
            return;
        }

        public void PauseVoiceRecognition()
        {
            // Commands are only queued on _control; nothing is sent if voiceRecog was never
            // created.
            if (this.voiceRecog != null)
            {
                this.voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.PAUSE);
            }
        }
        public void UnPauseVoiceRecognition()
        {
            if (this.voiceRecog != null)
            {
                this.voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.UNPAUSE);
            }
        }

        private void cbTtsloopback_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored flag instead of reading the checkbox's IsChecked.
            profile.PreventVoiceRecLoopback = !profile.PreventVoiceRecLoopback;
        }

        public void ParseDictationForVoiceRec()
        {
            if (this.voiceRecog != null)
            {
                this.voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.PARSE_DICTATION);
            }
        }
        private void bScErrorThreshold_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel event moves the threshold by exactly one, whatever the delta's size; a
            // zero delta only refreshes the header.
            if (e.Delta > 0)
            {
                profile.ExceptionThreshold++;
            }
            else if (e.Delta < 0)
            {
                profile.ExceptionThreshold--;
                // Clamps at 0, so scrolling down from 0 leaves it at 0.
                if (profile.ExceptionThreshold < 0)
                {
                    profile.ExceptionThreshold = 0;
                }
            }
            bScErrorThreshold.Header = "Reset connection after " + profile.ExceptionThreshold + " errors";
        }
        private void bRescanJoysticks_Click(object sender, RoutedEventArgs e)
        {
            // Bindings are released before the scan, and the active joysticks are rebuilt last,
            // after any MIDI restart.
            Unbind();
            ScanJoysticks();
            if (this.profile.EnableMidi)
            {
                StopMidi();
                StartMidi();
            }
            InitActiveJoysticks();
        }
    }
}
