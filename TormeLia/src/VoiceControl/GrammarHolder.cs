using System.Collections.Generic;

namespace TormeLia.VoiceControl
{
    /// <summary>
    /// A request to the running recognizer to add or remove a script grammar: a named list of
    /// choices, or a grammar file. Neither choices nor a file name removes the named grammar.
    /// </summary>
    public class GrammarHolder
    {
        public string gramNam;
        public List<string> choices;
        public string fileName;
    }
}
