/*
 * ScriptHandler holds one shared ScriptHandlerWorker in a static field that stays null until
 * assigned; AUTOSCRIPT_TYPE lists once, loop and finally modes.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Web;
using System.Windows.Threading;
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;
using System.Collections.Concurrent;

namespace TormeLia.Scripting
{
    public static class ScriptHandler
    {
        public static ScriptHandlerWorker Instance;
    }

    public enum AUTOSCRIPT_TYPE {
        ONCE,
        LOOP,
        FINALLY
    }
}
