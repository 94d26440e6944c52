using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace TormeLia.Audio
{
	/// <summary>
	/// This class creates a wrapper surrounding the NAudio player classes. Provides
	/// methods to set the various effects and stereo balance.
	/// </summary>
	public class NAudioPlayerWrapper
	{
		/// <summary>
		/// Only one of the three readers is set per instance, depending on which Open method ran;
		/// Close disposes whichever is non-null.
		/// </summary>
		private MediaFoundationReader mfReader = null;
		private WaveFileReader wfReader = null;
		private Mp3FileReader mp3Reader = null;
		private VolumeStereoSampleProvider sampleProvider = null;
        private LoopStream lStream = null;
		private WaveOutEvent waveOut = null;
		public Task waitingTask;
        public Guid guid = Guid.NewGuid();
        CancellationTokenSource tokenSource = null;
        private System.Timers.Timer shutdownTimer = null;

		public event EventHandler MediaEnded;

		/// <summary>
		/// This method opens the media file. Format is inferred by file extension.
		/// </summary>
		/// <param name="sFile">Path to the media file</param>
		/// <param name="deviceNum">Audio device number to play to.</param>
		/// <param name="duration">Duration in ms for the wave in a loop to play. 0 means no forced stop.</param>
		public void Open(Uri sFile, int deviceNum, int duration)
		{
			// Float output is requested so the reader feeds ToSampleProvider directly as 32-bit
			// float samples.
			MediaFoundationReader.MediaFoundationReaderSettings settings = new MediaFoundationReader.MediaFoundationReaderSettings();
			settings.RequestFloatOutput = true;
			this.mfReader = new MediaFoundationReader(sFile.LocalPath, settings);
            this.lStream = new LoopStream(this.mfReader);
            var ss = lStream.ToSampleProvider();
            // The same handler serves the natural end, a cancel and a read failure, so subscribers
            // see one MediaEnded per end of playback.
            lStream.MediaEnded += LStream_MediaEnded;
            if(duration > 0)
            {
                // Take trims the sample stream to the duration, so a looping file stops producing
                // audio after that time even if the timer fires late.
                ss = ss.Take(new TimeSpan(0, 0, 0, 0, duration));
                // The timer is only created here, not in OpenWave or OpenMp3, so a forced stop
                // applies only to file playback.
                shutdownTimer = new System.Timers.Timer();
                // Interval is in milliseconds, matching duration; 1500 stops playback after 1.5
                // seconds. AutoReset stays at its default.
                shutdownTimer.Interval = duration;
                shutdownTimer.Elapsed += ShutdownTimer_Elapsed;
            }

            // ensure everything is stereo...
            if (ss.WaveFormat.Channels == 1)
            {
                // VolumeStereoSampleProvider throws on anything but two channels, so mono must be
                // widened first. Sources with more than two channels still throw.
                var pr = new MonoToStereoSampleProvider(ss);
                this.sampleProvider = new VolumeStereoSampleProvider(pr);
            }
            else
                this.sampleProvider = new VolumeStereoSampleProvider(ss);

            this.waveOut = new WaveOutEvent();
			this.waveOut.DeviceNumber = deviceNum;
			// Init must follow DeviceNumber, because the output device is bound when the output is
			// initialised.
			NAudio.Wave.WaveExtensionMethods.Init(this.waveOut, this.sampleProvider);
		}

		/// <summary>
		/// Raised from inside LoopStream.Read, so it runs on the playback thread, not the caller's
		/// thread.
		/// </summary>
		private void LStream_MediaEnded(object sender, EventArgs e)
		{
            try
            {
                if (this.mfReader != null)
                {
                    // The reader is disposed here, but the field keeps its reference, so Close
                    // will close and dispose it again; the empty catch absorbs any failure from
                    // that.
                    this.mfReader.Close();
                    this.mfReader.Dispose();
                }
            }
            catch
            { }

            if (MediaEnded != null)
            {
                // trigger event any subscriber is receiving
                MediaEnded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread by System.Timers.Timer. Only the output is stopped here;
        /// the reader is left to Close, so it is never disposed while the playback thread reads it.
        /// </summary>
        private void ShutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (this.waveOut != null)
                    this.waveOut.Stop();
            }
            catch
            { }

            if (MediaEnded != null)
            {
                // trigger event any subscriber is receiving
                MediaEnded(this, EventArgs.Empty);
            }
        }

        public void OpenWave(MemoryStream streamAudio, int deviceNum)
        {
            // The WaveFileReader reads from the caller's stream, which must stay open and
            // positioned at the start of the WAV data until playback ends.
            this.wfReader = new WaveFileReader(streamAudio);
            this.lStream = new LoopStream(this.wfReader);
            lStream.MediaEnded += LStream_MediaEnded;
            var ss = lStream.ToSampleProvider();

            // ensure everything is stereo...
            if (ss.WaveFormat.Channels == 1)
            {
                var pr = new MonoToStereoSampleProvider(ss);
                this.sampleProvider = new VolumeStereoSampleProvider(pr);
            }
            else
                this.sampleProvider = new VolumeStereoSampleProvider(ss);

            this.waveOut = new WaveOutEvent();
            this.waveOut.DeviceNumber = deviceNum;
            NAudio.Wave.WaveExtensionMethods.Init(this.waveOut, this.sampleProvider);
        }

        public void OpenMp3(MemoryStream streamAudio, int deviceNum)
        {
            this.mp3Reader = new Mp3FileReader(streamAudio);
            this.lStream = new LoopStream(this.mp3Reader);
            lStream.MediaEnded += LStream_MediaEnded;
            var ss = lStream.ToSampleProvider();

            // ensure everything is stereo...
            if (ss.WaveFormat.Channels == 1)
            {
                var pr = new MonoToStereoSampleProvider(ss);
                this.sampleProvider = new VolumeStereoSampleProvider(pr);
            }
            else
                this.sampleProvider = new VolumeStereoSampleProvider(ss);

            this.waveOut = new WaveOutEvent();
            this.waveOut.DeviceNumber = deviceNum;
            NAudio.Wave.WaveExtensionMethods.Init(this.waveOut, this.sampleProvider);
        }

        /// <summary>
        /// Each stage is in its own try so a failure in one still lets the next run. Errors are
        /// swallowed, so Close can be called repeatedly or after MediaEnded.
        /// </summary>
        public void Close()
		{
            // The output is stopped and released first (Dispose stops it), so its playback thread
            // no longer reads the streams disposed below.
            try
            {
                if (shutdownTimer != null)
                    shutdownTimer.Dispose();
                if (this.waveOut != null)
                    this.waveOut.Dispose();
            }
            catch
            { }
            try
            {
                if(this.lStream != null)
                {
                    // The loop stream is closed before the readers it wraps.
                    this.lStream.Close();
                    this.lStream.Dispose();
                }
            }
            catch
            { }
            try
            {
                if (this.mfReader != null)
                {
                    this.mfReader.Close();
                    this.mfReader.Dispose();
                }
                if (this.wfReader != null)
                {
                    this.wfReader.Close();
                    this.wfReader.Dispose();
                }
                if (this.mp3Reader != null)
                {
                    this.mp3Reader.Close();
                    this.mp3Reader.Dispose();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Open, OpenWave or OpenMp3 must be called first; otherwise lStream and waveOut are null
        /// and this throws.
        /// </summary>
        public void Play(bool loop)
        {
            // Looping is read on every LoopStream.Read, so it can also be turned off during
            // playback, as Stop does.
            this.lStream.EnableLooping = loop;
            // The timer starts together with playback, so duration counts from Play, not from
            // Open.
            if (shutdownTimer != null)
                shutdownTimer.Start();
            this.waveOut.Play();
        }

        public void Stop()
        {
            try
            {
                if(this.lStream != null)
                    this.lStream.EnableLooping = false;
                if (this.waveOut != null)
                    this.waveOut.Stop();
            }
            catch
            { }
        }

		/// <summary>
		/// vol is a percentage: 100 gives 1.0 and 50 gives 0.5. Values above 100 amplify and are
		/// not clamped.
		/// </summary>
		public void SetVolume(int vol)
		{
			if(this.sampleProvider != null)
                this.sampleProvider.MasterVolume = vol/100f;
		}

		public void SetBalance(int bal)
		{
			// -100 is full left, 0 is both same, 100 is right
			if (this.sampleProvider != null)
			{
				// Only the far channel is attenuated. bal 40 gives left 0.6 and right 1. bal -40
				// gives left 1 and right 0.6. Values beyond ±100 make the gain negative.
				if (bal == 0)
				{
					// both at full volume...
					this.sampleProvider.VolumeLeft = 1;
					this.sampleProvider.VolumeRight = 1;
				}
				else if (bal > 0)
				{
					// need to reduce the volume of the left..
					this.sampleProvider.VolumeLeft = 1 - (bal)/ 100.0f;
					this.sampleProvider.VolumeRight = 1;
				}
				else if (bal < 0)
				{
					this.sampleProvider.VolumeLeft = 1;
					this.sampleProvider.VolumeRight = 1-((-1*bal)/ 100.0f) ;
				}
			}
		}

		/// <summary>
		/// The sample provider exists only after an Open call, so effects added before that are
		/// silently dropped.
		/// </summary>
		public void AddEffect(string effectCsv)
		{
			if (this.sampleProvider != null)
			{
				this.sampleProvider.AddEffect(effectCsv);
			}
		}

		public void AddEffect(IEffectsProcessor processor)
		{
			if (this.sampleProvider != null)
			{
				this.sampleProvider.AddEffect(processor);
			}
		}

		public int SampleRate
		{
			get
			{
				if (this.sampleProvider != null)
					return this.sampleProvider.WaveFormat.SampleRate;
				return 0;
			}
		}

        /// <summary>
        /// Each call replaces the previous source; nothing in this class cancels it.
        /// </summary>
        public CancellationToken GetToken()
        {
            tokenSource = new CancellationTokenSource();
            return tokenSource.Token;
        }

        public void CancelLoop()
        {
            if(this.lStream != null)
                this.lStream.Cancel();
        }

        /// <summary>
        /// Arms LoopStream's end and then tears everything down. The MediaEnded event only fires if
        /// a Read still happens after Cancel.
        /// </summary>
        public void Cancel()
        {
            if (this.lStream != null)
            { 
                this.lStream.Cancel();
            }
            
            Close();
        }
    }   
}
