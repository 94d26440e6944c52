/*
 * Builds a live script from source text and runs it once. Inserts are expanded, include tags
 * become loaded side scripts, and every variable reference is replaced by a named object before
 * the engine parses and runs the result. The constructor registers these objects and the AaoCmd
 * command object with the engine. Execute then calls functions of the running script by name.
 * Close stops the timers held in the two public dictionaries, closes the includes and disposes the
 * engine; the constructor also calls it when construction fails.
 */
using System.Collections.Generic;
using System.IO;

namespace TormeLia.Scripting
{
    /// <summary>
    /// One loaded Windows Script Host script. Inserts and includes are expanded and every simulator
    /// or local reference becomes an object named SV1, SV2 and so on, in the same way
    /// WindowsScriptValidate rewrites a script for checking; here the objects are the live ones.
    /// The script reaches the program through the object AaoCmd.
    /// </summary>
    public class WshCall
    {
        /// <summary>
        /// This order sets the SV numbering: every L: reference is numbered first, then A:, and so
        /// on, and the array and map prefixes come after all of these.
        /// </summary>
        public static readonly string[] varGetHeaders = { "(L:", "(A:", "(E:", "(P:", "(H:", "(B:", "(C:", "(Z:", "(K:", "(CMD:" };

        public Dictionary<string, WshTimerWrapper> activeTimeouts = new Dictionary<string, WshTimerWrapper>();
        public Dictionary<string, WshTimerWrapper> activeIntervals = new Dictionary<string, WshTimerWrapper>();

        /// <summary>
        /// The engine is owned by this object; Close disposes it and sets it to null, so a second
        /// Close skips it.
        /// </summary>
        private ScriptEngine engine;
        /// <summary>
        /// Holds every WshInclude that AddIncludes created, so Close can shut them down.
        /// </summary>
        private List<WshInclude> includes = new List<WshInclude>();

        /// <summary>
        /// Throws when the language has no engine or the code does not parse or run; the caller
        /// then gets no object.
        /// </summary>
        public WshCall(string language, string code)
        {
            // The engine is created before the try, so a failure here goes straight to the caller.
            engine = new ScriptEngine(language);
            try
            {
                // Both the include step and the variable step fill this map, and all its entries
                // are registered with the engine in one pass.
                Dictionary<string, object> items = new Dictionary<string, object>();
                string newCode = new WindowsScriptValidate().AddInserts(code);
                newCode = AddIncludes(newCode, items);

                // sIdx is passed by ref through every AddVariables call, so SV names stay unique
                // across headers: two L: references and one A: reference become SV1, SV2 and SV3.
                int sIdx = 1;
                foreach (string vh in varGetHeaders)
                {
                    newCode = AddVariables(newCode, vh, items, ref sIdx);
                }
                newCode = AddVariables(newCode, "(NUMARR:", items, ref sIdx);
                newCode = AddVariables(newCode, "(STRARR:", items, ref sIdx);
                newCode = AddVariables(newCode, "(HASHMAP:", items, ref sIdx);

                // Every named item is registered before Parse, so the parsed code can refer to
                // them.
                engine.AddNamedItem("AaoCmd", new WshAaoCommand(this));
                foreach (KeyValuePair<string, object> item in items)
                {
                    engine.AddNamedItem(item.Key, item.Value);
                }
                engine.Parse(newCode);
                engine.Run();
            }
            catch
            {
                // Close releases whatever was already created (includes and the engine); the bare
                // throw keeps the original exception.
                Close();
                throw;
            }
        }

        public object Execute(string method, object[] args)
        {
            // Calls a function of the script that the constructor has already run, passing args.
            return engine.Invoke(method, args);
        }

        /// <summary>
        /// Stops the script's timers, closes its includes and releases the engine.
        /// </summary>
        public void Close()
        {
            // Each timer is stopped before the dictionary is cleared, so none keeps firing after
            // its entry is gone.
            foreach (WshTimerWrapper t in activeTimeouts.Values)
            {
                t.Stop();
            }
            activeTimeouts.Clear();
            foreach (WshTimerWrapper t in activeIntervals.Values)
            {
                t.Stop();
            }
            activeIntervals.Clear();
            foreach (WshInclude inc in includes)
            {
                // Each include is closed in its own try, so one failure does not stop the others
                // from closing.
                try
                {
                    inc.Close();
                }
                catch { }
            }
            includes.Clear();
            if (engine != null)
            {
                engine.Dispose();
                engine = null;
            }
        }

        /// <summary>
        /// &lt;include src="file" lang="language" alias="name"&gt; loads the script under the alias,
        /// which the code calls as name.call("method", ...). The tag itself is removed.
        /// </summary>
        private string AddIncludes(string scriptStr, Dictionary<string, object> items)
        {
            string retval = scriptStr;
            int bIdx = retval.IndexOf("<include");
            while (bIdx >= 0)
            {
                int eIdx = retval.IndexOf(">", bIdx);
                // The tag runs from "<include" through the first ">" after it.
                string includeName = retval.Substring(bIdx, eIdx - bIdx + 1);
                // A tag with three quoted attributes splits into seven pieces: <include src="a.js"
                // lang="x" alias="a"> gives "<include src=", "a.js", " lang=", "x", " alias=",
                // "a", ">". Each value follows the piece that names it, so the attributes may come
                // in any order.
                string[] pieces = includeName.Split('\"');
                if (pieces.Length == 7)
                {
                    string scriptFile = null;
                    string scriptLanguage = null;
                    string scriptAlias = null;
                    for (int i = 0; i < 6; i++)
                    {
                        if (pieces[i].Contains("src=")) scriptFile = pieces[i + 1];
                        else if (pieces[i].Contains("lang=")) scriptLanguage = pieces[i + 1];
                        else if (pieces[i].Contains("alias=")) scriptAlias = pieces[i + 1];
                    }
                    // An alias that is already present is skipped, so a second include with the
                    // same alias leaves the first script in place.
                    if (scriptFile != null && scriptLanguage != null && scriptAlias != null && !items.ContainsKey(scriptAlias))
                    {
                        string foundScriptStr = null;
                        // A defined script with this name is used first; only when there is none
                        // is the file read from scriptsPath.
                        Script script = Definitions.Instance.GetScript(scriptFile);
                        if (script != null)
                        {
                            foundScriptStr = script.script;
                        }
                        else
                        {
                            string filespec = Path.Combine(Definitions.Instance.scriptsPath, scriptFile);
                            if (File.Exists(filespec))
                            {
                                foundScriptStr = File.ReadAllText(filespec);
                            }
                        }
                        if (foundScriptStr != null)
                        {
                            // A leading "(WSH:...)" header is cut through its first ')', leaving
                            // only the code: "(WSH:x)code" becomes "code".
                            if (foundScriptStr.StartsWith("(WSH:"))
                            {
                                foundScriptStr = foundScriptStr.Substring(foundScriptStr.IndexOf(")") + 1);
                            }
                            WshInclude include = new WshInclude(scriptLanguage, foundScriptStr);
                            includes.Add(include);
                            items.Add(scriptAlias, include);
                        }
                    }
                }
                // The tag is removed whether or not it loaded. Searching again from bIdx finds the
                // next tag, which has now moved into this position.
                retval = retval.Replace(includeName, "");
                bIdx = retval.IndexOf("<include", bIdx);
            }
            return retval;
        }

        /// <summary>
        /// Replaces each reference starting with header, up to its ')', by a new SVn object:
        /// local variables and sim variables get .dVal or .sVal, events, arrays and maps are used
        /// by their members.
        /// </summary>
        private string AddVariables(string scriptStr, string header, Dictionary<string, object> items, ref int sIdx)
        {
            string retval = scriptStr;
            // Maps each reference already replaced to its SV name, so a repeated reference gets
            // only one object.
            Dictionary<string, string> done = new Dictionary<string, string>();
            int bIdx = scriptStr.IndexOf(header);
            while (bIdx >= 0)
            {
                // The scan reads the unchanged scriptStr while replacements go into retval, so the
                // positions found here stay valid; a reference with no closing ')' ends the scan.
                int eIdx = scriptStr.IndexOf(")", bIdx);
                if (eIdx < 0)
                {
                    break;
                }
                string varName = scriptStr.Substring(bIdx, eIdx - bIdx + 1);
                if (!done.ContainsKey(varName))
                {
                    string svName = "SV" + sIdx++;
                    // ", String" selects the string member and anything else the numeric one:
                    // "(L:x, String)" becomes SVn.sVal and "(A:y, Number)" becomes SVn.dVal.
                    string suffix = varName.Contains(", String") ? ".sVal" : ".dVal";
                    object item;
                    // inner is the text between the header and the closing ')': "(NUMARR:buf:10)"
                    // gives "buf:10".
                    string inner = varName.Substring(header.Length, varName.Length - header.Length - 1);
                    if (header == "(NUMARR:" || header == "(STRARR:")
                    {
                        // "buf:10" gives the name buf and capacity 10. A stack that already has
                        // that name is reused, so scripts that use the same name share its data; a
                        // new stack without a capacity gets 0.
                        string[] parts = inner.Split(':');
                        InternalStack stack;
                        if (!RPNGlobal.internalStacks.TryGetValue(parts[0], out stack))
                        {
                            stack = header == "(NUMARR:" ? (InternalStack)new NumericalStack() : new StringStack();
                            stack.capacity = parts.Length > 1 ? int.Parse(parts[1]) : 0;
                            RPNGlobal.internalStacks.Add(parts[0], stack);
                        }
                        WshSimArray arr = header == "(NUMARR:" ? (WshSimArray)new WshSimNumArray() : new WshSimStringArray();
                        arr.stack = stack;
                        item = arr;
                        suffix = "";
                    }
                    else if (header == "(HASHMAP:")
                    {
                        Dictionary<string, string> map;
                        // Maps are shared by name in the same way, through
                        // RPNGlobal.internalHashMaps.
                        if (!RPNGlobal.internalHashMaps.TryGetValue(inner, out map))
                        {
                            map = new Dictionary<string, string>();
                            RPNGlobal.internalHashMaps.Add(inner, map);
                        }
                        item = new WshSimHashMap { hashMap = map };
                        suffix = "";
                    }
                    else if (varName.StartsWith("(L:") && (varName.Contains(", String") || !varName.Contains(",")))
                    {
                        LVarValue lv;
                        if (!SimVarCache.LocalVariables.TryGetValue(varName, out lv))
                        {
                            lv = varName.Contains(", String") ? SimVarCache.AddOrUpdateLvar(varName, "") : SimVarCache.AddOrUpdateLvar(varName, 0d);
                        }
                        item = new WshInternalVariable { variable = lv };
                    }
                    else if (varName.StartsWith("(K:") || varName.StartsWith("(CMD:"))
                    {
                        // Events and commands get no value suffix; the script calls the object's
                        // members.
                        item = new WshSimEvent { evtname = varName };
                        suffix = "";
                    }
                    else
                    {
                        WshSimVariable sv = new WshSimVariable { varStr = varName };
                        // Without a ScriptHandler instance the object keeps only the reference
                        // text and has no variable.
                        if (ScriptHandler.Instance != null)
                        {
                            sv.variable = ScriptHandler.Instance.InitializeVariable(varName);
                        }
                        item = sv;
                    }
                    items.Add(svName, item);
                    done.Add(varName, svName);
                    // Every occurrence in the result is replaced at once, which is why done skips
                    // later copies of the same reference.
                    retval = retval.Replace(varName, svName + suffix);
                }
                bIdx = scriptStr.IndexOf(header, eIdx);
            }
            return retval;
        }
    }
}
