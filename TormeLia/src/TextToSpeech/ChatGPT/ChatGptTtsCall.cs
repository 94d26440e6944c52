using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace TormeLia.TextToSpeech.ChatGPT
{
    /// <summary>
    /// Speaks a text with a ChatGPT voice (alloy, echo, fable, onyx, nova or shimmer) through the
    /// speech endpoint beside the chat endpoint of the profile's ChatGptApiURL
    /// (".../v1/chat/completions" gives ".../v1/audio/speech"). The audio comes back as MP3.
    /// </summary>
    public class ChatGptTtsCall : TtsCall
    {
        protected override string ServiceName { get { return "ChatGPT"; } }

        protected override byte[] Synthesize(string text, string voice, out bool mp3)
        {
            mp3 = true;
            Uri speechUrl = new Uri(new Uri(profile.ChatGptApiURL), "../audio/speech");
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(speechUrl);
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + profile.ChatGptApiKey);
            request.Method = "POST";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { model = "tts-1", input = text, voice = voice, response_format = "mp3" }));
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream audio = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                audio.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
