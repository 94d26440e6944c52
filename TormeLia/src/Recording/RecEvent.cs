/*
 * Wraps one recorded script line for display and export. The constructor turns a leading
 * "(WAIT:ms)" offset into a "[mm:ss.fff]" label, which ToString returns. ScriptString returns the
 * raw line with or without that prefix.
 */
using System;

namespace TormeLia.Recording
{
    public class RecEvent : IEquatable<RecEvent>
    {
        public string eventStr;
        private string displayString;

        public RecEvent(string eventStr)
        {
            this.eventStr = eventStr;
            // Lines without the WAIT prefix get no display string, so ToString returns null for
            // them.
            if (eventStr.StartsWith("(WAIT:"))
            {
                // For "(WAIT:1200) 1 (>K:X)", idx is 10, timeStr is "1200" and the label becomes
                // "[00:01.200]  1 (>K:X)".
                int idx = eventStr.IndexOf(")");
                string timeStr = eventStr.Substring(6, idx - 6);
                string ev = eventStr.Substring(idx + 1);
                displayString = "[" + toTimecode(timeStr) + "] " + ev;
            }
        }
        public string ScriptString(bool withTimecode)
        {
            if (!withTimecode && eventStr.StartsWith("(WAIT:"))
            {
                int idx = eventStr.IndexOf(")");
                // idx + 2 skips the ")" and the space after it.
                return eventStr.Substring(idx + 2);
            }
            else
            {
                return eventStr;
            }
        }

        /// <summary>
        /// Hours are not shown: 3,725,000 ms is 1 h 2 min 5 s and formats as "02:05.000".
        /// </summary>
        private string toTimecode(string timeStr)
        {
            long val = long.Parse(timeStr);
            TimeSpan ts = new TimeSpan(val * TimeSpan.TicksPerMillisecond);
            return make2Digits(ts.Minutes) + ":" + make2Digits(ts.Seconds) + "." + make3Digits(ts.Milliseconds);
        }

        public override string ToString()
        {
            return displayString;
        }

        /// <summary>
        /// Equality is by raw line text, timecode included.
        /// </summary>
        public bool Equals(RecEvent other)
        {
            return eventStr.Equals(other.eventStr);
        }

        private string make2Digits(int val)
        {
            string retVal = val.ToString() ?? "";
            if (val < 10)
            {
                retVal = "0" + retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Pads to three digits, so 7 becomes "007" and 45 becomes "045".
        /// </summary>
        private string make3Digits(int val)
        {
            string retVal = val.ToString() ?? "";
            if (val < 100)
            {
                retVal = "0" + retVal;
            }
            if (val < 10)
            {
                retVal = "0" + retVal;
            }

            return retVal;
        }

    }
}
