/*
 * Data types for MIDI input. The axis event extends MidiEvent with the device's minimum and
 * maximum raw values and always sets noCache. The device record pairs a numeric id with a name.
 */
using NAudio.Midi;

namespace TormeLia
{
    public class MidiAxisEvent : MidiEvent
    {
        public int deviceMin;
        public int deviceMax;

        public MidiAxisEvent(int deviceId, int midiChannel, int eventId, int eventData,  int deviceMin, int deviceMax) : base(deviceId, midiChannel, eventId, eventData)
        {
            this.deviceMin = deviceMin;
            this.deviceMax = deviceMax;
            this.noCache = true;
        }
    }
    public class MidiDeviceInfo
    {
        public int DeviceId { get; set; }
        public string Name { get; set; }

        public MidiDeviceInfo(int devId, string devName)
        {
            this.DeviceId = devId;
            this.Name = devName;
        }
    }
}
