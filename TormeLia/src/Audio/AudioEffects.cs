using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using System.Globalization;

namespace TormeLia.Audio
{
    /// <summary>
    /// One link of an effects chain. SOUND effects add a generated signal to the stream, DSP
    /// effects change the samples that pass through, NONE leaves them as they are.
    /// </summary>
    public abstract class AudioEffect : IEffectsProcessor
    {
        public abstract EffectType Type { get; }
        public abstract void Process(ref float sp0, ref float sp1);
    }

    /// <summary>
    /// Builds an effect from its CSV form: the effect name (an AudioEffectId, or its number)
    /// followed by optional numeric parameters, e.g. "SINEWAVE,440,0.2" or "DELAY,300,0.4,0.5".
    /// A name that is no effect gives an effect that leaves the samples unchanged.
    /// </summary>
    public static class AudioEffectFactory
    {
        public static AudioEffect GetEffect(string effectCsv, int sampleRate)
        {
            string[] parts = (effectCsv ?? "").Split(',');
            AudioEffectId id;
            if (!Enum.TryParse(parts[0].Trim(), true, out id) || !Enum.IsDefined(typeof(AudioEffectId), id))
                return new NoEffect();
            Func<int, double, double> prm = (i, def) =>
                parts.Length > i && double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : def;
            switch (id)
            {
                case AudioEffectId.WHITE_NOISE: return new SignalEffect(SignalGeneratorType.White, sampleRate, 0, prm(1, 0.1));
                case AudioEffectId.PINK_NOISE: return new SignalEffect(SignalGeneratorType.Pink, sampleRate, 0, prm(1, 0.1));
                case AudioEffectId.SINEWAVE: return new SignalEffect(SignalGeneratorType.Sin, sampleRate, prm(1, 440), prm(2, 0.2));
                case AudioEffectId.SQUAREWAVE: return new SignalEffect(SignalGeneratorType.Square, sampleRate, prm(1, 440), prm(2, 0.2));
                case AudioEffectId.SAWTOOTH: return new SignalEffect(SignalGeneratorType.SawTooth, sampleRate, prm(1, 440), prm(2, 0.2));
                case AudioEffectId.FLANGER: return new FlangerEffect(sampleRate, prm(1, 0.25), prm(2, 5), prm(3, 0.5));
                case AudioEffectId.DISTORTION: return new DistortionEffect(prm(1, 10), prm(2, 1));
                case AudioEffectId.DELAY: return new DelayEffect(sampleRate, prm(1, 300), prm(2, 0.4), prm(3, 0.5));
                default: return new TremoloEffect(sampleRate, prm(1, 5), prm(2, 0.5));
            }
        }
    }

    class NoEffect : AudioEffect
    {
        public override EffectType Type { get { return EffectType.NONE; } }
        public override void Process(ref float sp0, ref float sp1) { }
    }

    /// <summary>
    /// Adds the output of NAudio's signal generator (noise or a waveform) to both channels.
    /// </summary>
    class SignalEffect : AudioEffect
    {
        private readonly SignalGenerator generator;
        private readonly float[] buffer = new float[1024];
        private int pos = 1024;

        public SignalEffect(SignalGeneratorType type, int sampleRate, double frequency, double gain)
        {
            generator = new SignalGenerator(sampleRate, 1) { Type = type, Frequency = frequency, Gain = gain };
        }

        public override EffectType Type { get { return EffectType.SOUND; } }

        public override void Process(ref float sp0, ref float sp1)
        {
            if (pos >= buffer.Length)
            {
                generator.Read(buffer, 0, buffer.Length);
                pos = 0;
            }
            float s = buffer[pos++];
            sp0 += s;
            sp1 += s;
        }
    }

    /// <summary>
    /// Mixes in a copy delayed by a few milliseconds that a slow sine sweeps up and down.
    /// </summary>
    class FlangerEffect : AudioEffect
    {
        private readonly float[] left, right;
        private int write;
        private double phase;
        private readonly double phaseStep, depth, mix;

        public FlangerEffect(int sampleRate, double rateHz, double depthMs, double mix)
        {
            depth = depthMs * sampleRate / 1000.0;
            left = new float[(int)depth + 2];
            right = new float[(int)depth + 2];
            phaseStep = 2 * Math.PI * rateHz / sampleRate;
            this.mix = mix;
        }

        public override EffectType Type { get { return EffectType.DSP; } }

        public override void Process(ref float sp0, ref float sp1)
        {
            left[write] = sp0;
            right[write] = sp1;
            int delay = (int)(depth * (1 + Math.Sin(phase)) / 2);
            int read = (write - delay + left.Length) % left.Length;
            sp0 = (float)(sp0 * (1 - mix) + left[read] * mix);
            sp1 = (float)(sp1 * (1 - mix) + right[read] * mix);
            write = (write + 1) % left.Length;
            phase += phaseStep;
        }
    }

    /// <summary>
    /// Soft clipping: the signal is amplified and squeezed back into -1..1.
    /// </summary>
    class DistortionEffect : AudioEffect
    {
        private readonly double gain, mix;

        public DistortionEffect(double gain, double mix)
        {
            this.gain = gain;
            this.mix = mix;
        }

        public override EffectType Type { get { return EffectType.DSP; } }

        public override void Process(ref float sp0, ref float sp1)
        {
            sp0 = (float)(sp0 * (1 - mix) + Math.Tanh(sp0 * gain) * mix);
            sp1 = (float)(sp1 * (1 - mix) + Math.Tanh(sp1 * gain) * mix);
        }
    }

    /// <summary>
    /// An echo: the signal comes back after the delay, each repeat weaker by the feedback.
    /// </summary>
    class DelayEffect : AudioEffect
    {
        private readonly float[] left, right;
        private int pos;
        private readonly double feedback, mix;

        public DelayEffect(int sampleRate, double delayMs, double feedback, double mix)
        {
            int len = Math.Max(1, (int)(delayMs * sampleRate / 1000.0));
            left = new float[len];
            right = new float[len];
            this.feedback = feedback;
            this.mix = mix;
        }

        public override EffectType Type { get { return EffectType.DSP; } }

        public override void Process(ref float sp0, ref float sp1)
        {
            float d0 = left[pos], d1 = right[pos];
            left[pos] = (float)(sp0 + d0 * feedback);
            right[pos] = (float)(sp1 + d1 * feedback);
            pos = (pos + 1) % left.Length;
            sp0 = (float)(sp0 * (1 - mix) + d0 * mix);
            sp1 = (float)(sp1 * (1 - mix) + d1 * mix);
        }
    }

    /// <summary>
    /// The volume wavers with a slow sine.
    /// </summary>
    class TremoloEffect : AudioEffect
    {
        private double phase;
        private readonly double phaseStep, depth;

        public TremoloEffect(int sampleRate, double rateHz, double depth)
        {
            phaseStep = 2 * Math.PI * rateHz / sampleRate;
            this.depth = depth;
        }

        public override EffectType Type { get { return EffectType.DSP; } }

        public override void Process(ref float sp0, ref float sp1)
        {
            float g = (float)(1 - depth * (1 + Math.Sin(phase)) / 2);
            sp0 *= g;
            sp1 *= g;
            phase += phaseStep;
        }
    }
}
