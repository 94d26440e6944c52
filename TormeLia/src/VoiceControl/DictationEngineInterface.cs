/*
 * Dictation engine start, stop and close contract, plus the voice recognition command set.
 */
namespace TormeLia.VoiceControl
{
    public interface IDictationEngineWrapper
    {
        void Start();
        void Stop();
        void Close();
    }

    public enum VoiceRecCmd
    {
        START,
        STOP,
        RESET,
        CLOSE,
        PAUSE,
        UNPAUSE,
        PARSE_DICTATION
    }
}
