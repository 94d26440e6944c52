using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for MouseSensitivity.
    /// </summary>
    public partial class MouseSensitivity : Window
    {
        /// <summary>
        /// The definitions profile.
        /// </summary>
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Instantiates a new instance of the <see cref="MouseSensitivity"/> class.
        /// </summary>
        public MouseSensitivity()
        {
            InitializeComponent();

            this.Loaded += MouseSensitivity_Loaded;

            // "F0" rounds to a whole number for display; ToString never returns null, so the
            // fallback to an empty string has no effect.
            tbAileron.Text = profile.MouseAileronSensitivity.ToString("F0") ?? "";
            tbElevator.Text = profile.MouseElevatorSensitivity.ToString("F0") ?? "";
            tbRudder.Text = profile.MouseRudderSensitivity.ToString("F0") ?? "";
            tbThrottle.Text = profile.MouseThrottleSensitivity.ToString("F0") ?? "";
            tbSpoilers.Text = profile.MouseSpoilersSensitivity.ToString("F0") ?? "";
            // Any cursor value other than HIDDEN or CROSS shows as Default, so an unknown stored
            // value is displayed as Default without being changed in the profile.
            switch (profile.MouseYokeCursor)
            {
                case MOUSE_YOKE_CURSOR.HIDDEN: rbHidden.IsChecked = true; break;
                case MOUSE_YOKE_CURSOR.CROSS: rbCross.IsChecked = true; break;
                default: rbDefault.IsChecked = true; break;
            }
            // Any trim value other than BUTTON is shown as Event.
            if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON)
            {
                rbButtonTrim.IsChecked = true;
            }
            else
            {
                rbEventTrim.IsChecked = true;
            }
            // Values are written straight to the shared profile by each handler, so there is no
            // cancel; closing the window keeps every change.
            cbDisableOnRightButton.IsChecked = profile.DisableMouseYokeRB;
        }

        /// <summary>
        /// Handles the Loaded event of the MouseSensitivity control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MouseSensitivity_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the tbAileron control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void TbAileron_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // One step per wheel notch regardless of Delta size; a zero delta counts as a
            // decrease. The value is kept within 1 to 300, so 300 plus a notch up stays 300 and 1
            // minus a notch down stays 1.
            if(e.Delta > 0)
            {
                profile.MouseAileronSensitivity++;
                if(profile.MouseAileronSensitivity > 300)
                {
                    profile.MouseAileronSensitivity = 300;
                }
            }
            else
            {
                profile.MouseAileronSensitivity--;
                if (profile.MouseAileronSensitivity < 1)
                {
                    profile.MouseAileronSensitivity = 1;
                }
            }
            // The read-only box is refreshed from the clamped profile value so the display never
            // shows an out-of-range number.
            tbAileron.Text = profile.MouseAileronSensitivity.ToString("F0") ?? "";
        }

        /// <summary>
        /// Handles the Click event of the BClose control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the tbElevator control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void TbElevator_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same 1 to 300 clamp and one-step-per-notch rule as aileron.
            if (e.Delta > 0)
            {
                profile.MouseElevatorSensitivity++;
                if (profile.MouseElevatorSensitivity > 300)
                {
                    profile.MouseElevatorSensitivity = 300;
                }
            }
            else
            {
                profile.MouseElevatorSensitivity--;
                if (profile.MouseElevatorSensitivity < 1)
                {
                    profile.MouseElevatorSensitivity = 1;
                }
            }
            tbElevator.Text = profile.MouseElevatorSensitivity.ToString("F0") ?? "";
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the tbRudder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void TbRudder_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same 1 to 300 clamp and one-step-per-notch rule as aileron.
            if (e.Delta > 0)
            {
                profile.MouseRudderSensitivity++;
                if (profile.MouseRudderSensitivity > 300)
                {
                    profile.MouseRudderSensitivity = 300;
                }
            }
            else
            {
                profile.MouseRudderSensitivity--;
                if (profile.MouseRudderSensitivity < 1)
                {
                    profile.MouseRudderSensitivity = 1;
                }
            }
            tbRudder.Text = profile.MouseRudderSensitivity.ToString("F0") ?? "";
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the tbThrottle control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void TbThrottle_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same 1 to 300 clamp and one-step-per-notch rule as aileron.
            if (e.Delta > 0)
            {
                profile.MouseThrottleSensitivity++;
                if (profile.MouseThrottleSensitivity > 300)
                {
                    profile.MouseThrottleSensitivity = 300;
                }
            }
            else
            {
                profile.MouseThrottleSensitivity--;
                if (profile.MouseThrottleSensitivity < 1)
                {
                    profile.MouseThrottleSensitivity = 1;
                }
            }
            tbThrottle.Text = profile.MouseThrottleSensitivity.ToString("F0") ?? "";
        }

        /// <summary>
        /// Handles the PreviewMouseWheel event of the tbSpoilers control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseWheelEventArgs"/> instance containing the event data.</param>
        private void TbSpoilers_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same 1 to 300 clamp and one-step-per-notch rule as aileron.
            if (e.Delta > 0)
            {
                profile.MouseSpoilersSensitivity++;
                if (profile.MouseSpoilersSensitivity > 300)
                {
                    profile.MouseSpoilersSensitivity = 300;
                }
            }
            else
            {
                profile.MouseSpoilersSensitivity--;
                if (profile.MouseSpoilersSensitivity < 1)
                {
                    profile.MouseSpoilersSensitivity = 1;
                }
            }
            tbSpoilers.Text = profile.MouseSpoilersSensitivity.ToString("F0") ?? "";
        }

        /// <summary>
        /// Handles the Click event of the rbNormal control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RbNormal_Click(object sender, RoutedEventArgs e)
        {
            // Click also fires when an already checked button is clicked again, so the check
            // guards the write.
            if (rbDefault.IsChecked.Value)
            {
                profile.MouseYokeCursor = MOUSE_YOKE_CURSOR.DEFAULT;
            }
        }

        /// <summary>
        /// Handles the Click event of the rbHidden control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RbHidden_Click(object sender, RoutedEventArgs e)
        {
            if (rbHidden.IsChecked.Value)
            {
                profile.MouseYokeCursor = MOUSE_YOKE_CURSOR.HIDDEN;
            }
        }

        /// <summary>
        /// Handles the Click event of the rbCross control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RbCross_Click(object sender, RoutedEventArgs e)
        {
            if (rbCross.IsChecked.Value)
            {
                profile.MouseYokeCursor = MOUSE_YOKE_CURSOR.CROSS;
            }
        }

        /// <summary>
        /// Handles the Click event of the rbButtonTrim control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RbButtonTrim_Click(object sender, RoutedEventArgs e)
        {
            // Written only when checked, mirroring the cursor handlers.
            if(rbButtonTrim.IsChecked.Value)
            {
                profile.MouseYokeTrim = MOUSE_YOKE_TRIM.BUTTON;
            }
        }

        /// <summary>
        /// Handles the Click event of the rbEventTrim control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void RbEventTrim_Click(object sender, RoutedEventArgs e)
        {
            if (rbEventTrim.IsChecked.Value)
            {
                profile.MouseYokeTrim = MOUSE_YOKE_TRIM.EVENT;
            }
        }

        /// <summary>
        /// Handles the Click event of the cbDisableOnRightButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void CbDisableOnRightButton_Click(object sender, RoutedEventArgs e)
        {
            // A two-state check box never reports null, so the cast does not throw here.
            profile.DisableMouseYokeRB = (bool)cbDisableOnRightButton.IsChecked;
        }
    }
}
