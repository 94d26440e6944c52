/*
 * Tests the voice and audio side without real devices. The grammar exporter is checked on the NATO
 * and number patterns held in the shared profile. Two cloud text-to-speech calls fail and still
 * raise one completion each. The sine effect is measured on a silent generator's samples, effect
 * strings are mapped to their kind, and the chat query handlers' request bodies are checked. HTTP
 * replies come from an HttpListener on a free loopback port found with a throwaway TcpListener;
 * most changed profile URLs and patterns are put back in finally.
 */
using NAudio.Wave.SampleProviders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using TormeLia.Audio;
using TormeLia.VoiceControl;
using Xunit;

namespace TormeLia.Tests
{
    /// <summary>
    /// Grammar export, cloud text to speech failing without a service, and the sample path of the
    /// signal generator (WaveOut itself doesn't run under Mono).
    /// </summary>
    public class VoiceTests
    {
        /// <summary>
        /// The SRGS grammar namespace; element lookups without it match nothing in the exported
        /// file.
        /// </summary>
        private static readonly XNamespace Srgs = "http://www.w3.org/2001/06/grammar";

        private static string[] RuleItems(XDocument doc, string rule)
        {
            // Single requires exactly one rule with the given id. Its descendant items come back
            // in document order with whitespace trimmed.
            return doc.Root.Elements(Srgs + "rule").Single(r => (string)r.Attribute("id") == rule)
                .Descendants(Srgs + "item").Select(i => i.Value.Trim()).ToArray();
        }

        [Fact]
        public void GrammarExportWritesTheConfiguredNatoAndNumericWords()
        {
            Definitions profile = Definitions.Instance;
            string oldNato = profile.NatoRecognitionPattern, oldNum = profile.NumericRecognitionPattern;
            try
            {
                // Commas split entries and | splits alternative spellings within one entry. The
                // expected items show alfa following alpha and the empty alternatives of "bravo||"
                // dropped.
                profile.NatoRecognitionPattern = "alpha|alfa,bravo||,charlie";
                profile.NumericRecognitionPattern = "zero,one|won,two";
                new AaoGrammarExporter().ExportGrammars();

                // ExportGrammars writes NatoNumbers.xml under the profile's grammarsPath, which is
                // read back here.
                XDocument doc = XDocument.Load(Path.Combine(profile.grammarsPath, "NatoNumbers.xml"));
                Assert.Equal(new[] { "alpha", "alfa", "bravo", "charlie" }, RuleItems(doc, "AaoNatoNumber"));
                Assert.Equal(new[] { "zero", "one", "won", "two" }, RuleItems(doc, "AaoNumber"));
            }
            finally
            {
                profile.NatoRecognitionPattern = oldNato;
                profile.NumericRecognitionPattern = oldNum;
            }
        }

        private static void AssertCompletesWithoutSpeaking(TextToSpeech.TtsCall call, string voice)
        {
            // Counters captured by the handlers. A failing call is expected to skip SpeakStarting
            // yet raise SpeakCompleted exactly once.
            int started = 0, completed = 0;
            call.SpeakStarting += () => started++;
            call.SpeakCompleted += () => completed++;

            // The voice string pairs a service prefix with a voice name. In the ChatGPT test the
            // part after | arrives in the request as "voice".
            call.TextToSpeech(new SpeechOutput() { voice = voice, text = "Gear down", volume = 100 });

            Assert.Equal(0, started);
            Assert.Equal(1, completed);
        }

        // Azure's service answers Canceled: Synthesize gives no audio. (A service that throws,
        // as Polly's does here, takes the ChatGPT test's path.)
        [Fact]
        public void AzureTtsCallThatCantReachItsServiceCompletesWithoutSpeaking()
        {
            Definitions profile = Definitions.Instance;
            profile.AzureKey = "key";
            profile.AzureRegion = "westeurope";
            AssertCompletesWithoutSpeaking(new AzurCognitive.AzureTtsCall(), "AZURE|en-US-JennyNeural");
        }

        [Fact]
        public void ChatGptTtsCallPostsToTheSpeechEndpointAndCompletesOnAnError()
        {
            // Port 0 lets the system pick a free port. The probe is stopped so the HttpListener,
            // which needs an explicit port, can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            string path = null, body = null;
            // The server takes one request only. It records the path and body for the assertions
            // and answers 401 with no content.
            Thread server = new Thread(() =>
            {
                try
                {
                    HttpListenerContext ctx = listener.GetContext();
                    path = ctx.Request.Url.AbsolutePath;
                    body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    ctx.Response.StatusCode = 401;
                    ctx.Response.Close();
                }
                catch { }
            });
            server.IsBackground = true;
            server.Start();
            Definitions profile = Definitions.Instance;
            string oldUrl = profile.ChatGptApiURL;
            try
            {
                profile.ChatGptApiKey = "key";
                // The profile holds a chat-completions URL, yet the request is expected on the
                // same host and port at /v1/audio/speech.
                profile.ChatGptApiURL = "http://localhost:" + port + "/v1/chat/completions";
                AssertCompletesWithoutSpeaking(new TextToSpeech.ChatGPT.ChatGptTtsCall(), "CHATGPT|alloy");
                Assert.Equal("/v1/audio/speech", path);
                Assert.Contains("\"voice\":\"alloy\"", body);
                Assert.Contains("\"input\":\"Gear down\"", body);
            }
            finally
            {
                profile.ChatGptApiURL = oldUrl;
                listener.Close();
            }
        }

        [Fact]
        public void SineEffectAddsAToneOfTheRequestedFrequency()
        {
            // The signal generator's chain: a silent stereo stream, the effects, the volume.
            VolumeStereoSampleProvider chain = new VolumeStereoSampleProvider(new SignalGenerator(44100, 2) { Gain = 0 });
            chain.AddEffect("SINEWAVE,1000,0.5");
            chain.MasterVolume = 1;
            // 44100 × 2 floats make one second of interleaved stereo frames.
            float[] buffer = new float[44100 * 2];
            Assert.Equal(buffer.Length, chain.Read(buffer, 0, buffer.Length));

            int crossings = 0;
            // Stepping by 2 from index 2 walks the left channel, comparing each sample with the
            // previous frame's. buffer[n + 1] is the right channel, which must match it, and the
            // even buffer length keeps that index in range.
            for (int n = 2; n < buffer.Length; n += 2)
            {
                if ((buffer[n - 2] < 0) != (buffer[n] < 0))
                    crossings++;
                Assert.Equal(buffer[n], buffer[n + 1]);
            }
            // One second of 1000 Hz crosses zero 2000 times.
            Assert.InRange(crossings, 1990, 2010);
            // The peak is expected just under the 0.5 amplitude given in the effect string.
            Assert.InRange(buffer.Max(), 0.45f, 0.5f);
        }

        [Theory]
        [InlineData("SINEWAVE", EffectType.SOUND)]
        [InlineData("DELAY,300,0.4,0.5", EffectType.DSP)]
        [InlineData("tac", EffectType.NONE)]
        public void EffectCsvGivesTheEffectKindTheSpeechWrappersSortBy(string csv, EffectType expected)
        {
            // A bare SINEWAVE with no parameters is still SOUND, and an unknown name gives NONE
            // rather than an exception.
            Assert.Equal(expected, AudioEffectFactory.GetEffect(csv, 16000).Type);
        }
    }

    /// <summary>
    /// The chat queries scripts send: the prompt reaches the service as UTF-8.
    /// </summary>
    [Collection("Profile")]
    public class ChatQueryTests
    {
        /// <summary>
        /// Runs call with a one-shot local URL and returns the first request body decoded as UTF-8.
        /// GetContextAsync is started before call because MakeCallAsync is not awaited, so the
        /// request may arrive after call returns.
        /// </summary>
        private static string BodyPostedBy(Action<string> call)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            try
            {
                var context = listener.GetContextAsync();
                call("http://localhost:" + port + "/q");
                // Fails the test if no request arrives within five seconds.
                Assert.True(context.Wait(5000));
                string body = new StreamReader(context.Result.Request.InputStream, System.Text.Encoding.UTF8).ReadToEnd();
                // Closing the response with no body ends the exchange; what the handler then does
                // is not checked.
                context.Result.Response.Close();
                return body;
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ChatGptAndGeminiQueriesSendAccentedPromptsIntact()
        {
            Definitions profile = Definitions.Instance;
            string oldChat = profile.ChatGptApiURL, oldGemini = profile.GoogleGeminiApiURL;
            // The assertions look only for the accented text after "user:", which would not match
            // if the body were sent in another encoding.
            List<string> prompt = new List<string>() { "user:Météo à Québec ?" };
            try
            {
                Assert.Contains("Météo à Québec ?", BodyPostedBy(url =>
                {
                    profile.ChatGptApiURL = url;
                    // The URL is set inside call, before the handler is built, because the
                    // handler's target comes from the profile.
                    new ChatGPT.ChatGptQueryHandler(prompt, "(L:Answer, String)", "key", "model").MakeCallAsync();
                }));
                Assert.Contains("Météo à Québec ?", BodyPostedBy(url =>
                {
                    profile.GoogleGeminiApiURL = url;
                    new Gemini.GoogleGeminiQueryHandler(prompt, "(L:Answer, String)", "key").MakeCallAsync();
                }));
            }
            finally
            {
                profile.ChatGptApiURL = oldChat;
                profile.GoogleGeminiApiURL = oldGemini;
            }
        }
    }
}
