using Microsoft.CognitiveServices.Speech;
using System;
using System.Collections.Generic;

namespace TormeLia.AzurCognitive
{
    /// <summary>
    /// The voices Azure offers for the profile's key and region, read once.
    /// </summary>
    public static class AzureVoicesHandler
    {
        public static List<VoiceInfo> Voices { get; private set; } = new List<VoiceInfo>();

        /// <summary>
        /// Reads the voice list unless it was read before. On a failure the list stays empty and
        /// the next call tries again.
        /// </summary>
        public static void Initialize()
        {
            if (Voices.Count > 0)
                return;
            Definitions profile = Definitions.Instance;
            try
            {
                SpeechConfig config = SpeechConfig.FromSubscription(profile.AzureKey, profile.AzureRegion);
                using (SpeechSynthesizer synthesizer = new SpeechSynthesizer(config, null))
                {
                    SynthesisVoicesResult result = synthesizer.GetVoicesAsync().Result;
                    if (result.Reason == ResultReason.VoicesListRetrieved)
                        Voices = new List<VoiceInfo>(result.Voices);
                    else
                        profile.logIt("Azure voices could not be read: " + result.ErrorDetails);
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Azure voices could not be read: " + ex.Message);
            }
        }
    }
}
