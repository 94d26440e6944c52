/*
 * Turns one named event string into an action of the main window. The actions cover layer changes,
 * vJoy, ViGEm, mouse and CAN output, requests to the floating panel windows, dictation and
 * voice-recognition control, mouse-driven flight-control modes and a few flags in the
 * local-variable cache. The method is one long if/else chain tested in order, so the first prefix
 * or exact name that matches wins and no later branch is tried. Events with parameters carry their
 * arguments inside the name as "(TAG:arg|arg)", and fixed-length Substring calls cut these out
 * before a Split on '|'. Device and panel work is mostly handed on through queues owned by other
 * components or through wrapper calls. Fields such as mouseYokeActive and voiceRecognitionOn carry
 * state from one call to the next.
 */
using System;
using System.Text;
using System.Windows;

namespace TormeLia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Dispatches one event by name and reports nothing back; a name that matches no branch
        /// falls through the whole chain and does nothing. valueToSet is read only by the two _SET
        /// layer branches, and every other branch ignores it. Because tests run top to bottom, the
        /// exact Equals checks further down are reached only after every StartsWith test above them
        /// has missed, so a new prefix test added high up can hide events lower down.
        /// </summary>
        private void ProcessAaoVirtualEvent(string eventName, double valueToSet)
        {
            // Control-layer events are not applied here: the whole event name is queued as a
            // ScriptCall with argument 1 on the script handler's FIFO, and whatever reads that
            // queue makes the change.
            if (eventName.StartsWith("AAO_CL_"))
            {
                // Change Control layer
                TormeLia.Scripting.ScriptHandler.Instance._scriptFiFo.Enqueue(new ScriptCall(1, eventName));
            }
            else if (eventName.StartsWith("AAO_BUTTON_LAYER"))
            {
                // Change global button layer
                if (eventName.EndsWith("_UP")) IncButtonLayer();
                else if (eventName.EndsWith("_DOWN")) DecButtonLayer();
                else if (eventName.EndsWith("_SET"))
                {
                    // The value must lie within the ControlLayers list, so with four layers 0 to 3
                    // are accepted while 4 or -1 leave the layer unchanged. Convert.ToInt32 rounds
                    // a double to the nearest integer, with ties going to the even number, so 2.5
                    // becomes 2 and 1.5 also becomes 2.
                    if (valueToSet >= 0 && valueToSet < ControlLayerList.ControlLayers.Count)
                        GlobalButtonLayer = Convert.ToInt32(valueToSet);
                }
                // Borders are redrawn after _UP, _DOWN and _SET, and also for a name with none of
                // these suffixes, which changes no layer but still redraws.
                UpdateLayerBorders();
            }
            else if (eventName.StartsWith("AAO_AXIS_LAYER"))
            {
                // Change global axis layer
                if (eventName.EndsWith("_UP")) IncAxisLayer();
                else if (eventName.EndsWith("_DOWN")) DecAxisLayer();
                else if (eventName.EndsWith("_SET"))
                {
                    // The axis layer uses the same bound as the button layer: both are checked
                    // against the count of ControlLayers, so one list limits both kinds.
                    if (valueToSet >= 0 && valueToSet < ControlLayerList.ControlLayers.Count)
                        GlobalAxisLayer = Convert.ToInt32(valueToSet);
                }
                // Redraw follows every axis-layer event, whether or not the layer actually
                // changed.
                UpdateLayerBorders();
            }
            else if (eventName.StartsWith("(VJ"))
            {
                // Any exception from parsing or from the vJoy wrapper, such as a non-numeric
                // device id or too few fields, lands in the empty catch below, and the event is
                // dropped without a trace.
                try
                {
                    // vJoy events
                    if (vJoystick != null)
                    {
                        // The opening parenthesis and the five-character tag make six characters
                        // to skip, and Length - 7 also drops the closing parenthesis. For
                        // "(VJBD:1|5)", of length 10, Substring(6, 3) gives "1|5", which splits
                        // into ["1","5"]. The first field is always the device number.
                        string[] parts = eventName.Substring(6, eventName.Length - 7).Split('|');
                        uint deviceID = uint.Parse(parts[0]);

                        // The device is initialised on every vJoy event, before the button, POV or
                        // axis call, so the first event naming a device id is enough to bring that
                        // device up.
                        vJoystick.InitDevice(deviceID);

                        // For button-down, two fields mean device and button number, and three
                        // fields mean device, POV number and a discrete direction. Any other field
                        // count passes with no action.
                        if (eventName.StartsWith("(VJBD:"))
                        {
                            if (parts.Length == 2)
                            {
                                // parts[1] is the button number, and true marks the press.
                                vJoystick.SetBtn(true, deviceID, uint.Parse(parts[1]));
                            }
                            else if (parts.Length == 3)
                            {
                                // The direction comes from parts[2] and the POV number from
                                // parts[1], so "(VJBD:1|2|3)" sets POV 2 on device 1 to direction
                                // 3.
                                vJoystick.SetDiscPov(int.Parse(parts[2]), deviceID, uint.Parse(parts[1]));
                            }
                        }
                        else if (eventName.StartsWith("(VJBU:"))
                        {
                            // Button-up mirrors button-down: the field count again decides between
                            // a button and a discrete POV.
                            if (parts.Length == 2)
                            {
                                vJoystick.SetBtn(false, deviceID, uint.Parse(parts[1]));
                            }
                            else if (parts.Length == 3)
                            {
                                // A released POV is set to -1 whatever direction was pressed, so
                                // the third field only selects this branch and its value is never
                                // read.
                                vJoystick.SetDiscPov(-1, deviceID, uint.Parse(parts[1]));
                            }
                        }
                        else if (eventName.StartsWith("(VJAX:"))
                        {
                            // The axis is chosen by the text in parts[1], not by a number, and
                            // parts[2] is the integer position, as in "(VJAX:1|name|16384)".
                            vJoystick.SetAxis(int.Parse(parts[2]), deviceID, parts[1]);
                        }
                        else if (eventName.StartsWith("(VJPV:"))
                        {
                            // For a continuous POV, parts[1] is the POV number and parts[2] the
                            // integer value passed to SetContPov.
                            vJoystick.SetContPov(int.Parse(parts[2]), deviceID, uint.Parse(parts[1]));
                        }

                    }
                }
                catch
                {

                }
            }
            else if (eventName.StartsWith("(VIG"))
            {
                // As with vJoy, parse errors and wrapper exceptions are swallowed, so a malformed
                // ViGEm event has no effect.
                try
                {
                    // ViGEm events
                    if (viGemWrapper != null)
                    {
                        // The ViGEm tags are one character longer: "(VIGBD:" is seven characters,
                        // so seven are skipped and Length - 8 drops the closing parenthesis,
                        // turning "(VIGBD:A)" into ["A"]. Unlike vJoy, there is no device id
                        // field.
                        string[] parts = eventName.Substring(7, eventName.Length - 8).Split('|');

                        if (eventName.StartsWith("(VIGBD:"))
                        {
                            // Split always returns at least one element, so this guard holds for
                            // any string; the first field is the control name handed to the
                            // wrapper.
                            if (parts.Length > 0) viGemWrapper.SetButton(parts[0], true);
                        }
                        else if (eventName.StartsWith("(VIGBU:"))
                        {
                            if (parts.Length > 0) viGemWrapper.SetButton(parts[0], false);
                        }
                        else if (eventName.StartsWith("(VIGAX:"))
                        {
                            // Axis values must parse as a 16-bit short, from -32768 to 32767. A
                            // value outside that range throws OverflowException, and the catch
                            // drops the event silently.
                            if (parts.Length > 1) viGemWrapper.SetAxisValue(parts[0], short.Parse(parts[1]));
                        }
                        else if (eventName.StartsWith("(VIGSL:"))
                        {
                            // Slider values are bytes, from 0 to 255; 256 or a negative number
                            // throws, and the event is ignored.
                            if (parts.Length > 1) viGemWrapper.SetSliderValue(parts[0], byte.Parse(parts[1]));
                        }
                    }
                }
                catch
                {

                }
            }
            else if (eventName.StartsWith("(VMO"))
            {
                // There is no null check on a device object here, unlike the vJoy and ViGEm
                // branches: mouse output goes through the static MouseHook and SetCursorPos calls.
                try
                {
                    // Virtual mouse events
                    string[] parts = eventName.Substring(7, eventName.Length - 8).Split('|');

                    // Every mouse tag is seven characters with its parenthesis, so the split above
                    // yields only the arguments: "(VMOBD:Right|400|300)" gives
                    // ["Right","400","300"]. For button-down, the first field names the button.
                    if (eventName.StartsWith("(VMOBD:"))
                    {
                        // Left is the default, so any name other than exactly "Middle" or "Right"
                        // (a case-sensitive comparison) produces a left press.
                        TormeLia.Helpers.MouseClicks downType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_LEFTDOWN;
                        if (parts[0].Equals("Middle")) downType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_MIDDLEDOWN;
                        else if (parts[0].Equals("Right")) downType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_RIGHTDOWN;

                        // One field presses at the current cursor position, and three fields first
                        // move the cursor to the given screen coordinates. Two fields, or four or
                        // more, send nothing.
                        if (parts.Length == 1) TormeLia.Helpers.MouseHook.SendKeyEvent(downType);
                        else if (parts.Length == 3)
                        {
                            // The cursor is placed before the press so the press lands at the
                            // given point; swapping these two calls would press at the old
                            // position.
                            SetCursorPos(int.Parse(parts[1]), int.Parse(parts[2]));
                            TormeLia.Helpers.MouseHook.SendKeyEvent(downType);
                        }
                    }
                    else if (eventName.StartsWith("(VMOBU:"))
                    {
                        // Button-up uses the same name-to-button mapping and field-count rules as
                        // button-down, with the up flags.
                        if (parts.Length > 0)
                        {
                            TormeLia.Helpers.MouseClicks upType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_LEFTUP;
                            if (parts[0].Equals("Middle")) upType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_MIDDLEUP;
                            else if (parts[0].Equals("Right")) upType = TormeLia.Helpers.MouseClicks.MOUSEEVENTF_RIGHTUP;

                            // With one field, the release happens wherever the cursor currently
                            // is.
                            if (parts.Length == 1) TormeLia.Helpers.MouseHook.SendKeyEvent(upType);
                            else if (parts.Length == 3)
                            {
                                // Moving before the release means a down event and an up event
                                // with different coordinates press at one point and release at
                                // another.
                                SetCursorPos(int.Parse(parts[1]), int.Parse(parts[2]));
                                TormeLia.Helpers.MouseHook.SendKeyEvent(upType);
                            }
                        }
                    }
                    else if (eventName.StartsWith("(VMOXY:"))
                    {
                        // This is an absolute move: the two fields are x and y screen coordinates,
                        // and a single field does nothing.
                        if (parts.Length > 1) SetCursorPos(int.Parse(parts[0]), int.Parse(parts[1]));
                    }
                    else if (eventName.StartsWith("(VMOWH:"))
                    {
                        if (parts.Length > 0)
                        {
                            // The first field is the wheel amount, passed as an integer. With
                            // three fields the cursor is first moved to the second and third
                            // fields, so the wheel event is sent at that position.
                            if (parts.Length == 1) TormeLia.Helpers.MouseHook.SendKeyEvent(TormeLia.Helpers.MouseClicks.MOUSEEVENTF_WHEEL, int.Parse(parts[0]));
                            else if (parts.Length == 3)
                            {
                                SetCursorPos(int.Parse(parts[1]), int.Parse(parts[2]));
                                TormeLia.Helpers.MouseHook.SendKeyEvent(TormeLia.Helpers.MouseClicks.MOUSEEVENTF_WHEEL, int.Parse(parts[0]));
                            }
                        }
                    }
                    else if (eventName.StartsWith("(VMOMV:"))
                    {
                        // This is a relative move and needs exactly two fields, dx and dy, sent
                        // with the move flag; "(VMOMV:10|-5)" passes 10 and -5. The trailing 0
                        // fills SendKeyEvent's remaining argument.
                        if (parts.Length == 2)
                        {
                            TormeLia.Helpers.MouseHook.SendKeyEvent(TormeLia.Helpers.MouseClicks.MOUSEEVENTF_MOVE, int.Parse(parts[0]), int.Parse(parts[1]), 0);
                        }
                    }
                }
                catch
                {

                }
            }
            else if (eventName.StartsWith("(CANMSG:"))
            {
                // CAN events are dropped when no device handler exists, yet the message goes to a
                // static queue on CANDeviceHandler, not through this instance.
                if (canDeviceHandler != null)
                {

                    // The tag "(CANMSG:" is eight characters long. The payload splits into either
                    // three fields (device, hex id, hex data) or five (device, hex id, leading
                    // hex, number, type letter); any other count is ignored.
                    string[] parts = eventName.Substring(8, eventName.Length - 9).Split('|');
                    if (parts.Length == 3)
                    {
                        try
                        {
                            // The id field is hex without a prefix. "0x" is added because
                            // Convert.ToUInt32 with base 16 accepts it, so "1A" becomes 26. The
                            // device id is read as decimal, and the data text goes to
                            // StringToByteArrayFastest unchanged.
                            CAN.CANMessage msg = new CAN.CANMessage(Convert.ToUInt32("0x" + parts[1], 16))
                            {
                                deviceId = Convert.ToUInt32(parts[0]),
                                data = StringToByteArrayFastest(parts[2])
                            };

                            // The message is only enqueued here. A conversion failure above skips
                            // this line, and the catch discards the event.
                            CAN.CANDeviceHandler._SendMsgQueue.Enqueue(msg);
                        }
                        catch
                        {
                        }
                    }
                    else if (parts.Length == 5)
                    {
                        // In the five-field form, parts[2] is hex text kept as the leading bytes,
                        // parts[3] is a number, and parts[4] says whether that number is encoded
                        // as a float ("f") or as an int ("i").
                        try
                        {
                            CAN.CANMessage msg = new CAN.CANMessage(Convert.ToUInt32("0x" + parts[1], 16))
                            {
                                deviceId = Convert.ToUInt32(parts[0]),
                            };

                            // With a type letter other than "f" or "i", only this leading hex text
                            // is converted, and the number in parts[3] is not used.
                            string valStr = parts[2];
                            if (parts[4].Equals("f"))
                            {
                                // The invariant culture makes "1.5" parse the same under every
                                // system locale; under a locale that uses a comma as the decimal
                                // mark, the same text would be read differently.
                                byte[] floatVal = BitConverter.GetBytes(float.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture));
                                // GetBytes follows the machine's byte order, so on little-endian
                                // hardware the array is reversed to put the most significant byte
                                // first. For 1.0f the bytes become 3f 80 00 00.
                                if (BitConverter.IsLittleEndian)
                                    Array.Reverse(floatVal);

                                // Each byte becomes two lowercase hex digits, so four bytes give
                                // eight characters, such as "3f800000", which are appended after
                                // the leading hex text.
                                StringBuilder hex = new StringBuilder(floatVal.Length * 2);
                                foreach (byte b in floatVal)
                                    hex.AppendFormat("{0:x2}", b);
                                valStr += hex.ToString();
                            }
                            else if (parts[4].Equals("i"))
                            {
                                // The int path uses the same big-endian encoding, so 256 becomes
                                // 00 00 01 00 and the text "00000100". A number outside the int
                                // range throws, and the message is dropped.
                                byte[] intVal = BitConverter.GetBytes(int.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture));
                                if (BitConverter.IsLittleEndian)
                                    Array.Reverse(intVal);

                                StringBuilder hex = new StringBuilder(intVal.Length * 2);
                                foreach (byte b in intVal)
                                    hex.AppendFormat("{0:x2}", b);
                                valStr += hex.ToString();
                            }
                            // The combined text, leading bytes first and then the four value
                            // bytes, is converted in one call; with a leading "01" and 1.0f, the
                            // data comes from "013f800000".
                            msg.data = StringToByteArrayFastest(valStr);

                            CAN.CANDeviceHandler._SendMsgQueue.Enqueue(msg);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            else if (eventName.Equals("AAO_EXPORT_BUTTON_LABELS")) ExportButtonLabels();
            else if (eventName.Equals("AAO_EXPORT_AXIS_LABELS")) ExportAxisLabels();
            else if (eventName.Equals("SCRIPTOBSERVERCLOSED")) bWatchScript.IsChecked = false;
            else if (eventName.Equals("DESKFIPHANDLERCLOSED"))
            {
                // The desktop panel window reported that it closed, so its button is unchecked and
                // both the handler and its thread reference are cleared. Every desktop-panel
                // branch below tests desktopFipHandler for null and does nothing while it is
                // cleared.
                bDesktopFips.IsChecked = false;
                desktopFipHandler = null;
                desktopFipHandlerThread = null;
            }
            else if (eventName.Equals("WEBFIPHANDLERCLOSED"))
            {
                // Clearing webFipHandler turns every web-panel branch below into a no-op until a
                // new handler is assigned.
                bWebFips.IsChecked = false;
                webFipHandler = null;
                webFipHandlerThread = null;
            }
            else if (eventName.Equals("DESKWEBHANDLERCLOSED"))
            {
                // The same reset for the desk-web handler, which also makes the APPWEB branches
                // below do nothing.
                bDeskWeb.IsChecked = false;
                desktopWebHandler = null;
                desktopWebHandlerThread = null;
            }
            else if (eventName.Equals("(AAO_ONLINE_MODE)")) ButtonConnect_Click(null, null);
            else if (eventName.StartsWith("(AAO_OFFLINE_MODE:"))
            {
                // The text between "(AAO_OFFLINE_MODE:" and the closing parenthesis is taken
                // whole, without a split, as the aircraft type for CfgDlg_OnLoadAcConfig.
                string acType = eventName.Substring(18, eventName.Length - 19);
                // The offline toggle runs first, as if it had been clicked. The rest runs only
                // while Sim is set: the connection timer stops, the lights switch, and Sim is
                // replaced by an offline wrapper before the aircraft config is loaded, so the load
                // comes last.
                ButtonOfflineToggle_Click(null, null);
                if (Sim != null)
                {
                    connectionTimer.Stop();
                    HandleLed(iConnect, false);
                    Sim = new SimConnectWrapperOffline();
                    HandleRedLed(iOfflineMode, true);
                    CfgDlg_OnLoadAcConfig(acType);
                }
            }
            else if (eventName.StartsWith("(AAO_SAVE_DESKFIP:"))
            {
                // Exactly two fields are expected: a panel number or name, and a variable name
                // wrapped as "(L:name, String)". For example, "(AAO_SAVE_DESKFIP:2|Foo)" gives
                // index 2 and varName "(L:Foo, String)".
                string[] parts = eventName.Substring(18, eventName.Length - 19).Split('|');
                if (parts.Length == 2)
                {
                    if (desktopFipHandler != null)
                    {
                        VirtualGauges.GaugeState state = new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.FIP_IN_LVAR);
                        state.varName = "(L:" + parts[1] + ", String)";
                        try
                        {
                            // A numeric first field sets index. If int.Parse throws, the same text
                            // is stored as gaugeName instead, so a panel can be chosen by number
                            // or by name.
                            state.index = int.Parse(parts[0]);
                        }
                        catch
                        {
                            state.gaugeName = parts[0];
                        }
                        // The request is only queued for the panel handler; nothing here waits for
                        // it to be applied.
                        desktopFipHandler._windowStateRequest.Enqueue(state);
                    }
                }
            }
            else if (eventName.StartsWith("(AAO_SAVE_WEBFIP:"))
            {
                // This is the same as the desktop form, but "(AAO_SAVE_WEBFIP:" is one character
                // shorter, hence 17 and Length - 18.
                string[] parts = eventName.Substring(17, eventName.Length - 18).Split('|');
                if (parts.Length == 2)
                {
                    if (webFipHandler != null)
                    {
                        VirtualGauges.GaugeState state = new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.FIP_IN_LVAR);
                        state.varName = "(L:" + parts[1] + ", String)";
                        try
                        {
                            state.index = int.Parse(parts[0]);
                        }
                        catch
                        {
                            state.gaugeName = parts[0];
                        }
                        webFipHandler._windowStateRequest.Enqueue(state);
                    }
                }
            }

            else if (eventName.StartsWith("(AAO_HIDE"))
            {
                // The hide variants differ only in prefix length and target handler. Each tries
                // the id as an integer first and sends the raw text if parsing fails.
                if (eventName.StartsWith("(AAO_HIDE_DESKFIP:"))
                {
                    string fipId = eventName.Substring(18, eventName.Length - 19);
                    if (desktopFipHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            // GaugeState is built here from an int, and the catch below passes the
                            // string instead, so an id like "Radio" selects the panel by name.
                            desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, id));
                        }
                        catch
                        {
                            desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, fipId));
                        }
                    }
                }
                else if (eventName.StartsWith("(AAO_HIDE_WEBFIP:"))
                {
                    // The WEBFIP and APPWEB tags are both 17 characters including the parenthesis;
                    // DESKFIP is 18.
                    string fipId = eventName.Substring(17, eventName.Length - 18);
                    if (webFipHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, id));
                        }
                        catch
                        {
                            webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, fipId));
                        }
                    }
                }
                else if (eventName.StartsWith("(AAO_HIDE_APPWEB:"))
                {
                    // App-web panels are hidden through desktopWebHandler with the same HIDE_FIP
                    // action that the other panel kinds use.
                    string fipId = eventName.Substring(17, eventName.Length - 18);
                    if (desktopWebHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, id));
                        }
                        catch
                        {
                            desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.HIDE_FIP, fipId));
                        }
                    }
                }
            }

            else if (eventName.StartsWith("(AAO_SHOW"))
            {
                // Show mirrors hide exactly, with SHOW_FIP, and a parse failure again falls back
                // to the name.
                if (eventName.StartsWith("(AAO_SHOW_DESKFIP:"))
                {
                    string fipId = eventName.Substring(18, eventName.Length - 19);
                    if (desktopFipHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, id));
                        }
                        catch
                        {
                            desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, fipId));
                        }
                    }
                }
                else if (eventName.StartsWith("(AAO_SHOW_WEBFIP:"))
                {
                    // Web panels use the 17-character prefix length, as in the hide branch.
                    string fipId = eventName.Substring(17, eventName.Length - 18);
                    if (webFipHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, id));
                        }
                        catch
                        {
                            webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, fipId));
                        }
                    }
                }
                else if (eventName.StartsWith("(AAO_SHOW_APPWEB:"))
                {
                    // App-web panels are shown through desktopWebHandler, matching the hide branch
                    // above.
                    string fipId = eventName.Substring(17, eventName.Length - 18);
                    if (desktopWebHandler != null)
                    {
                        try
                        {
                            int id = int.Parse(fipId);
                            desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, id));
                        }
                        catch
                        {
                            desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.SHOW_FIP, fipId));
                        }
                    }
                }
            }

            else if (eventName.Equals("AAO_DICTATION_START"))
            {
                // Builds a script command of the form "(DICTATION_START:engine|locale)", such as
                // "(DICTATION_START:Azure|en-US)". An engine value outside the three cases adds no
                // name, which gives "(DICTATION_START:|en-US)".
                string speechRecStartCmd = "(DICTATION_START:";

                switch (profile.VoiceRecEngine)
                {
                    case VOICE_REC_ENGINE.WINDOWS:
                        speechRecStartCmd += "Windows";
                        break;
                    case VOICE_REC_ENGINE.AZURE:
                        speechRecStartCmd += "Azure";
                        break;
                    case VOICE_REC_ENGINE.CORTANA:
                        speechRecStartCmd += "Cortana";
                        break;
                }

                // When the profile has no locale, the current thread's culture name is used
                // instead.
                if (profile.SpeechRecognizerLocale != null)
                {
                    speechRecStartCmd += "|" + profile.SpeechRecognizerLocale + ")";
                }
                else
                {
                    speechRecStartCmd += "|" + System.Threading.Thread.CurrentThread.CurrentCulture.Name + ")";
                }

                // The command is run by the script handler as remote script code; the stop, parse
                // and end events below send fixed commands the same way.
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode(speechRecStartCmd);
            }
            else if (eventName.Equals("AAO_DICTATION_STOP"))
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode("(DICTATION_STOP)");
            }
            else if (eventName.Equals("AAO_DICTATION_PARSE"))
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode("(DICTATION_STOP_AND_PARSE)");
            }
            else if (eventName.Equals("AAO_DICTATION_END"))
            {
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode("(DICTATION_END)");
            }

            else if (eventName.Equals("AAO_HIGH_SENSITIVITY_ON"))
            {
                // This branch acts only when the mode is currently off, so a repeated ON does not
                // run the click handler again; the checkbox is set before the handler is called.
                if (profile.AxisHighSensitivityMode == false)
                {
                    cbJoystickHighSens.IsChecked = true;
                    cbJoystickHighSens_Click(null, null);
                }
            }
            else if (eventName.Equals("AAO_HIGH_SENSITIVITY_OFF"))
            {
                // OFF acts only when the mode is on, mirroring ON.
                if (profile.AxisHighSensitivityMode == true)
                {
                    cbJoystickHighSens.IsChecked = false;
                    cbJoystickHighSens_Click(null, null);
                }
            }
            else if (eventName.Equals("AAO_HIGH_SENSITIVITY_TOGGLE"))
            {
                // IsChecked is a nullable bool: negation swaps true and false, while an
                // indeterminate null stays null. The handler runs on every toggle without
                // consulting the profile flag.
                cbJoystickHighSens.IsChecked = !cbJoystickHighSens.IsChecked;
                cbJoystickHighSens_Click(null, null);
            }

            else if (eventName.Equals("AAO_NEXT_WEB_LAYOUT"))
            {
                // Layout changes are requests queued to the matching handler, and they are ignored
                // when no such handler is open.
                if (webFipHandler != null) webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.NEXT_LAYOUT));
            }
            else if (eventName.Equals("AAO_NEXT_DESK_LAYOUT"))
            {
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.NEXT_LAYOUT));
            }
            else if (eventName.Equals("AAO_NEXT_DESKWEB_LAYOUT"))
            {
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.NEXT_LAYOUT));
            }

            else if (eventName.Equals("AAO_MOUSE_YOKE_TOGGLE"))
            {
                // Every mouse toggle branch follows one pattern: when its own mode is active it is
                // torn down and mouseYokeActive becomes NONE; otherwise the mode is set up and
                // becomes active. Switching straight from another mode, such as CYCLIC, takes the
                // set-up path without running that mode's teardown first.
                TormeLia.SimConnectDefinitions.MOUSE_ACTION mouseToggle = TormeLia.SimConnectDefinitions.MOUSE_ACTION.YOKE;
                if (mouseYokeActive == TormeLia.SimConnectDefinitions.MOUSE_ACTION.YOKE)
                {
                    // The hook is used only when trim is by button or the right-button option is
                    // set; with neither, set-up did not start it, so nothing needs undoing.
                    if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                    {
                        TormeLia.Helpers.MouseHook.SetTarget(IntPtr.Zero);

                        // While mouseHookRequired is true the hook keeps running, and only its
                        // target and this subscription are removed.
                        if (mouseHookRequired == false) TormeLia.Helpers.MouseHook.Stop();

                        TormeLia.Helpers.MouseHook.OnMouseYokeAction -= MouseHook_MouseAction;
                    }

                    // The mode is cleared before the cursor restore, so a failure in the cursor
                    // calls below still leaves the mode off.
                    mouseYokeActive = TormeLia.SimConnectDefinitions.MOUSE_ACTION.NONE;
                    try
                    {
                        // A custom cursor is installed only for non-default cursor settings.
                        // SystemParametersInfo with SPI_SETCURSORS reloads the system cursors,
                        // which restores the normal arrow.
                        if (profile.MouseYokeCursor != MOUSE_YOKE_CURSOR.DEFAULT)
                        {
                            if (InvisibleCursor != IntPtr.Zero)
                            {
                                DestroyCursor(InvisibleCursor);
                            }
                            SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                        }
                    }
                    catch
                    { }

                    // Focus goes back to the simulator window whenever its handle is known,
                    // whatever the cursor setting.
                    if (simulatorhWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(simulatorhWnd);
                    }
                }
                else
                {
                    // The axis binding is made once, on the first activation of any mouse mode.
                    // BindAllAxis returns an event counter that replaces currentEvent.
                    if (currentMouseAxis == null)
                    {
                        currentMouseAxis = new SimConnectDefinitions.MouseAxis();
                        currentEvent = currentMouseAxis.BindAllAxis(Sim, currentEvent);
                    }
                    try
                    {
                        // CROSS and HIDDEN load a cursor file by relative path and install it as
                        // the normal system arrow. The handle is kept in InvisibleCursor so that
                        // deactivation can destroy it.
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.CROSS)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"cross.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.HIDDEN)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"invisible.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        // The cursor target comes from the simulator window rectangle as X +
                        // (Width - Left) / 2 in integer arithmetic. For X = 100 and Width = 800
                        // that is 100 + 700 / 2 = 450; Y is found the same way from Height and
                        // Top.
                        System.Drawing.Rectangle simRect = GetSimulatorWindow();

                        lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                        lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                        // The target is stored in lastMouseX and lastMouseY, which are fields
                        // outside this method, and the cursor is then moved onto it.
                        SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));

                        // With button trim or the right-button option, the hook is aimed at the
                        // simulator window, started, and subscribed to MouseHook_MouseAction; the
                        // teardown path reverses all three.
                        if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                        {
                            TormeLia.Helpers.MouseHook.SetTarget(simulatorhWnd);
                            TormeLia.Helpers.MouseHook.Start();
                            TormeLia.Helpers.MouseHook.OnMouseYokeAction += MouseHook_MouseAction;
                        }

                        // With the default cursor the simulator is brought to the front here; with
                        // CROSS or HIDDEN, the window activated itself above instead.
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.DEFAULT && simulatorhWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(simulatorhWnd);
                        }
                    }
                    catch
                    { }
                    // This assignment comes after the try, so the mode is recorded as active even
                    // if a cursor or window call threw part way through.
                    mouseYokeActive = mouseToggle;
                }
            }
            else if (eventName.Equals("AAO_MOUSE_CYCLIC_TOGGLE"))
            {
                // CYCLIC uses the same set-up and teardown as YOKE; only the value stored in
                // mouseYokeActive differs.
                TormeLia.SimConnectDefinitions.MOUSE_ACTION mouseToggle = TormeLia.SimConnectDefinitions.MOUSE_ACTION.CYCLIC;
                if (mouseYokeActive == mouseToggle)
                {
                    if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                    {
                        TormeLia.Helpers.MouseHook.SetTarget(IntPtr.Zero);

                        // As in the yoke branch, the hook stops only when no other feature has set
                        // mouseHookRequired.
                        if (mouseHookRequired == false) TormeLia.Helpers.MouseHook.Stop();

                        TormeLia.Helpers.MouseHook.OnMouseYokeAction -= MouseHook_MouseAction;
                    }

                    mouseYokeActive = TormeLia.SimConnectDefinitions.MOUSE_ACTION.NONE;
                    try
                    {
                        if (profile.MouseYokeCursor != MOUSE_YOKE_CURSOR.DEFAULT)
                        {
                            if (InvisibleCursor != IntPtr.Zero)
                            {
                                DestroyCursor(InvisibleCursor);
                            }
                            SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                        }
                    }
                    catch
                    { }

                    if (simulatorhWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(simulatorhWnd);
                    }
                }
                else
                {
                    if (currentMouseAxis == null)
                    {
                        currentMouseAxis = new SimConnectDefinitions.MouseAxis();
                        // The binding is shared: if another mouse mode bound the axes earlier,
                        // this mode reuses them.
                        currentEvent = currentMouseAxis.BindAllAxis(Sim, currentEvent);
                    }
                    try
                    {
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.CROSS)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"cross.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.HIDDEN)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"invisible.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        System.Drawing.Rectangle simRect = GetSimulatorWindow();

                        // The same rectangle formula: a window at Y = 0 with Height 1080 and Top 0
                        // gives 540.
                        lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                        lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                        SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));

                        if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                        {
                            TormeLia.Helpers.MouseHook.SetTarget(simulatorhWnd);
                            TormeLia.Helpers.MouseHook.Start();
                            TormeLia.Helpers.MouseHook.OnMouseYokeAction += MouseHook_MouseAction;
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.DEFAULT && simulatorhWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(simulatorhWnd);
                        }
                    }
                    catch
                    { }
                    mouseYokeActive = mouseToggle;
                }
            }
            else if (eventName.Equals("AAO_MOUSE_RUDDER_TOGGLE"))
            {
                // RUDDER repeats the same toggle pattern with its own mode value.
                TormeLia.SimConnectDefinitions.MOUSE_ACTION mouseToggle = TormeLia.SimConnectDefinitions.MOUSE_ACTION.RUDDER;
                if (mouseYokeActive == mouseToggle)
                {
                    if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                    {
                        TormeLia.Helpers.MouseHook.SetTarget(IntPtr.Zero);

                        // Unsubscribing here relies on the matching += made when this mode was set
                        // up.
                        if (mouseHookRequired == false) TormeLia.Helpers.MouseHook.Stop();

                        TormeLia.Helpers.MouseHook.OnMouseYokeAction -= MouseHook_MouseAction;
                    }

                    mouseYokeActive = TormeLia.SimConnectDefinitions.MOUSE_ACTION.NONE;
                    try
                    {
                        if (profile.MouseYokeCursor != MOUSE_YOKE_CURSOR.DEFAULT)
                        {
                            if (InvisibleCursor != IntPtr.Zero)
                            {
                                DestroyCursor(InvisibleCursor);
                            }
                            SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                        }
                    }
                    catch
                    { }

                    if (simulatorhWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(simulatorhWnd);
                    }
                }
                else
                {
                    if (currentMouseAxis == null)
                    {
                        currentMouseAxis = new SimConnectDefinitions.MouseAxis();
                        // The first use of any mouse mode binds all axes, not only the rudder.
                        currentEvent = currentMouseAxis.BindAllAxis(Sim, currentEvent);
                    }
                    try
                    {
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.CROSS)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"cross.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.HIDDEN)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"invisible.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        System.Drawing.Rectangle simRect = GetSimulatorWindow();

                        // The same derived cursor position as the other mouse modes.
                        lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                        lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                        SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));

                        if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                        {
                            TormeLia.Helpers.MouseHook.SetTarget(simulatorhWnd);
                            TormeLia.Helpers.MouseHook.Start();
                            TormeLia.Helpers.MouseHook.OnMouseYokeAction += MouseHook_MouseAction;
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.DEFAULT && simulatorhWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(simulatorhWnd);
                        }
                    }
                    catch
                    { }
                    mouseYokeActive = mouseToggle;
                }
            }
            else if (eventName.Equals("AAO_MOUSE_THROTTLES_TOGGLE"))
            {
                // THROTTLE repeats the toggle pattern; enabling it while another mode is active
                // replaces that mode directly.
                TormeLia.SimConnectDefinitions.MOUSE_ACTION mouseToggle = TormeLia.SimConnectDefinitions.MOUSE_ACTION.THROTTLE;

                if (mouseYokeActive == mouseToggle)
                {
                    if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                    {
                        TormeLia.Helpers.MouseHook.SetTarget(IntPtr.Zero);

                        // The hook outlives this mode whenever mouseHookRequired is true.
                        if (mouseHookRequired == false) TormeLia.Helpers.MouseHook.Stop();

                        TormeLia.Helpers.MouseHook.OnMouseYokeAction -= MouseHook_MouseAction;
                    }

                    mouseYokeActive = TormeLia.SimConnectDefinitions.MOUSE_ACTION.NONE;
                    try
                    {
                        if (profile.MouseYokeCursor != MOUSE_YOKE_CURSOR.DEFAULT)
                        {
                            if (InvisibleCursor != IntPtr.Zero)
                            {
                                DestroyCursor(InvisibleCursor);
                            }
                            SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                        }
                    }
                    catch
                    { }

                    if (simulatorhWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(simulatorhWnd);
                    }
                }
                else
                {
                    if (currentMouseAxis == null)
                    {
                        currentMouseAxis = new SimConnectDefinitions.MouseAxis();
                        // As in the other branches, BindAllAxis runs only while currentMouseAxis
                        // is still null.
                        currentEvent = currentMouseAxis.BindAllAxis(Sim, currentEvent);
                    }
                    try
                    {
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.CROSS)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"cross.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.HIDDEN)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"invisible.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        System.Drawing.Rectangle simRect = GetSimulatorWindow();

                        // Cursor placement and the stored reference point match the other mouse
                        // modes.
                        lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                        lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                        SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));

                        if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                        {
                            TormeLia.Helpers.MouseHook.SetTarget(simulatorhWnd);
                            TormeLia.Helpers.MouseHook.Start();
                            TormeLia.Helpers.MouseHook.OnMouseYokeAction += MouseHook_MouseAction;
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.DEFAULT && simulatorhWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(simulatorhWnd);
                        }
                    }
                    catch
                    { }
                    mouseYokeActive = mouseToggle;
                }
            }
            else if (eventName.Equals("AAO_MOUSE_SPOILERS_TOGGLE"))
            {
                // SPOILERS is the last mouse mode using the shared toggle pattern.
                TormeLia.SimConnectDefinitions.MOUSE_ACTION mouseToggle = TormeLia.SimConnectDefinitions.MOUSE_ACTION.SPOILERS;
                if (mouseYokeActive == mouseToggle)
                {
                    if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                    {
                        TormeLia.Helpers.MouseHook.SetTarget(IntPtr.Zero);

                        // The hook is stopped only when nothing else needs it.
                        if (mouseHookRequired == false) TormeLia.Helpers.MouseHook.Stop();

                        TormeLia.Helpers.MouseHook.OnMouseYokeAction -= MouseHook_MouseAction;
                    }

                    mouseYokeActive = TormeLia.SimConnectDefinitions.MOUSE_ACTION.NONE;
                    try
                    {
                        if (profile.MouseYokeCursor != MOUSE_YOKE_CURSOR.DEFAULT)
                        {
                            if (InvisibleCursor != IntPtr.Zero)
                            {
                                DestroyCursor(InvisibleCursor);
                            }
                            SystemParametersInfo(SPI_SETCURSORS, 0, null, 0);
                        }
                    }
                    catch
                    { }

                    if (simulatorhWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(simulatorhWnd);
                    }
                }
                else
                {
                    if (currentMouseAxis == null)
                    {
                        currentMouseAxis = new SimConnectDefinitions.MouseAxis();
                        // The axes are bound once across all mouse modes.
                        currentEvent = currentMouseAxis.BindAllAxis(Sim, currentEvent);
                    }
                    try
                    {
                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.CROSS)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"cross.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.HIDDEN)
                        {
                            Activate();
                            InvisibleCursor = LoadCursorFromFile(@"invisible.cur");
                            SetSystemCursor(InvisibleCursor, OCR_NORMAL);
                        }

                        System.Drawing.Rectangle simRect = GetSimulatorWindow();

                        // The same derived cursor position as the other mouse modes.
                        lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                        lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                        SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));

                        if (profile.MouseYokeTrim == MOUSE_YOKE_TRIM.BUTTON || profile.DisableMouseYokeRB)
                        {
                            TormeLia.Helpers.MouseHook.SetTarget(simulatorhWnd);
                            TormeLia.Helpers.MouseHook.Start();
                            TormeLia.Helpers.MouseHook.OnMouseYokeAction += MouseHook_MouseAction;
                        }

                        if (profile.MouseYokeCursor == MOUSE_YOKE_CURSOR.DEFAULT && simulatorhWnd != IntPtr.Zero)
                        {
                            SetForegroundWindow(simulatorhWnd);
                        }
                    }
                    catch
                    { }
                    mouseYokeActive = mouseToggle;
                }
            }
            else if (eventName.Equals("AAO_MOUSE_CENTER"))
            {
                // Re-centres the cursor without changing any mode or hook, using the same
                // rectangle formula as the toggles.
                System.Drawing.Rectangle simRect = GetSimulatorWindow();

                lastMouseX = simRect.Location.X + (simRect.Width - simRect.Left) / 2;
                lastMouseY = simRect.Location.Y + (simRect.Height - simRect.Top) / 2;

                SetCursorPos(Convert.ToInt32(lastMouseX), Convert.ToInt32(lastMouseY));
            }

            else if (eventName.Equals("AAO_MINIMIZE_FIPS"))
            {
                // Minimise and maximise go to the desktop panel handler; the app-web variants
                // below reuse the same actions on desktopWebHandler.
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.MINIMIZE_FIPS));
            }
            else if (eventName.Equals("AAO_MAXIMIZE_FIPS"))
            {
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.MAXIMIZE_FIPS));
            }
            else if (eventName.Equals("AAO_MINIMIZE_APPWEBS"))
            {
                // App-web windows take the MINIMIZE_FIPS action meant for panels, through their
                // own handler.
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.MINIMIZE_FIPS));
            }
            else if (eventName.Equals("AAO_MAXIMIZE_APPWEBS"))
            {
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.MAXIMIZE_FIPS));
            }

            else if (eventName.Equals("AAO_PREVIOUS_WEB_LAYOUT"))
            {
                // Previous-layout requests mirror the next-layout ones for each of the three
                // handlers.
                if (webFipHandler != null) webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.PREVIOUS_LAYOUT));
            }
            else if (eventName.Equals("AAO_PREVIOUS_DESK_LAYOUT"))
            {
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.PREVIOUS_LAYOUT));
            }
            else if (eventName.Equals("AAO_PREVIOUS_DESKWEB_LAYOUT"))
            {
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.PREVIOUS_LAYOUT));
            }

            else if (eventName.Equals("AAO_RECORDING_ON"))
            {
                StartActionRecorder();
            }
            else if (eventName.Equals("AAO_RECORDING_OFF"))
            {
                StopActionRecorder();
            }
            else if (eventName.Equals("AAO_RECORDING_TOGGLE"))
            {
                // The toggle reads RecordingActive from the profile to choose between
                // StopActionRecorder and StartActionRecorder, which ON and OFF also call directly.
                if (profile.RecordingActive) StopActionRecorder();
                else StartActionRecorder();
            }
            else if (eventName.Equals("AAO_RELOAD_DESK_LAYOUT"))
            {
                // Reload requests are queued like the other panel actions and are ignored when the
                // handler is null.
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.RELOAD_LAYOUT));
            }
            else if (eventName.Equals("AAO_RELOAD_WEB_LAYOUT"))
            {
                if (webFipHandler != null) webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.RELOAD_LAYOUT));
            }
            else if (eventName.Equals("AAO_REFRESH_WEB_FIPS"))
            {
                // In this method REFRESH is sent only to the web panels; the other handlers get
                // RELOAD_LAYOUT.
                if (webFipHandler != null) webFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.REFRESH));
            }
            else if (eventName.Equals("AAO_RELOAD_DESKWEB_LAYOUT"))
            {
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.RELOAD_LAYOUT));
            }

            else if (eventName.StartsWith("AAO_TILLER_"))
            {
                // Tiller events are ignored unless a config is loaded and declares a tiller. The
                // resulting state is mirrored into SimVarCache as "(L:AaoTillerState)", 1 or 0,
                // and the entry is created on first use.
                if (currentConfig != null && currentConfig.HasTiller)
                {
                    // The suffix decides: TOGGLE flips, ON sets, and anything else, including
                    // "_OFF", clears. TOGGLE is tested first, so its ending never reaches the ON
                    // test.
                    if (eventName.EndsWith("TOGGLE"))
                    {
                        // Toggle Tiller
                        tillerActive = !tillerActive;
                    }
                    else if (eventName.EndsWith("ON"))
                    {
                        // Activate Tiller
                        tillerActive = true;
                    }
                    else
                    {
                        // Deactivate Tiller
                        tillerActive = false;
                    }

                    // Also change "AaoTillerState" LVar
                    if (SimVarCache.LocalVariables.ContainsKey("(L:AaoTillerState)") == false) SimVarCache.LocalVariables.Add("(L:AaoTillerState)", new LVarValue(tillerActive ? 1 : 0));
                    else SimVarCache.LocalVariables["(L:AaoTillerState)"].dVal = (tillerActive ? 1 : 0);
                }
            }
            else if (eventName.Equals("AAO_TOGGLE_FIPS"))
            {
                // Both panel kinds use the TOGGLE_FIPS action, each through its own handler.
                if (desktopFipHandler != null) desktopFipHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.TOGGLE_FIPS));
            }
            else if (eventName.Equals("AAO_TOGGLE_APPWEBS"))
            {
                if (desktopWebHandler != null) desktopWebHandler._windowStateRequest.Enqueue(new VirtualGauges.GaugeState(GAUGE_STATE_ACTION.TOGGLE_FIPS));
            }

            else if (eventName.Equals("AAO_VOICEREC_ON"))
            {
                // If no recogniser exists yet, one is started and this thread then polls every 100
                // ms, up to 50 times (about five seconds), for voiceRecog to be set. The calling
                // thread is blocked while it waits.
                if (voiceRecog == null)
                {
                    StartVoiceRecognition();
                    int i = 0;
                    while (voiceRecog == null && i < 50)
                    {
                        i++;
                        System.Threading.Thread.Sleep(100);
                    }
                }
                // If the wait runs out, the event is abandoned and no flag or icon changes.
                if (voiceRecog == null) return;
                // A positive timeout restarts voiceRecTimer with that many seconds, so 10 gives a
                // 10-second interval; zero or less leaves the timer as it was.
                if (profile.SpeechRecognizerMicTimeout > 0)
                {
                    voiceRecTimer.Stop();
                    voiceRecTimer.Interval = new TimeSpan(0, 0, profile.SpeechRecognizerMicTimeout);
                    voiceRecTimer.Start();
                }
                // The start is queued to the recogniser's control queue. This line runs only if
                // the recogniser exists after the wait above.
                voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.START);
                // Listening is marked on, any pending release is cancelled, and the icon shows the
                // listening state.
                voiceRecognitionOn = true;
                voiceRecognitionRelease = false;
                this.Icon = vrecIcon;
            }
            else if (eventName.Equals("AAO_VOICEREC_OFF"))
            {
                voiceRecTimer.Stop();
                // PttReleaseDelay is in milliseconds and is converted to seconds, so 500 sets the
                // release time half a second from now. Listening is not stopped here; only the
                // release time and flag are set.
                releaseVoiceRecognition = DateTime.Now.AddSeconds(profile.PttReleaseDelay / 1000.0);
                voiceRecognitionRelease = true;
                this.Icon = stdIcon;
            }
            else if (eventName.Equals("AAO_VOICEREC_TOGGLE"))
            {
                // This is the same start-and-wait as ON, but a timeout does not return early; the
                // checks below then see voiceRecog still null and start nothing.
                if (voiceRecog == null)
                {
                    StartVoiceRecognition();
                    int i = 0;
                    while (voiceRecog == null && i < 50)
                    {
                        i++;
                        System.Threading.Thread.Sleep(100);
                    }
                }
                // While listening is on, only a release is scheduled. voiceRecognitionOn stays
                // true, so the start block below is skipped on this call.
                if (voiceRecognitionOn == true)
                {
                    voiceRecTimer.Stop();
                    releaseVoiceRecognition = DateTime.Now.AddSeconds(profile.PttReleaseDelay / 1000.0);
                    voiceRecognitionRelease = true;
                    this.Icon = stdIcon;
                }
                // A start needs listening off, no release pending and a recogniser present, so a
                // toggle that arrives while a release is still pending does nothing.
                if (voiceRecognitionOn == false && voiceRecognitionRelease == false && voiceRecog != null)
                {
                    if (profile.SpeechRecognizerMicTimeout > 0)
                    {
                        voiceRecTimer.Stop();
                        voiceRecTimer.Interval = new TimeSpan(0, 0, profile.SpeechRecognizerMicTimeout);
                        voiceRecTimer.Start();
                    }
                    voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.START);
                    voiceRecognitionOn = true;
                    voiceRecognitionRelease = false;
                    this.Icon = vrecIcon;

                }
            }
            else if (eventName.Equals("AAO_VOICEREC_RESET"))
            {
                // Reset is queued to the recogniser only if it exists, but the script handler is
                // told to clear its voice listeners in every case.
                if (voiceRecog != null)
                {
                    voiceRecog._control.Enqueue(TormeLia.VoiceControl.VoiceRecCmd.RESET);
                }
                TormeLia.Scripting.ScriptHandler.Instance.ExecuteRemoteScriptCode("(CLEARVOICELISTENERS)");
            }
            else if (eventName.Equals("AAO_VOICEREC_ICON_ON"))
            {
                // The icon events change only the window icon and leave the voice flags as they
                // are.
                this.Icon = vrecIcon;
            }
            else if (eventName.Equals("AAO_VOICEREC_ICON_OFF"))
            {
                this.Icon = stdIcon;
            }

            // VRinsight Integration

            else if (eventName.Equals("AAO_VRI_TOGGLE_PAGE"))
            {
                LVarValue togglePage;
                // The page flag is raised to 1 in the local-variable cache, reusing an existing
                // entry or adding a new one; nothing in this method sets it back to 0.
                if (SimVarCache.LocalVariables.TryGetValue("(L:VriBridgePageToggle)", out togglePage))
                {
                    togglePage.dVal = 1;
                }
                else
                {
                    togglePage = new LVarValue(1);
                    SimVarCache.LocalVariables.Add("(L:VriBridgePageToggle)", togglePage);
                }
            }
            else if (eventName.Equals("AAO_VRI_TOGGLE_RADIO"))
            {
                LVarValue toggleRadio;
                // The radio flag follows the same pattern under its own key, so a repeat event
                // while the flag is already 1 leaves it at 1.
                if (SimVarCache.LocalVariables.TryGetValue("(L:VriBridgeRadioToggle)", out toggleRadio))
                {
                    toggleRadio.dVal = 1;
                }
                else
                {
                    toggleRadio = new LVarValue(1);
                    SimVarCache.LocalVariables.Add("(L:VriBridgeRadioToggle)", toggleRadio);
                }
            }

        }
    }
}
