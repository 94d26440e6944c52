/*
 * A window that shows live CAN traffic and the adapters in use. While it is open,
 * profile.MonitorCANMessages is true, so interfaces push copies of their messages onto the static
 * _MsgQueue. A 50 ms dispatcher timer drains that queue on the UI thread. It drops any message
 * containing an ignore substring, counts each exact message text, and shows the latest 100.
 * Focusing the message list pauses the display and buffers up to 100 messages, which are flushed
 * when focus leaves or the window is clicked. In spam mode, any exact message text seen more than
 * 40 times is added to the ignore list.
 */
using Candle;
using HidLibrary;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TormeLia.CAN
{
    /// <summary>
    /// Interaction logic for CANMonitor.xaml
    /// </summary>
    public partial class CANMonitor : Window
    {
        /// <summary>
        /// This is filled from interface threads and emptied only by updateTimer_Tick.
        /// </summary>
        public static readonly ConcurrentQueue<CANMessage> _MsgQueue = new ConcurrentQueue<CANMessage>();

        private bool paused = false;
        private bool ignoreSpam = false;

        /// <summary>
        /// This holds the number of arrivals per exact message text. Clear All does not reset it,
        /// so spam counts carry on.
        /// </summary>
        private Dictionary<string, int> msgList = new Dictionary<string, int>();
        /// <summary>
        /// These are substrings: any message whose text contains one is dropped before it is
        /// counted.
        /// </summary>
        private List<string> ignoreList = new List<string>();
        private List<CANMessage> pausedList = new List<CANMessage>();

        private DispatcherTimer updateTimer;

        private Definitions profile = Definitions.Instance;

        public CANMonitor()
        {
            InitializeComponent();

            this.Loaded += CANMonitor_Loaded;
            this.Closing += CANMonitor_Closing;
        }

        private void CANMonitor_Closing(object sender, CancelEventArgs e)
        {
            // Producers stop enqueuing once this is false; messages already queued are not
            // drained.
            profile.MonitorCANMessages = false;
            updateTimer.Stop();
        }
        private void CANMonitor_Loaded(object sender, RoutedEventArgs e)
        {
            updateTimer = new DispatcherTimer();
            updateTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            updateTimer.Tick += updateTimer_Tick;
            updateTimer.Start();
            profile.MonitorCANMessages = true;

            // Each stored device is looked up among attached HID devices first, then among Candle
            // devices. Stored devices that are not attached are not listed.
            foreach (CANDevice canDevice in profile.CanDevices)
            {
                bool deviceFound = false;
                foreach (HidDevice device in HidLibrary.HidDevices.Enumerate(Convert.ToInt32(0x4D8)))
                {
                    if (device.DevicePath.Equals(canDevice.devicePath))
                    {
                        deviceFound = true;
                        HidDeviceDisplayWrapper ddw = new HidDeviceDisplayWrapper(canDevice.index, canDevice.devicePath, device);   
                        lbDevices.Items.Add(ddw);
                        break;
                    }
                }

                if (!deviceFound)
                {
                    foreach (Device device in Device.ListDevices())
                    {
                        if (device.Path.Equals(canDevice.devicePath))
                        {
                            // A WMI device ID is cut from the path at fixed offsets, uppercased,
                            // with '#' turned into '\'. A path shorter than the cut throws here. A
                            // device with no WMI match is left out.
                            string deviceId = device.Path.Substring(4, 45).ToUpper().Replace('#', '\\');
                            USBDeviceInfo info = GetUSBDevice(deviceId);
                            if (info != null)
                            {
                                CandleDeviceDisplayWrapper cddw = new CandleDeviceDisplayWrapper(canDevice.index, device.Path, info);
                                lbDevices.Items.Add(cddw);
                            }
                            break;
                        }
                    }
                }
            }
        }   

        /// <summary>
        /// In the LIKE pattern, backslashes become % and quotes become _ wildcards, so the query
        /// can return extra rows. Only a case-sensitive exact DeviceID match is kept, the last one
        /// wins, and null means none matched. Errors reading one row skip that row.
        /// </summary>
        internal static USBDeviceInfo GetUSBDevice(string devid)
        {
            USBDeviceInfo wmiInfo = null;
            ManagementObjectCollection searcher;
            using (ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("Select * From Win32_PnPEntity where DeviceID like '" + devid.Replace("\\", "%").Replace("'", "_") + "'"))
            {
                searcher = searcher2.Get();
            }
            foreach (ManagementObject queryObj in searcher)
            {
                try
                {
                    string deviceId = (string)queryObj.GetPropertyValue("DeviceID");
                    if (deviceId != null && deviceId.Equals(devid))
                    {
                        wmiInfo = new USBDeviceInfo(
                               (string)queryObj.GetPropertyValue("DeviceID"),
                              (string)queryObj.GetPropertyValue("Name"),
                              (string)queryObj.GetPropertyValue("Caption")
                              );

                    }
                }
                catch
                {
                }
            }
            searcher.Dispose();
            return wmiInfo;
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void updateTimer_Tick(object sender, EventArgs e)
        {
            while (_MsgQueue.TryDequeue(out CANMessage canMessage))
            {
                // The ignore check runs before counting, so ignored messages never raise their
                // count.
                bool ignore = false;
                foreach (string s in ignoreList)
                {
                    if (canMessage.ToString().Contains(s))
                    {
                        ignore = true;
                        break;
                    }
                }

                if (ignore)
                    continue;

                // The count is read before it is incremented. With spam mode on, an identical
                // message is counted 41 times; its 42nd arrival triggers IgnoreMessage, and that
                // arrival is neither shown nor counted.
                if (msgList.TryGetValue(canMessage.ToString(), out int count))
                {
                    if (ignoreSpam)
                    {
                        if (count > 40)
                        {
                            IgnoreMessage(canMessage.ToString());
                            continue;
                        }
                    }

                    msgList[canMessage.ToString()]++;
                }
                else
                {
                    msgList.Add(canMessage.ToString(), 1);
                }

                if (!paused)
                {
                    lbMessages.Items.Add(canMessage);

                    // Only the newest 100 messages stay in the list; the oldest is removed first.
                    if (lbMessages.Items.Count > 100)
                    {
                        lbMessages.Items.RemoveAt(0);
                    }

                    lbMessages.ScrollIntoView(lbMessages.Items[lbMessages.Items.Count - 1]);
                }
                else
                {
                    // While paused, messages are still counted but held here, keeping only the
                    // latest 100.
                    pausedList.Add(canMessage);
                    if (pausedList.Count > 100)
                        pausedList.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// The entry is added once, but every list item whose text equals it exactly is removed.
        /// The scan restarts after each removal because RemoveAt shifts later indices.
        /// </summary>
        private void IgnoreMessage(string toIgnore)
        {
            if (!ignoreList.Contains(toIgnore))
                ignoreList.Add(toIgnore);

            bool repeat = true;
            while (repeat) 
            {
                repeat = false;
                for (int x=0; x<lbMessages.Items.Count; x++)
                {
                    if (lbMessages.Items[x].ToString().Equals(toIgnore))
                    {
                        repeat = true;
                        lbMessages.Items.RemoveAt(x);
                        break;
                    }
                }
            }

            // Clear Ignore becomes usable as soon as there is something to clear.
            if (!bClearIgnore.IsEnabled)
                bClearIgnore.IsEnabled = true;
        }

        private void lbEvents_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // This copies the clicked message's text so bIgnore_Click can ignore it or a selected
            // part of it.
            if(lbMessages.SelectedItem != null)
                tbSelection.Text = lbMessages.SelectedItem.ToString();
        }

        private void bClearAll_Click(object sender, RoutedEventArgs e)
        {
            // This empties the display only; the counts and the ignore list stay.
            lbMessages.Items.Clear();
        }

        /// <summary>
        /// Turning spam mode on at once ignores every text already counted over 40. Turning it off
        /// leaves existing ignore entries in place. Keys are gathered first so msgList is not read
        /// while being changed.
        /// </summary>
        private void cbIgnoreSpam_Click(object sender, RoutedEventArgs e)
        {
            ignoreSpam = cbIgnoreSpam.IsChecked.Value;
            List<string> idlist = new List<string>();
            foreach(string s in msgList.Keys)
            {
                if(msgList[s] > 40)
                {
                    idlist.Add(s);
                }
            }

            foreach(string s in idlist)
            {
                IgnoreMessage(s);
            }
        }

        private void lbEvents_GotFocus(object sender, RoutedEventArgs e)
        {
            // Pausing keeps the list from scrolling while the user selects an item.
            paused = true;
        }

        private void lbEvents_LostFocus(object sender, RoutedEventArgs e)
        {
            // Buffered messages are appended under the same 100-item limit, so only the newest
            // remain.
            foreach (CANMessage canMessage in pausedList)
            {
                lbMessages.Items.Add(canMessage);
                if (lbMessages.Items.Count > 100)
                {
                    lbMessages.Items.RemoveAt(0);
                }
            }

            if(lbMessages.Items.Count > 0)
                lbMessages.ScrollIntoView(lbMessages.Items[lbMessages.Items.Count - 1]);

            pausedList.Clear();
            paused = false;
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press in the window flushes and resumes. The handler does not use its
            // arguments, so null is passed.
            lbEvents_LostFocus(null, null);
        }

        private void bClearIgnore_Click(object sender, RoutedEventArgs e)
        {
            // This only stops future filtering; messages already removed from the list are not
            // brought back.
            ignoreList.Clear();
            bClearIgnore.IsEnabled = false;
        }

        private void bIgnore_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(tbSelection.Text))
            {
                // A selected part of the text is ignored on its own, otherwise the whole line; an
                // empty text box adds nothing.
                string toIgnore = tbSelection.SelectedText as string;
                if (toIgnore == null || toIgnore.Length == 0)
                    toIgnore = tbSelection.Text;
                // The text box is cleared before ignoring, so the same text is not added again by
                // accident.
                tbSelection.Text = "";
                IgnoreMessage(toIgnore);
            }
        }

        private void lbDevices_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
