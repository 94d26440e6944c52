/*
 * Fills one list with entries built from the joysticks and MIDI devices it is given, and a second
 * with the profile's device blacklist. Disable copies the selected device onto the blacklist and
 * Enable takes the selected entry off it. Each change is saved to the profile's XML, and the
 * blacklist list is then rebuilt.
 */
using System.Collections.Generic;
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Shows the attached game controllers and MIDI inputs and the profile's device blacklist.
    /// A disabled device is ignored by the next scan; MainWindow rescans when this closes.
    /// </summary>
    public partial class ManageDeviceBlacklist : Window
    {
        private readonly Definitions profile = Definitions.Instance;

        public ManageDeviceBlacklist(List<ActiveJoystick> joysticks, List<MidiDeviceInfo> midiDevices)
        {
            InitializeComponent();
            foreach (ActiveJoystick aj in joysticks)
            {
                // XInput gamepads are not DirectInput devices and are not blacklisted here.
                if (aj.joystick != null)
                {
                    // Only joystick entries get an InstanceGuid, so bDisable_Click can tell them
                    // apart from MIDI entries.
                    lbDevices.Items.Add(new DisabledJoystick() { InstanceGuid = aj.joystick.Information.InstanceGuid, InstanceName = aj.joystick.Information.InstanceName });
                }
            }
            foreach (MidiDeviceInfo mdi in midiDevices)
            {
                // MIDI entries leave InstanceGuid empty and are identified by device id and name.
                lbDevices.Items.Add(new DisabledJoystick() { MidiDeviceId = mdi.DeviceId, InstanceName = mdi.Name });
            }
            lbDevices.DisplayMemberPath = "DisplayText";
            lbBlacklist.DisplayMemberPath = "DisplayText";
            ShowBlacklist();
        }

        private void ShowBlacklist()
        {
            // Clearing first keeps the list box from showing an entry twice after each rebuild.
            lbBlacklist.Items.Clear();
            foreach (DisabledJoystick dj in profile.deviceBlacklist.devices)
            {
                lbBlacklist.Items.Add(dj);
            }
        }

        private void bDisable_Click(object sender, RoutedEventArgs e)
        {
            DisabledJoystick dj = lbDevices.SelectedItem as DisabledJoystick;
            if (dj == null)
            {
                return;
            }
            // A non-empty guid marks a joystick entry.
            if (dj.InstanceGuid != System.Guid.Empty)
            {
                profile.BlacklistDevice(dj.InstanceGuid, dj.InstanceName);
            }
            else if (!profile.IsOnBlacklist(dj.MidiDeviceId, dj.InstanceName))
            {
                // This add only runs when IsOnBlacklist, checked on id and name, returns false.
                profile.deviceBlacklist.devices.Add(dj);
                profile.WriteXML();
            }
            ShowBlacklist();
        }

        private void bEnable_Click(object sender, RoutedEventArgs e)
        {
            DisabledJoystick dj = lbBlacklist.SelectedItem as DisabledJoystick;
            if (dj == null)
            {
                return;
            }
            // The selected item is the profile's own object, added by ShowBlacklist, so this
            // removes that exact entry.
            profile.deviceBlacklist.devices.Remove(dj);
            profile.WriteXML();
            ShowBlacklist();
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
