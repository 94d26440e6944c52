// Stand-in for Microsoft.CognitiveServices.Speech (Azure's cloud speech service SDK); the real
// assembly isn't served here and the service can't be reached from here. Recognition hears
// nothing, and every synthesis ends Canceled with a connection error, as the SDK reports it
// without a reachable service.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public enum ResultReason { Canceled = 1, VoicesListRetrieved = 23 }
    public enum CancellationErrorCode { ConnectionFailure = 5 }

    internal static class Service
    {
        /// <summary>
        /// Builds the error text from the region given to FromSubscription; for example,
        /// "westeurope" gives "Connection failed: the speech service in region 'westeurope' can't
        /// be reached.".
        /// </summary>
        internal static string Unreachable(SpeechConfig config)
        {
            return "Connection failed: the speech service in region '" + config.Region + "' can't be reached.";
        }
    }

    public class SpeechConfig
    {
        private SpeechConfig(string region)
        {
            Region = region;
        }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            if (string.IsNullOrEmpty(subscriptionKey))
                throw new ArgumentNullException(nameof(subscriptionKey));
            if (string.IsNullOrEmpty(region))
                throw new ArgumentNullException(nameof(region));
            return new SpeechConfig(region);
        }

        internal string Region { get; }
        public string SpeechRecognitionLanguage { get; set; } = "en-US";
        public string SpeechSynthesisVoiceName { get; set; }
    }

    public class SpeechRecognitionResult
    {
        internal SpeechRecognitionResult(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class SpeechRecognitionEventArgs : EventArgs
    {
        internal SpeechRecognitionEventArgs(SpeechRecognitionResult result)
        {
            Result = result;
        }

        public SpeechRecognitionResult Result { get; }
    }

    public class SpeechRecognizer : IDisposable
    {
        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            if (speechConfig == null)
                throw new ArgumentNullException(nameof(speechConfig));
        }

#pragma warning disable CS0067 // speech results come from the service, which is never reached
        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
#pragma warning restore CS0067

        /// <summary>Starts at once; nothing is recognized, as the service can't be reached.</summary>
        public Task StartContinuousRecognitionAsync()
        {
            return Task.FromResult(0);
        }

        public Task StopContinuousRecognitionAsync()
        {
            return Task.FromResult(0);
        }

        public void Dispose() { }
    }

    public class VoiceInfo
    {
        public string Locale { get; internal set; }
        public string ShortName { get; internal set; }
    }

    public class SynthesisVoicesResult
    {
        internal SynthesisVoicesResult(string errorDetails)
        {
            ErrorDetails = errorDetails;
        }

        /// <summary>
        /// Reason is fixed at Canceled and Voices stays empty, so a caller that waits for
        /// VoicesListRetrieved never gets a voice list; in the real SDK, a reachable service
        /// returns VoicesListRetrieved with the voices.
        /// </summary>
        public ResultReason Reason => ResultReason.Canceled;
        public IReadOnlyList<VoiceInfo> Voices { get; } = new List<VoiceInfo>();
        public string ErrorDetails { get; }
    }

    public class SpeechSynthesisResult
    {
        internal SpeechSynthesisResult(string errorDetails)
        {
            ErrorDetails = errorDetails;
        }

        public ResultReason Reason => ResultReason.Canceled;
        public byte[] AudioData { get; } = new byte[0];
        internal string ErrorDetails { get; }
    }

    public class SpeechSynthesisCancellationDetails
    {
        private SpeechSynthesisCancellationDetails(string errorDetails)
        {
            ErrorDetails = errorDetails;
        }

        public static SpeechSynthesisCancellationDetails FromResult(SpeechSynthesisResult result)
        {
            return new SpeechSynthesisCancellationDetails(result.ErrorDetails);
        }

        /// <summary>
        /// ErrorCode is fixed at ConnectionFailure whatever the result held; the real details give
        /// the code of whatever cancelled the synthesis.
        /// </summary>
        public CancellationErrorCode ErrorCode => CancellationErrorCode.ConnectionFailure;
        public string ErrorDetails { get; }
    }

    public class SpeechSynthesizer : IDisposable
    {
        private readonly SpeechConfig config;

        public SpeechSynthesizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            config = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
        }

        public Task<SpeechSynthesisResult> SpeakTextAsync(string text)
        {
            return Task.FromResult(new SpeechSynthesisResult(Service.Unreachable(config)));
        }

        public Task<SpeechSynthesisResult> SpeakSsmlAsync(string ssml)
        {
            return Task.FromResult(new SpeechSynthesisResult(Service.Unreachable(config)));
        }

        public Task<SynthesisVoicesResult> GetVoicesAsync()
        {
            return Task.FromResult(new SynthesisVoicesResult(Service.Unreachable(config)));
        }

        public void Dispose() { }
    }
}
