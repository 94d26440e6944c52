/*
 * Drives a HID autopilot-style panel in both directions. ProcessInput turns each input report into
 * one integer mask, tracks the selector knob, fires press and release events for the buttons, and
 * turns encoder and trim pulses into repeated events. Those events go out as MIDI messages when
 * myConfig.ControllerMode is set, and otherwise as SaitekEvent entries on
 * PanelHandler._SaitekEventQueue. Two 200 ms timers count the encoder and trim pulses since their
 * last tick and set RotSpeed and TrimSpeed, which ProcessInput uses as repeat counts.
 * SetDisplayBuffer reads dataStore to fill ten digit cells and one LED byte in displayBuffer,
 * gated by the electrical and avionics master flags. Every edge check compares against lastInput,
 * so that field is only updated at the very end of ProcessInput.
 */
using HidLibrary;
using System;
using System.Globalization;
using System.Timers;
using System.Collections.Generic;
using System.Linq;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Handles one selector and one encoder: the dials and SelectorBits arrays and
    /// SingleClickEncoders are only used at index 0.
    /// </summary>
    class MultiPanel : SaitekPanel
    {
        #region Structures

        /// <summary>
        /// The value the encoder adjusts. SetSelector maps each single SEL_* bit to one of these,
        /// and SetDisplayBuffer picks its digits from it.
        /// </summary>
        enum DIAL_POSITIONS : int { ALT = 0, VS, IAS, HDG, CRS };

        /// <summary>
        /// Bit masks into the input integer: bits 0-3 are flaps and trim, 8-15 are buttons
        /// including AT_ARM, 16-20 are the five selector positions, 21-22 are the encoder
        /// directions and 23 is the AP button. In controller mode the same values also serve as
        /// MIDI numbers.
        /// </summary>
        enum MPButtons : int
        {
            SEL_ALT = 65536,
            SEL_VS = 131072,
            SEL_IAS = 262144,
            SEL_HDG = 524288,
            SEL_CRS = 1048576,
            BTN_AP = 8388608,
            BTN_HDG = 0x100,
            BTN_NAV = 0x200,
            BTN_IAS = 0x400,
            BTN_ALT = 0x800,
            BTN_VS = 0x1000,
            BTN_APR = 0x2000,
            BTN_REV = 0x4000,
            ROT_UP = 0x200000,
            ROT_DOWN = 0x400000,
            AT_ARM = 0x8000,
            FLAPS_UP = 0x0001,
            FLAPS_DOWN = 0x0002,
            TRIM_UP = 0x0008,
            TRIM_DOWN = 0x0004
        };

        /// <summary>
        /// Bits of displayBuffer[11]. SetDisplayBuffer ORs in one bit per active mode, and all
        /// eight fit in one byte.
        /// </summary>
        enum MPLights : int
        {
            AP_L = 0x01,
            HDG_L = 0x02,
            NAV_L = 0x04,
            IAS_L = 0x08,
            ALT_L = 0x10,
            VS_L = 0x20,
            APR_L = 0x40,
            REV_L = 0x80
        };
        #endregion

        #region Fields
        /// <summary>
        /// Raw selector bits from the latest selector change, added to the encoder's MIDI number in
        /// controller mode.
        /// </summary>
        int SelectorPosition;
        /// <summary>
        /// Mask of the previous report. It starts at 0, so any bit already set in the first report
        /// counts as a press.
        /// </summary>
        int lastInput = 0;
        /// <summary>
        /// ProcessInput adds one to RotSpeedCounter for each report with a rotary bit set.
        /// TimerRotSpeed_Elapsed compares it with LastRotSpeedCounter on each tick to set RotSpeed.
        /// </summary>
        int RotSpeedCounter, LastRotSpeedCounter;
        long LastRotUp;
        /// <summary>
        /// Set while an up pulse has been seen and not yet turned into events.
        /// </summary>
        bool TriggerRotUp;
        /// <summary>
        /// Half-step flag for single-click encoders: it is set on the first release, and the events
        /// are sent on a later report.
        /// </summary>
        bool WaitingRotUp;
        long LastRotDown;
        bool TriggerRotDown;
        bool WaitingRotDown;
        /// <summary>
        /// One entry per selector. ProcessInput loops over it in step with SelectorBits, so both
        /// arrays must keep the same length.
        /// </summary>
        DIAL_POSITIONS[] dials = new DIAL_POSITIONS[1];
        /// <summary>
        /// Mask of all selector bits for each dial, filled in the constructor.
        /// </summary>
        int[] SelectorBits = new int[1];
        /// <summary>
        /// Trim pulse counters, used the same way as the encoder counters but read by
        /// TimerTrimSpeed_Elapsed.
        /// </summary>
        int TrimSpeedCounter, LastTrimSpeedCounter;
        long LastTrimUp;
        bool TriggerTrimUp;
        long LastTrimDown;
        bool TriggerTrimDown;
        /// <summary>
        /// Repeat count for encoder events outside controller mode. It is 1, 5, 10 or 20 and is
        /// written only by TimerRotSpeed_Elapsed.
        /// </summary>
        uint RotSpeed = 1;
        /// <summary>
        /// Repeat count for trim events, 1, 5, 10 or 20. ProcessInput also drops it to 1 when the
        /// trim direction reverses.
        /// </summary>
        uint TrimSpeed = 1;
        /// <summary>
        /// Both timers are rebuilt and started in the constructor, restarted in Revive and stopped
        /// in ShutDown.
        /// </summary>
        System.Timers.Timer timerRotSpeed = new System.Timers.Timer();
        System.Timers.Timer timerTrimSpeed = new System.Timers.Timer();

        /// <summary>
        /// Default mapping from each panel event to a simulator event name and description,
        /// returned as a list by GetDefaultAssignments.
        /// </summary>
        SaitekEvent[] defaultEvents = new SaitekEvent[] {
            new SaitekEvent( SAITEK_EVENTS.MP_AP_TOGGLE,            new SaitekFlightSimEvent("MultiPanel","AP_MASTER","Toggles AP on/off",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_ALT_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_PANEL_ALTITUDE_HOLD","Toggles altitude hold mode on/off",0,1) ),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_HDG_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_PANEL_HEADING_HOLD","Toggles heading hold mode on/off",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_IAS_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_PANEL_SPEED_HOLD","Toggles airspeed hold mode",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_VS_TOGGLE,         new SaitekFlightSimEvent("MultiPanel","AP_PANEL_VS_HOLD","Toggle VS hold mode",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_WINGLEVEL_TOGGLE,  new SaitekFlightSimEvent("MultiPanel","AP_WING_LEVELER_OFF","Turns off wing leveler mode",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_APR_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_APR_HOLD","Toggles approach hold (localizer and glide-slope)",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_NAV_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_NAV1_HOLD","Toggles the nav hold mode",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AP_REV_TOGGLE,        new SaitekFlightSimEvent("MultiPanel","AP_BC_HOLD","Toggles the backcourse mode for the localizer hold",0,1)),

            new SaitekEvent( SAITEK_EVENTS.MP_AT_ON,                new SaitekFlightSimEvent("MultiPanel","","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AT_OFF,               new SaitekFlightSimEvent("MultiPanel","","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_AT_TOGGLE,            new SaitekFlightSimEvent("MultiPanel","AUTO_THROTTLE_ARM","Toggles autothrottle arming mode",0,1)),

            new SaitekEvent( SAITEK_EVENTS.MP_FLAPS_UP,             new SaitekFlightSimEvent("MultiPanel","FLAPS_DECR","Decrements flap handle position",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_FLAPS_DOWN,           new SaitekFlightSimEvent("MultiPanel","FLAPS_INCR","Increments flap handle position",0,1)),

            new SaitekEvent( SAITEK_EVENTS.MP_TRIM_UP,              new SaitekFlightSimEvent("MultiPanel","ELEV_TRIM_UP","Increment elevator trim up",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_TRIM_DOWN,            new SaitekFlightSimEvent("MultiPanel","ELEV_TRIM_DN","Increments elevator trim down",0,1)),

            new SaitekEvent( SAITEK_EVENTS.MP_ALTSEL_UP,            new SaitekFlightSimEvent("MultiPanel","AP_ALT_VAR_INC","Increments reference altitude",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_ALTSEL_DOWN,          new SaitekFlightSimEvent("MultiPanel","AP_ALT_VAR_DEC","Decrements reference altitude",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_VSSEL_UP,             new SaitekFlightSimEvent("MultiPanel","AP_VS_VAR_INC","Increments vertical speed reference ",0,1 )),
            new SaitekEvent( SAITEK_EVENTS.MP_VSSEL_DOWN,           new SaitekFlightSimEvent("MultiPanel","AP_VS_VAR_DEC","Decrements vertical speed reference",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_IASSEL_UP,            new SaitekFlightSimEvent("MultiPanel","AP_SPD_VAR_INC","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_IASSEL_DOWN,          new SaitekFlightSimEvent("MultiPanel","AP_SPD_VAR_DEC","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_HDGSEL_UP,            new SaitekFlightSimEvent("MultiPanel","HEADING_BUG_INC","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_HDGSEL_DOWN,          new SaitekFlightSimEvent("MultiPanel","HEADING_BUG_DEC","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_CRSSEL_UP,            new SaitekFlightSimEvent("MultiPanel","VOR1_OBI_INC","",0,1)),
            new SaitekEvent( SAITEK_EVENTS.MP_CRSSEL_DOWN,          new SaitekFlightSimEvent("MultiPanel","VOR1_OBI_DEC","",0,1))
        };

        /// <summary>
        /// Variables this panel offers, returned as a list by GetAvailableVariables.
        /// </summary>
        SaitekVariable[] availableVars = new SaitekVariable[] { 
            new SaitekVariable(SAITEK_VARIABLES.MP_ALT_SEL),
            new SaitekVariable(SAITEK_VARIABLES.MP_VS_SEL),
            new SaitekVariable(SAITEK_VARIABLES.MP_IAS_SEL),
            new SaitekVariable(SAITEK_VARIABLES.MP_HDG_SEL),
            new SaitekVariable(SAITEK_VARIABLES.MP_CRS_SEL),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_MASTER_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_HDG_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_NAV_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_IAS_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_ALT_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_VS_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_APR_STATE),
            new SaitekVariable(SAITEK_VARIABLES.MP_AP_REV_STATE)
        };
        #endregion

        /// <summary>
        /// Builds the selector mask, presets the display buffer when the panel has one, and starts
        /// both speed timers, so speed sampling begins right away.
        /// </summary>
        public MultiPanel(HidDevice device, bool hasDisplay, bool hasInput) : base(device, hasDisplay, hasInput)
        {
            // Combines all five selector bits, so Input & SelectorBits[0] isolates the knob. For
            // example, HDG selected gives 0x80000.
            SelectorBits[0] = (int)MPButtons.SEL_ALT | (int)MPButtons.SEL_VS | (int)MPButtons.SEL_IAS | (int)MPButtons.SEL_HDG | (int)MPButtons.SEL_CRS;
            // A panel without a display leaves this buffer null, so the presets are skipped.
            if (displayBuffer != null)
            {
                // Cells 1-5 hold the top row and cells 6-10 the bottom row, as WriteStringToBuffer
                // uses them. Code 10 is the same value that WriteStringToBuffer writes for
                // padding.
                for (int i = 1; i < 11; i++) { displayBuffer[i] = 10; }
                displayBuffer[0] = 0; //report id
                displayBuffer[11] = 0; //lights
                displayBuffer[12] = 0; //flashing
                // Makes the next ProcessInput call SetSelector even if the knob has not moved.
                firstInput = true;
                firstOutput = true;
            }

            // Samples encoder activity every 200 ms. The Elapsed handler runs on a timer thread
            // and shares RotSpeedCounter and RotSpeed with ProcessInput.
            timerRotSpeed = new System.Timers.Timer();
            timerRotSpeed.Interval = 200;
            timerRotSpeed.Elapsed += new ElapsedEventHandler(TimerRotSpeed_Elapsed);
            timerRotSpeed.Start();

            // Samples trim activity on the same 200 ms period.
            timerTrimSpeed = new System.Timers.Timer();
            timerTrimSpeed.Interval = 200;
            timerTrimSpeed.Elapsed += new ElapsedEventHandler(TimerTrimSpeed_Elapsed);
            timerTrimSpeed.Start();
        }

        /// <summary>
        /// Re-arms the first-input and first-output flags as the constructor does, and restarts the
        /// timers that ShutDown stops.
        /// </summary>
        protected override void Revive()
        {
            firstInput = true;
            firstOutput = true;
            timerRotSpeed.Start();
            timerTrimSpeed.Start();
        }

        /// <summary>
        /// Writes code 15 to all ten digit cells, clears every LED bit and sends the buffer to the
        /// device as a feature report. Unlike TurnOffDisplay it does not touch displayOn;
        /// SetDisplayBuffer sets that flag before calling here.
        /// </summary>
        protected override void ClearDisplay()
        {
            for (int i = 1; i < 11; i++) { displayBuffer[i] = 15; }
            displayBuffer[11] = 0; //lights
            device.WriteFeatureData(displayBuffer);
        }

        /// <summary>
        /// Fills displayBuffer from dataStore but sends nothing itself, except through ClearDisplay
        /// when power goes off.
        /// </summary>
        protected override void SetDisplayBuffer()
        {
            // Off to on: the display turns on when both masters are on, or always when the profile
            // ignores power.
            if (!displayOn)
            {
                if ((dataStore.electricalMaster && dataStore.avionicsMaster) || profile.SaitekIgnorePower)
                {
                    displayOn = true;
                }
            }
            else
            {
                // On to off: either master off turns the display off, unless the profile ignores
                // power. The buffer is then cleared and sent once, and the method returns before
                // any values are written.
                if ((!dataStore.electricalMaster || !dataStore.avionicsMaster))
                {
                    if (!profile.SaitekIgnorePower)
                    {
                        displayOn = false;
                        ClearDisplay();
                        return;
                    }
                }
            }

            // Still off, for example with power absent, so the buffer is left as it is.
            if (!displayOn) { return; }

            // Six spaces. When this is left unchanged, WriteStringToBuffer reads only the last
            // five characters, none of them digits, so every cell of that row gets code 10.
            string TopString = "      ";
            string BottomString = "      ";

            switch (dials[0])
            {
                // ALT and VS share a layout, with the selected altitude on top and the vertical
                // speed below. The other positions leave the bottom row unused.
                case DIAL_POSITIONS.ALT:
                case DIAL_POSITIONS.VS:

                    // F0 prints no decimals, and with the invariant culture no group separators,
                    // so each character maps to one cell.
                    TopString = dataStore.altsel.ToString("F0", CultureInfo.InvariantCulture);
                    BottomString = dataStore.vssel.ToString("F0", CultureInfo.InvariantCulture);
                    break;
                case DIAL_POSITIONS.IAS:
                    TopString = dataStore.iassel.ToString("F0", CultureInfo.InvariantCulture);
                    break;
                case DIAL_POSITIONS.HDG:
                    TopString = dataStore.hdgsel.ToString("F0", CultureInfo.InvariantCulture);
                    break;
                case DIAL_POSITIONS.CRS:
                    TopString = dataStore.crssel.ToString("F0", CultureInfo.InvariantCulture);
                    break;
            }
            // Top value goes to cells 1-5 and the bottom value to cells 6-10, each right-aligned.
            WriteStringToBuffer(TopString, 1);
            WriteStringToBuffer(BottomString, 6);

            // For example, the autopilot on with heading hold gives 0x01 | 0x02 = 0x03.
            int LEDs = 0;
            if (dataStore.autopilotOn) { LEDs |= (int)MPLights.AP_L; }
            if (dataStore.altHold) { LEDs |= (int)MPLights.ALT_L; }
            if (dataStore.vsHold) { LEDs |= (int)MPLights.VS_L; }
            if (dataStore.iasHold) { LEDs |= (int)MPLights.IAS_L; }
            if (dataStore.hdgHold) { LEDs |= (int)MPLights.HDG_L; }
            if (dataStore.navHold) { LEDs |= (int)MPLights.NAV_L; }
            if (dataStore.revHold) { LEDs |= (int)MPLights.REV_L; }
            if (dataStore.aprHold) { LEDs |= (int)MPLights.APR_L; }

            // The highest possible mask is 0xFF, so ToByte cannot overflow.
            displayBuffer[11] = (byte)Convert.ToByte(LEDs);
        }

        /// <summary>
        /// Called with each input report. The selector, the buttons, the trim and the encoder are
        /// all handled from the same mask, and then the mask is saved for the next call's edge
        /// checks.
        /// </summary>
        protected override void ProcessInput(Byte[] data)
        {
            // All the decisions below test bits of this one integer.
            int Input = GetIntFromInputBuffer(data);
            // Read once at the start, so both trim direction checks measure against the time of
            // this report.
            long ticks = DateTime.Now.Ticks;
            for (int i = 0; i < dials.Length; i++)
            {
                // Only the selector bits are compared, so other buttons do not resend the
                // selector. firstInput forces one SetSelector call on the first report.
                if (firstInput || ((lastInput & SelectorBits[i]) != (Input & SelectorBits[i])))
                {
                    //changed
                    SetSelector(i, Input & SelectorBits[i]);
                    // A selector change alters what SetDisplayBuffer shows, since it reads
                    // dials[0].
                    forceDisplayUpdate = true;
                }


            }

            // Each call compares one bit with lastInput and acts only on a change. Holding a
            // button therefore sends one press, and letting go sends one release.
            FireButtonEvents(Input, MPButtons.BTN_AP);
            FireButtonEvents(Input, MPButtons.BTN_HDG);
            FireButtonEvents(Input, MPButtons.BTN_NAV);
            FireButtonEvents(Input, MPButtons.BTN_REV);
            FireButtonEvents(Input, MPButtons.BTN_ALT);
            FireButtonEvents(Input, MPButtons.BTN_VS);
            FireButtonEvents(Input, MPButtons.BTN_APR);
            FireButtonEvents(Input, MPButtons.BTN_IAS);
            FireButtonEvents(Input, MPButtons.AT_ARM);
            FireButtonEvents(Input, MPButtons.FLAPS_UP);
            FireButtonEvents(Input, MPButtons.FLAPS_DOWN);

            #region Trim logic
            // Each report with the up bit set adds one to TrimSpeedCounter. Events wait until the
            // bit clears.
            if ((Input & (int)MPButtons.TRIM_UP) > 0)
            {
                TriggerTrimUp = true;
                LastTrimUp = DateTime.Now.Ticks;
                // 2,500,000 ticks of 100 ns is 0.25 s. A down pulse that recent means the
                // direction just reversed, so acceleration restarts at 1.
                if ((ticks - LastTrimDown) < 2500000)
                {
                    TrimSpeedCounter = 0;
                    TrimSpeed = 1;
                }
                TrimSpeedCounter += 1;
            }
            // On the first report without the bit, TrimSpeed events go out at once. For example,
            // TrimSpeed 5 queues five MP_TRIM_UP events, or five MIDI messages in controller mode.
            if ((TriggerTrimUp) && ((Input & (int)MPButtons.TRIM_UP) == 0))
            {
                //button released
                for (int i = 0; i < TrimSpeed; i++)
                {
                    if (myConfig.ControllerMode)
                    {
                        // Trim up sends value 63 with TURN_LEFT. Trim down mirrors this with 65
                        // and TURN_RIGHT.
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)MPButtons.TRIM_UP, 63, MidiEncoderType.TURN_LEFT)));
                    }
                    else { PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_TRIM_UP)); }
                }
                TriggerTrimUp = false;
            }

            if ((Input & (int)MPButtons.TRIM_DOWN) > 0)
            {
                TriggerTrimDown = true;
                LastTrimDown = DateTime.Now.Ticks;
                // Same reversal check as above: an up pulse within 0.25 s restarts the trim speed.
                if ((ticks - LastTrimUp) < 2500000)
                {
                    TrimSpeedCounter = 0;
                    TrimSpeed = 1;
                }
                TrimSpeedCounter += 1;
            }
            if ((TriggerTrimDown) && ((Input & (int)MPButtons.TRIM_DOWN) == 0))
            {
                //button released
                for (int i = 0; i < TrimSpeed; i++)
                {
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)MPButtons.TRIM_DOWN, 65, MidiEncoderType.TURN_RIGHT)));
                    }
                    else { PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_TRIM_DOWN)); }
                }
                TriggerTrimDown = false;
            }
            #endregion

            // Counts each report with the up bit set, for the speed timer, and arms the release
            // handling below.
            if ((Input & (int)MPButtons.ROT_UP) > 0)
            {
                LastRotUp = DateTime.Now.Ticks;
                RotSpeedCounter += 1;
                TriggerRotUp = true;
            }
            // On the first report after a pulse with SingleClickEncoders[0] false, the events go
            // out now. When it is true, this report only sets WaitingRotUp; TriggerRotUp stays
            // set, so the next report with the bit clear sends them.
            if ((TriggerRotUp) && ((Input & (int)MPButtons.ROT_UP) == 0))
            {
                //button released
                if (WaitingRotUp || (!SingleClickEncoders[0]))
                {
                    if (myConfig.ControllerMode)
                    {
                        // The MIDI number adds the selector bits, giving each dial position its
                        // own number. For example, with ALT selected, 0x200000 + 0x10000 =
                        // 0x210000.
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)MPButtons.ROT_UP+SelectorPosition, 65, MidiEncoderType.TURN_RIGHT)));
                    }
                    else
                    {
                        // Only this path repeats by RotSpeed. Controller mode sends a single
                        // message per release whatever the speed.
                        switch (dials[0])
                        {
                            case DIAL_POSITIONS.ALT:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    // Altitude events carry an extra argument of 100, which the
                                    // events for the other dials do not.
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_ALTSEL_UP,100));
                                }
                                break;
                            case DIAL_POSITIONS.VS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_VSSEL_UP));
                                }
                                break;
                            case DIAL_POSITIONS.IAS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_IASSEL_UP));
                                }
                                break;
                            case DIAL_POSITIONS.HDG:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_HDGSEL_UP));
                                }
                                break;
                            case DIAL_POSITIONS.CRS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_CRSSEL_UP));
                                }
                                break;
                        }
                    }
                    // Clearing both flags makes the next up pulse start a fresh cycle.
                    WaitingRotUp = false;
                    TriggerRotUp = false;
                }
                else
                {
                    WaitingRotUp = true;
                }
            }

            // Mirror of the up handling. Both directions add to the same RotSpeedCounter, so the
            // speed reflects total turning.
            if ((Input & (int)MPButtons.ROT_DOWN) > 0)
            {
                LastRotDown = DateTime.Now.Ticks;
                RotSpeedCounter += 1;
                TriggerRotDown = true;
            }
            if ((TriggerRotDown) && ((Input & (int)MPButtons.ROT_DOWN) == 0))
            {
                //button released
                if (WaitingRotDown || (!SingleClickEncoders[0]))
                {
                    if (myConfig.ControllerMode)
                    {
                        // Down sends value 63 with TURN_LEFT, on ROT_DOWN plus the selector bits.
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)MPButtons.ROT_DOWN + SelectorPosition, 63, MidiEncoderType.TURN_LEFT)));
                    }
                    else
                    {
                        switch (dials[0])
                        {
                            case DIAL_POSITIONS.ALT:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_ALTSEL_DOWN, 100));
                                }
                                break;
                            case DIAL_POSITIONS.VS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_VSSEL_DOWN));
                                }
                                break;
                            case DIAL_POSITIONS.IAS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_IASSEL_DOWN));
                                }
                                break;
                            case DIAL_POSITIONS.HDG:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_HDGSEL_DOWN));
                                }
                                break;
                            case DIAL_POSITIONS.CRS:
                                for (int i = 0; i < RotSpeed; i++)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_CRSSEL_DOWN));
                                }
                                break;
                        }
                    }
                    TriggerRotDown = false;
                    WaitingRotDown = false;
                }
                else
                {
                    WaitingRotDown = true;
                }
            }
            //assign last
            lastInput = Input;
        }

        /// <summary>
        /// Sends the press or release for one button bit when it differs from the previous report.
        /// It must run before lastInput is updated at the end of ProcessInput.
        /// </summary>
        private void FireButtonEvents(int Inputs, MPButtons Btn)
        {
            // Equal bits mean no edge, so nothing is sent.
            if ((lastInput & (int)Btn) != (Inputs & (int)Btn))
            {
                //changed
                if ((Inputs & (int)Btn) > 0)
                {
                    //button pressed
                    if (myConfig.ControllerMode)
                    {
                        // Controller mode uses the button's mask as its number, with 127 on press
                        // and 0 on release, for every button including AT_ARM.
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 127)));
                    }
                    else
                    {
                        switch (Btn)
                        {
                            case MPButtons.BTN_ALT:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_ALT_TOGGLE));
                                break;
                            case MPButtons.BTN_AP:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_TOGGLE));
                                break;
                            case MPButtons.BTN_HDG:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_HDG_TOGGLE));
                                break;
                            case MPButtons.BTN_NAV:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_NAV_TOGGLE));
                                break;
                            case MPButtons.BTN_APR:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_APR_TOGGLE));
                                break;
                            case MPButtons.BTN_IAS:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_IAS_TOGGLE));
                                break;
                            case MPButtons.BTN_VS:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_VS_TOGGLE));
                                break;
                            case MPButtons.BTN_REV:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AP_REV_TOGGLE));
                                break;
                            case MPButtons.AT_ARM:
                                // When MP_AT_ON is among overrideEvents it is sent on every press.
                                // Otherwise a toggle goes out only if dataStore.atArmed is false,
                                // so the switch position and the armed state end up matching.
                                if (overrideEvents.Contains(SAITEK_EVENTS.MP_AT_ON))
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AT_ON));
                                }
                                else
                                {
                                    if (!dataStore.atArmed)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AT_TOGGLE));
                                    }
                                }
                                break;
                            case MPButtons.FLAPS_UP:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_FLAPS_UP));
                                break;
                            case MPButtons.FLAPS_DOWN:
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_FLAPS_DOWN));
                                break;
                        }
                    }
                }
                else
                {
                    //button released
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 0)));
                    }
                    else
                    {
                        // Outside controller mode, only AT_ARM acts on release; the other buttons
                        // send nothing.
                        if (Btn == MPButtons.AT_ARM)
                        {
                            // Mirror of the press case: the MP_AT_OFF override goes out if
                            // present; otherwise the toggle is sent only when atArmed is still
                            // true.
                            if (overrideEvents.Contains(SAITEK_EVENTS.MP_AT_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AT_OFF));
                            }
                            else
                            {
                                if (dataStore.atArmed)
                                {
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.MP_AT_TOGGLE));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the selector bits, signals them over MIDI in controller mode, and sets the dial
        /// that the encoder and display follow.
        /// </summary>
        private void SetSelector(int i, int position)
        {
            // Stored even when the switch below matches no dial.
            SelectorPosition = position;
            if (myConfig.ControllerMode)
            {
                // Sends a 127-then-0 pair on the selector bits' own number, so each position acts
                // like a momentary press.
                MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, SelectorPosition, 127)));
                MainWindow.Instance.EnqueueMIDIEvent((new MidiEvent(device.Attributes.ProductId, myConfig.channel, SelectorPosition, 0)));
                
            }
            // The cast matches only when exactly one selector bit is set. Zero or several bits
            // leave dials[i] unchanged.
            switch ((MPButtons)position)
            {
                case MPButtons.SEL_ALT:
                    dials[i] = DIAL_POSITIONS.ALT;
                    break;
                case MPButtons.SEL_VS:
                    dials[i] = DIAL_POSITIONS.VS;
                    break;
                case MPButtons.SEL_IAS:
                    dials[i] = DIAL_POSITIONS.IAS;
                    break;
                case MPButtons.SEL_HDG:
                    dials[i] = DIAL_POSITIONS.HDG;
                    break;
                case MPButtons.SEL_CRS:
                    dials[i] = DIAL_POSITIONS.CRS;
                    break;
            }
        }

        /// <summary>
        /// Right-aligns s into five cells starting at startPoint. For example, "250" gives
        /// 10,10,2,5,0 and "-500" gives 10,14,5,0,0.
        /// </summary>
        private void WriteStringToBuffer(String s, int startPoint)
        {
            int SLen = s.Length;
            int MaxChars = 5;
            for (int i = 0; i < MaxChars; i++)
            {
                // Cells to the left of the string get code 10, which right-aligns it.
                if (MaxChars - i > SLen)
                {
                    displayBuffer[i + startPoint] = 10;
                }
                else
                {
                    // Index i - 5 + SLen maps the last five characters onto the cells. A longer
                    // string loses its leftmost characters, so "123456" shows 2,3,4,5,6.
                    int d = (int)s[i - MaxChars + SLen];
                    displayBuffer[i + startPoint] = 10;
                    // ASCII digits '0'-'9' become 0-9 and '-' becomes 14. Any other character
                    // keeps code 10.
                    if (d > 47 && d < 58)
                    {
                        displayBuffer[i + startPoint] = (byte)Convert.ToByte(d - 48);
                    }
                    if (d == 45)
                    {
                        displayBuffer[i + startPoint] = 14;
                    }
                }
            }
        }

        #region Interface methods

        /// <summary>
        /// ToList returns a new list, so callers adding or removing entries do not change
        /// defaultEvents.
        /// </summary>
        public override List<SaitekEvent> GetDefaultAssignments()
        {
            return defaultEvents.ToList();
        }

        /// <summary>
        /// Like ClearDisplay, but it also clears displayOn. SetDisplayBuffer will then turn the
        /// display back on only when the power check passes.
        /// </summary>
        protected override void TurnOffDisplay()
        {
            for (int i = 1; i < 11; i++) { displayBuffer[i] = 15; }
            displayBuffer[11] = 0; //lights
            displayOn = false;
            device.WriteFeatureData(displayBuffer);
        }

        #endregion

        #region TimerRotSpeed_Elapsed Event

        /// <summary>
        /// Runs every 200 ms and turns the number of encoder pulses since the last tick into
        /// RotSpeed.
        /// </summary>
        private void TimerRotSpeed_Elapsed(object sender, ElapsedEventArgs e)
        {
            // No new pulses since the last tick: the counter restarts at 0 and the speed at 1.
            // LastRotSpeedCounter keeps its value until the next active tick.
            if (RotSpeedCounter == LastRotSpeedCounter)
            {
                //no activity
                RotSpeedCounter = 0;
                RotSpeed = 1;
                return;
            }
            else
            {
                RotSpeed = 1;
                // More than 4 new pulses in one tick gives 5, more than 8 gives 10 and more than
                // 12 gives 20. For example, 10 pulses gives RotSpeed 10.
                if (RotSpeedCounter - LastRotSpeedCounter > 4) { RotSpeed = 5; }
                if (RotSpeedCounter - LastRotSpeedCounter > 8) { RotSpeed = 10; }
                if (RotSpeedCounter - LastRotSpeedCounter > 12) { RotSpeed = 20; }
            }
            // Saved so the next tick measures only the pulses that arrive after this one.
            LastRotSpeedCounter = RotSpeedCounter;
        }
        #endregion

        #region TimerTrimSpeed_Elapsed Event
        /// <summary>
        /// Same sampling scheme as the encoder timer, with lower thresholds because the trim is a
        /// press-and-hold input.
        /// </summary>
        private void TimerTrimSpeed_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (TrimSpeedCounter == LastTrimSpeedCounter)
            {
                //no activity
                TrimSpeedCounter = 0;
                TrimSpeed = 1;
                return;
            }
            else
            {
                TrimSpeed = 1;
                // More than 2 new trim reports gives 5, more than 4 gives 10 and more than 6 gives
                // 20. For example, 5 reports gives TrimSpeed 10.
                if (TrimSpeedCounter - LastTrimSpeedCounter > 2) { TrimSpeed = 5; }
                if (TrimSpeedCounter - LastTrimSpeedCounter > 4) { TrimSpeed = 10; }
                if (TrimSpeedCounter - LastTrimSpeedCounter > 6) { TrimSpeed = 20; }
            }
            LastTrimSpeedCounter = TrimSpeedCounter;
        }
        #endregion

        #region ShutDown

        /// <summary>
        /// Stops both timers, so the speeds stop updating until Revive starts them again.
        /// </summary>
        protected override void ShutDown()
        {
            timerRotSpeed.Stop();
            timerTrimSpeed.Stop();
        }
        #endregion

        /// <summary>
        /// ToList returns a new list, so callers cannot change availableVars through it.
        /// </summary>
        public override List<SaitekVariable> GetAvailableVariables()
        {
            return availableVars.ToList();
        }
    }
}
