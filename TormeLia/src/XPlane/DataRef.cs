using System;

namespace TormeLia
{
    /// <summary>
    /// One X-Plane dataref that XPlaneInterface subscribes to. Its value object is the one kept in
    /// SimVarCache.LocalVariables, so replies land where scripts read them. A string dataref is
    /// requested one element per character, name[0] to name[strlen-1], and built up with
    /// AddCharacter.
    /// </summary>
    public class DataRef
    {
        public string drefName;
        public LVarValue value;
        /// <summary>
        /// Cancel the subscription once the value has arrived.
        /// </summary>
        public bool once;
        /// <summary>
        /// When the last request went out; numeric requests are sent again while no reply came.
        /// </summary>
        public DateTime requested;
        /// <summary>
        /// Number of characters of a string dataref; 0 for a numeric one.
        /// </summary>
        public int strlen;

        public DataRef(string drefName)
        {
            this.drefName = drefName;
            requested = DateTime.Now;
        }

        /// <summary>
        /// Appends one received character to the string value. A 0 character or reaching strlen
        /// completes the string; then it returns false, as it does for any character after that.
        /// </summary>
        public bool AddCharacter(char c)
        {
            if (value.stringComplete)
                return false;
            if (value.strVal == null)
                value.strVal = "";
            if (c == '\0')
            {
                value.stringComplete = true;
                return false;
            }
            value.strVal += c;
            if (value.strVal.Length >= strlen)
            {
                value.stringComplete = true;
                return false;
            }
            return true;
        }
    }
}
