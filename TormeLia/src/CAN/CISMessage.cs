/*
 * Base for decoded sensor messages: it pulls channel, node, encoder and four payload bytes from a
 * raw buffer, and subclasses turn these into MIDI events. With a channel given, the node is at 0,
 * the encoder at 2 and the payload at 4-7. For a whole report, the channel is at 1, node at 2,
 * encoder at 4 and payload at 6-9. Reports shorter than 10 bytes leave the fields zero and data
 * null.
 */
using System;

namespace TormeLia.CAN
{
    public abstract class CISMessage : CANMessage, IEquatable<CISMessage>
    {
        protected byte nodeId;
        protected byte encoderId;
        protected short channel;

        public CISMessage(uint canid) : base(canid) { }

        public CISMessage(uint canid, short channel, byte[] data) : base(canid)
        {
            this.channel = channel;
            nodeId = data[0];
            encoderId = data[2];
            this.data = new byte[4] { data[4], data[5], data[6], data[7] };
        }

        public CISMessage(uint canid, byte[] data) : base(canid)
        {
            if (data.Length >= 10)
            {
                channel = data[1];
                nodeId = data[2];
                encoderId = data[4];
                this.data = new byte[4] { data[6], data[7], data[8], data[9] };
            }
        }

        /// <summary>
        /// Equality uses the text form from CANMessage, so channel, node and encoder count only
        /// through the payload bytes.
        /// </summary>
        public bool Equals(CISMessage other)
        {
            return base.Equals(other);
        }

        public abstract MidiEvent ToMidiEvent();
    }
}
