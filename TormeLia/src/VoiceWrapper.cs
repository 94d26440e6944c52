namespace TormeLia
{
    /// <summary>
    /// One voice of a cloud TTS service as the voice list shows it: the name shown and the key
    /// that selects the voice in a script.
    /// </summary>
    public class VoiceWrapper
    {
        public string displayName;
        public string stringKey;
    }
}
