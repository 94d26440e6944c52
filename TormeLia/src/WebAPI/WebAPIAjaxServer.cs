/*
 * Runs a small HTTP server on HttpListener through which browser pages send commands, set and read
 * variables, and fetch files. Start loads the embedded AaoWebApi.js into the static virtualFiles
 * map, starts a 100 ms timer and arms an accept loop; WebRequestCallback re-arms it and hands each
 * context to ProcessRequest. ProcessRequest answers JSON command objects, the btn, axis and conn
 * queries, and GET requests for virtual or disk files. The timer moves queued WebApiCommand items
 * into per-device lists in sendCommands, which the device's next JSON request drains; setting
 * _stop makes a later tick call Stop.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Web;
using TormeLia.Scripting;

namespace TormeLia.WebAPI
{
    public class WebAPIAjaxServer
    {
        /// <summary>
        /// Static and shared by every instance; items wait here until a tick of an instance started
        /// with processSendQueue true moves them into sendCommands.
        /// </summary>
        public static ConcurrentQueue<WebApiCommand> sendQueue = new ConcurrentQueue<WebApiCommand>();
        /// <summary>
        /// Maps a device id to its pending command strings in enqueue order. Both the timer and
        /// ProcessRequest lock this dictionary before touching it or its lists.
        /// </summary>
        public static Dictionary<String, List<string>> sendCommands = new Dictionary<String, List<string>>();
        private bool processSendQueue = false;

        System.Timers.Timer shutdownTimer = new System.Timers.Timer();
        /// <summary>
        /// Only configures the 100 ms tick; the timer runs from Start until Stop.
        /// </summary>
        public WebAPIAjaxServer()
        {
            shutdownTimer = new System.Timers.Timer();
            shutdownTimer.Interval = 100.0;
            shutdownTimer.Elapsed += ShutdownTimer_Elapsed;
        }

        /// <summary>
        /// Per-instance cache for the pull and get reads, while SimVarCache.LocalVariables, written
        /// by several branches below, is static.
        /// </summary>
        private SimVarCache myVarCache = new SimVarCache();

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms while started: it files queued commands first,
        /// then calls Stop once _stop has been set.
        /// </summary>
        private void ShutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if(processSendQueue)
            {
                WebApiCommand cmd;
                // Each dequeued command takes the lock on its own; the first command for a device
                // creates its list and later ones append, so order per device is kept. Example:
                // queue (A,x),(B,y),(A,z) gives A:[x,z] and B:[y].
                while(sendQueue.TryDequeue(out cmd))
                lock(sendCommands)
                {
                    if(sendCommands.TryGetValue(cmd.deviceId, out var list))
                    {
                        list.Add(cmd.command);
                    }
                    else
                    {
                        list = new List<string>();
                        list.Add(cmd.command);
                        sendCommands.Add(cmd.deviceId, list);
                    }
                }
            }
            if (_stop)
            {
               Stop();
            }
        }

        /// <summary>
        /// Static, so every instance serves and updates the same in-memory files; keys are exact,
        /// case-sensitive file names matched against the request path.
        /// </summary>
        private static Dictionary<String, VirtualFile> virtualFiles = new Dictionary<String, VirtualFile>();

        protected System.Net.HttpListener Listener;
        /// <summary>
        /// Blocks a second Start; only Stop resets it, and only when a listener exists.
        /// </summary>
        protected bool IsStarted;
        /// <summary>
        /// Returns false when already started or when any step throws, since every exception is
        /// swallowed. UrlBase must be a valid HttpListener prefix ending in a slash, otherwise
        /// Prefixes.Add throws.
        /// </summary>
        public bool Start(String UrlBase, bool processSendQueue)
        {
            if (IsStarted) return false;
            try
            {
                this.processSendQueue = processSendQueue;
                // The embedded script is loaded once; Stop clears virtualFiles, so a later Start
                // reads it again. A missing resource makes GetManifestResourceStream return null,
                // the StreamReader constructor throw, and Start return false.
                if (!virtualFiles.ContainsKey("AaoWebApi.js"))
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TormeLia.Resources.AaoWebApi.js"))
                    {
                        using(StreamReader reader = new StreamReader(stream))
                        {
                            VirtualFile vf = new VirtualFile("AaoWebApi.js", reader.ReadToEnd());
                            virtualFiles.Add("AaoWebApi.js", vf);
                        }
                    }
                }
                shutdownTimer.Start();
                if (Listener == null)
                    Listener = new System.Net.HttpListener();
                Listener.Prefixes.Add(UrlBase);
                Listener.AuthenticationSchemes = System.Net.AuthenticationSchemes.Anonymous;
                IsStarted = true;
                Listener.Start();
                // Only the first accept is armed here; WebRequestCallback arms each one after it.
                Listener.BeginGetContext(new AsyncCallback(WebRequestCallback), Listener);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Volatile so a write from another thread is seen by the timer thread; the stop takes
        /// effect at the next tick, up to 100 ms later.
        /// </summary>
        public volatile bool _stop = false;
        /// <summary>
        /// Also clears the static virtualFiles, sendCommands and sendQueue, so it affects every
        /// instance and drops virtual files uploaded by clients. Closing the listener ends the
        /// accept loop: the callback either sees Listener null or fails in EndGetContext and does
        /// not re-arm.
        /// </summary>
        public void Stop()
        {
            shutdownTimer.Stop();
            virtualFiles.Clear();
            sendCommands.Clear();
            while (sendQueue.TryDequeue(out WebApiCommand cmd));
            if (Listener != null)
            {
                Listener.Close();
                Listener = null;
                IsStarted = false;
            }
        }

        /// <summary>
        /// Re-arms the accept before processing so the next request can be taken while this one is
        /// handled, so ProcessRequest may run on several threads at once. If EndGetContext fails,
        /// nothing is re-armed and the loop ends.
        /// </summary>
        protected void WebRequestCallback(IAsyncResult result)
        {
            if (Listener == null) return;

            // Call EndGetContext to complete the asynchronous operation.
            try
            {
                HttpListenerContext context = Listener.EndGetContext(result);
                Listener.BeginGetContext(new AsyncCallback(WebRequestCallback), Listener);

                ProcessRequest(context);
            }
            catch { } // suppress any exceptions
        }

        /// <summary>
        /// Dispatch order: a JSON command (json query key or any POST), then the btn, axis and conn
        /// queries, then rejection of other methods, then virtual files, then files on disk. Each
        /// branch writes and closes its own response.
        /// </summary>
        protected virtual void ProcessRequest(HttpListenerContext Context)
        {
            HttpListenerRequest request = Context.Request;
            // Obtain a response object.
            HttpListenerResponse response = Context.Response;
            // Permissive CORS headers go on every response so pages from any origin can call the
            // API; entries written as one string with a colon use the Add overload that parses
            // name and value.
            response.Headers.Add("Access-Control-Allow-Origin", "*");
            response.Headers.Add("Access-Control-Allow-Headers: X-API-KEY, Origin, X-Requested-With, Content-Type, Accept, Access-Control-Request-Method");
            response.Headers.Add("Access-Control-Allow-Methods", "POST, GET, OPTIONS, PUT, DELETE");
            response.Headers.Add("Allow: GET, POST, OPTIONS, PUT, DELETE");
            response.Headers.Add("Cache-Control", "no-cache");
            response.Headers.Add("X-Content-Type-Options", "nosniff");

            // A POST is always treated as a command, even without a body; an empty body leaves
            // json empty and the reply is the text ERR.
            if (request.QueryString.AllKeys.Contains("json") || request.HttpMethod == "POST")
            {
                string responseString = "ERR";
                string json = null;
                // A json query value takes precedence; the body is read only for a POST without
                // it, decoded with the request's content encoding.
                if(request.HttpMethod == "POST" && !request.QueryString.AllKeys.Contains("json"))
                {
                    if (request.InputStream != null)
                    {
                        using (var reader = new System.IO.StreamReader(request.InputStream, request.ContentEncoding))
                        {
                            json = reader.ReadToEnd();
                        }
                    }
                }
                else
                {
                    // The query is decoded as UTF-8; a missing value becomes an empty string,
                    // which skips processing and leaves the reply ERR.
                    json = (HttpUtility.ParseQueryString(Context.Request.Url.Query, Encoding.UTF8))["json"] ?? "";
                }
                if (json != null && json.Length > 0)
                {
                    try
                    {
                        // IgnoreAndPopulate fills absent members from their DefaultValue
                        // attribute; for example, a button without bval gets -1, which selects the
                        // press-and-release path below.
                        var c = new JsonSerializerSettings()
                        {
                            DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate
                        };
                        // Each list on the command is handled in turn; lists that only trigger
                        // actions are cleared afterwards, while read results and files stay, so
                        // the object echoed back carries the values asked for.
                        WebAPI.JSON.CommObject cmd = JsonConvert.DeserializeObject<JSON.CommObject>(json, c);
                        if (cmd != null)
                        {
                            // Under the lock, moves every pending command for this device into
                            // cmd.commands, oldest first, and leaves an empty list in the
                            // dictionary. Example: pending [a,b,c] gives commands [a,b,c] and
                            // pending []. Without a deviceId or a pending entry, commands keeps
                            // what the client sent.
                            lock (WebAPIAjaxServer.sendCommands)
                            if (cmd.deviceId != null && WebAPIAjaxServer.sendCommands.TryGetValue(cmd.deviceId, out var list))
                            {
                                cmd.commands = new List<string>();
                                for (int i = 0, _len = list.Count(); i < _len; i++)
                                {
                                    // Always takes the head, so after _len passes the list is
                                    // empty; the index only counts.
                                    cmd.commands.Add(list[0]);
                                    list.RemoveAt(0);
                                }
                            }
                            if (cmd.triggers != null)
                            {
                                foreach (var e in cmd.triggers)
                                {
                                    try
                                    {
                                        if (e.evt.Length > 0)
                                        {
                                            // Drops the first four characters and the last one, so
                                            // "(>K:ABC)" yields "ABC"; an evt shorter than five
                                            // characters throws and only this trigger is skipped.
                                            string s = e.evt.Substring(4, e.evt.Length - 5);
                                            if(Definitions.Instance.IsScript(s))
                                            {
                                                // The value is stored where the script can read it
                                                // before the script runs; if that variable is
                                                // absent, the indexer throws and the script is
                                                // skipped.
                                                SimVarCache.LocalVariables["(L:AaoButtonValue)"].dVal = e.value;
                                                ScriptHandler.Instance.ExecuteRemoteScript(s, e.value);
                                            }
                                            else
                                            {
                                                // triggering event
                                                string strEvt = e.value.ToString(CultureInfo.InvariantCulture) + " " + e.evt;
                                                // For non-script events the code run is the value
                                                // followed by the full evt; for example, value 1 and
                                                // "(>K:ABC)" give "1 (>K:ABC)", and invariant
                                                // culture keeps a dot as the decimal separator.
                                                ScriptHandler.Instance.ExecuteRemoteScriptCode(strEvt);
                                            }                                            
                                        }
                                    }
                                    catch { }
                                }
                                // Cleared so triggers are not echoed back in the reply.
                                cmd.triggers.Clear();
                            }
                            // Each pulled value is written into its entry so that it is returned
                            // in the reply; an entry with a null var throws and is skipped.
                            if (cmd.pulllvars != null)
                            {
                                foreach (var lv in cmd.pulllvars)
                                {
                                    try
                                    {
                                        if (lv.var.Length > 0)
                                        {
                                            lv.value = myVarCache.PullValue(lv.var);
                                        }
                                    } catch { }
                                }
                            }
                            // Same as above, for string values.
                            if(cmd.pullstringlvars != null)
                            {
                                foreach (var lv in cmd.pullstringlvars)
                                {
                                    try
                                    {
                                        if (lv.var.Length > 0)
                                        {
                                            lv.value = myVarCache.PullStringValue(lv.var);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            if (cmd.setvars != null)
                            {
                                foreach (var lv in cmd.setvars)
                                {
                                    try
                                    {
                                        if (lv.var != null && lv.var.Length > 0)
                                        {
                                            // Names with the (B: prefix only update or create a
                                            // static local value, and no script code is built for
                                            // them here; every other name is sent to the script
                                            // engine as an assignment.
                                            if (lv.var.StartsWith("(B:"))
                                            {
                                                if (SimVarCache.LocalVariables.TryGetValue(lv.var, out LVarValue val))
                                                {
                                                    val.dVal = lv.value;
                                                }
                                                else
                                                {
                                                    val = new LVarValue(lv.value);
                                                    SimVarCache.LocalVariables.Add(lv.var, val);
                                                }
                                            }
                                            else
                                            {
                                                if (!lv.var.StartsWith("(>"))
                                                {
                                                    // Turns the name into assignment form by replacing
                                                    // its first character, e.g. "(L:X)" becomes
                                                    // "(>L:X)", giving code such as "5 (>L:X)".
                                                    lv.var = "(>" + lv.var.Substring(1);
                                                }
                                                // triggering event
                                                string strEvt = lv.value.ToString(CultureInfo.InvariantCulture) + " " + lv.var;
                                                ScriptHandler.Instance.ExecuteRemoteScriptCode(strEvt);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                cmd.setvars.Clear();
                            }
                            if (cmd.setstringvars != null)
                            {
                                foreach (var lv in cmd.setstringvars)
                                {
                                    try
                                    {
                                        if (lv != null && lv.var != null && lv.var.Length > 0)
                                        {
                                            // An already known local variable just gets its string
                                            // replaced; otherwise the value is sent as a quoted
                                            // string assignment, e.g. "abc" for "(L:S)" runs
                                            // "'abc' (>L:S)".
                                            if (SimVarCache.LocalVariables.TryGetValue(lv.var, out LVarValue val))
                                            {
                                                val.strVal = lv.value;
                                            }
                                            else
                                            {
                                                if (!lv.var.StartsWith("(>"))
                                                {
                                                    lv.var = "(>" + lv.var.Substring(1);
                                                }
                                                // triggering event
                                                string strEvt = "'" + lv.value + "' " + lv.var;
                                                ScriptHandler.Instance.ExecuteRemoteScriptCode(strEvt);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                cmd.setstringvars.Clear();
                            }
                            if (cmd.scripts != null)
                            {
                                foreach (var script in cmd.scripts)
                                {
                                    try
                                    {
                                        // Client-supplied code is passed to the script engine
                                        // unchanged; a failing script only skips itself.
                                        ScriptHandler.Instance.ExecuteRemoteScriptCode(script.code);
                                    }
                                    catch { }
                                }
                                cmd.scripts.Clear();
                            }
                            if (cmd.getvars != null)
                            {
                                foreach (var lv in cmd.getvars)
                                {
                                    try
                                    {
                                        if (lv.var.Length > 0)
                                        {
                                            // The whole request list is passed along with each
                                            // name, and the returned value is written into the
                                            // entry for the reply.
                                            lv.value = myVarCache.GetValue(lv.var, cmd.getvars);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            if (cmd.getstringvars != null)
                            {
                                foreach (var lv in cmd.getstringvars)
                                {
                                    try
                                    {
                                        if (lv.var.Length > 0)
                                        {
                                            lv.value = myVarCache.GetStringValue(lv.var, cmd.getstringvars);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            if (cmd.releasevars != null)
                            {
                                foreach (var v in cmd.releasevars)
                                { 
                                    // Unlike the other loops, this one has no per-item catch: an
                                    // exception here abandons the rest of the command and the
                                    // reply stays ERR.
                                    ScriptHandler.Instance.ReleaseSimulatorLocalVariable( v.var );                          
                                }
                                cmd.releasevars.Clear();
                            }
                            // A file entry works in one of three modes: with lvar it reads a file
                            // under documentsPath into that local variable; with isvirtual "true"
                            // it builds an in-memory file; otherwise it writes a file under
                            // webServerPath. The list is not cleared, so entries are echoed back.
                            if (cmd.files != null)
                            {
                                foreach (var file in cmd.files)
                                {
                                    try
                                    {
                                        if (file.lvar != null && file.lvar.Length > 0)
                                        {
                                            // The variable is created empty first, so it exists
                                            // even when the read below finds no file.
                                            if (!SimVarCache.LocalVariables.TryGetValue(file.lvar, out LVarValue val))
                                            {
                                                val = new LVarValue("");
                                                SimVarCache.LocalVariables.Add(file.lvar, val);
                                            }
                                            // create sim var
                                            bool convertToBinary = false;
                                            string strFile = null;
                                            // In this mode the base64 and content fields hold a
                                            // path, not data: base64 asks for the file's bytes
                                            // encoded as Base64, content asks for its text.
                                            // Slashes become backslashes, e.g. "maps/a.bin"
                                            // becomes "maps\a.bin".
                                            if(file.base64 != null && file.base64.Length > 0)
                                            {
                                                convertToBinary = true;
                                                strFile = file.base64.Replace("/","\\");
                                            }
                                            else if(file.content != null && file.content.Length > 0)
                                            {
                                                strFile = file.content.Replace("/", "\\");
                                            }
                                            if(strFile != null)
                                            {
                                                // Relative paths are resolved against documentsPath;
                                                // rooted ones are kept but must still pass the
                                                // folder check.
                                                if(!Path.IsPathRooted(strFile))
                                                {
                                                    strFile = Path.Combine(Definitions.Instance.documentsPath, strFile);
                                                }
                                                FileInfo info = new FileInfo(strFile);
                                                // A missing file, or one resolving outside
                                                // documentsPath, leaves the variable unchanged.
                                                if(info.Exists && IsInsideFolder(Definitions.Instance.documentsPath, info.FullName))
                                                {
                                                    if(convertToBinary)
                                                    {
                                                        byte[] rdBin = File.ReadAllBytes(info.FullName);
                                                        val.strVal = Convert.ToBase64String(rdBin);
                                                    }
                                                    else
                                                    {
                                                        val.strVal = File.ReadAllText(info.FullName);
                                                    }
                                                }
                                            }
                                        }
                                        else if (file.isvirtual != null && file.isvirtual.ToLower().Equals("true"))
                                        {
                                            // virtual file
                                            if(!virtualFiles.TryGetValue(file.fname, out VirtualFile virtFile))
                                            {
                                                // create a new virtual file
                                                if(file.content != null && file.content.Length > 0)
                                                {
                                                    // Virtual mode: the first message for a name creates
                                                    // the file from content or from decoded base64; with
                                                    // neither, nothing is created and the entry is
                                                    // ignored.
                                                    virtFile = new VirtualFile(file.fname, file.content);
                                                }
                                                else if(file.base64 != null && file.base64.Length > 0)
                                                {
                                                    virtFile = new VirtualFile(file.fname, Convert.FromBase64String(file.base64));
                                                }
                                                else
                                                {
                                                    virtFile = null;
                                                }
                                                if(virtFile != null)
                                                {
                                                    virtualFiles.Add(file.fname, virtFile);
                                                }
                                            }
                                            // update the virtual file
                                            if(virtFile != null)
                                            {
                                                if (file.content != null && file.content.Length > 0)
                                                {
                                                    // Every message, including the first, then passes
                                                    // its data with part and of, so a file can be
                                                    // uploaded in several pieces.
                                                    virtFile.UpdateContent(file.content, file.part, file.of);
                                                }
                                                else if (file.base64 != null && file.base64.Length > 0)
                                                {
                                                    virtFile.UpdateContent(Convert.FromBase64String(file.base64), file.part, file.of);
                                                }
                                                // Once the file reports itself partitioned and
                                                // complete, an L variable named after the
                                                // lower-cased file name is set to 1; for example,
                                                // "Map.png" runs "1 (>L:map.png_complete)".
                                                if(virtFile.IsPartitioned && virtFile.IsComplete)
                                                {
                                                    try
                                                    {
                                                        string strEvt = "1 (>L:" + (virtFile.fileName.ToLower()) + "_complete)";
                                                        ScriptHandler.Instance.ExecuteRemoteScriptCode(strEvt);
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Write mode: forward slashes become the platform
                                            // separator before joining with webServerPath. Text
                                            // content is written as is, base64 is decoded and
                                            // written as bytes, and an existing file is
                                            // overwritten.
                                            string strFile = Path.Combine(Definitions.Instance.webServerPath, file.fname.Replace('/', Path.DirectorySeparatorChar));
                                            if (!IsInsideFolder(Definitions.Instance.webServerPath, strFile))
                                            {
                                                // only files below the web server folder may be written
                                            }
                                            else if (file.content != null && file.content.Length > 0)
                                            {
                                                File.WriteAllText(strFile, file.content);
                                            }
                                            else if (file.base64 != null && file.base64.Length > 0)
                                            {
                                                byte[] bin = Convert.FromBase64String(file.base64);
                                                File.WriteAllBytes(strFile, bin);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            if (cmd.axis != null)
                            {
                                foreach (var a in cmd.axis)
                                {
                                    try
                                    {
                                        // The device number is negated before queuing, e.g. dev 2
                                        // becomes -2; the buttons and the query endpoints below do
                                        // the same.
                                        MidiAxisEvent me = new MidiAxisEvent(-1 * a.dev, a.chn, a.axis, a.value, a.devMin, a.devMax);
                                        MainWindow.Instance.EnqueueMIDIEvent( me );
                                    }
                                    catch { }
                                }
                                cmd.axis.Clear();
                            }
                            if (cmd.buttons != null)
                            {
                                foreach (var b in cmd.buttons)
                                {
                                    try
                                    {
                                        // A bval of 0 or more sends one event with that value; a
                                        // negative one, including the -1 default, sends a press of
                                        // 127 followed by a release of 0.
                                        if (b.bval >= 0)
                                        {
                                            MidiEvent me = new MidiEvent(-1 * b.dev, b.chn, b.btn, b.bval);
                                            me.encoderType = MidiEncoderType.CLICK;
                                            MainWindow.Instance.EnqueueMIDIEvent( me );
                                        }
                                        else
                                        {
                                            MidiEvent me = new MidiEvent(-1 * b.dev, b.chn, b.btn, 127);
                                            me.encoderType = MidiEncoderType.CLICK;
                                            MainWindow.Instance.EnqueueMIDIEvent( me );
                                            me = new MidiEvent(-1 * b.dev, b.chn, b.btn, 0);
                                            me.encoderType = MidiEncoderType.CLICK;
                                            MainWindow.Instance.EnqueueMIDIEvent( me );
                                        }
                                    }
                                    catch { }
                                }
                                cmd.buttons.Clear();
                            }
                            // With a callback parameter the reply is JSONP, e.g. callback cb gives
                            // cb({...}); the name is HTML-encoded first.
                            string callback = request.QueryString["callback"];
                            if (callback != null && callback.Length > 0)
                            {
                                responseString = HttpUtility.HtmlEncode(callback) + "(" + JsonConvert.SerializeObject(cmd) + ")";
                            }
                            else
                            {
                                responseString = JsonConvert.SerializeObject(cmd);
                            }
                        }
                    }
                    catch
                    {                        
                    }
                }

                // The JSON branch always answers 200 OK as text/html; failures show only as the
                // body ERR.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(responseString);
                response.ContentType = "text/html";
                response.ContentLength64 = buffer.Length;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                Stream out_ = response.OutputStream;
                out_.Write(buffer, 0, buffer.Length);
                out_.Close();
                return;
            }
            // Shortcut query for a button: dev, chn and btn are parsed as integers. Without bval a
            // press of 127 and a release of 0 are sent; otherwise one event with the value of
            // bval.
            if (request.QueryString.AllKeys.Contains("btn"))
            {
                String dev = request.QueryString["dev"];
                String chn = request.QueryString["chn"];
                String btn = request.QueryString["btn"];
                String bVal = request.QueryString["bval"];
                // If dev, chn or btn is missing, this branch writes nothing and the request falls
                // through to file handling below.
                if (btn != null && chn != null && dev != null)
                {
                    try
                    {
                        if (bVal == null)
                        {
                            MidiEvent en = new MidiEvent(-1 * int.Parse(dev), int.Parse(chn), int.Parse(btn), 127);
                            en.encoderType = MidiEncoderType.CLICK;
                            MainWindow.Instance.EnqueueMIDIEvent(en);
                            en = new MidiEvent(-1 * int.Parse(dev), int.Parse(chn), int.Parse(btn), 0);
                            en.encoderType = MidiEncoderType.CLICK;
                            MainWindow.Instance.EnqueueMIDIEvent(en);
                        }
                        else
                        {
                            MidiEvent me = new MidiEvent(-1 * int.Parse(dev), int.Parse(chn), int.Parse(btn), int.Parse(bVal));
                            me.encoderType = MidiEncoderType.CLICK;
                            MainWindow.Instance.EnqueueMIDIEvent(me);
                        }
                    }
                    catch { }

                    // Parse errors are swallowed, so the reply is an empty 200 whether or not an
                    // event was queued.
                    response.ContentLength64 = 0;
                    response.StatusCode = 200;
                    response.StatusDescription = "OK";
                    response.OutputStream.Close();
                    return;
                }
            }
            else if (request.QueryString.AllKeys.Contains("axis"))
            {
                // Axis shortcut: all six parameters are needed; a missing or non-numeric one makes
                // int.Parse throw, no event is queued, and the reply is still an empty 200.
                String dev = request.QueryString["dev"];
                String chn = request.QueryString["chn"];
                String axis = request.QueryString["axis"];
                String aVal = request.QueryString["aval"];
                String dmin = request.QueryString["dmin"];
                String dmax = request.QueryString["dmax"];
                try
                {
                    MidiAxisEvent me = new MidiAxisEvent(-1 * int.Parse(dev), int.Parse(chn), int.Parse(axis), int.Parse(aVal), int.Parse(dmin), int.Parse(dmax));
                    MainWindow.Instance.EnqueueMIDIEvent(me);
                }
                catch { }

                response.ContentLength64 = 0;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                response.OutputStream.Close();
                return;
            }
            else if (request.QueryString.AllKeys.Contains("conn"))
            {
                // Connection check that always answers OK.
                byte[] buffer = Encoding.UTF8.GetBytes("OK");
                response.ContentType = "text/html";
                response.ContentLength64 = buffer.Length;
                response.Headers.Set("Access-Control-Allow-Origin", "*");
                response.Headers.Add("Access-Control-Allow-Methods", "POST, GET");
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                Stream out_ = response.OutputStream;
                out_.Write(buffer, 0, buffer.Length);
                out_.Close();
                return;
            }

            // handle file requests
            if (request.HttpMethod.ToUpper() != "GET")
            {
                // Any method other than GET gets 405 here; POST never arrives, since it is always
                // taken as a command above.
                response.ContentLength64 = 0;
                response.StatusCode = 405; // method not allowed
                response.StatusDescription = "Method must be GET";
                response.OutputStream.Close();
                return;
            }
            // Drops the first eight characters, the length of a "/webapi/" prefix, so
            // "/webapi/img/a.png?x=1" becomes "img/a.png?x=1"; a shorter raw URL throws, and the
            // callback's catch swallows it.
            String urlString = request.RawUrl.Substring(8);
            // Strips any query part, e.g. "img/a.png?x=1" becomes "img/a.png".
            int idxOfTag = urlString.IndexOf("?");
            if(idxOfTag > 0)
            {
                // remove tags
                urlString = urlString.Substring(0, idxOfTag);
            }
            // Any path ending in AaoWebApi.js, such as "js/AaoWebApi.js", maps to the embedded
            // script entry.
            if(urlString.EndsWith("AaoWebApi.js"))
            {
                urlString = "AaoWebApi.js";
            }
            if (virtualFiles.TryGetValue(urlString, out VirtualFile vf))
            {
                // Text types are sent as one byte buffer, with the <AAO_URL> placeholder replaced
                // in string content; binary content is sent without replacement.
                if (urlString.ToLower().EndsWith(".html") || 
                    urlString.ToLower().EndsWith(".css") || 
                    urlString.ToLower().EndsWith(".js") || 
                    urlString.ToLower().EndsWith(".txt"))
                {
                    string urlString2 = request.Url.ToString();
                    urlString2 = urlString2.Substring(0, urlString2.IndexOf("/webapi") + 7);
                    byte[] buffer = null;
                    // A partitioned file serves its joined parts: string parts if it has them,
                    // otherwise binary parts. An unpartitioned one serves content or binaryData in
                    // the same way.
                    if (vf.IsPartitioned)
                    {
                        if (vf.contentParts != null)
                        {
                            buffer = System.Text.Encoding.UTF8.GetBytes(vf.GetStringContent().Replace("<AAO_URL>", urlString2));
                        }
                        else if (vf.binaryParts != null)
                        {
                            buffer = vf.GetBinaryContent();
                        }
                    }
                    else
                    {
                        if (vf.content != null)
                        {
                            buffer = System.Text.Encoding.UTF8.GetBytes(vf.content.Replace("<AAO_URL>", urlString2));
                        }
                        else if (vf.binaryData != null)
                        {
                            buffer = vf.binaryData;
                        }
                    }

                    // .css and .js get their own types; .html and .txt are both sent as text/html.
                    response.ContentType = "text/html; charset=utf-8";
                    if (urlString.ToLower().EndsWith(".css"))
                        response.ContentType = "text/css";
                    if (urlString.ToLower().EndsWith(".js"))
                        response.ContentType = "text/javascript";
                    response.ContentLength64 = buffer.Length;
                    response.StatusCode = 200;
                    response.StatusDescription = "OK";
                    Stream out_ = response.OutputStream;
                    out_.Write(buffer, 0, buffer.Length);
                    out_.Close();
                    return;
                }
                else if (urlString.ToLower().EndsWith(".ico") || 
                    urlString.ToLower().EndsWith(".png") || 
                    urlString.ToLower().EndsWith(".jpg") || 
                    urlString.ToLower().EndsWith(".gif") || 
                    urlString.ToLower().EndsWith(".bmp") ||
                    urlString.ToLower().EndsWith(".svg"))
                {
                    // The MIME subtype is the lower-cased extension, e.g. ".PNG" gives image/png
                    // and ".ico" gives image/ico, while SVG gets image/svg+xml. These types are
                    // served from binaryData only.
                    response.ContentType = "image/" + urlString.ToLower().Substring(urlString.LastIndexOf('.') + 1);
                    if (urlString.ToLower().EndsWith(".svg"))
                    {
                        response.ContentType = "image/svg+xml";
                    }
                    response.ContentLength64 = vf.binaryData.Length;
                    response.Headers.Set("Access-Control-Allow-Origin", "*");
                    response.Headers.Add("Access-Control-Allow-Methods", "GET");
                    response.StatusCode = 200;
                    response.StatusDescription = "OK";
                    using (Stream outt = response.OutputStream)
                    using (MemoryStream memorystream = new MemoryStream(vf.binaryData))
                    using (BinaryReader Br = new BinaryReader(memorystream))
                    {
                        byte[] bytes = Br.ReadBytes((int)memorystream.Length);
                        outt.Write(bytes, 0, bytes.Length);
                        return;
                    }
                }
                else if (urlString.ToLower().EndsWith(".ttf"))
                {
                    response.ContentType = "font/ttf";
                    response.ContentLength64 = vf.binaryData.Length;
                    response.StatusCode = 200;
                    response.StatusDescription = "OK";
                    using (Stream outt = response.OutputStream)
                    using (MemoryStream memorystream = new MemoryStream(vf.binaryData))
                    using (BinaryReader Br = new BinaryReader(memorystream))
                    {
                        byte[] bytes = Br.ReadBytes((int)memorystream.Length);
                        outt.Write(bytes, 0, bytes.Length);
                        return;
                    }
                }
                // Any other extension is offered as a download under the virtual file's name.
                using (MemoryStream memorystream = new MemoryStream(vf.binaryData))
                {
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = vf.binaryData.Length;
                    response.AddHeader("Content-Disposition", "Attachment; filename=\"" + vf.fileName + "\"");
                    memorystream.CopyTo(response.OutputStream);
                }
                response.OutputStream.Close();
                response = null;
                return;
            }

            // Disk lookup: slashes become backslashes and the path is joined with webServerPath.
            urlString = urlString.Replace("/", "\\");
            FileInfo fi = new FileInfo(Path.Combine(Definitions.Instance.webServerPath, urlString));            
            // A missing file and one that resolves outside webServerPath, e.g. through "..", both
            // get 404, so the two cases look the same to a client.
            if (!fi.Exists || !IsInsideFolder(Definitions.Instance.webServerPath, fi.FullName))
            {
                response.ContentLength64 = 0;
                response.StatusCode = 404; // not found
                response.StatusDescription = "File not found";
                response.OutputStream.Close();
                return;
            }

            // Text files, including those without an extension, are read whole as text so that
            // <AAO_URL> can be replaced; a file without an extension is sent as text/html.
            if (fi.Extension.ToLower().Equals(".html") ||
                fi.Extension.ToLower().Equals(".css")  ||
                fi.Extension.ToLower().Equals(".js")   ||
                fi.Extension.ToLower().Equals(""))
            {
                string urlString2 = request.Url.ToString();
                urlString2 = urlString2.Substring(0, urlString2.IndexOf("/webapi") + 7);
                string content = System.IO.File.ReadAllText(fi.FullName).Replace("<AAO_URL>", urlString2);
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(content);

                switch (fi.Extension.ToLower())
                {
                    case ".css":
                        response.ContentType = "text/css";
                        break;
                    case ".js":
                        response.ContentType = "text/javascript";
                        break;
                    default:
                        response.ContentType = "text/html";
                        break;
                }
                response.ContentLength64 = buffer.Length;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                Stream out_ = response.OutputStream;
                out_.Write(buffer, 0, buffer.Length);
                out_.Close();
                return;
            }
            else if (fi.Extension.ToLower().Equals(".ico") ||
                fi.Extension.ToLower().Equals(".png") ||
                fi.Extension.ToLower().Equals(".jpg") ||
                fi.Extension.ToLower().Equals(".gif") ||
                fi.Extension.ToLower().Equals(".bmp") ||
                fi.Extension.ToLower().Equals(".svg"))
            {
                // Substring(1) drops the dot, so ".gif" gives image/gif.
                response.ContentType = "image/" + fi.Extension.ToLower().Substring(1);
                if (fi.Extension.ToLower().Equals(".svg")) {
                    response.ContentType = "image/svg+xml";
                }
                response.ContentLength64 = fi.Length;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                using (Stream outt = response.OutputStream)
                using (FileStream inputStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader Br = new BinaryReader(inputStream))
                {
                    // The whole file is buffered in memory and then written in one call.
                    byte[] bytes = Br.ReadBytes((Int32)inputStream.Length);
                    outt.Write(bytes, 0, bytes.Length);
                    return;
                }
            }
            else if (fi.Extension.ToLower().Equals(".ttf"))
            {
                response.ContentType = "font/ttf";
                response.ContentLength64 = fi.Length;
                response.StatusCode = 200;
                response.StatusDescription = "OK";
                using (Stream outt = response.OutputStream)
                using (FileStream inputStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                using (BinaryReader Br = new BinaryReader(inputStream))
                {
                    byte[] bytes = Br.ReadBytes((Int32)inputStream.Length);
                    outt.Write(bytes, 0, bytes.Length);
                    return;
                }
            }

            // Other extensions are streamed as a download under the file's own name.
            using (FileStream fs = fi.OpenRead())
            {
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = fi.Length;
                response.AddHeader("Content-Disposition", "Attachment; filename=\"" + fi.Name + "\"");
                fs.CopyTo(response.OutputStream);
            }
            response.OutputStream.Close();
            response = null;
        }

        /// <summary>
        /// True when path, after full resolution, lies inside basePath. GetFullPath resolves "."
        /// and "..", so base "C:\web" with "C:\web\..\other.txt" gives "C:\other.txt" and false. An
        /// empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator keeps sibling folders with a common prefix from matching; for
            // example, "C:\web" must not accept "C:\website\x".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // Compared case-insensitively, as Windows file names are.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// One command string for one device: the timer files it under deviceId in sendCommands, and
    /// the device receives it in cmd.commands on its next JSON request.
    /// </summary>
    public class WebApiCommand
    {
        public string deviceId;
        public string command;
    }
}
