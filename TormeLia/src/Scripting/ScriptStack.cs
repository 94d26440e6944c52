/*
 * Holds a script's lines with a read position: Peek returns the next runnable line, Pop moves past
 * it, Back steps back, and Goto or Gosub find lines of the form :label. Gosub copies a labelled
 * block into a new Conversation's own stack, so that block keeps its own position while lineOffset
 * adds the block's start index to what Pop returns.
 */
using System.Collections.Generic;

namespace TormeLia.Scripting
{
    public class ScriptStack
    {
        private List<string> _stack = new List<string>();
        public List<string> Stack { get { return _stack; } }
        /// <summary>
        /// Added to the position Pop returns; Gosub sets it to the index of the block's first
        /// copied line.
        /// </summary>
        public int lineOffset;

        public void Push(string source)
        {
            _stack.Add(source);
            // Each Push rewinds to the first line.
            stackPos = 0;
        }

        public bool Empty
        {
            get { return stackPos >= _stack.Count; }
        }

        public int Line
        {
            // One-based form of the position.
            get { return stackPos + 1; }
        }

        public void Clear()
        {
            _stack.Clear();
            stackPos = 0;
        }


        private int stackPos;

        public void SetPosition(int index)
        {
            stackPos = index;
        }

        public int Back()
        {
            // Clamped so Back never moves before the first line.
            stackPos--;
            if (stackPos < 0)
                stackPos = 0;
            return stackPos;
        }

        public int Pop()
        {
            stackPos++;
            // Moving from position 1 to 2 with lineOffset 4 returns 6.
            return (stackPos) + lineOffset;
        }

        public string Peek()
        {
            string value = null;
            // Skips lines starting with ; or :, so after a Goto to a label line the first line
            // after it is returned; null once the end is reached.
            while (stackPos < _stack.Count)
            {
                value = _stack[stackPos];
                if (value.StartsWith(";") || value.StartsWith(":"))
                    stackPos++;
                else
                    break;
            }

            return stackPos < _stack.Count ? value : null;
        }

        public void Goto(string label)
        {
            for (int n = 0; n < _stack.Count; n++)
            {
                // Lines are trimmed before comparing; the first match wins, and an unknown label
                // leaves the position unchanged.
                if (_stack[n].Trim().Equals(":" + label))
                {
                    stackPos = n;
                    return;
                }
            }
        }

        public Conversation Gosub(string label, string varKey)
        {
            for (int n = 0; n < _stack.Count; n++)
            {
                if (_stack[n].Trim().Equals(":" + label))
                {
                    // Copying starts after the label line and stops before the first line
                    // containing (RETURN) or at the end, after which a single (RETURN) is
                    // appended.
                    n++;
                    Conversation cnv = new Conversation();
                    // A label at index 3 gives lineOffset 4.
                    cnv.stack.lineOffset = n;
                    while (n < _stack.Count && !_stack[n].Contains("(RETURN)"))
                    {
                        cnv.stack.Push(_stack[n]);
                        n++;
                    }
                    cnv.stack.Push("(RETURN)");
                    cnv.varKey = varKey;
                    return cnv;
                }
            }
            // No line matched the label.
            return null;
        }
    }
}
