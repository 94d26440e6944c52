using System;

namespace TormeLia.CAN
{
    /// <summary>
    /// A numeric value a node publishes; it lands in a local variable instead of an event.
    /// </summary>
    public class NumericalData : CISMessage
    {
        public NumericalData(byte[] data) : base(0, data)
        {
        }

        public NumericalData(short channel, byte[] data) : base(0, channel, data)
        {
        }

        /// <summary>
        /// The payload is a little-endian float, the layout CANasInterpreter reads from bytes 4 to
        /// 7 of a frame. The variable is named by node, channel and value id, e.g. node 2, channel
        /// 48, id 5 gives "(L:CAN_2_48_5)".
        /// </summary>
        public LVarValue GetLVar()
        {
            LVarValue lv = new LVarValue(BitConverter.ToSingle(data, 0));
            lv.varStr = "(L:CAN_" + nodeId + "_" + channel + "_" + encoderId + ")";
            return lv;
        }

        /// <summary>
        /// Numeric values are no input; they give no event.
        /// </summary>
        public override MidiEvent ToMidiEvent()
        {
            return null;
        }
    }
}
