/*
 * Bridges hotkey voice commands to a speech recognizer that runs in a macro script, talking to it
 * only through simulator local variables. The constructor turns each hotkey's phrases into
 * push-to-talk, button, numeric and phonetic-alphabet word lists and MIDI-style events.
 * SetUpRecognizer then publishes those lists as one grammar string. A 55 ms control timer drains
 * the inherited command and grammar queues, then calls ProcessResults, which reads the
 * recognizer's result variable and fires, holds or forwards events. Held events are released on
 * STOP with the spoken number or letters, and a 100 ms timer sends delayed key-ups for virtual-key
 * hotkeys.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using TormeLia.Scripting;
using System.IO.Compression;

namespace TormeLia.VoiceControl
{
    /// <summary>
    /// Inherits the shared variable names and the _control and _gramQueue queues from
    /// IVoiceRecognitionEngineWrapper; other code drives this recognizer only by enqueueing into
    /// those queues.
    /// </summary>
    public class CortanaVoiceRecognizer : IVoiceRecognitionEngineWrapper
    {
        /// <summary>
        /// Names of local variables shared with the macro script: locale to load, grammar to add,
        /// grammar to remove, listening flag, reset request and the recognition result.
        /// </summary>
        public static string localeVar = "(L:CortanaLocale, String)";
        public static string addGrammarVar = "(L:CortanaAddGrammar, String)";
        public static string removeGrammarVar = "(L:CortanaRemoveGrammar, String)";
        public static string voiceRecVar = "(L:CortanaVoiceRecOn)";
        public static string resetVar = "(L:CortanaReset)";
        public static string resultVar = "(L:CortanaVoiceRecPhrase, String)";
        /// <summary>
        /// Both are System.Threading timers whose callbacks run on thread-pool threads;
        /// keyReleaseTimer only touches keyUps, everything else is handled from controlTimer.
        /// </summary>
        Timer controlTimer;
        Timer keyReleaseTimer;
        // Voice state
        private bool listening;
        /// <summary>
        /// paused mutes result handling without changing listening, so UNPAUSE can tell whether a
        /// session was running.
        /// </summary>
        private bool paused;

        /// <summary>
        /// Delayed key-up events for virtual-key hotkeys, added from the control timer and removed
        /// by KeyReleaseTimer_Tick on another thread, hence the lock around every access.
        /// </summary>
        List<VoiceEvent> keyUps = new List<VoiceEvent>();

        Definitions profile = Definitions.Instance;
        //These should really be one data structure.
        Dictionary<string, RecognitionEventHolder> activeEvents = new Dictionary<string, RecognitionEventHolder>();
        /// <summary>
        /// Button events whose firing waits for a number or phonetic string; flushed and cleared by
        /// STOP.
        /// </summary>
        List<RecognitionEventHolder> heldEvents = new List<RecognitionEventHolder>();

        /// <summary>
        /// Uppercased push-to-talk phrase mapped to the simulator event name that toggles, starts
        /// or stops listening.
        /// </summary>
        Dictionary<string, string> pttEvents = new Dictionary<string, string>();
        List<string> pttGrammar = new List<string>();

        /// <summary>
        /// Grammars added at run time through _gramQueue, keyed by grammar name; grammars loaded
        /// from a file are stored with an empty phrase list.
        /// </summary>
        private Dictionary<string, List<string>> scriptGrammars =  new Dictionary<string, List<string>>();
        /// <summary>
        /// Button keys (uppercased, with ! and # removed) plus full paths of grammar XML files, in
        /// hotkey order; both go into the button grammar string.
        /// </summary>
        List<string> grammar = new List<string>();

        /// <summary>
        /// Spoken number words; each word maps to the index of its field in
        /// NumericRecognitionPattern, stored as a string.
        /// </summary>
        List<string> numericGrammar = new List<string>();
        Dictionary<string, string> activeNumbers = new Dictionary<string, string>();
        /// <summary>
        /// Number text built from numeric words since the last button phrase, such as "12.5";
        /// parsed on STOP.
        /// </summary>
        string currentNumval = "";

        /// <summary>
        /// Phonetic-alphabet words, mapped like the numeric ones but from NatoRecognitionPattern.
        /// </summary>
        List<string> natoGrammar = new List<string>();
        Dictionary<string, string> activeLetters = new Dictionary<string, string>();
        /// <summary>
        /// Letters and digits built from phonetic words since the last button phrase; published on
        /// STOP.
        /// </summary>
        string currentNatoval = "";

        /// <summary>
        /// Gives each hotkey a virtual MIDI address on the voice recognition device and registers
        /// its phrases, then loads the number and phonetic word lists, starts both timers and
        /// publishes the grammar.
        /// </summary>
        public CortanaVoiceRecognizer(List<GlobalHotkey> hotkeys)
        {
            int eventId = 1;
            grammar = new List<string>();

            foreach (GlobalHotkey gh in hotkeys)
            {
                gh.midiDeviceId = Definitions.VOICE_RECOGNITION_MIDI_DEV_ID;
                gh.midiChannel = 1;
                gh.midiEvent = eventId++; //Don't use 0, as you can't send midi event 0.
                gh.midiEncoder = MidiEncoderType.CLICK;
                //Split on | in case there are multiple command phrases
                foreach (string phrase in gh.voiceCommand.Split('|'))
                {
                    // Empty pieces come from leading, trailing or doubled separators; for example
                    // "GEAR UP||" yields two empty entries, which are skipped.
                    if (phrase == null || phrase.Length <= 0)
                        continue;

                    // Hotkeys bound to one of the three voice-recognition control events become
                    // push-to-talk phrases instead of button phrases, so speaking them switches
                    // listening itself.
                    if ((gh.downEvent != null) && ((gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_TOGGLE")) || (gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_ON")) || (gh.downEvent.SimulatorEventName.Equals("AAO_VOICEREC_OFF"))))
                    {
                        // The duplicate check is on the uppercased phrase, so the first hotkey to
                        // claim a phrase keeps it in any letter case.
                        if (pttEvents.ContainsKey(phrase.ToUpper()))
                            continue;
                        pttGrammar.Add(phrase);
                        pttEvents.Add(phrase.ToUpper(), gh.downEvent.SimulatorEventName);
                    } 
                    else if (phrase.ToLower().EndsWith(".xml"))
                    {
                        // Phrases ending in .xml name grammar files; relative names resolve
                        // against grammarsPath and a file that does not exist is silently left
                        // out.
                        string grammarFile = phrase;
                        if (!Path.IsPathRooted(grammarFile)) {
                            // assume grammar file is in the GrammarPath folder
                            grammarFile = Path.Combine(profile.grammarsPath, grammarFile);
                        }
                        if (File.Exists(grammarFile)) {
                            grammar.Add(grammarFile);
                        }
                    } 
                    else
                    {
                        // Example: " Set Heading! " becomes key "SET HEADING" with holdForNumbers
                        // true. A "#" likewise sets holdForNato. A phrase with both marks sets
                        // both flags, but holdForNumbers is checked first when the event fires.
                        string key = phrase.Trim().Replace("!", "").Replace("#", "").ToUpper();
                        //try to avoid duplication because this will blow up the recognizer engine
                        if (!grammar.Contains(key))
                        {
                            try
                            {
                                grammar.Add(key);
                                RecognitionEventHolder value = new RecognitionEventHolder();
                                // Down carries value 127 and up value 0 on the same event number,
                                // so sending both makes one click.
                                value.downEv = new VoiceEvent(gh.midiDeviceId, gh.midiChannel, gh.midiEvent, 127);
                                value.upEv = new VoiceEvent(gh.midiDeviceId, gh.midiChannel, gh.midiEvent, 0);
                                // A virtual-key hotkey gets its up event delayed through keyUps
                                // instead of sent right after the down event.
                                value.virtualKey = gh.HasVirtualKey();
                                value.holdForNumbers = phrase.Contains("!");
                                value.holdForNato = phrase.Contains("#");
                                activeEvents.Add(key, value);
                            }
                            catch { }
                        }
                    }
                }
            }

            // Each comma-separated field is one value and may list several spoken words split by
            // '|'; the field's index becomes the word's value. At least 14 fields are required
            // because ProcessResults gives indices 10 to 13 special meanings; with fewer, the
            // numeric grammar stays empty. The same word in two fields, in any letter case, makes
            // Dictionary.Add throw out of the constructor.
            string[] numerics = profile.NumericRecognitionPattern.Split(',');
            if (numerics.Length >= 14)
            {
                for (int i = 0; i < numerics.Length; i++)
                {
                    foreach (string numstr in numerics[i].Split('|'))
                    {
                        numericGrammar.Add(numstr);
                        activeNumbers.Add(numstr.ToUpper(), i.ToString());
                    }
                }
            }
            // Same layout for phonetic words: indices 0 to 25 become A to Z, 26 to 35 become
            // digits 0 to 9 and 36 is backspace, so 37 fields are required.
            string[] nato = profile.NatoRecognitionPattern.Split(',');
            if (nato.Length >= 37)
            {
                for (int i = 0; i < nato.Length; i++)
                {
                    foreach (string letter in nato[i].Split('|'))
                    {
                        natoGrammar.Add(letter);
                        activeLetters.Add(letter.ToUpper(), i.ToString());
                    }
                }
            }
            currentNumval = "";
            currentNatoval = "";


            AutoResetEvent waiter = new AutoResetEvent(false);
            // The control loop runs every 55 ms and key-ups are checked every 100 ms; each timer
            // first fires after one period.
            controlTimer = new Timer(new TimerCallback(ControlTimer_Tick), waiter, 55, 55);

            AutoResetEvent waiter2 = new AutoResetEvent(false);
            keyReleaseTimer = new Timer(new TimerCallback(KeyReleaseTimer_Tick), waiter2, 100, 100);

            SetUpRecognizer();
        }

        /// <summary>
        /// Publishes the locale and one combined grammar string, then resets every shared output
        /// variable. START runs this again, so the recognizer is reloaded for each session.
        /// </summary>
        void SetUpRecognizer()
        {
            // tell the macro script the locale / language of the recognizer we're goign to use
            if (profile.SpeechRecognizerLocale != null) {
                SimVarCache.AddOrUpdateLvar(localeVar, profile.SpeechRecognizerLocale);
            }
            // Each non-empty list becomes name|item|item|~. Example: PTT phrase "Listen" and
            // button keys "GEAR UP" and "FLAPS UP" give
            // "AAOPttGrammar|Listen|~AAOButtonGrammar|GEAR UP|FLAPS UP|~". PTT phrases keep their
            // original case; button keys are uppercased.
            var grammarString = "";
            if (pttGrammar.Count > 0)
            {
                grammarString += "AAOPttGrammar" + "|";
                foreach (string phrase in pttGrammar)
                {
                    grammarString += phrase + "|";
                }
                grammarString += "~";
            }

            if (grammar.Count > 0)
            {
                grammarString += "AAOButtonGrammar" + "|";
                foreach (string phrase in grammar)
                {
                    grammarString += phrase + "|";
                }
                grammarString += "~";
            }

            if (numericGrammar.Count > 0)
            {
                grammarString += "AAONumericGrammar" + "|";
                foreach (string phrase in numericGrammar)
                {
                    grammarString += phrase + "|";
                }
                grammarString += "~";
            }
            if (natoGrammar.Count > 0)
            {
                grammarString += "AAONatoGrammar" + "|";
                foreach (string phrase in natoGrammar)
                {
                    grammarString += phrase + "|";
                }
                grammarString += "~";
            }
            // tell the macro script there's no result yet
            SimVarCache.AddOrUpdateLvar(resultVar, "");
            SimVarCache.AddOrUpdateLvar(addGrammarVar, grammarString);
            // Tell the Macro what the current state is
            SimVarCache.AddOrUpdateLvar(voiceRecVar, 0.0);
            // Tell the Macro what the current state is
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecOnVar, 0.0);

            // Number, phonetic string, phrase and confidence outputs start empty for the new
            // session.
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNumVar, 0.0);
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecNatoVar, "");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecPhraseVar, "");
            SimVarCache.AddOrUpdateLvar(AaoVoiceRecConfidenceVar, 0.0);
        }

        private void EnableNumericGrammar()
        {
        }
        private void DisableNumericGrammar()
        {

        }

        private void EnableNatoGrammar()
        {
        }
        private void DisableNatoGrammar()
        {

        }

        /// <summary>
        /// Applies queued commands in arrival order, then grammar requests. It then calls
        /// ProcessResults on every tick, even when an error was caught and logged above.
        /// </summary>
        public void ControlTimer_Tick(object sender)
        {
            try
            {
                VoiceRecCmd cmd;
                while (_control.TryDequeue(out cmd))
                {
                    switch (cmd)
                    {
                        // PAUSE and UNPAUSE change only the published flag. UNPAUSE sets it back
                        // to 1.0 only if a session was running.
                        case VoiceRecCmd.PAUSE:
                            paused = true;
                            SimVarCache.AddOrUpdateLvar(voiceRecVar, 0.0);
                            break;
                        case VoiceRecCmd.UNPAUSE:
                            paused = false;
                            if (listening)
                            {
                                SimVarCache.AddOrUpdateLvar(voiceRecVar, 1.0);
                            }
                            break;
                        // START reloads the full grammar and clears result and output variables
                        // through SetUpRecognizer before raising the listening flag.
                        case VoiceRecCmd.START:
                            SetUpRecognizer();
                            SimVarCache.AddOrUpdateLvar(voiceRecVar, 1.0);
                            listening = true;
                            paused = false;
                            break;
                        case VoiceRecCmd.STOP:
                            SimVarCache.AddOrUpdateLvar(voiceRecVar, 0.0);
                            listening = false;
                            // Holding?  Send those events and clear
                            if (heldEvents.Count > 0)
                            {
                                // Example: numeric words for 1, 2, decimal point and 5 left
                                // currentNumval "12.5". That parses to 12.5, is published, and is
                                // sent as the override value on every held down event. If parsing
                                // fails, overRide stays false and the events keep their own
                                // values.
                                bool overRide = false;
                                double value = 0.0;
                                if (currentNumval.Length > 0)
                                {
                                    try
                                    {
                                        value = double.Parse(currentNumval, CultureInfo.InvariantCulture);
                                        SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecNumVar].dVal = value;
                                        overRide = true;
                                    }
                                    catch { }
                                }
                                // The phonetic string is only written to its variable; it is not
                                // put on the events.
                                if (currentNatoval.Length > 0)
                                {
                                    try
                                    {
                                        SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecNatoVar].strVal = currentNatoval;
                                    }
                                    catch { }
                                }
                                // Each held event goes out as down then up with the same override,
                                // and the hold state is reset so the next session starts empty.
                                foreach (RecognitionEventHolder re in heldEvents)
                                {
                                    VoiceEvent ue = re.downEv.Clone();
                                    ue.overrideValue = overRide;
                                    ue.valueToSet = value;
                                    MainWindow.Instance.EnqueueMIDIEvent(ue);
                                    MainWindow.Instance.EnqueueMIDIEvent(re.upEv.Clone());
                                }
                                heldEvents.Clear();
                                currentNumval = "";
                                currentNatoval = "";
                            }
                            // Restore default grammar if we enabled numeric or nato grammars
                            DisableNumericGrammar();
                            DisableNatoGrammar();
                            SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecOnVar].dVal = 0.0;
                            break;
                        // PARSE_DICTATION matches the free text in the phrase variable against
                        // button keys, numbers, phonetic words and script grammar phrases.
                        case VoiceRecCmd.PARSE_DICTATION:
                            LVarValue phrase;
                            if (SimVarCache.LocalVariables.TryGetValue(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, out phrase))
                            {
                                //use function to handle both "Click flaps up" and "clickhandleposition is now 1.0" cases
                                ParseString(phrase.strVal);
                            }
                            break;
                        // RESET replaces both timers and discards queued commands and grammar
                        // requests, so nothing queued before it is applied afterwards. It keeps
                        // button events, the listening flag and held events.
                        case VoiceRecCmd.RESET:
                            controlTimer.Dispose();
                            keyReleaseTimer.Dispose();
                            //reset the timers so we can try again
                            while (_control.TryDequeue(out cmd)) { }

                            GrammarHolder tempHolder;
                            // The loop body is empty because TryDequeue itself removes each
                            // request.
                            do { } while (_gramQueue.TryDequeue(out tempHolder));

                            scriptGrammars.Clear();

                            //Tell Macro we're resetting         
                            SimVarCache.AddOrUpdateLvar(resetVar, 1.0);

                            AutoResetEvent waiter = new AutoResetEvent(false);
                            controlTimer = new Timer(new TimerCallback(ControlTimer_Tick), waiter, 55, 55);

                            AutoResetEvent waiter2 = new AutoResetEvent(false);
                            keyReleaseTimer = new Timer(new TimerCallback(KeyReleaseTimer_Tick), waiter2, 100, 100);

                            paused = false;
                            break;

                        // CLOSE stops both timers for good. Clearing activeEvents means any result
                        // still processed on this tick matches no button.
                        case VoiceRecCmd.CLOSE:
                            try
                            {
                                activeEvents.Clear();
                                //Notify Macro that we're resetting
                                SimVarCache.AddOrUpdateLvar(resetVar, 1.0);
                                controlTimer.Dispose();
                                keyReleaseTimer.Dispose();
                            }
                            catch
                            {
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Grammar requests carry a name and either a list of choices or a file name;
                // requests are applied in queue order.
                GrammarHolder gram;
                while (_gramQueue.TryDequeue(out gram))
                {
                    try
                    {
                        if (gram.choices == null && gram.fileName == null && scriptGrammars.ContainsKey(gram.gramNam))
                        {
                            //if we didn't specify any grammar but we had a
                            //grammar w/ that name before, unload it
                            try
                            {
                                SimVarCache.AddOrUpdateLvar(removeGrammarVar, gram.gramNam);
                            }
                            catch (Exception e)
                            {
                                profile.logIt("Error unloading grammar " + e.Message);
                            }
                            scriptGrammars.Remove(gram.gramNam);
                            continue;
                        }

                        // Any grammar with this name is unloaded before a replacement is added, so
                        // scriptGrammars.Add below cannot hit a duplicate name.
                        if (scriptGrammars.ContainsKey(gram.gramNam))
                        {
                            try
                            {
                                SimVarCache.AddOrUpdateLvar(removeGrammarVar, gram.gramNam);
                            }
                            catch (Exception e)
                            {
                                profile.logIt("Error unloading grammar " + e.Message);
                            }
                            scriptGrammars.Remove(gram.gramNam);
                        }
                        // Example: name "RADIO" with choices "ONE" and "TWO" posts
                        // "RADIO|ONE|TWO|", one grammar per write and without the "~" used by
                        // SetUpRecognizer.
                        if (gram.choices != null && gram.choices.Count > 0)
                        {
                            // tell the macro script the locale / language of the recognizer we're goign to use
                            if (profile.SpeechRecognizerLocale != null)
                            {
                                SimVarCache.AddOrUpdateLvar(localeVar, profile.SpeechRecognizerLocale);
                            }
                            scriptGrammars.Add(gram.gramNam, gram.choices);
                            var grammarString = gram.gramNam + "|";
                            foreach (string phrase in gram.choices) { grammarString += phrase + "|"; }
                            SimVarCache.AddOrUpdateLvar(addGrammarVar, grammarString);
                        }
                        else if (gram.fileName != null)
                        {
                            // A file grammar posts name|path and is recorded with an empty phrase
                            // list, so its results are routed by name but ParseString has no
                            // phrases to match. A missing file adds nothing.
                            string filepath2 = gram.fileName;
                            if (!Path.IsPathRooted(filepath2)) {
                                filepath2 = Path.Combine(profile.grammarsPath, filepath2);
                            }

                            if (File.Exists(filepath2))
                            {    
                                var grammarString = gram.gramNam + "|" + filepath2;
                                SimVarCache.AddOrUpdateLvar(addGrammarVar, grammarString);
                                scriptGrammars.Add(gram.gramNam, new List<string>());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // One failing request is logged and skipped; later requests in the queue
                        // are still processed.
                        profile.logIt("Error when processing grammar " + gram.gramNam + " " + e.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Error in voice recognizer " + ex.Message);
            }
            ProcessResults();
        }

        /// <summary>
        /// Reads the recognizer result, which can hold several name|phrase pairs separated by "~",
        /// clears it and dispatches each pair by grammar name. While paused it returns before
        /// reading, so the result waits until UNPAUSE.
        /// </summary>
        private void ProcessResults()
        {
            if (paused)
            {
                return;
            }
            try
            {
                LVarValue cortanaResult;
                if (SimVarCache.LocalVariables.TryGetValue(resultVar, out cortanaResult))
                {
                    //Split on our delimiter
                    string[] fields = cortanaResult.strVal.Split('~');
                    if (fields.Length == 0)
                    {
                        return;
                    }
                    // The result is cleared before dispatch so the same result is not handled
                    // again on the next tick.
                    cortanaResult.strVal = String.Empty;
                    foreach (string result in fields)
                    {
                        // Pieces without exactly one '|' are skipped, such as the empty piece
                        // after a trailing "~".
                        string[] resultParts = result.Split('|');
                        if (resultParts.Length == 2)
                        {
                            string reco = resultParts[0];
                            switch (reco)
                            {
                                // Push-to-talk phrases only enqueue START or STOP. The command
                                // loop has already run this tick, so the change applies on the
                                // next tick.
                                case "AAOPttGrammar":
                                    string command;
                                    if (pttEvents.TryGetValue(resultParts[1].ToUpper(), out command))
                                    {
                                        if (command.Equals("AAO_VOICEREC_TOGGLE"))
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
                                        else if (command.Equals("AAO_VOICEREC_ON"))
                                        {
                                            if (!listening)
                                            {
                                                _control.Enqueue(VoiceRecCmd.START);
                                            }
                                        }
                                        else if (command.Equals("AAO_VOICEREC_OFF"))
                                        {
                                            if (listening)
                                            {
                                                _control.Enqueue(VoiceRecCmd.STOP);
                                            }
                                        }
                                    }
                                    break;
                                // A new button phrase discards any digits or letters collected for
                                // an earlier one.
                                case "AAOButtonGrammar":
                                    currentNumval = "";
                                    currentNatoval = "";
                                    RecognitionEventHolder evtHld;
                                    if (activeEvents.TryGetValue(resultParts[1].ToUpper(), out evtHld))
                                    {
                                        // The key plus a space is shown in the phrase variable, so
                                        // digits spoken next read as "SET HEADING 250".
                                        SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal = resultParts[1].ToUpper() + " ";
                                        // Priority order: virtual key, then hold for numbers, then
                                        // hold for phonetic letters, otherwise an immediate click.
                                        if (evtHld.virtualKey)
                                        {
                                            MainWindow.Instance.EnqueueMIDIEvent(evtHld.downEv.Clone());
                                            // The up event is held until KeyReleaseTimer_Tick
                                            // finds it more than 100 ms old.
                                            lock (keyUps) { keyUps.Add(evtHld.upEv.Clone()); }
                                        }
                                        else if (evtHld.holdForNumbers)
                                        {
                                            EnableNumericGrammar();
                                            // Held events wait for STOP; several button phrases in
                                            // one session pile up and are all sent then with the
                                            // same value.
                                            heldEvents.Add(evtHld);
                                        }
                                        else if (evtHld.holdForNato)
                                        {
                                            EnableNatoGrammar();
                                            heldEvents.Add(evtHld);
                                        }
                                        else
                                        {
                                            MainWindow.Instance.EnqueueMIDIEvent(evtHld.downEv.Clone());
                                            MainWindow.Instance.EnqueueMIDIEvent(evtHld.upEv.Clone());
                                        }
                                    }
                                    break;
                                case "AAONumericGrammar":
                                    {
                                        string numValStr;
                                        if (activeNumbers.TryGetValue(resultParts[1].ToUpper(), out numValStr))
                                        {
                                            string add = "";
                                            // Index mapping: 0 to 9 append that digit, 10 a
                                            // decimal point, 11 "00", 12 "000", and 13 removes the
                                            // last character. Example: words for 2, 12 and 13 give
                                            // "2", then "2000", then "200".
                                            int numVal = int.Parse(numValStr);
                                            if (numVal <= 9)
                                            {
                                                add = numValStr;
                                            }
                                            else if (numVal == 10)
                                            {
                                                add = ".";
                                            }
                                            else if ((numVal == 11))
                                            {
                                                add = "00";
                                            }
                                            else if (numVal == 12)
                                            {
                                                add = "000";
                                            }
                                            else if (numVal == 13)
                                            {
                                                add = "";
                                                if (currentNumval.Length > 0) 
                                                { 
                                                    currentNumval = currentNumval.Substring(0, currentNumval.Length - 1); 
                                                }
                                                // Backspace also trims the phrase variable, which
                                                // can remove the space after the key once no digit
                                                // is left.
                                                if (SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Length > 0) 
                                                {
                                                    SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Length - 1);
                                                }
                                            }

                                            currentNumval += add;
                                            SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal += add;
                                        }
                                        break;
                                    }
                                case "AAONatoGrammar":
                                    {
                                        string l;
                                        if (activeLetters.TryGetValue(resultParts[1].ToUpper(), out l))
                                        {
                                            string add = "";
                                            // Example: index 2 gives 'C', index 29 gives '3', and
                                            // index 36 removes the last character.
                                            int numVal = int.Parse(l);
                                            if (numVal == 36) //Backspace
                                            {
                                                add = "";
                                                if (currentNatoval.Length > 0)
                                                {
                                                    currentNatoval = currentNatoval.Substring(0, currentNatoval.Length - 1);
                                                }
                                                if (SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Length > 0)
                                                {
                                                    SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal = SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Substring(0, SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal.Length - 1);
                                                }
                                            }
                                            else if (numVal >= 26)
                                            {
                                                add = ((char)('0' + (numVal - 26))).ToString();
                                            }
                                            else
                                            {
                                                add = ((char)('A' + numVal)).ToString();
                                            }

                                            currentNatoval += add;
                                            SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal += add;
                                        }
                                        break;
                                    }
                                // Any other name is a run-time script grammar. The raw phrase is
                                // queued as a ScriptCall for script "AAO_CL_" plus the grammar
                                // name; names not in scriptGrammars are ignored.
                                default: // script grammars
                                    if (scriptGrammars.ContainsKey(reco)) // script grammar
                                    {
                                        ScriptCall scriptCall = new ScriptCall(resultParts[1]);
                                        scriptCall.scriptId = "AAO_CL_" + reco;
                                        scriptCall.direct = false;
                                        SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal = resultParts[1].ToUpper() + " ";
                                        ScriptHandler.Instance._scriptFiFo.Enqueue(scriptCall);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("DefaultVoiceRecognizer Exception " + ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles free dictation rather than grammar results, working on the uppercased text in
        /// stages. It strips each button key it finds and fires or notes its event, then extracts a
        /// number, then converts phonetic words, and finally matches what is left against script
        /// grammar phrases. Each stage removes the text it used and returns once nothing remains.
        /// </summary>
        private void ParseString(string strVal)
        {
            RecognitionEventHolder numericActiveEvent = null;
            string cleanedString = strVal.ToUpper();
            bool containsNumericEvent = false;
            bool containsNatoEvent = false;
            // Keys match as substrings of the text in dictionary enumeration order, and each match
            // is cut out so later keys and stages see only the remainder.
            foreach (String key in activeEvents.Keys)
            {
                if (cleanedString.Contains(key))
                {
                    cleanedString = cleanedString.Replace(key, "");
                    RecognitionEventHolder evt = activeEvents[key];
                    if (evt.virtualKey)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(evt.downEv.Clone());
                        lock (keyUps) { keyUps.Add(evt.upEv.Clone()); }

                    }
                    else if (evt.holdForNumbers)
                    {
                        containsNumericEvent = true;
                        // A single variable tracks both kinds of hold event, so only the last one
                        // found is used.
                        numericActiveEvent = evt;
                    }
                    else if (evt.holdForNato)
                    {
                        containsNatoEvent = true;
                        numericActiveEvent = evt;
                    }
                    else
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(evt.downEv.Clone());
                        MainWindow.Instance.EnqueueMIDIEvent(evt.upEv.Clone());
                    }
                }
                if (cleanedString.Length == 0)
                {
                    return; //don't bother sending script calls.
                }
            }
            if (containsNumericEvent)
            {
                // The catch also covers an unknown locale name, for which the CultureInfo
                // constructor throws and the numeric event is not sent.
                try
                {
                    CultureInfo locale = null;
                    if (profile.SpeechRecognizerLocale != null)
                    {
                        locale = new CultureInfo(profile.SpeechRecognizerLocale);
                    }
                    else
                    {
                        locale = CultureInfo.InvariantCulture;
                    }
                    // Numbers follow the recognizer locale. Example with de-DE: "1.234,5" drops
                    // the "." group separator to "1234,5", turns "," into ".", and the pattern
                    // takes "1234.5".
                    cleanedString = cleanedString.Replace(locale.NumberFormat.NumberGroupSeparator, "");
                    cleanedString = cleanedString.Replace(locale.NumberFormat.NumberDecimalSeparator, ".");
                    // Only the first number in the text is used, with an optional leading sign.
                    Match match = System.Text.RegularExpressions.Regex.Match(cleanedString, @"([-+]?[0-9]*\.?[0-9]+)");
                    if (match.Success)
                    {
                        double value = 0;
                        try
                        {
                            // If conversion fails, the value stays 0 and is still published and
                            // sent.
                            value = Convert.ToDouble(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        }
                        catch { }
                        SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecNumVar, value);
                        // Unlike grammar results, dictation fires the held event right away with
                        // the number as its override value instead of waiting for STOP.
                        VoiceEvent overrideEvent = numericActiveEvent.downEv.Clone();
                        overrideEvent.overrideValue = true;
                        overrideEvent.valueToSet = value;
                        MainWindow.Instance.EnqueueMIDIEvent(overrideEvent);
                        MainWindow.Instance.EnqueueMIDIEvent(numericActiveEvent.upEv.Clone());
                        cleanedString = cleanedString.Replace(match.Groups[1].Value, "");
                    }
                }
                catch
                {

                }
            }
            if (cleanedString.Length == 0)
            {
                return; //don't bother sending script calls.
            }
            if (containsNatoEvent)
            {
                // Each word that is a phonetic word is replaced by its letter or digit and
                // concatenated in order. Words that are not phonetic words stay for the script
                // grammars.
                string[] parts = cleanedString.Split(' ');
                // Example: words for indices 0, 1 and 27 give "AB1". Matching is exact per
                // space-separated word, so pattern words containing spaces never match here.
                string nato = "";
                for (int i = 0; i < parts.Length; i++)
                {
                    string s = parts[i];
                    string c;
                    if (activeLetters.TryGetValue(s, out c))
                    {
                        int n = int.Parse(c);
                        if (n == 36)
                        {
                            if (nato.Length > 0)
                                nato = nato.Substring(0, nato.Length - 1);
                        }
                        else if (n >= 26)
                            nato += ((char)('0' + (n - 26))).ToString();
                        else
                            nato += ((char)('A' + n)).ToString();
                        parts[i] = "";
                    }
                }
                SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecNatoVar, nato);
                // This event carries no override; the letters are passed only through the
                // AaoVoiceRecNato variable written above.
                MainWindow.Instance.EnqueueMIDIEvent(numericActiveEvent.downEv.Clone());
                MainWindow.Instance.EnqueueMIDIEvent(numericActiveEvent.upEv.Clone());
                cleanedString = "";
                // Unmatched words are rejoined with single spaces for the script grammar stage.
                for (int i = 0; i < parts.Length; i++)
                {
                    string s = parts[i];
                    if (s != String.Empty)
                        cleanedString += s + " ";
                }
                cleanedString = cleanedString.Trim();
            }
            if (cleanedString.Length == 0)
            {
                return; //don't bother sending script calls.
            }

            // Every phrase of every script grammar found in the rest is sent as its own ScriptCall
            // and cut out, so one utterance can start several scripts.
            foreach (string reco in scriptGrammars.Keys) // script grammars
            {
                foreach (string phrase in scriptGrammars[reco])
                {
                    if (cleanedString.Contains(phrase.ToUpper()))
                    {
                        ScriptCall scriptCall = new ScriptCall(phrase);
                        scriptCall.scriptId = "AAO_CL_" + reco;
                        scriptCall.direct = false;
                        ScriptHandler.Instance._scriptFiFo.Enqueue(scriptCall);
                        cleanedString = cleanedString.Replace(phrase.ToUpper(), "");
                    }
                }
            }
        }

        /// <summary>
        /// Sends at most one key-up per 100 ms tick, and only when the first entry's timestamp is
        /// more than 1,000,000 ticks (100 ms) old. Later entries wait their turn, so a burst of N
        /// virtual keys takes about N ticks to release.
        /// </summary>
        public void KeyReleaseTimer_Tick(object sender)
        {
            long now = DateTime.Now.Ticks - 1000000L;
            lock (keyUps)
            {
                if (keyUps.Count > 0 && keyUps[0].timestamp < now)
                {
                    MainWindow.Instance.EnqueueMIDIEvent(keyUps[0]);
                    keyUps.RemoveAt(0);
                }
            }
        }

    }
}
