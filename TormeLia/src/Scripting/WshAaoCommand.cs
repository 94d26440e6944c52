/*
 * Exposes a COM-visible command object that scripts use to run code remotely through
 * ScriptHandler.Instance, read and write variables, and schedule callbacks. Reads check the
 * variable caches before falling back to a blocking remote fetch. Writes are built as code strings
 * of the form value then "(>name)". Timers are stored in the owning WshCall's activeTimeouts and
 * activeIntervals under a Guid id, which is returned to the script for cancelling, and every tick
 * calls WshCall.Execute with the stored method name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshAaoCommand : WshScriptVariable
    {
        public WshCall myCall;
        public WshAaoCommand(WshCall call) { myCall = call; }

        /// <summary>
        /// A null argument is sent as an empty string; execwait differs only in using the blocking
        /// ScriptHandler call.
        /// </summary>
        public void exec(string rpncode)
        {
            ScriptHandler.Instance.ExecuteRemoteScriptCode(rpncode??"");
        }

        public void execwait(string rpncode)
        {
            ScriptHandler.Instance.ExecuteRemoteScriptCodeBlocking(rpncode ?? "");
        }

        /// <summary>
        /// The name is wrapped in parentheses before lookup, so "L:X" is searched as "(L:X)".
        /// LocalVariables is tried before SimulatorVariablesByName, and only a miss in both
        /// triggers the blocking remote read.
        /// </summary>
        public double getnumval(string variable)
        {
            string remoteVarStr = "(" + variable + ")";
            if(!(SimVarCache.LocalVariables.TryGetValue(remoteVarStr, out LVarValue variableData)||
                SimVarCache.SimulatorVariablesByName.TryGetValue(remoteVarStr, out variableData)))
            {
                return ScriptHandler.Instance.GetRemoteDoubleValueBlocking(remoteVarStr);
            }
            return variableData.dVal;
        }

        /// <summary>
        /// Like getnumval, the lookups and the remote call use the parenthesised remoteVarStr,
        /// not the bare name.
        /// </summary>
        public string getstrval(string variable)
        {
            string remoteVarStr = "(" + variable + ")";
            if (!(SimVarCache.LocalVariables.TryGetValue(remoteVarStr, out LVarValue variableData) ||
                SimVarCache.SimulatorVariablesByName.TryGetValue(remoteVarStr, out variableData)))
            {
                return ScriptHandler.Instance.GetRemoteScriptStringValue(remoteVarStr);
            }
            return variableData.strVal;
        }

        public void setnumval(string variable, double value)
        {
            // Invariant culture keeps the decimal point as '.', so 1.5 for variable "L:X" yields
            // "1.5 (>L:X)".
            string rpncode = value.ToString(CultureInfo.InvariantCulture) + " (>" + variable +")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(rpncode);
        }

        public void setstrval(string variable, string value)
        {
            string rpncode = "'" + value + "' (>" + variable + ")";
            ScriptHandler.Instance.ExecuteRemoteScriptCode(rpncode);
        }

        public void sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public string setTimeout(string method, int milliseconds, params object[] prms)
        {
            // The tag packs id and method as "id|method", so Timeout_Tick can both invoke the
            // method and remove the dictionary entry using the tag alone.
            string timerId = Guid.NewGuid().ToString();
            WshTimerWrapper timeout = new WshTimerWrapper(milliseconds);
            timeout.tag = timerId + "|" + method;
            timeout.prms = prms;
            timeout.Tick += new WshTimerWrapper.Elapsed(Timeout_Tick);
            myCall.activeTimeouts.Add(timerId, timeout);
            timeout.Start();
            return timerId;
        }
        public void clearTimeout(string timerId)
        {
            // Unknown or already finished ids are ignored.
            if (myCall.activeTimeouts.TryGetValue(timerId, out WshTimerWrapper timeout))
            {
                timeout.Stop();
                myCall.activeTimeouts.Remove(timerId);
            }
        }
        private void Timeout_Tick(WshTimerWrapper sender)
        {
            // Stopped before the method runs, so the timeout acts once; the dictionary entry is
            // removed only after Execute returns.
            sender.Stop();
            string[] tags = sender.tag.Split('|');
            myCall.Execute(tags[1], sender.GetParameters());
            myCall.activeTimeouts.Remove(tags[0]);
        }
        public string setInterval(string method, int milliseconds, params object[] prms)
        {
            string timerId = Guid.NewGuid().ToString();
            WshTimerWrapper interval = new WshTimerWrapper(milliseconds);
            // Unlike setTimeout, only the method is tagged: nothing in Interval_Tick stops or
            // removes the timer, so only clearInterval with the returned id does.
            interval.tag = method;
            interval.Tick += new WshTimerWrapper.Elapsed(Interval_Tick);
            interval.prms = prms;
            myCall.activeIntervals.Add(timerId, interval);
            interval.Start();
            return timerId;
        }
        public void clearInterval(string timerId)
        {
            if (myCall.activeIntervals.TryGetValue(timerId, out WshTimerWrapper interval))
            {     
                interval.Stop();
                myCall.activeIntervals.Remove(timerId);
            }
        }
        private void Interval_Tick(WshTimerWrapper sender)
        {
            myCall.Execute(sender.tag, sender.GetParameters());
        }
    }
}
