/*
 * Turns microphone speech, recognized continuously by the Azure Speech SDK, into MIDI-style voice
 * events, script calls and local variables that report recognizer state. The constructor builds
 * phrase tables from the hotkeys and from the numeric and NATO patterns, then starts two timers.
 * The SDK callbacks match each recognized phrase against those tables, but they change the
 * listening state only by queueing START or STOP. ControlTimer_Tick drains that queue and the
 * script-grammar queue in order, so starting, stopping and resetting run on the timer thread.
 * Commands that wait for a number or letters are kept in heldEvents and released with the
 * collected value on STOP.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using System;
using System.Collections.Generic;
using System.Threading;
using TormeLia.Scripting;

namespace TormeLia.VoiceControl
{
    public class AzureVoiceRecognizer : IVoiceRecognitionEngineWrapper
    {
        /// <summary>
        /// Shared settings and logger; supplies the Azure key, region, locale and both recognition
        /// patterns.
        /// </summary>
        Definitions profile = Definitions.Instance;
        /// <summary>
        /// Keyed by the uppercased phrase with '!' and '#' removed; it holds the down and up events
        /// that a spoken command fires.
        /// </summary>
        Dictionary<string, RecognitionEventHolder> activeEvents = new Dictionary<string, RecognitionEventHolder>();

        /// <summary>
        /// Commands marked with '!' or '#' that wait here until STOP sends them with the collected
        /// digits or letters.
        /// </summary>
        List<RecognitionEventHolder> heldEvents = new List<RecognitionEventHolder>();
        /// <summary>
        /// Maps an uppercased push-to-talk phrase to one of the three AAO_VOICEREC simulator event
        /// names; these phrases are checked even while not listening.
        /// </summary>
        Dictionary<string, string> pttEvents = new Dictionary<string, string>();
        /// <summary>
        /// Script id mapped to that script's phrases, filled only from the grammar queue in
        /// ControlTimer_Tick.
        /// </summary>
        private Dictionary<string, List<string>> scriptGrammars = new Dictionary<string, List<string>>();
        /// <summary>
        /// Uppercased spoken phrase mapped to its pattern group index as a string; indexes 0 to 13
        /// are interpreted when the phrase is recognized.
        /// </summary>
        Dictionary<string, string> activeNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Digits spoken since the last STOP, built one recognition at a time, for example "1",
        /// "2", "." and "5" give "12.5".
        /// </summary>
        string currentNumval = "";
        Dictionary<string, string> activeLetters = new Dictionary<string, string>();
        /// <summary>
        /// Letters and digits spoken since the last STOP for a '#' command.
        /// </summary>
        string currentNatoval = "";

        /// <summary>
        /// Pending key-up events for virtual-key commands; it is locked because the recognizer
        /// callback adds to it and the key-release timer removes from it.
        /// </summary>
        List<VoiceEvent> keyUps = new List<VoiceEvent>();
        private List<string> pttGrammar = new List<string>();
        /// <summary>
        /// Used in the constructor to skip a cleaned phrase that an earlier hotkey already claimed,
        /// so the first hotkey wins.
        /// </summary>
        private List<string> grammar = new List<string>();
        private List<string> numericGrammar = new List<string>();
        private List<string> natoGrammar = new List<string>();
        private AudioConfig _audioConfig;
        private SpeechRecognizer _recognizer;
        /// <summary>
        /// Runs ControlTimer_Tick every 55 ms.
        /// </summary>
        private System.Threading.Timer controlTimer = null;
        /// <summary>
        /// Runs KeyReleaseTimer_Tick every 100 ms.
        /// </summary>
        private System.Threading.Timer keyReleaseTimer = null;

        /// <summary>
        /// True between a processed START and STOP; recognized phrases other than push-to-talk ones
        /// are acted on only while this is set.
        /// </summary>
        private bool listening = false;
        /// <summary>
        /// While set, the recognized handler drops every phrase, push-to-talk ones included.
        /// </summary>
        private bool paused = false;


        /// <summary>
        /// Set while a '!' command is held, so number phrases are accepted.
        /// </summary>
        private bool numericGrammarEnabled = false;
        /// <summary>
        /// Set while a '#' command is held, so NATO phrases are accepted.
        /// </summary>
        private bool natoGrammarEnabled = false;

        /// <summary>
        /// Each hotkey receives a unique event number starting at 1 on the voice-recognition
        /// device, channel 1, so its down event (value 127) and up event (value 0) can be told
        /// apart downstream.
        /// </summary>
        public AzureVoiceRecognizer(List<GlobalHotkey> hotkeys)
        {

            int evNum = 1;
            grammar = new List<string>();
            foreach (GlobalHotkey gh in hotkeys)
            {
                //save this for PTT
                gh.midiDeviceId = Definitions.VOICE_RECOGNITION_MIDI_DEV_ID;
                gh.midiChannel = 1;
                gh.midiEvent = evNum++;
                gh.midiEncoder = MidiEncoderType.CLICK;

                // One hotkey can have several spoken alternatives separated by '|'; empty pieces
                // are skipped.
                string[] voiceCmds = gh.voiceCommand.Split('|');
                foreach (string voiceCmd in voiceCmds)
                {
                    if (voiceCmd != null && voiceCmd.Length > 0)
                    {
                        if (gh.downEvent != null)
                        {
                            // Hotkeys bound to the three listening-control events go only to the
                            // push-to-talk table and never become ordinary commands.
                            if (gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_TOGGLE") || gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_ON") || gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_OFF"))
                            {
                                // Keyed by the uppercased raw piece, without trimming, so the
                                // recognized text must equal it once punctuation is stripped.
                                if (!pttEvents.ContainsKey(voiceCmd.ToUpper()))
                                {
                                    pttGrammar.Add(voiceCmd);
                                    pttEvents.Add(voiceCmd.ToUpper(), gh.downEvent.SimulatorEventName);
                                }
                                continue;
                            }
                        }
                        // For example "Set heading!" becomes key "SET HEADING", and the '!' found
                        // by the check below marks it as waiting for a number.
                        string grammarToAdd = voiceCmd.Trim().Replace("!", "").Replace("#", "").ToUpper(); //Remove the ! AND # from the phrase we pass to the recognizer
                        if (!grammar.Contains(grammarToAdd))
                        {
                            try
                            {
                                grammar.Add(grammarToAdd);
                                RecognitionEventHolder reh = new RecognitionEventHolder();
                                reh.downEv = new VoiceEvent(gh.midiDeviceId, gh.midiChannel, gh.midiEvent, 127);
                                reh.upEv = new VoiceEvent(gh.midiDeviceId, gh.midiChannel, gh.midiEvent, 0);
                                reh.virtualKey = gh.HasVirtualKey();
                                // The markers count wherever they appear in the piece; if both
                                // appear, the numeric path is checked first when the phrase is
                                // recognized.
                                reh.holdForNumbers = voiceCmd.Contains("!");
                                reh.holdForNato = voiceCmd.Contains("#");
                                activeEvents.Add(grammarToAdd, reh);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            //create the numeric grammar
            string[] numPatterns = profile.NumericRecognitionPattern.Split(',');
            // Fewer than 14 groups leaves the numeric table empty; group index s is the value
            // stored for every '|' alternative in that group.
            if (numPatterns.Length >= 14)
            {
                    for (int s = 0; s < numPatterns.Length; s++)
                {
                    string[] phrases = numPatterns[s].Split('|');
                    foreach (string phrase in phrases)
                    {
                        numericGrammar.Add(phrase);
                        activeNumbers.Add(phrase.ToUpper(), "" + s);
                    }

                }
            }

            string[] natoPatterns = profile.NatoRecognitionPattern.Split(',');
            // Fewer than 37 groups leaves the NATO table empty; indexes 0 to 25 mean A to Z, 26 to
            // 35 mean digits 0 to 9, and 36 deletes the last character.
            if (natoPatterns.Length >= 37)
            {
                for (int s = 0; s < natoPatterns.Length; s++)
                {
                    string[] phrases = natoPatterns[s].Split('|');
                    foreach (string phrase in phrases)
                    {
                        natoGrammar.Add(phrase);
                        activeLetters.Add(phrase.ToUpper(), "" + s);
                    }
                }
            }


            // The recognizer is created but not started; recognition begins only when a START
            // command is processed.
            SetUpRecognizer();

            currentNumval = "";
            currentNatoval = "";
            AutoResetEvent ev = new AutoResetEvent(false);
            // Both timers begin immediately after construction, so the control queue is polled
            // from then on.
            controlTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ControlTimer_Tick), ev, 55, 55);

            AutoResetEvent keyEv = new AutoResetEvent(false);
            keyReleaseTimer = new System.Threading.Timer(new System.Threading.TimerCallback(KeyReleaseTimer_Tick), keyEv, 100, 100);
        }

        /// <summary>
        /// Resets the six recognizer state variables, then builds a recognizer on the default
        /// microphone and hooks both events; RESET calls this again after disposing the old
        /// recognizer.
        /// </summary>
        void SetUpRecognizer()
        {

            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar, 0.0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 0.0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, 0.0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar, "");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecPhraseVar, "");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecConfidenceVar, 0.0);

            var config = SpeechConfig.FromSubscription(profile.AzureKey, profile.AzureRegion);
            // With no locale set, the SDK's default recognition language is used.
            if (profile.SpeechRecognizerLocale != null) config.SpeechRecognitionLanguage = profile.SpeechRecognizerLocale;
            _audioConfig = AudioConfig.FromDefaultMicrophoneInput();
            _recognizer = new SpeechRecognizer(config, _audioConfig);
            _recognizer.Recognizing += _recognizer_Recognizing;
            _recognizer.Recognized += _recognizer_SpeechRecognized;
        }

        /// <summary>
        /// Any partial hypothesis sets the level variable to 100; START and STOP put it back to 0.
        /// </summary>
        private void _recognizer_Recognizing(object sender, SpeechRecognitionEventArgs e)
        {
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar, 100.0);
        }

        private void EnableNumericGrammar()
        {            
            numericGrammarEnabled = true;
        }

        private void DisableNumericGrammar()
        {
            numericGrammarEnabled = false;
        }

        private void EnableNatoGrammar()
        {
            natoGrammarEnabled = true;
        }

        private void DisableNatoGrammar()
        {
            natoGrammarEnabled = false;
        }

        /// <summary>
        /// Applies queued control commands in order, then applies queued grammar changes; the outer
        /// catch logs and drops any error, leaving later commands for the next tick.
        /// </summary>
        public void ControlTimer_Tick(object sender)
        {
            try
            {
                VoiceRecCmd toEval;
                while (_control.TryDequeue(out toEval))
                {
                    switch (toEval)
                    {
                        // Pausing keeps the recognizer running and only hides the on indicator;
                        // UNPAUSE shows it again only if a START was processed.
                        case VoiceRecCmd.PAUSE:
                            paused = true;
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 0.0);
                            break;
                        case VoiceRecCmd.UNPAUSE:
                            paused = false;
                            if (listening)
                            {
                                SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 1.0);
                            }
                            break;
                        case VoiceRecCmd.START:
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 1.0);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, 0.0);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar, "");
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecPhraseVar, "");
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecConfidenceVar, 0.0);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar, 0.0);
                            // The start call is not waited on, while listening is set at once, so
                            // the first phrases can arrive after this tick returns.
                            _recognizer.StartContinuousRecognitionAsync();
                            listening = true;
                            paused = false;
                            break;
                        case VoiceRecCmd.STOP:
                            // Stopping is waited on so no recognized phrase can add to heldEvents
                            // while they are being flushed below.
                            _recognizer.StopContinuousRecognitionAsync().Wait();
                            listening = false;
                            if (heldEvents.Count > 0)
                            {
                                bool overrideVal = false;
                                double setValue = 0;
                                //first, dump out the numeric val if there is one
                                if (currentNumval.Length > 0)
                                {
                                    try
                                    {
                                        // Parsed with the invariant culture, so "." is the decimal
                                        // point; if parsing fails, overrideVal stays false and the
                                        // events go out with a value of 0.
                                        setValue = double.Parse(currentNumval, System.Globalization.CultureInfo.InvariantCulture);
                                        SimVarCache.LocalVariables[AaoVoiceRecNumVar].dVal = setValue;
                                        overrideVal = true;
                                    }
                                    catch
                                    {

                                    }
                                }
                                if (currentNatoval.Length > 0)
                                {
                                    try
                                    {
                                        // The letters are published only through this variable;
                                        // the held events themselves carry no text.
                                        SimVarCache.LocalVariables[AaoVoiceRecNatoVar].strVal = currentNatoval;
                                    }
                                    catch
                                    {

                                    }
                                }
                                //now send the held events
                                foreach (RecognitionEventHolder ev in heldEvents)
                                {
                                    // Every held command gets the same number; the clone keeps the
                                    // stored down event unchanged for later use.
                                    VoiceEvent clone = ev.downEv.Clone();
                                    clone.overrideValue = overrideVal;
                                    clone.valueToSet = setValue;
                                    MainWindow.Instance.EnqueueMIDIEvent(clone);
                                    MainWindow.Instance.EnqueueMIDIEvent(ev.upEv.Clone());
                                }
                                heldEvents.Clear();
                                currentNumval = "";
                                currentNatoval = "";
                            }
                            // Both grammars are switched off after each STOP, so number and letter
                            // phrases are ignored until another held command is spoken.
                            DisableNumericGrammar();
                            DisableNatoGrammar();
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 0.0);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar, 0.0);
                            break;

                        case VoiceRecCmd.PARSE_DICTATION:
                            if (SimVarCache.LocalVariables.TryGetValue(AaoVoiceRecPhraseVar, out var val))
                            {
                                // The dictation text is whatever the phrase variable holds when
                                // this command is processed.
                                ParseString(val.strVal);
                            }
                            break;
                        case VoiceRecCmd.RESET:
                            {
                                // Disposing the timers from inside this tick stops further ticks,
                                // and new ones are created below; commands still in the queue are
                                // discarded.
                                controlTimer.Dispose();
                                keyReleaseTimer.Dispose();
                                //remove anything in the queue
                                while (_control.TryDequeue(out _))
                                {
                                }
                                while (_gramQueue.TryDequeue(out _))
                                {

                                }
                                // Script grammars are cleared and must be queued again after a
                                // reset.
                                scriptGrammars.Clear();
                                _recognizer.StopContinuousRecognitionAsync().Wait();
                                _recognizer.Recognizing -= _recognizer_Recognizing;
                                _recognizer.Recognized -= _recognizer_SpeechRecognized;
                                _recognizer.Dispose();
                                SetUpRecognizer();

                                //start the control timer
                                AutoResetEvent ev = new AutoResetEvent(false);
                                controlTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ControlTimer_Tick), ev, 55, 55);

                                //set up the key timer
                                AutoResetEvent keyEv = new AutoResetEvent(false);
                                keyReleaseTimer = new System.Threading.Timer(new System.Threading.TimerCallback(KeyReleaseTimer_Tick), keyEv, 100, 100);

                                paused = false;
                                break;
                            }
                        // After CLOSE the recognizer is null, so the grammar queue below is no
                        // longer drained; any error during shutdown is ignored.
                        case VoiceRecCmd.CLOSE:
                            try
                            {

                                activeEvents.Clear();
                                if (_recognizer != null)
                                {
                                    _recognizer.StopContinuousRecognitionAsync().Wait();
                                    _recognizer.Recognizing -= _recognizer_Recognizing;
                                    _recognizer.Recognized -= _recognizer_SpeechRecognized;
                                    _recognizer.Dispose();
                                    _recognizer = null;
                                }
                                controlTimer.Dispose();
                                keyReleaseTimer.Dispose();
                            }
                            catch
                            {

                            }
                            break;
                    }
                }

                if (_recognizer != null)
                {
                    // Each queued change replaces that script's phrase list; null choices remove
                    // the script's grammar.
                    while (_gramQueue.TryDequeue(out GrammarHolder gramMod))
                    {
                        try
                        {

                            if (scriptGrammars.ContainsKey(gramMod.gramNam))
                            {
                                scriptGrammars.Remove(gramMod.gramNam);
                            }
                            if (gramMod.choices != null)
                            {
                                scriptGrammars.Add(gramMod.gramNam, gramMod.choices);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            profile.logIt("Error when processing grammar " + gramMod.gramNam + " " + ex.Message);
                        }
                    }
                }


            }
            catch (System.Exception ex)
            {
                profile.logIt("Error in voice recognizer " + ex.Message);
            }

        }


        /// <summary>
        /// Runs on an SDK callback thread; start and stop requests are queued for the control timer
        /// instead of being acted on here.
        /// </summary>
        private void _recognizer_SpeechRecognized(object sender, SpeechRecognitionEventArgs e)
        {
            if (paused)
            {
                return;
            }
            try
            {
                // For example "Set heading." becomes "SET HEADING", matching the key built in the
                // constructor.
                string strPhrase = e.Result.Text.ToUpper().Replace(".", "").Replace(",", "").Replace("!", "").Replace("?", "");


                if (pttEvents.TryGetValue(strPhrase, out string pttCmd))
                {
                    if (pttCmd.Equals("AAO_VOICEREC_TOGGLE"))
                    {
                        // A toggle phrase enqueues START or STOP from the current flag; since the
                        // flag changes only on the next tick, the same phrase is not acted on
                        // again below when it starts listening.
                        if (listening)
                        {
                            _control.Enqueue(VoiceRecCmd.STOP);
                        }
                        else
                        {
                            _control.Enqueue(VoiceRecCmd.START);
                        }
                    }
                    else if (pttCmd.Equals("AAO_VOICEREC_ON"))
                    {
                        if (!listening)
                        {
                            _control.Enqueue(VoiceRecCmd.START);
                        }
                    }
                    else if (pttCmd.Equals("AAO_VOICEREC_OFF"))
                    {
                        if (listening)
                        {
                            _control.Enqueue(VoiceRecCmd.STOP)
;
                        }
                    }
                }

                // Checks run in a fixed order: command phrases, then numbers, then NATO letters,
                // then script phrases; the first match wins.
                if (listening)
                {
                    SimVarCache.LocalVariables[AaoVoiceRecConfidenceVar].dVal = 0.0;

                    if (activeEvents.TryGetValue(strPhrase, out RecognitionEventHolder eventHolder))
                    {
                        // The trailing space separates the command from the digits or letters
                        // appended by later recognitions.
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = strPhrase + " ";
                        if (eventHolder.virtualKey)
                        {
                            // The down event goes now and the up event waits in keyUps, so
                            // KeyReleaseTimer_Tick releases it at least 0.1 s later.
                            MainWindow.Instance.EnqueueMIDIEvent(eventHolder.downEv.Clone());
                            lock (keyUps) { keyUps.Add(eventHolder.upEv.Clone()); }
                        }
                        else if (eventHolder.holdForNumbers)
                        {
                            EnableNumericGrammar();
                            // No event is sent yet; STOP sends it with the collected value.
                            heldEvents.Add(eventHolder);
                        }
                        else if (eventHolder.holdForNato)
                        {
                            EnableNatoGrammar();
                            heldEvents.Add(eventHolder);
                        }
                        else
                        {
                            MainWindow.Instance.EnqueueMIDIEvent(eventHolder.downEv.Clone());
                            MainWindow.Instance.EnqueueMIDIEvent(eventHolder.upEv.Clone());
                        }
                    }
                    else if (numericGrammarEnabled && activeNumbers.TryGetValue(strPhrase, out string numRecoNum))
                    {
                        string addVal = "";
                        // The stored value is a group index: 0 to 9 append that digit, 10 a
                        // decimal point, 11 "00", 12 "000", and 13 deletes one character.
                        int numRec = int.Parse(numRecoNum);
                        if (numRec <= 9)
                        {
                            addVal = numRecoNum;
                        }
                        else if (numRec == 10)
                        {
                            addVal = ".";
                        }
                        else if (numRec == 11)
                        {
                            addVal = "00";
                        }
                        else if (numRec == 12)
                        {
                            addVal = "000";
                        }
                        else if (numRec == 13)
                        {
                            addVal = "";
                            if (currentNumval.Length > 0)
                            {
                                // Deletion takes one character from both the number and the shown
                                // phrase, so after "SET HEADING 12" it shows "SET HEADING 1".
                                currentNumval = currentNumval.Substring(0, currentNumval.Length - 1);
                            }

                            //remove one from anything in the "recognized phrase" victim
                            if (SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length > 0)
                            {
                                SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length - 1);
                            }

                        }

                        currentNumval += addVal;
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal += addVal;
                    }
                    else if (natoGrammarEnabled && activeLetters.TryGetValue(strPhrase, out string alphaRecoNum))
                    {
                        string addVal = "";
                        int alphaRec = int.Parse(alphaRecoNum);

                        if (alphaRec == 36)
                        {
                            addVal = "";
                            if (currentNatoval.Length > 0)
                            {
                                currentNatoval = currentNatoval.Substring(0, currentNatoval.Length - 1);
                            }

                            if (SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length > 0)
                            {
                                SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length - 1);
                            }
                        }
                        else if (alphaRec >= 26)
                        {
                            // Index 27 gives character 48 + 1, which is '1'.
                            addVal = "" + (char)(48 + alphaRec - 26);
                        }
                        else
                        {
                            // Index 2 gives character 65 + 2, which is 'C'.
                            addVal = "" + (char)(65 + alphaRec);
                        }

                        currentNatoval += addVal;
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal += addVal;

                    }
                    else
                    {
                        //Does it map to a script?
                        foreach (string scriptId in scriptGrammars.Keys)
                        {
                            List<string> choices = scriptGrammars[scriptId];
                            if (choices.Contains(strPhrase))
                            {
                                SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = strPhrase + " ";
                                ScriptCall ev = new ScriptCall(strPhrase);
                                ev.scriptId = "AAO_CL_" + scriptId;
                                ev.direct = false;
                                ScriptHandler.Instance._scriptFiFo.Enqueue(ev);
                                return;
                            }
                        }
                        // An unmatched phrase is still shown, which also lets a later
                        // PARSE_DICTATION use it.
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = strPhrase + " ";
                    }
                }
            }
            catch
            {
            }
        }

        //Method to look for keyup events we can send
        public void KeyReleaseTimer_Tick(object sender)
        {
            // DateTime ticks are 100 ns, so this is the time 0.1 s ago (1,000,000 ticks).
            long now = DateTime.Now.Ticks - (TimeSpan.TicksPerSecond / 10);
            lock (keyUps)
            {
                // At most one key-up is sent per 100 ms tick, oldest first, and only once it is
                // older than 0.1 s.
                if (keyUps.Count > 0 && keyUps[0].timestamp < now)
                {
                    MainWindow.Instance.EnqueueMIDIEvent(keyUps[0]);
                    keyUps.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Handles free dictation: finds command phrases as substrings of the text, then a number
        /// for a '!' command, then NATO words for a '#' command, then script phrases, removing
        /// matched text after each step and returning once nothing remains.
        /// </summary>
        private void ParseString(string strVal)
        {
            //first, look for simple grammar
            RecognitionEventHolder activeHolder = null;
            string setVal = strVal.ToUpper();
            //  and for "held" commands, (vol knobs, for example, which can be modified with iNumerical events
            bool hasEventHolderForNumbers = false;
            bool hasEventHolderForNato = false;
            //get a list of all the keys we have matching events for
            foreach (String key in activeEvents.Keys)
            {
                // The matching is by substring in dictionary order, so a key removed early can
                // hide a shorter key contained in it.
                if (setVal.Contains(key))
                {
                    setVal = setVal.Replace(key, "");
                    RecognitionEventHolder eventHolder = activeEvents[key];
                    if (eventHolder.virtualKey)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(eventHolder.downEv.Clone());
                        lock (keyUps) { keyUps.Add(eventHolder.upEv.Clone()); }
                    }
                    else if (eventHolder.holdForNumbers)
                    {
                        hasEventHolderForNumbers = true;
                        // Only one held command is kept; if several match, the last one found
                        // receives the number or letters.
                        activeHolder = eventHolder;
                    }
                    else if (eventHolder.holdForNato)
                    { 
                    
                        hasEventHolderForNato = true;
                        activeHolder = eventHolder;
                    }
                    else
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(eventHolder.downEv.Clone());
                        MainWindow.Instance.EnqueueMIDIEvent(eventHolder.upEv.Clone());
                    }
                }

                //bail out if we don't find have anymore in the string
                if (setVal.Length == 0)
                {
                    return;
                }
            }
            if (hasEventHolderForNumbers)
            {
                try
                {
                    //Get the locale so we strip out thousands and decimal separators
                    System.Globalization.CultureInfo ci = null;
                    if (profile.SpeechRecognizerLocale != null)
                    {
                        ci = new System.Globalization.CultureInfo(profile.SpeechRecognizerLocale);
                    }
                    else
                    {
                        ci = System.Globalization.CultureInfo.InvariantCulture;
                    }
                    // With an en-US locale, "1,250.5" becomes "1250.5"; with the invariant culture
                    // the same separators apply.
                    setVal = setVal.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                    setVal = setVal.Replace(ci.NumberFormat.NumberDecimalSeparator, ".");

                    // Only the first signed decimal number is used, so "SET HEADING 1250.5" yields
                    // 1250.5; with no number, no event is sent.
                    System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(setVal, "([-+]?[0-9]*\\.?[0-9]+)");

                    if (match.Success)
                    {
                        double pushVal = 0;
                        try
                        {
                            // A conversion failure leaves 0, which is still sent as the override
                            // value.
                            pushVal = Convert.ToDouble(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                        }
                        SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, pushVal);
                        VoiceEvent clone = activeHolder.downEv.Clone();
                        clone.overrideValue = true;
                        clone.valueToSet = pushVal;
                        MainWindow.Instance.EnqueueMIDIEvent(clone);
                        MainWindow.Instance.EnqueueMIDIEvent(activeHolder.upEv.Clone());
                        //remove that shit from anything left
                        setVal = setVal.Replace(match.Groups[1].Value, "");
                    }
                }
                catch
                {

                }
            }

            if (setVal.Length == 0)
            {
                return;
            }

            if (hasEventHolderForNato)
            {
                //parse that shit...
                string[] split = setVal.Split(' ');
                string natoSet = "";
                //for each chunk of the string, try to get a letter..drop all whitespace
                for (int i = 0; i < split.Length; i++)
                {
                    string chunk = split[i];
                    if (activeLetters.TryGetValue(chunk, out string numRecoNum2))
                    {
                        int alphaRec2 = int.Parse(numRecoNum2);
                        if (alphaRec2 == 36)
                        {
                            if (natoSet.Length > 0)
                            {
                                // Index 36 deletes the last collected character, and does nothing
                                // if none is collected yet.
                                natoSet = natoSet.Substring(0, natoSet.Length - 1);
                            }
                        }
                        else if (alphaRec2 >= 26)
                        {
                            natoSet += (char)(48 + alphaRec2 - 26);
                        }
                        else
                        {
                            natoSet += (char)(65 + alphaRec2);
                        }
                        split[i] = "";
                    }
                }
                //push the string
                SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar, natoSet);
                MainWindow.Instance.EnqueueMIDIEvent(activeHolder.downEv.Clone());
                MainWindow.Instance.EnqueueMIDIEvent(activeHolder.upEv.Clone());
                //build the remaining chunk, just in case there are more events to process
                setVal = "";
                // Unmatched words are rejoined with single spaces so script phrases can still be
                // found in them.
                for (int i = 0; i < split.Length; i++)
                {
                    string chunk = split[i];
                    if (chunk != string.Empty)
                    {
                        setVal += chunk + " ";
                    }
                }
                setVal = setVal.Trim();
            }

            if (setVal.Length == 0)
            {
                return;
            }
            //lastly, look to see if we have any script grammars triggered

            foreach (string scriptId in scriptGrammars.Keys)
            {
                List<string> choices = scriptGrammars[scriptId];
                foreach (string grammar in choices)
                {

                    // Unlike the recognized handler, this matches a substring without regard to
                    // case, and every script phrase found is called and removed.
                    if (setVal.Contains(grammar.ToUpper()))
                    {
                        ScriptCall ev = new ScriptCall(grammar);
                        ev.scriptId = "AAO_CL_" + scriptId;
                        ev.direct = false;
                        ScriptHandler.Instance._scriptFiFo.Enqueue(ev);
                        setVal = setVal.Replace(grammar.ToUpper(), "");
                    }
                }
            }

        }



    }
}
