/*
 * Runs one pass of the script handler on every timer tick, in a fixed order. First it adapts the
 * timer interval. It then feeds queued and paused scripts into _scriptFiFo and steps the
 * TTS-blocking queue, the conversation stacks and the checklist stack. Next it drains the parse
 * and prepare queues, flushes pending LVar writes and requests SimConnect data, or counts ticks
 * without a connection and reconnects. SyncLvars keeps lVarKeys and lVarGetComm in line with the
 * keys in SimVarCache.LocalVariables. GetWaitingTicks turns the (SLEEP:, (SPLIT: and (WAIT: tags
 * in a script line into a delay in 100 ns ticks, which the conversation and checklist code uses to
 * schedule its next step.
 */
using Candle;
using TormeLia.WebAPI.JSON;
using Microsoft.FlightSimulator.SimConnect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace TormeLia.Scripting {
    public partial class ScriptHandlerWorker : Window {
        /// <summary>
        /// Timer callback that does all periodic work. A stop request ends the timer; otherwise
        /// everything after the interval bookkeeping runs inside one try block. An exception in any
        /// step is logged, and the rest of that tick is skipped.
        /// </summary>
        private void AutoscriptTimer_Tick(object sender, EventArgs e) {
            // Only the first tick after start uses the timer's initial interval; from then on the
            // base period is 75 ms.
            if (autoscriptTimerFirst) {
                autoscriptTimerFirst = false;
                autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            }
            autosscriptTimerTicks++;
            // DateTime ticks are 100 ns, so dividing by 10000 gives the gap since the previous
            // tick in milliseconds.
            autosscriptTimerDurationAvg.Add((DateTime.Now.Ticks - autoScriptTimerTicked) / 10000);
            // Keeps a sliding window of the 10 newest gap samples.
            if (autosscriptTimerDurationAvg.Count > 10) {
                autosscriptTimerDurationAvg.RemoveAt(0);
            }
            // Runs the interval adjustment once every 100 ticks, which is 7.5 s only while the
            // interval is 75 ms.
            if (autosscriptTimerTicks % 100 == 0) {   // Check every 7.5s
                long avg = 0;
                for (int i = 0; i < autosscriptTimerDurationAvg.Count; i++) {
                    avg += autosscriptTimerDurationAvg[i];
                }
                // Count is at least 1 here, because a sample was added earlier in this same tick.
                avg /= autosscriptTimerDurationAvg.Count;
                // Nudges the interval by 5 ms per check. For example, an average gap of 90 ms
                // against a 75 ms target differs by 15, so the interval grows to 80. A gap of 80
                // differs by only 5, so it shrinks to 70.
                if (Math.Abs(avg - currentAutoTimerInterval) > 10) {
                    currentAutoTimerInterval += 5;
                    autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, currentAutoTimerInterval);
                } else {
                    currentAutoTimerInterval -= 5;
                    autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, currentAutoTimerInterval);
                }
                // Publishes the current interval in milliseconds under this local-variable key,
                // creating the entry on first use.
                if (!SimVarCache.LocalVariables.ContainsKey("(L:AaoScriptsFps, Number)")) {
                    SimVarCache.LocalVariables.Add("(L:AaoScriptsFps, Number)", new LVarValue(currentAutoTimerInterval));
                } else {
                    SimVarCache.LocalVariables["(L:AaoScriptsFps, Number)"].dVal = currentAutoTimerInterval;
                }
            }
            // After more than 2000 ticks the samples, counter and interval go back to their
            // starting state, so drift from repeated adjustments cannot build up indefinitely.
            if (autosscriptTimerTicks > 2000) {
                autosscriptTimerDurationAvg.Clear();
                autosscriptTimerTicks = 0;
                currentAutoTimerInterval = 75;
                autoscriptTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            }
            // Stamped before the script work below runs, so the next sample covers this tick's
            // processing time plus the idle wait.
            autoScriptTimerTicked = DateTime.Now.Ticks;
            // A token in _stop clears the scripts and stops the timer. The token is put back, so
            // _stop still holds a value after the timer has stopped.
            if (_stop.TryDequeue(out _)) {
                ClearScripts();
                autoscriptTimer.Stop();
                _stop.Enqueue(true);
            } else {
                try {
                    // Script work runs only with a loaded config and Processing set. The TTS,
                    // conversation, checklist and queue draining below run regardless.
                    if (currentConfig != null && Processing) {
                        // SyncLvars runs only while the LVars are not handled through SimConnect.
                        if (!LvarsInSimconnect) {
                            SyncLvars();
                        }

                        // Parse Inputevents
                        if (Sim != null && Sim.Connect != null) {
                            // InputEventResultStack is rebuilt in the same order in which the
                            // GetInputEvent requests are sent.
                            InputEventResultStack.Clear();
                            foreach (string key in InputEventsToQuery) {
                                // Drops the first four characters and every ")" from the key to
                                // get the name looked up in SimVarCache.InputEvents. A request is
                                // sent only when both that name and the key itself are known.
                                string inputEvent = key.Substring(4).Replace(")", "");
                                if (SimVarCache.InputEvents.TryGetValue(inputEvent, out ulong hash) 
                                 && SimVarCache.LocalVariables.TryGetValue(key, out LVarValue lvar)) {
                                    InputEventResultStack.Add(lvar);
                                    Sim.Connect.GetInputEvent(DATA_REQUESTS.GET_INPUT_EVENT, hash);
                                }
                            }
                        }

                        // Parse Autoscripts in ScriptProfile
                        foreach (AutoScript autoScript in profile.GlobalScripts) {
                            ProcessAutoScript(autoScript);
                        }

                        // Parse loaded autoscripts
                        if (currentConfig.AllAutoScripts != null) {
                            foreach (AutoScript autoScript in currentConfig.AllAutoScripts) {
                                // Scripts that Contains finds in GlobalScripts are skipped here,
                                // so they are not processed twice in one tick.
                                if (!profile.GlobalScripts.Contains(autoScript)) {
                                    ProcessAutoScript(autoScript);
                                }
                            }
                        }

                        // Parse Paused scripts
                        var nowTicks = DateTime.Now.Ticks;
                        // Runs c times over a list that shrinks in place. rtd advances only for
                        // kept entries, because RemoveAt shifts the next entry into the same
                        // index. With three entries and the middle one removed, the indices
                        // visited are 0, 1, 1.
                        int c = pausedScripts.Count;
                        int rtd = 0;
                        for (int i = 0; i < c; i++) {
                            var ps = pausedScripts[rtd];
                            bool remove = false;
                            if (ps.type == PAUSETYPE.TIMEOUT) {
                                // A timeout wait fires once its deadline has passed. A continuous
                                // entry is re-armed at now plus its milliseconds; any other entry
                                // is dropped after it runs.
                                if (ps.exec == PAUSEEXEC.WAIT_FOR && ps.triggerAtTicks < nowTicks) {
                                    if (ps.continuous) {
                                        ps.triggerAtTicks = DateTime.Now.AddMilliseconds(ps.milliseconds).Ticks;
                                    } else {
                                        remove = true;
                                    }
                                    // Debug entries get the "_D_" prefix, the same marker that the
                                    // prepare-queue loop below strips and turns into the debug
                                    // flag.
                                    ExecuteRemoteScriptCode(ps.debug ? "_D_" + ps.code : ps.code);
                                } else if (ps.exec == PAUSEEXEC.REPEAT_WHILE || ps.exec == PAUSEEXEC.REPEAT_UNTIL) {
                                    if (ps.triggerAtTicks < nowTicks) {
                                        remove = true;
                                    } else {
                                        ExecuteRemoteScriptCode(ps.code);
                                    }
                                }
                            } else if (ps.type == PAUSETYPE.RPN) {
                                // The RPN condition is evaluated on every tick while the entry is
                                // paused.
                                double res = GetRpnDoubleResult(ps.rPNCondition);
                                if (ps.exec == PAUSEEXEC.WAIT_FOR) {
                                    // WAIT_FOR fires on any positive result.
                                    if (res > 0) {
                                        // Continuous entries stay in the list and can fire again
                                        // on a later tick.
                                        remove = !ps.continuous;
                                        string nsc = ps.code;
                                        if (nsc.StartsWith(" ")) {
                                            // Convert.ToInt32 rounds to the nearest integer, so a
                                            // result of 2.6 queues "3 " followed by the code. When
                                            // the code already starts with a space, no second
                                            // space is added.
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        } else {
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + " " + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        }
                                    }
                                } else if (ps.exec == PAUSEEXEC.REPEAT_WHILE) {
                                    // REPEAT_WHILE fires only on an exact 1.0, so the prefix it
                                    // queues is always "1".
                                    if (res == 1.0) {
                                        remove = !ps.continuous;
                                        string nsc = ps.code;
                                        if (nsc.StartsWith(" ")) {
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        } else {
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + " " + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        }
                                    }
                                } else if (ps.exec == PAUSEEXEC.REPEAT_UNTIL) {
                                    // REPEAT_UNTIL fires only on exactly 0, so the prefix it
                                    // queues is always "0".
                                    if (res == 0) {
                                        remove = !ps.continuous;
                                        string nsc = ps.code;
                                        if (nsc.StartsWith(" ")) {
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        } else {
                                            var id = Convert.ToInt32(res);
                                            ScriptCall newScript = new ScriptCall(id + " " + nsc);
                                            newScript.Parser = ps.parser;
                                            _scriptFiFo.Enqueue(newScript);
                                        }
                                    }
                                }
                            } else if (ps.type == PAUSETYPE.EVENT) {
                                // Event-type repeats run their code on every tick and are never
                                // removed in this loop. Event-type WAIT_FOR entries are left
                                // untouched here.
                                if (ps.exec == PAUSEEXEC.REPEAT_WHILE || ps.exec == PAUSEEXEC.REPEAT_UNTIL) {
                                    ExecuteRemoteScriptCode(ps.code);
                                }
                            }
                            // Removing an entry also drops its code from checkedScripts.
                            if (remove) {
                                pausedScripts.RemoveAt(rtd);
                                if (checkedScripts.Contains(ps.code)) {
                                    checkedScripts.Remove(ps.code);
                                }
                            } else {
                                rtd++;
                            }
                        }

                        // Add scripts to FIFO que
                        foreach (var call in repeatingScripts.Values) {
                            _scriptFiFo.Enqueue(call);
                        }
                    }

                    // At most one TTS-blocking script is released per tick. Release is gated by
                    // (L:AdvTtsBusy) being 0, and the variable is set to 1 on release, so the next
                    // entry waits until it is back at 0.
                    if (ttsBlockingStack.Count > 0) {
                        bool parse = true;
                        if (SimVarCache.LocalVariables.TryGetValue("(L:AdvTtsBusy)", out LVarValue val)) {
                            if (val.dVal != 0) {
                                parse = false;
                            }
                        } else {
                            // A missing busy variable does not block. It is created, and the entry
                            // is released on this tick.
                            val = SimVarCache.AddOrUpdateLvar("(L:AdvTtsBusy)", 1);
                        }
                        if (parse) {
                            val.dVal = 1;
                            var newScript = ttsBlockingStack[0];
                            ttsBlockingStack.RemoveAt(0);
                            Console.WriteLine(newScript.scriptCode);
                            _scriptFiFo.Enqueue(newScript);
                        }
                    }

                    // Walks the active conversations. Removing a finished one ends the walk for
                    // this tick, so at most one conversation is removed per tick.
                    foreach (string key in conversationStack.Keys) {
                        var conv = conversationStack[key];
                        // A conversation advances only when it is unpaused, unblocked and past its
                        // waitToContinue time. The empty check further down runs even when it is
                        // not advanced.
                        if (!conv.paused && !conv.blocked && DateTime.Now.Ticks > conv.waitToContinue) {
                            string nextLine = conv.stack.Peek();
                            if (nextLine != null && !nextLine.StartsWith("[")) {
                                // Lines that are not prompts run back to back in one tick. The
                                // base of 2,500,000 ticks (250 ms) marks "no extra wait", and the
                                // batch stops as soon as any line adds to it.
                                long waitingTicks = 2500000;
                                while (!conv.blocked && nextLine != null && !nextLine.StartsWith("[")) {
                                    if (nextLine.StartsWith(":")) {
                                        // A ":" line that names a sub label is skipped together
                                        // with everything after it, up to and including the next
                                        // line that contains "(RETURN)". Each popped value is
                                        // written to the conversation's variable.
                                        if (conv.subLabels.Contains(nextLine.Trim())) {
                                            while (nextLine != null && !nextLine.Contains("(RETURN)")) {
                                                nextLine = conv.stack.Peek();
                                                SimVarCache.LocalVariables[conv.varKey].dVal = conv.stack.Pop();
                                            }
                                        }
                                    } else if (nextLine.StartsWith("*") && nextLine.EndsWith("*")) {
                                        // A "*...*" line sets the reminder script to the text
                                        // between the stars. The loop then continues with the next
                                        // line without executing it.
                                        conv.reminderScript = nextLine.Substring(1, nextLine.Length - 2);
                                        SimVarCache.LocalVariables[conv.varKey].dVal = conv.stack.Pop();
                                        conv.lastAction = DateTime.Now.Ticks;
                                        nextLine = conv.stack.Peek();
                                        continue;
                                    } else {
                                        // For example, a line carrying (WAIT:1000) adds 10,000,000
                                        // ticks, giving 12,500,000 in total, so the conversation
                                        // pauses for 1.25 s after it.
                                        waitingTicks += GetWaitingTicks(nextLine, "(SLEEP:");
                                        waitingTicks += GetWaitingTicks(nextLine, "(SPLIT:");
                                        waitingTicks += GetWaitingTicks(nextLine, "(WAIT:");
                                        conv.lastAction = DateTime.Now.Ticks;
                                        // Jump lines mark the conversation blocked and get a
                                        // "BLK:key," prefix. The extra tick pushes waitingTicks
                                        // over the base, so the batch ends even without a delay.
                                        // One way blocked is cleared is further down, when a
                                        // conversation whose isBlocking names this key runs empty.
                                        if (nextLine.Contains("(GOTO:") || nextLine.Contains("(GOLINE:") || nextLine.Contains("(GOSUB:") || nextLine.Contains("(END:")) {
                                            conv.blocked = true;
                                            nextLine = $"BLK:{key}," + nextLine;
                                            waitingTicks++;
                                        }

                                        // The line is executed before it is popped, and the pop
                                        // result is stored in the conversation's variable.
                                        ExecuteRemoteScriptCode(nextLine);
                                        SimVarCache.LocalVariables[conv.varKey].dVal = conv.stack.Pop();
                                        // Any added delay ends this tick's batch and schedules the
                                        // next step at now plus the full amount, base included.
                                        if (waitingTicks > 2500000) {
                                            conv.waitToContinue = DateTime.Now.Ticks + waitingTicks;
                                            break;
                                        }
                                    }
                                    nextLine = conv.stack.Peek();
                                }
                            }
                            // A "[" prompt line is handled only after the batch, when the
                            // conversation is unblocked and past its wait time. It also needs the
                            // selected voice's TTS wrapper to be absent or Ready.
                            if (!conv.blocked && nextLine != null && nextLine.StartsWith("[") && DateTime.Now.Ticks > conv.waitToContinue) {
                                if (!ttsStack.TryGetValue(lastSelectedVoice, out var wrapper)) {
                                    wrapper = null;
                                }
                                if (wrapper == null || wrapper.Ready()) {
                                    // The prompt is popped before its condition is checked.
                                    SimVarCache.LocalVariables[conv.varKey].dVal = conv.stack.Pop();
                                    if (nextLine.Length > 2) {
                                        int n = nextLine.IndexOf("]");
                                        if (n > 0) {
                                            // Text between "[" and the first "]" is the condition.
                                            // "[]" alone fails the length check, so it is consumed
                                            // without running anything.
                                            string condition = nextLine.Substring(1, n - 1);
                                            if (condition.Length > 0 && !isNumeric(condition)) {
                                                bool nosleep = false;
                                                int i;
                                                // A "|SKIP" suffix after at least one character is
                                                // cut off and marks the condition as skippable.
                                                if ((i = condition.IndexOf("|SKIP")) > 0) {
                                                    condition = condition.Substring(0, i);
                                                    nosleep = true;
                                                }
                                                // A zero result with SKIP leaves the line consumed,
                                                // so the guarded command is skipped. Both continue
                                                // statements move on to the next conversation.
                                                if (GetRpnDoubleResult(condition) == 0) {
                                                    if (nosleep) {
                                                        continue;
                                                    }
                                                    // Without SKIP, stack.Back() is called and its
                                                    // result stored. The reminder script, if any, is
                                                    // rerun once its own delay has passed since
                                                    // lastAction.
                                                    SimVarCache.LocalVariables[conv.varKey].dVal = conv.stack.Back();
                                                    if (conv.reminderScript != null) {
                                                        long reminderInterval = GetWaitingTicks(conv.reminderScript, "(SLEEP:");
                                                        reminderInterval += GetWaitingTicks(conv.reminderScript, "(SPLIT:");
                                                        reminderInterval += GetWaitingTicks(conv.reminderScript, "(WAIT:");

                                                        // The reminder interval is the sum of its delays, or
                                                        // 200,000,000 ticks (20 s) when it has none. A
                                                        // reminder with (WAIT:5000) repeats every 5 s.
                                                        if (DateTime.Now.Ticks - conv.lastAction > (reminderInterval == 0 ? 200000000 : reminderInterval)) {
                                                            conv.lastAction = DateTime.Now.Ticks;
                                                            ExecuteRemoteScriptCode(conv.reminderScript);
                                                        }
                                                    }
                                                    continue;
                                                }
                                            }

                                            // A true RPN condition, a numeric condition or an
                                            // empty one all lead here. The text after "]" is
                                            // executed and the reminder is cleared.
                                            nextLine = nextLine.Substring(n + 1).Trim();
                                            long waitingTicks = GetWaitingTicks(nextLine, "(SLEEP:");
                                            waitingTicks += GetWaitingTicks(nextLine, "(SPLIT:");
                                            waitingTicks += GetWaitingTicks(nextLine, "(WAIT:");
                                            // Unlike plain lines, a prompt sets waitToContinue
                                            // only when its own delays are non-zero; no 250 ms
                                            // base is added.
                                            if (waitingTicks > 0) {
                                                conv.waitToContinue = DateTime.Now.Ticks + waitingTicks;
                                            }
                                            conv.lastAction = DateTime.Now.Ticks;
                                            conv.reminderScript = null;
                                            if (nextLine.Contains("(GOTO:") || nextLine.Contains("(GOLINE:") || nextLine.Contains("(GOSUB:") || nextLine.Contains("(END:")) {
                                                conv.blocked = true;
                                                nextLine = $"BLK:{key}," + nextLine;
                                            }
                                            ExecuteRemoteScriptCode(nextLine);
                                        }
                                    }
                                }
                            }
                        }
                        // An empty stack ends the conversation. The isBlocking target is released
                        // first: "CHECKLIST" clears checklistBlocked, and any other value unblocks
                        // the conversation with that key.
                        if (conv.stack.Empty) {
                            // Set blocking to false
                            if (conv.isBlocking != null) {
                                if (conv.isBlocking.Equals("CHECKLIST")) {
                                    checklistBlocked = false;
                                } else if (conversationStack.TryGetValue(conv.isBlocking, out var sub)) {
                                    sub.blocked = false;
                                }
                            }
                            // runOnce conversations drop their variable; others keep it, reset to
                            // 0.
                            if (conv.runOnce) {
                                SimVarCache.LocalVariables.Remove(conv.varKey);
                            } else {
                                SimVarCache.LocalVariables[conv.varKey].dVal = 0;
                            }
                            // The break is required, because continuing to enumerate a Dictionary
                            // after Remove throws.
                            conversationStack.Remove(key);
                            break;
                        }
                    }

                    // Handle Checklists
                    if (!checkListStack.Empty && !checklistPaused) {
                        if (!waitingForConfirmation && !checklistBlocked &&
                            DateTime.Now.Ticks > checklistContinueAtTicks) {
                            string nextLine = checkListStack.Peek();
                            if (nextLine != null && !nextLine.StartsWith("[")) {
                                long waitingTicks = 0;
                                // All non-prompt lines run in this one tick. Their delays are
                                // summed and applied only after the batch.
                                while (!checklistBlocked && nextLine != null && !nextLine.StartsWith("[")) {
                                    if (nextLine.StartsWith("*") && nextLine.EndsWith("*")) {
                                        // A "*...*" line sets the checklist reminder and pushes
                                        // checklistContinueAtTicks forward by the reminder's own
                                        // delays, but the batch continues.
                                        checklistReminderScript = nextLine.Substring(1, nextLine.Length - 2);
                                        SimVarCache.LocalVariables[checkListVarName].dVal = checkListStack.Pop();
                                        long reminderInterval = GetWaitingTicks(checklistReminderScript, "(SLEEP:");
                                        reminderInterval += GetWaitingTicks(checklistReminderScript, "(SPLIT:");
                                        reminderInterval += GetWaitingTicks(checklistReminderScript, "(WAIT:");
                                        checklistContinueAtTicks = DateTime.Now.Ticks + reminderInterval;
                                        nextLine = checkListStack.Peek();
                                    } else {
                                        // Ordinary lines are executed, and jump lines get the
                                        // "BLK:CLST," prefix and block the checklist.
                                        if (!nextLine.StartsWith(":")) {
                                            waitingTicks += GetWaitingTicks(nextLine, "(SLEEP:");
                                            waitingTicks += GetWaitingTicks(nextLine, "(SPLIT:");
                                            waitingTicks += GetWaitingTicks(nextLine, "(WAIT:");
                                            if (nextLine.Contains("(GOTO:") || nextLine.Contains("(GOLINE:") || nextLine.Contains("(GOSUB:") || nextLine.Contains("(END:")) {
                                                checklistBlocked = true;
                                                nextLine = "BLK:CLST," + nextLine;
                                            }
                                            ExecuteRemoteScriptCode(nextLine);
                                        } else if (checkListSubLabels.Contains(nextLine.Trim())) {
                                            while (nextLine != null && !nextLine.Contains("(RETURN)")) {
                                                SimVarCache.LocalVariables[checkListVarName].dVal = checkListStack.Pop();
                                                nextLine = checkListStack.Peek();
                                            }
                                        }
                                        // Pops the executed or skipped line. The variable drops to
                                        // 0 once nothing is left.
                                        SimVarCache.LocalVariables[checkListVarName].dVal = checkListStack.Pop();
                                        nextLine = checkListStack.Peek();
                                        if (nextLine == null)
                                            SimVarCache.LocalVariables[checkListVarName].dVal = 0;
                                    }
                                }
                                // For example, two lines with (WAIT:1000) and (WAIT:2000) give
                                // 30,000,000 ticks, so the next prompt waits 3 s after the batch.
                                if (waitingTicks > 0) {
                                    checklistContinueAtTicks = DateTime.Now.Ticks + waitingTicks;
                                }
                            }
                            // A prompt additionally waits for an empty TTS-blocking queue and a
                            // ready (or absent) TTS wrapper.
                            if (nextLine != null && DateTime.Now.Ticks > checklistContinueAtTicks && !checklistBlocked && nextLine.StartsWith("[")) {
                                if (!ttsStack.TryGetValue(lastSelectedVoice, out var wrapper)) {
                                    wrapper = null;
                                }
                                if (wrapper == null || wrapper.Ready()) {
                                    if (ttsBlockingStack.Count == 0) {
                                        SimVarCache.LocalVariables[checkListVarName].dVal = checkListStack.Pop();
                                        if (nextLine.Length > 2) {
                                            int n = nextLine.IndexOf("]");
                                            if (n > 0) {
                                                // The default confirmation repeat period comes from
                                                // (L:AaoClRepeatMs). The condition forms below can
                                                // replace it.
                                                waitingRepeatMillis = SimVarCache.LocalVariables["(L:AaoClRepeatMs)"].iVal;
                                                string condition = nextLine.Substring(1, n - 1);
                                                if (condition != null && condition.Length > 0) {
                                                    // Set checklistCustomConfirmation
                                                    if (condition.StartsWith("*") && condition.EndsWith("*")) {
                                                        // "*a|b*" lists custom confirmation words.
                                                        // Duplicates are removed only for the grammar
                                                        // registered under "CHECKLIST";
                                                        // checklistCustomConfirmation keeps the full split.
                                                        string[] confirms = condition.Substring(1, condition.Length - 2).Split('|');
                                                        List<string> voncs = new List<string>();
                                                        foreach (string vonc in confirms) {
                                                            if (!voncs.Contains(vonc)) {
                                                                voncs.Add(vonc);
                                                            }
                                                        }

                                                        if (voncs.Count > 0) {
                                                            MainWindow.Instance.AddCustomGrammer("CHECKLIST", voncs);
                                                            checklistCustomConfirmation = new List<string>(confirms);
                                                            waitingForConfirmation = true;
                                                        }
                                                    } else if (!isNumeric(condition)) {
                                                        bool nosleep = false;
                                                        int posskip;
                                                        if ((posskip = condition.IndexOf("|SKIP")) > 0) {
                                                            condition = condition.Substring(0, posskip);
                                                            nosleep = true;
                                                        }
                                                        if (GetRpnDoubleResult(condition) == 0) {
                                                            if (!nosleep) {
                                                                SimVarCache.LocalVariables[checkListVarName].dVal = checkListStack.Back();
                                                            }
                                                            waitingForConfirmation = false;
                                                            waitingRepeatMillis = -1;
                                                        } else {
                                                            waitingRepeatMillis = 0;
                                                        }
                                                    } else {
                                                        // A numeric condition is taken as the repeat period
                                                        // in ms. If parsing fails, the value read from
                                                        // (L:AaoClRepeatMs) stays.
                                                        try {
                                                            waitingRepeatMillis = int.Parse(condition);
                                                        } catch { }
                                                    }
                                                }
                                                // A negative period means the condition held the
                                                // step back, so nothing after "]" runs.
                                                if (waitingRepeatMillis >= 0) {
                                                    nextLine = nextLine.Substring(n + 1).Trim();
                                                    if (nextLine.Length > 0) {
                                                        long waitingTicks = GetWaitingTicks(nextLine, "(SLEEP:");
                                                        waitingTicks += GetWaitingTicks(nextLine, "(SPLIT:");
                                                        waitingTicks += GetWaitingTicks(nextLine, "(WAIT:");

                                                        // The stored lastChecklistCommand keeps this
                                                        // "BLK:CLST," prefix, so a timeout repeat sends it
                                                        // again with the prefix.
                                                        if (nextLine.Contains("(GOTO:") || nextLine.Contains("(GOLINE:") || nextLine.Contains("(GOSUB:") || nextLine.Contains("(END:")) {
                                                            checklistBlocked = true;
                                                            nextLine = "BLK:CLST," + nextLine;
                                                        }
                                                        ExecuteRemoteScriptCode(nextLine);
                                                        // A period of 0 needs no confirmation. Any other
                                                        // period is raised to at least 5000 ms, so a setting
                                                        // of 3000 becomes 5000, and the checklist then waits
                                                        // for confirmation, even after a custom-word prompt.
                                                        if (waitingRepeatMillis == 0) {
                                                            waitingForConfirmation = false;
                                                        } else {
                                                            if (waitingRepeatMillis < 5000) {
                                                                waitingRepeatMillis = 5000;
                                                            }
                                                            waitingForConfirmation = true;
                                                        }

                                                        // The confirmation timer starts only after the
                                                        // command's own delays, so spoken text is not cut
                                                        // short by the timeout.
                                                        waitingStartedAtTicks = DateTime.Now.Ticks + waitingTicks;
                                                        checklistContinueAtTicks = DateTime.Now.Ticks + waitingTicks;
                                                        lastChecklistCommand = nextLine;
                                                    } else {
                                                        // An empty command is stored as "". The timeout
                                                        // check requires a non-empty command, so it never
                                                        // repeats.
                                                        waitingStartedAtTicks = DateTime.Now.Ticks;
                                                        lastChecklistCommand = nextLine;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A finished checklist zeroes its variable and forgets the name.
                        if (checkListStack.Empty) {
                            if (checkListVarName != null) {
                                SimVarCache.LocalVariables[checkListVarName].dVal = 0;
                                checkListVarName = null;
                            }
                        }

                        // Check if checklist answer has timeout
                        if (waitingForConfirmation && lastChecklistCommand != null && lastChecklistCommand.Length > 0 && (new TimeSpan(DateTime.Now.Ticks - waitingStartedAtTicks)).TotalMilliseconds > waitingRepeatMillis) {
                            waitingRepeatCounter++;
                            // Re-prompts while waitingRepeatCounter stays below (L:AaoClTimeout).
                            // Each re-prompt runs the reminder script, or a default spoken prompt
                            // when there is none.
                            if (waitingRepeatCounter < SimVarCache.LocalVariables["(L:AaoClTimeout)"].dVal) {
                                if (checklistReminderScript != null) {
                                    long reminderInterval = GetWaitingTicks(checklistReminderScript, "(SLEEP:");
                                    reminderInterval += GetWaitingTicks(checklistReminderScript, "(SPLIT:");
                                    reminderInterval += GetWaitingTicks(checklistReminderScript, "(WAIT:");
                                    checklistContinueAtTicks = DateTime.Now.Ticks + reminderInterval;
                                    ExecuteRemoteScriptCode(checklistReminderScript);
                                } else {
                                    ExecuteRemoteScriptCode("(SPEAK:Please confirm)");
                                }

                                long waitingTicks = GetWaitingTicks(lastChecklistCommand, "(SLEEP:");
                                waitingTicks += GetWaitingTicks(lastChecklistCommand, "(SPLIT:");
                                waitingTicks += GetWaitingTicks(lastChecklistCommand, "(WAIT:");

                                // Repeats the last command and restarts the confirmation timer
                                // after its delays, the same way the first run did.
                                ExecuteRemoteScriptCode(lastChecklistCommand);
                                waitingForConfirmation = true;
                                waitingStartedAtTicks = DateTime.Now.Ticks + waitingTicks;
                            } else {
                                // After too many repeats the checklist is abandoned: its stack,
                                // variable, grammar and custom confirmations are cleared.
                                ExecuteRemoteScriptCode("(SPEAK:Checklist End)");
                                waitingForConfirmation = false;
                                lastChecklistCommand = null;
                                SimVarCache.LocalVariables[checkListVarName].dVal = 0;
                                checkListStack.Clear();
                                MainWindow.Instance.RemoveCustomGrammer("CHECKLIST");
                                checklistCustomConfirmation = null;
                            }
                        }
                    }
                    // Drains every queued entry. A failure in one entry is swallowed, so it does
                    // not stop the others.
                    while (_parseScriptFiFo.TryDequeue(out string scode)) {
                        try {
                            ParseVariables(scode);
                        } catch { }
                    }
                    // Prepared scripts are turned into queued or repeating ScriptCalls according
                    // to what ParseVariables returns.
                    while (_prepareScriptFiFo.TryDequeue(out ScriptCall prepScript)) {
                        if (prepScript != null && prepScript.scriptCode != null) {
                            bool looped = false;
                            bool debug = false;
                            // The "_D_" marker is stripped here and carried on as the debug flag
                            // of the queued call.
                            if (prepScript.scriptCode.StartsWith("_D_")) {
                                prepScript.scriptCode = prepScript.scriptCode.Substring(3);
                                debug = true;
                            }
                            try {
                                looped = ParseVariables(prepScript.scriptCode);
                            } catch { }
                            // When ParseVariables reports a loop, the script is queued behind a
                            // (SPLIT:150) delay. A repeating script with an id is also registered,
                            // without the prefix or the debug flag.
                            if (looped) {
                                _scriptFiFo.Enqueue(new ScriptCall("(SPLIT:150) " + prepScript.scriptCode, debug));
                                if (prepScript.repeating && prepScript.scriptId != null) {
                                    repeatingScripts.Add(prepScript.scriptId, new ScriptCall(prepScript.scriptCode));
                                }
                            } else if (prepScript.repeating && prepScript.scriptId != null) {
                                repeatingScripts.Add(prepScript.scriptId, new ScriptCall(prepScript.scriptCode));
                            } else {
                                _scriptFiFo.Enqueue(new ScriptCall(prepScript.scriptCode, debug));
                            }
                        }
                    }
                    if (Sim != null) {
                        //Update Lvars if data avalailable
                        if (lVarSetComm.HasData()) {
                            // Pending LVar writes go out when allowed. Otherwise, after 6 waiting
                            // ticks the counter passes 5, the flag is forced on, and the write
                            // happens on the following tick.
                            if (ClearToWriteLvars) {
                                WriteLVarsSet();
                            } else {
                                ClearToWriteCounter++;
                                if (ClearToWriteCounter > 5) {
                                    ClearToWriteCounter = 0;
                                    ClearToWriteLvars = true;
                                }
                            }
                        }
                        // Here the read list is rewritten only when it holds more than 100
                        // variables; SyncLvars writes it in its own branches.
                        if (lVarGetComm.HasData() && lVarGetComm.lvars != null && lVarGetComm.lvars.Count > 100) {
                            WriteLVarsGet();
                        }

                        if (currentConfig != null) {
                            // && binds tighter than ||. The module is reported alive (state 0)
                            // when ticks without a connection were counted and no error was
                            // flagged, or when the counter is 0 with an error flagged.
                            if (aliveCounter > 0 && !errorState || aliveCounter == 0 && errorState) {
                                errorState = false;
                                aliveCounter = 0;
                                MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 0));
                            }
                            // Offline mode processes scripts locally instead of requesting data
                            // from SimConnect.
                            if (offlineMode) {
                                Offline_PROCESS_SCRIPTS();
                            } else {
                                // The counter passes 10 on its 11th increment and is then reset,
                                // so string variables are requested every 11 ticks.
                                stringVarsUpdate++;
                                //Request string vars each 10th cycle with index of variables
                                if (stringVarsUpdate > 10) {
                                    if (scriptObserver != null)
                                        scriptObserver?.SetVarCounters(SimulatorVariablesByIndex.Count + SimulatorStringVariablesByIndex.Count, lVarGetComm.lvars == null ? 0 : lVarGetComm.lvars.Count);
                                    stringVarsUpdate = 0;
                                    // String variables are requested only when currentStringVarTag
                                    // is positive.
                                    if (currentStringVarTag > 0) {
                                        Sim.RequestDataOnSimObject(DATA_REQUESTS.READ_STRING_VARIABLES, DEFINITIONS.VARIABLE_GET_STRING_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED);
                                    }
                                }
                                // A non-zero return from the per-tick request counts as a failure.
                                // After more than ExceptionThreshold failures (0 disables this),
                                // the handler disconnects and starts the timer again. The counter
                                // is not reset on success.
                                if (Sim.RequestDataOnSimObject(DATA_REQUESTS.PROCESS_SCRIPTS, DEFINITIONS.VARIABLE_GET_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.TAGGED) != 0) {
                                    AccessViolationExceptionCounter++;
                                    if (AccessViolationExceptionCounter > profile.ExceptionThreshold && profile.ExceptionThreshold > 0) {
                                        AccessViolationExceptionCounter = 0;
                                        ButtonDisconnect_Click(null, null);
                                        autoscriptTimer.Start();
                                    }
                                }
                            }
                        }
                    } else {
                        // Counts ticks with no SimConnect object. At 5 it reports state 1 and at
                        // 50 state 2; at 75 ms these are roughly 0.4 s and 3.75 s.
                        aliveCounter++;
                        if (aliveCounter == 5) {
                            profile.logIt($"SH: SimConnect connection interrupted");
                            MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 1));
                        }
                        if (aliveCounter == 50) {
                            profile.logIt($"SH: SimConnect connection unstable");
                            MainWindow.Instance._ModuleAlive.Enqueue(new ModuleState(AAO_MODULES.SCRIPT_HANDLER, 2));
                        }
                        // Tick 50 also forces a disconnect and reconnect, and counting starts over
                        // from 0.
                        if (aliveCounter >= 50) {
                            aliveCounter = 0;
                            profile.logIt($"SH: SimConnect connection lost - reconnecting");
                            ButtonDisconnect_Click(null, null);
                            ButtonConnect_Click(null, null);
                        }
                    }
                } catch (Exception ex) {
                    // Only the message and stack trace are logged. The timer keeps running, so the
                    // next tick starts fresh.
                    profile.logIt($"SH: AutoscriptTimer_Tick: {ex.Message}");
                    profile.logIt($"{ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Changes are detected by comparing counts only. Keys are added when the cache holds more
        /// than lVarKeys and removed when it holds fewer. With equal counts, the list is rewritten
        /// only when cdaImbalance is set.
        /// </summary>
        private void SyncLvars() {
            if (lVarKeys.Count < SimVarCache.LocalVariables.Count) {
                List<string> vars = new List<string>();

                // Copies the keys first, so the loop works on a snapshot while the cache may
                // change.
                vars.AddRange(SimVarCache.LocalVariables.Keys);

                foreach (string lvar in vars) {
                    if (lvar != null && !lVarKeys.Contains(lvar) && SimVarCache.LocalVariables.ContainsKey(lvar)) {
                        lVarKeys.Add(lvar);
                        // Only keys containing a comma are sent for reading, and only when they do
                        // not start with "(B:" and contain neither ", String" nor "FPL_WP". All
                        // new keys still go into lVarKeys, so they are not retried.
                        if (lvar.Contains(",") && !lvar.StartsWith("(B:") && !lvar.Contains(", String") && !lvar.Contains("FPL_WP")) {
                            SimVar simVar = new SimVar() {
                                var = lvar,
                                value = SimVarCache.LocalVariables[lvar].dVal
                            };
                            lVarGetComm.AddVar(simVar);
                        }
                    }
                }
                WriteLVarsGet();
            } else if (lVarKeys.Count > SimVarCache.LocalVariables.Count) {
                List<string> done;
                done = new List<string>();
                foreach (string evar in lVarKeys) {
                    if (evar != null && !SimVarCache.LocalVariables.ContainsKey(evar)) {
                        done.Add(evar);
                    }
                }
                foreach (string dvar in done) {
                    lVarKeys.Remove(dvar);
                    // Only comma keys were ever added to lVarGetComm, so only those are removed
                    // from it.
                    if (dvar.Contains(",")) {
                        SimVar simVar = new SimVar() {
                            var = dvar,
                        };
                        lVarGetComm.RemoveVar(simVar);
                    }
                }
                WriteLVarsGet();
            } else if (cdaImbalance) {
                WriteLVarsGet();
            }
        }

        /// <summary>
        /// Sums every delay tag of one kind in a line and returns it in 100 ns ticks. Callers add
        /// the results for SLEEP, SPLIT and WAIT.
        /// </summary>
        private long GetWaitingTicks(string nextLine, string header) {
            long waitingTicks = 0;
            // Each search resumes one character after the previous match, so repeated tags are all
            // counted.
            for (int i = nextLine.IndexOf(header); i >= 0; i = nextLine.IndexOf(header, i + 1)) {
                int n = nextLine.IndexOf(")", i);
                try {
                    // The value runs from the end of the tag to the next ")". A missing ")" or a
                    // non-numeric value throws and is ignored, so that tag adds nothing.
                    string val = nextLine.Substring(i + header.Length, n - i - header.Length);
                    // For a "min|max" range the maximum is added. A value starting with "|" fails
                    // long.Parse and adds nothing.
                    if (val.IndexOf("|") > 0) {
                        string[] vals = val.Split('|');
                        var min = long.Parse(vals[0]);
                        var max = long.Parse(vals[1]);
                        waitingTicks += max;
                    } else {
                        waitingTicks += long.Parse(val);
                    }
                } catch { }
            }
            // Milliseconds times 10000 gives DateTime ticks. For example,
            // "(SLEEP:500)(SLEEP:200|800)" gives 1300 ms, returned as 13,000,000.
            return waitingTicks * 10000;
        }
    }
}
