/*
 * Shows which aircraft configurations use one joystick, as a tree: one node per configuration,
 * ordered by aircraft id, whose children are the axis and button actions bound to that joystick. A
 * binding counts only when both its joystick name and its GUID string match the configured
 * joystick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TormeLia
{
    /// <summary>
    /// Interaction logic for ConfiguredJoystickDetails.
    /// </summary>
    public partial class ConfiguredJoystickDetails : Window
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="ConfiguredJoystickDetails"/> class.
        /// </summary>
        /// <param name="confJoy">The configured joystick.</param>
        public ConfiguredJoystickDetails(ConfiguredJoystick confJoy)
        {
            InitializeComponent();

            lbTitle.Content = confJoy.DisplayText ?? "";

            // Sorts confJoy.acfg in place, so the caller's list keeps this order after the window
            // is built.
            confJoy.acfg.Sort(
            delegate (AircraftConfiguration x, AircraftConfiguration y)
            {
                return x.aircraftId.CompareTo(y.aircraftId);
            });
            foreach(var cfg in confJoy.acfg)
            {
                TreeViewItem aircraft = new TreeViewItem();
                aircraft.Header = cfg.aircraftId;
                aircraft.Foreground = Brushes.White;
                foreach(var axis in cfg.axis)
                {
                    if(axis.GetJoystickName().Equals(confJoy.InstanceName))
                    {
                        // The GUID is compared as text, so InstanceGuid must use the same format
                        // as Guid.ToString().
                        if (axis.GetJoystickGuid().ToString().Equals(confJoy.InstanceGuid))
                        {
                            TreeViewItem item = new TreeViewItem();
                            item.Header = axis.Action;
                            item.Foreground = Brushes.AntiqueWhite;
                            aircraft.Items.Add(item);
                        }
                    }
                }
                foreach (var button in cfg.buttons)
                {
                    // Only joystick-type buttons are checked, and the type test runs before
                    // joystickName is read.
                    if (button.ButtonType == BUTTON_TYPE.JOYSTICK && button.joystickName.Equals(confJoy.InstanceName))
                    {
                        if (button.GetJoystickGuid().ToString().Equals(confJoy.InstanceGuid))
                        {
                            TreeViewItem item = new TreeViewItem();
                            item.Header = button.Action;
                            aircraft.Items.Add(item);
                        }
                    }
                }
                // Each configuration gets a node, even with no matching bindings.
                tvConfigs.Items.Add(aircraft);
            }
        }
    }
}
