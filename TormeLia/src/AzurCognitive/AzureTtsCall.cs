using Microsoft.CognitiveServices.Speech;
using TormeLia.TextToSpeech;

namespace TormeLia.AzurCognitive
{
    /// <summary>
    /// Speaks a text with an Azure voice (its short name, e.g. "en-US-JennyNeural"). Text that
    /// starts with "&lt;speak" is sent as SSML. The audio comes back as WAV.
    /// </summary>
    public class AzureTtsCall : TtsCall
    {
        protected override string ServiceName { get { return "Azure"; } }

        protected override byte[] Synthesize(string text, string voice, out bool mp3)
        {
            mp3 = false;
            SpeechConfig config = SpeechConfig.FromSubscription(profile.AzureKey, profile.AzureRegion);
            config.SpeechSynthesisVoiceName = voice;
            // No audio config: the audio is only returned, NAudio plays it.
            using (SpeechSynthesizer synthesizer = new SpeechSynthesizer(config, null))
            {
                SpeechSynthesisResult result = text.StartsWith("<speak") ? synthesizer.SpeakSsmlAsync(text).Result : synthesizer.SpeakTextAsync(text).Result;
                if (result.Reason == ResultReason.Canceled)
                {
                    SpeechSynthesisCancellationDetails details = SpeechSynthesisCancellationDetails.FromResult(result);
                    profile.logIt("Azure text to speech canceled: " + details.ErrorCode + " " + details.ErrorDetails);
                    return null;
                }
                return result.AudioData;
            }
        }
    }
}
