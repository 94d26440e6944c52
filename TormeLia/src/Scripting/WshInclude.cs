/*
 * Loads another script as its own WshCall from a language and code string, then forwards named
 * method calls and Close to it.
 */
using System.Runtime.InteropServices;

namespace TormeLia.Scripting
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WshInclude
    {
        public WshCall myCall;

        public WshInclude(string language, string code)
        {
            myCall = new WshCall(language, code);
        }

        public void Close()
        {
            myCall.Close();
        }

        public object call(string method, params object[] prms)
        {
            // An empty parameter list is passed to Execute as null rather than as an empty array.
            return myCall.Execute(method, (prms == null || prms.Length == 0) ? null : prms);
        }
    }
}
