/*
 * Process-wide state shared through static members: named stacks, named string maps, and fixed
 * banks of 100 numeric and 100 string registers. ClearStacks and ClearMaps empty only their
 * dictionaries and leave the registers as they are.
 */
using System;
using System.Collections.Generic;

namespace TormeLia
{
    static class RPNGlobal
    {
        public static Dictionary<String, InternalStack> internalStacks = new Dictionary<string, InternalStack>();

        public static Dictionary<String, Dictionary<String, String>>  internalHashMaps = new Dictionary<String, Dictionary<String, String>>();

        /// <summary>
        /// Valid indexes are 0-99. Numeric registers start at 0.0 and string registers at null.
        /// </summary>
        public static double[] globalRegisters = new double[100];
        public static String[] globalStringRegisters = new string[100];

        public static void ClearStacks()
        {
            internalStacks.Clear();
         }

        public static void ClearMaps()
        {
            internalHashMaps.Clear();
        }
    }

   
}
