/*
 * Plays sound files and generated signals, drains the queued script calls, turns raw cockpit
 * screen buffers and JSON/XML data into string local variables, and evaluates RPN expressions
 * after filling in cached variable values. Running players are kept in mediaPlayerTasks, keyed by
 * file URI, and signal generators in signalStack, keyed by id. The play methods add an entry once
 * playback has started, and the MediaEnded handlers and Stop methods remove it.
 * SimVarCache.LocalVariables is the shared store that the screen decoders, the checklist and
 * conversation savers and the RPN evaluators read and write. The checklist state fields
 * (checkListStack, lastChecklistCommand, waitingForConfirmation, pausedScripts) are changed by the
 * script queue and read when deciding whether a local variable may be released.
 */
using TormeLia.Audio;
using TormeLia.MsfsBvarHook;
using TormeLia.VoiceControl;
using TormeLia.WebAPI;
using TormeLia.WebAPI.JSON;
using Microsoft.CognitiveServices.Speech;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using System.Xml;

namespace TormeLia.Scripting
{
    public partial class ScriptHandlerWorker : Window
    {
        /// <summary>
        /// Plays one randomly chosen file from the directory, but only if no registered player key
        /// contains this directory's URI string. Because the test is a substring match, a file
        /// playing from a subfolder also blocks a new sound.
        /// </summary>
        private void PlayRandomSound(DirectoryInfo dinf, int devicenum, int soundvol, int soundbalance, string effectsCsv)
        {
            try
            {
                // Converting through AbsoluteUri gives the same file URI form that is used for the
                // keys registered below, so the substring test can match them.
                Uri soundDir = new Uri(new Uri(dinf.FullName).AbsoluteUri);
                foreach(Uri tkey in mediaPlayerTasks.Keys)
                {
                    if(tkey.ToString().Contains(soundDir.ToString()))
                    {
                        return;
                    }
                }
                var soundFiles = dinf.GetFiles();
                // For an empty directory, rnd.Next(0) returns 0 and indexing the empty array
                // throws; the empty catch absorbs this, so nothing plays.
                var soundIndex = rnd.Next(soundFiles.Length);
                var wrap = new NAudioPlayerWrapper();
                var sFile = new Uri(new Uri(soundFiles[soundIndex].FullName).AbsoluteUri);
                // An async method runs synchronously up to its first await, so Open, the volume,
                // balance and effect setup and Play have already been called when this returns.
                // Duration 0 and loop false are passed.
                var playTask = PlayAudioAsync(sFile, devicenum, soundvol, soundbalance, effectsCsv, wrap, 0, false);
                mediaPlayerTasks.Add(sFile, wrap);
                // Only a faulted task removes its entry here. A cancelled delay leaves the task
                // Canceled rather than Faulted, so that case relies on StopSound or the MediaEnded
                // handler to remove the key.
                _ = playTask.ContinueWith(t => mediaPlayerTasks.Remove(sFile), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch { }
        }



        /// <summary>
        /// Stops any signal already registered under the same id, so the id maps to exactly one
        /// generator and the Add below does not throw on a duplicate key. Any exception, including
        /// one from StopSignal, is swallowed.
        /// </summary>
        private void PlaySignal(string id, int devicenum, int soundvol, int soundbalance, string effectCsv, int duration)
        {
            try
            {
                StopSignal(id);
                NAudioSignalGenerator sigGen = new NAudioSignalGenerator();
                _ = PlaySignalAsync(id, devicenum, soundvol, soundbalance, effectCsv, duration, sigGen);
                signalStack.Add(id, sigGen);
            }
            catch { }
        }

        /// <summary>
        /// Opens and configures the wrapper, starts playback, then waits on a ten-hour delay tied
        /// to the wrapper's token. That delay is the only await, so the task stays pending while
        /// the sound plays and ends when the token is cancelled. The awaiter then sees a
        /// TaskCanceledException.
        /// </summary>
        public async Task PlayAudioAsync(Uri sFile, int device, int volume, int balance, string effectCsv, NAudioPlayerWrapper mWrap, int duration, bool loop)
        {
            try
            {
                // The handler sleeps 250 ms on whatever thread raises the event, closes the
                // wrapper and removes the registry entry. It does not touch the token, so the wait
                // below ends only when the token is cancelled or the delay runs out.
                mWrap.MediaEnded += (sender, e) => {
                    Thread.Sleep(250);
                    mWrap.Close();
                    mediaPlayerTasks.Remove(sFile);
                };
                mWrap.Open(sFile, device, duration);
                mWrap.SetVolume(volume);
                mWrap.SetBalance(balance);
                // The string is split on '-', so "echo-reverb" adds the effects "echo" and
                // "reverb" in that order. A null or empty string adds none.
                if (effectCsv != null && effectCsv.Length > 0)
                {
                    foreach (string fxname in effectCsv.Split(new char[] { '-' }))
                    {
                        mWrap.AddEffect(fxname);
                    }
                }
                mWrap.Play(loop);
                await Task.Delay(
                    new TimeSpan(10, 0, 0), // Period of 10 hours should be enough for most cases.
                    mWrap.GetToken());
            }
            finally
            {
                // Runs on every exit, including cancellation and exceptions from Open or the
                // setters. Unlike PlaySignalAsync there is no catch here, so a failure in Stop or
                // Close propagates into the task.
                mWrap.Stop();
                mWrap.Close();
            }
        }

        /// <summary>
        /// Rebuilds the key from profile.soundPath and the file name in the same URI form used at
        /// registration. Only players registered under exactly that path are found.
        /// </summary>
        private void StopSound(string soundFile)
        {
            Uri sFile = new Uri(new Uri(Path.Combine(profile.soundPath, soundFile)).AbsoluteUri);
            if (mediaPlayerTasks.TryGetValue(sFile, out NAudioPlayerWrapper nAF))
            {
                // The entry is removed before the player is cancelled, so a later lookup cannot
                // return a player that is shutting down.
                mediaPlayerTasks.Remove(sFile);
                try
                {
                    // Cancel, Stop and Close are called in this order; any exception from them is
                    // ignored because the entry is already gone.
                    nAF.Cancel();
                    nAF.Stop();
                    nAF.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Follows the same pattern as PlayAudioAsync for a generated signal: it opens the
        /// generator with the requested duration, applies volume, balance and '-'-separated
        /// effects, plays it, and waits on the generator's token.
        /// </summary>
        public async Task PlaySignalAsync(string id, int device, int volume, int balance, string effectCsv, int duration, NAudioSignalGenerator sigGen)
        {
            try
            {
                // Closes the generator and drops its id from signalStack. Unlike the audio
                // handler, there is no pause before closing.
                sigGen.MediaEnded += (sender, e) => {
                    sigGen.Close();
                    signalStack.Remove(id);
                };
                sigGen.Open(device, duration);
                sigGen.SetVolume(volume);
                sigGen.SetBalance(balance);
                if (effectCsv != null && effectCsv.Length > 0)
                {
                    foreach (string fxname in effectCsv.Split(new char[] { '-' }))
                    {
                        sigGen.AddEffect(fxname);
                    }
                }
                sigGen.Play();
                await Task.Delay(
                    new TimeSpan(10, 0, 0), // Period of 10 hours should be enough for most cases.
                    sigGen.GetToken());
            }
            finally
            {
                // StopSignal or the MediaEnded handler may already have stopped and closed the
                // generator by the time this runs, and any exception raised here is discarded.
                try
                {
                    sigGen.Stop();
                    sigGen.Close();
                }
                catch { }
            }
        }
        /// <summary>
        /// Removes the id first, then cancels, stops and closes the generator. These calls are not
        /// wrapped in a catch here, so their exceptions reach the caller; PlaySignal's catch covers
        /// that path.
        /// </summary>
        private void StopSignal(string id)
        {
            if (signalStack.TryGetValue(id, out NAudioSignalGenerator sigGen))
            {
                signalStack.Remove(id);
                sigGen.Cancel();
                sigGen.Stop();
                sigGen.Close();
            }
        }
        /// <summary>
        /// Records the name once in environmentVariables, then sets a user-level environment
        /// variable to "INIT" on a separate thread. A User-target write persists the value and
        /// notifies other processes, which can take noticeable time, so it is kept off the calling
        /// thread.
        /// </summary>
        private void CreateWinVar(string varname)
        {
            if (!environmentVariables.Contains(varname)) environmentVariables.Add(varname);
            new Thread(() =>
            {
                // Making it a background thread means a pending write does not keep the process
                // alive at exit.
                Thread.CurrentThread.IsBackground = true;
                System.Environment.SetEnvironmentVariable(varname, "INIT", EnvironmentVariableTarget.User);
            }).Start();
        }

        /// <summary>
        /// Drains _scriptFiFo until it is empty. Each call is handled inside its own try, so one
        /// failing call is logged and the loop moves on. Direct calls run first (observer keywords
        /// or raw code), then ids starting with AAO_CL_, then ids of running repeating scripts
        /// (which are stopped), and finally profile scripts looked up by id.
        /// </summary>
        private void Offline_PROCESS_SCRIPTS()
        {
            while (_scriptFiFo.TryDequeue(out ScriptCall scr))
            {
                try
                {
                    if (scr.direct)
                    {
                        // The two observer keywords match only exactly and case-sensitively. Any
                        // other direct code is initialised as remote script code and then
                        // executed.
                        if (scr.scriptCode.Equals("OPENOBSERVER"))
                        {
                            OpenScriptObserver();
                        }
                        else if (scr.scriptCode.Equals("CLOSEOBSERVER"))
                        {
                            CloseScriptObserver();
                        }
                        else
                        {
                            InitRemoteScriptCode(scr.scriptCode);
                            ProcessScript(scr);
                        }
                    }
                    else if (scr.scriptId.StartsWith("AAO_CL_"))
                    {
                        // Confirms the current checklist item: removes the custom grammar and
                        // resets the waiting state, but leaves checkListStack unchanged.
                        if (scr.scriptId.Equals("AAO_CL_CHECKED"))
                        {
                            MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
                            waitingForConfirmation = false;
                            waitingRepeatCounter = 0;
                            lastChecklistCommand = null;
                            continue;
                        }
                        else if (scr.scriptId.Equals("AAO_CL_STOP"))
                        {
                            // Unlike AAO_CL_CHECKED, this also empties checkListStack and discards
                            // the custom confirmation words.
                            checkListStack.Clear();
                            waitingForConfirmation = false;
                            waitingRepeatCounter = 0;
                            lastChecklistCommand = null;
                            MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
                            checklistCustomConfirmation = null;
                            continue;
                        }
                        else if (scr.scriptId.Equals("AAO_CL_PAUSE_TOGGLE"))
                        {
                            // Flips checklistPaused; nothing else is reset.
                            if (checklistPaused)
                            {
                                checklistPaused = false;
                            }
                            else
                            {
                                checklistPaused = true;
                            }
                            continue;
                        }
                        else if (checklistCustomConfirmation != null && checklistCustomConfirmation.Contains(scr.scriptCode))
                        {
                            // The value stored is the 1-based position of the spoken code in the
                            // custom confirmation list, so with ["YES","NO","SKIP"] and code "NO"
                            // the variable gets 2. This branch matches scriptCode, not scriptId.
                            // If "(L:AaoClConfirm)" is not in the cache, the indexer throws and
                            // the outer catch logs the error.
                            SimVarCache.LocalVariables["(L:AaoClConfirm)"].dVal = 1 + checklistCustomConfirmation.IndexOf(scr.scriptCode);
                            MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
                            checklistCustomConfirmation = null;
                            waitingForConfirmation = false;
                            waitingRepeatCounter = 0;
                            lastChecklistCommand = null;
                            continue;
                        }
                        else
                        {
                            // Resumes the first paused script whose rPNCondition ends the id. A
                            // non-continuous one is removed together with its grammar, and the
                            // break right after ends the enumeration, so it never continues past
                            // that removal.
                            foreach (PausedScript found in pausedScripts)
                            {
                                if (scr.scriptId.EndsWith(found.rPNCondition))
                                {
                                    if (!found.continuous)
                                    {
                                        MainWindow.Instance.RemoveCustomGrammer(found.rPNCondition);
                                        pausedScripts.Remove(found);
                                    }
                                    // The resumed code runs as a fresh ScriptCall built from the
                                    // stored code, not as the incoming call.
                                    ScriptCall paused_scr = new ScriptCall(found.code);
                                    ProcessScript(paused_scr);
                                    break;
                                }
                            }
                        }
                        // Every AAO_CL_ id ends here, whether it matched anything or not, so it
                        // never reaches the profile lookup below.
                        continue;
                    }
                    else if (repeatingScripts.ContainsKey(scr.scriptId))
                    {
                        // script is stopped then...
                        repeatingScripts.Remove(scr.scriptId);
                        continue;
                    }
                    else
                    {
                        // Reached for ids that are neither direct, nor AAO_CL_, nor currently
                        // repeating. Ids that are not in the profile are only logged.
                        Script po = profile.GetScript(scr.scriptId);
                        if (po != null)
                        {
                            scr.scriptCode = po.script;
                            ProcessScript(scr);
                            // Only scripts flagged repeat are recorded, keyed by id, with a copy
                            // of their code. The next call with the same id then takes the removal
                            // branch above and stops the repetition instead of running the script
                            // again.
                            if (po.repeat && !repeatingScripts.ContainsKey(scr.scriptId))
                            {
                                repeatingScripts.Add(scr.scriptId, new ScriptCall(scr.scriptCode));
                            }
                        }
                        else
                        {
                            profile.logIt("SH: Offline_PROCESS_SCRIPTS: Script does not exist: " + scr.scriptId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the message, the failing call and the stack trace, then the loop
                    // continues with the next queued call.
                    profile.logIt("SH: Offline_PROCESS_SCRIPTS: " + ex.Message);
                    profile.logIt("<" + scr.ToString());
                    profile.logIt(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Console dump of raw SimConnect data. It marshals the first element of dwData into a byte
        /// array, prints each public field of structure with the bytes it covers, then prints all
        /// bytes as hex rows and reinterprets every byte offset as a float, a uint and a ushort.
        /// </summary>
        private void PrintDataStructure(object structure, SIMCONNECT_RECV_CLIENT_DATA data)
        {
            int pos = 0;

            // The size is the unmanaged size of the runtime type of the boxed first element.
            int size = Marshal.SizeOf(((SIMCONNECT_RECV_SIMOBJECT_DATA)data).dwData[0]);
            byte[] rawDatav = new byte[size];

            // This overload of the Marshal.SizeOf method can be used to get size of formatted (unmanaged) types only!
            // string, StringBuilder or ArrayList will raise an exception
            IntPtr locData = Marshal.AllocHGlobal(size);


            // StructureToPtr plus Copy yields the unmanaged byte layout. The native block is freed
            // immediately because only the managed copy is read afterwards.
            Marshal.StructureToPtr(((SIMCONNECT_RECV_SIMOBJECT_DATA)data).dwData[0], locData, false);
            Marshal.Copy(locData, rawDatav, 0, size);
            Marshal.FreeHGlobal(locData);

            foreach (FieldInfo fi in structure.GetType().GetFields())
            {
                if (fi.FieldType.IsArray)
                {
                    Array arr;

                    arr = (Array)fi.GetValue(structure);
                    for (int j = 0; j < arr.Length; j++)
                    {
                        object o = arr.GetValue(j);

                        // Each value consumes as many bytes from pos as its type's unmanaged size,
                        // so fields and array elements are laid over the buffer in sequence. An
                        // int field holding 5 prints as "x = 5|[5][0][0][0]"; ToString("X") adds
                        // no leading zero.
                        string str = fi.Name + "[" + j.ToString() + "] = " + o?.ToString() + "|";
                        // Output byte Hex
                        for (int i = 0; i < Marshal.SizeOf(o.GetType()); i++)
                        {
                            if (pos < rawDatav.Length)
                            {
                                str = str + "[" + rawDatav[pos++].ToString("X") + "]";
                            }
                        }
                        Console.WriteLine(str);

                    }

                }
                else
                {
                    object o = fi.GetValue(structure);
                    string str = fi.Name + " = " + o?.ToString() + "|";
                    // Output byte Hex
                    for (int i = 0; i < Marshal.SizeOf(o.GetType()); i++)
                    {
                        // The pos check stops the hex output at the end of the buffer even if the
                        // fields claim more bytes.
                        if (pos < rawDatav.Length)
                        {
                            str = str + "[" + rawDatav[pos++].ToString("X") + "]";
                        }
                    }
                    Console.WriteLine(str);
                }
            }

            Console.WriteLine("Bytes");
            string hex = BitConverter.ToString(rawDatav);
            // BitConverter.ToString writes each byte as "XX-", so a 96-character row covers 32
            // bytes; only whole rows are printed.
            for (int i = 0; i < hex.Length / 96; i++)
            {
                Console.WriteLine(hex.Substring(i * 96, 96));
            }

            Console.WriteLine("Floats");
            // Each offset starts a new overlapping window, so consecutive lines share most of
            // their bytes.
            for (int i = 0; i < rawDatav.Length - 4; i++)
            {
                Console.WriteLine(i + ": " + BitConverter.ToSingle(rawDatav, i));
            }
            Console.WriteLine("Ints");
            for (int i = 0; i < rawDatav.Length - 4; i++)
            {
                Console.WriteLine(i + ": " + BitConverter.ToUInt32(rawDatav, i));
            }
            Console.WriteLine("Shorts");
            for (int i = 0; i < rawDatav.Length - 4; i++)
            {
                Console.WriteLine(i + ": " + BitConverter.ToUInt16(rawDatav, i));
            }

            return;
        }

        /// <summary>
        /// Decodes a buffer of three-byte cells. The first byte becomes a character, and the next
        /// two are each added to 48 (the code of '0'), so the values 0 to 9 become digits. The
        /// buffer is expected to hold whole triples. The result is stored in varname as "&lt;Base64
        /// MD5 of the bytes&gt;|&lt;decoded text&gt;".
        /// </summary>
        private void StreamPMDGFmcScreen(string varname, string brtvarname, byte[] screenBytes)
        {
            StringBuilder sb = new StringBuilder();
            // The count starts at -1, so a buffer with no 0xEB cell leaves the second variable
            // untouched. With 12 such cells the count is 11, and the stored value is 11 / 22.0 =
            // 0.5.
            int numMessages = -1;

            int pos = 0;
            while (pos < screenBytes.Length)
            {
                // A byte cast to char maps the values 0 to 255 directly onto U+0000 to U+00FF,
                // with no encoding step.
                char c = (char)screenBytes[pos++];
                if (c == 0xEB) numMessages++;
                sb.Append(c);
                c = (char)(48 + screenBytes[pos++]);
                sb.Append(c);
                c = (char)(48 + screenBytes[pos++]);
                sb.Append(c);
            }
            if (numMessages >= 0)
            {
                // An existing entry is updated in place and a missing one is created; either way
                // the value is a plain double.
                if (SimVarCache.LocalVariables.TryGetValue(brtvarname, out LVarValue tmpBrtv))
                {
                    tmpBrtv.dVal = numMessages / 22.0;
                }
                else
                {
                    tmpBrtv = new LVarValue((double)numMessages / 22.0);
                    SimVarCache.LocalVariables.Add(brtvarname, tmpBrtv);
                }
            }

            string key = "";
            using (var md5 = MD5.Create())
            {
                // MD5 gives 16 bytes, which become a 24-character Base64 string. The prefix
                // therefore differs whenever the input bytes differ, barring collisions, even if
                // the decoded text looks the same.
                key = Convert.ToBase64String(md5.ComputeHash(screenBytes));
            }
            if (SimVarCache.LocalVariables.TryGetValue(varname, out LVarValue tmpLvar))
            {
                // The object found is updated rather than replaced, matching the in-place rule in
                // AddOrSetLVar.
                SimVarCache.LocalVariables[varname].strVal = key + "|" + sb.ToString();
            }
            else
            {
                tmpLvar = new LVarValue(key + "|" + sb.ToString());
                SimVarCache.LocalVariables.Add(varname, tmpLvar);
            }
        }

        /// <summary>
        /// Uses the same hash-and-text format as the three-byte decoder, but each cell is two bytes
        /// (a character, then one byte added to 48), and no count variable is written. The buffer
        /// is expected to hold whole pairs.
        /// </summary>
        private void StreamAsCRJCduScreen(string varname, byte[] screenBytes)
        {
            StringBuilder sb = new StringBuilder();

            int pos = 0;
            while (pos < screenBytes.Length)
            {
                char c = (char)screenBytes[pos++];
                sb.Append(c);
                c = (char)(48 + screenBytes[pos++]);
                sb.Append(c);
            }

            string key = "";
            using (var md5 = MD5.Create())
            {
                key = Convert.ToBase64String(md5.ComputeHash(screenBytes));
            }
            if (SimVarCache.LocalVariables.TryGetValue(varname, out LVarValue tmpLvar))
            {
                SimVarCache.LocalVariables[varname].strVal = key + "|" + sb.ToString();
            }
            else
            {
                tmpLvar = new LVarValue(key + "|" + sb.ToString());
                SimVarCache.LocalVariables.Add(varname, tmpLvar);
            }
        }

        /// <summary>
        /// Treats the buffer as one character per byte after skipping the first 8 bytes, and turns
        /// zero bytes into spaces, so 'A', 0, 'B' gives "A B". The hash still covers the whole
        /// buffer, including the skipped bytes.
        /// </summary>
        private void StreamLshMDCduScreen(string varname, byte[] screenBytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 8; i < screenBytes.Length; i++)
            {
                char c = ' ';
                if (screenBytes[i] != 0)
                {
                    c = (char)screenBytes[i];
                }
                sb.Append(c);
            }

            string key = "";
            using (var md5 = MD5.Create())
            {
                key = Convert.ToBase64String(md5.ComputeHash(screenBytes));
            }
            if (SimVarCache.LocalVariables.TryGetValue(varname, out LVarValue tmpLvar))
            {
                SimVarCache.LocalVariables[varname].strVal = key + "|" + sb.ToString();
            }
            else
            {
                tmpLvar = new LVarValue(key + "|" + sb.ToString());
                SimVarCache.LocalVariables.Add(varname, tmpLvar);
            }
        }

        /// <summary>
        /// Quotes are not escaped. The final replacement of "ê" runs after the escaping, so the
        /// substituted character is never escaped itself.
        /// </summary>
        private string ToHtml(string source)
        {
            // The ampersand must be replaced first; otherwise the '&' inside "&lt;" and "&gt;"
            // would be escaped a second time.
            return source.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("ê", "☐");
        }

        /// <summary>
        /// Console dump that reads only the character byte of each three-byte cell and deals
        /// consecutive cells into 14 rows in turn, so cell k goes to row k % 14. The inner loop has
        /// no bounds check, so the buffer must hold whole groups of 14 cells (42 bytes). For
        /// example, 1008 bytes give 336 cells and 24 characters per row.
        /// </summary>
        private void PrintFmcScreen(byte[] screenBytes)
        {
            Dictionary<int, StringBuilder> fmc = new Dictionary<int, StringBuilder>();
            for (int i = 0; i < 14; i++) fmc.Add(i, new StringBuilder());
            int pos = 0;
            while (pos < screenBytes.Length)
            {
                for (int i = 0; i < 14; i++)
                {
                    char c = (char)screenBytes[pos];
                    fmc[i].Append(c);
                    pos += 3;
                }
            }
            for (int i = 0; i < 14; i++)
            {
                Console.WriteLine(fmc[i].ToString());
            }
        }

        private double GetRpnDoubleResult(string script)
        {
            try
            {
                string toEval = script;
                if (toEval.Contains("@"))
                {
                    foreach (string key in SimVarCache.LocalVariables.Keys)
                    {
                        // Keys containing a comma, such as typed "(L:X, String)" keys, have no "@"
                        // shortcut.
                        if (!key.Contains(","))
                        {
                            // Substring(3, Length - 4) strips "(L:" and ")", so the key
                            // "(L:Flaps)" is reached through "@Flaps".
                            string inVarStr = "@" + key.Substring(3, key.Length - 4);
                            if (toEval.Contains(inVarStr))
                            {
                                LVarValue lvar = SimVarCache.LocalVariables[key];
                                if (lvar.strVal != null)
                                {
                                    // A string value is inserted without quotes here, unlike the
                                    // full-key substitution below, which wraps it in single
                                    // quotes.
                                    toEval = toEval.Replace(inVarStr, lvar.strVal);
                                }
                                else
                                {
                                    toEval = toEval.Replace(inVarStr, lvar.dVal.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    }
                }
                foreach (string key in SimVarCache.LocalVariables.Keys)
                {
                    if (toEval.Contains(key))
                    {
                        try
                        {
                            if (key.Contains(", String"))
                            {
                                toEval = toEval.Replace(key, "'" + SimVarCache.LocalVariables[key].strVal + "'");
                            }
                            else
                            {
                                // Numbers are formatted with the invariant culture so the decimal
                                // separator is always '.', giving "0.5" rather than "0,5" under a
                                // comma locale. This keeps the parser's input stable.
                                toEval = toEval.Replace(key, SimVarCache.LocalVariables[key].dVal.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                        catch { }
                    }
                }
                foreach (string key in SimVarCache.SimulatorVariablesByName.Keys)
                {
                    if (toEval.Contains(key))
                    {
                        var simVar = SimVarCache.SimulatorVariablesByName[key];
                        if (simVar.strVal != null)
                        {
                            toEval = toEval.Replace(key, "'" + simVar.strVal + "'");
                        }
                        else
                        {
                            toEval = toEval.Replace(key, simVar.dVal.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }

                // A reference that is still present matched no cached key. The text goes to
                // ParseVariables instead of being evaluated, and the caller gets 0.0. This variant
                // also checks for "(SIMVAL:".
                if (toEval.Contains("(L:") || toEval.Contains("(A:") || toEval.Contains("(E:") || toEval.Contains("(P:") || toEval.Contains("(SIMVAL:"))
                {
                    ParseVariables(toEval);
                    return 0.0;
                }

                var parser = new RPNParser();
                var assignments = parser.ParseScript(toEval);
                if (assignments.Count > 0)
                {
                    foreach (var asg in assignments)
                    {
                        // Only an assignment to "result" counts, and the first one found wins. An
                        // expression without one yields 0.0.
                        if (asg != null && asg.varEvtId.Equals("result"))
                        {
                            return asg.value;
                        }
                    }
                }
            }
            catch { /* whatever */ }
            return 0.0;
        }

        /// <summary>
        /// Same as GetRpnDoubleResult with three differences: simulator variables are replaced
        /// before full L-var keys, "(SIMVAL:" is not checked, and a leftover reference or failure
        /// returns "".
        /// </summary>
        private string GetRpnStringResult(string script)
        {
            try
            {
                string toEval = script;
                if (toEval.Contains("@"))
                {
                    foreach (string key in SimVarCache.LocalVariables.Keys)
                    {
                        if (!key.Contains(","))
                        {
                            string inVarStr = "@" + key.Substring(3, key.Length - 4);
                            if (toEval.Contains(inVarStr))
                            {
                                LVarValue lvar = SimVarCache.LocalVariables[key];
                                if (lvar.strVal != null)
                                {
                                    toEval = toEval.Replace(inVarStr, lvar.strVal);
                                }
                                else
                                {
                                    toEval = toEval.Replace(inVarStr, lvar.dVal.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }
                    }
                }
                foreach (string key in SimVarCache.SimulatorVariablesByName.Keys)
                {
                    if (toEval.Contains(key))
                    {
                        var simVar = SimVarCache.SimulatorVariablesByName[key];
                        if (simVar.strVal != null)
                        {
                            toEval = toEval.Replace(key, "'" + simVar.strVal + "'");
                        }
                        else
                        {
                            toEval = toEval.Replace(key, simVar.dVal.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
                foreach (string key in SimVarCache.LocalVariables.Keys)
                {
                    if (toEval.Contains(key))
                    {
                        try
                        {
                            if (key.Contains(", String"))
                            {
                                toEval = toEval.Replace(key, "'" + SimVarCache.LocalVariables[key].strVal + "'");
                            }
                            else
                            {
                                toEval = toEval.Replace(key, SimVarCache.LocalVariables[key].dVal.ToString(CultureInfo.InvariantCulture));
                            }
                        }
                        catch { }
                    }
                }
                if (toEval.Contains("(L:") || toEval.Contains("(A:") || toEval.Contains("(E:") || toEval.Contains("(P:"))
                {
                    ParseVariables(toEval);
                    return "";
                }

                var parser = new RPNParser();
                var assignments = parser.ParseScript(toEval);
                if (assignments.Count > 0)
                {
                    foreach (var asg in assignments)
                    {
                        if (asg != null && asg.varEvtId.Equals("result"))
                        {
                            // A string result is returned as is; a numeric one uses the invariant
                            // culture, so 2.5 becomes "2.5".
                            if (asg.strValue != null) return asg.strValue;
                            else return asg.value.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch { /* whatever */ }
            return "";
        }

        /// <summary>
        /// Rebuilds bvarLvarMaps from scratch. For the mapping profile whose guid matches the
        /// current config, it sets the activation variable to 1 and the initialization variable to
        /// 0, then registers and runs each mapped get-variable once. Every other profile gets its
        /// activation variable set to 0.
        /// </summary>
        private void InitializeBVarHooks()
        {
            bvarLvarMaps.Clear();
            foreach (BVarMappingProfile mapProfile in profile.bvarMappingsDB.mappingProfiles)
            {
                if (currentConfig.bVarProfileGuid.Equals(mapProfile.guid))
                {
                    profile.StartupLog("Enabling BVar Map <" + mapProfile.ActivationLVar + ">");
                    SimVar power = new SimVar();
                    // Substring(1) drops the opening parenthesis, so "(L:Name)" becomes the
                    // assignment target "(>L:Name)".
                    power.var = "(>" + mapProfile.ActivationLVar.Substring(1);
                    power.value = 1;
                    lVarSetComm.ForceAddVar(power);
                    power = new SimVar();
                    power.var = "(>" + mapProfile.InitializationLVar.Substring(1);
                    power.value = 0;
                    lVarSetComm.ForceAddVar(power);
                    foreach (LVarBVarMapping map in mapProfile.mappings)
                    {
                        bvarLvarMaps.Add(map.LVarGetVariable);
                        // Each get-variable is run once right away as remote script code.
                        ExecuteRemoteScriptCode(map.LVarGetVariable);
                    }
                    if (LvarsInSimconnect && bvarLvarMaps.Count > 0)
                    {
                        // Runs only when L-vars go through SimConnect and at least one mapping was
                        // added. It parses "0 " followed by the trigger variable's text.
                        ParseVariables("0 " + bvarMapTrigger.var);
                    }
                }
                else
                {
                    profile.StartupLog("Disabling BVar Map <" + mapProfile.ActivationLVar + ">");
                    SimVar power = new SimVar();
                    power.var = "(>" + mapProfile.ActivationLVar.Substring(1);
                    power.value = 0;
                    lVarSetComm.ForceAddVar(power);
                }
            }
        }

        /// <summary>
        /// Removes a cached local variable only if its name does not appear, as a substring, in any
        /// paused script, any conversation line, any checklist line or the last checklist command.
        /// Any such reference keeps it. A name that is not in the cache is ignored.
        /// </summary>
        public void ReleaseSimulatorLocalVariable(string varName)
        {
            if (SimVarCache.LocalVariables.ContainsKey(varName))
            {
                foreach(PausedScript s in pausedScripts)
                {
                    if (s.code.Contains(varName))
                    {
                        return;
                    }
                }
                foreach(Conversation c in conversationStack.Values)
                {
                    foreach(string l in c.stack.Stack)
                    {
                        if (l.Contains(varName))
                        {
                            return;
                        }
                    }
                }
                foreach(string i in checkListStack.Stack)
                {
                    if (i.Contains(varName))
                    {
                        return;
                    }
                }
                if (lastChecklistCommand != null && lastChecklistCommand.Contains(varName))
                {
                    return;
                }
                SimVarCache.LocalVariables.Remove(varName);
            }
        }

        /// <summary>
        /// Returns true only when every character is '0' to '9' (codes 48 to 57). "42" is true,
        /// while "-1" and "1.5" are false, and an empty string returns true.
        /// </summary>
        private bool isNumeric(string checkStr)
        {
            for (int i = 0; i < checkStr.Length; i++)
            {
                if (checkStr[i] < 48 || checkStr[i] > 57) return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one SimConnect waypoint per route point. Each waypoint requests speed, and
        /// ON_GROUND is added when OnGround is above 0. Only the last waypoint gets WRAP_TO_FIRST,
        /// and only when wrap is set. An empty route sends an empty array.
        /// </summary>
        private void SendWaypointsToObject(List<GeoLocation> route, uint objectId, bool wrap)
        {
            List<SIMCONNECT_DATA_WAYPOINT> wps = new List<SIMCONNECT_DATA_WAYPOINT>();;

            for (int i = 0; i < route.Count; i++)
            {
                var point = route[i];
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                if (i < route.Count - 1)
                {
                    wp.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | ((point.OnGround > 0) ? (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND : 0);
                }
                else
                {
                    wp.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | (wrap ? (uint)SIMCONNECT_WAYPOINT_FLAGS.WRAP_TO_FIRST : 0) | ((point.OnGround > 0) ? (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND : 0);
                }
                wp.Latitude = point.Latitude;
                wp.Longitude = point.Longitude;
                wp.Altitude = point.Altitude;
                wp.ktsSpeed = point.AirSpeed;
                wps.Add(wp);
            }

            int wpIdx = 0;
            var fullWPs = new SIMCONNECT_DATA_WAYPOINT[wps.Count];
            foreach (SIMCONNECT_DATA_WAYPOINT wp in wps)
            {
                if (wpIdx == fullWPs.Length) break;
                fullWPs[wpIdx++] = wp;
            }

            // The array overload of SetDataOnSimObject takes an object[] with one boxed waypoint
            // per element, hence the copy.
            object[] objFullWPs = new object[fullWPs.Length];
            fullWPs.CopyTo(objFullWPs, 0);

            Sim.SetDataOnSimObject(DEFINITIONS.OBJECT_WAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, objFullWPs);
        }

        /// <summary>
        /// Handles only the AI data request. Each callback appends one tab-separated line to
        /// aiExpFilename, opening and closing the file every time. Latitude and longitude keep full
        /// invariant precision, while altitude, speed, heading and vertical speed are rounded with
        /// "F0", so 1234.6 becomes "1235". Errors are logged with their stack trace only.
        /// </summary>
        private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            try
            {
                if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_AI_DATA)
                {
                    aiDataStruct ai = (aiDataStruct)data.dwData[0];
                    using (StreamWriter tw = new StreamWriter(aiExpFilename, true))
                    {
                        tw.WriteLine(data.dwObjectID.ToString() + "\t" +
                            ai.title + "\t" + ai.category + "\t" + ai.atcId + "\t" + ai.atcAirline + "\t" + ai.atcModel + "\t" + ai.atcType + "\t" + ai.trafficState + "\t" +
                            ai.latitude.ToString(CultureInfo.InvariantCulture) + "\t" + ai.longitude.ToString(CultureInfo.InvariantCulture) + "\t" +
                            ai.altitude.ToString("F0", CultureInfo.InvariantCulture) + "\t" + ai.speed.ToString("F0", CultureInfo.InvariantCulture) + "\t" +
                            ai.heading.ToString("F0", CultureInfo.InvariantCulture) + "\t" + ai.vs.ToString("F0", CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Ex: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds "&lt;br&gt;"-separated text from the checklist lines that start with "[]" or
        /// "[*". Each line keeps the text after the first ']'; if that part contains ':' after
        /// position 0, only the text after the last ':' is kept, with ')' removed. The line
        /// containing lastChecklistCommand is wrapped in '*'. For example, "[]x (&gt;L:Beacon
        /// light)" yields "Beacon light", or "*Beacon light*" when it is current.
        /// </summary>
        private void SaveChecklistAsString()
        {
            try
            {
                string res = "";
                if (checkListStack != null)
                {
                    for (int x = 0; x < checkListStack.Stack.Count; x++)
                    {
                        string scr = checkListStack.Stack[x];
                        if (scr.StartsWith("[]") || scr.StartsWith("[*"))
                        {
                            int p = scr.IndexOf("]");
                            if (p > 0)
                            {
                                string d = scr.Substring(p + 1);
                                int e = d.LastIndexOf(":");
                                if (e > 0)
                                {
                                    d = d.Substring(e + 1).Replace(")", "");
                                }
                                if (lastChecklistCommand != null && scr.Contains(lastChecklistCommand))
                                {
                                    res += "*" + d + "*"; 
                                }
                                else
                                {
                                    res += d;
                                }
                                res += "<br>";
                            }
                        }
                    }
                }
                // The fixed key "(L:AaoChecklist, String)" is created on first use and updated in
                // place afterwards. An empty or missing stack stores "".
                if (!(SimVarCache.LocalVariables.ContainsKey("(L:AaoChecklist, String)")))
                {
                    SimVarCache.LocalVariables.Add("(L:AaoChecklist, String)", new LVarValue(res));
                }
                else
                {
                    SimVarCache.LocalVariables["(L:AaoChecklist, String)"].strVal = res;
                }
            }
            catch { }
        }

        /// <summary>
        /// Joins every conversation line with "&lt;br&gt;" and wraps the line at index Line - 1 in
        /// '*', since Line counts from 1. A null conv fails at the key step below, and the catch
        /// leaves nothing stored.
        /// </summary>
        private void SaveConversationAsString(Conversation conv)
        {
            try
            {
                string res = "";
                if (conv != null && conv.stack != null)
                {
                    for (int x = 0; x < conv.stack.Stack.Count; x++)
                    {
                        string scr = conv.stack.Stack[x];
                        if (x == (conv.stack.Line - 1))
                        {
                            res += "*" + scr + "*";
                        }
                        else
                        {
                            res += scr;
                        }
                        res += "<br>";
                    }
                }
                // Drops the last character of varKey and appends ", String)", so "(L:Conv)"
                // becomes "(L:Conv, String)".
                string k = conv.varKey.Substring(0, conv.varKey.Length - 1) + ", String)";
                if (!(SimVarCache.LocalVariables.ContainsKey(k)))
                {
                    SimVarCache.LocalVariables.Add(k, new LVarValue(res));
                }
                else
                {
                    SimVarCache.LocalVariables[k].strVal = res;
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends the icon-off event, sets the voice-recognition variable to 0 and stops any active
        /// dictation. It then stops the timer, so each start produces a single tick. Errors in the
        /// middle step are swallowed, and the timer is still stopped.
        /// </summary>
        private void VoiceRecTimer_Tick(object sender, EventArgs e)
        {
            ExecuteRemoteScriptCode("1 (>K:AAO_VOICEREC_ICON_OFF)");

            try
            {
                SimVarCache.AddOrUpdateLvar(IVoiceRecognitionEngineWrapper.AaoVoiceRecOnVar, 0.0);
                if (currentDictation != null) currentDictation.Stop();
            }
            catch { }
            voiceRecTimer.Stop();
        }

        /// <summary>
        /// Slot 0 always goes to variable 0, whatever its id. Later slots are applied by their id,
        /// and only ids with 0 &lt; id &lt; count are used. Only the first count slots of lsus.vars
        /// are read. With 5 variables, a slot {id 4, value 7} sets variable 4 to 7, while ids 0 or
        /// 5 and above are ignored.
        /// </summary>
        private void SyncNumSimvars(variableDataStruct lsus)
        {
            int nsimvars = SimulatorVariablesByIndex.Count;
            if (nsimvars > 0)
            {
                SimulatorVariablesByIndex[0].dVal = lsus.vars[0].value;
                for (int i = 1; i < nsimvars; i++)
                {
                    if (lsus.vars[i].id > 0 && lsus.vars[i].id < nsimvars)
                    {
                        SimulatorVariablesByIndex[lsus.vars[i].id].dVal = lsus.vars[i].value;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same slot and id rules as SyncNumSimvars, applied to the string variables
        /// and their strVal.
        /// </summary>
        private void SyncStringSimvars(variableStrDataStruct lsus)
        {
            int nsvars = SimulatorStringVariablesByIndex.Count;
            if (nsvars > 0)
            {
                SimulatorStringVariablesByIndex[0].strVal = lsus.vars[0].value;
                for (int i = 1; i < nsvars; i++)
                {
                    if (lsus.vars[i].id > 0 && lsus.vars[i].id < nsvars)
                    {
                        SimulatorStringVariablesByIndex[lsus.vars[i].id].strVal = lsus.vars[i].value;
                    }
                }
            }
        }

        /// <summary>
        /// Stores each direct property of token as a string L-var named from token.Path, a dot and
        /// the property name, with "_1", "_2" and so on appended when the name is already in
        /// allPaths. The stored value is the JSON text of the property value, so a nested object is
        /// kept as text. Object items of a collection are recursed into through each of their
        /// property values. The root object's Path is empty, so the root property "a" becomes
        /// "(L:.a, String)".
        /// </summary>
        private void JTokenToLVars(JToken token, List<string> allPaths)
        {
            if (token != null)
            {
                foreach (var prop in token)
                {
                    if (prop is JProperty)
                    {
                        JProperty jProp = (JProperty)prop;
                        int c = 1;
                        string propertyName = token.Path + "." + jProp.Name;
                        // allPaths is shared by the whole walk, so the suffix counts repeats
                        // across all calls, not only within one object.
                        while (allPaths.Contains(propertyName))
                        {
                            propertyName = token.Path + "." + jProp.Name + "_" + (c++);
                        }
                        string path = "(L:" + propertyName + ", String)";
                        LVarValue data = new LVarValue(jProp.Value.ToString());
                        allPaths.Add(propertyName);
                        AddOrSetLVar(path, data);
                    }
                    else if (prop is JObject)
                    {
                        foreach (KeyValuePair<string, JToken> child in (JObject)prop)
                        {
                            JTokenToLVars(child.Value, allPaths);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first, extending path with each child's Name, and stores only leaf
        /// nodes. Attributes are not in ChildNodes and are never visited. A text node's path ends
        /// in ".#text" (6 characters), which is cut off, so "root.item.#text" becomes "root.item",
        /// and repeats become "root.item[1]", "root.item[2]" and so on.
        /// </summary>
        private void XmlNodeToLVars(XmlNode node, string path, List<string> allPaths)
        {
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    XmlNodeToLVars(child, path + "." + child.Name, allPaths);
                }
                if (node.ChildNodes.Count == 0)
                {
                    int c = 1;
                    string propertyName = path;
                    if (propertyName.EndsWith("#text"))
                    {
                        propertyName = propertyName.Substring(0, propertyName.Length - 6);
                    }
                    string uniqueName = propertyName;
                    while (allPaths.Contains(uniqueName))
                    {
                        uniqueName = propertyName + "[" + (c++) + "]";
                    }
                    string lvarName = "(L:" + uniqueName + ", String)";
                    LVarValue data = new LVarValue(node.InnerText);
                    // strVal is set explicitly to the inner text as well as passed to the
                    // constructor, so the string field holds it whatever the constructor does with
                    // the argument.
                    data.strVal = node.InnerText;
                    allPaths.Add(uniqueName);
                    AddOrSetLVar(lvarName, data);
                }
            }
        }

        /// <summary>
        /// Writes each variable to the console, then updates an existing entry's number and string
        /// together in place, or inserts the given instance under a new name.
        /// </summary>
        private void AddOrSetLVar(string lvarName, LVarValue lv)
        {
            System.Console.WriteLine(lvarName + ": " + lv.strVal + " " + lv.dVal.ToString());
            if (SimVarCache.LocalVariables.TryGetValue(lvarName, out LVarValue tmpLvar))
            {
                // this callback impl. breaks SimConnect local var change detection,
                // but everything else in MSFS-land breaks if we were to re-create object instances.
                tmpLvar.dVal = lv.dVal;
                tmpLvar.strVal = lv.strVal;
            }
            else
            {
                SimVarCache.LocalVariables.Add(lvarName, lv);
            }
        }
    }

}
