/*
 * Holds the state of one script conversation: its ScriptStack, wait and last-action timestamps,
 * variable key, reminder script, sub-labels, and pause, block and run-once flags.
 */
using System.Collections.Generic;

namespace TormeLia.Scripting
{
    public class Conversation
    {
        public ScriptStack stack = new ScriptStack();
        public long waitToContinue;
        public long lastAction;
        public string varKey;
        public string reminderScript;
        public List<string> subLabels = new List<string>();
        public bool paused = false;
        public bool blocked = false;
        public string isBlocking = null;
        public bool runOnce = false;
    }
}
