/*
 * Edits one Saitek hardware configuration in place from a settings panel. The constructor copies
 * the encoder click modes, the MIDI mode and the channel from the definition into the controls,
 * and each handler writes one control's value straight back into that same object. The three mode
 * handlers keep the definition's midiMode and localMidiMode flags in step with the aircraft
 * configuration's overrideSaitekPanelInMidiMode list. They also hide the events button whenever a
 * MIDI mode is active and set configChanged on the shared Definitions instance. The channel box
 * takes mouse-wheel and typed input, and it falls back to "0" when the text does not parse as an
 * integer.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TormeLia
{
    /// <summary>
    /// Logique d'interaction pour SaitekConfigControl.xaml
    /// </summary>
    public partial class SaitekConfigControl : UserControl
    {
        /// <summary>
        /// Every handler writes directly into this object, with no separate apply or cancel step in
        /// this control.
        /// </summary>
        SaitekPanels.SaitekHardwareConfiguration myDefinition;

        /// <summary>
        /// May be null; the local MIDI option is then disabled and the mode handlers skip the
        /// override list.
        /// </summary>
        AircraftConfiguration acConfig;

        private Definitions profile = Definitions.Instance;

        public SaitekConfigControl(SaitekPanels.SaitekHardwareConfiguration myDefinition, AircraftConfiguration acConfig)
        {
            InitializeComponent();
            this.Loaded += SaitekConfigControl_Loaded;
            this.myDefinition = myDefinition;
            this.acConfig = acConfig;

            lbDeviceName.Content = myDefinition.DeviceType + " (firmware " + myDefinition.DeviceVersion + ")";

            // radio buttons
            rbSingleClick.IsChecked = myDefinition.SingleClickEncoderOne;
            rbDoubleClick.IsChecked = !myDefinition.SingleClickEncoderOne;
            rbTwoSingleClick.IsChecked = myDefinition.SingleClickEncoderTwo;
            rbTwoDoubleClick.IsChecked = !myDefinition.SingleClickEncoderTwo;

            rbDefaultMode.IsChecked = !myDefinition.midiMode;
            rbMidiMode.IsChecked = myDefinition.midiMode;

            tbChannel.Text = myDefinition.channel.ToString();

            // Without an aircraft configuration there is nowhere to store a per-aircraft override.
            // The local MIDI state is read from whether DevicePath is in the override list, not
            // from the definition's localMidiMode flag.
            if (acConfig == null)
            {
                rbLocalMidiMode.IsChecked = false;
                rbLocalMidiMode.IsEnabled = false;
            }
            else
                rbLocalMidiMode.IsChecked = acConfig.overrideSaitekPanelInMidiMode.Contains(myDefinition.DevicePath);

            // IsChecked.Value cannot be null here, because both buttons were just given plain bool
            // values in every branch above. The events button is hidden in either MIDI mode,
            // matching the mode click handlers.
            if (rbMidiMode.IsChecked.Value || rbLocalMidiMode.IsChecked.Value)
                bEvents.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// check device is connected / if not : overriding background border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaitekConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            // An orange-red background marks a device whose configuration is shown while the
            // hardware is not connected.
            if (!myDefinition.deviceIsConnected)
            {
                MainBorder.Background = System.Windows.Media.Brushes.OrangeRed;
            }
        }



        /// <summary>
        /// event single click encoder one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbSingleClick_Click(object sender, RoutedEventArgs e)
        {
            myDefinition.SingleClickEncoderOne = rbSingleClick.IsChecked.Value;
        }

        /// <summary>
        /// event double click encoder one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbDoubleClick_Click(object sender, RoutedEventArgs e)
        {
            // Double click is stored as the inverse of SingleClickEncoderOne, so one flag holds
            // the choice for encoder one.
            myDefinition.SingleClickEncoderOne = !rbDoubleClick.IsChecked.Value;
        }

        /// <summary>
        /// show panel events management
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BEvents_Click(object sender, RoutedEventArgs e)
        {
            SaitekPanels.ManagePanelEvents managePanelEvents = new SaitekPanels.ManagePanelEvents(myDefinition, acConfig);
            managePanelEvents.ShowDialog();
        }

        /// <summary>
        /// event single click encoder two
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbTwoSingleClick_Click(object sender, RoutedEventArgs e)
        {
            myDefinition.SingleClickEncoderTwo = rbTwoSingleClick.IsChecked.Value;
        }

        /// <summary>
        /// event double click encoder two
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RbTwoDoubleClick_Click(object sender, RoutedEventArgs e)
        {
            // Same single-flag scheme for encoder two as for encoder one.
            myDefinition.SingleClickEncoderTwo = !rbTwoDoubleClick.IsChecked.Value;
        }

        /// <summary>
        /// manage definitions when midi mode selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbMidiMode_Click(object sender, RoutedEventArgs e)
        {
            // Global MIDI mode excludes local mode. The device path is removed from the override
            // list so that the list and the flags agree.
            myDefinition.midiMode = true;
            myDefinition.localMidiMode = false;

            if (acConfig != null)
            {
                if (acConfig.overrideSaitekPanelInMidiMode.Contains(myDefinition.DevicePath))
                    acConfig.overrideSaitekPanelInMidiMode.Remove(myDefinition.DevicePath);
            }

            bEvents.Visibility = Visibility.Hidden;
            profile.configChanged = true;
        }

        /// <summary>
        /// manage definitions when default mode selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbDefaultMode_Click(object sender, RoutedEventArgs e)
        {
            // Default mode clears both MIDI flags and any override, and it is the only mode that
            // shows the events button.
            myDefinition.midiMode = false;
            myDefinition.localMidiMode = false;

            if (acConfig != null)
            {
                if (acConfig.overrideSaitekPanelInMidiMode.Contains(myDefinition.DevicePath))
                    acConfig.overrideSaitekPanelInMidiMode.Remove(myDefinition.DevicePath);
            }

            bEvents.Visibility = Visibility.Visible;
            profile.configChanged = true;
        }

        /// <summary>
        /// manage definitions when local midi mode selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbLocalMidiMode_Click(object sender, RoutedEventArgs e)
        {
            // Contains is checked before Add, so repeated clicks leave a single entry for this
            // device path.
            myDefinition.midiMode = false;
            myDefinition.localMidiMode = true;

            if (acConfig != null)
            {
                if (!acConfig.overrideSaitekPanelInMidiMode.Contains(myDefinition.DevicePath))
                    acConfig.overrideSaitekPanelInMidiMode.Add(myDefinition.DevicePath);
            }

            bEvents.Visibility = Visibility.Hidden;
            profile.configChanged = true;
        }

        /// <summary>
        /// show panel variables management
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BVariables_Click(object sender, RoutedEventArgs e)
        {
            TormeLia.SaitekPanels.ManagePanelVariables managePanelVariables = new TormeLia.SaitekPanels.ManagePanelVariables(myDefinition, acConfig);
            managePanelVariables.ShowDialog();
        }

        /// <summary>
        /// A wheel step changes the channel by one: text "3" with a positive Delta becomes 4. A
        /// negative Delta at 0 leaves it at 0, so the wheel never goes below zero.
        /// </summary>
        private void tbChannel_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (myDefinition != null)
            {
                try
                {
                    int val = int.Parse(tbChannel.Text);
                    if (e.Delta > 0x0)
                    {
                        //value up
                        val++;
                    }
                    else if (e.Delta < 0x0 && val > 0)
                    {
                        //value down
                        val--;
                    }
                    // The channel is written here before Text is set. Setting Text then raises
                    // TextChanged, which parses the same value again.
                    myDefinition.channel = val;
                    tbChannel.Text = val.ToString();
                }
                catch
                {
                    // Empty or non-numeric text lands here. Writing "0" raises TextChanged, which
                    // then sets the channel to 0.
                    tbChannel.Text = "0";
                }
            }
            // Marking the event handled keeps the wheel from also scrolling an enclosing
            // container.
            e.Handled = true;
        }

        private void tbChannel_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The null check covers a TextChanged raised before myDefinition is assigned.
                if (myDefinition != null)
                    myDefinition.channel = int.Parse(tbChannel.Text);
            }
            catch
            {
                // Empty text, non-numeric text and values beyond int range all throw in int.Parse
                // and reset the box to "0". That reset fires this handler again with parsable
                // text.
                tbChannel.Text = "0";
            }
        }
    }
}
