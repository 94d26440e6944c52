/*
 * Wraps Azure Speech continuous recognition from the default microphone, using the subscription
 * key and region taken from Definitions. Recognized text is appended to the shared phrase variable
 * in SimVarCache. The level variable is set to 100 while speech is being recognized and to 0 on
 * stop. Start clears the phrase, Stop waits for recognition to end, and Close also disposes the
 * recognizer and the audio input.
 */
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;

namespace TormeLia.VoiceControl
{
	public class AzureDictation : IDictationEngineWrapper
	{
		private AudioConfig _audioConfig;
		private SpeechRecognizer _recognizer;

		public AzureDictation(string languageCode)
		{
			Definitions profile = Definitions.Instance;
			SpeechConfig speechConfig = SpeechConfig.FromSubscription(profile.AzureKey, profile.AzureRegion);
			// With a null code, the SDK's default recognition language is used.
			if (languageCode != null)
			{
				speechConfig.SpeechRecognitionLanguage = languageCode;
			}
			_audioConfig = AudioConfig.FromDefaultMicrophoneInput();
			_recognizer = new SpeechRecognizer(speechConfig, _audioConfig);
			_recognizer.Recognizing += _recognizer_Recognizing;
			_recognizer.Recognized += _recognizer_Recognized;

		}

		private void _recognizer_Recognizing(object sender, SpeechRecognitionEventArgs e)
		{
			// Any partial result sets the level to 100; the level is not proportional to the
			// speech.
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 100);
		}

		private void _recognizer_Recognized(object sender, SpeechRecognitionEventArgs e)
		{
			// Text is appended only if the phrase variable exists, and Start creates it; "hello"
			// then "world" gives "hello world ".
			if (SimVarCache.LocalVariables.TryGetValue(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, out LVarValue val))
				val.strVal += e.Result.Text + " ";

		}

		public void Close()
		{
			try
			{
				SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0);
				// Wait blocks until recognition has stopped, so disposal does not start while
				// recognition is still running.
				_recognizer.StopContinuousRecognitionAsync().Wait();
				_recognizer.Dispose();
			}
			catch { }
			try
			{
				_audioConfig.Dispose();
			}
			catch { }
		}

		public void Start()
		{
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, "");
			// Not awaited, so Start returns before recognition is running.
			_recognizer.StartContinuousRecognitionAsync();
		}

		public void Stop()
		{
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0);
			_recognizer.StopContinuousRecognitionAsync().Wait();
		}
	}
}
