/*
 * Runs script text through cached WshCall objects and exposes internal variables to scripts over
 * COM. ProcessScript looks up a WshCall by its exact code text, creating and caching one on first
 * use, and then executes the requested method with the given arguments. The cache is static, so
 * every WindowsScriptHost instance shares it, and Close on any instance closes and drops all of
 * them. WshInternalVariable forwards its dVal and sVal properties to an LVarValue.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace TormeLia.Scripting
{
    public class WindowsScriptHost
    {
        /// <summary>
        /// Keyed by the full code text rather than by a name, so two scripts with identical text
        /// share one WshCall.
        /// </summary>
        private static Dictionary<string, WshCall> activeScripts = new Dictionary<string, WshCall>();

        Definitions profile = Definitions.Instance;

        public void Close()
        {
            // An exception from one call's Close is swallowed so the remaining calls still get
            // closed before the cache is cleared.
            foreach (WshCall call in activeScripts.Values)
            {
                try
                {
                    call.Close();
                }
                catch { }
            }

            activeScripts.Clear();
        }

        /// <summary>
        /// Returns the script's result, or null when anything throws. In that case the message goes
        /// to the observer, to the clipboard when debug is set, and to the profile log.
        /// </summary>
        public object ProcessScript(string language, string code, string method, object[] args, ScriptObserver scriptObserver, bool debug)
        {
            try
            {
                WshCall call;

                // It's OK to have different scripts with the same name
                if (!activeScripts.TryGetValue(code, out call))
                {
                    call = new WshCall(language, code);
                    activeScripts.Add(code, call);
                }

                if (scriptObserver != null)
                {
                    // Show the script code in the observer window
                    scriptObserver.AddScriptString(code);
                }

                object retval = call.Execute(method, args);

                if (debug)
                {
                    // A fixed marker prefix is put in front of the code when debug is on, and the
                    // same marker appears in the error path below.
                    InternalClipboard.SetText("RPNDBG\n\r" + code);
                }

                return retval;
            }
            catch (Exception ex)
            {
                if (scriptObserver != null)
                {
                    // Show the exception in the observer window
                    scriptObserver.AddScriptString(ex.Message);
                }

                if (debug)
                {
                    InternalClipboard.SetText("RPNDBG\n\r" + ex.Message);
                }

                // This should be an uncommon event
                profile.logIt(ex.Message);
            }

            return null;
        }

    }

    // =============================================================================

    [ComVisible(true)]
    public abstract class WshScriptVariable
    {
    }

    [ComVisible(true)]
    public class WshInternalVariable : WshScriptVariable
    {
        /// <summary>
        /// Must be assigned before dVal or sVal is used, because both properties dereference it.
        /// </summary>
        public LVarValue variable { get; set; }

        public double dVal
        {
            get
            {
                return variable.dVal;
            }

            set
            {
                variable.dVal = value;
            }
        }
        public string sVal
        {
            get { return variable.strVal; }

            set
            {
                variable.strVal = value;
            }
        }
    }
}
