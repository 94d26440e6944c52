namespace TormeLia.VoiceControl
{
    /// <summary>
    /// A recognized phrase, sent on as the MIDI event of the voice recognition pseudo device
    /// (press 127, release 0) so that it runs the assignment linked to that phrase.
    /// </summary>
    public class VoiceEvent : MidiEvent
    {
        public VoiceEvent(int deviceId, int midiChannel, int eventId, int eventData) : base(deviceId, midiChannel, eventId, eventData)
        {
        }

        /// <summary>
        /// Same form as GlobalHotkey.AssignmentId for voice buttons.
        /// </summary>
        public override string EventId()
        {
            return BUTTON_TYPE.VOICE.ToString() + deviceId + "-" + midiChannel + "-" + eventId + "-" + encoderType;
        }

        /// <summary>
        /// A fresh copy with a new timestamp, so the held template can be sent again.
        /// </summary>
        public VoiceEvent Clone()
        {
            VoiceEvent clone = new VoiceEvent(deviceId, midiChannel, eventId, eventData);
            clone.overrideValue = overrideValue;
            clone.valueToSet = valueToSet;
            return clone;
        }
    }
}
