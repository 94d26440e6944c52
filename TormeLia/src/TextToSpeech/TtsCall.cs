using System;
using System.IO;
using System.Threading;
using TormeLia.Audio;

namespace TormeLia.TextToSpeech
{
    /// <summary>
    /// One text spoken by a cloud TTS service: the service renders it to audio, which plays
    /// through NAudio with the output's device, volume, balance and effects (the sound effects
    /// were already taken out by ExternalSpeechSynWrapper). SpeakStarting is raised as playback
    /// starts; SpeakCompleted once playback ended or the service failed, so the speech queue
    /// always goes on. A failure is written to the log, never thrown to the caller.
    /// </summary>
    public abstract class TtsCall
    {
        protected Definitions profile = Definitions.Instance;

        public event Action SpeakStarting;
        public event Action SpeakCompleted;

        /// <summary>
        /// Name of the service, for the log.
        /// </summary>
        protected abstract string ServiceName { get; }

        /// <summary>
        /// Renders the text with the voice (the part of output.voice after the engine name).
        /// Returns MP3 data when mp3 is set, else a WAV file.
        /// </summary>
        protected abstract byte[] Synthesize(string text, string voice, out bool mp3);

        public void TextToSpeech(SpeechOutput output)
        {
            try
            {
                bool mp3;
                string voice = output.voice == null ? "" : output.voice.Substring(output.voice.IndexOf('|') + 1);
                byte[] audio = Synthesize(output.text.Replace("&apos;", "'"), voice, out mp3);
                if (audio != null && audio.Length > 0)
                    Play(new MemoryStream(audio), mp3, output);
            }
            catch (Exception ex)
            {
                profile.logIt(ServiceName + " text to speech failed: " + ex.Message);
            }
            SpeakCompleted?.Invoke();
        }

        /// <summary>
        /// Plays the audio and returns when it has ended.
        /// </summary>
        private void Play(MemoryStream audio, bool mp3, SpeechOutput output)
        {
            NAudioPlayerWrapper player = new NAudioPlayerWrapper();
            ManualResetEvent ended = new ManualResetEvent(false);
            player.MediaEnded += (sender, e) => ended.Set();
            try
            {
                if (mp3)
                    player.OpenMp3(audio, output.deviceId);
                else
                    player.OpenWave(audio, output.deviceId);
                player.SetVolume(output.volume);
                player.SetBalance(output.balance);
                if (output.effects != null && output.effects.Length > 0)
                {
                    foreach (string effect in output.effects.Split('-'))
                        player.AddEffect(effect);
                }
                SpeakStarting?.Invoke();
                player.Play(false);
                ended.WaitOne();
            }
            finally
            {
                player.Close();
            }
        }
    }
}
