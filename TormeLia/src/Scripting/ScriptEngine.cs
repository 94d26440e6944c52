/*
 * Hosts a Windows Script Host language engine in-process through the Active Scripting COM
 * interfaces. The constructor creates the engine from its ProgID, picks the 32- or 64-bit parse
 * interface by pointer size and attaches a ScriptSite. Callers register objects with AddNamedItem,
 * add code with Parse, then call Run, which connects the engine and fetches its dispatch object;
 * only after that can Invoke call script functions by name. ScriptSite is the state shared with
 * the engine: it hands named objects back on request and keeps the last error text, which each
 * public method clears before its engine call and turns into an Exception afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace TormeLia.Scripting
{
    /// <summary>
    /// A Windows Script Host language engine (for example jscript or vbscript) driven through the
    /// Active Scripting COM interfaces. Creating it throws when the language has no engine on this
    /// machine; parse and run errors are thrown with the engine's own message.
    /// </summary>
    public class ScriptEngine : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, after which the object can no longer be used.
        /// </summary>
        private IActiveScript engine;
        /// <summary>
        /// Exactly one of the two parse fields is set, chosen in the constructor by process
        /// bitness; the two interfaces differ only in the width of the source context cookie.
        /// </summary>
        private IActiveScriptParse32 parse32;
        private IActiveScriptParse64 parse64;
        /// <summary>
        /// Lives as long as this object: it holds the named items the engine asks for and collects
        /// the error text that Parse, Run and Invoke read after each engine call.
        /// </summary>
        private ScriptSite site = new ScriptSite();
        /// <summary>
        /// The script's global IDispatch, filled by Run; Invoke binds to it late by method name, so
        /// it stays null until Run has succeeded.
        /// </summary>
        private object dispatch;

        /// <summary>
        /// language is a ProgID such as jscript; exceptions from the lookup are swallowed, so a
        /// malformed name ends in the same COMException as a language with no engine.
        /// </summary>
        public ScriptEngine(string language)
        {
            Type engineType = null;
            try
            {
                engineType = Type.GetTypeFromProgID(language);
            }
            catch
            {
            }
            if (engineType == null)
            {
                throw new COMException("No script engine for language " + language);
            }
            // The cast to IActiveScript queries the COM object for that interface and throws
            // InvalidCastException if it is not implemented.
            engine = (IActiveScript)Activator.CreateInstance(engineType);
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so only the parse
            // interface matching the process is queried.
            if (IntPtr.Size == 4)
            {
                parse32 = (IActiveScriptParse32)engine;
            }
            else
            {
                parse64 = (IActiveScriptParse64)engine;
            }
            // Attaches the host site through which the engine later asks for named items and
            // reports errors; InitNew then puts the engine into its initialized state, ready for
            // named items and code.
            engine.SetScriptSite(site);
            if (parse32 != null)
            {
                parse32.InitNew();
            }
            else
            {
                parse64.InitNew();
            }
        }

        /// <summary>
        /// Makes obj known to the script under name.
        /// </summary>
        public void AddNamedItem(string name, object obj)
        {
            // Stored before the engine is told about the name so GetItemInfo can find the object
            // whenever the engine asks for it; a second call with the same name replaces the
            // stored object.
            site.namedItems[name] = obj;
            // SCRIPTITEM_ISVISIBLE lets script code refer to the object by this name.
            engine.AddNamedItem(name, SCRIPTITEM_ISVISIBLE);
        }

        /// <summary>
        /// Adds the code to the engine. A syntax error throws with the engine's description and
        /// line.
        /// </summary>
        public void Parse(string code)
        {
            // Cleared first so an error text left over from an earlier call is not reported for
            // this one.
            site.lastError = null;
            try
            {
                // result and exInfo are not read; error details come through the site's
                // OnScriptError callback instead.
                object result;
                EXCEPINFO exInfo;
                if (parse32 != null)
                {
                    parse32.ParseScriptText(code, null, null, null, 0, 0, SCRIPTTEXT_ISVISIBLE, out result, out exInfo);
                }
                else
                {
                    parse64.ParseScriptText(code, null, null, null, 0, 0, SCRIPTTEXT_ISVISIBLE, out result, out exInfo);
                }
            }
            catch (COMException)
            {
                if (site.lastError != null)
                {
                    throw new Exception(site.lastError);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs the global code and connects the named items.
        /// </summary>
        public void Run()
        {
            site.lastError = null;
            try
            {
                // Moving to the connected state runs the parsed global code and hooks up the named
                // items; a script error there can come back as a COMException or only through
                // OnScriptError.
                engine.SetScriptState(SCRIPTSTATE_CONNECTED);
            }
            catch (COMException)
            {
                if (site.lastError != null)
                {
                    throw new Exception(site.lastError);
                }
                throw;
            }
            // Covers the case where SetScriptState returned normally but the site still recorded
            // an error.
            if (site.lastError != null)
            {
                throw new Exception(site.lastError);
            }
            // Taken here, on the thread that owns the engine, for calls from timer threads too.
            engine.GetScriptDispatch(null, out dispatch);
        }

        /// <summary>
        /// Calls a function of the script by name; Run must have been called.
        /// </summary>
        public object Invoke(string method, object[] args)
        {
            site.lastError = null;
            try
            {
                // InvokeMember on a COM object calls through IDispatch by name; the return value
                // is whatever the script function returns, converted from its VARIANT.
                return dispatch.GetType().InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, dispatch, args);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // An exception raised inside the script arrives wrapped in
                // TargetInvocationException; the site's formatted text is preferred, otherwise the
                // inner exception is thrown. Other exception types are not caught and reach the
                // caller as they are.
                if (site.lastError != null)
                {
                    throw new Exception(site.lastError);
                }
                throw ex.InnerException ?? ex;
            }
        }

        /// <summary>
        /// A second call does nothing because engine is null after the first.
        /// </summary>
        public void Dispose()
        {
            if (engine != null)
            {
                try
                {
                    // Close discards the engine's script state and the interface pointers it
                    // holds; the finally block drops the managed references even if Close throws.
                    engine.Close();
                }
                finally
                {
                    // Releases the wrapper's reference at once instead of at finalization; parse32
                    // and parse64 were cast from the same wrapper, so they are only cleared.
                    Marshal.ReleaseComObject(engine);
                    engine = null;
                    dispatch = null;
                    parse32 = null;
                    parse64 = null;
                }
            }
        }

        /// <summary>
        /// Active Scripting flag values, passed to AddNamedItem, ParseScriptText and SetScriptState
        /// and tested against GetItemInfo's returnMask.
        /// </summary>
        private const uint SCRIPTITEM_ISVISIBLE = 0x00000002;
        private const uint SCRIPTTEXT_ISVISIBLE = 0x00000002;
        private const uint SCRIPTSTATE_CONNECTED = 2;
        private const uint SCRIPTINFO_IUNKNOWN = 0x00000001;
        private const uint SCRIPTINFO_ITYPEINFO = 0x00000002;

        /// <summary>
        /// The host side of the engine: hands out the named items and keeps the last error.
        /// </summary>
        [ComVisible(true)]
        public class ScriptSite : IActiveScriptSite
        {
            /// <summary>
            /// Filled by AddNamedItem and read by GetItemInfo; names are matched by the
            /// dictionary's default, case-sensitive comparer.
            /// </summary>
            public Dictionary<string, object> namedItems = new Dictionary<string, object>();
            /// <summary>
            /// Set by OnScriptError and cleared at the start of Parse, Run and Invoke; null means
            /// no error was reported during the call.
            /// </summary>
            public string lastError;

            public void GetLCID(out int lcid)
            {
                // The engine uses this locale for its conversions; it follows the current culture
                // of the thread the engine calls back on.
                lcid = CultureInfo.CurrentCulture.LCID;
            }

            /// <summary>
            /// The engine calls this for each named item it needs; returnMask says whether it wants
            /// the object's IUnknown, its ITypeInfo or both, each written into the first slot of a
            /// one-element array.
            /// </summary>
            public void GetItemInfo(string name, uint returnMask, IntPtr[] item, IntPtr[] typeInfo)
            {
                if (!namedItems.TryGetValue(name, out object obj))
                {
                    throw new COMException("Unknown item " + name, unchecked((int)0x8002802B)); // TYPE_E_ELEMENTNOTFOUND
                }
                if ((returnMask & SCRIPTINFO_IUNKNOWN) != 0 && item != null && item.Length > 0)
                {
                    // GetIUnknownForObject returns an added reference, which the engine owns from
                    // here on.
                    item[0] = Marshal.GetIUnknownForObject(obj);
                }
                if ((returnMask & SCRIPTINFO_ITYPEINFO) != 0 && typeInfo != null && typeInfo.Length > 0)
                {
                    // The type information is derived from the object's managed type through COM
                    // interop.
                    typeInfo[0] = Marshal.GetITypeInfoForType(obj.GetType());
                }
            }

            public void GetDocVersionString(out string version)
            {
                version = "1";
            }

            /// <summary>
            /// Notifications the host does not use; they are still needed because the engine may
            /// call every member of the interface.
            /// </summary>
            public void OnScriptTerminate(ref object result, ref EXCEPINFO exceptionInfo)
            {
            }

            public void OnStateChange(uint scriptState)
            {
            }

            public void OnScriptError(IActiveScriptError scriptError)
            {
                EXCEPINFO exInfo;
                scriptError.GetExceptionInfo(out exInfo);
                scriptError.GetSourcePosition(out uint context, out uint line, out int pos);
                // Only the latest error is kept, so a second error during the same call overwrites
                // the first; a missing description falls back to a fixed text.
                lastError = (exInfo.bstrDescription ?? "Script error") + " (line " + (line + 1) + ", char " + (pos + 1) + ")";
            }

            public void OnEnterScript()
            {
            }

            public void OnLeaveScript()
            {
            }
        }

        /// <summary>
        /// COM interface declarations: each Guid is the interface identifier, and because
        /// InterfaceIsIUnknown binds calls by vtable slot, the members must keep their order and
        /// none may be removed even when unused.
        /// </summary>
        [ComImport, Guid("BB1A2AE1-A4F9-11cf-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveScript
        {
            void SetScriptSite(IActiveScriptSite site);
            void GetScriptSite(ref Guid riid, out IntPtr site);
            void SetScriptState(uint state);
            void GetScriptState(out uint state);
            void Close();
            void AddNamedItem([MarshalAs(UnmanagedType.LPWStr)] string name, uint flags);
            void AddTypeLib(ref Guid typeLib, uint major, uint minor, uint flags);
            /// <summary>
            /// A null itemName asks for the dispatch of the global script namespace, which is what
            /// Run requests.
            /// </summary>
            void GetScriptDispatch([MarshalAs(UnmanagedType.LPWStr)] string itemName, [MarshalAs(UnmanagedType.IDispatch)] out object dispatch);
        }

        /// <summary>
        /// Used in 32-bit processes, where the source context cookie is 32 bits wide.
        /// </summary>
        [ComImport, Guid("BB1A2AE2-A4F9-11cf-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveScriptParse32
        {
            void InitNew();
            void AddScriptlet(IntPtr defaultName, IntPtr code, IntPtr itemName, IntPtr subItemName, IntPtr eventName, IntPtr delimiter, uint sourceContextCookie, uint startingLineNumber, uint flags, IntPtr name, IntPtr exceptionInfo);
            void ParseScriptText([MarshalAs(UnmanagedType.LPWStr)] string code, [MarshalAs(UnmanagedType.LPWStr)] string itemName, [MarshalAs(UnmanagedType.IUnknown)] object context, [MarshalAs(UnmanagedType.LPWStr)] string delimiter, uint sourceContextCookie, uint startingLineNumber, uint flags, out object result, out EXCEPINFO exceptionInfo);
        }

        /// <summary>
        /// The 64-bit counterpart; it differs from the 32-bit interface only in its ulong cookie
        /// parameters.
        /// </summary>
        [ComImport, Guid("C7EF7658-E1EE-480E-97EA-D52CB4D76D17"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveScriptParse64
        {
            void InitNew();
            void AddScriptlet(IntPtr defaultName, IntPtr code, IntPtr itemName, IntPtr subItemName, IntPtr eventName, IntPtr delimiter, ulong sourceContextCookie, uint startingLineNumber, uint flags, IntPtr name, IntPtr exceptionInfo);
            void ParseScriptText([MarshalAs(UnmanagedType.LPWStr)] string code, [MarshalAs(UnmanagedType.LPWStr)] string itemName, [MarshalAs(UnmanagedType.IUnknown)] object context, [MarshalAs(UnmanagedType.LPWStr)] string delimiter, ulong sourceContextCookie, uint startingLineNumber, uint flags, out object result, out EXCEPINFO exceptionInfo);
        }

        /// <summary>
        /// Implemented by ScriptSite; GetItemInfo's [Out] arrays carry the returned pointers back
        /// to the engine, one element each.
        /// </summary>
        [ComImport, Guid("DB01A1E3-A42B-11cf-8F20-00AA006BC7FC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveScriptSite
        {
            void GetLCID(out int lcid);
            void GetItemInfo([MarshalAs(UnmanagedType.LPWStr)] string name, uint returnMask, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] IntPtr[] item, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] IntPtr[] typeInfo);
            void GetDocVersionString([MarshalAs(UnmanagedType.BStr)] out string version);
            void OnScriptTerminate(ref object result, ref EXCEPINFO exceptionInfo);
            void OnStateChange(uint scriptState);
            void OnScriptError(IActiveScriptError scriptError);
            void OnEnterScript();
            void OnLeaveScript();
        }

        /// <summary>
        /// Handed to OnScriptError; GetSourceLineText is declared to keep the vtable layout but is
        /// not called.
        /// </summary>
        [ComImport, Guid("EAE1BA61-A4ED-11cf-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IActiveScriptError
        {
            void GetExceptionInfo(out EXCEPINFO exceptionInfo);
            void GetSourcePosition(out uint sourceContext, out uint lineNumber, out int charPosition);
            void GetSourceLineText([MarshalAs(UnmanagedType.BStr)] out string sourceLine);
        }
    }
}
