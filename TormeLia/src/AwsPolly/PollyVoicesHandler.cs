using Amazon;
using Amazon.Polly;
using Amazon.Polly.Model;
using System;
using System.Collections.Generic;

namespace TormeLia.AwsPolly
{
    /// <summary>
    /// The voices Polly offers for the profile's keys and region, by voice name, read once.
    /// </summary>
    public static class PollyVoicesHandler
    {
        public static Dictionary<string, Voice> Voices { get; private set; } = new Dictionary<string, Voice>();

        /// <summary>
        /// Reads the voice list (all its pages) unless it was read before. On a failure the list
        /// stays empty and the next call tries again.
        /// </summary>
        public static void Initialize()
        {
            if (Voices.Count > 0)
                return;
            Definitions profile = Definitions.Instance;
            try
            {
                Dictionary<string, Voice> voices = new Dictionary<string, Voice>();
                using (AmazonPollyClient client = new AmazonPollyClient(profile.AwsAccessKey, profile.AwsAccessSecret, RegionEndpoint.GetBySystemName(profile.AwsRegion)))
                {
                    DescribeVoicesRequest request = new DescribeVoicesRequest();
                    do
                    {
                        DescribeVoicesResponse response = client.DescribeVoices(request);
                        foreach (Voice v in response.Voices)
                            voices[v.Name] = v;
                        request.NextToken = response.NextToken;
                    } while (!string.IsNullOrEmpty(request.NextToken));
                }
                Voices = voices;
            }
            catch (Exception ex)
            {
                profile.logIt("Polly voices could not be read: " + ex.Message);
            }
        }
    }
}
