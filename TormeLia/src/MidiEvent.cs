using System;

namespace TormeLia
{
    /// <summary>
    /// One message from a MIDI device, or from a source that is handled like one (mouse with
    /// device id -9999, WebAPI and plugins with negative ids, Saitek and CAN panels). The control
    /// is identified by device, channel and event id; eventData carries its value. A value above
    /// 0 is a press (DOWN), 0 a release (UP).
    /// </summary>
    public class MidiEvent : InputEvent
    {
        public int deviceId;
        public int midiChannel;
        public int eventId;
        public int eventData;
        public MidiEventType eventType = MidiEventType.NOTE_CC;
        public MidiEncoderType encoderType = MidiEncoderType.CLICK;
        public byte[] sysexBytes;
        /// <summary>
        /// noCache events are handled as they arrive and never merged into the cached list.
        /// </summary>
        public bool noCache;
        public bool rockerMode;
        public bool endless;
        public int endlessCounter;

        public MidiEvent(int deviceId, int midiChannel, int eventId, int eventData)
        {
            this.deviceId = deviceId;
            this.midiChannel = midiChannel;
            this.eventId = eventId;
            this.eventData = eventData;
            this.action = eventData > 0 ? BUTTON_ACTION.DOWN : BUTTON_ACTION.UP;
        }

        /// <summary>
        /// Encoder turns carry their direction; a turn is always a press.
        /// </summary>
        public MidiEvent(int deviceId, int midiChannel, int eventId, int eventData, MidiEncoderType encoderType) : this(deviceId, midiChannel, eventId, eventData)
        {
            this.encoderType = encoderType;
            if (encoderType == MidiEncoderType.TURN_LEFT || encoderType == MidiEncoderType.TURN_RIGHT)
                this.action = BUTTON_ACTION.DOWN;
        }

        public MidiEvent(int deviceId, int midiChannel, int eventId, int eventData, bool noCache) : this(deviceId, midiChannel, eventId, eventData)
        {
            this.noCache = noCache;
        }

        /// <summary>
        /// A SysEx message has no channel; each distinct byte sequence is its own control, so its
        /// event id is taken from the bytes. It is a press (DOWN); the MIDI input queues its UP
        /// right after it.
        /// </summary>
        public MidiEvent(int deviceId, byte[] sysexBytes) : this(deviceId, 0, SysexId(sysexBytes), 127)
        {
            this.sysexBytes = sysexBytes;
            this.eventType = MidiEventType.SYSEX;
        }

        private static int SysexId(byte[] bytes)
        {
            // FNV-1a over the message, kept positive so it reads like other event ids.
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in bytes)
                    hash = (hash ^ b) * 16777619;
                return hash & 0x7FFFFFFF;
            }
        }

        /// <summary>
        /// Identity of the control without the encoder, as used for rocker mode lists.
        /// </summary>
        public string MidiId
        {
            get { return deviceId + "-" + midiChannel + "-" + eventId; }
        }

        /// <summary>
        /// Same form as GlobalHotkey.AssignmentId for MIDI buttons; MIDI axis ids are a prefix of it.
        /// </summary>
        public override string EventId()
        {
            return BUTTON_TYPE.MIDI.ToString() + deviceId + "-" + midiChannel + "-" + eventId + "-" + encoderType;
        }

        /// <summary>
        /// The id without the device, for devices with MIDI channel priority.
        /// </summary>
        public string ShortEventId()
        {
            return BUTTON_TYPE.MIDI.ToString() + midiChannel + "-" + eventId + "-" + encoderType;
        }

        /// <summary>
        /// Takes the value of a newer message of the same control. In rocker mode the control's
        /// movement becomes an encoder turn: up is TURN_RIGHT, down TURN_LEFT; an unchanged value
        /// (as at the ends of an endless knob) turns towards the end it sits on.
        /// </summary>
        public void Update(MidiEvent other, bool rockerMode)
        {
            int previous = this.eventData;
            this.eventData = other.eventData;
            this.timestamp = other.timestamp;
            this.overrideValue = other.overrideValue;
            this.valueToSet = other.valueToSet;
            this.sysexBytes = other.sysexBytes;
            this.rockerMode = rockerMode;
            if (rockerMode)
            {
                if (other.eventData > previous)
                    this.encoderType = MidiEncoderType.TURN_RIGHT;
                else if (other.eventData < previous)
                    this.encoderType = MidiEncoderType.TURN_LEFT;
                else
                    this.encoderType = other.eventData >= 64 ? MidiEncoderType.TURN_RIGHT : MidiEncoderType.TURN_LEFT;
                this.action = BUTTON_ACTION.DOWN;
            }
            else
            {
                this.encoderType = other.encoderType;
                this.action = other.action;
            }
        }

        public override bool Equals(object obj)
        {
            MidiEvent other = obj as MidiEvent;
            return other != null && deviceId == other.deviceId && midiChannel == other.midiChannel &&
                eventId == other.eventId && eventType == other.eventType;
        }

        public override int GetHashCode()
        {
            return (deviceId * 397 ^ midiChannel) * 397 ^ eventId;
        }
    }
}
