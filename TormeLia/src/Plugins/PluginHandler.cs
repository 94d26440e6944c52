/*
 * Runs an external plugin executable as a child process and answers its JSON requests over two
 * anonymous pipes. Start creates the pipes, passes their client handles on the command line,
 * launches the process and posts the first asynchronous read. OnDataReceived decodes each read as
 * UTF-8, passes it to ProcessRequest, writes the reply and only then posts the next read, so
 * requests and replies strictly alternate. ProcessRequest applies the request's triggers, variable
 * writes, scripts and MIDI input to the shared script handler, variable cache and main window, and
 * fills in the requested values. Stop kills the process and closes both pipes; another thread can
 * ask for it by setting _stop, which a timer checks every 100 ms while the handler runs.
 */
namespace TormeLia.Plugins {
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;
   using System.Windows.Automation;
   using System.IO;
   using System.IO.Pipes;
   using System.Diagnostics;
   using System.Threading;
   using System.Timers;
   using Newtonsoft.Json;
   using WebAPI.JSON;
   using System.Runtime.InteropServices;
   using System.Windows.Threading;
   using System.Speech.Synthesis;
   using System.Speech.AudioFormat;
   using System.Globalization;

   using TormeLia.Scripting;
   using WebAPI;
   using System.Linq.Expressions;

   public class PluginHandler {

      /// <summary>
      /// Blocks a second Start while a process is running; it is set only after the process has
      /// launched and is cleared by Stop.
      /// </summary>
      protected Boolean IsStarted;

      /// <summary>
      /// Volatile so that a write from any thread is seen by the timer thread;
      /// ShutdownTimer_Elapsed clears it before calling Stop, so one request causes one Stop.
      /// </summary>
      public volatile bool _stop = false;
      private System.Timers.Timer shutdownTimer = new System.Timers.Timer();

      /// <summary>
      /// Named from this side's view: readPipe carries requests from the plugin and writePipe
      /// carries replies back to it.
      /// </summary>
      AnonymousPipeServerStream readPipe = null;
      AnonymousPipeServerStream writePipe = null;
      Process myPlugin = null;

      /// <summary>
      /// The receive buffer is reused by every BeginRead, and each completed read is decoded and
      /// handled as one request on its own.
      /// </summary>
      byte[] inBuffer = new byte[65535];
      byte[] outBuffer = new byte[65535];

      /// <summary>
      /// Serves the pull and get lookups; the LocalVariables dictionary used below is static and
      /// shared beyond this handler.
      /// </summary>
      SimVarCache myVarCache = new SimVarCache();
      Definitions profile = Definitions.Instance;

      public PluginHandler() {
         shutdownTimer = new System.Timers.Timer();
         shutdownTimer.Interval = 100;
         shutdownTimer.Elapsed += new System.Timers.ElapsedEventHandler(ShutdownTimer_Elapsed);
      }

      private void ShutdownTimer_Elapsed(object sender, ElapsedEventArgs e) {
         if (_stop) {
            _stop = false;
            Stop();
         }
      }

      /// <summary>
      /// Returns an empty string for null or empty input, or when deserialization or anything
      /// outside the per-item try blocks throws. Otherwise the request object is changed in place
      /// and serialized as the reply. IgnoreAndPopulate gives members missing from the JSON their
      /// declared default values.
      /// </summary>
      private string ProcessRequest(String json) {
         String response = "";
         if (json != null && json.Length > 0) {
            try {
               CommObject pi = JsonConvert.DeserializeObject<CommObject>(json, new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate });
               if (pi != null) {
                  if (pi.deviceId != null) {
                     List<String> cmds;
                     // The lock covers the whole lookup and drain. Commands are taken from index 0
                     // each time, so they keep their order: with three queued, cnt is 3 and the
                     // reply gets them first to last, leaving the shared list empty so each is
                     // delivered once.
                     lock (WebAPIAjaxServer.sendCommands)
                     if (WebAPIAjaxServer.sendCommands.TryGetValue(pi.deviceId, out cmds)) {
                        pi.commands = new List<String>();
                        int cnt = cmds.Count();
                        for (int i = 0; i < cnt; i++) {
                           pi.commands.Add(cmds[0]);
                           cmds.RemoveAt(0);
                        }
                     }
                  }

                  if (pi.triggers != null) {
                     foreach (Trigger otrg in pi.triggers) {
                        try {
                           if (otrg.evt.Length > 0) {
                              // Drops the first four characters and the last one: an evt of
                              // "(>K:ABC)" gives "ABC". An evt of one to four characters makes
                              // Substring throw, and the empty catch skips that trigger.
                              String mcode = otrg.evt.Substring(4, otrg.evt.Length - 5);
                              if (Definitions.Instance.IsScript(mcode)) {
                                 // A matching script is handed its value through
                                 // (L:AaoButtonValue) before it runs; otherwise the value and the
                                 // full event text run as code, such as "1.5 (>K:ABC)", with
                                 // invariant culture so the decimal separator is always a period.
                                 SimVarCache.LocalVariables["(L:AaoButtonValue)"].dVal = otrg.value;
                                 ScriptHandler.Instance.ExecuteRemoteScript(mcode, otrg.value);
                              } else {
                                 double dVal = otrg.value;
                                 String cmdStr = dVal.ToString(CultureInfo.InvariantCulture) + " " + otrg.evt;
                                 ScriptHandler.Instance.ExecuteRemoteScriptCode(cmdStr);
                              }
                           }
                        } catch {
                        }
                     }
                     // Handled triggers are cleared so they are not echoed back; the pull lists
                     // are kept because their filled values are the reply.
                     pi.triggers.Clear();
                  }
                  if (pi.pulllvars != null) {
                     foreach (SimVar simVar in pi.pulllvars) {
                        try {
                           if (simVar.var.Length > 0) {
                              simVar.value = myVarCache.PullValue(simVar.var);
                           }
                        } catch {
                        }
                     }
                  }
                  if (pi.pullstringlvars != null) {
                     foreach (SimStringVar simVar in pi.pullstringlvars) {
                        try {
                           if (simVar.var.Length > 0) {
                              simVar.value = myVarCache.PullStringValue(simVar.var);
                           }
                        } catch {
                        }
                     }
                  }
                  if (pi.setvars != null) {
                     foreach (SimVar simVar in pi.setvars) {
                        try {
                           if (simVar.var != null && simVar.var.Length > 0) {
                              // Names starting with "(B:" are stored straight into LocalVariables,
                              // created on first use, and never reach the script engine.
                              if (simVar.var.StartsWith("(B:")) {
                                 LVarValue lvv;
                                 if (SimVarCache.LocalVariables.TryGetValue(simVar.var, out lvv)) {
                                    lvv.dVal = simVar.value;
                                 } else {
                                    lvv = new LVarValue(simVar.value);
                                    SimVarCache.LocalVariables.Add(simVar.var, lvv);
                                 }
                              } else {
                                 if (!simVar.var.StartsWith("(>")) {
                                    // Any other name is turned into assignment form by replacing
                                    // its first character: "(L:X)" becomes "(>L:X)", which then
                                    // runs as "value (>L:X)".
                                    simVar.var = "(>" + simVar.var.Substring(1);
                                 }
                                 double dVal = simVar.value;
                                 String cmdStr = dVal.ToString(CultureInfo.InvariantCulture) + " " + simVar.var;
                                 ScriptHandler.Instance.ExecuteRemoteScriptCode(cmdStr);
                              }
                           }
                        } catch {
                        }
                     }
                     pi.setvars.Clear();
                  }
                  if (pi.setstringvars != null) {
                     foreach (SimStringVar simVar in pi.setstringvars) {
                        try {
                           if (simVar != null && simVar.var != null && simVar.var.Length > 0) {
                              LVarValue lvv;
                              // A name that already exists as a local variable only has its string
                              // value replaced; any other name is assigned through script code
                              // with the value in single quotes.
                              if (SimVarCache.LocalVariables.TryGetValue(simVar.var, out lvv)) {
                                 lvv.strVal = simVar.value;
                              } else {
                                 if (!simVar.var.StartsWith("(>")) {
                                    simVar.var = "(>" + simVar.var.Substring(1);
                                 }
                                 String cmdStr = "'" + simVar.value + "' " + simVar.var;
                                 ScriptHandler.Instance.ExecuteRemoteScriptCode(cmdStr);
                              }
                           }
                        } catch {
                        }
                     }
                     pi.setstringvars.Clear();
                  }

                  if (pi.scripts != null) {
                     foreach (WebAPI.JSON.Script script in pi.scripts) {
                        try {
                           ScriptHandler.Instance.ExecuteRemoteScriptCode(script.code);
                        } catch {
                        }
                     }
                     pi.scripts.Clear();
                  }
                  if (pi.getvars != null) {
                     foreach (SimVar simVar in pi.getvars) {
                        try {
                           if (simVar.var.Length > 0) {
                              // GetValue receives the whole requested list along with the single
                              // name being looked up.
                              simVar.value = myVarCache.GetValue(simVar.var, pi.getvars);
                           }
                        } catch {
                        }
                     }
                  }
                  if (pi.getstringvars != null) {
                     foreach (SimStringVar simStringVar in pi.getstringvars) {
                        try {
                           if (simStringVar.var.Length > 0) {
                              simStringVar.value = myVarCache.GetStringValue(simStringVar.var, pi.getstringvars);
                           }
                        } catch {
                        }
                     }
                  }
                  if (pi.releasevars != null) {
                     foreach (SimVar simVar in pi.releasevars) {
                        // Unlike the other sections, there is no per-item try here: an exception
                        // ends processing, and the outer catch turns the reply into an empty
                        // string.
                        ScriptHandler.Instance.ReleaseSimulatorLocalVariable(simVar.var);
                     }
                     pi.releasevars.Clear();
                  }
                  if (pi.axis != null) {
                     foreach (Axis axis in pi.axis) {
                        try {
                           // Device numbers are negated before the event is queued, so device 3
                           // arrives as -3.
                           MidiAxisEvent mae = new MidiAxisEvent(-1 * axis.dev, axis.chn, axis.axis, axis.value, axis.devMin, axis.devMax);
                           MainWindow.Instance.EnqueueMIDIEvent(mae);
                        } catch {
                        }
                     }
                     pi.axis.Clear();
                  }

                  if (pi.buttons != null) {
                     foreach (Button button in pi.buttons) {
                        try {
                           // A non-negative bval sends a single event with that value; a negative
                           // bval sends a full click, a 127 press followed by a 0 release.
                           if (button.bval >= 0) {
                              MidiEvent me = new MidiEvent(-1 * button.dev, button.chn, button.btn, button.bval);
                              me.encoderType = MidiEncoderType.CLICK;
                              MainWindow.Instance.EnqueueMIDIEvent(me);
                           } else {
                              MidiEvent me = new MidiEvent(-1 * button.dev, button.chn, button.btn, 127);
                              me.encoderType = MidiEncoderType.CLICK;
                              MainWindow.Instance.EnqueueMIDIEvent(me);

                              me = new MidiEvent(-1 * button.dev, button.chn, button.btn, 0);
                              me.encoderType = MidiEncoderType.CLICK;
                              MainWindow.Instance.EnqueueMIDIEvent(me);
                           }
                        } catch {
                        }
                     }
                     pi.buttons.Clear();
                  }
                  // The reply is the request itself, with handled lists cleared and requested
                  // values filled in.
                  response = JsonConvert.SerializeObject(pi);
               }
            } catch {
            }
         }
         return response;
      }

      /// <summary>
      /// Returns false when already started or when any step fails, in which case Stop tears down
      /// whatever was created. Given the pipe directions, the plugin's first argument is the handle
      /// it writes requests to and the second is the one it reads replies from.
      /// </summary>
      public Boolean Start(String pluginExe) {
         if (IsStarted) {
            return false;
         }
         try {
            shutdownTimer.Start();

            readPipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
            writePipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);

            myPlugin = new Process();
            myPlugin.StartInfo.FileName = pluginExe;
            myPlugin.StartInfo.UseShellExecute = false;
            myPlugin.StartInfo.Arguments = readPipe.GetClientHandleAsString() + " " + writePipe.GetClientHandleAsString();
            myPlugin.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            myPlugin.Start();
            IsStarted = true;

            // The child holds its inherited copies from here on; releasing this process's copies
            // lets the server ends see the pipe close when the child exits.
            readPipe.DisposeLocalCopyOfClientHandle();
            writePipe.DisposeLocalCopyOfClientHandle();

            readPipe.BeginRead(inBuffer, 0, 65535, OnDataReceived, readPipe);

            return true;
         } catch {
            Stop();
         }
         return false;
      }

      /// <summary>
      /// Runs on a thread-pool thread. Any exception, including one raised after Stop has closed
      /// the pipes, skips the next BeginRead, so the read loop ends silently.
      /// </summary>
      private void OnDataReceived(IAsyncResult ar) {
         if (myPlugin != null) {
            try {
               int bytesRead = readPipe.EndRead(ar);
               string str = Encoding.UTF8.GetString(inBuffer, 0, bytesRead);
               var response = ProcessRequest(str);
               byte[] outBuffer = Encoding.UTF8.GetBytes(response);
               writePipe.Write(outBuffer, 0, outBuffer.Length);
               // Waits until the plugin has read the reply before the next request is accepted.
               writePipe.WaitForPipeDrain();
               readPipe.BeginRead(inBuffer, 0, 65535, OnDataReceived, readPipe);
            } catch {
            }
         }
      }

      /// <summary>
      /// Each step has its own try, so a failing step does not block the rest, and the method may
      /// be called more than once.
      /// </summary>
      public void Stop() {
         if (myPlugin != null) {
            try {
               myPlugin.Kill();
               myPlugin.Close();
            } catch {
            } finally {
               myPlugin = null;
            }
         }
         if (readPipe != null) {
            try {
               readPipe.Close();
            } catch { }
         }
         if (writePipe != null) {
            try {
               writePipe.Close();
            } catch { }
         }
         // Clearing the flag and stopping the timer last lets Start run again afterwards.
         IsStarted = false;
         shutdownTimer.Stop();
      }
   }


}
