// Stand-in for Microsoft.CognitiveServices.Speech.Audio (Azure speech SDK): where audio comes from
// or goes to. Nothing is recorded or played, since the speech service is never reached (see
// Speech.cs).
using System;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public class AudioConfig : IDisposable
    {
        public static AudioConfig FromDefaultMicrophoneInput() => new AudioConfig();

        public void Dispose() { }
    }
}
