/*
 * Caches variable values by name in static dictionaries that every instance shares: simulator
 * variables, local variables, input-event hashes, and names known to fail. GetValue and
 * GetStringValue answer from the cache when they can and send "(S:...)" names and dashed "(L:...)"
 * names to the script handler. Otherwise they ask the remote script engine for the missing names,
 * wait 150 ms and look again. A result is only seen if it reaches the dictionaries within that
 * wait. The Pull methods read a local value and reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TormeLia.Properties;
using TormeLia.Scripting;
using TormeLia.WebAPI.JSON;

namespace TormeLia
{
    /// <summary>
    /// Each constructor sets one form of the value and leaves the other at 0 or null. varStr is the
    /// key used by the first AddOrUpdateLvar overload.
    /// </summary>
    public class LVarValue
    {
        public double dVal;
        public String strVal;
        public String varStr;
        public bool stringComplete;

        public LVarValue(double val)
        {
            this.dVal = val;
            this.strVal = null;
        }

        public LVarValue(String val)
        {
            this.dVal = 0;
            this.strVal = val;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest even number, so 2.5 gives 2 and 3.5 gives 4.
        /// Values outside the int range throw OverflowException.
        /// </summary>
        public int iVal { get { return Convert.ToInt32(this.dVal); } set { dVal = value; } }
    }

    public class MsfsInputEventHolder
    {
        public String varstr;
        public ulong hash;
        public double value;
    }

    public class SimVarCache
    {
        public static Dictionary<String, LVarValue> SimulatorVariablesByName = new Dictionary<String, LVarValue>();
        public static Dictionary<String, LVarValue> LocalVariables = new Dictionary<string, LVarValue>();
        public static Dictionary<String, ulong> InputEvents = new Dictionary<string, ulong>();
        /// <summary>
        /// Any entry that is a substring of a requested name, or contains it, makes GetValue return
        /// 0 without asking the remote side.
        /// </summary>
        public static List<String> ScriptVariableErrorList = new List<string>();
        public double GetValue(String varName)
        {
            return GetValue(varName, null);
        }

        public static LVarValue AddOrUpdateLvar(LVarValue lv)
        {
            LVarValue val;
            // When the name already exists, both values are copied into the stored object and the
            // caller's lv is returned rather than the stored one. stringComplete is not copied.
            if (LocalVariables.TryGetValue(lv.varStr, out val))
            {
                val.dVal = lv.dVal;
                val.strVal = lv.strVal;
            }
            else
            {
                LocalVariables.Add(lv.varStr, lv);
            }
            return lv;
        }

        public static LVarValue AddOrUpdateLvar(String varName, String value)
        {
            LVarValue lv;
            // Only strVal changes, so an existing numeric value survives. A new entry starts with
            // dVal 0.
            if (LocalVariables.TryGetValue(varName, out lv))
            {
                lv.strVal = value;
            }
            else
            {
                lv = new LVarValue(value);
                LocalVariables.Add(varName, lv);
            }
            return lv;
        }

        public static LVarValue AddOrUpdateLvar(String varName, double value)
        {
            LVarValue lv;
            if (LocalVariables.TryGetValue(varName, out lv))
            {
                lv.dVal = value;
            }
            else
            {
                lv = new LVarValue(value);
                LocalVariables.Add(varName, lv);
            }
            return lv;
        }

        public double GetValue(String varName, List<SimVar> allVars)
        {
            // Unlike GetStringValue, this returns 0 while processing is inactive, without touching
            // the cache.
            if(!MainWindow.ProcessingActive)
            {
                return 0.0;
            }
            try
            {
                LVarValue val;

                if (varName.StartsWith("(S:"))
                {
                    // Strips "(S:" and the closing character, so "(S:abc)" gives "abc". An empty
                    // script falls through to the cache lookup.
                    String script = varName.Substring(3, varName.Length - 4);
                    if (script.Length > 0)
                    {
                        return ScriptHandler.Instance.GetRemoteScriptDoubleValue(script);
                    }
                }

                // A dashed L-name without a comma is treated as the name of stored script code.
                // For example, "(L:my-script)" looks up "my-script"; if no code is found, the
                // cache is tried instead.
                if (varName.StartsWith("(L:") && varName.Contains("-") && !varName.Contains(","))
                {
                    String script = varName.Substring(3, varName.Length - 4);
                    String code = Definitions.Instance.GetScriptCode(script);
                    if (code.Length > 0)
                    {
                        return ScriptHandler.Instance.GetRemoteScriptDoubleValue(code);
                    }
                }
                
                // Local variables take precedence over simulator variables with the same name.
                if (LocalVariables.TryGetValue(varName, out val))
                {
                    return val.dVal;
                }
                else
                {
                    if (SimulatorVariablesByName.TryGetValue(varName, out val))
                    {
                        return val.dVal;
                    }
                }

                foreach (String str in ScriptVariableErrorList)
                {
                    if (str.Contains(varName) || varName.Contains(str))
                    {
                        return 0;
                    }
                }

                // With a list, every listed name that is not cached and not an "(S:" reference
                // goes into one space-separated command, so a single request can fill many
                // entries. Without a list, only varName is requested.
                if (allVars != null)
                {
                    String cmd = "";
                    foreach (SimVar var in allVars)
                    {
                        if (!var.var.StartsWith("(S:")
                            && !LocalVariables.ContainsKey(var.var)
                            && !SimulatorVariablesByName.ContainsKey(var.var))
                        {
                            cmd += var.var + " ";
                        }
                    }

                    ScriptHandler.Instance.ExecuteRemoteScriptCode(cmd);
                }
                else
                {
                    ScriptHandler.Instance.ExecuteRemoteScriptCode(varName);
                }

                // Blocks the calling thread for 150 ms on every cache miss.
                System.Threading.Thread.Sleep(150);

                if (LocalVariables.TryGetValue(varName, out val))
                {
                    return val.dVal;
                }
                else
                {
                    if (SimulatorVariablesByName.TryGetValue(varName, out val))
                    {
                        return val.dVal;
                    }
                }
            }
            catch { }

            // A failure, or a value still missing after the wait, gives 0.0, which cannot be told
            // apart from a real zero.
            return 0.0;
        }

        public double PullValue(String varName)
        {
            double result = 0.0;

            try
            {
                // Only undashed L-names qualify. The value is returned and reset to 0, so each
                // value is read once. An unknown name is registered as an empty-string entry with
                // dVal 0, and the call returns 0.
                if (varName.StartsWith("(L:") && !varName.Contains("-"))
                {
                    LVarValue val;
                    if (LocalVariables.TryGetValue(varName, out val))
                    {
                        result = val.dVal;
                        val.dVal = 0;
                    }
                    else
                    {
                        val = new LVarValue("");
                        LocalVariables.Add(varName, val);
                    }
                }
            }
            catch { }

            return result;
        }

        public String GetStringValue(String varName)
        {
            return GetStringValue(varName, null);
        }

        /// <summary>
        /// Mirrors GetValue but returns strVal, which can be null for entries set only numerically.
        /// It has no processing-active check and no error-list check, and it returns "" on failure.
        /// </summary>
        public String GetStringValue(String varName, List<SimStringVar> allVars)
        {
            try
            {
                LVarValue val;

                if (varName.StartsWith("(S:"))
                {
                    String script = varName.Substring(3, varName.Length - 4);
                    if (script.Length > 0)
                    {
                        return ScriptHandler.Instance.GetRemoteScriptStringValue(script);
                    }
                }

                if (varName.StartsWith("(L:") && varName.Contains("-") && !varName.Contains(","))
                {
                    String script = varName.Substring(3, varName.Length - 4);
                    String code = Definitions.Instance.GetScriptCode(script);
                    if (code.Length > 0)
                    {
                        return ScriptHandler.Instance.GetRemoteScriptStringValue(code);
                    }
                }
                
                if (LocalVariables.TryGetValue(varName, out val))
                {
                    return val.strVal;
                }
                else
                {
                    if (SimulatorVariablesByName.TryGetValue(varName, out val))
                    {
                        return val.strVal;
                    }
                }
                if (allVars != null)
                {
                    String cmd = "";
                    foreach (var var in allVars)
                    {
                        if (!var.var.StartsWith("(S:")
                            && !LocalVariables.ContainsKey(var.var)
                            && !SimulatorVariablesByName.ContainsKey(var.var))
                        {
                            cmd += var.var + " ";
                        }
                    }
                    ScriptHandler.Instance.ExecuteRemoteScriptCode(cmd);
                }
                else
                {
                    ScriptHandler.Instance.ExecuteRemoteScriptCode(varName);
                }

                System.Threading.Thread.Sleep(150);
                if (LocalVariables.TryGetValue(varName, out val))
                {
                    return val.strVal;
                }
                else
                {
                    if (SimulatorVariablesByName.TryGetValue(varName, out val))
                    {
                        return val.strVal;
                    }
                }
            }
            catch { }

            return "";
        }


        public String PullStringValue(String varName)
        {
            String result = "";

            try
            {
                // Unlike PullValue, the name must also contain a comma. The string is returned and
                // cleared to "", and unknown names are registered empty.
                if (varName.StartsWith("(L:") && !varName.Contains("-") && varName.Contains(","))
                {
                    LVarValue val;
                    if (LocalVariables.TryGetValue(varName, out val))
                    {
                        result = val.strVal;
                        val.strVal = "";
                    }
                    else
                    {
                        val = new LVarValue("");
                        LocalVariables.Add(varName, val);
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
