// Replacement for NAudio.Wave.Mp3FileReader, which the served NAudio 2.2.1 packages don't hold
// (it lives in the unserved NAudio umbrella package): NAudio.Core's Mp3FileReaderBase does the
// reading, with NAudio.WinMM's ACM decoder for the MP3 frames, as the umbrella package does.
using System.IO;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(Stream inputStream)
            : base(inputStream, CreateAcmFrameDecompressor, false)
        {
        }

        private static IMp3FrameDecompressor CreateAcmFrameDecompressor(WaveFormat mp3Format)
        {
            return new AcmMp3FrameDecompressor(mp3Format);
        }
    }
}
