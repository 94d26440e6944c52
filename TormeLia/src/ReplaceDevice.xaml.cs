/*
 * Dialog that moves device assignments from one input or output device to another. The constructor
 * lists the connected joysticks and the MIDI input and output devices, sorted by display text.
 * PopulateTreeView groups the given axes, joystick or MIDI buttons, and auto scripts that
 * reference MIDI outputs under their device name as checked tree items. Replacing rewrites each
 * checked item to point at the selected device and then rebuilds the tree. AaoMessageBox supplies
 * the confirmation dialog and returns its result through a static field that the button handlers
 * set.
 */
using TormeLia.Scripting;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Data;
using Microsoft.Win32;
using System.Windows.Media;

namespace TormeLia
{
    public partial class ReplaceDevice : Window
    {
        /// <summary>
        /// Lists supplied by the caller; a replace changes their items in place, so the caller sees
        /// the new device bindings.
        /// </summary>
        private List<GlobalAxis> axis;
        private List<GlobalHotkey> buttons;
        private List<AutoScript> autoScripts;
        private ItemsChangeObservableCollection<AvailableJoystick> availJoysticks = new ItemsChangeObservableCollection<AvailableJoystick>();
        /// <summary>
        /// Records which entries are MIDI outputs, because only these may replace the device ids
        /// inside scripts.
        /// </summary>
        private HashSet<AvailableJoystick> midiOutputJoysticks = new HashSet<AvailableJoystick>();

        private Definitions profile = Definitions.Instance;
        /// <summary>
        /// Maps a device name to the axes, hotkeys and scripts bound to it; each PopulateTreeView
        /// call rebuilds it.
        /// </summary>
        private Dictionary<string, List<object>> assignments = new Dictionary<string, List<object>>();

        public ReplaceDevice(List<GlobalAxis> axis, List<GlobalHotkey> buttons, List<AutoScript> autoScripts)
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            Loaded += ReplaceDevice_Loaded;
            foreach (ActiveJoystick aj in MainWindow.Instance.allJoysticks)
            {
                availJoysticks.Add(new AvailableJoystick(aj));
            }
            foreach (MidiDeviceInfo mdi in MainWindow.Instance.midiInputDevices)
            {
                availJoysticks.Add(new AvailableJoystick(mdi, "IN"));
            }
            foreach (MidiDeviceInfo mdi in MainWindow.Instance.midiOutputDevices)
            {
                AvailableJoystick outDevice = new AvailableJoystick(mdi, "OUT");
                midiOutputJoysticks.Add(outDevice);
                availJoysticks.Add(outDevice);
            }

            // Sorting is applied to the default view, so the underlying collection keeps its
            // insertion order.
            var view = CollectionViewSource.GetDefaultView(availJoysticks);
            view.SortDescriptions.Add(new SortDescription("DisplayText", ListSortDirection.Ascending));
            lbExistingJoysticks.ItemsSource = view;

            this.axis = axis;
            this.buttons = buttons;
            this.autoScripts = autoScripts;
            // Runs only after the three lists are stored, because PopulateTreeView reads them.
            PopulateTreeView();
        }

        private void ReplaceDevice_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PopulateTreeView()
        {
            // Both the tree and the map are cleared first, so a repeat call after a replace does
            // not duplicate entries.
            tvTemplate.Items.Clear();
            assignments.Clear();

            foreach (GlobalAxis ax in axis)
            {
                string dev = ax.AssignedDevice;
                // Empty device names are skipped, so unassigned axes never appear in the tree.
                if (dev.Length > 0)
                {
                    List<object> lasn;
                    if (!assignments.TryGetValue(dev, out lasn))
                    {
                        lasn = new List<object>();
                        assignments.Add(dev, lasn);
                    }
                    lasn.Add(ax);
                }
            }

            foreach (GlobalHotkey gh in buttons)
            {
                // Only joystick and MIDI buttons are grouped; other button types are ignored.
                if (gh.ButtonType == BUTTON_TYPE.JOYSTICK || gh.ButtonType == BUTTON_TYPE.MIDI)
                {
                    string dev = gh.AssignedDevice;
                    if (dev.Length > 0)
                    {
                        List<object> lasn;
                        if (!assignments.TryGetValue(dev, out lasn))
                        {
                            lasn = new List<object>();
                            assignments.Add(dev, lasn);
                        }
                        lasn.Add(gh);
                    }
                }
            }

            foreach (AutoScript aus in autoScripts)
            {
                Script s = aus.myScript;
                // Script text is scanned for references of the form >MIDI:id:, and each one yields
                // a device key "MIDI OUT id"; for example, "(>MIDI:3:" gives the key MIDI OUT 3.
                if (s != null && s.script.Contains("(>MIDI:"))
                {
                    int pos = s.script.IndexOf(">MIDI:");

                    // The loop ends when IndexOf finds no further match; each pass searches from
                    // one character past the previous match.
                    while (pos > 0)
                    {
                        int endpos = s.script.IndexOf(":", pos + 6);
                        string dev = "MIDI OUT " + s.script.Substring(pos + 6, endpos - pos - 6);

                        List<object> lasn;
                        if (!assignments.TryGetValue(dev, out lasn))
                        {
                            lasn = new List<object>();
                            assignments.Add(dev, lasn);
                        }
                        // A script that references the same device twice is added to that device's
                        // list twice, which gives two tree entries.
                        lasn.Add(s);

                        pos = s.script.IndexOf(">MIDI:", pos + 1);
                    }
                }
            }

            foreach (string dev in assignments.Keys)
            {
                CheckableItem ci = new CheckableItem();
                ci.Value = dev;
                ci.Children = new ObservableCollection<CheckableItem>();

                foreach (object ob in assignments[dev])
                {
                    CheckableItem c = new CheckableItem();
                    if (ob is GlobalAxis)
                    {
                        GlobalAxis ax = (GlobalAxis)ob;
                        c.Value = ax.Action + " --> " + ax.Assigned;
                    }
                    else if (ob is GlobalHotkey)
                    {
                        GlobalHotkey gh = (GlobalHotkey)ob;
                        // The prefix is always empty here, because the filter above lets only
                        // joystick and MIDI buttons through.
                        string pre = (gh.ButtonType == BUTTON_TYPE.MIDI || gh.ButtonType == BUTTON_TYPE.JOYSTICK) ? "" : gh.ButtonType.ToString() + ": ";
                        c.Value = gh.Action + " --> " + pre + gh.Assigned;
                    }
                    else if (ob is Script)
                    {
                        Script s = (Script)ob;
                        c.Value = s.scriptId;
                    }
                    // Tag keeps the bound object, so BReplace_Click can change it directly.
                    c.Tag = ob;
                    c.Foreground = System.Windows.Media.Brushes.White;
                    ci.Children.Add(c);
                }
                // Each group built here has at least one child, since a key is only ever added
                // together with an entry; groups start checked.
                if (ci.Children.Count > 0)
                {
                    ci.IsChecked = true;
                    tvTemplate.Items.Add(ci);
                }
            }
        }

        private void BClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BReplace_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, nothing changes.
            AvailableJoystick newDevice = (AvailableJoystick)lbExistingJoysticks.SelectedItem;
            if (newDevice == null)
                return;

            string msg = "Do you really want to apply\n";
            msg += newDevice.DisplayText + "?\n";
            // Replace goes ahead only on Yes, so closing the dialog with the window's close box
            // cancels.
            if (AaoMessageBox.Show(this, msg, "Replace device", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // Each checked child is changed according to the kind of object in its Tag; the
            // group's own checkbox is not consulted.
            foreach (CheckableItem ci in tvTemplate.Items)
            {
                foreach (CheckableItem c in ci.Children)
                {
                    if (c.IsChecked)
                    {
                        if (c.Tag != null && c.Tag is GlobalAxis)
                        {
                            GlobalAxis ax = (GlobalAxis)c.Tag;
                            // A joystick axis only takes a device that has an InstanceGuid, and a
                            // MIDI axis only one without. Selecting a mismatched device leaves the
                            // item unchanged.
                            if (ax.AxisType == AXIS_TYPE.JOYSTICK && newDevice.InstanceGuid != null)
                            {
                                ax.joystickName = newDevice.InstanceName;
                                ax.joystickGuid = Guid.Parse(newDevice.InstanceGuid);
                            }
                            else if (ax.AxisType == AXIS_TYPE.MIDI && newDevice.InstanceGuid == null)
                            {
                                ax.midiDeviceId = newDevice.midiDeviceId;
                            }
                        }
                        else if (c.Tag != null && c.Tag is GlobalHotkey)
                        {
                            GlobalHotkey gh = (GlobalHotkey)c.Tag;
                            if (gh.ButtonType == BUTTON_TYPE.JOYSTICK && newDevice.InstanceGuid != null)
                            {
                                gh.joystickName = newDevice.InstanceName;
                                gh.joystickGuid = Guid.Parse(newDevice.InstanceGuid);
                            }
                            else if (gh.ButtonType == BUTTON_TYPE.MIDI && newDevice.InstanceGuid == null)
                            {
                                gh.midiDeviceId = newDevice.midiDeviceId;
                            }
                        }
                        else if (c.Tag != null && c.Tag is Script && midiOutputJoysticks.Contains(newDevice))
                        {
                            Script s = (Script)c.Tag;
                            // ci.Value is "MIDI OUT " followed by the old id, so Substring(9)
                            // strips the nine-character prefix. For a new id of 7, "MIDI OUT 3"
                            // turns every "MIDI:3:" in the script into "MIDI:7:".
                            s.script = s.script.Replace("MIDI:"+ci.Value.Substring(9)+":", "MIDI:"+newDevice.midiDeviceId.ToString()+":");
                        }
                    }
                }
            }
            // Rebuilding re-reads the changed items, so they move under the new device name and
            // every group comes back checked.
            PopulateTreeView();
        }
    }

    public partial class AaoMessageBox : Window
    { 
        /// <summary>
        /// Static field shared by every dialog; it is reset before each dialog is shown, so a
        /// dialog closed without a button returns None.
        /// </summary>
        private static MessageBoxResult dlgResult;
        /// <summary>
        /// The button events let the static Show overload record which button closed the dialog.
        /// </summary>
        public delegate void ButtonClicked();
        public event ButtonClicked YesClicked;
        public event ButtonClicked NoClicked;
        public event ButtonClicked OkClicked;
        public event ButtonClicked CancelClicked;

        /// <summary>
        /// Private, so dialogs are created only through the static Show overloads.
        /// </summary>
        private AaoMessageBox(string message)
        {
            InitializeComponent();
            lbContent.Text = message;
        }

        private void bYes_Click(object sender, RoutedEventArgs e)
        {
            if (YesClicked != null)
                YesClicked();
            Close();
        }
        private void bNo_Click(object sender, RoutedEventArgs e)
        { 
            if (NoClicked != null)
                NoClicked();
            Close();
        }
        private void bOk_Click(object sender, RoutedEventArgs e)
        {
            if (OkClicked != null)
                OkClicked();
            Close();
        }
        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
                CancelClicked();
            Close();
        }
        /// <summary>
        /// Shows only the OK button and returns nothing; no handler is attached, so OK just closes
        /// the dialog.
        /// </summary>
        public static void Show(Window parent, string message)
        {
            AaoMessageBox dlg = new AaoMessageBox(message);
            dlg.bYes.Visibility = Visibility.Hidden;
            dlg.bNo.Visibility = Visibility.Hidden;
            dlg.bCancel.Visibility = Visibility.Hidden;
            dlg.bOK.Visibility = Visibility.Visible;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Owner = parent;
            dlg.ShowDialog();
        }

        public static MessageBoxResult Show(Window parent, string message, string title, MessageBoxButton type)
        {
            AaoMessageBox dlg = new AaoMessageBox(message);
            // Each button type shows its own buttons and hooks handlers that write the shared
            // result. Any other MessageBoxButton value leaves all four buttons visible with no
            // handlers hooked, so the call returns None.
            if (type == MessageBoxButton.OK)
            {
                dlg.OkClicked += Ynomb_OkClicked;
                dlg.bYes.Visibility = Visibility.Hidden;
                dlg.bNo.Visibility = Visibility.Hidden;
                dlg.bCancel.Visibility = Visibility.Hidden;
            }
            else if (type == MessageBoxButton.YesNo)
            {
                dlg.YesClicked += Ynomb_YesClicked;
                dlg.NoClicked += Ynomb_NoClicked;
                dlg.bOK.Visibility = Visibility.Hidden;
                dlg.bCancel.Visibility = Visibility.Hidden;
            }
            else if (type == MessageBoxButton.YesNoCancel)
            {
                dlg.YesClicked += Ynomb_YesClicked;
                dlg.NoClicked += Ynomb_NoClicked;
                dlg.CancelClicked += Ynomb_CancelClicked;
                dlg.bOK.Visibility = Visibility.Hidden;
            }

            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.Owner = parent;
            dlgResult = MessageBoxResult.None;
            // ShowDialog blocks until the dialog closes, and each button handler runs before
            // Close, so dlgResult is already set when this returns.
            dlg.ShowDialog();
            return dlgResult;
        }

        private static void Ynomb_YesClicked()
        {
            dlgResult = MessageBoxResult.Yes;
        }
        private static void Ynomb_NoClicked()
        {
            dlgResult = MessageBoxResult.No;
        }
        private static void Ynomb_OkClicked()
        {
            dlgResult = MessageBoxResult.OK;
        }
        private static void Ynomb_CancelClicked()
        {
            dlgResult = MessageBoxResult.Cancel;
        }
    }
}
