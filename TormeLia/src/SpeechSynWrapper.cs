/*
 * Queues utterances, renders each one with System.Speech into an in-memory WAV stream and then
 * plays that stream through a player wrapper, optionally with audio effects, a signal generator
 * and a looping background file. SpeakNextText takes the oldest queued SpeechOutput and starts
 * asynchronous synthesis. The synthesizer's SpeakCompleted rewinds the stream and hands it to
 * PlayAudioAsync, whose MediaEnded handler marks the wrapper ready and raises SpeakCompleted with
 * whether more items wait. Only another call to SpeakNextText or AddText starts the next item. The
 * background mix and the signal generator outlive a single utterance while consecutive outputs ask
 * for the same file or effects string.
 */
using TormeLia.Audio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;

namespace TormeLia
{
    public class SpeechSynWrapper : ISpeechSynWrapper
    {
        /// <summary>
        /// FIFO queue: items are added at the end and taken from index 0.
        /// </summary>
        private List<SpeechOutput> outputStack = new List<SpeechOutput>();
        /// <summary>
        /// False from the start of synthesis until playback ends or fails. The synthesizer alone
        /// reports Ready once rendering finishes, while the audio may still be playing. It is
        /// volatile so that writes from playback callbacks are seen by other threads.
        /// </summary>
        volatile bool isReady = true;
        SpeechSynthesizer speechSyn;
        Random random = new Random();

        MemoryStream streamAudio;
        SpeechOutput currentOutput;
        /// <summary>
        /// The looping background player and the mixFile it was opened with. Both are kept across
        /// utterances that name the same file.
        /// </summary>
        NAudioPlayerWrapper mixWrap = null;
        String lastMixFile = null;
        /// <summary>
        /// The running signal generator and the effects string it was built from. Both are kept
        /// across utterances with an identical effects string.
        /// </summary>
        NAudioSignalGenerator sigGen = null;
        String lastSignalString = null;
        private string currentVoice;

        Definitions profile = Definitions.Instance;

        public event SpeakCompletedDelegate SpeakCompleted;
        public delegate void SpeakCompletedDelegate(ISpeechSynWrapper sender, bool moreToSpeak);

        public void Init(String voice, SpeechEngine e)
        {
            speechSyn = new SpeechSynthesizer();
            speechSyn.SpeakCompleted += SpeechSyn_SpeakCompleted;

            currentVoice = voice;
            if (currentVoice != "X")
                speechSyn.SelectVoice(currentVoice);
        }

        public String GetVoice()
        {
            return currentVoice;
        }
        public bool Ready()
        {
            return speechSyn.State == SynthesizerState.Ready && isReady;
        }

        private void SpeechSyn_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            // Rewinds the finished WAV stream so the player reads it from its start.
            streamAudio.Flush();
            streamAudio.Seek(0, SeekOrigin.Begin);
            PlayAudioAsync(streamAudio, currentOutput);
        }

        public async Task PlayAudioAsync(MemoryStream mStream, SpeechOutput prm)
        {
            // Pausing recognition while audio plays keeps spoken output from being recognised as
            // input. It is resumed either in MediaEnded or in the error path.
            if (profile.PreventVoiceRecLoopback)
                MainWindow.Instance.PauseVoiceRecognition();

            NAudioPlayerWrapper mWrap = new NAudioPlayerWrapper();
            try
            {
                mWrap.MediaEnded += delegate (object sender, EventArgs e)
                {
                    // Background sound and signal are stopped only when no item is queued, so they
                    // carry over into the next utterance without restarting.
                    if (mixWrap != null && this.outputStack.Count == 0)
                    {
                        mixWrap.CancelLoop();
                        mixWrap.Close();
                        mixWrap = null;
                        lastMixFile = null;
                    }
                    if (sigGen != null && this.outputStack.Count == 0)
                    {
                        try
                        {
                            sigGen.Cancel();
                            sigGen = null;
                            lastSignalString = null;
                        }
                        catch { }
                    }
                    Thread.Sleep(250);
                    if (mWrap != null)
                        mWrap.Close();
                    isReady = true;

                    if (profile.PreventVoiceRecLoopback)
                        MainWindow.Instance.UnPauseVoiceRecognition();

                    // The bool tells listeners whether the queue still holds items; nothing here
                    // starts the next one.
                    SpeakCompleted?.Invoke(this, this.outputStack.Count > 0);
                };

                mWrap.OpenWave(mStream, prm.deviceId);
                mWrap.SetVolume(prm.volume);
                mWrap.SetBalance(prm.balance);
                if (prm.effects != null && prm.effects.Length > 0)
                {
                    // Each dash-separated part is looked up as an effect. SOUND effects are not
                    // added to the speech player; instead they mark that a signal generator is
                    // needed.
                    String[] v = prm.effects.Split('-');           // v-tac-bub-7000
                    bool sound = false;
                    foreach (String i in v)
                    {
                        IEffectsProcessor e = AudioEffectFactory.GetEffect(i, mWrap.SampleRate);
                        if (e.Type == EffectType.SOUND) { sound = true; }
                        else mWrap.AddEffect(e);
                    }
                    // Two outputs in a row with the same effects string leave the running
                    // generator alone. A different string cancels it and builds a new one fed with
                    // every part, and a string without a SOUND part stops it.
                    if (sound && (lastSignalString == null || lastSignalString.Equals(prm.effects) == false))
                    {
                        lastSignalString = prm.effects;
                        if (sigGen != null)
                        {
                            try
                            {
                                sigGen.Cancel();
                                sigGen = null;
                            }
                            catch { }
                        }
                        sigGen = new NAudioSignalGenerator();
                        sigGen.Open(prm.deviceId, 0);
                        sigGen.SetVolume(100);
                        sigGen.SetBalance(0);
                        foreach (String i in v)
                            sigGen.AddEffect(i);
                        sigGen.Play();
                    }
                    else if (!sound)
                    {
                        lastSignalString = null;
                        if (sigGen != null) { try { sigGen.Cancel(); sigGen = null; } catch { } }
                    }
                }
                else
                {
                    lastSignalString = null;
                    if (sigGen!=null) { try { sigGen.Cancel(); sigGen = null; } catch { } }
                }
                if (prm.mixFile != null && prm.mixFile.Length > 0)
                {
                    if (lastMixFile == null || lastMixFile.Equals(prm.mixFile) == false)
                    {
                        lastMixFile = prm.mixFile;
                        if (mixWrap != null)
                        {
                            try
                            {
                                mixWrap.CancelLoop();
                                mixWrap.Close();
                                mixWrap = null;
                            } catch { }
                        }
                        mixWrap = new NAudioPlayerWrapper();
                        // The mix path is converted to an absolute URI, then opened on the same
                        // device as the speech.
                        Uri uri = new Uri(new Uri(prm.mixFile).AbsoluteUri);
                        mixWrap.Open(uri, prm.deviceId, 0);
                        mixWrap.SetVolume(prm.mixVolume);
                        mixWrap.SetBalance(prm.mixBalance);
                        mixWrap.Play(true);
                    }
                }
                else
                {
                    lastMixFile = null;
                    if (mixWrap != null)
                    {
                        mixWrap.CancelLoop();
                        mixWrap.Close();
                        mixWrap = null;
                    }
                }
                mWrap.Play(false);
                // Keeps the method suspended until the player's token is cancelled, with ten hours
                // as the upper bound. A cancellation skips the catch block below and passes only
                // through finally.
                await Task.Delay(new TimeSpan(10, 0, 0), mWrap.GetToken());
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Any other failure still restores readiness, resumes recognition and raises
                // SpeakCompleted, so listeners waiting for the event are not left stalled.
                isReady = true;
                if (profile.PreventVoiceRecLoopback)
                    MainWindow.Instance.UnPauseVoiceRecognition();
                SpeakCompleted?.Invoke(this, this.outputStack.Count > 0);
            }
            finally
            {
                mWrap.Stop();
                mWrap.Close();
            }
        }

        public void Dispose()
        {
            outputStack.Clear();
            // streamAudio is null until the first utterance, so Close can throw. Both calls
            // swallow any exception.
            try { streamAudio.Close(); } catch { }
            try { speechSyn.Dispose(); } catch { }
        }

        public void AddText(SpeechOutput text)
        {
            outputStack.Add(text);
            // Starts speaking only when fully idle. Otherwise the item waits for a later
            // SpeakNextText.
            if (speechSyn.State == SynthesizerState.Ready && isReady)
                SpeakNextText();
        }
        public void AddTextNoSpeak(SpeechOutput text)
        {
            // Queues without starting anything. The item plays once SpeakNextText is called while
            // idle.
            outputStack.Add(text);
        }

        public bool SpeakNextText()
        {
            // Returns false and changes nothing when the queue is empty or synthesis or playback
            // is busy. Otherwise it clears isReady before dequeuing, so a second call cannot start
            // another item.
            if (outputStack.Count > 0 && speechSyn.State == SynthesizerState.Ready && isReady)
            {
                isReady = false;
                currentOutput = outputStack[0];
                outputStack.RemoveAt(0);
                speechSyn.Rate = currentOutput.rate;
                streamAudio = new MemoryStream();
                // Text starting with "<speak" is treated as SSML. Both paths turn &apos; into a
                // plain apostrophe.
                if (currentOutput.text.StartsWith("<speak"))
                {
                    speechSyn.SetOutputToWaveStream(streamAudio);
                    speechSyn.SpeakSsmlAsync(currentOutput.text.Replace("&apos;", "'"));
                }
                else
                {
                    streamAudio = new MemoryStream();
                    speechSyn.SetOutputToWaveStream(streamAudio);
                    speechSyn.SpeakAsync(currentOutput.text.Replace("&apos;", "'"));
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Per-utterance settings. rate goes to the synthesizer; deviceId, volume and balance go to the
    /// speech player. effects is a dash-separated list, and mixFile, mixVolume and mixBalance drive
    /// the looping background player on the same device.
    /// </summary>
    public class SpeechOutput
    {
        public String voice;
        public string text;
        public int rate;
        public int deviceId;
        public int volume;
        public int balance;
        public String effects;
        public String mixFile;
        public int mixVolume;
        public int mixBalance;
        public String outFile;
    }
}
