/*
 * Checks a script for syntax errors by rewriting its custom markup into plain script text and
 * parsing the result with a ScriptEngine. ValidateScript runs AddInserts, AddIncludes, AddVariable
 * once per header from WshCall.varGetHeaders, AddArrays for numeric and string arrays, and
 * AddHashMaps, feeding each pass the text returned by the previous one. The variable, array and
 * hashmap passes share one sVars dictionary and one ref counter, so each distinct token becomes a
 * unique identifier SV1, SV2 and so on. Each pass swallows its own exceptions and returns whatever
 * it had rewritten so far. The ComVisible Eval classes at the end are the objects those passes
 * record for each token.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TormeLia.Scripting
{
    public class WindowsScriptValidate
    {
        Definitions profile = Definitions.Instance;

        public void Close()
        {
        }

        /// <summary>
        /// Returns true only if every rewrite pass and Parse finish without throwing. Otherwise the
        /// exception message is appended to errList and false is returned, so the caller collects
        /// one message per failed validation.
        /// </summary>
        public bool ValidateScript(string language, string code, List<string> errList)
        {
            ScriptEngine engine = new ScriptEngine(language);

            try
            {
                string newCode = code;

                // Inserts go first so that text pulled in from another script is also scanned for
                // include tags and variable tokens.
                newCode = AddInserts(newCode);

                Dictionary<string, WshIncludeEval> includes = new Dictionary<string, WshIncludeEval>();
                newCode = AddIncludes(newCode, includes);

                Dictionary<string, WshScriptVariableEval> sVars = new Dictionary<string, WshScriptVariableEval>();

                // Starts at 1 and is passed by ref, so numbering continues across every pass: a
                // first scalar token becomes SV1, and a later array token might become SV2.
                int sIdx = 1;

                // Each header pass searches the text already rewritten by earlier passes, so text
                // substituted earlier is not matched again by a later header.
                foreach (string vh in WshCall.varGetHeaders)
                {
                    newCode = AddVariable(newCode, vh, sVars, ref sIdx);
                }

                newCode = AddArrays(newCode, "(NUMARR:", sVars, ref sIdx);
                newCode = AddArrays(newCode, "(STRARR:", sVars, ref sIdx);
                newCode = AddHashMaps(newCode, "(HASHMAP:", sVars, ref sIdx);

                // The parse is the actual check, and a syntax error surfaces as an exception
                // caught below.
                engine.Parse(newCode);

                return true;
            }
            catch (Exception ex)
            {
                errList.Add(ex.Message);
                return false;
            }
            finally
            {
                // Runs on both the success and failure paths. Errors from Dispose are swallowed so
                // they cannot replace the return value or the message already added.
                if (engine != null)
                {
                    try
                    {
                        engine.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each tag of the form &lt;insert src="name"&gt; with the text of the named
        /// script, taken from the loaded definitions first and otherwise from a file under
        /// scriptsPath. A tag whose script cannot be found is left unchanged.
        /// </summary>
        internal string AddInserts(string scriptStr)
        {
            string retval = scriptStr;

            try
            {
                if (scriptStr != null)
                {
                    // Positions are found in the original scriptStr while replacements are made in
                    // retval, so the indices stay valid, and inserted text is not rescanned for
                    // further insert tags.
                    int bIdx = scriptStr.IndexOf("<insert");
                    while (bIdx >= 0)
                    {
                        // The tag ends at the first '>' after "<insert". Without one, Substring
                        // throws and the catch returns the text rewritten so far.
                        int eIdx = scriptStr.IndexOf(">", bIdx);

                        string scriptName = scriptStr.Substring(bIdx, eIdx - bIdx + 1);

                        // The tag starts with '<', so a real match is never at index 0. For
                        // example, in <insert src="a.js"> sIdx is 8 and the value starts at 13.
                        // The closing quote is found at 17, which gives "a.js".
                        int sIdx = scriptName.IndexOf("src=\"");
                        if (sIdx > 0)
                        {
                            int eIdx1 = scriptName.IndexOf("\"", sIdx + 6);

                            string scriptFile = scriptName.Substring(sIdx + 5, eIdx1 - (sIdx + 5));

                            // Is this script already defined and loaded?
                            Script script = Definitions.Instance.GetScript(scriptFile);
                            string foundScriptStr = null;

                            if (script != null)
                            {
                                foundScriptStr = script.script;
                            }
                            else
                            {
                                // Else need to look for script file and load it
                                string filespec = Path.Combine(Definitions.Instance.scriptsPath, scriptFile);
                                if (File.Exists(filespec))
                                {
                                    foundScriptStr = File.ReadAllText(filespec);
                                }
                            }

                            // Found a script to insert?
                            if (foundScriptStr != null)
                            {
                                // A loaded script that starts with a "(WSH:" header has everything
                                // up to its first ')' dropped, so only the script body is
                                // inserted.
                                if (foundScriptStr.StartsWith("(WSH:"))
                                {
                                    int rpIdx = foundScriptStr.IndexOf(")");
                                    foundScriptStr = foundScriptStr.Substring(rpIdx + 1);
                                }

                                // Replace swaps every identical copy of the tag at once, so later
                                // matches of the same tag find nothing left to change in retval.
                                retval = retval.Replace(scriptName, foundScriptStr);
                            }
                        }

                        // Scanning resumes after this tag's '>' in the original text.
                        bIdx = scriptStr.IndexOf("<insert", eIdx);
                    }
                }
            }
            catch
            {
            }

            return retval;
        }

        /// <summary>
        /// Removes every &lt;include ...&gt; tag from the text. Each well-formed tag whose script
        /// can be found is recorded in includes under its alias as a WshIncludeEval.
        /// </summary>
        private string AddIncludes(string scriptStr, Dictionary<string, WshIncludeEval> includes)
        {
            string retval = scriptStr;

            try
            {
                int bIdx = retval.IndexOf("<include");
                while (bIdx >= 0)
                {
                    int eIdx = retval.IndexOf(">", bIdx);

                    string includeName = retval.Substring(bIdx, eIdx - bIdx + 1);
                    // Splitting on double quotes turns <include src="x.js" lang="JScript"
                    // alias="x"> into seven pieces, with attribute names at even indices and
                    // values at the odd index after them. Any other piece count means the tag is
                    // not parsed, but it is still removed.
                    string[] pieces = includeName.Split('\"');

                    if (pieces.Length == 7)
                    {
                        string scriptFile = null;
                        string scriptLanguage = null;
                        string scriptAlias = null;

                        // Stopping at 6 keeps pieces[i + 1] in range, and checking every piece
                        // lets the three attributes appear in any order.
                        for (int i = 0; i < 6; i++)
                        {
                            if (pieces[i].Contains("src="))
                            {
                                scriptFile = pieces[i + 1];
                            }
                            else if (pieces[i].Contains("lang="))
                            {
                                scriptLanguage = pieces[i + 1];
                            }
                            else if (pieces[i].Contains("alias="))
                            {
                                scriptAlias = pieces[i + 1];
                            }
                        }

                        // All three attributes are required; if any one is missing, the tag is
                        // simply deleted.
                        if (scriptFile != null && scriptLanguage != null && scriptAlias != null)
                        {
                            // Is this script already defined and loaded?
                            Script script = Definitions.Instance.GetScript(scriptFile);
                            string foundScriptStr = null;

                            if (script != null)
                            {
                                foundScriptStr = script.script;
                            }
                            else
                            {
                                // Else need to look for script file and load it
                                string filespec = Path.Combine(Definitions.Instance.scriptsPath, scriptFile);
                                if (File.Exists(filespec))
                                {
                                    foundScriptStr = File.ReadAllText(filespec);
                                }
                            }

                            // Found a script to include?
                            if (foundScriptStr != null)
                            {
                                // The same "(WSH:" header stripping as in AddInserts, applied
                                // before the include is recorded.
                                if (foundScriptStr.StartsWith("(WSH:"))
                                {
                                    int rpIdx = foundScriptStr.IndexOf(")");
                                    foundScriptStr = foundScriptStr.Substring(rpIdx + 1);
                                }

                                // When two tags use the same alias, the first one found is kept.
                                if (!includes.ContainsKey(scriptAlias))
                                {
                                    WshIncludeEval include = new WshIncludeEval(scriptLanguage, foundScriptStr);
                                    includes.Add(scriptAlias, include);
                                }
                            }
                        }
                    }

                    // The tag is removed whether or not it was valid, so the parsed text never
                    // contains include markup.
                    retval = retval.Replace(includeName, "");

                    // The search restarts at bIdx rather than past the tag, because removing the
                    // tag shifted the following text back to that position.
                    bIdx = retval.IndexOf("<include", bIdx);
                }
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Replaces each token that starts with varHeader and ends at the next ')' with an SVn
        /// identifier, and records a matching Eval object in sVars under the full token text.
        /// </summary>
        private string AddVariable(string scriptStr, string varHeader, Dictionary<string, WshScriptVariableEval> sVars, ref int sIdx)
        {
            string retval = scriptStr;

            try
            {
                if (scriptStr != null)
                {
                    int bIdx = scriptStr.IndexOf(varHeader);
                    while (bIdx >= 0)
                    {
                        int eIdx = scriptStr.IndexOf(")", bIdx);

                        string varName = scriptStr.Substring(bIdx, eIdx - bIdx + 1);

                        // A token already in sVars needs no work, because the earlier Replace
                        // rewrote every copy of it.
                        if (!sVars.ContainsKey(varName))
                        {
                            // For example, "(L:Speed)" and "(L:Name, String)" are internal
                            // variables, while "(L:Alt, Number)" has a comma but no ", String", so
                            // it falls through to the sim-variable branch below.
                            if ((varName.StartsWith("(L:") && (varName.Contains(", String") || !varName.Contains(","))))
                            {
                                // Is an internal variable
                                WshInternalVariableEval iVar = new WshInternalVariableEval();
                                if (varName.Contains(", String"))
                                {
                                    iVar.variable = new LVarValue("");
                                }
                                else
                                {
                                    iVar.variable = new LVarValue(1);
                                }
                                sVars.Add(varName, iVar);

                                // The post-increment hands out the current number. A string token
                                // becomes, for example, SV3.sVal and a numeric one SV3.dVal, so
                                // the script reads the matching property.
                                string isVar = "SV" + sIdx++;
                                if (varName.Contains(", String"))
                                {
                                    isVar += ".sVal";
                                }
                                else
                                {
                                    isVar += ".dVal";
                                }

                                retval = retval.Replace(varName, isVar);
                            }
                            else if (varName.StartsWith("(K:") || varName.StartsWith("(CMD:"))
                            {
                                // Is a sim event
                                WshSimEventEval sVar = new WshSimEventEval();
                                sVar.evtname = varName;
                                sVars.Add(varName, sVar);

                                string isVar = "SV" + sIdx++;

                                retval = retval.Replace(varName, isVar);
                            }
                            else
                            {
                                // Is a SimVar - or - Out of scope variable - treat as a SimVar
                                WshSimVariableEval sVar = new WshSimVariableEval();
                                // The numeric LVarValue carries the raw token in varStr. The .sVal
                                // or .dVal suffix below is still chosen from whether the token
                                // contains ", String".
                                LVarValue tempVar = new LVarValue(1);
                                tempVar.varStr = varName;
                                sVar.variable = tempVar;
                                sVars.Add(varName, sVar);

                                string isVar = "SV" + sIdx++;
                                if (varName.Contains(", String"))
                                {
                                    isVar += ".sVal";
                                }
                                else
                                {
                                    isVar += ".dVal";
                                }

                                retval = retval.Replace(varName, isVar);
                            }
                        }

                        // The scan continues in the original text from this token's ')', so
                        // positions are unaffected by the replacements in retval.
                        bIdx = scriptStr.IndexOf(varHeader, eIdx);
                    }
                }
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Replaces each token that starts with arrHeader with a bare SVn and records an array Eval
        /// backed by an empty stack.
        /// </summary>
        private string AddArrays(string scriptStr, string arrHeader, Dictionary<string, WshScriptVariableEval> sVars, ref int sIdx)
        {
            string retval = scriptStr;

            try
            {
                if (scriptStr != null)
                {
                    int bIdx = scriptStr.IndexOf(arrHeader);
                    while (bIdx >= 0)
                    {
                        int eIdx = scriptStr.IndexOf(")", bIdx);

                        string varName = scriptStr.Substring(bIdx, eIdx - bIdx + 1);

                        if (!sVars.ContainsKey(varName))
                        {
                            WshSimArrayEval sVar;
                            // "(NUMARR:" selects the numeric Eval and NumericalStack; any other
                            // header selects the string versions.
                            if (arrHeader.Equals("(NUMARR:"))
                            {
                                sVar = new WshSimNumArrayEval();
                            }
                            else
                            {
                                sVar = new WshSimStringArrayEval();
                            }

                            InternalStack iStack = null;

                            if (arrHeader.Equals("(NUMARR:"))
                            {
                                iStack = new NumericalStack();
                            }
                            else
                            {
                                iStack = new StringStack();
                            }

                            // Each recorded array starts with capacity set to 0.
                            iStack.capacity = 0;

                            sVar.stack = iStack;

                            sVars.Add(varName, sVar);

                            string isVar = "SV" + sIdx++;
                            retval = retval.Replace(varName, isVar);
                        }

                        bIdx = scriptStr.IndexOf(arrHeader, eIdx);
                    }
                }
            }
            catch { }

            return retval;
        }

        /// <summary>
        /// Same scan-and-replace scheme as AddArrays, except that each distinct token is backed by
        /// its own new empty string-to-string dictionary.
        /// </summary>
        private string AddHashMaps(string scriptStr, string arrHeader, Dictionary<string, WshScriptVariableEval> sVars, ref int sIdx)
        {
            string retval = scriptStr;

            try
            {
                if (scriptStr != null)
                {
                    int bIdx = scriptStr.IndexOf(arrHeader);
                    while (bIdx >= 0)
                    {
                        int eIdx = scriptStr.IndexOf(")", bIdx);

                        string varName = scriptStr.Substring(bIdx, eIdx - bIdx + 1);

                        if (!sVars.ContainsKey(varName))
                        {
                            WshSimHashMapEval sVar = new WshSimHashMapEval();
                            sVar.hashMap = new Dictionary<string, string>();

                            sVars.Add(varName, sVar);

                            string isVar = "SV" + sIdx++;

                            retval = retval.Replace(varName, isVar);
                        }

                        bIdx = scriptStr.IndexOf(arrHeader, eIdx);
                    }
                }
            }
            catch { }

            return retval;
        }
    }

    // =============================================================================

    [ComVisible(true)]
    public abstract class WshScriptVariableEval
    {
    }

    /// <summary>
    /// Object recorded by AddVariable for internal-variable tokens, holding a string LVarValue for
    /// ", String" tokens and a numeric one otherwise.
    /// </summary>
    [ComVisible(true)]
    public class WshInternalVariableEval : WshScriptVariableEval
    {
        public LVarValue variable { get; set; }

        public double dVal
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }
        public string sVal
        {
            get { return ""; }

            set
            {
            }
        }
    }

    /// <summary>
    /// Recorded by AddVariable for sim-variable and other tokens. Its variable holds an LVarValue
    /// whose varStr is the token text.
    /// </summary>
    [ComVisible(true)]
    public class WshSimVariableEval : WshScriptVariableEval
    {
        public LVarValue variable { get; set; }
        public String varStr { get; set; }

        public double dVal
        {
            get
            {
                return 0;
            }

            set
            {
            }
        }
        public string sVal
        {
            get { return ""; }

            set
            {
            }
        }
    }

    [ComVisible(true)]
    public class WshAaoCommandEval : WshScriptVariableEval
    {
        public void exec(string rpncode)
        {
        }

        public void execwait(string rpncode)
        {
        }

        public void sleep(int milliseconds)
        {
        }

        /// <summary>
        /// Each call returns a newly generated GUID string as the timer id, so two calls never
        /// share an id.
        /// </summary>
        public string setTimeout(string method, int milliseconds)
        {
            // Generate a guid
            return Guid.NewGuid().ToString();
        }

        public void clearTimeout(string timerId)
        {
        }

        public string setInterval(string method, int milliseconds)
        {
            // Generate a guid
            return Guid.NewGuid().ToString();
        }

        public void clearInterval(string timerId)
        {
        }
    }

    /// <summary>
    /// evtname holds the full token text, such as the "(K:" or "(CMD:" form found by AddVariable.
    /// </summary>
    [ComVisible(true)]
    public class WshSimEventEval : WshScriptVariableEval
    {
        public string evtname;

        public void exec(double value)
        {
        }
    }

    [ComVisible(true)]
    public class WshSimArrayEval : WshScriptVariableEval
    {
        /// <summary>
        /// Set by AddArrays to a NumericalStack or StringStack depending on the subclass chosen.
        /// </summary>
        public InternalStack stack { get; set; }
    }

    [ComVisible(true)]
    public class WshSimNumArrayEval : WshSimArrayEval
    {
        public void push(double val)
        {
        }

        public double pop()
        {
            return 0;
        }

        public double peek()
        {
            return 0;
        }

        public double get(int index)
        {
            return 0;
        }

        public void set(int index, double val)
        {
        }

        public double sum()
        {
            return 0;
        }

        public double avg()
        {
            return 0;
        }

        public int findValue(double val)
        {
            return 0;
        }

        public void clear()
        {
        }

        public int count()
        {
            return 0;
        }

        public void reverse()
        {
        }

        public void sortasc()
        {
        }

        public void sortdesc()
        {
        }
    }

    [ComVisible(true)]
    public class WshSimStringArrayEval : WshSimArrayEval
    {
        public void push(string val)
        {
        }

        public string pop()
        {
            return "";
        }

        public string peek()
        {
            return "";
        }

        public string get(int index)
        {
            return "";
        }

        public void set(int index, string val)
        {
        }

        public string sum()
        {
            return "";
        }

        public string avg()
        {
            return "";
        }

        public int findValue(string val)
        {
            return 0;
        }

        public void clear()
        {
        }

        public int count()
        {
            return 0;
        }

        public void reverse()
        {
        }

        public void sortasc()
        {
        }

        public void sortdesc()
        {
        }
    }

    [ComVisible(true)]
    public class WshSimHashMapEval : WshScriptVariableEval
    {
        /// <summary>
        /// Set by AddHashMaps to an empty dictionary for each distinct "(HASHMAP:" token.
        /// </summary>
        public Dictionary<string, string> hashMap { get; set; }

        public object mget(string objectKey)
        {
            return "";
        }

        public void mset(string objectKey, string objectValue)
        {
        }

        public void mrem(string objectKey)
        {
        }

        public void mclr(string objectKey)
        {
        }

        public int mexist(string objectKey)
        {
            return 0;
        }
    }

    /// <summary>
    /// Created by AddIncludes, one per distinct alias, from the include's language and its script
    /// body after header stripping.
    /// </summary>
    [ComVisible(true)]
    public class WshIncludeEval
    {
        public WshCall myCall;

        public WshIncludeEval(string language, string code)
        {
        }

        public void Close()
        {
        }

        public object call(string method, object param1 = null, object param2 = null, object param3 = null, object param4 = null, object param5 = null, object param6 = null, object param7 = null, object param8 = null)
        {
            return null;
        }
    }
}
