using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using System.IO;
using TormeLia.TextToSpeech;

namespace TormeLia.AwsPolly
{
    /// <summary>
    /// Speaks a text with a Polly voice, given as the voice list shows it: "language name|engine",
    /// e.g. "en-US Joanna|neural". Text that starts with "&lt;speak" is sent as SSML. The audio
    /// comes back as MP3.
    /// </summary>
    public class PollyTtsCall : TtsCall
    {
        protected override string ServiceName { get { return "Polly"; } }

        protected override byte[] Synthesize(string text, string voice, out bool mp3)
        {
            mp3 = true;
            string[] parts = voice.Split('|');
            using (AmazonPollyClient client = new AmazonPollyClient(profile.AwsAccessKey, profile.AwsAccessSecret, RegionEndpoint.GetBySystemName(profile.AwsRegion)))
            {
                SynthesizeSpeechRequest request = new SynthesizeSpeechRequest();
                request.Text = text;
                request.TextType = text.StartsWith("<speak") ? TextType.Ssml : TextType.Text;
                request.VoiceId = VoiceId.FindValue(parts[0].Substring(parts[0].LastIndexOf(' ') + 1));
                request.OutputFormat = OutputFormat.Mp3;
                if (parts.Length > 1)
                    request.Engine = parts[1];
                SynthesizeSpeechResponse response = client.SynthesizeSpeech(request);
                using (MemoryStream ms = new MemoryStream())
                {
                    response.AudioStream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
