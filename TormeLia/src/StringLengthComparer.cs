using System;
using System.Collections.Generic;

namespace TormeLia
{
    /// <summary>
    /// Orders the longest strings first (then ordinal), so that replacing "@name" macros handles
    /// "@ab" before "@a".
    /// </summary>
    public class StringLengthComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int lx = x == null ? -1 : x.Length;
            int ly = y == null ? -1 : y.Length;
            if (lx != ly)
            {
                return ly.CompareTo(lx);
            }
            return String.CompareOrdinal(x, y);
        }
    }
}
