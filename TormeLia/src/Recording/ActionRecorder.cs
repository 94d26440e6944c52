/*
 * Records simulator events, script calls and event counters as timestamped script lines. Producers
 * put objects on the static _EventQueue. After Start, a 50 ms timer drains that queue on a pool
 * thread, adds the time elapsed since Start to a running total, and appends one "(WAIT:ms) ..."
 * line per recognised object to recordingList under recordingLock. DumpAllRecordings hands those
 * lines off and empties the list. Stop halts the timer and, when _autosave is set, writes the
 * lines still in the list to a timestamped file in the scripts folder. Start must run before
 * either of them, since it creates the list and the file name.
 */
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Timers;

namespace TormeLia.Recording
{
    public class ActionRecorder
    {
        public static AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        public bool IsStarted = false;

        /// <summary>
        /// Shared by all instances; objects that are not one of the three types handled by the
        /// timer are dequeued and dropped.
        /// </summary>
        public static readonly ConcurrentQueue<object> _EventQueue = new ConcurrentQueue<object>();
        /// <summary>
        /// Set from another thread to ask the timer handler to call Stop once it has drained the
        /// queue.
        /// </summary>
        public volatile bool _stop = false;
        public volatile bool _autosave;

        private List<string> recordingList;
        private readonly object recordingLock = new object();
        private string fileName;
        /// <summary>
        /// lastActionTs holds the DateTime ticks of the last processed event, and totalMilliseconds
        /// holds the running offset from Start that goes into each WAIT.
        /// </summary>
        private long lastActionTs;
        private long totalMilliseconds;
        private readonly System.Timers.Timer processingTimer = new System.Timers.Timer();

        public ActionRecorder()
        {
            _autosave = true;
            processingTimer = new System.Timers.Timer();
            processingTimer.Interval = 50;
            processingTimer.Elapsed += ProcessingTimer_Elapsed;
        }

        private void ProcessingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            while (_EventQueue.TryDequeue(out object ctrlEvent))
            {
                // Time is measured when an event is dequeued, not when it was queued, so offsets
                // lag by up to one timer interval, and events drained in the same tick get nearly
                // the same offset. Example: the first event dequeued 1.2 s after Start adds 1200
                // and gives (WAIT:1200); one dequeued 0.3 s later gives (WAIT:1500).
                TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - lastActionTs);
                totalMilliseconds = totalMilliseconds + Convert.ToInt32(elapsed.TotalMilliseconds);
                lastActionTs = DateTime.Now.Ticks;
                if (ctrlEvent is FlightSimEvent ev)
                {
                    recordFlightsimEvent(ev);
                }
                else if (ctrlEvent is ScriptCall script)
                {
                    recordScriptCall(script);
                }
                else if (ctrlEvent is EventCounter evcnt)
                {
                    recordEventCounter(evcnt);
                }
            }
            if (_stop)
            {
                Stop();
            }
        }        

        /// <summary>
        /// Turns the event into RPN-style text that stores ValueToSet into the named target, with
        /// the prefix chosen by event type. The value uses the invariant culture, so decimals
        /// always use a dot. Types not matched here, including AAO virtual SINGLE or SCRIPT events,
        /// leave str empty, and nothing is recorded.
        /// </summary>
        void recordFlightsimEvent(FlightSimEvent keyEvent)
        {
            string str = "";
            if (keyEvent.type == FS_EVENT_TYPE.HTML)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>H:" + keyEvent.SimulatorEventName + ", Number)";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.LVAR)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>L:" + keyEvent.SimulatorEventName + ", Number)";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.LVARINT)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>L:" + keyEvent.SimulatorEventName + ")";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.BVAR)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>B:" + keyEvent.SimulatorEventName + ")";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.RPN)
            {
                str = str + " " + keyEvent.SimulatorEventName; // just print the RPN expression
            }
            else if (keyEvent.type == FS_EVENT_TYPE.XPLANE_COMMAND)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>CMD:" + keyEvent.SimulatorEventName + ")";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.XPLANE_DATAREF)
            {
                str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>DREF:" + keyEvent.SimulatorEventName + ")";
            }
            else if (keyEvent.type == FS_EVENT_TYPE.SINGLE && !keyEvent.IsAaoVirtualEvent ||
                     keyEvent.type == FS_EVENT_TYPE.SCRIPT        && !keyEvent.IsAaoVirtualEvent)
            {
                // The clamp writes back to the event object. With a multiplier of 3, " 1
                // (>K:NAME)" appears three times on one line.
                if (keyEvent.RollMultiplier < 1) keyEvent.RollMultiplier = 1;
                for (int i = 0; i < keyEvent.RollMultiplier; i++)
                {
                    str = str + " " + keyEvent.ValueToSet.ToString(CultureInfo.InvariantCulture) + " " + "(>K:" + keyEvent.SimulatorEventName + ")";
                }
            }

            // str starts with a space, so the line reads "(WAIT:1200) 1 (>K:NAME)", the same
            // single space recordScriptCall adds explicitly; RecEvent.ScriptString relies on that
            // space when it strips the prefix.
            if (str.Length > 0)
            {
                lock (recordingLock) recordingList.Add("(WAIT:" + totalMilliseconds.ToString() + ")" + str);
            }
        }

        /// <summary>
        /// Replaces every "(L:scriptId)" token with the current value. For example, scriptId "x"
        /// with value 5 turns "(L:x) 1 +" into "5 1 +".
        /// </summary>
        void recordScriptCall(ScriptCall script)
        {
            string str = script.scriptCode;
            if (script.scriptId != null)
            {
                string var = "(L:" + script.scriptId + ")";
                str = str.Replace(var, script.scriptVarValue.ToString(CultureInfo.InvariantCulture));
            }
            lock (recordingLock) recordingList.Add("(WAIT:" + totalMilliseconds.ToString() + ") " + str);
        }

        void recordEventCounter(EventCounter evcnt)
        {
            lock (recordingLock) recordingList.Add("(WAIT:" + totalMilliseconds.ToString() + ") " + evcnt.ScriptString);
        }

        /// <summary>
        /// Returns false without changes if already started, or if anything during setup throws.
        /// </summary>
        public bool Start()
        {
            if (IsStarted)
            {
                return false;
            }
            try
            {
                // Discards events queued before this start so they are not recorded.
                while (_EventQueue.TryDequeue(out object ctrlEvent)) { }

                // The name is built from the current date and time parts, each passed through
                // Definitions.make2Digits.
                fileName = Path.Combine(Definitions.Instance.scriptsPath, "AaoActionRecording_" +
                     Definitions.make2Digits(DateTime.Now.Year) +
                     Definitions.make2Digits(DateTime.Now.Month) +
                     Definitions.make2Digits(DateTime.Now.Day) +
                     Definitions.make2Digits(DateTime.Now.Hour) +
                     Definitions.make2Digits(DateTime.Now.Minute) +
                     Definitions.make2Digits(DateTime.Now.Second) +
                     ".txt");

                _stop = false;
                // The list and timestamps are reset before the timer starts, so the first Elapsed
                // call sees an empty list and a zero offset.
                recordingList = new List<string>();
                lastActionTs = DateTime.Now.Ticks;
                totalMilliseconds = 0;                
                processingTimer.Start();
                IsStarted = true;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Runs on the caller's thread or on the timer thread through _stop. The file is
        /// overwritten, and recordingList is left as it is, so lines not yet taken by
        /// DumpAllRecordings remain available.
        /// </summary>
        public void Stop()
        {
            IsStarted = false;
            processingTimer.Stop();
            lock (recordingLock)
            if (_autosave && recordingList.Count > 0)
            {
                using (StreamWriter writer = new StreamWriter(fileName, false))
                {
                    foreach (string line in recordingList)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Moves every line out under the lock, oldest first, and leaves the list empty, so each
        /// line is returned by exactly one call; null entries come back as empty strings.
        /// </summary>
        public List<string> DumpAllRecordings()
        {
            List<string> currentList = new List<string>();
            lock (recordingLock)
            while (recordingList.Count > 0)
            {
                currentList.Add(recordingList[0] ?? "");
                recordingList.RemoveAt(0);
            }
            return currentList;
        }
    }
}
