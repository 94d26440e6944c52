/*
 * Audio effect vocabulary: EffectType tags processors, IEffectsProcessor edits a stereo sample
 * pair in place, and AudioEffectId numbers effects.
 */
using NAudio.Wave;
namespace TormeLia.Audio
{
    public enum EffectType
    {
        NONE,
        SOUND,
        DSP
    }

    // Processors
    public interface IEffectsProcessor
    {
        void Process(ref float sp0, ref float sp1);
        EffectType Type { get; }
    }

    // Effects
    public enum AudioEffectId
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is no defined effect and FLANGER is 3.
        /// </summary>
        WHITE_NOISE = 1,
        PINK_NOISE,
        FLANGER,
        DISTORTION,
        DELAY,
        TREMOLO,
        SINEWAVE,
        SQUAREWAVE,
        SAWTOOTH
    }
}
