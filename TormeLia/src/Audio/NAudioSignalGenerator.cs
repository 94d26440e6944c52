using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Threading;

namespace TormeLia.Audio
{
	/// <summary>
	/// The sibling of NAudioPlayerWrapper for generated sound: instead of a file it plays NAudio's
	/// signal generator, a silent stereo stream to which the SOUND effects of the chain add their
	/// noise or tone, and the DSP effects shape it. Volume, balance and effects work as in the
	/// player wrapper.
	/// </summary>
	public class NAudioSignalGenerator
	{
		private const int SampleRate = 44100;
		private VolumeStereoSampleProvider sampleProvider = null;
		private WaveOutEvent waveOut = null;
		CancellationTokenSource tokenSource = null;
		private bool ended = false;

		/// <summary>
		/// Raised once when a timed signal has played out; not after Stop, Close or Cancel, so a
		/// late event of a stopped signal cannot remove a newer one of the same id.
		/// </summary>
		public event EventHandler MediaEnded;

		/// <summary>
		/// Prepares the output on the given device. duration is in ms; 0 plays until stopped.
		/// </summary>
		public void Open(int deviceNum, int duration)
		{
			ISampleProvider source = new SignalGenerator(SampleRate, 2) { Gain = 0 };
			if (duration > 0)
				source = source.Take(TimeSpan.FromMilliseconds(duration));
			this.sampleProvider = new VolumeStereoSampleProvider(source);
			this.waveOut = new WaveOutEvent();
			this.waveOut.DeviceNumber = deviceNum;
			this.waveOut.PlaybackStopped += WaveOut_PlaybackStopped;
			NAudio.Wave.WaveExtensionMethods.Init(this.waveOut, this.sampleProvider);
		}

		private void WaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
		{
			if (ended)
				return;
			ended = true;
			MediaEnded?.Invoke(this, EventArgs.Empty);
		}

		public void Play()
		{
			this.waveOut.Play();
		}

		public void Stop()
		{
			ended = true;
			try
			{
				if (this.waveOut != null)
					this.waveOut.Stop();
			}
			catch
			{ }
		}

		public void Close()
		{
			ended = true;
			try
			{
				if (this.waveOut != null)
				{
					this.waveOut.Stop();
					this.waveOut.Dispose();
					this.waveOut = null;
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// Ends the pending wait on the token and tears the output down.
		/// </summary>
		public void Cancel()
		{
			try
			{
				if (tokenSource != null)
					tokenSource.Cancel();
			}
			catch
			{ }
			Close();
		}

		/// <summary>
		/// vol is a percentage, as in NAudioPlayerWrapper.
		/// </summary>
		public void SetVolume(int vol)
		{
			if (this.sampleProvider != null)
				this.sampleProvider.MasterVolume = vol / 100f;
		}

		/// <summary>
		/// -100 is full left, 0 both the same, 100 full right.
		/// </summary>
		public void SetBalance(int bal)
		{
			if (this.sampleProvider == null)
				return;
			this.sampleProvider.VolumeLeft = bal > 0 ? 1 - bal / 100.0f : 1;
			this.sampleProvider.VolumeRight = bal < 0 ? 1 - (-bal) / 100.0f : 1;
		}

		public void AddEffect(string effectCsv)
		{
			if (this.sampleProvider != null)
				this.sampleProvider.AddEffect(effectCsv);
		}

		public CancellationToken GetToken()
		{
			tokenSource = new CancellationTokenSource();
			return tokenSource.Token;
		}
	}
}
