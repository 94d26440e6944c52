using NAudio.Wave;
using System;

namespace TormeLia.Audio
{
    /// <summary>
    /// Wave stream that can continuously loop its source stream. The media ended
    /// event is fired only once, when playback finally stops.
    /// </summary>
    public class LoopStream : WaveStream
    {
        private WaveStream sourceStream;

        /// <summary>
        /// Tells wether it should loop the audio or stop it
        /// </summary>
        public bool EnableLooping { get; set; }

        /// <summary>
        /// Creates a new Stream for looping purposes
        /// </summary>
        /// <param name="sourceStream">The Stream to use</param>
        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
            this.EnableLooping = false;
        }

        /// <summary>
        /// 0 means playing, 1 means end requested with the event still pending, and 2 means the
        /// event has fired. Reads stop once the value is non-zero.
        /// </summary>
        private int endArmed = 0;

        /// <summary>
        /// Call this to cancel playback. This causes the media ended event to
        /// fire so make sure you are prepared for it.
        /// </summary>
        public void Cancel()
        {
            endArmed = 1;
        }

        /// <summary>
        /// Return source stream's wave format
        /// </summary>
        public override WaveFormat WaveFormat
        {
            get { return sourceStream.WaveFormat; }
        }

        /// <summary>
        /// LoopStream simply returns the length of the source stream
        /// </summary>
        public override long Length
        {
            get { return sourceStream.Length; }
        }

        /// <summary>
        /// LoopStream simply passes on positioning to source stream
        /// </summary>
        public override long Position
        {
            get { return sourceStream.Position; }
            set { sourceStream.Position = value; }
        }

        /// <summary>
        /// This event let's you know when the file ends, useful if you aren't looping it.
        /// </summary>
        public event EventHandler MediaEnded;

        /// <summary>
        /// Attempts to read 
        /// </summary>
        /// <param name="buffer">buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="count">count</param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Once endArmed is non-zero, this returns 0, which tells the output that the stream
            // has ended.
            int totalBytesRead = 0;

            // armed gets set to 1 to stop playback (see the Cancel method above). This code will handle making sure the End Playback event ONLY fires once, when the file stops playback.
            if(endArmed == 1)
            {
                // The value moves to 2 before the event fires, so the event is raised only once
                // even if reads keep coming.
                endArmed = 2;
                if(MediaEnded != null)
                {
                    MediaEnded(this, new EventArgs());
                }
            }

            while (totalBytesRead < count && endArmed == 0)
            {
                try
                {
                    int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead, count - totalBytesRead);
                    // When looping, bytes read before the end are kept and the source rewinds to
                    // fill the rest of the buffer. A source that always returns 0 would spin
                    // forever.
                    if (bytesRead == 0 || sourceStream.Position > sourceStream.Length)
                    {
                        if (this.EnableLooping == false)
                        {
                            // The event is deferred to the next Read. The partial data from this
                            // call is returned first.
                            this.endArmed = 1;
                            break;
                        }
                        sourceStream.Position = 0;
                    }

                    totalBytesRead += bytesRead;
                }
                catch
                {
                    // when we close the stream, it jumps here
                    if (endArmed == 0 && MediaEnded != null)
                    {
                        MediaEnded(this, new EventArgs());
                        // just break because the stream is closed
                    }

                    break;
                }
            }

            return totalBytesRead;
        }
    }
}
