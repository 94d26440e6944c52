/*
 * Speech synthesis contract: Init picks a voice and SpeechEngine, AddText supplies output,
 * SpeakNextText speaks the next item, and SpeakCompleted reports completion.
 */
namespace TormeLia
{
    public interface ISpeechSynWrapper
    {
        event SpeechSynWrapper.SpeakCompletedDelegate SpeakCompleted;
        void Init(string voice, SpeechEngine engine);
        void AddText(SpeechOutput text);
        bool SpeakNextText();
        bool Ready();
        void Dispose();
        string GetVoice();
    }

    public enum SpeechEngine
    {
        WINDOWS,
        AZURE,
        POLLY,
        CHATGPT
    }
}
