/*
 * Reads input reports from a radio panel HID device and drives its two-row numeric display. Each
 * report is decoded into two selector positions, two push buttons and four rotary encoders, and
 * these become queued simulator events or, in controller mode, MIDI events. The selector on each
 * side decides what that side's knob pair, button and display row act on. SetDisplayBuffer formats
 * data-store values into displayBuffer through WriteStringToBuffer. Two 200 ms timers turn the
 * encoder activity in each window into a speed multiplier and expire the COM fine-tune display
 * shift, so they share counters and flags with the input path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using HidLibrary;
using static TormeLia.SaitekPanels.PanelHandler;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Fields such as displayBuffer, dataStore, profile, myConfig, device, _SaitekEventQueue,
    /// SingleClickEncoders and the firstInput, firstOutput, displayOn and forceDisplayUpdate flags
    /// are not declared in this class, but this class reads and writes them.
    /// </summary>
    public class RadioPanel :SaitekPanel
    {
        /// <summary>
        /// Bit image of the previous input report. The selector and button checks detect changes by
        /// comparing against it, so ProcessInput updates it only after every check has run.
        /// </summary>
        private int lastInput;
        /// <summary>
        /// Set when the COM1 inner knob turns. While it is set and COM1 uses 8.33 spacing,
        /// SetDisplayBuffer shows the shifted digit view. TimerRotSpeedOne clears it once 0.75 s
        /// pass after LastCom1FracTurn.
        /// </summary>
        private bool com1FracTurn;
        private long LastCom1FracTurn;
        /// <summary>
        /// Same role as com1FracTurn, for COM2, with LastCom2FracTurn as its timestamp.
        /// </summary>
        private bool com2FracTurn;
        private long LastCom2FracTurn;
        /// <summary>
        /// Set on a left-button press and cleared on release. Together with LastButton1Press it
        /// gives the hold time that separates a short press from a long one.
        /// </summary>
        private bool button1Press;
        private long LastButton1Press;
        /// <summary>
        /// Right-button counterpart of button1Press and LastButton1Press.
        /// </summary>
        private bool button2Press;
        private long LastButton2Press;
        /// <summary>
        /// Recorded on each press handled outside controller mode.
        /// </summary>
        private long LastButtonDownTick;
        private RPButtons LastButtonDown;

        /// <summary>
        /// Transponder digit edited by the inner knob: 0 is the ones digit and 3 the thousands
        /// digit. The outer knob handlers wrap it, so it stays within 0..3.
        /// </summary>
        private int transponderDigit;
        /// <summary>
        /// Starts as XPDR because that is the enum's first member. A button press on the XPDR
        /// position toggles it between XPDR and QNH.
        /// </summary>
        private XPDR_EDIT_MODE xpdrEditMode;
        /// <summary>
        /// Starts as MB, the enum's first member. In QNH edit mode the outer knob toggles it.
        /// </summary>
        private QNH_DISP_MODE qnhMode;
        /// <summary>
        /// Default mapping from each panel action to a simulator event name. The input handlers
        /// enqueue the SAITEK_EVENTS keys, and GetDefaultAssignments exposes this table.
        /// </summary>
        private SaitekEvent[] defaultEvents = new SaitekEvent[] {
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM1, new SaitekFlightSimEvent("RadioPanel", "COM_STBY_RADIO_SWAP", "Swaps COM 1 frequency with standby", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM2, new SaitekFlightSimEvent("RadioPanel", "COM2_RADIO_SWAP", "Swaps COM 2 frequency with standby", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV1, new SaitekFlightSimEvent("RadioPanel", "NAV1_RADIO_SWAP", "Swaps NAV 1 frequency with standby", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV2, new SaitekFlightSimEvent("RadioPanel", "NAV2_RADIO_SWAP", "Swaps NAV 2 frequency with standby", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_ADF, new SaitekFlightSimEvent("RadioPanel", "", "Swaps ADF active and standby", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_FLIP_DME, new SaitekFlightSimEvent("RadioPanel", "TOGGLE_DME", "Toggles between NAV 1 and NAV 2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM1_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "COM_RADIO_FRACT_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM1_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "COM_RADIO_FRACT_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM2_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "COM2_RADIO_FRACT_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM2_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "COM2_RADIO_FRACT_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM1_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "COM_RADIO_WHOLE_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM1_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "COM_RADIO_WHOLE_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM2_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "COM2_RADIO_WHOLE_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_COM2_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "COM2_RADIO_WHOLE_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM1_8333, new SaitekFlightSimEvent("RadioPanel", "COM_1_SPACING_MODE_SWITCH", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM2_8333, new SaitekFlightSimEvent("RadioPanel", "COM_2_SPACING_MODE_SWITCH", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV1_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "NAV1_RADIO_FRACT_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV1_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "NAV1_RADIO_FRACT_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV2_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "NAV2_RADIO_FRACT_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV2_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "NAV2_RADIO_FRACT_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV1_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "NAV1_RADIO_WHOLE_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV1_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "NAV1_RADIO_WHOLE_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV2_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "NAV2_RADIO_WHOLE_INC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_NAV2_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "NAV2_RADIO_WHOLE_DEC", "", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF1_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "ADF_FRACT_INC_CARRY", "Increments ADF1 by 0.1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF1_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "ADF_FRACT_DEC_CARRY", "Decrements ADF1 by 0.1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF1_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "ADF1_WHOLE_INC", "Increments ADF1 by 1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF1_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "ADF1_WHOLE_DEC", "Decrements ADF1 by 1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF2_KHZ_UP, new SaitekFlightSimEvent("RadioPanel", "ADF2_FRACT_INC_CARRY", "Increments ADF2 by 0.1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF2_KHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "ADF2_FRACT_DEC_CARRY", "Decrements ADF2 by 1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF2_MHZ_UP, new SaitekFlightSimEvent("RadioPanel", "ADF2_WHOLE_INC", "Increments ADF2 by 1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_ADF2_MHZ_DOWN, new SaitekFlightSimEvent("RadioPanel", "ADF2_WHOLE_DEC", "Decrements ADF2 by 1 KHz", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1_UP, new SaitekFlightSimEvent("RadioPanel", "XPNDR_1_INC", "Increments fourth digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_10_UP, new SaitekFlightSimEvent("RadioPanel", "XPNDR_10_INC", "Increments thrid digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_100_UP, new SaitekFlightSimEvent("RadioPanel", "XPNDR_100_INC", "Increments second digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1000_UP, new SaitekFlightSimEvent("RadioPanel", "XPNDR_1000_INC", "Increments first digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1_DOWN, new SaitekFlightSimEvent("RadioPanel", "XPNDR_1_DEC", "Decrements fourth digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_10_DOWN, new SaitekFlightSimEvent("RadioPanel", "XPNDR_10_DEC", "Decrements thrid digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_100_DOWN, new SaitekFlightSimEvent("RadioPanel", "XPNDR_100_DEC", "Decrements second digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1000_DOWN, new SaitekFlightSimEvent("RadioPanel", "XPNDR_1000_DEC", "Decrements first digit of transponder", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_KOHL_UP, new SaitekFlightSimEvent("RadioPanel", "KOHLSMAN_INC", "Increments altimeter setting", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.RP_KOHL_DOWN, new SaitekFlightSimEvent("RadioPanel", "KOHLSMAN_DEC", "Decrements altimeter setting", 0, 1))
        };

        /// <summary>
        /// The 17 data-store values this panel can show, returned by GetAvailableVariables.
        /// </summary>
        private SaitekVariable[] availableVars = new SaitekVariable[]
        {
            new SaitekVariable(SAITEK_VARIABLES.RP_COM1_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_COM1_STANDBY),
            new SaitekVariable(SAITEK_VARIABLES.RP_COM2_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_COM2_STANDBY),
            new SaitekVariable(SAITEK_VARIABLES.RP_NAV1_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_NAV1_STANDBY),
            new SaitekVariable(SAITEK_VARIABLES.RP_NAV2_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_NAV2_STANDBY),
            new SaitekVariable(SAITEK_VARIABLES.RP_ADF1_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_ADF2_ACTIVE),
            new SaitekVariable(SAITEK_VARIABLES.RP_DME_1_DIST),
            new SaitekVariable(SAITEK_VARIABLES.RP_DME_1_SPEED),
            new SaitekVariable(SAITEK_VARIABLES.RP_DME_2_DIST),
            new SaitekVariable(SAITEK_VARIABLES.RP_DME_2_SPEED),
            new SaitekVariable(SAITEK_VARIABLES.RP_XPDR_CODE),
            new SaitekVariable(SAITEK_VARIABLES.RP_BARO_INHG),
            new SaitekVariable(SAITEK_VARIABLES.RP_BARO_MB)
        };

        /// <summary>
        /// What each side currently controls: index 0 is the left selector and 1 the right. Both
        /// start as COM1, the enum's default, until SetSelector reads the selectors.
        /// </summary>
        private DIAL_POSITIONS[] dials = new DIAL_POSITIONS[2];

        /// <summary>
        /// Bit masks that isolate each selector's position bits in an input report. The constructor
        /// builds them.
        /// </summary>
        private int[] SelectorBits = new int[2];

        /// <summary>
        /// Masked selector bits last applied per side. SetSelector compares against them to ignore
        /// repeats, and controller-mode MIDI note numbers include them.
        /// </summary>
        private int[] SelectorPosition = new int[2];

        /// <summary>
        /// Step multiplier per side, either 1, 5, 10 or 20, set by SetRotSpeedCounter. Only indices
        /// 0 and 1 are read, chosen by side rather than by rotary.
        /// </summary>
        private int[] RotSpeed = new int[4];
        /// <summary>
        /// Count of input reports per side in which any of that side's rotary bits was set. It
        /// grows between timer ticks.
        /// </summary>
        private int[] RotSpeedCounter = new int[4];
        /// <summary>
        /// Value of RotSpeedCounter at the previous timer tick, so the difference is the activity
        /// in one 200 ms window.
        /// </summary>
        private int[] LastRotSpeedCounter = new int[4];

        /// <summary>
        /// Per-rotary state, indexed 0 to 3 as inner-left, outer-left, inner-right and outer-right.
        /// LastRotUp holds the tick of the last report with the up bit set.
        /// </summary>
        private long[] LastRotUp = new long[4];
        /// <summary>
        /// Armed when a report shows the up bit, so the action fires on the later report where the
        /// bit is clear.
        /// </summary>
        private bool[] TriggerRotUp = new bool[4];
        /// <summary>
        /// For single-click encoders, marks that one release has already been swallowed, so the
        /// next release acts.
        /// </summary>
        private bool[] WaitingRotUp = new bool[4];

        /// <summary>
        /// Down-direction counterparts of LastRotUp, TriggerRotUp and WaitingRotUp, used the same
        /// way by CheckRotaryDown.
        /// </summary>
        private long[] LastRotDown = new long[4];
        private bool[] TriggerRotDown = new bool[4];
        private bool[] WaitingRotDown = new bool[4];

        /// <summary>
        /// ADF receiver (1 or 2) that the knobs tune on the ADF position. A long press of the left
        /// button toggles it.
        /// </summary>
        private int selectedADF = 1;

        /// <summary>
        /// Its Elapsed handler recomputes the left side's speed every 200 ms.
        /// </summary>
        private System.Timers.Timer timerRotSpeedZero = new System.Timers.Timer();
        /// <summary>
        /// Its Elapsed handler recomputes the right side's speed and expires the COM fine-tune
        /// flags.
        /// </summary>
        private System.Timers.Timer timerRotSpeedOne = new System.Timers.Timer();
        /// <summary>
        /// When true, each MB-mode QNH knob step sends three Kohlsman events instead of one.
        /// </summary>
        public bool defaultKohlsman = true;

        /// <summary>
        /// Builds the selector masks, blanks the display buffer, flags the first report and output
        /// for full processing, and starts both speed timers.
        /// </summary>
        public RadioPanel(HidDevice device, bool hasDisplay, bool hasInput) : base(device, hasDisplay, hasInput)
        {
            // The enum values are distinct single bits, so adding them equals OR-ing them: the
            // left mask is 0x7F0000, and the right mask adds to 0x803F00 because SEL_2_COM1 sits
            // at bit 23.
            SelectorBits[0] = (int)RPButtons.SEL_1_COM1
                            + (int)RPButtons.SEL_1_COM2
                            + (int)RPButtons.SEL_1_NAV1
                            + (int)RPButtons.SEL_1_NAV2
                            + (int)RPButtons.SEL_1_ADF
                            + (int)RPButtons.SEL_1_DME
                            + (int)RPButtons.SEL_1_XPDR;

            SelectorBits[1] = (int)RPButtons.SEL_2_COM1
                            + (int)RPButtons.SEL_2_COM2
                            + (int)RPButtons.SEL_2_NAV1
                            + (int)RPButtons.SEL_2_NAV2
                            + (int)RPButtons.SEL_2_ADF
                            + (int)RPButtons.SEL_2_DME
                            + (int)RPButtons.SEL_2_XPDR;


            // Fills every byte with 0xFF, the value WriteStringToBuffer uses to clear a cell.
            if (displayBuffer != null)
            {
                for (int i = 0; i < displayBuffer.Length; i++)
                {
                    displayBuffer[i] = (byte)0xFF;
                }
            } 
            
            // Bytes 0, 21 and 22 lie outside the four five-cell fields (1–5, 6–10, 11–15, 16–20)
            // that SetDisplayBuffer writes. They are kept at zero here, just as ClearDisplay does.
            if (displayBuffer != null)
            {
                displayBuffer[0] = (byte)0x00;
                displayBuffer[21] = (byte)0x00;
                displayBuffer[22] = (byte)0x00;
            }

            // Makes the first report apply both selectors even though lastInput starts at zero.
            firstInput = true;
            firstOutput = true;

            // Both timers tick every 200 ms. SetRotSpeedCounter's thresholds count reports per
            // tick, so changing the interval changes how fast a knob must turn to speed up.
            timerRotSpeedZero = new System.Timers.Timer();
            timerRotSpeedZero.Interval = 200;
            timerRotSpeedZero.Elapsed += TimerRotSpeedZero_Elapsed;
            timerRotSpeedZero.Start();

            timerRotSpeedOne = new System.Timers.Timer();
            timerRotSpeedOne.Interval = 200;
            timerRotSpeedOne.Elapsed += TimerRotSpeedOne_Elapsed;
            timerRotSpeedOne.Start();
        }

        /// <summary>
        /// Restarts after a stop: the first-report and first-output flags force a full selector
        /// read and refresh, and the timers stopped by ShutDown run again.
        /// </summary>
        protected override void Revive()
        {
            firstInput = true;
            firstOutput = true;

            timerRotSpeedZero.Start();
            timerRotSpeedOne.Start();
        }

        /// <summary>
        /// Fills displayBuffer from the data store for both sides, or blanks the display when power
        /// is off. Each side writes its top field at position 1 or 11 and its bottom field at 6 or
        /// 16.
        /// </summary>
        protected override void SetDisplayBuffer()
        {

            // The display turns on when both electrical and avionics masters are on, or when the
            // profile ignores power. It turns off and clears as soon as either master drops,
            // unless power is ignored.
            if (!displayOn)
            {
                if (dataStore.electricalMaster && dataStore.avionicsMaster || profile.SaitekIgnorePower)
                {
                    displayOn = true;
                }
            }
            else
            {
                if (!dataStore.electricalMaster || !dataStore.avionicsMaster)
                {
                    if (!profile.SaitekIgnorePower)
                    {
                        displayOn = false;
                        ClearDisplay();
                        return;
                    }
                }
            }

            // Still off after the checks above, so the buffer is left as it is.
            if (!displayOn) return;

            // Side 0 uses cells 1 and 6, side 1 uses cells 11 and 16. Each field takes five cells
            // from its start point.
            for (int i = 0; i < dials.Length; i++)
            {
                int stpos = 1;
                int enpos = 6;
                if (i == 1)
                {
                    stpos = 11;
                    enpos = 16;
                }

                // Five spaces blank both fields if the dial value matches no case.
                string display = "     ";
                string stdby = "     ";

                switch (dials[i])
                {
                    case DIAL_POSITIONS.COM1:
                        // A stored value of 11_825_000 becomes "118.2500". Normally the last two
                        // characters are dropped, giving "118.25", which fills the five cells.
                        display = (dataStore.com1ActiveFrequency / 100_000.0).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                        // With 8.33 spacing, and either a fixed shift or a recent inner-knob turn,
                        // the leading digit is dropped instead: "118.2500" becomes "18.250",
                        // showing the third decimal.
                        if (dataStore.com1Spacing8333)
                            if (profile.SaitekRadioFixedShift || com1FracTurn) 
                                display = display.Substring(1, display.Length - 2);
                            else
                                display = display.Substring(0, display.Length - 2);
                        else
                            display = display.Substring(0, display.Length - 2);

                        // The standby frequency follows the same shift rule, so both rows always
                        // show the same view.
                        stdby = (dataStore.com1StandbyFrequency / 100_000.0).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                        if (dataStore.com1Spacing8333)
                            if (profile.SaitekRadioFixedShift || com1FracTurn) 
                                stdby = stdby.Substring(1, stdby.Length - 2);
                            else
                                stdby = stdby.Substring(0, stdby.Length - 2);
                        else
                            stdby = stdby.Substring(0, stdby.Length - 2);
                        break;
                    case DIAL_POSITIONS.COM2:
                        // Same as COM1, driven by com2Spacing8333 and com2FracTurn.
                        display = (dataStore.com2ActiveFrequency / 100_000.0).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                        if (dataStore.com2Spacing8333)
                            if (profile.SaitekRadioFixedShift || com2FracTurn) 
                                display = display.Substring(1, display.Length - 2);
                            else
                                display = display.Substring(0, display.Length - 2);
                        else
                            display = display.Substring(0, display.Length - 2);

                        stdby = (dataStore.com2StandbyFrequency / 100_000.0).ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
                        if (dataStore.com2Spacing8333)
                            if (profile.SaitekRadioFixedShift || com2FracTurn) 
                                stdby = stdby.Substring(1, stdby.Length - 2);
                            else
                                stdby = stdby.Substring(0, stdby.Length - 2);
                        else
                            stdby = stdby.Substring(0, stdby.Length - 2);
                        break;
                    case DIAL_POSITIONS.NAV1:
                        // F3, then the last character dropped: 10_850_000 becomes "108.500", then
                        // "108.50", five digits.
                        display = (dataStore.nav1ActiveFrequency / 100_000.0).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        display = display.Substring(0, display.Length - 1);
                        stdby = (dataStore.nav1StandbyFrequency / 100_000.0).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        stdby = stdby.Substring(0, stdby.Length - 1);
                        break;
                    case DIAL_POSITIONS.NAV2:
                        // Same formatting as NAV1.
                        display = (dataStore.nav2ActiveFrequency / 100_000.0).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        display = display.Substring(0, display.Length - 1);
                        stdby = (dataStore.nav2StandbyFrequency / 100_000.0).ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                        stdby = stdby.Substring(0, stdby.Length - 1);
                        break;
                    case DIAL_POSITIONS.ADF:
                        // The top row shows ADF1 and the bottom row ADF2, whichever one
                        // selectedADF targets. For example, 35_000 gives "350.0". This format uses
                        // the current culture, and WriteStringToBuffer treats both '.' and ',' as
                        // the decimal mark.
                        display = (dataStore.adf1ActiveFrequency / 100.0).ToString("####.0");
                        stdby = (dataStore.adf2ActiveFrequency / 100.0).ToString("####.0");
                        break;
                    case DIAL_POSITIONS.DME:
                        // Placeholder used when the selected DME reports neither distance nor
                        // speed above zero.
                        display = " . . .";
                        stdby = " . . .";
                        // 1 selects DME 1; any other value shows DME 2.
                        if (dataStore.selectedDme == 1)
                        {
                            if (dataStore.dme1Dist > 0.0 || dataStore.dme1Speed > 0.0)
                            {
                                // Distance uses at least two integer digits and one decimal, for
                                // example 7.25 gives "07.3". Speed uses a three-digit whole
                                // number. A negative value shows "0.0".
                                display = dataStore.dme1Dist >= 0.0 ? (dataStore.dme1Dist).ToString("00.0", System.Globalization.CultureInfo.InvariantCulture) : "0.0";
                                stdby = dataStore.dme1Speed >= 0.0 ? (dataStore.dme1Speed).ToString("000", System.Globalization.CultureInfo.InvariantCulture) : "0.0";
                            }
                        }
                        else
                        {
                            if (dataStore.dme2Dist > 0.0 || dataStore.dme2Speed > 0.0)
                            {
                                display = dataStore.dme2Dist >= 0.0 ? (dataStore.dme2Dist).ToString("00.0", System.Globalization.CultureInfo.InvariantCulture) : "0.0";
                                stdby = dataStore.dme2Speed >= 0.0 ? (dataStore.dme2Speed).ToString("000", System.Globalization.CultureInfo.InvariantCulture) : "0.0";
                            }
                        }
                        break;
                    case DIAL_POSITIONS.XPDR:
                        // Top row is the transponder code and bottom row the altimeter setting. A
                        // decimal point marks which field, and which digit, the inner knob is
                        // editing.
                        double xpdr = dataStore.transponder;
                        if(xpdrEditMode == XPDR_EDIT_MODE.XPDR)
                        {
                            // Moves the edited digit to the ones place. For example, 1234 with
                            // transponderDigit 2 becomes 12.34.
                            xpdr = xpdr / ((Math.Pow(10, transponderDigit)));
                            string frac = "";
                            // Each format keeps four significant digits and puts the decimal point
                            // right after the edited digit, so the dot lands on that digit on the
                            // panel.
                            switch (transponderDigit)
                            {
                                case 0:
                                    frac = "0000";
                                    break;
                                case 1:
                                    frac = "000.#";
                                    break;
                                case 2:
                                    frac = "00.##";
                                    break;
                                default:
                                    frac = "0.###";
                                    break;
                            }
                            display = (xpdr).ToString(frac, System.Globalization.CultureInfo.InvariantCulture);
                            // Digit 0 has no fraction, so a trailing dot is appended to mark the
                            // last digit.
                            if (transponderDigit == 0)
                            {
                                display += ".";
                            }
                            else
                            {
                                // Formats with '#' drop trailing zeros. For example, 1200 at digit
                                // 2 formats as "12", becomes "12." and is then padded to "12.00",
                                // restoring four digits.
                                if (!display.Contains("."))
                                {
                                    display += ".";
                                }
                                while (display.Length < 5)
                                {
                                    display += "0";
                                }
                            }
                            
                            
                            // The trailing space fills the fifth cell, so the four digits sit in
                            // the first four cells.
                            display += " ";

                            // With no dot on this row, the display signals that the knob edits the
                            // transponder and not the altimeter. inHg is multiplied by 100, so
                            // 29.92 shows as 2992.
                            if(qnhMode == QNH_DISP_MODE.MB)
                            {
                                stdby = dataStore.kohlsmannMb.ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                stdby = (dataStore.kohlsmannHg*100).ToString("F0", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            
                        }
                        else
                        {
                            // QNH edit mode: the code is shown without a dot, and the altimeter
                            // row gets a trailing dot instead, marking it as the edited field.
                            display = xpdr.ToString("0000", System.Globalization.CultureInfo.InvariantCulture);
                            while (display.Length < 4)
                            {
                                display += "0";
                            }
                            display += " ";

                            if (qnhMode == QNH_DISP_MODE.MB)
                            {
                                stdby = dataStore.kohlsmannMb.ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + ".";
                            }
                            else
                            {
                                stdby = (dataStore.kohlsmannHg * 100).ToString("F0", System.Globalization.CultureInfo.InvariantCulture) + ".";
                            }
                        }
                        
                        break;
                }

                // Top field, then bottom field, both written backwards from their fifth cell.
                WriteStringToBuffer(display, stpos);
                WriteStringToBuffer(stdby, enpos);
            }

        }

        /// <summary>
        /// Decodes one input report: selectors first, so dials is current before the buttons and
        /// knobs are acted on, then both buttons, then all four encoders in both directions.
        /// </summary>
        protected override void ProcessInput(byte[] data)
        {

            // Packs the report bytes into one int whose bits match the RPButtons values.
            int Inputs = GetIntFromInputBuffer(data);
            // A single timestamp for this report, stored by the rotary checks.
            long CurrentTime = DateTime.Now.Ticks;

            //Check selector
            for (int j = 0; j < 2; j++)
            {
                // A selector is re-applied only when its masked bits changed since the last
                // report, or on the first report.
                if (firstInput || (lastInput & SelectorBits[j]) != (Inputs & SelectorBits[j]))
                {
                    SetSelector(j, Inputs & SelectorBits[j]);
                    // Asks for a redraw, because the display contents depend on dials.
                    forceDisplayUpdate = true;
                }
            }

            //check buttons
            FireButtonEvents(Inputs, RPButtons.BTN_SWITCH_1);
            // FireButtonEvents acts only on edges, comparing against lastInput.
            FireButtonEvents(Inputs, RPButtons.BTN_SWITCH_2);

            // j runs over inner-left, outer-left, inner-right and outer-right, matching the
            // indices of the per-rotary arrays.
            for (int j = 0; j < 4; j++)
            {
                CheckRotaryUp(j, Inputs, CurrentTime);
                CheckRotaryDown(j, Inputs, CurrentTime);
            }

            // Must come last: every edge check above compares against the previous report.
            lastInput = Inputs;
        }

        /// <summary>
        /// Stores a side's masked selector bits and maps them to a dial position. i is the side,
        /// and position is the report masked with that side's SelectorBits.
        /// </summary>
        private void SetSelector(int i, int position)
        {
            // Repeated positions are ignored, so the controller-mode MIDI pair is sent once per
            // change.
            if (SelectorPosition[i] == position)
                return;

            SelectorPosition[i] = position;

            // In controller mode a selector change is sent as a note-on (127) followed at once by
            // a note-off (0), keyed by the raw masked bits. The dial mapping below still runs.
            if (myConfig.ControllerMode)
            {
                MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, SelectorPosition[i], 127));
                MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, SelectorPosition[i], 0));
            }

            // Both selectors' cases set dials[i], because the mask for side i can only produce
            // that side's bits.
            switch ((RPButtons)position)
            {
                //Set Selector 1 (left)
                case RPButtons.SEL_1_COM1:
                    dials[i] = DIAL_POSITIONS.COM1;
                    break;
                case RPButtons.SEL_1_COM2:
                    dials[i] = DIAL_POSITIONS.COM2;
                    break;
                case RPButtons.SEL_1_NAV1:
                    dials[i] = DIAL_POSITIONS.NAV1;
                    break;
                case RPButtons.SEL_1_NAV2:
                    dials[i] = DIAL_POSITIONS.NAV2;
                    break;
                case RPButtons.SEL_1_ADF:
                    dials[i] = DIAL_POSITIONS.ADF;
                    break;
                case RPButtons.SEL_1_DME:
                    dials[i] = DIAL_POSITIONS.DME;
                    break;
                case RPButtons.SEL_1_XPDR:
                    dials[i] = DIAL_POSITIONS.XPDR;
                    break;

                //Set Selector 2 (right)
                case RPButtons.SEL_2_COM1:
                    dials[i] = DIAL_POSITIONS.COM1;
                    break;
                case RPButtons.SEL_2_COM2:
                    dials[i] = DIAL_POSITIONS.COM2;
                    break;
                case RPButtons.SEL_2_NAV1:
                    dials[i] = DIAL_POSITIONS.NAV1;
                    break;
                case RPButtons.SEL_2_NAV2:
                    dials[i] = DIAL_POSITIONS.NAV2;
                    break;
                case RPButtons.SEL_2_ADF:
                    dials[i] = DIAL_POSITIONS.ADF;
                    break;
                case RPButtons.SEL_2_DME:
                    dials[i] = DIAL_POSITIONS.DME;
                    break;
                case RPButtons.SEL_2_XPDR:
                    dials[i] = DIAL_POSITIONS.XPDR;
                    break;

                // A value with no bit or several bits set leaves dials unchanged, although
                // SelectorPosition already holds it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Handles one encoder's up direction. It counts activity while the bit is set and acts
        /// once when the bit clears. Single-click encoders act on every second release.
        /// </summary>
        private void CheckRotaryUp(int Rotary, int NewInputs, long CurrentTime)
        {
            // Maps rotary index to its up bit. Indices 0 and 1 belong to the left side, 2 and 3 to
            // the right.
            RPButtons CurrentRot = RPButtons.ROT_INN_1_UP;
            switch (Rotary)
            {
                case 0:
                    CurrentRot = RPButtons.ROT_INN_1_UP;
                    break;
                case 1:
                    CurrentRot = RPButtons.ROT_OUT_1_UP;
                    break;
                case 2:
                    CurrentRot = RPButtons.ROT_INN_2_UP;
                    break;
                case 3:
                    CurrentRot = RPButtons.ROT_OUT_2_UP;
                    break;
            }

            // Every report with the bit set counts toward the side's speed, not only the first
            // one, and arms the trigger.
            if ((NewInputs & (int)CurrentRot) > 0)
            {
                LastRotUp[Rotary] = CurrentTime;
                RotSpeedCounter[Rotary >= 2 ? 1 : 0]++;

                TriggerRotUp[Rotary] = true;
            }
            // Falling edge: the detent is handled once, on the first report after the bit clears.
            if (TriggerRotUp[Rotary] && ((NewInputs & (int)CurrentRot) == 0))
            {

                TriggerRotUp[Rotary] = false;

                int SelectorIndex = Rotary >= 2 ? 1 : 0;

                // With single-click encoders off, every release acts. With them on, the first
                // release only sets WaitingRotUp and the second acts, so two releases give one
                // step.
                if (WaitingRotUp[Rotary] || !SingleClickEncoders[SelectorIndex])
                {
                    // Controller mode sends a turn-right MIDI event keyed by rotary bit plus
                    // selector bits, so each knob and selector combination is its own control.
                    // Value 65 goes with TURN_RIGHT.
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)CurrentRot + SelectorPosition[SelectorIndex], 65, MidiEncoderType.TURN_RIGHT));
                        WaitingRotUp[Rotary] = false;
                        return;
                    }
                    else
                    {
                        switch (dials[SelectorIndex])
                        {
                            case DIAL_POSITIONS.COM1:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_UP:
                                    case RPButtons.ROT_INN_2_UP:
                                        //increment 25kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM1_KHZ_UP, RotSpeed[SelectorIndex]));
                                        // Starts the fine-tune display shift for COM1.
                                        // TimerRotSpeedOne ends it after 0.75 s without an
                                        // inner-knob turn.
                                        com1FracTurn = true;
                                        LastCom1FracTurn = DateTime.Now.Ticks;
                                        break;
                                    case RPButtons.ROT_OUT_1_UP:
                                    case RPButtons.ROT_OUT_2_UP:
                                        //increment 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM1_MHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.COM2:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_UP:
                                    case RPButtons.ROT_INN_2_UP:
                                        //increment 25kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM2_KHZ_UP, RotSpeed[SelectorIndex]));
                                        // COM2 counterpart of the COM1 fine-tune flag.
                                        com2FracTurn = true;
                                        LastCom2FracTurn = DateTime.Now.Ticks;
                                        break;
                                    case RPButtons.ROT_OUT_1_UP:
                                    case RPButtons.ROT_OUT_2_UP:
                                        //increment 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM2_MHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.NAV1:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_UP:
                                    case RPButtons.ROT_INN_2_UP:
                                        //increment 50kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV1_KHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                    case RPButtons.ROT_OUT_1_UP:
                                    case RPButtons.ROT_OUT_2_UP:
                                        //increment 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV1_MHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.NAV2:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_UP:
                                    case RPButtons.ROT_INN_2_UP:
                                        //increment 50kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV2_KHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                    case RPButtons.ROT_OUT_1_UP:
                                    case RPButtons.ROT_OUT_2_UP:
                                        //increment 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV2_MHZ_UP, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.ADF:
                                // ADF events carry no speed value, so the speed multiplier is
                                // applied by enqueuing the step RotSpeed times. At speed 5, one
                                // detent sends five events.
                                for (uint j = 0; j < RotSpeed[SelectorIndex]; j++)
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_UP:
                                        case RPButtons.ROT_INN_2_UP:
                                            // Only the receiver chosen by selectedADF is stepped.
                                            if(selectedADF==1)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF1_KHZ_UP));
                                            if (selectedADF == 2)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF2_KHZ_UP));
                                            break;
                                        case RPButtons.ROT_OUT_1_UP:
                                        case RPButtons.ROT_OUT_2_UP:
                                            if (selectedADF == 1)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF1_MHZ_UP));
                                            if (selectedADF == 2)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF2_MHZ_UP));
                                            break;
                                    }
                                }
                                break;
                            case DIAL_POSITIONS.XPDR:
                                // Transponder and QNH steps ignore RotSpeed: one event per detent.
                                if(xpdrEditMode== XPDR_EDIT_MODE.XPDR)
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_UP:
                                        case RPButtons.ROT_INN_2_UP:
                                            // The inner knob steps the digit marked on the
                                            // display: 0 for ones up to 3 for thousands.
                                            switch(transponderDigit)
                                            {
                                                case 0:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1_UP));
                                                    break;
                                                case 1:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_10_UP));
                                                    break;
                                                case 2:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_100_UP));
                                                    break;
                                                case 3:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1000_UP));
                                                    break;
                                            }
                                            break;
                                        case RPButtons.ROT_OUT_1_UP:
                                        case RPButtons.ROT_OUT_2_UP:
                                            //Toggle the 10s, 100s, 1000s digit
                                            transponderDigit--;
                                            // The outer knob up moves the edit cursor one digit to
                                            // the left, from ones toward thousands, wrapping from
                                            // ones back to thousands.
                                            if (transponderDigit < 0)
                                            {
                                                transponderDigit = 3;
                                            }
                                            break;
                                    }
                                } else
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_UP:
                                        case RPButtons.ROT_INN_2_UP:
                                            // In MB mode, with defaultKohlsman set, one detent
                                            // enqueues three KOHLSMAN_INC events. In HG mode it
                                            // enqueues one.
                                            if(qnhMode == QNH_DISP_MODE.MB)
                                            {
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_UP));
                                                if (defaultKohlsman)
                                                {
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_UP));
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_UP));
                                                }
                                                    
                                            }
                                            else
                                            {
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_UP));
                                            }
                                            break;
                                        case RPButtons.ROT_OUT_1_UP:
                                        case RPButtons.ROT_OUT_2_UP:
                                            //Toggle the hg to mb mode
                                            if (qnhMode == QNH_DISP_MODE.MB)
                                            {
                                                qnhMode = QNH_DISP_MODE.HG;
                                            }
                                            else
                                            {
                                                qnhMode = QNH_DISP_MODE.MB;
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                    }

                    // Resets the single-click pairing after an action, so the next release is
                    // swallowed again.
                    WaitingRotUp[Rotary] = false;
                }
                else
                {
                    // First release of a pair: nothing is sent, only the flag is armed.
                    WaitingRotUp[Rotary] = true;
                }
            }
        }

        /// <summary>
        /// Mirror of CheckRotaryUp for the down bits, with the opposite events, MIDI value 63 with
        /// TURN_LEFT, and the transponder cursor moving the other way.
        /// </summary>
        private void CheckRotaryDown(int Rotary, int NewInputs, long CurrentTime)
        {
            RPButtons CurrentRot = RPButtons.ROT_INN_1_DOWN;
            switch (Rotary)
            {
                case 0:
                    CurrentRot = RPButtons.ROT_INN_1_DOWN;
                    break;
                case 1:
                    CurrentRot = RPButtons.ROT_OUT_1_DOWN;
                    break;
                case 2:
                    CurrentRot = RPButtons.ROT_INN_2_DOWN;
                    break;
                case 3:
                    CurrentRot = RPButtons.ROT_OUT_2_DOWN;
                    break;
            }

            if ((NewInputs & (int)CurrentRot) > 0)
            {
                LastRotDown[Rotary] = CurrentTime;
                // Shares the side's counter with the up direction, so speed reflects turning in
                // either direction.
                RotSpeedCounter[Rotary >= 2 ? 1 : 0]++;
                TriggerRotDown[Rotary] = true;
            }
            if (TriggerRotDown[Rotary] && ((NewInputs & (int)CurrentRot) == 0))
            {

                TriggerRotDown[Rotary] = false;

                int SelectorIndex = Rotary >= 2 ? 1 : 0;

                // Same single-click pairing as CheckRotaryUp, tracked separately for the down
                // direction.
                if (WaitingRotDown[Rotary] || !SingleClickEncoders[SelectorIndex])
                {
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)CurrentRot + SelectorPosition[SelectorIndex], 63, MidiEncoderType.TURN_LEFT));
                        WaitingRotDown[Rotary] = false;
                        return;
                    }
                    else
                    {
                        //Decrement
                        switch (dials[SelectorIndex])
                        {
                            case DIAL_POSITIONS.COM1:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_DOWN:
                                    case RPButtons.ROT_INN_2_DOWN:
                                        //decrement 25kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM1_KHZ_DOWN, RotSpeed[SelectorIndex]));
                                        // Starts or extends the COM1 fine-tune display shift, as
                                        // the up direction does.
                                        com1FracTurn = true;
                                        LastCom1FracTurn = DateTime.Now.Ticks;
                                        break;
                                    case RPButtons.ROT_OUT_1_DOWN:
                                    case RPButtons.ROT_OUT_2_DOWN:
                                        //decrement 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM1_MHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.COM2:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_DOWN:
                                    case RPButtons.ROT_INN_2_DOWN:
                                        //decrement 25kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM2_KHZ_DOWN, RotSpeed[SelectorIndex]));
                                        com2FracTurn = true;
                                        LastCom2FracTurn = DateTime.Now.Ticks;
                                        break;
                                    case RPButtons.ROT_OUT_1_DOWN:
                                    case RPButtons.ROT_OUT_2_DOWN:
                                        //decrement 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_COM2_MHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.NAV1:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_DOWN:
                                    case RPButtons.ROT_INN_2_DOWN:
                                        //decrement 50kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV1_KHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                    case RPButtons.ROT_OUT_1_DOWN:
                                    case RPButtons.ROT_OUT_2_DOWN:
                                        //decrement 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV1_MHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.NAV2:
                                switch (CurrentRot)
                                {
                                    case RPButtons.ROT_INN_1_DOWN:
                                    case RPButtons.ROT_INN_2_DOWN:
                                        //decrement 50kHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV2_KHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                    case RPButtons.ROT_OUT_1_DOWN:
                                    case RPButtons.ROT_OUT_2_DOWN:
                                        //decrement 1MHz by the current RotSpeed
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_NAV2_MHZ_DOWN, RotSpeed[SelectorIndex]));
                                        break;
                                }
                                break;
                            case DIAL_POSITIONS.ADF:
                                // Repeats the single-step ADF event RotSpeed times, as in
                                // CheckRotaryUp.
                                for (int j = 0; j < RotSpeed[SelectorIndex]; j++)
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_DOWN:
                                        case RPButtons.ROT_INN_2_DOWN:
                                            if (selectedADF == 1)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF1_KHZ_DOWN));
                                            if (selectedADF == 2)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF2_KHZ_DOWN));
                                            break;
                                        case RPButtons.ROT_OUT_1_DOWN:
                                        case RPButtons.ROT_OUT_2_DOWN:
                                            if (selectedADF == 1)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF1_MHZ_DOWN));
                                            if (selectedADF == 2)
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_ADF2_MHZ_DOWN));
                                            break;
                                    }
                                }
                                break;
                            case DIAL_POSITIONS.XPDR:
                                if (xpdrEditMode == XPDR_EDIT_MODE.XPDR)
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_DOWN:
                                        case RPButtons.ROT_INN_2_DOWN:
                                            // Steps the digit marked by transponderDigit down by
                                            // one.
                                            switch(transponderDigit)
                                            {
                                                case 0:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1_DOWN));
                                                    break;
                                                case 1:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_10_DOWN));
                                                    break;
                                                case 2:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_100_DOWN));
                                                    break;
                                                case 3:
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_XPDR_1000_DOWN));
                                                    break;
                                            }
                                            break;
                                        case RPButtons.ROT_OUT_1_DOWN:
                                        case RPButtons.ROT_OUT_2_DOWN:
                                            //Toggle the 10s, 100, 1000s dial
                                            transponderDigit++;
                                            // The outer knob down moves the edit cursor toward the
                                            // ones digit, wrapping from thousands to ones. It
                                            // mirrors the up handler's direction.
                                            if (transponderDigit > 3)
                                            {
                                                transponderDigit = 0;
                                            }
                                            break;
                                    }
                                } else
                                {
                                    switch (CurrentRot)
                                    {
                                        case RPButtons.ROT_INN_1_DOWN:
                                        case RPButtons.ROT_INN_2_DOWN:
                                            // Triple step in MB mode when defaultKohlsman is set,
                                            // matching the increment path.
                                            if (qnhMode == QNH_DISP_MODE.MB)
                                            {
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_DOWN));
                                                if (defaultKohlsman)
                                                {
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_DOWN));
                                                    _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_DOWN));
                                                }

                                            }
                                            else
                                            {
                                                _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_KOHL_DOWN));
                                            }
                                            break;
                                        case RPButtons.ROT_OUT_1_DOWN:
                                        case RPButtons.ROT_OUT_2_DOWN:
                                            //Toggle the hg to mb mode
                                            if (qnhMode == QNH_DISP_MODE.MB)
                                            {
                                                qnhMode = QNH_DISP_MODE.HG;
                                            }
                                            else
                                            {
                                                qnhMode = QNH_DISP_MODE.MB;
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                    }

                    WaitingRotDown[Rotary] = false;
                }
                else
                {
                    WaitingRotDown[Rotary] = true;
                }
            }
        }

        /// <summary>
        /// Handles press and release edges of one push button. Only the left button (BTN_SWITCH_1)
        /// uses dials[0] and the right one uses dials[1]. A hold over 0.75 s has extra effects on
        /// release.
        /// </summary>
        private void FireButtonEvents(int Inputs, RPButtons Btn)
        {
            // Nothing happens unless this button's bit differs from the previous report.
            if ((lastInput & (int)Btn) != (Inputs & (int)Btn))
            {
                if ((Inputs & (int)Btn) > 0)
                {
                    // Controller mode sends a note-on and returns, so the press time and flags
                    // below are not recorded.
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 127));
                        return;
                    }
                    else
                        switch (Btn)
                        {
                            case RPButtons.BTN_SWITCH_1:
                                // Press time for the hold measurement on release. DateTime ticks
                                // are 100 ns, so the 7_500_000 threshold below is 0.75 s.
                                LastButton1Press = DateTime.Now.Ticks;
                                button1Press = true;
                                switch (dials[0])
                                {
                                    case DIAL_POSITIONS.COM1:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM1));
                                        break;
                                    case DIAL_POSITIONS.COM2:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM2));
                                        break;
                                    case DIAL_POSITIONS.NAV1:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV1));
                                        break;
                                    case DIAL_POSITIONS.NAV2:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV2));
                                        break;
                                    case DIAL_POSITIONS.ADF:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_ADF));
                                        break;
                                    case DIAL_POSITIONS.DME:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_DME));
                                        break;
                                    case DIAL_POSITIONS.XPDR:
                                        // On XPDR the button flips between editing the code and
                                        // editing QNH. SetDisplayBuffer moves the dot to show
                                        // which one.
                                        if (xpdrEditMode == XPDR_EDIT_MODE.XPDR)
                                        {
                                            xpdrEditMode = XPDR_EDIT_MODE.QNH;
                                        }
                                        else
                                        {
                                            xpdrEditMode = XPDR_EDIT_MODE.XPDR;
                                        }
                                        break;
                                }
                                break;

                            case RPButtons.BTN_SWITCH_2:
                                LastButton2Press = DateTime.Now.Ticks;
                                button2Press = true;
                                switch (dials[1])
                                {
                                    case DIAL_POSITIONS.COM1:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM1));
                                        break;
                                    case DIAL_POSITIONS.COM2:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM2));
                                        break;
                                    case DIAL_POSITIONS.NAV1:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV1));
                                        break;
                                    case DIAL_POSITIONS.NAV2:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_NAV2));
                                        break;
                                    case DIAL_POSITIONS.ADF:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_ADF));
                                        break;
                                    case DIAL_POSITIONS.DME:
                                        _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_DME));
                                        break;
                                    case DIAL_POSITIONS.XPDR:
                                        if (xpdrEditMode == XPDR_EDIT_MODE.XPDR)
                                        {
                                            xpdrEditMode = XPDR_EDIT_MODE.QNH;
                                        }
                                        else
                                        {
                                            xpdrEditMode = XPDR_EDIT_MODE.XPDR;
                                        }
                                        break;
                                }
                                break;
                        }
                    // Recorded for every non-controller press, whichever dial is selected.
                    LastButtonDownTick = DateTime.Now.Ticks;
                    LastButtonDown = Btn;
                }
                else
                {

                    // Controller mode sends only a note-off for the release.
                    if (myConfig.ControllerMode)
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 0));
                    else
                        switch (Btn)
                        {
                            case RPButtons.BTN_SWITCH_1:
                                // Hold time of this press in ticks. For example, a 1 s hold gives
                                // 10_000_000, which is more than 7_500_000, so it counts as long.
                                long TickDiff1 = (DateTime.Now.Ticks - LastButton1Press);
                                switch (dials[0])
                                {
                                    case DIAL_POSITIONS.COM1:

                                        // A long press on COM toggles 8.33 spacing and enqueues a
                                        // second swap. The press already enqueued one, so the two
                                        // swaps cancel and only the spacing change remains.
                                        if (button1Press && TickDiff1 > 7_500_000)
                                        {
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM1_8333));
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM1));
                                        }

                                        break;
                                    case DIAL_POSITIONS.COM2:

                                        if (button1Press && TickDiff1 > 7_500_000)
                                        {
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM2_8333));
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM2));
                                        }

                                        break;
                                    case DIAL_POSITIONS.NAV1:
                                        break;
                                    case DIAL_POSITIONS.NAV2:
                                        break;
                                    case DIAL_POSITIONS.ADF:
                                        // A long press on the ADF position switches which receiver
                                        // the knobs tune. Only the left button's release handler
                                        // does this.
                                        if (button1Press && TickDiff1 > 7_500_000)
                                        {
                                            if(selectedADF == 1)
                                            {
                                                selectedADF = 2;
                                            }
                                            else
                                            {
                                                selectedADF = 1;
                                            }
                                        }
                                        break;
                                    case DIAL_POSITIONS.DME:
                                        break;
                                    case DIAL_POSITIONS.XPDR:
                                        break;
                                }
                                // Cleared on every release, so a long-press action cannot repeat
                                // without a new press.
                                button1Press = false;
                                break;
                            case RPButtons.BTN_SWITCH_2:
                                long TickDiff2 = (DateTime.Now.Ticks - LastButton2Press);
                                switch (dials[1])
                                {
                                    case DIAL_POSITIONS.COM1:

                                        // Same long-press COM behaviour as the left button,
                                        // measured from LastButton2Press.
                                        if (button2Press && TickDiff2 > 7_500_000)
                                        {
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM1_8333));
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM1));
                                        }

                                        break;
                                    case DIAL_POSITIONS.COM2:

                                        if (button2Press && TickDiff2 > 7_500_000)
                                        {
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_TOGGLE_COM2_8333));
                                            _SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.RP_FLIP_COM2));
                                        }

                                        break;
                                    case DIAL_POSITIONS.NAV1:
                                        break;
                                    case DIAL_POSITIONS.NAV2:
                                        break;
                                    case DIAL_POSITIONS.ADF:
                                        break;
                                    case DIAL_POSITIONS.DME:
                                        break;
                                    case DIAL_POSITIONS.XPDR:
                                        break;
                                }
                                // Cleared on every release, like button1Press.
                                button2Press = false;
                                break;
                        }
                }
            }
        }

        /// <summary>
        /// Blanks the display and sends the buffer to the device at once. Byte 0 keeps its value
        /// during the fill and is then zeroed with bytes 21 and 22, matching the constructor's
        /// layout.
        /// </summary>
        protected override void ClearDisplay()
        {
            for (int i = 1; i < displayBuffer.Length; i++)
            {
                displayBuffer[i] = (byte)0xFF;
            }

            if (displayBuffer != null)
            {
                displayBuffer[0] = (byte)0x00;
                displayBuffer[21] = (byte)0x00;
                displayBuffer[22] = (byte)0x00;
            }

            // Sent straight to the device as a feature report, not through the regular output
            // path.
            device.WriteFeatureData(displayBuffer);
        }

        /// <summary>
        /// Writes a string right-aligned into the five cells from startPoint to startPoint+4. A '.'
        /// or ',' takes no cell: it is merged into the digit to its left.
        /// </summary>
        private void WriteStringToBuffer(string s, int startPoint)
        {
            // Starts at the fifth cell and moves left one cell per non-separator character.
            // Characters that would land left of startPoint are skipped.
            int bytePos = startPoint + 4;
            bool dot = false;

            //clear the bytes
            for (int i = 0; i < 4; i++)
                displayBuffer[startPoint + i] = 0b11111111;


            //string is written backwards
            for (int i = s.Length - 1; i >= 0; i--)
            {
                char c = s[i];
                // Reading backwards, a separator is seen before the digit it belongs to, so it
                // only sets a flag for the next character written.
                if (c == '.' || c == ',')
                {
                    dot = true;
                    continue;
                }

                // Digits are stored as their value 0–9. For example, "118.25" from position 1 puts
                // 5 in cell 5, 2 in cell 4, 8 in cell 3 (marked), then 1 and 1 in cells 2 and 1.
                if (c >= '0' && c <= '9')
                {
                    if (bytePos >= startPoint)
                        displayBuffer[bytePos] = Convert.ToByte(c - '0');
                    // The digit left of a separator gets 0b11010000 added, so the separator shows
                    // without a cell of its own.
                    if (dot)
                        displayBuffer[bytePos] = Convert.ToByte(displayBuffer[bytePos] + 0b11010000);
                }
                else if (bytePos >= startPoint)
                {
                    // Any other character, such as a space, writes a blank cell, or 0b11011111
                    // when a separator followed it, as with the " . . ." DME placeholder.
                    if (dot)
                        displayBuffer[bytePos] = 0b11011111;
                    else
                        displayBuffer[bytePos] = 0b11111111;
                }
                // The flag applies only to the single character just written.
                bytePos--;
                if (dot)
                    dot = false;
            }
        }

        /// <summary>
        /// Converts a decimal number to packed BCD by reading its decimal digits as hexadecimal
        /// digits. For example, 1234 gives 0x1234, which is 4660.
        /// </summary>
        private int Dec2Bcd(int DecNum)
        {
            return HornerScheme(DecNum, 10, 16);
        }

        /// <summary>
        /// Recursively splits Num into base-Divider digits and rebuilds them in base Factor. For
        /// 1234, 10, 16: H(1)=1, H(12)=1*16+2=18, H(123)=18*16+3=291, H(1234)=291*16+4=4660.
        /// </summary>
        private int HornerScheme(int Num, int Divider, int Factor)
        {
            int Remainder = 0;
            int Quotient = 0;
            int Result = 0;

            Remainder = Num % Divider;
            Quotient = Num / Divider;

            // Recursion stops when both quotient and remainder are zero, which happens only for
            // Num 0. That call returns 0, so the most significant digit is multiplied by zero.
            if ((Quotient != 0) || (Remainder != 0))
            {
                Result = Result + (HornerScheme(Quotient, Divider, Factor) * Factor) + Remainder;
            }
            return Result;
        }

        /// <summary>
        /// ToList returns a new list each call, so callers can change the list without touching the
        /// array. The event objects themselves are shared.
        /// </summary>
        public override List<SaitekEvent> GetDefaultAssignments()
        {
            return defaultEvents.ToList();
        }

        /// <summary>
        /// Blanks cells 1 onward, including bytes 21 and 22, marks the display off and sends the
        /// buffer at once. SetDisplayBuffer turns it back on when power allows.
        /// </summary>
        protected override void TurnOffDisplay()
        {
            for (int i = 1; i < displayBuffer.Length; i++)
            {
                displayBuffer[i] = 0xFF;
            }

            displayOn = false;

            device.WriteFeatureData(displayBuffer);
        }

        /// <summary>
        /// Runs every 200 ms. Besides the right side's speed, it clears each COM fine-tune flag
        /// once 0.75 s have passed since that side's last inner-knob turn.
        /// </summary>
        private void TimerRotSpeedOne_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (com1FracTurn)
            {
                // 7_500_000 ticks of 100 ns is 0.75 s. On the next SetDisplayBuffer the 8.33
                // display returns to its unshifted view, unless the profile fixes the shift.
                if ((DateTime.Now.Ticks - LastCom1FracTurn) > 7_500_000)
                {
                    com1FracTurn = false;
                }
            }
            if (com2FracTurn)
            {
                if ((DateTime.Now.Ticks - LastCom2FracTurn) > 7_500_000)
                {
                    com2FracTurn = false;
                }
            }
            // Index 1 is the right side, fed by rotaries 2 and 3.
            SetRotSpeedCounter(1);
        }

        /// <summary>
        /// Index 0 is the left side, fed by rotaries 0 and 1.
        /// </summary>
        private void TimerRotSpeedZero_Elapsed(object sender, ElapsedEventArgs e)
        {
            SetRotSpeedCounter(0);
        }

        /// <summary>
        /// Turns the number of reports with a rotary bit set during the last 200 ms into a
        /// multiplier. The tests run in order and later ones overwrite earlier ones, so the highest
        /// matching threshold wins.
        /// </summary>
        private void SetRotSpeedCounter(int index)
        {
            // With no activity the counter is reset to 0, which keeps it from growing without
            // bound. The difference below is then zero or negative, which gives speed 1.
            if (RotSpeedCounter[index] == LastRotSpeedCounter[index])
            {
                RotSpeedCounter[index] = 0;
                RotSpeed[index] = 1;
            }
            // Differences: 0–5 give 1, 6–10 give 5, 11–15 give 10, over 15 gives 20. For example,
            // the counter going from 3 to 12 gives 9, so RotSpeed is 5.
            if ((RotSpeedCounter[index] - LastRotSpeedCounter[index]) <= 5)
            {
                RotSpeed[index] = 1;
            }
            if ((RotSpeedCounter[index] - LastRotSpeedCounter[index]) > 5)
            {
                RotSpeed[index] = 5;
            }
            if ((RotSpeedCounter[index] - LastRotSpeedCounter[index]) > 10)
            {
                RotSpeed[index] = 10;
            }
            if ((RotSpeedCounter[index] - LastRotSpeedCounter[index]) > 15)
            {
                RotSpeed[index] = 20;
            }

            // The snapshot is taken after any reset, so the next window measures from the current
            // count.
            LastRotSpeedCounter[index] = RotSpeedCounter[index];
        }

        /// <summary>
        /// Stops only the timers. Revive starts them again.
        /// </summary>
        protected override void ShutDown()
        {
            timerRotSpeedZero.Stop();
            timerRotSpeedOne.Stop();
        }

        /// <summary>
        /// A new list each call over the shared variable objects, as with GetDefaultAssignments.
        /// </summary>
        public override List<SaitekVariable> GetAvailableVariables()
        {
            return availableVars.ToList();
        }

        /// <summary>
        /// Values of dials: what a side's knobs, button and display rows act on. COM1 is first, so
        /// it is the default.
        /// </summary>
        enum DIAL_POSITIONS
        {
            COM1,
            COM2,
            NAV1,
            NAV2,
            ADF,
            DME,
            XPDR
        }

        /// <summary>
        /// Unit the altimeter setting is shown and stepped in. MB is first, so it is the default.
        /// </summary>
        enum QNH_DISP_MODE
        {
            MB,
            HG
        }

        /// <summary>
        /// Bit values in the int built from an input report. The encoders use bits 0–7, the right
        /// selector bits 8–13, the buttons bits 14–15, the left selector bits 16–22, and the right
        /// selector's COM1 bit 23.
        /// </summary>
        enum RPButtons {
            /// <summary>
            /// The left selector's seven positions, each a single bit within mask 0x7F0000.
            /// </summary>
            SEL_1_COM1 = 0x010000,
            SEL_1_COM2 = 0x020000,
            SEL_1_NAV1 = 0x040000,
            SEL_1_NAV2 = 0x080000,
            SEL_1_ADF = 0x100000,
            SEL_1_DME = 0x200000,
            SEL_1_XPDR = 0x400000,
            /// <summary>
            /// Right selector COM1 sits in the high byte, apart from the rest of its selector,
            /// which is why the right mask is 0x803F00.
            /// </summary>
            SEL_2_COM1 = 0x800000,
            SEL_2_COM2 = 0x000100,
            SEL_2_NAV1 = 0x000200,
            SEL_2_NAV2 = 0x000400,
            SEL_2_ADF = 0x000800,
            SEL_2_DME = 0x001000,
            SEL_2_XPDR = 0x002000,
            /// <summary>
            /// Each encoder has an up bit and a down bit. The up and down pairs run inner-left,
            /// outer-left, inner-right and outer-right, matching rotary indices 0–3.
            /// </summary>
            ROT_INN_1_UP = 1,
            ROT_INN_1_DOWN = 2,
            ROT_OUT_1_UP = 4,
            ROT_OUT_1_DOWN = 8,
            ROT_INN_2_UP = 16,
            ROT_INN_2_DOWN = 32,
            ROT_OUT_2_UP = 64,
            ROT_OUT_2_DOWN = 128,
            /// <summary>
            /// Left and right push buttons, handled by FireButtonEvents with dials[0] and dials[1].
            /// </summary>
            BTN_SWITCH_1 = 0x4000,
            BTN_SWITCH_2 = 0x8000,
        }

        /// <summary>
        /// Which XPDR field the inner knob edits, and which row carries the marking dot. XPDR is
        /// first, so it is the default.
        /// </summary>
        enum XPDR_EDIT_MODE
        {
            XPDR,
            QNH
        }

    }
}
