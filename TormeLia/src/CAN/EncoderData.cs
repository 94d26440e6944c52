using System;

namespace TormeLia.CAN
{
    public class EncoderData : CISMessage
    {
        public EncoderData(byte[] data) : base(0, data)
        {
        }

        public EncoderData(short channel, byte[] data) : base(0, channel, data)
        {
        }

        /// <summary>
        /// Payload bytes 0 and 1 hold the signed step count big-endian, as AnalogData reads its
        /// value: positive turns right, negative turns left. The event carries the relative MIDI
        /// value 64 + steps (65 for one step right, 63 for one step left), held within 0 to 127.
        /// </summary>
        public override MidiEvent ToMidiEvent()
        {
            int steps = (short)((data[0] << 8) | data[1]);
            int val = Math.Max(0, Math.Min(127, 64 + steps));
            MidiEvent ev = new MidiEvent(3000 + nodeId, channel, encoderId, val,
                steps < 0 ? MidiEncoderType.TURN_LEFT : MidiEncoderType.TURN_RIGHT);
            return ev;
        }
    }
}
