/*
 * Turns spoken phrases into MIDI-style button events and script calls using System.Speech. The
 * constructor builds phrase tables from the hotkeys and from the numeric and NATO patterns in the
 * profile. SetUpRecognizer then loads those tables as named grammars, and two timers start.
 * Results arrive in _recognizer_SpeechRecognized, which dispatches by grammar name: push-to-talk
 * phrases queue START or STOP, button and file-grammar phrases send down/up events or hold them
 * for a spoken number or letter string, and script grammar phrases queue script calls.
 * ControlTimer_Tick applies queued control commands and grammar changes under controlLock, and on
 * STOP it fires held events with the collected value, while KeyReleaseTimer_Tick sends delayed
 * key-ups and results are published through SimVarCache local variables.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Speech.Recognition;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace TormeLia.VoiceControl
{
    /// <summary>
    /// Wraps one SpeechRecognitionEngine that is rebuilt on RESET and released on CLOSE. State is
    /// touched from the engine's callbacks and from two timer callbacks. For that reason, start,
    /// stop and grammar changes are passed through the _control and _gramQueue queues and applied
    /// only inside ControlTimer_Tick.
    /// </summary>
    public class DefaultVoiceRecognizer : IVoiceRecognitionEngineWrapper
    {

        /// <summary>
        /// Replaced by SetUpRecognizer on each RESET and set to null on CLOSE; the grammar queue is
        /// skipped while it is null.
        /// </summary>
        private SpeechRecognitionEngine _recognizer;
        /// <summary>
        /// Runs ControlTimer_Tick every 55 ms; recreated on RESET.
        /// </summary>
        private Timer controlTimer;
        /// <summary>
        /// Runs KeyReleaseTimer_Tick every 100 ms to send delayed key-up events.
        /// </summary>
        private Timer keyReleaseTimer;
        /// <summary>
        /// These two grammars are loaded disabled and kept here. They are switched on when a phrase
        /// marked with "!" or "#" is heard and switched off again on STOP.
        /// </summary>
        private Grammar aaoNumGrammar;
        private Grammar aaoNatoGrammar;

        /// <summary>
        /// True between START and STOP; results from grammars other than push-to-talk are ignored
        /// while false.
        /// </summary>
        private bool listening = false;
        /// <summary>
        /// While true, every recognition result is dropped, push-to-talk included, and
        /// AaoVoiceRecOnVar shows 0.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// ControlTimer_Tick takes this with Monitor.TryEnter, so a tick that fires while the
        /// previous one still runs returns at once instead of waiting.
        /// </summary>
        private readonly object controlLock = new object();


        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Maps an upper-cased button phrase, or the GUID name of a file grammar, to the down and
        /// up events it fires.
        /// </summary>
        Dictionary<String, RecognitionEventHolder> activeEvents = new Dictionary<String, RecognitionEventHolder>();
        /// <summary>
        /// Holds events recognized with holdForNumbers or holdForNato; they wait here until STOP
        /// sends them with the collected value.
        /// </summary>
        List<RecognitionEventHolder> heldEvents = new List<RecognitionEventHolder>();
        /// <summary>
        /// Maps an upper-cased push-to-talk phrase to one of the event names AAO_VOICEREC_TOGGLE,
        /// AAO_VOICEREC_ON or AAO_VOICEREC_OFF.
        /// </summary>
        Dictionary<String, String> pttEvents = new Dictionary<String, String>();
        /// <summary>
        /// Grammars added at run time through _gramQueue, keyed by the name in the request. The
        /// same name is used as the Grammar name so that results can be matched back.
        /// </summary>
        Dictionary<String, Grammar> scriptGrammars = new Dictionary<String, Grammar>();
        /// <summary>
        /// Uses the same keys as scriptGrammars and holds the choice words, so ParseString can
        /// search dictated text for them. File-based entries hold an empty list and so never match
        /// there.
        /// </summary>
        Dictionary<String, List<string>> scriptGrammarsAsLists = new Dictionary<String, List<string>>();
        /// <summary>
        /// Grammars loaded from XML files named in hotkeys, keyed by a generated GUID that is also
        /// their activeEvents key.
        /// </summary>
        Dictionary<String, Grammar> fileGrammars = new Dictionary<String, Grammar>();
        /// <summary>
        /// Maps an upper-cased spoken word to its slot index as text: slots 0–9 are digits, 10 a
        /// decimal point, 11 "00", 12 "000" and 13 backspace.
        /// </summary>
        Dictionary<String, String> activeNumbers = new Dictionary<String, String>();
        /// <summary>
        /// Characters collected from the numeric grammar since the last STOP; for example "1", "2",
        /// "." and "5" give "12.5".
        /// </summary>
        String currentNumval = "";

        /// <summary>
        /// Maps an upper-cased spoken word to its slot index as text: slots 0–25 are A–Z, 26–35 the
        /// digits 0–9 and 36 backspace.
        /// </summary>
        Dictionary<String, String> activeLetters = new Dictionary<String, String>();
        /// <summary>
        /// Letters and digits collected from the NATO grammar since the last STOP.
        /// </summary>
        String currentNatoval = "";

        /// <summary>
        /// Key-up events waiting to be sent by KeyReleaseTimer_Tick. Every access locks the list,
        /// because the recognition callback adds entries and the timer removes them.
        /// </summary>
        List<VoiceEvent> keyUps = new List<VoiceEvent>();

        /// <summary>
        /// Phrase lists for the push-to-talk, button, numeric and NATO grammars. The constructor
        /// fills them, and SetUpRecognizer reads them, again on every RESET.
        /// </summary>
        List<String> pttGrammar = new List<String>();
        List<String> grammar = new List<String>();
        List<String> numericGrammar = new List<String>();
        List<String> natoGrammar = new List<String>();


        /// <summary>
        /// Builds the phrase tables from the hotkeys and the profile patterns, then creates the
        /// engine and starts both timers.
        /// </summary>
        public DefaultVoiceRecognizer(List<GlobalHotkey> hotkeys)
        {
            // Each hotkey gets the next event number, so the first hotkey is event 1 and the
            // second event 2. All of them share the voice-recognition device id and channel 1, and
            // these fields identify the VoiceEvents built below.
            int evNum = 1;
            grammar = new List<String>();
            foreach (GlobalHotkey hotkey in hotkeys)
            {
                hotkey.midiDeviceId = Definitions.VOICE_RECOGNITION_MIDI_DEV_ID;
                hotkey.midiChannel = 1;
                hotkey.midiEvent = evNum++;
                hotkey.midiEncoder = MidiEncoderType.CLICK;

                // A voice command can list several phrases separated by "|", all firing the same
                // hotkey; empty pieces, as in "a||b", are skipped.
                string[] items = hotkey.voiceCommand.Split('|');
                foreach (String item in items)
                {
                    if (item != null && item.Length > 0)
                    {
                        if (hotkey.downEvent != null)
                        {
                            // Phrases bound to the recognizer's own on, off or toggle events go
                            // only to the push-to-talk grammar and never become button phrases. A
                            // phrase already taken by an earlier hotkey is skipped, compared
                            // without regard to case.
                            if (hotkey.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_TOGGLE") || hotkey.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_ON") || hotkey.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_OFF"))
                            {
                                if (pttEvents.ContainsKey(item.ToUpper()))
                                    continue;

                                pttGrammar.Add(item);
                                pttEvents.Add(item.ToUpper(),hotkey.downEvent.SimulatorEventName);
                                continue;
                            }
                        }

                        // An item ending in ".xml" (any case) names a grammar file rather than a
                        // phrase. A relative name is resolved against profile.grammarsPath, and a
                        // file that does not exist is skipped without a message.
                        if (item.ToLower().EndsWith(".xml"))
                        {
                            String localFileName = item;
                            if (!Path.IsPathRooted(localFileName))
                            {
                                localFileName = Path.Combine(profile.grammarsPath, localFileName);
                            }
                            if (File.Exists(localFileName))
                            {
                                Grammar customGrammar;
                                // With no locale the file is loaded as a grammar directly. With a
                                // locale it is wrapped as a rule reference in a GrammarBuilder of
                                // that culture, matching the engine's culture.
                                if (profile.SpeechRecognizerLocale == null)
                                {
                                    customGrammar = new Grammar(localFileName);
                                    customGrammar.Name = Guid.NewGuid().ToString();
                                    this.fileGrammars.Add(customGrammar.Name, customGrammar);
                                }
                                else
                                {
                                    CultureInfo ci = new CultureInfo(profile.SpeechRecognizerLocale);
                                    GrammarBuilder gb = new GrammarBuilder() { Culture = ci };
                                    gb.AppendRuleReference(localFileName);
                                    customGrammar = new Grammar(gb);
                                    customGrammar.Name = Guid.NewGuid().ToString();
                                    this.fileGrammars.Add(customGrammar.Name, customGrammar);
                                }
                                RecognitionEventHolder recEv = new RecognitionEventHolder();
                                // Down events carry value 127 and up events 0, so a recognized
                                // phrase acts as a press and release of the same event.
                                recEv.downEv = new VoiceEvent(hotkey.midiDeviceId, hotkey.midiChannel, hotkey.midiEvent, 127);
                                recEv.upEv = new VoiceEvent(hotkey.midiDeviceId, hotkey.midiChannel, hotkey.midiEvent, 0);
                                recEv.virtualKey = hotkey.HasVirtualKey();
                                // A "!" in the item marks a command that waits for a spoken
                                // number, and "#" one that waits for spoken letters. Recognizing
                                // such a phrase enables the matching grammar instead of firing at
                                // once.
                                recEv.holdForNumbers = item.Contains("!");
                                recEv.holdForNato = item.Contains("#");
                                this.activeEvents.Add(customGrammar.Name, recEv);
                            }

                        }
                        else
                        {
                            // Marker characters are removed and the phrase is upper-cased so it
                            // matches the upper-cased recognition text: "  Gear Down! " becomes
                            // "GEAR DOWN". If two hotkeys give the same phrase, only the first
                            // keeps it.
                            string gram = item.Trim().Replace("!", "").Replace("#", "").ToUpper();
                            if (!grammar.Contains(gram))
                            {
                                try
                                {
                                    grammar.Add(gram);
                                    RecognitionEventHolder recEv = new RecognitionEventHolder();
                                    recEv.downEv = new VoiceEvent(hotkey.midiDeviceId, hotkey.midiChannel, hotkey.midiEvent, 127);
                                    recEv.upEv = new VoiceEvent(hotkey.midiDeviceId, hotkey.midiChannel, hotkey.midiEvent, 0);
                                    recEv.virtualKey = hotkey.HasVirtualKey();
                                    recEv.holdForNumbers = item.Contains("!");
                                    recEv.holdForNato = item.Contains("#");
                                    this.activeEvents.Add(gram, recEv);


                                }
                                catch { }
                            }
                        }
                    }
                }

            }
            // With no button phrases, the button grammar would be built from an empty choice list,
            // so a single fixed filler phrase is added.
            if (grammar.Count == 0)
                grammar.Add("sedderrwe");


            // The numeric pattern is a comma list of slots, each holding "|"-separated spoken
            // forms; "zero|oh,one,..." maps both "ZERO" and "OH" to "0". A pattern with fewer than
            // 14 slots leaves the numeric tables empty.
            String[] numTran = profile.NumericRecognitionPattern.Split(',');
            if (numTran.Length >= 14)
            {
                for (int i = 0; i < numTran.Length; i++)
                {
                    string[] parts = numTran[i].Split('|');
                    foreach (String part in parts)
                    {
                        numericGrammar.Add(part);
                        activeNumbers.Add(part.ToUpper(), i.ToString());
                    }
                }
            }

            // The NATO pattern has the same layout and needs at least 37 slots for 26 letters, 10
            // digits and backspace; "alpha,bravo,..." maps "ALPHA" to "0" and "BRAVO" to "1".
            String[] natoTran = profile.NatoRecognitionPattern.Split(',');
            if (natoTran.Length >= 37)
            {
                for (int i = 0; i < natoTran.Length; i++)
                {
                    string[] parts = natoTran[i].Split('|');
                    foreach (String part in parts)
                    {
                        natoGrammar.Add(part);
                        activeLetters.Add(part.ToUpper(), i.ToString());
                    }
                }
            }

            // Must run after all phrase lists are filled, because the grammars are built from
            // them.
            SetUpRecognizer();

            currentNumval = "";
            currentNatoval = "";

            var autoEvent1 = new AutoResetEvent(false);
            // The AutoResetEvent is passed only as the state argument; the callbacks do not use
            // it.
            controlTimer = new Timer(ControlTimer_Tick, autoEvent1, 55, 55);

            var autoEvent2 = new AutoResetEvent(false);
            keyReleaseTimer = new Timer(KeyReleaseTimer_Tick, autoEvent2, 100, 100);
        }

        /// <summary>
        /// Creates the engine and loads the push-to-talk, button, numeric, NATO and file grammars,
        /// resets the published local variables and hooks the engine events. Each grammar gets a
        /// fixed Name, which _recognizer_SpeechRecognized uses to decide how to handle a result.
        /// Called by the constructor, and again on RESET after the previous engine has been
        /// disposed.
        /// </summary>
        private void SetUpRecognizer()
        {
            // Without a configured locale the default recognizer is used. Otherwise every
            // GrammarBuilder is given the same culture as the engine.
            if (profile.SpeechRecognizerLocale == null)
            {
                _recognizer = new SpeechRecognitionEngine();
                _recognizer.RequestRecognizerUpdate();
                // The push-to-talk grammar is loaded only when some hotkey supplied such a phrase.
                if (pttGrammar.Count > 0)
                {
                    var pttGram = new Grammar(new GrammarBuilder(new Choices(pttGrammar.ToArray())));
                    pttGram.Name = "AAOPttGrammar";
                    _recognizer.LoadGrammar(pttGram);
                }

                var buttonGram = new Grammar(new GrammarBuilder(new Choices(grammar.ToArray())));
                buttonGram.Name = "AAOButtonGrammar";
                _recognizer.LoadGrammar(buttonGram);

                Choices numChoices = new Choices(numericGrammar.ToArray());
                aaoNumGrammar = new Grammar(new GrammarBuilder(numChoices));
                aaoNumGrammar.Name = "AAONumericGrammar";
                // The numeric and NATO grammars start disabled, so digits or letters are
                // recognized only after a held command enables them.
                aaoNumGrammar.Enabled = false;
                _recognizer.LoadGrammar(aaoNumGrammar);



                Choices alphaChoices = new Choices(natoGrammar.ToArray());
                aaoNatoGrammar = new Grammar(new GrammarBuilder(alphaChoices));
                aaoNatoGrammar.Name = "AAONatoGrammar";
                aaoNatoGrammar.Enabled = false;
                _recognizer.LoadGrammar(aaoNatoGrammar);
            }
            else
            {

                CultureInfo info = new CultureInfo(profile.SpeechRecognizerLocale);
                _recognizer = new SpeechRecognitionEngine(info);
                _recognizer.RequestRecognizerUpdate();
                if (pttGrammar.Count > 0)
                {
                    var pttGram = new Grammar(new GrammarBuilder(new Choices(pttGrammar.ToArray())) { Culture = info });
                    pttGram.Name = "AAOPttGrammar";
                    _recognizer.LoadGrammar(pttGram);
                }

                var buttonGram = new Grammar(new GrammarBuilder(new Choices(grammar.ToArray())) { Culture = info });
                buttonGram.Name = "AAOButtonGrammar";
                _recognizer.LoadGrammar(buttonGram);

                Choices numChoices = new Choices(numericGrammar.ToArray());
                var numGB = new GrammarBuilder(numChoices);
                numGB.Culture = info;
                aaoNumGrammar = new Grammar(numGB);
                aaoNumGrammar.Name = "AAONumericGrammar";
                aaoNumGrammar.Enabled = false;
                _recognizer.LoadGrammar(aaoNumGrammar);

                Choices alphaChoices = new Choices(natoGrammar.ToArray());
                var natoGb = new GrammarBuilder(alphaChoices);
                natoGb.Culture = info;
                aaoNatoGrammar = new Grammar(natoGb);
                aaoNatoGrammar.Name = "AAONatoGrammar";
                aaoNatoGrammar.Enabled = false;
                _recognizer.LoadGrammar(aaoNatoGrammar);
            }

            // A file grammar that fails to load is logged and skipped, leaving the others in
            // place.
            foreach (Grammar customGram in fileGrammars.Values)
            {
                try
                {
                    _recognizer.LoadGrammar(customGram);
                }
                catch (Exception ex)
                {
                    profile.logIt("Error when loading grammar: " + ex.Message);
                }
            }
            _recognizer.RequestRecognizerUpdate();

            // The published values start at audio level 1, off, number 0, empty NATO text, empty
            // phrase and confidence 0.
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar,1);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar,0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, 0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar,"");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecPhraseVar,"");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecConfidenceVar, 0);

            _recognizer.AudioLevelUpdated += _recognizer_AudioLevelUpdated;
            _recognizer.SpeechRecognized += _recognizer_SpeechRecognized;
            // Recognition does not begin here; the START command calls RecognizeAsync.
            _recognizer.SetInputToDefaultAudioDevice();

        }

        /// <summary>
        /// Publishes each audio level update as AaoVoiceRecLevelVar.
        /// </summary>
        private void _recognizer_AudioLevelUpdated(object sender, AudioLevelUpdatedEventArgs e)
        {
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecLevelVar, e.AudioLevel);
        }

        /// <summary>
        /// Switches the numeric grammar on for a held command; an exception is logged rather than
        /// thrown, so the recognition callback carries on.
        /// </summary>
        private void EnableNumericGrammar()
        {
            try
            {
                aaoNumGrammar.Enabled = true;
            }
            catch (Exception ex)
            {
                profile.logIt("Error when loading numerical grammar: " + ex.Message);
            }
        }

        /// <summary>
        /// Switches the numeric grammar off on STOP; errors are logged.
        /// </summary>
        private void DisableNumericGrammar()
        {
            try
            {
                aaoNumGrammar.Enabled = false;
            }
            catch (Exception ex)
            {
                profile.logIt("Error when unloading numerical grammar: " + ex.Message);
            }
        }

        /// <summary>
        /// Switches the NATO grammar on for a held command; an exception is logged rather than
        /// thrown.
        /// </summary>
        private void EnableNatoGrammar()
        {
            try
            {
                aaoNatoGrammar.Enabled = true;
            }
            catch (Exception ex)
            {
                profile.logIt("Error when loading NATO grammar: " + ex.Message);
            }
        }

        /// <summary>
        /// Switches the NATO grammar off on STOP; errors are logged.
        /// </summary>
        private void DisableNatoGrammar()
        {
            try
            {
                aaoNatoGrammar.Enabled = false;
            }
            catch (Exception ex)
            {
                profile.logIt("Error when unloading NATO grammar: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs every 55 ms on a timer thread. It first drains _control and applies each command in
        /// order. Then, if an engine still exists, it drains _gramQueue and loads, replaces or
        /// unloads script grammars. Any exception is logged, and the lock is released in finally.
        /// </summary>
        public void ControlTimer_Tick(Object sender)
        {
            if (!Monitor.TryEnter(controlLock))
                return;
            try
            {

                VoiceRecCmd recCmd;
                while (_control.TryDequeue(out recCmd))
                {
                    switch (recCmd)
                    {
                        // PAUSE leaves listening as it is but makes the callback drop all results.
                        // UNPAUSE shows the recognizer as on again only if it was listening.
                        case VoiceRecCmd.PAUSE:
                            paused = true;
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 0);
                            break;
                        case VoiceRecCmd.UNPAUSE:
                            paused = false;
                            if (listening)
                            {
                                SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 1);
                            }
                            break;
                        // START clears the published number, NATO text, phrase and confidence,
                        // then starts continuous recognition.
                        case VoiceRecCmd.START:
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 1);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, 0);
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar,"");
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecPhraseVar,"");
                            SimVarCache.AddOrUpdateLvar(AaoVoiceRecConfidenceVar, 0);

                            _recognizer.RecognizeAsync(RecognizeMode.Multiple);
                            listening = true;
                            paused = false;
                            break;
                        // STOP cancels recognition. If commands are held, it sends each one with
                        // the collected value and then clears the buffers.
                        case VoiceRecCmd.STOP:
                            _recognizer.RecognizeAsyncCancel();
                            listening = false;
                            if (heldEvents.Count > 0)
                            {
                                bool overrideValue = false;
                                double val = 0;
                                // The collected digits are parsed with the invariant culture, so
                                // "12.5" gives 12.5 and sets overrideValue. An empty buffer, or
                                // one that fails to parse such as ".", leaves val at 0 and
                                // overrideValue false, so held events are sent without a value.
                                if (currentNumval.Length > 0)
                                {
                                    try
                                    {
                                        val = double.Parse(currentNumval, CultureInfo.InvariantCulture);
                                        SimVarCache.LocalVariables[AaoVoiceRecNumVar].dVal = val;
                                        overrideValue = true;
                                    }
                                    catch { }
                                }
                                if (currentNatoval.Length > 0)
                                {
                                    try
                                    {
                                        SimVarCache.LocalVariables[AaoVoiceRecNatoVar].strVal = currentNatoval;
                                    }
                                    catch { }
                                }
                                // Every held event is sent as a down carrying the value, followed
                                // by its up. The clones leave the stored events unchanged for
                                // later use.
                                foreach (RecognitionEventHolder recEv in heldEvents)
                                {
                                    VoiceEvent vnDown = recEv.downEv.Clone();
                                    vnDown.overrideValue = overrideValue;
                                    vnDown.valueToSet = val;
                                    MainWindow.Instance.EnqueueMIDIEvent(vnDown);
                                    MainWindow.Instance.EnqueueMIDIEvent(recEv.upEv.Clone());
                                }
                                heldEvents.Clear();
                                currentNumval = "";
                                currentNatoval = "";
                            }
                            // Both grammars are switched off after the held events are sent, so
                            // the next session begins with only push-to-talk, button, file and
                            // script grammars active.
                            DisableNumericGrammar();
                            DisableNatoGrammar();
                            SimVarCache.LocalVariables[AaoVoiceRecOnVar].dVal = 0;
                            break;
                        // PARSE_DICTATION runs ParseString on whatever text is currently in
                        // AaoVoiceRecPhraseVar.
                        case VoiceRecCmd.PARSE_DICTATION:
                            LVarValue dict;
                            if (SimVarCache.LocalVariables.TryGetValue(AaoVoiceRecPhraseVar,out dict))
                            {
                                ParseString(dict.strVal);
                            }
                            break;
                        // RESET stops both timers, drops queued commands and grammar requests,
                        // forgets the script grammars and builds a fresh engine from the stored
                        // phrase lists. It then starts new timers and clears paused.
                        case VoiceRecCmd.RESET:
                            {
                                controlTimer.Dispose();
                                keyReleaseTimer.Dispose();
                                // Commands queued behind RESET are discarded rather than applied
                                // to the new engine.
                                while(_control.TryDequeue(out recCmd))
                                { }
                                GrammarHolder ghCmd;
                                while(_gramQueue.TryDequeue(out ghCmd))
                                { }
                                this.scriptGrammars.Clear();
                                this.scriptGrammarsAsLists.Clear();

                                _recognizer.RecognizeAsyncCancel();
                                _recognizer.RecognizeAsyncStop();
                                _recognizer.SpeechRecognized -= _recognizer_SpeechRecognized;
                                _recognizer.AudioLevelUpdated -= _recognizer_AudioLevelUpdated;
                                _recognizer.Dispose();
                                SetUpRecognizer();
                                var autoEvent1 = new AutoResetEvent(false);
                                this.controlTimer = new Timer(ControlTimer_Tick, autoEvent1, 55, 55);

                                var autoEvent2 = new AutoResetEvent(false);
                                this.keyReleaseTimer = new Timer(KeyReleaseTimer_Tick, autoEvent2, 100, 100);
                                this.paused = false;
                            }
                            break;
                        // CLOSE empties activeEvents, releases the engine and stops both timers;
                        // errors during shutdown are ignored. Because _recognizer is null
                        // afterwards, grammar requests are no longer processed.
                        case VoiceRecCmd.CLOSE:
                            try
                            {
                                activeEvents.Clear();
                                if (_recognizer != null)
                                {
                                    _recognizer.RecognizeAsyncCancel();
                                    _recognizer.RecognizeAsyncStop();
                                    _recognizer.SpeechRecognized -= _recognizer_SpeechRecognized;
                                    _recognizer.AudioLevelUpdated -= _recognizer_AudioLevelUpdated;
                                    _recognizer.Dispose();
                                    _recognizer = null;
                                }
                                controlTimer.Dispose();
                                keyReleaseTimer.Dispose();
                            }
                            catch { }
                            break;
                    }
                }

                if (_recognizer != null)
                {
                    GrammarHolder gramCmd;
                    while ((_gramQueue.TryDequeue(out gramCmd)))
                    {
                        try
                        {
                            // A request with neither choices nor a file name removes the named
                            // script grammar. If the name is unknown, the request falls through to
                            // the branch below and does nothing.
                            if (gramCmd.choices == null && gramCmd.fileName == null && scriptGrammars.ContainsKey(gramCmd.gramNam))
                            {
                                try
                                {
                                    _recognizer.RequestRecognizerUpdate();
                                    _recognizer.UnloadGrammar(scriptGrammars[gramCmd.gramNam]);
                                }
                                catch (Exception ex)
                                {
                                    profile.logIt("Error unloading grammar " + ex.Message);
                                }
                                scriptGrammars.Remove(gramCmd.gramNam);
                                scriptGrammarsAsLists.Remove(gramCmd.gramNam);
                            }
                            else
                            {
                                // A request whose name is already loaded replaces it: the old
                                // grammar is unloaded (failures are logged) and removed from both
                                // tables before the new one is added.
                                if (scriptGrammars.ContainsKey(gramCmd.gramNam))
                                {
                                    try
                                    {
                                        _recognizer.RequestRecognizerUpdate();
                                        _recognizer.UnloadGrammar(scriptGrammars[gramCmd.gramNam]);
                                    }
                                    catch (Exception ex)
                                    {
                                        profile.logIt("Error unloading grammar " + ex.Message);
                                    }
                                    scriptGrammars.Remove(gramCmd.gramNam);
                                    scriptGrammarsAsLists.Remove(gramCmd.gramNam);
                                }

                                // A choice list becomes a one-of grammar named after the request,
                                // and the list itself is kept for ParseString.
                                if (gramCmd.choices != null)
                                {
                                    if (profile.SpeechRecognizerLocale == null)
                                    {
                                        var gram = new Grammar(new GrammarBuilder(new Choices(gramCmd.choices.ToArray())));
                                        gram.Name = gramCmd.gramNam;
                                        scriptGrammars.Add(gramCmd.gramNam, gram);
                                        scriptGrammarsAsLists.Add(gramCmd.gramNam, gramCmd.choices);
                                        _recognizer.RequestRecognizerUpdate();
                                        _recognizer.LoadGrammar(gram);
                                    }
                                    else
                                    {
                                        CultureInfo info = new CultureInfo(profile.SpeechRecognizerLocale);
                                        var gram = new Grammar(new GrammarBuilder(new Choices(gramCmd.choices.ToArray())) { Culture = info });
                                        gram.Name = gramCmd.gramNam;
                                        scriptGrammars.Add(gramCmd.gramNam, gram);
                                        scriptGrammarsAsLists.Add(gramCmd.gramNam, gramCmd.choices);
                                        _recognizer.RequestRecognizerUpdate();
                                        _recognizer.LoadGrammar(gram);
                                    }
                                }
                                else if (gramCmd.fileName != null)
                                {
                                    // File requests follow the constructor's path rules: a
                                    // relative name resolves under profile.grammarsPath and a
                                    // missing file is ignored. In that case the name stays
                                    // unregistered, even if an older grammar of that name was
                                    // removed above.
                                    String localFileName = gramCmd.fileName;
                                    if (!Path.IsPathRooted(localFileName))
                                    {
                                        localFileName = Path.Combine(profile.grammarsPath, localFileName);
                                    }
                                    if (File.Exists(localFileName))
                                    {
                                        if (profile.SpeechRecognizerLocale == null)
                                        {
                                            Grammar customGram = new Grammar(localFileName);
                                            customGram.Name = gramCmd.gramNam;
                                            scriptGrammars.Add(gramCmd.gramNam, customGram);
                                            scriptGrammarsAsLists.Add(gramCmd.gramNam, new List<string>());
                                            _recognizer.RequestRecognizerUpdate();
                                            _recognizer.LoadGrammar(customGram);
                                        } else
                                        {
                                            CultureInfo info = new CultureInfo(profile.SpeechRecognizerLocale);
                                            GrammarBuilder gb = new GrammarBuilder() { Culture = info };
                                            gb.AppendRuleReference(localFileName);
                                            Grammar customGram = new Grammar(gb);
                                            customGram.Name = gramCmd.gramNam;
                                            scriptGrammars.Add(gramCmd.gramNam, customGram);
                                            scriptGrammarsAsLists.Add(gramCmd.gramNam, new List<string>());
                                            _recognizer.RequestRecognizerUpdate();
                                            _recognizer.LoadGrammar(customGram);
                                        }
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // An error in one request is logged, and the loop moves on to the next
                            // request.
                            profile.logIt("Error when processing grammar " + gramCmd.gramNam + " " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Error in voice recognizer " + ex.Message);
            }
            finally
            {
                Monitor.Exit(controlLock);
            }
        }

        /// <summary>
        /// Handles each result from the engine, dispatching on the name of the grammar that
        /// matched. Push-to-talk results only queue START or STOP. Other grammars are used only
        /// while listening and only above the global confidence threshold. Held commands, digits
        /// and letters build up state that STOP later turns into events.
        /// </summary>
        private void _recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (paused)
                return;
            try
            {
                String grammarNam = e.Result.Grammar.Name;
                if (grammarNam.Equals("AAOPttGrammar"))
                {
                    string evName;
                    // Toggle queues STOP when listening and START otherwise. ON and OFF queue a
                    // command only when it would change the state. The state itself changes later,
                    // in ControlTimer_Tick.
                    if (pttEvents.TryGetValue(e.Result.Text.ToUpper(),out evName ))
                    {
                        if (evName.Equals("AAO_VOICEREC_TOGGLE"))
                        {
                            if (listening)
                            {
                                _control.Enqueue(VoiceRecCmd.STOP);
                            }
                            else
                            {
                                _control.Enqueue(VoiceRecCmd.START);
                            }
                        }
                        else if (evName.Equals("AAO_VOICEREC_ON"))
                        {
                            if (!listening)
                            {
                                _control.Enqueue(VoiceRecCmd.START);
                            }
                        }
                        else if (evName.Equals("AAO_VOICEREC_OFF"))
                        {
                            if (listening)
                            {
                                _control.Enqueue(VoiceRecCmd.STOP);
                            }
                        }
                    }
                }
                else if (listening)
                {
                    // Thresholds are stored as percentages in the profile: a setting of 70 rejects
                    // any result with confidence below 0.70. The accepted confidence is published
                    // back as a percentage.
                    if (e.Result.Confidence < profile.SpeechRecognizerGlobalConfidence / 100.0)
                        return;
                    
                    SimVarCache.LocalVariables[AaoVoiceRecConfidenceVar].dVal = e.Result.Confidence * 100.0;
                    if (grammarNam.Equals("AAOButtonGrammar"))
                    {
                        RecognitionEventHolder evHolder;
                        if (activeEvents.TryGetValue(e.Result.Text.ToUpper(), out evHolder))
                        {
                            // The phrase variable is overwritten with the recognized phrase plus a
                            // trailing space, so digits or letters heard next are appended after
                            // it.
                            SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = e.Result.Text.ToUpper() + " ";
                            // Checks run in this order. Virtual-key commands send their down now
                            // and their up later via keyUps. Held commands switch on the numeric
                            // or NATO grammar and wait for STOP. All others send down and up at
                            // once.
                            if (evHolder.virtualKey)
                            {
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                                lock (keyUps) { keyUps.Add(evHolder.upEv.Clone()); }
                            }
                            else if (evHolder.holdForNumbers)
                            {
                                EnableNumericGrammar();
                                heldEvents.Add(evHolder);
                            }
                            else if (evHolder.holdForNato)
                            {
                                EnableNatoGrammar();
                                heldEvents.Add(evHolder);
                            }
                            else
                            {
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.upEv.Clone());
                            }
                        }
                    }
                    else if (grammarNam.Equals("AAONumericGrammar"))
                    {
                        // Numeric results must also pass their own threshold after the global one.
                        if (e.Result.Confidence < profile.SpeechRecognizerNumericConfidence / 100.0)
                            return;
                        
                        string numVal;
                        if (activeNumbers.TryGetValue(e.Result.Text.ToUpper(),out numVal))
                        {
                            var charVal = "";
                            // Slot index to text: 7 gives "7", 10 gives ".", 11 gives "00" and 12
                            // gives "000". Slot 13 deletes the last character of both the buffer
                            // and the phrase variable and appends nothing. Saying "one", "two",
                            // "point", "five" collects "12.5".
                            var intVal = int.Parse(numVal);
                            if (intVal <= 9)
                            {
                                charVal = numVal;
                            }
                            else if (intVal == 10)
                            {
                                charVal = ".";
                            }
                            else if (intVal == 11)
                            {
                                charVal = "00";
                            }
                            else if (intVal == 12)
                            {
                                charVal = "000";
                            }
                            else if (intVal == 13)
                            {
                                charVal = "";
                                //backspace
                                if (currentNumval.Length > 0)
                                {
                                    currentNumval = currentNumval.Substring(0, currentNumval.Length - 1);
                                }
                                if (SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length > 0)
                                {
                                    SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length - 1);
                                }

                            }
                            currentNumval += charVal;
                            SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal += charVal;
                        }
                    }
                    else if (grammarNam.Equals("AAONatoGrammar"))
                    {
                        // NATO results must also pass their own threshold after the global one.
                        if (e.Result.Confidence < profile.SpeechRecognizerNatoConfidence / 100.0)
                            return;
                        
                        string natoVal;
                        if (activeLetters.TryGetValue(e.Result.Text.ToUpper(),out natoVal))
                        {
                            var charVal = "";
                            var intVal = int.Parse(natoVal);
                            // Slot 36 deletes the last character. Slots 26–35 map to "0"–"9" by
                            // offset from the code of '0', so slot 27 gives '1'. Slots 0–25 map to
                            // "A"–"Z" from the code of 'A', so slot 2 gives 'C'.
                            if (intVal == 36)
                            {
                                charVal = "";
                                //backspace
                                if (currentNatoval.Length > 0)
                                {
                                    currentNatoval = currentNatoval.Substring(0, currentNatoval.Length - 1);
                                }
                                if (SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length > 0)
                                {
                                    SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal.Length - 1);
                                }

                            }
                            else if (intVal >= 26)
                            {
                                charVal = ((char)(48 + (intVal - 26))).ToString();
                            }
                            else
                            {
                                charVal = ((char)(65 + intVal)).ToString();
                            }
                            currentNatoval += charVal;
                            SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal += charVal;
                        }
                    }
                    else if (scriptGrammars.ContainsKey(grammarNam))
                    {
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = e.Result.Text.ToUpper() + " ";
                        ScriptCall runMeta = new ScriptCall(e.Result.Text);
                        runMeta.scriptId = "AAO_CL_" + grammarNam;
                        runMeta.direct = false;
                        TormeLia.Scripting.ScriptHandler.Instance._scriptFiFo.Enqueue(runMeta);
                    }
                    else if (fileGrammars.ContainsKey(grammarNam))
                    {
                        // File grammar results pass one more threshold. They are then looked up by
                        // grammar name rather than by text, because a whole file grammar stands
                        // for one hotkey.
                        if (e.Result.Confidence < profile.SpeechRecognizerGrammarConfidence / 100.0)
                            return;
                        
                        SimVarCache.LocalVariables[AaoVoiceRecPhraseVar].strVal = e.Result.Text.ToUpper() + " ";
                        RecognitionEventHolder evHolder;
                        if (activeEvents.TryGetValue(grammarNam, out evHolder))
                        {
                            if (evHolder.virtualKey)
                            {
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                                lock (keyUps) { keyUps.Add(evHolder.upEv.Clone()); }
                            }
                            else if (evHolder.holdForNumbers)
                            {
                                EnableNumericGrammar();
                                heldEvents.Add(evHolder);
                            }
                            else if (evHolder.holdForNato)
                            {
                                EnableNatoGrammar();
                                heldEvents.Add(evHolder);
                            }
                            else
                            {
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                                MainWindow.Instance.EnqueueMIDIEvent(evHolder.upEv.Clone());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error inside the handler is logged with its stack trace, and the result is
                // dropped.
                profile.logIt("DefaultVoiceRecognizer Exception " + ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Finds commands, a number, letters and script words inside one dictated string and fires
        /// them. Each match is cut from a working copy, so later steps see only the rest, and the
        /// method returns as soon as nothing is left. If several held commands are found, only the
        /// last one seen receives the number or letters.
        /// </summary>
        private void ParseString(String strVal)
        {
            RecognitionEventHolder recEv = null;
            // Upper-casing makes the text match the upper-cased keys in activeEvents and
            // activeLetters.
            String stringCopy = strVal.ToUpper();
            bool holdForNumbers = false;
            bool holdForNato = false;
            foreach (String key in activeEvents.Keys)
            {
                // This is plain substring matching: a key found anywhere, even inside a longer
                // word, fires and is removed from the copy.
                if (stringCopy.Contains(key))
                {
                    stringCopy = stringCopy.Replace(key,"");
                    RecognitionEventHolder evHolder = activeEvents[key];
                    if (evHolder.virtualKey)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                        lock (keyUps) { keyUps.Add(evHolder.upEv.Clone()); }
                    }
                    else if (evHolder.holdForNumbers)
                    {
                        holdForNumbers = true;
                        recEv = evHolder;
                    }
                    else if (evHolder.holdForNato)
                    {
                        holdForNato = true;
                        recEv = evHolder;
                    }
                    else
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(evHolder.downEv.Clone());
                        MainWindow.Instance.EnqueueMIDIEvent(evHolder.upEv.Clone());
                    }
                }
                if (stringCopy.Length == 0)
                    return;

            }
            if (holdForNumbers)
            {
                try
                {
                    // The number is read with the recognizer's locale if one is set, otherwise
                    // with the invariant culture. With the invariant culture, " 1,234.5" loses the
                    // "," group separator, keeps "." as the decimal point, and the pattern then
                    // picks "1234.5".
                    CultureInfo ci = null;
                    if (profile.SpeechRecognizerLocale != null)
                    {
                        ci = new CultureInfo(profile.SpeechRecognizerLocale);
                    }
                    else
                    {
                        ci = CultureInfo.InvariantCulture;
                    }
                    stringCopy = stringCopy.Replace(ci.NumberFormat.NumberGroupSeparator, "");
                    stringCopy = stringCopy.Replace(ci.NumberFormat.NumberDecimalSeparator, ".");

                    // The pattern takes the first number in the text, with optional sign and
                    // decimal part; only that one is used.
                    var number = Regex.Match(stringCopy, @"([-+]?[0-9]*\.?[0-9]+)");
                    if (number.Success)
                    {
                        double val = 0.0;
                        try
                        {
                            val = Convert.ToDouble(number.Groups[1].Value, CultureInfo.InvariantCulture);
                        }
                        catch { }
                        // The number is published as AaoVoiceRecNumVar and sent as the value of
                        // the held command's down event, followed by its up event.
                        SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, val);
                        VoiceEvent vnDown = recEv.downEv.Clone();
                        vnDown.overrideValue = true;
                        vnDown.valueToSet = val;
                        MainWindow.Instance.EnqueueMIDIEvent(vnDown);
                        MainWindow.Instance.EnqueueMIDIEvent(recEv.upEv.Clone());
                        // Removes every occurrence of the matched text, so it is not read again as
                        // letters or script words.
                        stringCopy = stringCopy.Replace(number.Groups[1].Value, "");
                    }
                }
                catch { }
            }
            if (stringCopy.Length == 0)
                return;

            if (holdForNato)
            {
                // Splits on single spaces only. Each word found in the letter table appends its
                // letter or digit, so slots 0 and 1 give "AB". Matched words are dropped and
                // the rest is joined again.
                String[] parts = stringCopy.Split(' ');
                String frag = "";
                for(int i = 0;i < parts.Length;i++)
                {
                    String word = parts[i];
                    string natoCode;
                    if (activeLetters.TryGetValue(word,out natoCode))
                    {
                        int intVal = int.Parse(natoCode);
                        if (intVal == 36)
                        {
                            if (frag.Length > 0)
                                frag = frag.Substring(0, frag.Length - 1);
                        }
                        else if (intVal >= 26)
                        {
                            frag += ((char)(48 + (intVal - 26))).ToString();
                        }
                        else
                        {
                            frag += ((char)(65 + intVal)).ToString();
                        }
                        parts[i] = "";
                    }
                }
                // The held command fires even when no letter word was found, in that case with an
                // empty NATO value.
                SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar,frag);
                MainWindow.Instance.EnqueueMIDIEvent(recEv.downEv.Clone());
                MainWindow.Instance.EnqueueMIDIEvent(recEv.upEv.Clone());
                stringCopy = "";
                for (int i = 0; i < parts.Length; i++)
                {
                    String word = parts[i];
                    if (word != string.Empty)
                    {
                        stringCopy += word + " ";
                    }
                }
                stringCopy = stringCopy.Trim();
            }

            if (stringCopy.Length == 0)
                return;
            // Each choice word of every script grammar that appears in the remaining text queues a
            // call to that grammar's script. The word is then removed, so it is used only once.
            foreach (String key in scriptGrammarsAsLists.Keys)
            {
                foreach (String word in scriptGrammarsAsLists[key])
                {
                    if (stringCopy.Contains(word.ToUpper()))
                    {
                        ScriptCall runMeta = new ScriptCall(word);
                        runMeta.scriptId = "AAO_CL_" + key;
                        runMeta.direct = false;
                        TormeLia.Scripting.ScriptHandler.Instance._scriptFiFo.Enqueue(runMeta);
                        stringCopy = stringCopy.Replace(word.ToUpper(), "");
                    }
                }
            }
        }

        /// <summary>
        /// Sends at most one delayed key-up per 100 ms tick, once its timestamp is more than
        /// 1,000,000 ticks (100 ms) old. Later entries wait for later ticks, even when they are
        /// already due.
        /// </summary>
        public void KeyReleaseTimer_Tick(Object sender)
        {
            var testVal = DateTime.Now.Ticks-1000000L;
            lock (keyUps)
            {
                if (keyUps.Count > 0)
                {
                    // Only the first entry is checked, so releases go out in the order they were
                    // added.
                    if (keyUps[0].timestamp < testVal)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(keyUps[0]);
                        keyUps.RemoveAt(0);
                    }
                }
            }
        }

    }
}
