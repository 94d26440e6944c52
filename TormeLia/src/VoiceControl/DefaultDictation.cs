/*
 * Wraps an in-process System.Speech recognizer loaded with free-text dictation and reports
 * microphone level and recognized text through local variables in SimVarCache. The constructor
 * builds and wires the engine. Start clears the phrase variable and begins continuous recognition,
 * and each recognized result is appended to that variable. Stop zeroes the level and halts
 * recognition, and Close disposes the engine.
 */
using Microsoft.FlightSimulator.SimConnect;
using System.Globalization;
using System.Speech.Recognition;

namespace TormeLia.VoiceControl
{
    public class DefaultDictation : IDictationEngineWrapper
    {
        private SpeechRecognitionEngine _recognizer;

        public DefaultDictation(string languageCode)
        {
            // Create an in-process speech recognizer.
            if (languageCode != null)
            {
                // An unknown language code makes the CultureInfo constructor throw; with null, the
                // engine uses the default installed recognizer.
                _recognizer = new SpeechRecognitionEngine(new CultureInfo(languageCode));
            }
            else
            {
                _recognizer = new SpeechRecognitionEngine();
            }
            LoadDictationGrammars(_recognizer);
            // Attach event handlers.
            _recognizer.SpeechRecognized += new System.EventHandler<System.Speech.Recognition.SpeechRecognizedEventArgs>(Recognizer_SpeechRecognized);
            _recognizer.AudioLevelUpdated += new System.EventHandler<System.Speech.Recognition.AudioLevelUpdatedEventArgs>(_recognizer_AudioLevelUpdated);
            _recognizer.RequestRecognizerUpdate();
            // Input must be set before RecognizeAsync is called in Start.
            _recognizer.SetInputToDefaultAudioDevice();
        }

        private void _recognizer_AudioLevelUpdated(object sender, System.Speech.Recognition.AudioLevelUpdatedEventArgs e)
        {
            SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, (double)e.AudioLevel);
        }

        public void Start()
        {
            SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, "");
            // Multiple mode keeps recognizing until Stop, so one session can append several
            // phrases.
            _recognizer.RecognizeAsync(RecognizeMode.Multiple);
        }

        public void Stop()
        {
            // Zeroing the level keeps readers from seeing the last audio level after recognition
            // stops.
            SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0d);
            _recognizer.RecognizeAsyncCancel();
            _recognizer.RecognizeAsyncStop();
        }

        public void Close()
        {
            _recognizer.Dispose();
        }

        // Handle the SpeechRecognized event.
        private void Recognizer_SpeechRecognized(object sender, System.Speech.Recognition.SpeechRecognizedEventArgs e)
        {
            if (SimVarCache.LocalVariables.TryGetValue(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, out LVarValue lvar))
            {
                // Text accumulates with a trailing space and is only reset by Start; if the
                // variable is not in the cache, the result is dropped.
                lvar.strVal += e.Result.Text + " ";
            }
        }

        // Load the dictation grammar.
        private void LoadDictationGrammars(SpeechRecognitionEngine recoEngine)
        {
            DictationGrammar dictationGrammar = new DictationGrammar();
            dictationGrammar.Name = "default dictation";
            dictationGrammar.Enabled = true;
            DictationGrammar dictationSpellingGrammar = new DictationGrammar("grammar:dictation#spelling");
            dictationSpellingGrammar.Name = "spelling dictation";
            dictationSpellingGrammar.Enabled = true;
            DictationGrammar customDictationGrammar = new DictationGrammar("grammar:dictation");
            customDictationGrammar.Name = "question dictation";
            customDictationGrammar.Enabled = true;
            recoEngine.LoadGrammar(dictationGrammar);
        }
    }
}
