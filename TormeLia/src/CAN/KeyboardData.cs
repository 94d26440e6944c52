/*
 * Turns a key message into a MIDI event with velocity 127, numbered data[0]*1000 + data[1]; for
 * example, bytes 2 and 5 give 2005.
 */
namespace TormeLia.CAN
{
    public class KeyboardData : CISMessage
    {
        public KeyboardData(byte[] data) : base(0, data)
        {
        }

        public KeyboardData(short channel, byte[] data) : base(0, channel, data)
        {
        }

        public override MidiEvent ToMidiEvent()
        {
            return new MidiEvent(3000 + nodeId,  channel, data[0] * 1000 + data[1], 127, true);
        }
    }
}
