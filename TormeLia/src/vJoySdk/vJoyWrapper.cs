/*
 * Lists the vJoy virtual joysticks, reads their buttons, POVs and axes, and drives them.
 * VJoyWrapper.StartUp checks that the driver is enabled and fills the static vJoyDevices list with
 * one VJoyDevice per usable id. The VJoyDeviceList window reads that list when it loads and shows
 * it as a tree. InitDevice takes a device over before output, and ReleasevJoys gives it back. The
 * Set and Get methods use the joystick handle with no null check, so they must follow a successful
 * StartUp.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using vJoyInterfaceWrap;

namespace TormeLia.vJoySdk
{
    public partial class VJoyDeviceList : Window
    {
        private Definitions profile = Definitions.Instance;

        public VJoyDeviceList()
        {
            InitializeComponent();
            // The window stays above other windows only when the shared BringToFront setting is
            // on.
            this.Topmost = Definitions.Instance.BringToFront;
            // The tree is built on Loaded, so it reflects vJoyDevices at that moment; devices
            // found by a later StartUp appear only when the window is opened again.
            this.Loaded += TtsVoiceList_Loaded;
        }

        private void TtsVoiceList_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a second Loaded event from showing every device twice.
            tvVJoy.Items.Clear();
            foreach (VJoyDevice vde in VJoyWrapper.vJoyDevices)
            {
                // Add device to treeview.
                System.Windows.Controls.TreeViewItem tvDevice = new System.Windows.Controls.TreeViewItem();
                tvDevice.Header = "Device #" + vde.deviceId.ToString();

                // Add device buttons, axes and POVs to the above.
                if (vde.nButtons > 0)
                {
                    System.Windows.Controls.TreeViewItem tvButtons = new System.Windows.Controls.TreeViewItem();
                    tvButtons.Header = "Buttons";
                    // Labels count from 1 to nButtons, so a device with 8 buttons shows #1 to #8.
                    for (int i = 1; i <= vde.nButtons; ++i)
                    {
                        System.Windows.Controls.TreeViewItem tvButton = new System.Windows.Controls.TreeViewItem();
                        tvButton.Header = "#" + i.ToString();
                        tvButtons.Items.Add(tvButton);
                    }
                    tvDevice.Items.Add(tvButtons);
                }

                if (vde.axis.Count > 0)
                {
                    System.Windows.Controls.TreeViewItem tvAxis = new System.Windows.Controls.TreeViewItem();
                    tvAxis.Header = "Axis";
                    for (int i = 0; i < vde.axis.Count; ++i)
                    {
                        System.Windows.Controls.TreeViewItem tvButton = new System.Windows.Controls.TreeViewItem();
                        // Removes the 10-character HID_USAGE_ prefix from the enum name, so
                        // HID_USAGE_RX shows as RX. The entries come from Enum.GetValues in
                        // StartUp, so each one has a name long enough to cut.
                        tvButton.Header = vde.axis[i].ToString().Substring(10);
                        tvAxis.Items.Add(tvButton);
                    }
                    tvDevice.Items.Add(tvAxis);
                }

                if (vde.nDiscPov > 0)
                {
                    System.Windows.Controls.TreeViewItem tvPov = new System.Windows.Controls.TreeViewItem();
                    tvPov.Header = "Discrete POVs";
                    for (int i = 1; i <= vde.nDiscPov; ++i)
                    {
                        System.Windows.Controls.TreeViewItem tvButton = new System.Windows.Controls.TreeViewItem();
                        tvButton.Header = "#" + i.ToString();
                        tvPov.Items.Add(tvButton);
                    }
                    tvDevice.Items.Add(tvPov);
                }

                if (vde.nContPov > 0)
                {
                    System.Windows.Controls.TreeViewItem tvPov = new System.Windows.Controls.TreeViewItem();
                    tvPov.Header = "Continuous POVs";
                    for (int i = 1; i <= vde.nContPov; ++i)
                    {
                        System.Windows.Controls.TreeViewItem tvButton = new System.Windows.Controls.TreeViewItem();
                        tvButton.Header = "#" + i.ToString();
                        tvPov.Items.Add(tvButton);
                    }
                    tvDevice.Items.Add(tvPov);
                }

                tvVJoy.Items.Add(tvDevice);
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// Holds a snapshot of one device's controls, filled once by StartUp and not updated after it.
    /// </summary>
    public class VJoyDevice
    {
        public uint deviceId;
        public String description;
        public int nButtons;
        public int nContPov;
        public int nDiscPov;
        public List<VJOY_HID_USAGES> axis = new List<VJOY_HID_USAGES>();
    }

    /// <summary>
    /// Clone copies each field into a new object; the fields are value types, so a change to the
    /// copy leaves the source as it was.
    /// </summary>
    public class vJoyButton
    {
        public uint deviceId;
        public uint buttonId;
        public int povVal;
        public VJOY_BUTTON_TYPE type;

        public vJoyButton Clone()
        {
            return new vJoyButton()
            {
                deviceId = this.deviceId,
                buttonId = this.buttonId,
                povVal = this.povVal,
                type = this.type
            };
        }
    }

    public class vJoyAxis
    {
        public uint deviceId;
        public VJOY_HID_USAGES axis;
        public uint povId;
        public VJOY_AXIS_TYPE type;

        public vJoyAxis Clone()
        {
            return new vJoyAxis()
            {
                deviceId = this.deviceId,
                axis = this.axis,
                povId = this.povId,
                type = this.type
            };
        }
    }

    /// <summary>
    /// The program's side of the vJoy virtual joysticks: finds the configured devices at start
    /// (vJoyDevices, with their buttons, POVs and axes), takes a device over on first use and
    /// sets its buttons, POVs and axes. Device ids run from 1 to 16.
    /// </summary>
    public class VJoyWrapper
    {
        public const uint MAX_DEVICES = 16;

        /// <summary>
        /// Static, so every VJoyWrapper instance and the VJoyDeviceList window share the last
        /// enumeration.
        /// </summary>
        public static List<VJoyDevice> vJoyDevices = new List<VJoyDevice>();

        private vJoy joystick;
        /// <summary>
        /// Holds the ids this instance owns, whether it acquired them itself or found them already
        /// owned; ReleasevJoys relinquishes exactly these ids.
        /// </summary>
        private readonly List<uint> acquired = new List<uint>();

        /// <summary>
        /// False when the vJoy driver is not installed or not enabled.
        /// </summary>
        public bool StartUp()
        {
            joystick = new vJoy();
            // When the driver is not enabled, the handle is set to null, which turns InitDevice
            // and ReleasevJoys into no-ops.
            if (!joystick.vJoyEnabled())
            {
                joystick = null;
                return false;
            }
            // Clearing first keeps a repeated StartUp from listing a device twice.
            vJoyDevices.Clear();
            for (uint id = 1; id <= MAX_DEVICES; id++)
            {
                VjdStat status = joystick.GetVJDStatus(id);
                // Keeps only devices that are free or already owned by this process. Ids in any
                // other status are skipped, including devices owned by another program.
                if (status != VjdStat.VJD_STAT_OWN && status != VjdStat.VJD_STAT_FREE)
                    continue;
                VJoyDevice device = new VJoyDevice
                {
                    deviceId = id,
                    description = "vJoy Device #" + id,
                    nButtons = joystick.GetVJDButtonNumber(id),
                    nDiscPov = joystick.GetVJDDiscPovNumber(id),
                    nContPov = joystick.GetVJDContPovNumber(id)
                };
                // Checks every usage the enum defines and skips the POV usage. The cast to
                // HID_USAGES relies on the two enums sharing numeric values.
                foreach (VJOY_HID_USAGES usage in Enum.GetValues(typeof(VJOY_HID_USAGES)))
                {
                    if (usage != VJOY_HID_USAGES.HID_USAGE_POV && joystick.GetVJDAxisExist(id, (HID_USAGES)usage))
                        device.axis.Add(usage);
                }
                vJoyDevices.Add(device);
            }
            return true;
        }

        public void ShutDown()
        {
            ReleasevJoys();
            vJoyDevices.Clear();
            joystick = null;
        }

        /// <summary>
        /// Takes the device over once and centres it; a device owned by another program is left
        /// alone.
        /// </summary>
        public void InitDevice(uint deviceId)
        {
            if (joystick == null || acquired.Contains(deviceId))
                return;
            VjdStat status = joystick.GetVJDStatus(deviceId);
            // The device is reset only after this process acquires it, which centres all controls.
            // A failed acquire, or a device busy elsewhere, is not recorded, so the next
            // InitDevice call tries again.
            if (status == VjdStat.VJD_STAT_FREE && joystick.AcquireVJD(deviceId))
            {
                joystick.ResetVJD(deviceId);
                acquired.Add(deviceId);
            }
            else if (status == VjdStat.VJD_STAT_OWN)
            {
                // A device already owned is recorded without a reset, so its current state is kept
                // and ReleasevJoys will still relinquish it.
                acquired.Add(deviceId);
            }
        }

        public void ReleasevJoys()
        {
            if (joystick != null)
            {
                foreach (uint id in acquired)
                    joystick.RelinquishVJD(id);
            }
            // The list is cleared even with no handle, so a later StartUp begins with nothing
            // marked as acquired.
            acquired.Clear();
        }

        public bool GetVJDAxisMin(uint deviceId, VJOY_HID_USAGES axis, ref long min)
        {
            return joystick.GetVJDAxisMin(deviceId, (HID_USAGES)axis, ref min);
        }

        public bool GetVJDAxisMax(uint deviceId, VJOY_HID_USAGES axis, ref long max)
        {
            return joystick.GetVJDAxisMax(deviceId, (HID_USAGES)axis, ref max);
        }

        public bool SetBtn(bool down, long deviceId, uint buttonId)
        {
            // The long id is cast to uint without a range check, so ids should stay between 1 and
            // MAX_DEVICES.
            return joystick.SetBtn(down, (uint)deviceId, buttonId);
        }

        /// <summary>
        /// value is the direction 0 to 3, or -1 for centred.
        /// </summary>
        public bool SetDiscPov(int value, long deviceId, uint povId)
        {
            return joystick.SetDiscPov(value, (uint)deviceId, povId);
        }

        /// <summary>
        /// value is in hundredths of a degree, or -1 for centred.
        /// </summary>
        public bool SetContPov(int value, long deviceId, uint povId)
        {
            return joystick.SetContPov(value, (uint)deviceId, povId);
        }

        public bool SetAxis(int value, long deviceId, VJOY_HID_USAGES axis)
        {
            return joystick.SetAxis(value, (uint)deviceId, (HID_USAGES)axis);
        }

        /// <summary>
        /// axis is the short name as scripts write it (X, Y, Z, RX, RY, RZ, SL0, SL1) or the full
        /// usage name (HID_USAGE_X).
        /// </summary>
        public bool SetAxis(int value, long deviceId, string axis)
        {
            // Normalises the name, so " rx " becomes HID_USAGE_RX and an input that already has
            // the prefix is kept as it is. A null axis throws at Trim.
            string name = axis.Trim().ToUpperInvariant();
            if (!name.StartsWith("HID_USAGE_"))
                name = "HID_USAGE_" + name;
            // A name with no matching member makes Enum.Parse throw an ArgumentException, which
            // reaches the caller instead of a false result.
            VJOY_HID_USAGES usage = (VJOY_HID_USAGES)Enum.Parse(typeof(VJOY_HID_USAGES), name);
            return SetAxis(value, deviceId, usage);
        }
    }
}
