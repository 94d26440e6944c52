// Stand-in for AWSSDK.Polly (AWS's cloud text-to-speech service); the real SDK isn't served here
// and the service can't be reached from here: every call fails with an AmazonServiceException, as
// the SDK reports an endpoint it can't connect to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Amazon.Polly.Model;
using Amazon.Runtime;

namespace Amazon.Polly
{
    public sealed class Engine : ConstantClass
    {
        public Engine(string value) : base(value) { }
        public static implicit operator Engine(string value) => value == null ? null : new Engine(value);
    }

    public sealed class OutputFormat : ConstantClass
    {
        public static readonly OutputFormat Mp3 = new OutputFormat("mp3");
        public OutputFormat(string value) : base(value) { }
    }

    public sealed class TextType : ConstantClass
    {
        public static readonly TextType Text = new TextType("text");
        public static readonly TextType Ssml = new TextType("ssml");
        public TextType(string value) : base(value) { }
    }

    public sealed class VoiceId : ConstantClass
    {
        public VoiceId(string value) : base(value) { }
        public static VoiceId FindValue(string value) => new VoiceId(value);
    }

    public sealed class LanguageCode : ConstantClass
    {
        public LanguageCode(string value) : base(value) { }
    }

    public class AmazonPollyClient : IDisposable
    {
        private readonly RegionEndpoint region;

        public AmazonPollyClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            if (string.IsNullOrEmpty(awsAccessKeyId))
                throw new ArgumentException("AccessKey is required.", nameof(awsAccessKeyId));
            this.region = region ?? throw new ArgumentNullException(nameof(region));
        }

        /// <summary>
        /// Builds the error from the region's system name; for example, region "eu-west-1" gives
        /// the host polly.eu-west-1.amazonaws.com and the message "Unable to connect to
        /// polly.eu-west-1.amazonaws.com.".
        /// </summary>
        private AmazonServiceException Unreachable()
        {
            string host = "polly." + region.SystemName + ".amazonaws.com";
            return new AmazonServiceException("Unable to connect to " + host + ".",
                new WebException("No such host is known (" + host + ")", WebExceptionStatus.NameResolutionFailure));
        }

        public SynthesizeSpeechResponse SynthesizeSpeech(SynthesizeSpeechRequest request) => throw Unreachable();

        public DescribeVoicesResponse DescribeVoices(DescribeVoicesRequest request) => throw Unreachable();

        public void Dispose() { }
    }
}

namespace Amazon.Polly.Model
{
    public class Voice
    {
        public string Name { get; set; }
        public LanguageCode LanguageCode { get; set; }
        public List<string> SupportedEngines { get; set; } = new List<string>();
    }

    public class DescribeVoicesRequest
    {
        public string NextToken { get; set; }
    }

    public class DescribeVoicesResponse
    {
        public List<Voice> Voices { get; set; } = new List<Voice>();
        public string NextToken { get; set; }
    }

    public class SynthesizeSpeechRequest
    {
        public string Text { get; set; }
        public TextType TextType { get; set; }
        public VoiceId VoiceId { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public Engine Engine { get; set; }
    }

    public class SynthesizeSpeechResponse
    {
        public Stream AudioStream { get; set; }
    }
}
