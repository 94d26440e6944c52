using NAudio.Wave;
using System;
using System.Collections.Generic;

namespace TormeLia.Audio
{
	/// <summary>
	/// This provides a stereo volume and a Master (mono driver) volume, plus it gives
	/// the ability to add one or more audio effects by CSV string or by passing in a
	/// class that implements the IEffectsProcessor interface.
	/// </summary>
	public class VolumeStereoSampleProvider : ISampleProvider
	{
		private readonly ISampleProvider source;
		private const double TwoPi = 2 * Math.PI;

		/// <summary>
		/// Starts at 0, so output is silent until a volume is set.
		/// </summary>
		public float MasterVolume { get; set; }
		public float VolumeLeft { get; set; }
		public float VolumeRight { get; set; }

		private List<IEffectsProcessor> effects = new List<IEffectsProcessor>();

		/// <summary>
		/// The effect is built for the source sample rate. AudioEffectFactory's handling of bad CSV
		/// applies unchanged.
		/// </summary>
		public void AddEffect(string effectCsv)
		{
			effects.Add(AudioEffectFactory.GetEffect(effectCsv, this.source.WaveFormat.SampleRate));
		}

		public void AddEffect(IEffectsProcessor processor)
		{
			effects.Add(processor);
		}

		public VolumeStereoSampleProvider(ISampleProvider source)
		{
			if (source.WaveFormat.Channels != 2)
			{
				throw new ArgumentException("Source sample provider must be stereo");
			}

            this.source = source;
			this.VolumeLeft = 1;
			this.VolumeRight = 1;
		}

		public WaveFormat WaveFormat
		{
			get { return this.source.WaveFormat; }
		}

		public int Read(float[] buffer, int offset, int sampleCount)
		{
			// The whole requested count is processed, not only the samples read, so a short read
			// still runs effects over the stale tail. Effects run in the order they were added.
			int samplesRead = source.Read(buffer, offset, sampleCount);

            // Samples are interleaved: even offsets are left and odd offsets are right.
            for (var n = 0; n < sampleCount; n+=2)
			{
				foreach (IEffectsProcessor ep in this.effects)
				{
					ep.Process(ref buffer[offset + n], ref buffer[offset + n + 1]);
				}

				buffer[offset + n] *= (this.VolumeLeft * this.MasterVolume);
				buffer[offset + n + 1] *= (this.VolumeRight * this.MasterVolume);
            }
            return samplesRead;
		}
	}
}
