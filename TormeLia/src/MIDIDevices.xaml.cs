using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeLia
{
    /// <summary>
    /// Lists the MIDI input and output devices found at start, with the ids that assignments and
    /// scripts (">MIDI:id:") use for them; input devices can be marked for channel priority.
    /// </summary>
    public partial class MIDIDevices : Window
    {
        public MIDIDevices(List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices)
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            // A checked input device has MIDI channel priority; the mark is kept in the profile.
            foreach (MidiDeviceInfo info in midiInputDevices)
            {
                CheckBox cb = new CheckBox() { Content = "#" + info.DeviceId + ": " + info.Name, IsChecked = Definitions.Instance.MidiChannelPriority(info.DeviceId) };
                cb.Click += (s, e) => Definitions.Instance.SetMidiChannelPriority(info.DeviceId, cb.IsChecked == true);
                lbMidiIn.Items.Add(cb);
            }
            foreach (MidiDeviceInfo info in midiOutputDevices)
                lbMidiOut.Items.Add("#" + info.DeviceId + ": " + info.Name);
        }
    }
}
