/*
 * Drives a switch panel HID device: it turns changes in the panel's input word into queued
 * simulator events or MIDI messages, and lights the gear LEDs from simulator data. ProcessInput
 * compares each report with the previous one. It hands the magneto selector to SetSelector, each
 * toggle switch to FireSwitchEvent, and the gear lever to inline code. In normal mode events go to
 * PanelHandler._SaitekEventQueue, mostly only when dataStore shows the simulator in the other
 * state or the event is listed in overrideEvents; in controller mode MIDI messages go to
 * MainWindow.Instance instead. SetDisplayBuffer fills displayBuffer from dataStore gear fields,
 * gated on electrical power, and Revive resets the tracked state so the next report resends
 * everything.
 */
using HidLibrary;
using TormeLia;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// None of device, displayBuffer, dataStore, profile, myConfig, overrideEvents, firstInput,
    /// firstOutput or displayOn is declared here; they come from SaitekPanel, and these overrides
    /// read and set them.
    /// </summary>
    class SwitchPanel : SaitekPanel
    {
        private enum LED_COLORS
        {
            RED,
            GREEN,
            YELLOW
        }
     
        /// <summary>
        /// Single-bit masks tested with '&amp;' against the integer that GetIntFromInputBuffer
        /// returns. Because every value is one bit, masking isolates a single switch or position,
        /// and ProcessInput finds changes by comparing the masked bits of successive reports.
        /// </summary>
        enum SPButtons
        {
            /// <summary>
            /// Together the five selector positions give 0x2000 | 0x4000 | 0x8000 | 0x01 | 0x02 =
            /// 0xE003, the mask the constructor stores in SelectorBits[0]. SetSelector matches the
            /// masked value against these single values only.
            /// </summary>
            SEL_OFF = 0x2000, 
            SEL_R = 0x4000,   
            SEL_L = 0x8000,
            SEL_ALL = 0x01, //Both Magnetos
            SEL_START = 0x02,

            /// <summary>
            /// Toggle switches handled one by one in FireSwitchEvent: a set bit is treated as on
            /// and a clear bit as off, with no other meaning given to the bit.
            /// </summary>
            SWITCH_MASTER_BAT = 0x10000,
            SWITCH_MASTER_ALT = 0x20000,
            SWITCH_AVIONICS_MASTER = 0x40000,
            SWITCH_FUEL_PUMP = 0x80000,
            SWITCH_DEICE = 0x100000,
            SWITCH_PITOT_HEAT = 0x200000,
            SWITCH_COWL = 0x400000,
            SWITCH_PANEL_LIGHTS = 0x800000,
            SWITCH_BEACON_LIGHTS = 0x100,
            SWITCH_NAV_LIGHTS = 0x200,
            SWITCH_STROBE_LIGHTS = 0x400,
            SWITCH_TAXI_LIGHTS = 0x800,
            SWITCH_LANDING_LIGHTS = 0x1000,

            //Switch Panel 2
            GEAR_UP = 0x4,
            /// <summary>
            /// GEAR_UP and GEAR_DOWN are the two lever bits. ProcessInput acts only when one of
            /// them becomes set, so each lever movement yields one event rather than an on and an
            /// off.
            /// </summary>
            GEAR_DOWN = 0x8,

        };

        /// <summary>
        /// Default mapping from each SAITEK_EVENTS value to a simulator event, handed out as a list
        /// by GetDefaultAssignments. Many on/off pairs name the same toggle event; battery on and
        /// off, for example, both map to TOGGLE_MASTER_BATTERY. That is why FireSwitchEvent checks
        /// dataStore before queuing one. The last two numbers are the min and max of the value
        /// range. The MAGNETO entry uses 1 to 4, and the per-engine magneto rows run OFF, L, R,
        /// ALL, STARTERS, the five-step pattern SetSelector adds per engine.
        /// </summary>
        private SaitekEvent[] defaultEvents = new SaitekEvent[]
        {
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_SELECT,            new SaitekFlightSimEvent("SwitchPanel", "MAGNETO", "MAGNETO", 1, 4)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_OFF_1,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO1_OFF", "MAGNETO1_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_1,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO1_LEFT", "MAGNETO1_LEFT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_1,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO1_RIGHT", "MAGNETO1_RIGHT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_ALL_1,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO1_BOTH", "MAGNETO1_BOTH", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STARTERS_ON_1,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STARTER1", "TOGGLE_STARTER1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_OFF_2,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO2_OFF", "MAGNETO2_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_2,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO2_LEFT", "MAGNETO2_LEFT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_2,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO2_RIGHT", "MAGNETO2_RIGHT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_ALL_2,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO2_BOTH", "MAGNETO2_BOTH", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STARTERS_ON_2,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STARTER2", "TOGGLE_STARTER2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_OFF_3,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO3_OFF", "MAGNETO3_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_3,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO3_LEFT", "MAGNETO3_LEFT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_3,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO3_RIGHT", "MAGNETO3_RIGHT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_ALL_3,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO3_BOTH", "MAGNETO3_BOTH", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STARTERS_ON_3,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STARTER3", "TOGGLE_STARTER3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_OFF_4,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO4_OFF", "MAGNETO4_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_4,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO4_LEFT", "MAGNETO4_LEFT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_4,               new SaitekFlightSimEvent("SwitchPanel", "MAGNETO4_RIGHT", "MAGNETO4_RIGHT", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MAG_ALL_4,             new SaitekFlightSimEvent("SwitchPanel", "MAGNETO4_BOTH", "MAGNETO4_BOTH", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STARTERS_ON_4,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STARTER4", "TOGGLE_STARTER4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_BATTERY_ON,     new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_MASTER_BATTERY", "TOGGLE_MASTER_BATTERY", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_ON, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR1", "TOGGLE_ALTERNATOR1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_ON, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR2", "TOGGLE_ALTERNATOR2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_ON, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR3", "TOGGLE_ALTERNATOR3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_ON, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR4", "TOGGLE_ALTERNATOR4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_ON,     new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_AVIONICS_MASTER", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_BATTERY_OFF,    new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_MASTER_BATTERY", "TOGGLE_MASTER_BATTERY", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_OFF, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR1", "TOGGLE_ALTERNATOR1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_OFF, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR2", "TOGGLE_ALTERNATOR2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_OFF, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR3", "TOGGLE_ALTERNATOR3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_OFF, new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ALTERNATOR4", "TOGGLE_ALTERNATOR4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_OFF,   new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_AVIONICS_MASTER", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_1_ON,   new SaitekFlightSimEvent("SwitchPanel", "AVIONICS_MASTER_1_ON", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_2_ON,   new SaitekFlightSimEvent("SwitchPanel", "AVIONICS_MASTER_2_ON", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_1_OFF,  new SaitekFlightSimEvent("SwitchPanel", "AVIONICS_MASTER_1_OFF", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_2_OFF,  new SaitekFlightSimEvent("SwitchPanel", "AVIONICS_MASTER_2_OFF", "TOGGLE_AVIONICS_MASTER", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_1_ON,        new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP1", "TOGGLE_ELECT_FUEL_PUMP1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_2_ON,        new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP2", "TOGGLE_ELECT_FUEL_PUMP2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_3_ON,        new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP3", "TOGGLE_ELECT_FUEL_PUMP3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_4_ON,        new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP4", "TOGGLE_ELECT_FUEL_PUMP4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ON,              new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STRUCTURAL_DEICE", "TOGGLE_STRUCTURAL_DEICE", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_PROPELLER_ON,    new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_PROPELLER_DEICE", "TOGGLE_PROPELLER_DEICE", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_1_ON,     new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG1", "ANTI_ICE_TOGGLE_ENG1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_2_ON,     new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG2", "ANTI_ICE_TOGGLE_ENG2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_3_ON,     new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG3", "ANTI_ICE_TOGGLE_ENG3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_4_ON,     new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG4", "ANTI_ICE_TOGGLE_ENG4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_PITOT_HEAT_ON,         new SaitekFlightSimEvent("SwitchPanel", "PITOT_HEAT_ON", "PITOT_HEAT_ON", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_1_OPEN,    new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP1_SET", "COWLFLAP1_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_2_OPEN,    new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP2_SET", "COWLFLAP2_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_3_OPEN,    new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP3_SET", "COWLFLAP3_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_4_OPEN,    new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP4_SET", "COWLFLAP4_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_PANEL_LIGHTS_ON,       new SaitekFlightSimEvent("SwitchPanel", "PANEL_LIGHTS_ON", "PANEL_LIGHTS_ON", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STROBE_ON,             new SaitekFlightSimEvent("SwitchPanel", "STROBES_ON", "STROBES_ON", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_LANDINGLIGHTS_ON,      new SaitekFlightSimEvent("SwitchPanel", "LANDING_LIGHTS_ON", "LANDING_LIGHTS_ON", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_BEACON_ON,             new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_BEACON_LIGHTS", "TOGGLE_BEACON_LIGHTS", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_NAVLIGHTS_ON,          new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_NAV_LIGHTS", "TOGGLE_NAV_LIGHTS", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_TAXILIGHTS_ON,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_TAXI_LIGHTS", "TOGGLE_TAXI_LIGHTS", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_1_OFF,       new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP1", "TOGGLE_ELECT_FUEL_PUMP1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_2_OFF,       new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP2", "TOGGLE_ELECT_FUEL_PUMP2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_3_OFF,       new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP3", "TOGGLE_ELECT_FUEL_PUMP3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_4_OFF,       new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_ELECT_FUEL_PUMP4", "TOGGLE_ELECT_FUEL_PUMP4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_OFF,             new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_STRUCTURAL_DEICE", "TOGGLE_STRUCTURAL_DEICE", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_PROPELLER_OFF,   new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_PROPELLER_DEICE", "TOGGLE_PROPELLER_DEICE", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_1_OFF,    new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG1", "ANTI_ICE_TOGGLE_ENG1", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_2_OFF,    new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG2", "ANTI_ICE_TOGGLE_ENG2", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_3_OFF,    new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG3", "ANTI_ICE_TOGGLE_ENG3", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_4_OFF,    new SaitekFlightSimEvent("SwitchPanel", "ANTI_ICE_TOGGLE_ENG4", "ANTI_ICE_TOGGLE_ENG4", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_PITOT_HEAT_OFF,        new SaitekFlightSimEvent("SwitchPanel", "PITOT_HEAT_OFF", "PITOT_HEAT_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_1_CLOSE,   new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP1_SET", "COWLFLAP1_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_2_CLOSE,   new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP2_SET", "COWLFLAP2_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_3_CLOSE,   new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP3_SET", "COWLFLAP3_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_4_CLOSE,   new SaitekFlightSimEvent("SwitchPanel", "COWLFLAP4_SET", "COWLFLAP4_SET", 0, 16383)),
            new SaitekEvent(SAITEK_EVENTS.SP_PANEL_LIGHTS_OFF,      new SaitekFlightSimEvent("SwitchPanel", "PANEL_LIGHTS_OFF", "PANEL_LIGHTS_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_STROBE_OFF,            new SaitekFlightSimEvent("SwitchPanel", "STROBES_OFF", "STROBES_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_LANDINGLIGHTS_OFF,     new SaitekFlightSimEvent("SwitchPanel", "LANDING_LIGHTS_OFF", "LANDING_LIGHTS_OFF", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_BEACON_OFF,            new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_BEACON_LIGHTS", "TOGGLE_BEACON_LIGHTS", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_NAVLIGHTS_OFF,         new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_NAV_LIGHTS", "TOGGLE_NAV_LIGHTS", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_TAXILIGHTS_OFF,        new SaitekFlightSimEvent("SwitchPanel", "TOGGLE_TAXI_LIGHTS", "TOGGLE_TAXI_LIGHTS", 0, 1)),

            //Second panel
            new SaitekEvent(SAITEK_EVENTS.SP_GEAR_DOWN,             new SaitekFlightSimEvent("SwitchPanel", "GEAR_DOWN", "GEAR_DOWN", 0, 1)),
            new SaitekEvent(SAITEK_EVENTS.SP_GEAR_UP,               new SaitekFlightSimEvent("SwitchPanel", "GEAR_UP", "GEAR_UP", 0, 1)),


        };

        /// <summary>
        /// Three gear extension percentage variables, one for each gear leg whose LED
        /// SetDisplayBuffer drives; exposed as a new list by GetAvailableVariables.
        /// </summary>
        private SaitekVariable[] availableVars = new SaitekVariable[]
        {
            new SaitekVariable(SAITEK_VARIABLES.SP_GEAR_CENTER_PRECENT),
            new SaitekVariable(SAITEK_VARIABLES.SP_GEAR_LEFT_PRECENT),
            new SaitekVariable(SAITEK_VARIABLES.SP_GEAR_RIGHT_PRECENT)
        };

        /// <summary>
        /// Full input word from the last processed report, used for selector and gear edge
        /// detection; the toggle switches track themselves in buttonState instead. It starts at 0,
        /// so an all-zero first report would look unchanged, which is one reason firstInput forces
        /// a full pass.
        /// </summary>
        int lastInput = 0;
        /// <summary>
        /// Per-selector masks applied to the input word. ProcessInput loops over both entries, and
        /// only index 0 is assigned, in the constructor.
        /// </summary>
        int[] SelectorBits = new int[2];

        //track the last state of each switch
        Dictionary<SPButtons, int> buttonState = new Dictionary<SPButtons, int>();


        /// <summary>
        /// Sets the selector mask and raises firstInput and firstOutput, so the first report is
        /// processed in full rather than diffed against the initial lastInput of 0.
        /// </summary>
        public SwitchPanel(HidDevice device, bool hasDisplay, bool hasInput) : base(device, hasDisplay, hasInput)
        {
            // 0xE003 is the OR of SEL_OFF, SEL_R, SEL_L, SEL_ALL and SEL_START, so masking with it
            // keeps only the selector bits and drops the switch and gear bits.
            SelectorBits[0] = 0xE003; //Off, R, L, Both, Start
            firstInput = true;
            firstOutput = true;
        }

        /// <summary>
        /// Resets tracking so the panel's current state is pushed out again in full. The
        /// constructor's field values are not restored; lastInput and SelectorBits keep their
        /// contents.
        /// </summary>
        protected override void Revive()
        {
            // With the dictionary empty, FireSwitchEvent re-creates each entry at -1 on its next
            // call, so every switch counts as changed and sends its present position.
            buttonState.Clear();
            // Raising firstInput bypasses the unchanged-report shortcut and makes the selector and
            // gear branches fire even though lastInput still holds the old word.
            firstInput = true;
            firstOutput = true;
        }

        /// <summary>
        /// Blanks the gear LEDs at once by zeroing the buffer and writing it to the device;
        /// SetDisplayBuffer calls it when electrical power goes away.
        /// </summary>
        protected override void ClearDisplay()
        {
            // Every element is cleared, element 0 included, unlike TurnOffDisplay which starts at
            // index 1.
            for (int x = 0; x < displayBuffer.Length; x++)
            {
                displayBuffer[x] = 0;
            }

            // Written as feature data straight away, so the LEDs go dark in this call rather than
            // on a later output pass.
            device.WriteFeatureData(displayBuffer);            
        }

        protected override void SetDisplayBuffer()
        {
            // 1 is green center gear
            // 2 is green left gear
            // 4 is green right gear
            // 8 is red center gear
            // 16 is red left gear
            // 32 is red right gear

            if (!displayOn && (dataStore.electricalMaster || profile.SaitekIgnorePower))
            {
                // Power counts as present when dataStore.electricalMaster is set or the profile's
                // SaitekIgnorePower is set. The first pass that sees power switches the display on
                // and then falls through to draw the LEDs in the same call.
                displayOn = true;
            }
            else if (displayOn && (!dataStore.electricalMaster && !profile.SaitekIgnorePower))
            {
                // On losing power the flag drops and ClearDisplay blanks the device immediately.
                // The early return keeps the gear logic from relighting LEDs in the same pass.
                displayOn = false;
                ClearDisplay();
                return;
            }

            // Reached when the display was already off and power is still absent; the buffer is
            // left as it is.
            if (!displayOn)
            {
                return;
            }

            // Each pass rebuilds from zero. If the aircraft's gear is not retractable, no bit is
            // set below and all LEDs stay dark.
            for (int x = 0; x < displayBuffer.Length; x++)
            {
                displayBuffer[x] = 0;
            }

            // Each leg's colour is decided on its own and ORed into this one byte, so a single
            // write carries all three legs.
            byte working = 0x00;

            //Check to see if gear is retractable
            if (dataStore.gearRetractable)
            {
                // Damage overrides the per-leg percentages entirely.
                if (dataStore.gearDamage)
                {
                    // Damage lights all three red LEDs, 0x08 | 0x10 | 0x20 = 0x38, and no green.
                    working = System.Convert.ToByte(working | 0x08);
                    working = System.Convert.ToByte(working | 0x10);
                    working = System.Convert.ToByte(working | 0x20);

                    // Only byte 1 carries LED bits; the rest of the buffer stays zero from the
                    // loop above.
                    displayBuffer[1] = working;
                }
                else
                {                                                        
                    //Center Gear
                    if (dataStore.gearCenterPercent == 0)
                        working = System.Convert.ToByte(working & 0xF6);
                    else if (dataStore.gearCenterPercent >= 98.0)
                        working = System.Convert.ToByte(working | 0x01);
                    else
                        working = System.Convert.ToByte(working | 0x08);

                    //Left
                    if (dataStore.gearLeftPercent == 0)
                        working = System.Convert.ToByte(working & 0xED);
                    else if (dataStore.gearLeftPercent >= 98.0)
                        working = System.Convert.ToByte(working | 0x02);
                    else
                        working = System.Convert.ToByte(working | 0x10);

                    //Right
                    if (dataStore.gearRightPercent == 0)
                        working = System.Convert.ToByte(working & 0xDB);
                    else if (dataStore.gearRightPercent >= 98.0)
                        working = System.Convert.ToByte(working | 0x04);
                    else
                        working = System.Convert.ToByte(working | 0x20);

                    // For each leg, 0 percent leaves both its bits clear; the masks 0xF6, 0xED and
                    // 0xDB clear that leg's green and red bits. A value of 98 percent or more sets
                    // green, and anything in between sets red. Example: center 100, left 50 and
                    // right 0 give 0x01 | 0x10 = 0x11, so center is green, left red and right
                    // dark.
                    displayBuffer[1] = working;
                }
            }
        }

        /// <summary>
        /// Handles one input report. The order matters: the selector and gear are diffed against
        /// lastInput and firstInput, which are updated only at the very end. Updating them earlier
        /// would make every comparison see no change.
        /// </summary>
        protected override void ProcessInput(byte[] data)
        {
            // The SPButtons masks are tested against this one integer throughout the method.
            int inputs = GetIntFromInputBuffer(data);

            //If nothing has change, get outta here...
            if (!firstInput && inputs == lastInput)
            {
                // Identical reports are dropped, except the first after construction or Revive,
                // which must push the full panel state out.
                return;
            }

            for (int i = 0; i < 2; i++)
            {
                // Acts when the selector's masked bits differ from the previous report, or on the
                // first report. SetSelector gets only the masked bits: inputs 0x10002 with mask
                // 0xE003 give 0x0002, START, with the battery bit 0x10000 dropped.
                if (firstInput || (lastInput & SelectorBits[i]) != (inputs & SelectorBits[i]))
                {
                    //found it                
                    SetSelector(i, inputs & SelectorBits[i]);
                }
            }

            // Each call diffs its switch against its own buttonState entry, so all thirteen run on
            // every report that gets this far, whichever bit changed. The call order here is the
            // order their events are queued.
            FireSwitchEvent(inputs, SPButtons.SWITCH_MASTER_BAT);
            FireSwitchEvent(inputs, SPButtons.SWITCH_MASTER_ALT);
            FireSwitchEvent(inputs, SPButtons.SWITCH_AVIONICS_MASTER);
            FireSwitchEvent(inputs, SPButtons.SWITCH_FUEL_PUMP);
            FireSwitchEvent(inputs, SPButtons.SWITCH_DEICE);
            FireSwitchEvent(inputs, SPButtons.SWITCH_PITOT_HEAT);
            FireSwitchEvent(inputs, SPButtons.SWITCH_COWL);
            FireSwitchEvent(inputs, SPButtons.SWITCH_PANEL_LIGHTS);
            FireSwitchEvent(inputs, SPButtons.SWITCH_BEACON_LIGHTS);
            FireSwitchEvent(inputs, SPButtons.SWITCH_NAV_LIGHTS);
            FireSwitchEvent(inputs, SPButtons.SWITCH_STROBE_LIGHTS);
            FireSwitchEvent(inputs, SPButtons.SWITCH_TAXI_LIGHTS);
            FireSwitchEvent(inputs, SPButtons.SWITCH_LANDING_LIGHTS);


            // Gear uses lastInput rather than buttonState. On the first report the current lever
            // position is sent even though nothing has changed.
            if ((inputs & (int)SPButtons.GEAR_DOWN) != (lastInput & (int)SPButtons.GEAR_DOWN) || firstInput)
            {
                // Only the bit becoming set acts. The other bit clearing as the lever leaves its
                // old position sends nothing, so a move from up to down yields a single GEAR_DOWN.
                if ((inputs & (int)SPButtons.GEAR_DOWN) > 0)//Switch Turned on
                {
                    // In controller mode the simulator queue is bypassed entirely and only MIDI
                    // goes out.
                    if (myConfig.ControllerMode)
                    {
                        // An on/off pair is queued together, with the mask value 0x8 as the
                        // number, so one lever movement produces both messages at once.
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)SPButtons.GEAR_DOWN, 127));
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)SPButtons.GEAR_DOWN, 0));
                    }
                    else
                    {
                        // Normal mode queues the event with value 1; the default table maps
                        // SP_GEAR_DOWN to the GEAR_DOWN simulator event.
                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_GEAR_DOWN, 1));
                    }
                    
                }
            }
            // Same rising-edge and first-report handling for the up bit 0x4.
            if ((inputs & (int)SPButtons.GEAR_UP) != (lastInput & (int)SPButtons.GEAR_UP) || firstInput)
            {
                if ((inputs & (int)SPButtons.GEAR_UP) > 0)//Switch Turned on
                {
                    if (myConfig.ControllerMode)
                    {
                        // Same on/off MIDI pair, with 0x4 as the number.
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)SPButtons.GEAR_UP, 127));
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)SPButtons.GEAR_UP, 0));
                    }
                    else
                    {
                        // The default table maps SP_GEAR_UP to GEAR_UP.
                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_GEAR_UP, 1));                        
                    }
                }
            }

            // Cleared only after every branch above has had a chance to see the first-report flag.
            firstInput = false;
            // Stored last so that all comparisons in this call used the previous word.
            lastInput = inputs;
        }

        /// <summary>
        /// Set Selector based upon button press
        /// </summary>
        /// <param name="i"></param>
        /// <param name="position"></param>
        private void SetSelector(int i, int position)
        {
            //check to see if we are in controller mode or not,
            if (myConfig.ControllerMode)
            {
                // Controller mode sends an on/off pair using the masked selector value as the
                // number, for example 0x8000 for L, and ignores engine selection.
                MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, position, 127));
                MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, position, 0));
            }
            else
            {
                // Normal mode applies the selector to each of engines 1 to 4 that dataStore
                // reports as selected, so one turn can queue events for up to four engines. If
                // none is selected, nothing is queued.
                for (int b = 1; b <= 4; b++)
                {
                    // Unselected engines are skipped one by one, so selected engines need not be
                    // contiguous.
                    if (!dataStore.IsEngineSelected(b))
                        continue;

                    var engine = b;
                    var SP_EVENT = 0;

                    // The masked value is cast directly. A value of 0, or one with several bits
                    // set, matches no case and queues nothing.
                    switch ((SPButtons)position)
                    {
                        case SPButtons.SEL_OFF:
                            // Relies on each engine's five magneto events being consecutive in
                            // SAITEK_EVENTS in the order OFF, L, R, ALL, STARTERS. With that
                            // order, engine 3 gives SP_MAG_OFF_1 + 10, which is SP_MAG_OFF_3.
                            SP_EVENT = (int)SAITEK_EVENTS.SP_MAG_OFF_1 + (engine - 1) * 5;
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent((SAITEK_EVENTS)SP_EVENT, 1));
                            break;
                        // L and R are spelled out per engine instead of using the offset, because
                        // each may queue zero, one or two events depending on the current magneto
                        // state.
                        case SPButtons.SEL_L:
                            switch (engine)
                            {
                                case 1:
                                    // For L, the right-magneto event goes out when dataStore shows
                                    // the right magneto on, then the left-magneto event when it
                                    // shows the left off. With right already off and left on,
                                    // nothing is queued.
                                    if (dataStore.rightMagnetoOn_1)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_1, 1));
                                    }
                                    // Checked after the right magneto, so when both conditions
                                    // hold the R event is queued ahead of the L event.
                                    if (!dataStore.leftMagnetoOn_1)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_1, 1));
                                    }
                                    break;
                                case 2:
                                    if (dataStore.rightMagnetoOn_2)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_2, 1));
                                    }
                                    if (!dataStore.leftMagnetoOn_2)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_2, 1));
                                    }
                                    break;
                                case 3:
                                    if (dataStore.rightMagnetoOn_3)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_3, 1));
                                    }
                                    if (!dataStore.leftMagnetoOn_3)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_3, 1));
                                    }
                                    break;
                                case 4:
                                    if (dataStore.rightMagnetoOn_4)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_4, 1));
                                    }
                                    if (!dataStore.leftMagnetoOn_4)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_4, 1));
                                    }
                                    break;
                            }
                            break;
                        // Mirror of the L case with left and right swapped.
                        case SPButtons.SEL_R:
                            switch (engine)
                            {
                                case 1:
                                    // When both conditions hold, the L event is queued ahead of
                                    // the R event.
                                    if (dataStore.leftMagnetoOn_1)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_1, 1));
                                    }
                                    if (!dataStore.rightMagnetoOn_1)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_1, 1));
                                    }
                                    break;
                                case 2:
                                    if (dataStore.leftMagnetoOn_2)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_2, 1));
                                    }
                                    if (!dataStore.rightMagnetoOn_2)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_2, 1));
                                    }
                                    break;
                                case 3:
                                    if (dataStore.leftMagnetoOn_3)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_3, 1));
                                    }
                                    if (!dataStore.rightMagnetoOn_3)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_3, 1));
                                    }
                                    break;
                                case 4:
                                    if (dataStore.leftMagnetoOn_4)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_L_4, 1));
                                    }
                                    if (!dataStore.rightMagnetoOn_4)
                                    {
                                        PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MAG_R_4, 1));
                                    }
                                    break;
                            }
                            break;
                        // ALL, OFF and START each map to one event per engine, so they use the
                        // offset formula.
                        case SPButtons.SEL_ALL:
                            // Same five-step offset: engine 2 gives SP_MAG_ALL_1 + 5, which is
                            // SP_MAG_ALL_2.
                            SP_EVENT = (int)SAITEK_EVENTS.SP_MAG_ALL_1 + (engine - 1) * 5;
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent((SAITEK_EVENTS)SP_EVENT, 1));
                            break;
                        case SPButtons.SEL_START:
                            // For example, engine 4 gives SP_STARTERS_ON_1 + 15. It is queued once
                            // when the selector reaches START and not again while it stays there,
                            // since SetSelector runs only on a change.
                            SP_EVENT = (int)SAITEK_EVENTS.SP_STARTERS_ON_1 + (engine - 1) * 5;
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent((SAITEK_EVENTS)SP_EVENT, 1));
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Diffs one switch against buttonState and sends its on or off action. Only a change of
        /// this switch's own bit triggers anything; other bits in Inputs are ignored.
        /// </summary>
        private void FireSwitchEvent(int Inputs, SPButtons Btn)
        {
            if (!buttonState.ContainsKey(Btn))
            {
                // A -1 seed can never equal a masked value, which is always 0 or a positive bit.
                // Each switch therefore fires on its first call, and again after Revive empties
                // the dictionary.
                buttonState.Add(Btn, -1);
            }

            // newstate is 0 when off, or the mask itself when on, for example 0x200000 for pitot
            // heat.
            var newstate = (Inputs & (int)Btn);

            if (newstate != buttonState[Btn])
            {
                // Recorded before anything is sent, so the switch fires once per change even when
                // every guarded branch below queues nothing.
                buttonState[Btn] = newstate;

                // Tests the bit again rather than newstate, with the same result: a nonzero value
                // means the switch is on.
                if ((Inputs & (int)Btn) > 0)//Switch Turned on
                {
                    // Controller mode sends a single 127 for on and returns before the simulator
                    // logic. The off branch sends 0, so the MIDI messages follow the physical
                    // switch one to one.
                    if (myConfig.ControllerMode)
                    {
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 127));
                        return;
                    }
                    // Most cases queue only when dataStore shows the simulator in the opposite
                    // state, since many mapped events are toggles. Listing the event in
                    // overrideEvents forces it out regardless of that state.
                    switch (Btn)
                    {
                        case SPButtons.SWITCH_MASTER_BAT:
                            // The same electricalMaster flag also gates the LED display in
                            // SetDisplayBuffer.
                            if (!dataStore.electricalMaster || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_BATTERY_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_BATTERY_ON));
                            }
                            break;
                        case SPButtons.SWITCH_MASTER_ALT:
                            // '&&' binds tighter than '||', so this reads as (alternator off and
                            // engine 1 selected) or overridden. An override therefore bypasses
                            // engine selection too, and each engine is checked independently.
                            if (!dataStore.masterAlternator_1 && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_ON));
                            }
                            if (!dataStore.masterAlternator_2 && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_ON));
                            }
                            if (!dataStore.masterAlternator_3 && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_ON));
                            }
                            if (!dataStore.masterAlternator_4 && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_ON));
                            }
                            break;
                        case SPButtons.SWITCH_AVIONICS_MASTER:
                            // Only the master avionics event depends on dataStore. The two
                            // numbered avionics events below are queued on every change of this
                            // switch.
                            if (!dataStore.avionicsMaster || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_AVIONICS_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_ON));
                            }
                            
                            // The default table gives both numbered events a second name of
                            // TOGGLE_AVIONICS_MASTER.
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_1_ON));
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_2_ON));
                            break;
                        case SPButtons.SWITCH_FUEL_PUMP:
                            // Same grouping as the alternators: (pump off and engine selected) or
                            // overridden.
                            if (!dataStore.fuelPump_1 && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_1_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_1_ON));
                            }
                            if (!dataStore.fuelPump_2 && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_2_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_2_ON));
                            }
                            if (!dataStore.fuelPump_3 && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_3_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_3_ON));
                            }
                            if (!dataStore.fuelPump_4 && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_4_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_4_ON));
                            }
                            break;
                        case SPButtons.SWITCH_DEICE:
                            // Structural deice depends only on dataStore.structDeice, with no
                            // engine selection involved.
                            if (!dataStore.structDeice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ON));
                            }
                            // Propeller deice looks only at prop1Deice and ignores engine
                            // selection.
                            if (!dataStore.prop1Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_PROPELLER_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_PROPELLER_ON));
                            }
                            // Unlike the alternator and fuel pump cases, the engine-selection test
                            // sits inside the override check. An override here still sends nothing
                            // for an unselected engine.
                            if (!dataStore.engine1Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_1_ON))
                            {
                                if (dataStore.IsEngineSelected(1))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_1_ON));
                            }
                            if (!dataStore.engine2Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_2_ON))
                            {
                                if (dataStore.IsEngineSelected(2))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_2_ON));
                            }
                            if (!dataStore.engine3Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_3_ON))
                            {
                                if (dataStore.IsEngineSelected(3))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_3_ON));
                            }
                            if (!dataStore.engine4Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_4_ON))
                            {
                                if (dataStore.IsEngineSelected(4))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_4_ON));
                            }
                            break;
                        case SPButtons.SWITCH_PITOT_HEAT:
                            // Pitot heat maps to separate on and off events in the default table
                            // and is queued on every change without consulting dataStore.
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_PITOT_HEAT_ON));
                            break;
                        case SPButtons.SWITCH_COWL:
                            // Cowl flaps are set by value rather than toggled. The test groups as
                            // (flap not open and engine selected) or overridden, like the
                            // alternators.
                            if (!dataStore.cowlFlap1Open && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_1_OPEN))
                            {
                                // The cowl event value is 16383 when the switch is on and 0 when
                                // it is off. Both fall within the 0 to 16383 range in the default
                                // assignment.
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_1_OPEN, 16383));
                            }
                            // Engines 2 to 4 repeat the same test with their own flap flag, engine
                            // number and event.
                            if (!dataStore.cowlFlap2Open && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_2_OPEN))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_2_OPEN, 16383));
                            }
                            if (!dataStore.cowlFlap3Open && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_3_OPEN))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_3_OPEN, 16383));
                            }
                            if (!dataStore.cowlFlap4Open && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_4_OPEN))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_4_OPEN, 16383));
                            }
                            break;
                        case SPButtons.SWITCH_PANEL_LIGHTS:
                            // Panel lights, strobe and landing lights have separate on and off
                            // mappings and are queued without checking dataStore.
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_PANEL_LIGHTS_ON));
                            break;
                        case SPButtons.SWITCH_BEACON_LIGHTS:
                            // Beacon, nav and taxi lights map to toggle events in the default
                            // table, so the on event goes out only while dataStore shows the light
                            // off, or when overridden.
                            if (!dataStore.beaconLights || overrideEvents.Contains(SAITEK_EVENTS.SP_BEACON_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_BEACON_ON));
                            }
                            break;
                        case SPButtons.SWITCH_NAV_LIGHTS:
                            if (!dataStore.navLights || overrideEvents.Contains(SAITEK_EVENTS.SP_NAVLIGHTS_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_NAVLIGHTS_ON));
                            }
                            break;
                        case SPButtons.SWITCH_STROBE_LIGHTS:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_STROBE_ON));
                            break;
                        case SPButtons.SWITCH_TAXI_LIGHTS:
                            // Taxi lights follow the same guard as beacon and nav.
                            if (!dataStore.taxiLights || overrideEvents.Contains(SAITEK_EVENTS.SP_TAXILIGHTS_ON))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_TAXILIGHTS_ON));
                            }
                            break;
                        case SPButtons.SWITCH_LANDING_LIGHTS:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_LANDINGLIGHTS_ON));
                            break;
                    }
                }
                else//Switch Turned off
                {
                    if (myConfig.ControllerMode)
                    {
                        // Controller mode sends 0 for the off edge under the same mask number used
                        // for on.
                        MainWindow.Instance.EnqueueMIDIEvent(new MidiEvent(device.Attributes.ProductId, myConfig.channel, (int)Btn, 0));
                        return;
                    }
                    // The off branch mirrors the on branch with every dataStore state test
                    // inverted; the override and engine-selection rules are unchanged.
                    switch (Btn)
                    {
                        case SPButtons.SWITCH_MASTER_BAT:
                            // The battery off event is queued only while electricalMaster shows
                            // power, or when overridden.
                            if (dataStore.electricalMaster || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_BATTERY_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_BATTERY_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_MASTER_ALT:
                            // The alternator off event is queued only while dataStore shows it on
                            // for a selected engine, or when overridden; as before, an override
                            // also skips the engine test.
                            if (dataStore.masterAlternator_1 && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_1_OFF));
                            }
                            if (dataStore.masterAlternator_2 && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_2_OFF));
                            }
                            if (dataStore.masterAlternator_3 && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_3_OFF));
                            }
                            if (dataStore.masterAlternator_4 && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_ALTERNATOR_4_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_AVIONICS_MASTER:
                            // As on switch-on, only the master event is guarded.
                            if (dataStore.avionicsMaster || overrideEvents.Contains(SAITEK_EVENTS.SP_MASTER_AVIONICS_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_OFF));
                            }

                            // The numbered avionics off events are queued on every change to off.
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_1_OFF));
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_MASTER_AVIONICS_2_OFF));
                            break;
                        case SPButtons.SWITCH_FUEL_PUMP:
                            // The same (pump on and engine selected) or override grouping as the
                            // on branch.
                            if (dataStore.fuelPump_1 && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_1_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_1_OFF));
                            }
                            if (dataStore.fuelPump_2 && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_2_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_2_OFF));
                            }
                            if (dataStore.fuelPump_3 && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_3_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_3_OFF));
                            }
                            if (dataStore.fuelPump_4 && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_FUEL_PUMP_4_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_FUEL_PUMP_4_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_DEICE:
                            // Structural and propeller deice off depend only on their dataStore
                            // flags or an override.
                            if (dataStore.structDeice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_OFF));
                            }
                            if (dataStore.prop1Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_PROPELLER_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_PROPELLER_OFF));
                            }
                            // Same nesting as the on branch: an override does not bypass engine
                            // selection for engine deice.
                            if (dataStore.engine1Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_1_OFF))
                            {
                                if (dataStore.IsEngineSelected(1))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_1_OFF));
                            }
                            if (dataStore.engine2Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_2_OFF))
                            {
                                if (dataStore.IsEngineSelected(2))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_2_OFF));
                            }
                            if (dataStore.engine3Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_3_OFF))
                            {
                                if (dataStore.IsEngineSelected(3))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_3_OFF));
                            }
                            if (dataStore.engine4Deice || overrideEvents.Contains(SAITEK_EVENTS.SP_DEICE_ENGINE_4_OFF))
                            {
                                if (dataStore.IsEngineSelected(4))
                                    PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_DEICE_ENGINE_4_OFF));
                            }
                            break;
                        // Pitot heat off is sent unconditionally, like pitot heat on.
                        case SPButtons.SWITCH_PITOT_HEAT:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_PITOT_HEAT_OFF));
                            break;
                        case SPButtons.SWITCH_COWL:
                            // A flap is closed only when dataStore shows it open for a selected
                            // engine, or when overridden.
                            if (dataStore.cowlFlap1Open && dataStore.IsEngineSelected(1) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_1_CLOSE))
                            {
                                // Switch off sends 0 to COWLFLAPn_SET, the other end of the
                                // range from the 16383 sent on switch on.
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_1_CLOSE, 0));
                            }
                            if (dataStore.cowlFlap2Open && dataStore.IsEngineSelected(2) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_2_CLOSE))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_2_CLOSE, 0));
                            }
                            if (dataStore.cowlFlap3Open && dataStore.IsEngineSelected(3) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_3_CLOSE))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_3_CLOSE, 0));
                            }
                            if (dataStore.cowlFlap4Open && dataStore.IsEngineSelected(4) || overrideEvents.Contains(SAITEK_EVENTS.SP_COWLING_SET_4_CLOSE))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_COWLING_SET_4_CLOSE, 0));
                            }
                            break;

                        // Panel, strobe and landing lights off are sent without a state check,
                        // matching their on cases.
                        case SPButtons.SWITCH_PANEL_LIGHTS:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_PANEL_LIGHTS_OFF));
                            break;
                        case SPButtons.SWITCH_BEACON_LIGHTS:
                            // Beacon, nav and taxi off events go out only while dataStore shows
                            // the light on, or when overridden.
                            if (dataStore.beaconLights || overrideEvents.Contains(SAITEK_EVENTS.SP_BEACON_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_BEACON_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_NAV_LIGHTS:
                            if (dataStore.navLights || overrideEvents.Contains(SAITEK_EVENTS.SP_NAVLIGHTS_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_NAVLIGHTS_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_STROBE_LIGHTS:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_STROBE_OFF));
                            break;
                        case SPButtons.SWITCH_TAXI_LIGHTS:
                            if (dataStore.taxiLights || overrideEvents.Contains(SAITEK_EVENTS.SP_TAXILIGHTS_OFF))
                            {
                                PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_TAXILIGHTS_OFF));
                            }
                            break;
                        case SPButtons.SWITCH_LANDING_LIGHTS:
                            PanelHandler._SaitekEventQueue.Enqueue(new SaitekEvent(SAITEK_EVENTS.SP_LANDINGLIGHTS_OFF));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the default mapping table for the panel.
        /// </summary>
        public override List<SaitekEvent> GetDefaultAssignments()
        {
            // ToList builds a new list on each call, so callers can add or remove entries without
            // changing defaultEvents; the SaitekEvent objects themselves are shared.
            return defaultEvents.ToList();
        }

        /// <summary>
        /// Turns the LEDs off and marks the display off. SetDisplayBuffer then switches it back on
        /// at its next pass that sees power.
        /// </summary>
        protected override void TurnOffDisplay()
        {
            // Starts at index 1, leaving element 0 as it is, unlike ClearDisplay which zeroes from
            // 0.
            for (int x = 1; x < displayBuffer.Length; x++)
            {
                displayBuffer[x] = 0;
            }
            displayOn = false;
            // Writes the blanked buffer to the device immediately.
            device.WriteFeatureData(displayBuffer);
        }

        protected override void ShutDown()
        {
            
        }

        public override List<SaitekVariable> GetAvailableVariables()
        {
            // Like GetDefaultAssignments, returns a new list each call over the shared
            // availableVars elements.
            return availableVars.ToList();

        }
    }
}
