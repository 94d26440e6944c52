using System;
using System.Collections.Generic;
using System.Windows;

namespace TormeLia.vJoySdk
{
    public partial class VJoyDeviceList : Window
    {
        private Definitions profile = Definitions.Instance;

        public VJoyDeviceList()
        {
            InitializeComponent();
            // Topmost is read once here, so a change to BringToFront while the dialog is open has
            // no effect until it is reopened.
            this.Topmost = Definitions.Instance.BringToFront;
            this.Loaded += TtsVoiceList_Loaded;
        }

        /// <summary>
        /// Builds one node per device with a child group only for each non-empty capability.
        /// </summary>
        private void TtsVoiceList_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first means that if Loaded fires again, the devices are rebuilt rather than
            // listed twice.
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
                    // Buttons and both POV kinds are labelled from 1 to the count, while axes are
                    // taken from the list in index order. With a count of 3 the labels are #1, #2
                    // and #3.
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
                        // Cuts the first 10 characters of the enum member name and shows the rest.
                        // A member name of 10 characters or fewer throws
                        // ArgumentOutOfRangeException and aborts the whole tree build.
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
    /// Holds the capabilities of one device that the dialog reads. The axis list starts empty and
    /// is never null.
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

    public class vJoyButton
    {
        public uint deviceId;
        public uint buttonId;
        public int povVal;
        public VJOY_BUTTON_TYPE type;

        /// <summary>
        /// Every field is a value type or an enum, so the copy shares nothing with the source.
        /// </summary>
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
}
