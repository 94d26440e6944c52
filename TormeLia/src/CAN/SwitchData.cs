namespace TormeLia.CAN
{
    public class SwitchData : CISMessage
    {
        public SwitchData(byte[] data) : base(0, data)
        {
        }

        public SwitchData(short channel, byte[] data) : base(0, channel, data)
        {
        }

        /// <summary>
        /// Payload byte 0 is the switch state: any value but 0 is on and gives 127, 0 gives 0.
        /// The switch number is the encoder id.
        /// </summary>
        public override MidiEvent ToMidiEvent()
        {
            return new MidiEvent(3000 + nodeId, channel, encoderId, data[0] != 0 ? 127 : 0);
        }
    }
}
