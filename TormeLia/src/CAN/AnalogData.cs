/*
 * Turns an analog sensor message into a MIDI axis event with a range of 0 to 65535.
 */
using System;

namespace TormeLia.CAN
{
    public class AnalogData : CISMessage
    {
        public AnalogData(byte[] data) : base(0, data)
        {
        }

        public AnalogData(short channel, byte[] data) : base(0, channel, data)
        {
        }

        public override MidiEvent ToMidiEvent()
        {
            // This reverses data in place, so a second call reads different bytes; on
            // little-endian hosts, payload bytes 0 and 1 are read high byte first.
            Array.Reverse(data);
            UInt16 val = BitConverter.ToUInt16(data, 2);
            return new MidiAxisEvent(3000 + nodeId, channel, encoderId, val, 0, 65535);
        }
    }
}
