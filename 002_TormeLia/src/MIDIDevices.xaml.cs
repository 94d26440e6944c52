using System.Collections.Generic;
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// Lists the MIDI input and output devices found at start, with the ids that assignments and
    /// scripts (">MIDI:id:") use for them.
    /// </summary>
    public partial class MIDIDevices : Window
    {
        public MIDIDevices(List<MidiDeviceInfo> midiInputDevices, List<MidiDeviceInfo> midiOutputDevices)
        {
            InitializeComponent();
            this.Topmost = Definitions.Instance.BringToFront;
            foreach (MidiDeviceInfo info in midiInputDevices)
                lbMidiIn.Items.Add("#" + info.DeviceId + ": " + info.Name);
            foreach (MidiDeviceInfo info in midiOutputDevices)
                lbMidiOut.Items.Add("#" + info.DeviceId + ": " + info.Name);
        }
    }
}
