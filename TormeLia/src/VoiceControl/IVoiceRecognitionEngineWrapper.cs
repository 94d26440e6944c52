/*
 * Base class that holds the local variable names voice recognizers publish to, and the two
 * thread-safe queues other code uses to send commands and grammar requests. RecognitionEventHolder
 * pairs a button's down and up events with the flags that decide when they are sent.
 */
using System;
using System.Windows;
using System.Collections.Concurrent;

namespace TormeLia.VoiceControl
{
    public class IVoiceRecognitionEngineWrapper
    {
        public static string AaoVoiceRecPhraseVar = "(L:AaoVoiceRecPhrase, String)";
        public static string AaoVoiceRecLevelVar = "(L:AaoVoiceRecLevel)";
        public static string AaoVoiceRecOnVar = "(L:AaoVoiceRecOn)";
        public static string AaoVoiceRecNumVar = "(L:AaoVoiceRecNum)";
        public static string AaoVoiceRecNatoVar = "(L:AaoVoiceRecNato, String)";
        public static string AaoVoiceRecConfidenceVar = "(L:AaoVoiceRecConfidence)";
        /// <summary>
        /// These are concurrent queues because producers run on other threads while the
        /// recognizer's timer drains them.
        /// </summary>
        public readonly ConcurrentQueue<VoiceRecCmd> _control = new ConcurrentQueue<VoiceRecCmd>();
        public readonly ConcurrentQueue<GrammarHolder> _gramQueue = new ConcurrentQueue<GrammarHolder>();

    }

    class RecognitionEventHolder
    {
        public VoiceEvent downEv;
        public VoiceEvent upEv;
        public bool virtualKey;
        public bool holdForNumbers;
        public bool holdForNato;
    }
}
