/*
 * Wraps one simulator variable for scripts, resolving it by name on first read and writing to it
 * through remote code.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimVariable : WshScriptVariable
    {
        /// <summary>
        /// Null until a read finds varStr in SimulatorVariablesByName; after that, both getters use
        /// the cached object and no longer consult varStr.
        /// </summary>
        public LVarValue variable { get; set; }
        public string varStr { get; set; }

        public double dVal
        {
            get
            {
                if (variable == null)
                {
                    // Only SimulatorVariablesByName is searched, not LocalVariables. A miss
                    // returns 0 and leaves variable null, so the next read tries again.
                    if (SimVarCache.SimulatorVariablesByName.TryGetValue(varStr, out LVarValue variableData))
                    {
                        this.variable = variableData;
                        return this.variable.dVal;
                    }
                    else return 0;
                }
                else return variable.dVal;
            }
            // Writes go through variable.varStr once resolved, and through varStr before any
            // successful read. Substring(1) drops the first character of varStr, so "(L:X)"
            // becomes "L:X)" and the emitted code is "5 (>L:X)".
            set
            {
                ScriptHandler.Instance.ExecuteRemoteScriptCode(value.ToString(CultureInfo.InvariantCulture) + " (>" + (variable != null ? variable.varStr : varStr).Substring(1));
            }
        }

        public string sVal
        {
            get
            {
                if (variable == null) 
                {
                    // A miss returns an empty string and leaves variable unresolved.
                    if (SimVarCache.SimulatorVariablesByName.TryGetValue(varStr, out LVarValue variableData))
                    {
                        this.variable = variableData;
                        return this.variable.strVal;
                    }
                    else return "";
                }
                else return variable.strVal;
            }
            set
            {

            }
        }
    }
}
