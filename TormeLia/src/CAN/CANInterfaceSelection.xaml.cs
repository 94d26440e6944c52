/*
 * Shows each CAN adapter of the profile that is plugged in right now, wrapped as a list entry that
 * carries its device id and path. Selecting an entry copies its id into the text box, Set writes a
 * parsed id into the entry, and Close copies changed ids back into the profile's CANDevice records
 * and flags the configuration as changed. Until Close the ids live only in the wrappers, so
 * leaving the window any other way keeps the old ids.
 */
using Candle;
using HidLibrary;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia.CAN
{
    /// <summary>
    /// Lists the CAN adapters known to the profile that are plugged in, and lets the user give each
    /// the device id that CAN messages are routed by. The ids are written back when Close is clicked.
    /// </summary>
    public partial class CANInterfaceSelection : Window
    {
        private Definitions profile = Definitions.Instance;

        public CANInterfaceSelection()
        {
            InitializeComponent();
            this.Loaded += CANInterfaceSelection_Loaded;
        }

        private void CANInterfaceSelection_Loaded(object sender, RoutedEventArgs e)
        {
            // Same matching as the CAN monitor: HID adapters with vendor ID 0x4D8 first, then
            // candleLight devices.
            foreach (CANDevice canDevice in profile.CanDevices)
            {
                // A device matched as HID is not searched for again among candleLight devices, and
                // a profile device matched by neither search is left out of the list.
                bool deviceFound = false;
                foreach (HidDevice device in HidDevices.Enumerate(Convert.ToInt32(0x4D8)))
                {
                    if (device.DevicePath.Equals(canDevice.devicePath))
                    {
                        deviceFound = true;
                        lbDevices.Items.Add(new HidDeviceDisplayWrapper(canDevice.index, canDevice.devicePath, device));
                        break;
                    }
                }

                if (!deviceFound)
                {
                    foreach (Device device in Device.ListDevices())
                    {
                        if (device.Path.Equals(canDevice.devicePath))
                        {
                            // The id passed to CANMonitor.GetUSBDevice is cut from the path,
                            // upper-cased, with '#' turned into '\'; when no USB information comes
                            // back the device is not listed, and the break still ends the search
                            // for this profile entry.
                            string deviceId = device.Path.Substring(4, 45).ToUpper().Replace('#', '\\');
                            USBDeviceInfo info = CANMonitor.GetUSBDevice(deviceId);
                            if (info != null)
                            {
                                lbDevices.Items.Add(new CandleDeviceDisplayWrapper(canDevice.index, device.Path, info));
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void lbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only wrapper entries are handled; a cleared selection gives null and changes
            // nothing.
            if (lbDevices.SelectedItem is iListItemWrapper item)
            {
                tbIndex.Text = item.GetIndex().ToString();
            }
        }

        private void bSetIndex_Click(object sender, RoutedEventArgs e)
        {
            int idx = lbDevices.SelectedIndex;
            // Without a selection (-1), or with text that is not a whole number, the entry stays
            // as it was: "12a" is ignored, while "-3" is accepted.
            if (idx >= 0 && int.TryParse(tbIndex.Text, out int newIndex))
            {
                iListItemWrapper item = (iListItemWrapper)lbDevices.Items[idx];
                item.SetIndex(newIndex);
                // Re-inserted so the list shows the new id.
                lbDevices.Items.RemoveAt(idx);
                lbDevices.Items.Insert(idx, item);
                lbDevices.SelectedIndex = idx;
            }
        }

        private void bClose_Click(object sender, RoutedEventArgs e)
        {
            // Entries are matched to the profile devices by path, and configChanged is set only
            // where an id really differs, so an untouched list leaves the profile unchanged.
            foreach (iListItemWrapper item in lbDevices.Items)
            {
                foreach (CANDevice canDevice in profile.CanDevices)
                {
                    if (canDevice.devicePath.Equals(item.GetPath()) && canDevice.index != item.GetIndex())
                    {
                        canDevice.index = item.GetIndex();
                        profile.configChanged = true;
                    }
                }
            }
            Close();
        }
    }
}
