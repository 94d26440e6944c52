/*
 * Queues speech outputs for a cloud text-to-speech engine and plays them one at a time, with an
 * optional looping background file and optional signal-generator sound effects on the same device.
 * AddText appends to a private list and starts the head item only while isReady is true.
 * SpeakNextText strips sound-type effects from the output, opens or reuses the mix player and the
 * signal generator, puts the output on the static Talk queue and starts a thread that takes it off
 * and hands it to a new Polly, Azure or ChatGPT call object. That call's SpeakStarting starts the
 * background audio, and its SpeakCompleted sets isReady again and raises SpeakCompleted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace TormeLia
{
    public class ExternalSpeechSynWrapper : ISpeechSynWrapper
    {
        /// <summary>
        /// Static, so one queue is shared by every instance; each worker thread takes whichever
        /// item is at its head.
        /// </summary>
        public static readonly ConcurrentQueue<SpeechOutput> Talk = new ConcurrentQueue<SpeechOutput>();
        /// <summary>
        /// Used first-in first-out: index 0 is taken first.
        /// </summary>
        private List<SpeechOutput> outputStack = new List<SpeechOutput>();
        /// <summary>
        /// False from the moment SpeakNextText starts an output until Call_SpeakCompleted runs, so
        /// only one output is in flight at a time.
        /// </summary>
        private volatile bool isReady = true;
        public string currentVoice;
        Definitions profile = Definitions.Instance;
        private Audio.NAudioPlayerWrapper mixWrap;
        private string lastMixFile;
        private Audio.NAudioSignalGenerator sigGen;
        string lastSignalString;
        private SpeechEngine engine;

        private SpeechOutput currentOutput;
        public event SpeechSynWrapper.SpeakCompletedDelegate SpeakCompleted;

        public void Init(string voice, SpeechEngine engine)
        {
            this.engine = engine;
            // Keeps the text after the first '|'; with no '|' IndexOf gives -1, so the whole
            // string is kept, and "a|b" gives "b".
            this.currentVoice = voice.Substring(voice.IndexOf('|')+1);
        }

        public string GetVoice()
        {
            return currentVoice;
        }

        public void AddText(SpeechOutput text)
        {
            this.outputStack.Add(text);
            if (isReady)
            {
                // Nothing here starts later items; Call_SpeakCompleted only reports through
                // SpeakCompleted whether items remain.
                SpeakNextText();
            }
        }

        public bool SpeakNextText()
        {
            if (outputStack.Count > 0 && isReady)
            {
                isReady = false;

                this.currentOutput = outputStack[0];
                outputStack.RemoveAt(0);

                string s = "";
                // eff keeps the full original string, which later decides whether the signal
                // generator is reused, while currentOutput.effects is rewritten in place.
                string eff = currentOutput.effects;
                if (eff != null && eff.Length>0)
                {
                    string[] effs = eff.Split('-');
                    bool bSound = false;
                    foreach (string e in effs)
                    {
                        // Each part is looked up at 16000 as the rate; sound-type parts go to the
                        // signal generator and the rest are rejoined for the speech call, so
                        // "A-B-C" with only B of sound type leaves "A-C".
                        Audio.AudioEffect af = Audio.AudioEffectFactory.GetEffect(e, 16000);
                        if (af.Type == Audio.EffectType.SOUND)
                        {
                            bSound = true;
                        } else
                        {
                            s = s + e + "-";
                        }
                    }
                    if (s.Length>1)
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    currentOutput.effects = s;


                    // The generator is rebuilt only when the full effects string differs from the
                    // last one, so consecutive outputs with the same effects keep the running
                    // sound instead of restarting it.
                    if (bSound && (lastSignalString == null || !lastSignalString.Equals(eff)))
                    {
                        lastSignalString = eff;
                        if (sigGen != null)
                        {
                            try
                            {
                                sigGen.Cancel();
                                sigGen = null;
                            }
                            catch (Exception ex) { }
                        }
                        sigGen = new Audio.NAudioSignalGenerator();
                        sigGen.Open(currentOutput.deviceId, 0);
                        sigGen.SetVolume(100);
                        sigGen.SetBalance(0);
                        // All parts, sound type or not, are passed to the generator.
                        foreach (string e in effs)
                        {
                            sigGen.AddEffect(e);
                        }
                    }
                    else if (!bSound)
                    {
                        lastSignalString = null;
                        if (sigGen != null) { try { sigGen.Cancel(); sigGen = null; } catch { } }
                    }

                }
                else
                {
                    lastSignalString = null;
                    if (sigGen != null)
                    {
                        try
                        {
                            sigGen.Cancel();
                            sigGen = null;
                        }
                        catch (Exception ex) { }
                    }
                }

                if (currentOutput.mixFile != null && currentOutput.mixFile.Length > 0)
                {
                    // As with the generator, the player is reopened only when the file path
                    // changes, so the background loop runs on across outputs that share it.
                    if (lastMixFile == null || !lastMixFile.Equals(currentOutput.mixFile))
                    {
                        lastMixFile = currentOutput.mixFile;
                        if (mixWrap != null)
                        {
                            try
                            {
                                mixWrap.CancelLoop();
                                mixWrap.Close();
                                mixWrap = null;
                            }
                            catch (Exception ex) { }
                        }
                        mixWrap = new Audio.NAudioPlayerWrapper();
                        // The path is turned into an absolute file URI before opening.
                        var uriBuilder = new Uri(new Uri(currentOutput.mixFile).AbsoluteUri);
                        // The player and generator are only opened and set up here; they start
                        // playing in Call_SpeakStarting.
                        mixWrap.Open(uriBuilder, currentOutput.deviceId, 0);
                        mixWrap.SetVolume(currentOutput.mixVolume);
                        mixWrap.SetBalance(currentOutput.mixBalance);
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

                // The item is handed over through Talk rather than as a thread argument; the
                // thread started below dequeues one item. For an engine value other than the three
                // shown, no thread starts, the item stays in Talk and isReady stays false.
                Talk.Enqueue(currentOutput);
                if (engine == SpeechEngine.POLLY)
                {
                    Thread t = new Thread(new ThreadStart(this.ThreadProcPolly));
                    t.Start();
                }
                else if (engine == SpeechEngine.AZURE)
                {
                    Thread t = new Thread(new ThreadStart(this.ThreadProcAzure));
                    t.Start();
                }
                else if (engine == SpeechEngine.CHATGPT)
                {
                    Thread t = new Thread(new ThreadStart(this.ThreadProcGpt));
                    t.Start();
                }
                return true;
            }
            return false;
        }


        public bool Ready()
        {
            return isReady;
        }

        /// <summary>
        /// Releases nothing; the player and generator are only stopped in SpeakNextText and
        /// Call_SpeakCompleted.
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// Runs on its own thread; a fresh call object is made for each output and both handlers
        /// are attached before TextToSpeech is called.
        /// </summary>
        private void ThreadProcAzure()
        {
            SpeechOutput output;
            bool t = Talk.TryDequeue(out output);
            if (t)
            {
                AzurCognitive.AzureTtsCall call = new AzurCognitive.AzureTtsCall();
                call.SpeakCompleted += Call_SpeakCompleted;
                call.SpeakStarting += Call_SpeakStarting;

                call.TextToSpeech(output);
            }
        }

        private void Call_SpeakStarting()
        {
            if (profile.PreventVoiceRecLoopback)
            {
                MainWindow.Instance.PauseVoiceRecognition();
            }
            if (this.mixWrap != null)
            {
                // The mix player is started with the argument true, and the generator is started
                // with no argument.
                this.mixWrap.Play(true);
            }
            if (this.sigGen != null)
            {
                this.sigGen.Play();
            }
        }

        private void Call_SpeakCompleted()
        {
            if (profile.PreventVoiceRecLoopback)
            {
                MainWindow.Instance.UnPauseVoiceRecognition();
            }
            // Set before SpeakCompleted is raised, so a handler that calls SpeakNextText finds the
            // wrapper ready.
            isReady = true;
            // With nothing left to speak, the background loop and generator are stopped and the
            // remembered file and effects string are cleared, so the next output opens them anew;
            // if items remain they keep playing.
            if (this.outputStack.Count == 0)
            {
                if (mixWrap != null)
                {
                    try
                    {
                        mixWrap.CancelLoop();
                    }catch(Exception ex) { }
                    mixWrap = null;
                    lastMixFile = null;
                }

                if (sigGen != null)
                {
                    try
                    {
                        sigGen.Cancel();
                    }
                    catch (Exception ex) { }
                    sigGen = null;
                    lastSignalString = null;
                }

                SpeakCompleted(this, false);
            }
            else
            {
                // true tells the handler that more outputs are waiting.
                SpeakCompleted(this, true);
            }
        }


        /// <summary>
        /// Same as ThreadProcAzure, but with the Polly call class.
        /// </summary>
        private void ThreadProcPolly()
        {

            SpeechOutput output;
            bool t = Talk.TryDequeue(out output);
            if (t)
            {
                AwsPolly.PollyTtsCall call = new AwsPolly.PollyTtsCall();
                call.SpeakCompleted += Call_SpeakCompleted;
                call.SpeakStarting += Call_SpeakStarting;

                call.TextToSpeech(output);
            }
        }
        /// <summary>
        /// Same as ThreadProcAzure, but with the ChatGPT call class.
        /// </summary>
        private void ThreadProcGpt()
        {

            SpeechOutput output;
            bool t = Talk.TryDequeue(out output);
            if (t)
            {
                TextToSpeech.ChatGPT.ChatGptTtsCall call = new TextToSpeech.ChatGPT.ChatGptTtsCall();
                call.SpeakCompleted += Call_SpeakCompleted;
                call.SpeakStarting += Call_SpeakStarting;

                call.TextToSpeech(output);
            }
        }
    }
}
