/*
 * Does no recognition itself: it drives an external dictation source through simulator L-vars. The
 * constructor writes the locale once; Start sets the on flag and polls the result variable every
 * 55 ms. Each non-empty result is moved into the shared phrase variable and replaces what was
 * there. Stop clears the flag and marks the timer for disposal, which happens on the next tick
 * that finds a phrase, so a result arriving after Stop is still delivered. Close disposes the
 * timer at once.
 */
using System;
using System.ComponentModel.Design;
using System.Threading;

namespace TormeLia.VoiceControl
{
	public class CortanaDictation : IDictationEngineWrapper
	{
		public static string localeVar = "(L:CortanaLocale, String)";
		public static string dictationVar = "(L:CortanaDictationOn)";
		public static string resultVar = "(L:CortanaVoiceRecPhrase, String)";
		private Timer controlTimer;
		private volatile bool stopTimer = false;

		public CortanaDictation(string languageCode)
		{
			Definitions profile = Definitions.Instance;
			SimVarCache.AddOrUpdateLvar(localeVar, languageCode);
		}

		private void ControlTimer_Tick(object state)
		{
			// Reading clears the variable, so each phrase is copied only once; a missing variable
			// gives "".
			string phrase = PullStringValue(resultVar);
			if (phrase != String.Empty)
			{
				// The indexer needs the phrase variable to exist; Start creates it before the
				// timer runs.
				SimVarCache.LocalVariables[IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar].strVal = phrase;
				// If no phrase arrives after Stop, the timer keeps polling until Close or the next
				// Start.
				if (stopTimer)
				controlTimer.Dispose();

			}
		}

		private void _recognizer_Recognizing(object sender, Microsoft.CognitiveServices.Speech.SpeechRecognitionEventArgs e)
		{
		}

		public void Close()
		{
			try
			{
				SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0);
				SimVarCache.AddOrUpdateLvar(dictationVar, 0);
			}
			catch { }
			try
			{
				controlTimer.Dispose();
			}
			catch { }
		}

		public void Start()
		{
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecPhraseVar, "");
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0);
			SimVarCache.AddOrUpdateLvar(dictationVar, 1);
			// Disposing any earlier timer keeps a repeated Start down to a single polling timer.
			controlTimer?.Dispose();
			stopTimer = false;
			AutoResetEvent timerMain = new AutoResetEvent(false);
			// The first tick comes after 55 ms, and the period is 55 ms.
			controlTimer = new Timer(ControlTimer_Tick, timerMain, 55, 55);
		}

		public void Stop()
		{
			SimVarCache.AddOrUpdateLvar(dictationVar, 0);
			SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecLevelVar, 0);
			stopTimer = true;
		}
		public string PullStringValue(string varName)
		{
			string result = "";
			try
			{
				// Any error is swallowed, leaving the result as "".
				if (SimVarCache.LocalVariables.TryGetValue(varName, out LVarValue txtvalue))
				{
					result = txtvalue.strVal;
					txtvalue.strVal = "";
				}
			}
			catch
			{
			}
			return result;
		}

	}
}
