/*
 * Turns raw joystick, MIDI and virtual inputs into simulator actions on a timer.
 * ProcessGamepadButton compares each configured joystick button or hat with the device's current
 * state and puts a DOWN or UP event on _InputEventQueue when the state changes. On each tick,
 * ProcessTimer_Tick first repeats or releases the hotkeys held in activeHotkeys. It then drains
 * the queue and matches each event against the MIDI axis, combo and button configurations.
 * CallKeyAction sends the chosen FlightSimEvent to SimConnect, X-Plane, the script handler or a
 * local variable, depending on its type. The tick and the polling share activeHotkeys,
 * pressedComboHotkeys, midiEventList and the queue.
 */
using TormeLia.Recording;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;
using TormeLia.VoiceControl;
using TormeLia.WebAPI;
using TormeLia.WebAPI.JSON;
using Microsoft.CognitiveServices.Speech;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpDX.DirectInput;
using SharpDX.XInput;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
namespace TormeLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Active profile; the tick uses it to resolve buttons in Clicked and Released, to pick
        /// short MIDI ids per device, to log, and to check whether recording is on.
        /// </summary>
        private Definitions profile;
        /// <summary>
        /// Layer currently selected; a configuration matches when its ControlLayer equals this
        /// value, or when it is on layer 0 and not LayerExclusive.
        /// </summary>
        public volatile int GlobalButtonLayer;
        private IVoiceRecognitionEngineWrapper voiceRecog;
        private bool voiceRecognitionOn;
        /// <summary>
        /// When set, the tick sends STOP to the voice engine once releaseVoiceRecognition is in the
        /// past, then clears this flag and voiceRecognitionOn.
        /// </summary>
        private bool voiceRecognitionRelease;
        private DateTime releaseVoiceRecognition;
        /// <summary>
        /// Hotkeys currently held down; the tick repeats them and moves them through long-click
        /// handling until they expire or are released.
        /// </summary>
        public List<GlobalHotkey> activeHotkeys;
        /// <summary>
        /// AssignmentIds of combo modifiers that are pressed or toggled on; button configurations
        /// read this list through their combinedKey.
        /// </summary>
        public List<string> pressedComboHotkeys;
        /// <summary>
        /// Reused MidiEvent instances; an incoming event that equals a cached one updates and
        /// replaces it, so per-control state such as rockerMode and endlessCounter persists between
        /// messages.
        /// </summary>
        public List<MidiEvent> midiEventList;
        public List<GlobalHotkey> activeButtonCfgs;
        /// <summary>
        /// Axis configurations matched by prefix against MIDI event ids.
        /// </summary>
        public List<GlobalAxis> midiAxisCfgs;
        /// <summary>
        /// Modifier buttons whose state is tracked in pressedComboHotkeys; they are checked before
        /// activeButtonCfgs for every event.
        /// </summary>
        public List<GlobalHotkey> comboButtonCfgs;
        /// <summary>
        /// MidiIds whose events are flagged rockerMode when they are first seen or come in
        /// uncached.
        /// </summary>
        private List<string> rockerModeEvents;
        public static MainWindow Instance
        {
            get;
            private set;
        }
        /// <summary>
        /// Simulator connection; while it is null the tick does nothing, and CallKeyAction needs it
        /// for SimConnect-based event types.
        /// </summary>
        public SimConnectWrapper Sim;
        /// <summary>
        /// Detects edges rather than levels: a DOWN is queued only when a button or hat is newly
        /// active, and an UP only when it was active before. The joy.activeButtons and
        /// joy.activePovs sets remember the previous state between polls. Any exception, such as an
        /// index outside the state arrays, is swallowed, and that hotkey is skipped for this poll.
        /// </summary>
        void ProcessGamepadButton(GlobalHotkey ghk, ActiveJoystick joy)
        {
            try
            {
                // The button counts only if the device reports its offset, which is Buttons0 plus
                // the button index; for example, button 3 maps to Buttons0 + 3.
                if (ghk.GetJoystickButton() >= 0 && joy.activeOffsets.Contains((JoystickOffset)(ghk.joystickButton + (int)JoystickOffset.Buttons0)))
                {
                    int buttonId = ghk.GetJoystickButton();
                    // A pressed button not yet in activeButtons is a new press; a released button
                    // that is still in activeButtons is a new release. Other cases repeat the
                    // previous state and produce no event.
                    if (joy.joyState.Buttons[buttonId])
                    {
                        if (!joy.activeButtons.Contains(buttonId))
                        {
                            JoystickEvent ev = new JoystickEvent(ghk.joystickGuid, ghk.joystickButton, BUTTON_ACTION.DOWN);
                            _InputEventQueue.Enqueue(ev);
                            joy.activeButtons.Add(buttonId);
                        }
                    }
                    else
                    {
                        if (joy.activeButtons.Contains(buttonId))
                        {
                            JoystickEvent ev = new JoystickEvent(ghk.joystickGuid, ghk.joystickButton, BUTTON_ACTION.UP);
                            _InputEventQueue.Enqueue(ev);
                            joy.activeButtons.Remove(buttonId);
                        }
                    }
                }
                else
                {
                    // The hat branch uses the same activeOffsets check as the button branch, with
                    // the offset built from joystickButton.
                    if (ghk.GetJoystickPovControl() >= 0 && joy.activeOffsets.Contains((JoystickOffset)(ghk.joystickButton + (int)JoystickOffset.Buttons0)))
                    {
                        int povId = ghk.GetJoystickPovControl();
                        // A hat press means the reported angle equals the configured direction
                        // exactly; any other angle counts as not pressed for this hotkey.
                        if (ghk.GetJoystickPovDirection() == joy.joyState.PointOfViewControllers[povId])
                        {
                            if (!joy.activePovs.Contains(povId))
                            {
                                JoystickEvent ev = new JoystickEvent(ghk.joystickGuid, ghk.joystickPovControl, ghk.joystickPovDirection, BUTTON_ACTION.DOWN);
                                _InputEventQueue.Enqueue(ev);
                                joy.activePovs.Add(povId);
                            }
                        }
                        else
                        {
                            // UP is sent only when the hat reads negative, the value DirectInput
                            // reports for a centred hat. Moving straight from one direction to
                            // another therefore leaves the first hotkey active until the hat is
                            // centred.
                            if (joy.joyState.PointOfViewControllers[povId] < 0 && joy.activePovs.Contains(povId))
                            {
                                JoystickEvent ev = new JoystickEvent(ghk.joystickGuid, ghk.joystickPovControl, ghk.joystickPovDirection, BUTTON_ACTION.UP);
                                _InputEventQueue.Enqueue(ev);
                                joy.activePovs.Remove(povId);
                            }
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one pass of input processing: the held-hotkey repeats and releases, the voice
        /// release timeout, then every queued input event, and finally the re-queuing of delayed
        /// MIDI events. All exceptions are swallowed, so an error in one event drops the rest of
        /// that tick's work; events still in the queue are handled on a later tick.
        /// </summary>
        void ProcessTimer_Tick(object sender, EventArgs e)
        {
            if (Sim == null)
            {
                return;
            }

            try
            {
                if (Definitions.TrackTimings)
                {
                        Console.WriteLine("ProcessTimer_Tick");
                }

                // released hotkeys list
                List<GlobalHotkey> delGHKList = new List<GlobalHotkey>();
                // process repeats
                for (int i = 0; i < activeHotkeys.Count; i++)
                {
                    // Releases are collected in delGHKList and applied after the loop, because
                    // removing entries from activeHotkeys while indexing through it would skip
                    // elements.
                    GlobalHotkey ghk = activeHotkeys[i];
                    // Hotkeys that have expired or are marked fastTurn are released on this tick,
                    // so a fastTurn hotkey stays held for at most one tick.
                    if (ghk.Expired || ghk.fastTurn)
                    {
                        delGHKList.Add(ghk);
                    }
                    else
                    {
                        // Combo gating: a suppressing combo that is pressed releases the hotkey,
                        // and a required combo that is not pressed releases it as well.
                        if (ghk.combinedKey != null)
                        {
                            if (ghk.combinedKey.comboSuppressesEvent)
                            {
                                if (pressedComboHotkeys.Contains(ghk.combinedKey.AssignmentId))
                                {
                                    delGHKList.Add(ghk);
                                    continue;
                                }
                            }
                            else if (!pressedComboHotkeys.Contains(ghk.combinedKey.AssignmentId))
                            {
                                delGHKList.Add(ghk);
                                continue;
                            }
                        }
                    
                        if (ghk.RepeatNow)
                        {
                            // A long-click hotkey repeats only after its long click has fired, so
                            // a short press never repeats.
                            if (!ghk.longClick || ghk.longClickFired)
                            {
                                // A repeatLimit of 0 means no limit; for example, with a limit of
                                // 3, a counter of 3 releases the hotkey instead of sending a
                                // fourth repeat.
                                if (ghk.repeatLimit > 0 && ghk.repeatCounter >= ghk.repeatLimit)
                                {
                                    delGHKList.Add(ghk);
                                }
                                else
                                {
                                    // Each repeat sends the down action adaptiveMult times; for
                                    // example, 3 sends it three times per repeat, and 0 sends
                                    // nothing.
                                    for (int ad = 0; ad < ghk.adaptiveMult; ad++)
                                    {
                                        // repeat event
                                        CallKeyAction(ghk.downEvent);

                                        if (ghk.HasVirtualKey())
                                        {
                                            SendVirtualKeys(ghk);
                                        }
                                    }
                                }
                            }
                        }
                        // or clicked, while it was not repeated recently
                        DateTime now = DateTime.Now;
                        // DateTime ticks are 100 ns, so a gap of 5,000,000 ticks is 500 ms since
                        // the last trigger.
                        TimeSpan dnDelta = new TimeSpan((now.Ticks-ghk.lastTriggerTicks));
                        // Fires the long click from the timer while the button is still held, once
                        // per press, because longClickFired blocks further firing until the flag
                        // is cleared.
                        if (ghk.longClick && dnDelta.TotalMilliseconds > ghk.longClickTimeoutMs && !ghk.longClickFired)
                        {
                            ghk.longClickFired = true;
                            // A long click sends the downEvent when there is one; otherwise it
                            // sends the virtual keys.
                            if (ghk.downEvent != null)
                            {
                                CallKeyAction(ghk.downEvent);
                            }
                            else if (ghk.HasVirtualKey())
                            {
                                SendVirtualKeys(ghk);
                            }
                            ghk.Clicked(WindowState,profile.FindButton);
                        }
                    }
                }

                foreach (GlobalHotkey ghk in delGHKList)
                {
                    // CallKeyAction ignores a null upEvent, so hotkeys without an up action only
                    // get their virtual keys released and their bookkeeping done.
                    CallKeyAction(ghk.upEvent);

                    if (ghk.HasVirtualKey())
                    {
                        ReleaseVirtualKeys(ghk);
                    }

                    if (Definitions.TrackControls)
                    {
                        Console.WriteLine("Button up delGHKList " + ghk.Assigned + " " + (ghk.upEvent != null ? ghk.upEvent.SimulatorEventName : "null"));
                    }
                    ghk.Released(WindowState, DateTime.Now.Ticks, profile.FindButton);
                    activeHotkeys.Remove(ghk);

                    // A released modifier leaves pressedComboHotkeys only when it is not a toggle
                    // and not MIDI; toggle and MIDI combos are cleared by their own events below.
                    if (pressedComboHotkeys.Contains(ghk.AssignmentId) && !ghk.comboIsToggle && ghk.ButtonType != BUTTON_TYPE.MIDI)
                    {
                        pressedComboHotkeys.Remove(ghk.AssignmentId);

                        if (Definitions.TrackControls)
                        {
                            Console.WriteLine("Combo released " + ghk.Assigned);
                        }
                    }
                }

                // check if FS2020 voice recognition needs to be released
                if (voiceRecognitionRelease && releaseVoiceRecognition < DateTime.Now)
                {
                    // The STOP command goes through the engine's control queue; the flags are
                    // cleared even when no engine exists, so this check runs once per release
                    // request.
                    if (voiceRecog != null)
                    {
                        voiceRecog._control.Enqueue(VoiceRecCmd.STOP);
                    }
                    voiceRecognitionRelease = false;
                    voiceRecognitionOn = false;
                }

                // process axis events
                // process button events
                List<MidiEvent> delayedEvents = new List<MidiEvent>();
                // Drains everything queued so far. Delayed MIDI events are collected separately
                // and re-queued after the loop; queuing them inside the loop would make TryDequeue
                // return them again at once and never finish.
                while (_InputEventQueue.TryDequeue(out InputEvent ev))
                {
                    if (ev == null)
                    {
                        continue;
                    }
                    if (Definitions.TrackControls)
                    {
                        Console.WriteLine("Input Event received " + ev.GetType().ToString() + " " + ev.action.ToString());
                    }

                    {
                        // Virtual events skip all configuration matching and go straight to
                        // ProcessAaoVirtualEvent with the event's id and value.
                        if (ev is AaoVirtualEvent)
                        {
                            ProcessAaoVirtualEvent(ev.EventId(), ev.valueToSet);
                        }
                        else
                        {
                            MidiEvent mEv = null;
                            if (ev is MidiEvent)
                            {
                                mEv = (MidiEvent)ev;

                                // Uncached events are processed as they arrive, with rockerMode
                                // worked out on each message; they are never added to
                                // midiEventList.
                                if (mEv.noCache)
                                {
                                    mEv.rockerMode = rockerModeEvents.Contains(mEv.MidiId);
                                    if (mEv.rockerMode)
                                    {
                                        mEv.Update(mEv, true);
                                    }
                                }
                            else
                            {
                                // Lookup in the cache: the first cached event that equals the
                                // incoming one takes its data and becomes both ev and mEv from
                                // here on.
                                bool found = false;
                                foreach (MidiEvent ms in midiEventList)
                                {
                                    if (ms.Equals(mEv))
                                    {
                                        found = true;
                                        ms.Update(mEv,ms.rockerMode);
                                        mEv = ms;
                                        ev = ms;
                                        break;
                                    }
                                }
                                // An unseen event gets its rockerMode from rockerModeEvents and is
                                // cached, so later messages from the same control reuse this
                                // instance.
                                if (!found)
                                {
                                    mEv.rockerMode = rockerModeEvents.Contains(mEv.MidiId);
                                        if (mEv.rockerMode)
                                        {
                                            mEv.Update(mEv, true);
                                        }
                                        midiEventList.Add(mEv);
                                    }
                                }
                                // A click encoder reporting 0 is turned into a release, so one
                                // control can give both DOWN and UP.
                                if (mEv.encoderType == MidiEncoderType.CLICK && mEv.eventData == 0)
                                {
                                    ev.action = BUTTON_ACTION.UP;
                                }

                                // lookup m_axes configurations;
                                foreach (GlobalAxis ga in midiAxisCfgs)
                                {
                                    // Axis configurations are filtered by the same layer rule as
                                    // button configurations.
                                    if (
                                        ga.ControlLayer == GlobalButtonLayer ||
                                        (ga.ControlLayer == 0 && !ga.LayerExclusive)
                                        )
                                    {

                                        string eventId = ev.EventId();
                                    // For devices where the profile's MidiChannelPriority is true,
                                    // the shorter id from ShortEventId is matched instead of the
                                    // full EventId.
                                    if (mEv != null && profile.MidiChannelPriority(mEv.deviceId)) eventId = mEv.ShortEventId();

                                    // Prefix match: an axis configuration catches every event id
                                    // that starts with its AssignmentId.
                                    if (eventId.StartsWith(ga.AssignmentId))
                                    {
                                        FlightSimAxis fga = ga.assignedAxis;
                                        if (fga != null)
                                        {
                                            if (mEv is MidiAxisEvent) {
                                                    fga.deviceMin = ((MidiAxisEvent)mEv).deviceMin;
                                                    fga.deviceMax =((MidiAxisEvent)mEv).deviceMax;
                                                    // The centre is derived from the maximum alone; for
                                                    // example, a deviceMax of 127 gives a centre of
                                                    // 63.5, whatever deviceMin is.
                                                    fga.deviceCenter = fga.deviceMax / 2d;
                                            } 
                                            HandleAxisUpdate(true,ga,mEv.eventData);
                                        }
                                    }
                                    }
                                }
                            }

                            // Combo state is updated before the button configurations are scanned,
                            // so a button in the same event already sees the new modifier state.
                            foreach (GlobalHotkey delGHK in comboButtonCfgs)
                            {
                                string evId = ev.EventId();
                                if (mEv != null && profile.MidiChannelPriority(mEv.deviceId)) evId = mEv.ShortEventId();

                                if (delGHK.AssignmentId.Equals(evId))
                                {
                                    if (ev.action == BUTTON_ACTION.DOWN)
                                    {
                                        // On the first press of a modifier, a master hotkey that
                                        // is already held fires its down action again, so it picks
                                        // up the now-active modifier.
                                        if (!pressedComboHotkeys.Contains(delGHK.AssignmentId))
                                        {
                                            pressedComboHotkeys.Add(delGHK.AssignmentId);
                                            if (activeHotkeys.Contains(delGHK.masterHotkey) && delGHK.masterHotkey.downEvent != null)
                                            {
                                                CallKeyAction(delGHK.masterHotkey.downEvent);

                                                if (delGHK.HasVirtualKey())
                                                {
                                                    SendVirtualKeys(delGHK);
                                                }
                                            }

                                            if (Definitions.TrackControls)
                                            {
                                                Console.WriteLine("Combo activated " + delGHK.Assigned);
                                            }
                                        }
                                        else
                                        {
                                            // A toggle combo switches off on its next DOWN; a
                                            // non-toggle combo switches off on UP in the branch
                                            // below.
                                            if (delGHK.comboIsToggle)
                                            {
                                                pressedComboHotkeys.Remove(delGHK.AssignmentId);
                                                if (Definitions.TrackControls)
                                                {
                                                    Console.WriteLine("Combo deactivated " + delGHK.Assigned);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ev.action == BUTTON_ACTION.UP && !delGHK.comboIsToggle)
                                        {
                                            pressedComboHotkeys.Remove(delGHK.AssignmentId);
                                            if (Definitions.TrackControls)
                                            {
                                                    Console.WriteLine("Combo deactivated " + delGHK.Assigned);
                                            }
                                        }
                                    }
                                }
                            }

                            // lookup m_buttons configurations;
                            foreach (GlobalHotkey ghk in activeButtonCfgs)
                            {
                                if (
                                    ghk.ControlLayer == GlobalButtonLayer ||
                                    (ghk.ControlLayer == 0 && !ghk.LayerExclusive)
                                    )
                                {
                                    string evId = ev.EventId();
                                    if (mEv != null && profile.MidiChannelPriority(mEv.deviceId)) evId = mEv.ShortEventId();

                                    // A configuration can be triggered by its own id or by its
                                    // AssignmentIdUp.
                                    if (ghk.AssignmentId.Equals(evId) || ghk.AssignmentIdUp.Equals(evId))
                                    {
                                        // The same combo gating as the repeat loop, except that a
                                        // non-matching hotkey is skipped for this event instead of
                                        // being released.
                                        if (ghk.combinedKey != null)
                                        {
                                            if (ghk.combinedKey.comboSuppressesEvent)
                                            {
                                                if (pressedComboHotkeys.Contains(ghk.combinedKey.AssignmentId))
                                                {
                                                    continue;
                                                }
                                            }
                                            else if (!pressedComboHotkeys.Contains(ghk.combinedKey.AssignmentId))
                                            {
                                                continue;
                                            }
                                        }

                                        if (ev.action == BUTTON_ACTION.DOWN)
                                        {
                                        // Ignores the first skipActuations presses; for example,
                                        // with 2, presses one and two raise skipRoll to 1 and then
                                        // 2 and are skipped, while press three passes because 2 <
                                        // 2 is false, and skipRoll is reset.
                                        if (ghk.skipActuations > 0)
                                        {
                                            if (ghk.skipRoll++ < ghk.skipActuations)
                                            {
                                                continue;
                                            }
                                        }
                                        ghk.skipRoll = 0;
                                            // check if key is already active
                                             TimeSpan dnDelta = new TimeSpan((ev.timestamp-ghk.lastTriggerTicks));
                                        if (mEv != null) mEv.endless = ghk.endless;
                                        // The override value is written into the shared downEvent
                                        // and stays there for later presses of this hotkey.
                                        if (ev.overrideValue && ghk.downEvent != null)
                                        {
                                            // ButtonEvent has a dedicated value, not the default value 1
                                            ghk.downEvent.ValueToSet = Convert.ToInt64(ev.valueToSet);

                                        }
                                            bool tick = ghk.RepeatNow;
                                        if (mEv != null && mEv.endless)
                                        {
                                            // An endless encoder reading 0 or 127 is treated as
                                            // sitting at an end stop. The event is re-queued for
                                            // the next tick each time, and only every fifth pass
                                            // goes on: counts 1 to 4 are skipped, and at 5 the
                                            // counter resets and the event fires as a repeat.
                                            if (mEv.eventData == 0 || mEv.eventData == 127)
                                            {
                                                    mEv.endlessCounter++;
                                                    tick = true;
                                                    delayedEvents.Add(mEv);
                                                    if (mEv.endlessCounter < 5)
                                                    {
                                                        continue;
                                                    }
                                                    mEv.endlessCounter = 0;
                                            }
                                        }
                                        // A hotkey that is already held either repeats on this
                                        // event or moves its long-click or encoder timing forward.
                                        if (activeHotkeys.Contains(ghk))
                                            {
                                                // repeat event
                                                if (tick)
                                                {
                                                    if (Definitions.TrackControls)
                                                    {
                                                    Console.WriteLine("Joystick Button Repeat " + (ghk.downEvent != null ? ghk.downEvent.Description : "null"));
                                                }
                                                    if (ghk.repeatLimit == 0 || ghk.repeatCounter < ghk.repeatLimit)
                                                    {
                                                        for (int ad = 0; ad < ghk.adaptiveMult; ad++)
                                                        {
                                                            // repeat event
                                                            CallKeyAction(ghk.downEvent);
                                                            if (ghk.HasVirtualKey())
                                                            {
                                                                SendVirtualKeys(ghk);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // While the button is held and no repeat is due, a
                                                    // long click fires once when the press time exceeds
                                                    // longClickTimeoutMs.
                                                    if (ghk.longClick)
                                                    {
                                                        if (!ghk.longClickFired)
                                                        {
                                                            if (dnDelta.TotalMilliseconds > ghk.longClickTimeoutMs)
                                                            {
                                                                ghk.longClickFired = true;
                                                                CallKeyAction(ghk.downEvent);
                                                                if (ghk.HasVirtualKey())
                                                                {
                                                                    SendVirtualKeys(ghk);
                                                                }
                                                                ghk.Clicked(WindowState,profile.FindButton);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                    // Encoder turns on a held hotkey: fastTurn fires
                                                    // only within timeoutMs of the last trigger, and
                                                    // other hotkeys fire only once timeoutMs has passed.
                                                    // For example, with a timeoutMs of 100, a gap of 40
                                                    // ms fires only a fastTurn hotkey.
                                                    if (mEv != null &&
                                                            (mEv.encoderType == MidiEncoderType.TURN_LEFT ||
                                                            mEv.encoderType == MidiEncoderType.TURN_RIGHT)
                                                        &&
                                                        (
                                                        (ghk.fastTurn && dnDelta.TotalMilliseconds >= 0 && dnDelta.TotalMilliseconds < ghk.timeoutMs)
                                                        ||
                                                        (!ghk.fastTurn && dnDelta.TotalMilliseconds >= ghk.timeoutMs)
                                                        ))
                                                        {
                                                            CallKeyAction(ghk.downEvent);
                                                            if (ghk.HasVirtualKey())
                                                            {
                                                                SendVirtualKeys(ghk);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // reset click timeout
                                            ghk.PrepareClick(ev.timestamp);

                                                if (Definitions.TrackControls)
                                                {
                                                Console.WriteLine("Joystick Button Down " + ghk.Assigned + " " + (ghk.downEvent != null ? ghk.downEvent.SimulatorEventName : "null") + " " + ghk.fastTurn.ToString());
                                            }
                                                // new key
                                                if (
                                                !ghk.fastTurn && dnDelta.TotalMilliseconds >= ghk.timeoutMs
                                                ||
                                                ghk.fastTurn
                                                &&
                                                dnDelta.TotalMilliseconds >= 0 && dnDelta.TotalMilliseconds < ghk.timeoutMs
                                                )
                                                {
                                                    // A long-click hotkey is only made active here; its
                                                    // action fires later from the timer or on release,
                                                    // once the press duration is known.
                                                    if (!ghk.longClick)
                                                    {
                                                        // execute key
                                                        CallKeyAction(ghk.downEvent);
                                                        if (ghk.HasVirtualKey())
                                                        {
                                                            SendVirtualKeys(ghk);
                                                        }
                                                        ghk.Clicked(WindowState, profile.FindButton);
                                                    }

                                                    if (!activeHotkeys.Contains(ghk))
                                                    {
                                                        activeHotkeys.Add(ghk);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (ev.action == BUTTON_ACTION.UP)
                                            {
                                                if (activeHotkeys.Contains(ghk))
                                                {
                                                if (mEv != null) mEv.endless = ghk.endless;
                                                DateTime now = DateTime.Now;
                                                TimeSpan upDelta = new TimeSpan((now.Ticks-ghk.lastTriggerTicks));

                                                // On release, a long-click hotkey held past the
                                                // timeout fires its long action if the timer has not
                                                // already done so. A shorter press fires the upEvent
                                                // as the short action. A press of exactly the
                                                // timeout fires neither.
                                                if (ghk.longClick)
                                                {
                                                    if (upDelta.TotalMilliseconds > ghk.longClickTimeoutMs)
                                                    {
                                                        if (!ghk.longClickFired)
                                                        {
                                                            ghk.longClickFired = true;
                                                            if (ghk.downEvent != null)
                                                            {
                                                                CallKeyAction(ghk.downEvent);
                                                            }                                                            else if (ghk.HasVirtualKey())
                                                            {
                                                                SendVirtualKeys(ghk);
                                                            }
                                                                ghk.Clicked(WindowState, profile.FindButton);
                                                            }

                                                        }
                                                    else if (upDelta.TotalMilliseconds < ghk.longClickTimeoutMs)
                                                    {
                                                        if (!ghk.longClickFired)
                                                        {
                                                            if (ghk.upEvent != null)
                                                            {
                                                                CallKeyAction(ghk.upEvent);
                                                            }
                                                            else if (ghk.downEvent != null && ghk.HasVirtualKey())
                                                            {
                                                                SendVirtualKeys(ghk);
                                                            }
                                                                ghk.Clicked(WindowState, profile.FindButton);
                                                            }
                                                        }
                                                    }
                                                else
                                                {
                                                    if (Definitions.TrackControls)
                                                    {
                                                            Console.WriteLine("Button up BUTTON_ACTION.UP " + ghk.Assigned + " " + (ghk.upEvent != null ? ghk.upEvent.SimulatorEventName : "null"));
                                                }
                                                    // Hotkeys without long-click send their upEvent on
                                                    // release; a null upEvent is ignored by
                                                    // CallKeyAction.
                                                    CallKeyAction(ghk.upEvent);
                                                }

                                                    if (ghk.HasVirtualKey())
                                                    {
                                                        ReleaseVirtualKeys(ghk);
                                                    }
                                                    // Released gets the event's timestamp, not the
                                                    // current time, so that later timing uses the moment
                                                    // the button was actually released.
                                                    ghk.Released(WindowState, ev.timestamp, profile.FindButton);
                                                    activeHotkeys.Remove(ghk);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                // Endless-encoder events held at an end stop go back on the queue here, so they
                // are processed again on the next tick.
                foreach (MidiEvent dev in delayedEvents)
                {
                    _InputEventQueue.Enqueue(dev);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Routes one action to its target according to keyEvent.type; a null event does nothing.
        /// Every action is also copied to the recorder while recording is active. Any exception is
        /// caught and logged only when TrackControls is on, so a failed action never stops the
        /// tick.
        /// </summary>
        void CallKeyAction(FlightSimEvent keyEvent)
        {
            if (keyEvent == null)
            {
                return;
            }

            try
            {
                if (Definitions.TrackControls)
                {
                    profile.logIt("Key Event " + keyEvent.Description + " " + keyEvent.attachedEvent.ToString() + " " + keyEvent.ValueToSet.ToString() + " " + keyEvent.SimulatorEventName);
                }

                if (profile.RecordingActive)
                {
                    ActionRecorder._EventQueue.Enqueue(keyEvent);
                }

                if (keyEvent.type == FS_EVENT_TYPE.HTML)
                {
                    SimVar jsVar = new SimVar();
                    // HTML events are sent as a set of an H: variable through the script handler;
                    // for example, the name X becomes "(>H:X, Number)".
                    jsVar.var = "(>H:" + keyEvent.SimulatorEventName + ", Number)";
                    jsVar.value = keyEvent.ValueToSet;
                    ScriptHandler.Instance.AddSetVar(jsVar);
                }
                else if (keyEvent.type == FS_EVENT_TYPE.LVAR)
                {
                    // The value comes first, then the store operation; for example, a value of 1
                    // and the name X give "1 (>L:X, Number)".
                    string code = keyEvent.ValueToSet.ToString() + " (>L:" + keyEvent.SimulatorEventName + ", Number)";
                    ScriptCall sc = new ScriptCall(code);
                    ScriptHandler.Instance._scriptFiFo.Enqueue(sc);
                }
                else if (keyEvent.type == FS_EVENT_TYPE.LVARINT)
                {
                    // Same as LVAR but without the unit, so a value of 1 and the name X give "1
                    // (>L:X)".
                    string code = keyEvent.ValueToSet.ToString() + " (>L:" + keyEvent.SimulatorEventName + ")";
                    ScriptCall sc = new ScriptCall(code);
                    ScriptHandler.Instance._scriptFiFo.Enqueue(sc);
                }
                else if (keyEvent.type == FS_EVENT_TYPE.RPN)
                {
                    // Pushes the value and then runs the stored RPN text, so the script can read
                    // the value from the stack.
                    string code = keyEvent.ValueToSet.ToString() + " " + keyEvent.SimulatorEventName;
                    ScriptCall sc = new ScriptCall(code);
                    ScriptHandler.Instance._scriptFiFo.Enqueue(sc);
                }
                else if (keyEvent.type == FS_EVENT_TYPE.BVAR)
                {
                    // BVAR actions are appended to a shared string local variable, which is
                    // created empty the first time. Each entry is "B:name;value|".
                    if (!SimVarCache.LocalVariables.TryGetValue("(L:AAO_BVARS_SET, String)", out LVarValue lBVarId))
                    {
                        lBVarId = new LVarValue("");
                        SimVarCache.LocalVariables.Add("(L:AAO_BVARS_SET, String)", lBVarId);
                    }

                    // Invariant culture keeps the decimal separator as '.' whatever the system
                    // locale is.
                    lBVarId.strVal += "B:" + keyEvent.SimulatorEventName + ";" + keyEvent.ValueToSet.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|";
                    // The buffer is emptied once it is longer than 2000 characters, which drops
                    // every entry that has not yet been consumed.
                    if (lBVarId.strVal.Length > 2000)
                    {
                        lBVarId.strVal = "";
                    }
                }
                else if (keyEvent.type == FS_EVENT_TYPE.INPUT_EVENT)
                {
                    if (Sim.Connect != null)
                    {
                        // Names not found in SimVarCache.InputEvents are skipped without any
                        // error.
                        if (SimVarCache.InputEvents.TryGetValue(keyEvent.SimulatorEventName, out ulong ID))
                        {
                            Sim.Connect.SetInputEvent(ID, Convert.ToDouble(keyEvent.ValueToSet));
                        }
                    }
                }
                else if (keyEvent.IsAaoVirtualEvent)
                {
                    ProcessAaoVirtualEvent(keyEvent.SimulatorEventName, keyEvent.ValueToSet);
                }
                else
                {
                    if (Sim != null)
                    {
                        // The multiplier is clamped to at least 1 on the event itself, so every
                        // remaining type is sent at least once, and RollMultiplier times in total.
                        if (keyEvent.RollMultiplier < 1)
                        {
                            keyEvent.RollMultiplier = 1;
                        }
                        for (int i = 0; i < keyEvent.RollMultiplier; i++)
                        {
                            if (keyEvent.type == FS_EVENT_TYPE.XPLANE_COMMAND)
                            {
                                XPlaneInterface.Instance.SendCommand(keyEvent.SimulatorEventName);
                            }
                            else if (keyEvent.type == FS_EVENT_TYPE.XPLANE_DATAREF)
                            {
                                XPlaneInterface.Instance.SetDataRef(keyEvent.SimulatorEventName, Convert.ToInt32(keyEvent.ValueToSet));
                            }
                            else if (keyEvent.type == FS_EVENT_TYPE.SINGLE)
                            {
                                // A positive Index selects the extended transmit and passes the
                                // index along with the value; index 0 or below uses the plain
                                // transmit.
                                if (keyEvent.Index > 0)
                                {
                                    Sim.TransmitClientEvent_EX1(SimConnect.SIMCONNECT_OBJECT_ID_USER, keyEvent.attachedEvent, NOTIFICATION_GROUPS.EVENT_GROUP, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY, EncodeLong(keyEvent.ValueToSet), keyEvent.Index, 0, 0, 0);
                                }
                                else
                                {
                                    Sim.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, keyEvent.attachedEvent, EncodeLong(keyEvent.ValueToSet), NOTIFICATION_GROUPS.EVENT_GROUP, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                                }
                            }
                            else if (keyEvent.type == FS_EVENT_TYPE.SCRIPT)
                            {
                                // Script events run the named script with the value and also
                                // publish the value in AaoButtonValue; if that variable is
                                // missing, the indexer throws and the error path logs the failure.
                                ScriptCall sc = new ScriptCall(keyEvent.ValueToSet, keyEvent.SimulatorEventName);
                                ScriptHandler.Instance._scriptFiFo.Enqueue(sc);
                                SimVarCache.LocalVariables["(L:AaoButtonValue)"].dVal = keyEvent.ValueToSet;
                            }
                        }
                    }
                }
            }
            catch
            {
                if (Definitions.TrackControls)
                {
                    profile.logIt("Key Event Error " + keyEvent.DisplayString);
                }
            }
        }


    }
}
