/*
 * Lets a script trigger a named simulator event by sending a value and the event name as remote
 * code.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshSimEvent : WshScriptVariable
    {
        public string evtname;

        public void exec(double value)
        {
            // Substring(1) drops the first character of evtname, so "(K:X)" with value 2 gives "2
            // (>K:X)".
            ScriptHandler.Instance.ExecuteRemoteScriptCode(value.ToString(CultureInfo.InvariantCulture) + " (>" + evtname.Substring(1));
        }
    }
}
