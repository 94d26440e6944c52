/*
 * Builds a list of named numeric event entries in the constructor. Each entry carries the same
 * "PMDG_777_MSFS" string, a number and a name. Most numbers are THIRD_PARTY_EVENT_ID_MIN plus a
 * literal offset. A few are copied from, or computed out of, entries added earlier, by passing
 * those entries' names to getEvtVal, so those lines depend on the order of the Add calls. The
 * right and centre CDU keys are built this way from the left CDU keys plus one shared offset per
 * unit. The public simEvents list is the only result, and it holds entries in the order they were
 * added.
 */
using System.Collections.Generic;

namespace TormeLia.PMDG
{
    public partial class Pmdg777MSFSEventList
    {

        /// <summary>
        /// Base that almost every literal offset below is added to. 0x00011000 is 69632 in decimal,
        /// so "THIRD_PARTY_EVENT_ID_MIN + 35" on the first Add stores 69667. It is a public,
        /// non-const instance field. Field initializers run before the constructor body, so it
        /// already holds this value when each sum is evaluated. Each sum is computed once as an int
        /// and passed by value, so assigning a new value to the field after construction does not
        /// change any number already in the list.
        /// </summary>
        public int THIRD_PARTY_EVENT_ID_MIN = 0x00011000;
        /// <summary>
        /// Output of the class, filled only by the constructor below. The field initializer runs
        /// before the constructor body, so the list exists before the first Add call. A List keeps
        /// insertion order, so index order follows the order of the Add lines and not numeric
        /// order. For example, the hydraulic entries at offsets 35 to 44 come before the electrical
        /// ones at 1 to 18. The list is public and mutable, so any holder of the instance can
        /// change it after construction.
        /// </summary>
        public List<TormeLia.SimConnectDefinitions.FlightSimEvent> simEvents = new List<TormeLia.SimConnectDefinitions.FlightSimEvent>();

        /// <summary>
        /// Runs 834 Add calls in a straight line, with no branches or loops, so every instance gets
        /// the same entries in the same order. Each new instance builds its own separate list. Most
        /// lines depend only on THIRD_PARTY_EVENT_ID_MIN. The getEvtVal lines pass names of entries
        /// added on earlier lines, so moving a referenced line below the line that names it would
        /// change what those lines compute.
        /// </summary>
        public Pmdg777MSFSEventList()
        {
            // First group: hydraulic controls at offsets 35 through 44, so stored numbers 69667
            // through 69676. Nothing here is sorted. Groups follow their name prefixes in the
            // order written, and the electrical group that follows restarts at offset 1. Code that
            // needs the lowest number or a numeric range must look at the values, not at list
            // position.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 35, ("EVT_OH_HYD_DEMAND_ELEC1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 36, ("EVT_OH_HYD_AIR1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 37, ("EVT_OH_HYD_AIR2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 38, ("EVT_OH_HYD_DEMAND_ELEC2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 39, ("EVT_OH_HYD_ENG1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 40, ("EVT_OH_HYD_ELEC1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 41, ("EVT_OH_HYD_ELEC2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 42, ("EVT_OH_HYD_ENG2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 43, ("EVT_OH_HYD_RAM_AIR")));
            // The cover entry takes the next offset after its switch, 43 then 44. Several guarded
            // controls further down follow the same switch-then-guard pairing with consecutive
            // offsets, such as the disconnect pairs at 13/14 and 15/16.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 44, ("EVT_OH_HYD_RAM_AIR_COVER")));
            // Electrical group, offsets 1 through 18. No entry in this group takes offset 4, so
            // the bus tie switches at 5 and 6 follow the APU selector at 3 directly. The battery
            // switch at offset 1 gives 69633, the smallest base-relative number in the list.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1, ("EVT_OH_ELEC_BATTERY_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2, ("EVT_OH_ELEC_APU_GEN_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3, ("EVT_OH_ELEC_APU_SEL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5, ("EVT_OH_ELEC_BUS_TIE1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6, ("EVT_OH_ELEC_BUS_TIE2_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7, ("EVT_OH_ELEC_GRD_PWR_SEC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 8, ("EVT_OH_ELEC_GRD_PWR_PRIM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 9, ("EVT_OH_ELEC_GEN1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 10, ("EVT_OH_ELEC_GEN2_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 11, ("EVT_OH_ELEC_BACKUP_GEN1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 12, ("EVT_OH_ELEC_BACKUP_GEN2_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 13, ("EVT_OH_ELEC_DISCONNECT1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14, ("EVT_OH_ELEC_DISCONNECT1_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 15, ("EVT_OH_ELEC_DISCONNECT2_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 16, ("EVT_OH_ELEC_DISCONNECT2_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 17, ("EVT_OH_ELEC_IFE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 18, ("EVT_OH_ELEC_CAB_UTIL")));
            // The electrical prefix continues with offsets 81–82 and 150–153, well away from the
            // 1–18 run above. Entries are grouped by their name prefix, not by numeric closeness.
            // The standby power pair here ends at 82, just below the fire group that starts at 84
            // further down.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 81, ("EVT_OH_ELEC_STBY_PWR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 82, ("EVT_OH_ELEC_STBY_PWR_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 150, ("EVT_OH_ELEC_TOWING_PWR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 151, ("EVT_OH_ELEC_TOWING_PWR_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 152, ("EVT_OH_ELEC_GND_TEST_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 153, ("EVT_OH_ELEC_GND_TEST_GUARD")));
            // Fuel group. Jettison nozzles and their guards take 97 to 100, and the remaining fuel
            // controls run on to 110. Each nozzle is followed by its guard at the next offset, as
            // with 97 and 98.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 97, ("EVT_OH_FUEL_JETTISON_NOZZLE_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 98, ("EVT_OH_FUEL_JETTISON_NOZZLE_L_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 99, ("EVT_OH_FUEL_JETTISON_NOZZLE_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 100, ("EVT_OH_FUEL_JETTISON_NOZZLE_R_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 101, ("EVT_OH_FUEL_TO_REMAIN_ROTATE")));
            // Pull action of the to-remain knob. Its offset 1011 is not the rotate offset 101 plus
            // one. It is a separate four-digit value, giving 69632 + 1011 = 70643. That lands
            // between the armrest entries at 1006–1009 and the window entries at 1012–1017 near
            // the end of the list.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1011, ("EVT_OH_FUEL_TO_REMAIN_PULL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 102, ("EVT_OH_FUEL_JETTISON_ARM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 103, ("EVT_OH_FUEL_PUMP_1_FORWARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 104, ("EVT_OH_FUEL_PUMP_2_FORWARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 105, ("EVT_OH_FUEL_PUMP_1_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 106, ("EVT_OH_FUEL_PUMP_2_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 107, ("EVT_OH_FUEL_CROSSFEED_FORWARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 108, ("EVT_OH_FUEL_CROSSFEED_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 109, ("EVT_OH_FUEL_PUMP_L_CENTER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 110, ("EVT_OH_FUEL_PUMP_R_CENTER")));
            // The auxiliary pump takes offset 1037, outside the 103–110 run of the other pumps and
            // crossfeeds just above it. It is stored as 70669.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1037, ("EVT_OH_FUEL_PUMP_AUX")));
            // Bleed controls take 129 to 134. The air conditioning group that follows continues
            // straight on from 135, so the two prefixes form one unbroken run from 129 to 145.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 129, ("EVT_OH_BLEED_ENG_1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 130, ("EVT_OH_BLEED_ENG_2_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 131, ("EVT_OH_BLEED_APU_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 132, ("EVT_OH_BLEED_ISOLATION_VALVE_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 133, ("EVT_OH_BLEED_ISOLATION_VALVE_SWITCH_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 134, ("EVT_OH_BLEED_ISOLATION_VALVE_SWITCH_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 135, ("EVT_OH_AIRCOND_PACK_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 136, ("EVT_OH_AIRCOND_PACK_SWITCH_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 137, ("EVT_OH_AIRCOND_TRIM_AIR_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 138, ("EVT_OH_AIRCOND_TRIM_AIR_SWITCH_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 139, ("EVT_OH_AIRCOND_TEMP_SELECTOR_FLT_DECK")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 140, ("EVT_OH_AIRCOND_TEMP_SELECTOR_CABIN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 141, ("EVT_OH_AIRCOND_RESET_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 142, ("EVT_OH_AIRCOND_RECIRC_FAN_UPP_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 143, ("EVT_OH_AIRCOND_RECIRC_FAN_LWR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 144, ("EVT_OH_AIRCOND_EQUIP_COOLING_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 145, ("EVT_OH_AIRCOND_GASPER_SWITCH")));
            // After 145 the offsets jump to 148 and 149. Neither 146 nor 147 appears in this
            // group. The lower- and main-deck cargo selectors and related switches then move to
            // the 1050–1057 range.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 148, ("EVT_OH_AIRCOND_TEMP_SELECTOR_CARGO_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 149, ("EVT_OH_AIRCOND_TEMP_SELECTOR_CARGO_BULK")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1050, ("EVT_OH_AIRCOND_TEMP_SELECTOR_LWR_CARGO_FWD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1051, ("EVT_OH_AIRCOND_TEMP_SELECTOR_LWR_CARGO_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1052, ("EVT_OH_AIRCOND_RECIRC_FANS_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1054, ("EVT_OH_AIRCOND_TEMP_SELECTOR_MAIN_CARGO_FWD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1055, ("EVT_OH_AIRCOND_TEMP_SELECTOR_MAIN_CARGO_AFT")));
            // Listed after 1054 and 1055 even though its offset, 1053, is smaller. This shows
            // again that list order is not numeric order.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1053, ("EVT_OH_AIRCOND_MAIN_DECK_FLOW_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1057, ("EVT_OH_AIRCOND_ALT_VENT_SWITCH")));
            // The guard for the alternate vent switch takes 1111, not the 1058 that would follow
            // its switch at 1057. Its stored value is 70743, close to the clickspot entries at
            // 1101–1112 near the end.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1111, ("EVT_OH_AIRCOND_ALT_VENT_GUARD")));
            // Pressurization group, offsets 124 to 128. Two entries with four-digit offsets are
            // placed between them: 1251 for both manual valve switches together, and 1261 for the
            // landing-altitude knob pull. In each case the extra digit is appended to the offset
            // of the related control, 125 and 126.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 124, ("EVT_OH_PRESS_VALVE_SWITCH_MANUAL_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 125, ("EVT_OH_PRESS_VALVE_SWITCH_MANUAL_2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1251, ("EVT_OH_PRESS_VALVE_SWITCHES_MANUAL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 126, ("EVT_OH_PRESS_LAND_ALT_KNOB_ROTATE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1261, ("EVT_OH_PRESS_LAND_ALT_KNOB_PULL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 127, ("EVT_OH_PRESS_VALVE_SWITCH_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 128, ("EVT_OH_PRESS_VALVE_SWITCH_2")));
            // Ice protection spreads over three runs: window heat at 45–48, backup window heat and
            // guards at 77–80, and wing and engine anti-ice at 111–113. Each backup heat switch is
            // again followed by its guard at the next offset.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 45, ("EVT_OH_ICE_WINDOW_HEAT_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 46, ("EVT_OH_ICE_WINDOW_HEAT_2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 47, ("EVT_OH_ICE_WINDOW_HEAT_3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 48, ("EVT_OH_ICE_WINDOW_HEAT_4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 77, ("EVT_OH_ICE_BU_WINDOW_HEAT_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 78, ("EVT_OH_ICE_BU_WINDOW_HEAT_L_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 79, ("EVT_OH_ICE_BU_WINDOW_HEAT_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 80, ("EVT_OH_ICE_BU_WINDOW_HEAT_R_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 111, ("EVT_OH_ICE_WING_ANTIICE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 112, ("EVT_OH_ICE_ENGINE_ANTIICE_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 113, ("EVT_OH_ICE_ENGINE_ANTIICE_2")));
            // Landing lights take 22 to 24. The combined left-nose-right entry uses 2341, written
            // as 23 and 24 followed by 1, and is stored as 71973. The storm light takes 27,
            // between this run and the dome switch at 26 further below.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 22, ("EVT_OH_LIGHTS_LANDING_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 23, ("EVT_OH_LIGHTS_LANDING_NOSE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 24, ("EVT_OH_LIGHTS_LANDING_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2341, ("EVT_OH_LIGHTS_LANDING_LNR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 27, ("EVT_OH_LIGHTS_STORM")));
            // Exterior light switches and the indicator light switch run from 114 to 122. The
            // combined left-and-right runway turnoff entry sits between them at 1201, one digit
            // appended to the left turnoff's 120.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 114, ("EVT_OH_LIGHTS_BEACON")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 115, ("EVT_OH_LIGHTS_NAV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 116, ("EVT_OH_LIGHTS_LOGO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 117, ("EVT_OH_LIGHTS_WING")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 118, ("EVT_OH_LIGHTS_IND_LTS_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 119, ("EVT_OH_LIGHTS_L_TURNOFF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 120, ("EVT_OH_LIGHTS_R_TURNOFF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1201, ("EVT_OH_LIGHTS_LR_TURNOFF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 121, ("EVT_OH_LIGHTS_TAXI")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 122, ("EVT_OH_LIGHTS_STROBE")));
            // Cabin sign switches take 29 and 30. The panel and flood controls that follow pair a
            // two-digit offset with a four-digit one that appends "01": 25 with 2501, 21 with
            // 2101, and 28 with 2801.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 29, ("EVT_OH_NO_SMOKING_LIGHT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 30, ("EVT_OH_FASTEN_BELTS_LIGHT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 25, ("EVT_OH_PANEL_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2501, ("EVT_OH_CB_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 21, ("EVT_OH_GS_PANEL_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2101, ("EVT_OH_GS_FLOOD_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 26, ("EVT_OH_DOME_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 28, ("EVT_OH_MASTER_BRIGHT_ROTATE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2801, ("EVT_OH_MASTER_BRIGHT_PUSH")));
            // Fire group. Cargo controls take 85 to 89. The APU handle takes 84, with its bottom
            // action at 8401 and its unlock switch at 8402, stored as 78033 and 78034. Main-deck
            // cargo controls take 1074 and 1075.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 85, ("EVT_OH_FIRE_CARGO_ARM_FWD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 86, ("EVT_OH_FIRE_CARGO_ARM_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 87, ("EVT_OH_FIRE_CARGO_DISCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 88, ("EVT_OH_FIRE_CARGO_DISCH_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 89, ("EVT_OH_FIRE_OVHT_TEST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 84, ("EVT_OH_FIRE_HANDLE_APU_TOP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 8401, ("EVT_OH_FIRE_HANDLE_APU_BOTTOM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 8402, ("EVT_OH_FIRE_UNLOCK_SWITCH_APU")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1074, ("EVT_OH_FIRE_CARGO_ARM_MAIN_DECK")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1075, ("EVT_OH_FIRE_CARGO_DISCH_DEPR")));
            // EEC switches and their guards take 90 to 93. Engine start and autostart continue at
            // 94 to 96, so this run meets the fuel jettison entries that start at 97.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 90, ("EVT_OH_EEC_L_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 91, ("EVT_OH_EEC_L_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 92, ("EVT_OH_EEC_R_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 93, ("EVT_OH_EEC_R_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 94, ("EVT_OH_ENGINE_L_START")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 95, ("EVT_OH_ENGINE_R_START")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 96, ("EVT_OH_ENGINE_AUTOSTART")));
            // Remaining overhead switches. The camera lights switch at 19 and the left wiper at 20
            // fill the space just below the glareshield control at 21. Emergency exit lights,
            // interphone, passenger oxygen and the flight-computer controls take 49 to 56, and the
            // supernumerary oxygen pair takes 1076 and 1077.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 19, ("EVT_OH_CAMERA_LTS_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 20, ("EVT_OH_WIPER_LEFT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 49, ("EVT_OH_EMER_EXIT_LIGHT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 50, ("EVT_OH_EMER_EXIT_LIGHT_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 51, ("EVT_OH_SERVICE_INTERPHONE_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 52, ("EVT_OH_OXY_PASS_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 53, ("EVT_OH_OXY_PASS_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1076, ("EVT_OH_OXY_SUPRNMRY_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1077, ("EVT_OH_OXY_SUPRNMRY_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 54, ("EVT_OH_THRUST_ASYM_COMP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 55, ("EVT_OH_PRIM_FLT_COMPUTERS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 56, ("EVT_OH_PRIM_FLT_COMPUTERS_GUARD")));
            // The ADIRU switch takes 59. Hydraulic valve power switches and their guards run from
            // 60 to 75. Offsets 62, 65, 68 and 73 are not used in this run. Each switch is still
            // followed directly by its guard, as with 60 and 61.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 59, ("EVT_OH_ADIRU_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 60, ("EVT_OH_HYD_VLV_PWR_WING_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 61, ("EVT_OH_HYD_VLV_PWR_WING_L_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 63, ("EVT_OH_HYD_VLV_PWR_WING_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 64, ("EVT_OH_HYD_VLV_PWR_WING_C_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 66, ("EVT_OH_HYD_VLV_PWR_WING_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 67, ("EVT_OH_HYD_VLV_PWR_WING_R_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 69, ("EVT_OH_HYD_VLV_PWR_TAIL_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 70, ("EVT_OH_HYD_VLV_PWR_TAIL_L_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 71, ("EVT_OH_HYD_VLV_PWR_TAIL_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 72, ("EVT_OH_HYD_VLV_PWR_TAIL_C_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 74, ("EVT_OH_HYD_VLV_PWR_TAIL_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 75, ("EVT_OH_HYD_VLV_PWR_TAIL_R_GUARD")));
            // The right wiper takes 123, far from the left wiper at 20 above. Its stored value
            // 69755 lies just after the strobe light at 122.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 123, ("EVT_OH_WIPER_RIGHT_SWITCH")));
            // Cockpit voice recorder, APU test and EEC test controls take 156 to 164. No entry
            // takes 158. Each test switch is followed by its guard at the next offset, for example
            // 159 and 160.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 156, ("EVT_OH_CVR_TEST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 157, ("EVT_OH_CVR_ERASE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 159, ("EVT_OH_APU_TEST_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 160, ("EVT_OH_APU_TEST_SWITCH_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 161, ("EVT_OH_EEC_TEST_L_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 162, ("EVT_OH_EEC_TEST_L_SWITCH_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 163, ("EVT_OH_EEC_TEST_R_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 164, ("EVT_OH_EEC_TEST_R_SWITCH_GUARD")));
            // The runway override switch and guard take 1109 and 1110, stored as 70741 and 70742.
            // The other ground-proximity overrides come later at 297 to 303.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1109, ("EVT_GPWS_RWY_OVRD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1110, ("EVT_GPWS_RWY_OVRD_GUARD")));
            // Source selectors for the left side take 168–170. The right side takes 276–278. Each
            // right entry is its left counterpart plus 108, for example NAV_SOURCE 168 and 276.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 168, ("EVT_FWD_NAV_SOURCE_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 169, ("EVT_FWD_DSPL_CTRL_SOURCE_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 170, ("EVT_FWD_AIR_DATA_ATT_SOURCE_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 276, ("EVT_FWD_NAV_SOURCE_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 277, ("EVT_FWD_DSPL_CTRL_SOURCE_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 278, ("EVT_FWD_AIR_DATA_ATT_SOURCE_R")));
            // FMC selector at 291. The inboard display selectors take 315 for the left and 290 for
            // the right, so the left one has the higher number.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 291, ("EVT_FWD_FMC_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 315, ("EVT_DSP_INDB_DSPL_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 290, ("EVT_DSP_INDB_DSPL_R")));
            // Heading reference switch at 313 and its guard at 314. Together with the left inboard
            // display at 315 they fill the range just above the standby instrument knobs.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 313, ("EVT_EFIS_HDG_REF_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 314, ("EVT_EFIS_HDG_REF_GUARD")));
            // Gear controls take 293 to 296. The lever is listed before the alternate gear-down
            // switch even though its offset is higher, 295 against 293.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 295, ("EVT_GEAR_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 296, ("EVT_GEAR_LEVER_UNLOCK")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 293, ("EVT_GEAR_ALTN_GEAR_DOWN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 294, ("EVT_GEAR_ALTN_GEAR_DOWN_GUARD")));
            // Ground-proximity override switches and guards take 297 to 302, one switch-guard pair
            // per override. The glideslope inhibit switch at 303 has no guard entry.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 297, ("EVT_GPWS_TERR_OVRD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 298, ("EVT_GPWS_TERR_OVRD_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 299, ("EVT_GPWS_GEAR_OVRD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 300, ("EVT_GPWS_GEAR_OVRD_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 301, ("EVT_GPWS_FLAP_OVRD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 302, ("EVT_GPWS_FLAP_OVRD_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 303, ("EVT_GPWS_GS_INHIBIT_SWITCH")));
            // The autobrake selector takes 292, between the FMC selector at 291 and the alternate
            // gear-down switch at 293.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 292, ("EVT_ABS_AUTOBRAKE_SELECTOR")));
            // Standby flight display buttons take the run 810 to 816, stored as 70442 through
            // 70448. Their offsets are just above the first officer's audio panel entries, which
            // end at 791.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 810, ("EVT_ISFD_APP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 811, ("EVT_ISFD_HP_IN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 812, ("EVT_ISFD_PLUS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 813, ("EVT_ISFD_MINUS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 814, ("EVT_ISFD_ATT_RST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 815, ("EVT_ISFD_BARO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 816, ("EVT_ISFD_BARO_PUSH")));
            // For these two standby knobs, the push entry appends a 0 to the knob offset: 308
            // becomes 3080 and 311 becomes 3110. Many other push or pull actions in this list
            // append a 1 instead, so the four-digit values cannot be derived from one rule.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 308, ("EVT_STANDBY_ASI_KNOB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3080, ("EVT_STANDBY_ASI_KNOB_PUSH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 311, ("EVT_STANDBY_ALTIMETER_KNOB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3110, ("EVT_STANDBY_ALTIMETER_KNOB_PUSH")));
            // Left chronograph controls take 171–174 and the right ones 279–282, a shift of 108
            // per control as with the source selectors. The time-date push entries do not follow
            // that shift: 1721 on the left, 2802 on the right.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 171, ("EVT_CHRONO_L_CHR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 172, ("EVT_CHRONO_L_TIME_DATE_SELECT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1721, ("EVT_CHRONO_L_TIME_DATE_PUSH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 173, ("EVT_CHRONO_L_ET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 174, ("EVT_CHRONO_L_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 279, ("EVT_CHRONO_R_CHR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 280, ("EVT_CHRONO_R_TIME_DATE_SELECT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2802, ("EVT_CHRONO_R_TIME_DATE_PUSH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 281, ("EVT_CHRONO_R_ET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 282, ("EVT_CHRONO_R_SET")));
            // Forward-panel heaters and brightness controls. The left side takes 318 to 322, plus
            // 3210 and 3220 for its terrain brightness and flood controls. The right side takes
            // 285 to 289, plus 2850 and 2860. The right foot and shoulder heaters are listed in
            // the reverse order of the left ones, and their offsets, 288 and 289, follow the same
            // reversed order.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 318, ("EVT_FWD_LEFT_SHOULDER_HEATER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 319, ("EVT_FWD_LEFT_FOOT_HEATER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 320, ("EVT_FWD_LEFT_OUTBD_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 321, ("EVT_FWD_LEFT_INBD_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3210, ("EVT_FWD_LEFT_INBD_TERR_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 322, ("EVT_FWD_LEFT_PANEL_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3220, ("EVT_FWD_LEFT_FLOOD_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 288, ("EVT_FWD_RIGHT_FOOT_HEATER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 289, ("EVT_FWD_RIGHT_SHOULDER_HEATER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 285, ("EVT_FWD_RIGHT_PANEL_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2850, ("EVT_FWD_RIGHT_FLOOD_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 286, ("EVT_FWD_RIGHT_INBD_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2860, ("EVT_FWD_RIGHT_INBD_TERR_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 287, ("EVT_FWD_RIGHT_OUTBD_BRIGHT_CONTROL")));
            // Captain's EFIS block. The radio-baro minimums entry and EVT_EFIS_CPT_FIRST both use
            // offset 181, so two names map to the same number 69813. FIRST marks the bottom of
            // this block's range and is not a separate control.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 181, ("EVT_EFIS_CPT_MINIMUMS_RADIO_BARO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 181, ("EVT_EFIS_CPT_FIRST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 182, ("EVT_EFIS_CPT_MINIMUMS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 183, ("EVT_EFIS_CPT_MINIMUMS_RST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 184, ("EVT_EFIS_CPT_VOR_ADF_SELECTOR_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 185, ("EVT_EFIS_CPT_MODE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 186, ("EVT_EFIS_CPT_MODE_CTR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 187, ("EVT_EFIS_CPT_RANGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 188, ("EVT_EFIS_CPT_RANGE_TFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 189, ("EVT_EFIS_CPT_VOR_ADF_SELECTOR_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 190, ("EVT_EFIS_CPT_BARO_IN_HPA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 191, ("EVT_EFIS_CPT_BARO")));
            // Captain's EFIS offsets rise one per entry from 181 to 201. Each has a single-digit
            // step and no four-digit variant, so the block fills 21 consecutive numbers.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 192, ("EVT_EFIS_CPT_BARO_STD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 193, ("EVT_EFIS_CPT_FPV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 194, ("EVT_EFIS_CPT_MTRS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 195, ("EVT_EFIS_CPT_WXR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 196, ("EVT_EFIS_CPT_STA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 197, ("EVT_EFIS_CPT_WPT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 198, ("EVT_EFIS_CPT_ARPT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 199, ("EVT_EFIS_CPT_DATA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 200, ("EVT_EFIS_CPT_POS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 201, ("EVT_EFIS_CPT_TERR")));
            // EVT_EFIS_CPT_LAST repeats the terrain entry's offset 201. A check of first <= n <=
            // last with these two markers therefore covers 69813 through 69833, the 21 numbers
            // used by this block.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 201, ("EVT_EFIS_CPT_LAST")));
            // First officer's EFIS block, set up like the captain's. Radio-baro minimums and
            // EVT_EFIS_FO_FIRST share 248. Each offset here mirrors the captain's shifted by 67,
            // for example minimums at 182 for the captain and 249 for the first officer.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 248, ("EVT_EFIS_FO_MINIMUMS_RADIO_BARO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 248, ("EVT_EFIS_FO_FIRST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 249, ("EVT_EFIS_FO_MINIMUMS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 250, ("EVT_EFIS_FO_MINIMUMS_RST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 251, ("EVT_EFIS_FO_VOR_ADF_SELECTOR_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 252, ("EVT_EFIS_FO_MODE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 253, ("EVT_EFIS_FO_MODE_CTR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 254, ("EVT_EFIS_FO_RANGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 255, ("EVT_EFIS_FO_RANGE_TFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 256, ("EVT_EFIS_FO_VOR_ADF_SELECTOR_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 257, ("EVT_EFIS_FO_BARO_IN_HPA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 258, ("EVT_EFIS_FO_BARO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 259, ("EVT_EFIS_FO_BARO_STD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 260, ("EVT_EFIS_FO_FPV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 261, ("EVT_EFIS_FO_MTRS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 262, ("EVT_EFIS_FO_WXR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 263, ("EVT_EFIS_FO_STA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 264, ("EVT_EFIS_FO_WPT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 265, ("EVT_EFIS_FO_ARPT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2661, ("EVT_EFIS_FO_DATA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 267, ("EVT_EFIS_FO_POS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 268, ("EVT_EFIS_FO_TERR")));
            // EVT_EFIS_FO_LAST repeats the terrain entry's offset 268, the upper marker for this
            // block. It matches the captain's 201 plus 67.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 268, ("EVT_EFIS_FO_LAST")));
            // Mode control panel. The switches take offsets between 202 and 230, with the left
            // flight director at 202 and the right at 230 forming the ends of the run. Selectors
            // and push actions take four-digit values further down.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 202, ("EVT_MCP_FD_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 203, ("EVT_MCP_AP_L_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 204, ("EVT_MCP_AT_ARM_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 205, ("EVT_MCP_AT_ARM_SWITCH_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 206, ("EVT_MCP_CLB_CON_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 207, ("EVT_MCP_AT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 208, ("EVT_MCP_IAS_MACH_SWITCH")));
            // The speed selector takes 210 and its push action 2100. No entry here takes 209.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 210, ("EVT_MCP_SPEED_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2100, ("EVT_MCP_SPEED_PUSH_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 211, ("EVT_MCP_LNAV_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 212, ("EVT_MCP_VNAV_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 213, ("EVT_MCP_LVL_CHG_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 214, ("EVT_MCP_DISENGAGE_BAR")));
            // Heading and track controls: the track switch at 216, the heading push at 218, and
            // the selector and bank angle at 2180 and 2181, stored as 71812 and 71813. The hold
            // switch continues the two-digit run at 219.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 216, ("EVT_MCP_HDG_TRK_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 218, ("EVT_MCP_HEADING_PUSH_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2180, ("EVT_MCP_HEADING_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2181, ("EVT_MCP_BANK_ANGLE_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 219, ("EVT_MCP_HDG_HOLD_SWITCH")));
            // Vertical speed controls take 220, 222 and 223. The altitude selector and its push
            // take 2250 and 2251. The increment selector and hold switch return to 225 and 226.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 220, ("EVT_MCP_VS_FPA_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 222, ("EVT_MCP_VS_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 223, ("EVT_MCP_VS_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2250, ("EVT_MCP_ALTITUDE_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2251, ("EVT_MCP_ALTITUDE_PUSH_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 225, ("EVT_MCP_ALT_INCR_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 226, ("EVT_MCP_ALT_HOLD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 227, ("EVT_MCP_LOC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 228, ("EVT_MCP_APP_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 229, ("EVT_MCP_AP_R_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 230, ("EVT_MCP_FD_SWITCH_R")));
            // The TOGA screw entries take 5001 and 5002, stored as 74633 and 74634. They are
            // listed with the MCP entries, but their numbers are far from the 202–230 run.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5001, ("EVT_MCP_TOGA_SCREW_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5002, ("EVT_MCP_TOGA_SCREW_R")));
            // Display select panel buttons take one offset each, consecutively from 231 to 247.
            // There is no gap in this run, so it can be treated as a contiguous block of 17
            // numbers.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 231, ("EVT_DSP_L_INBD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 232, ("EVT_DSP_R_INBD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 233, ("EVT_DSP_LWR_CTR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 234, ("EVT_DSP_ENG_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 235, ("EVT_DSP_STAT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 236, ("EVT_DSP_ELEC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 237, ("EVT_DSP_HYD_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 238, ("EVT_DSP_FUEL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 239, ("EVT_DSP_AIR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 240, ("EVT_DSP_DOOR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 241, ("EVT_DSP_GEAR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 242, ("EVT_DSP_FCTL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 243, ("EVT_DSP_CAM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 244, ("EVT_DSP_CHKL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 245, ("EVT_DSP_COMM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 246, ("EVT_DSP_NAV_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 247, ("EVT_DSP_CANC_RCL_SWITCH")));
            // Master warning reset takes 177 on the left and 272 on the right. The data link
            // buttons take 178–180 on the left and 269–271 on the right, a shift of 91 per button,
            // as with ACPT at 178 and 269.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 177, ("EVT_MASTER_WARNING_RESET_LEFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 272, ("EVT_MASTER_WARNING_RESET_RIGHT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 178, ("EVT_DATA_LINK_ACPT_LEFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 179, ("EVT_DATA_LINK_CANC_LEFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 180, ("EVT_DATA_LINK_RJCT_LEFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 269, ("EVT_DATA_LINK_ACPT_RIGHT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 270, ("EVT_DATA_LINK_CANC_RIGHT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 271, ("EVT_DATA_LINK_RJCT_RIGHT")));
            // Left clock, map light and microphone take 165–167, and the right ones 273–275. Each
            // pull action appends a 1: 1661 on the left, 2741 on the right. The chart and
            // worktable lights further down take 1105 to 1108.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 165, ("EVT_CLOCK_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 166, ("EVT_MAP_LIGHT_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1661, ("EVT_MAP_LIGHT_L_PULL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 167, ("EVT_GLARESHIELD_MIC_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 273, ("EVT_GLARESHIELD_MIC_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 274, ("EVT_MAP_LIGHT_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 2741, ("EVT_MAP_LIGHT_R_PULL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 275, ("EVT_CLOCK_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1107, ("EVT_CHART_LIGHT_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1108, ("EVT_CHART_LIGHT_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1105, ("EVT_WORKTABLE_LIGHT_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1106, ("EVT_WORKTABLE_LIGHT_R")));
            // Left CDU keys, offsets 328 to 400. These lines matter beyond their own entries,
            // because the right and centre CDU blocks below pass these exact name strings to
            // getEvtVal. Renaming any left-CDU entry changes what the matching derived line looks
            // up.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 328, ("EVT_CDU_L_L1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 329, ("EVT_CDU_L_L2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 330, ("EVT_CDU_L_L3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 331, ("EVT_CDU_L_L4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 332, ("EVT_CDU_L_L5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 333, ("EVT_CDU_L_L6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 334, ("EVT_CDU_L_R1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 335, ("EVT_CDU_L_R2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 336, ("EVT_CDU_L_R3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 337, ("EVT_CDU_L_R4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 338, ("EVT_CDU_L_R5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 339, ("EVT_CDU_L_R6")));
            // Function keys continue the single-step run: 340 for INIT_REF through 347 for HOLD.
            // After that, the PROG to NEXT_PAGE keys take 348 to 353.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 340, ("EVT_CDU_L_INIT_REF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 341, ("EVT_CDU_L_RTE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 342, ("EVT_CDU_L_DEP_ARR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 343, ("EVT_CDU_L_ALTN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 344, ("EVT_CDU_L_VNAV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 345, ("EVT_CDU_L_FIX")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 346, ("EVT_CDU_L_LEGS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 347, ("EVT_CDU_L_HOLD")));
            // The FMC communication key is outside the single-step run at 3471, stored as 73103.
            // The PROG key after it resumes the run at 348.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 3471, ("EVT_CDU_L_FMCCOMM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 348, ("EVT_CDU_L_PROG")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 349, ("EVT_CDU_L_EXEC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 350, ("EVT_CDU_L_MENU")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 351, ("EVT_CDU_L_NAV_RAD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 352, ("EVT_CDU_L_PREV_PAGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 353, ("EVT_CDU_L_NEXT_PAGE")));
            // Digit keys 1 to 9 take 354 to 362. DOT takes 363 between them and 0, which takes
            // 364. PLUS_MINUS follows at 365.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 354, ("EVT_CDU_L_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 355, ("EVT_CDU_L_2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 356, ("EVT_CDU_L_3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 357, ("EVT_CDU_L_4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 358, ("EVT_CDU_L_5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 359, ("EVT_CDU_L_6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 360, ("EVT_CDU_L_7")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 361, ("EVT_CDU_L_8")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 362, ("EVT_CDU_L_9")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 363, ("EVT_CDU_L_DOT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 364, ("EVT_CDU_L_0")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 365, ("EVT_CDU_L_PLUS_MINUS")));
            // Letter keys take one offset each in alphabetical order: A at 366 through Z at 391,
            // 26 keys. A letter's offset is therefore 366 plus its position counted from zero, for
            // example K at 376.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 366, ("EVT_CDU_L_A")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 367, ("EVT_CDU_L_B")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 368, ("EVT_CDU_L_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 369, ("EVT_CDU_L_D")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 370, ("EVT_CDU_L_E")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 371, ("EVT_CDU_L_F")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 372, ("EVT_CDU_L_G")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 373, ("EVT_CDU_L_H")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 374, ("EVT_CDU_L_I")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 375, ("EVT_CDU_L_J")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 376, ("EVT_CDU_L_K")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 377, ("EVT_CDU_L_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 378, ("EVT_CDU_L_M")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 379, ("EVT_CDU_L_N")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 380, ("EVT_CDU_L_O")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 381, ("EVT_CDU_L_P")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 382, ("EVT_CDU_L_Q")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 383, ("EVT_CDU_L_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 384, ("EVT_CDU_L_S")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 385, ("EVT_CDU_L_T")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 386, ("EVT_CDU_L_U")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 387, ("EVT_CDU_L_V")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 388, ("EVT_CDU_L_W")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 389, ("EVT_CDU_L_X")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 390, ("EVT_CDU_L_Y")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 391, ("EVT_CDU_L_Z")));
            // SPACE, DEL, SLASH and CLR take 392 to 395. Brightness jumps to 400, so no left CDU
            // key takes 396 to 399.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 392, ("EVT_CDU_L_SPACE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 393, ("EVT_CDU_L_DEL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 394, ("EVT_CDU_L_SLASH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 395, ("EVT_CDU_L_CLR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 400, ("EVT_CDU_L_BRITENESS")));
            // Anchor of the right CDU block, given as a literal 401. The offset line right after
            // it is computed from this entry and from EVT_CDU_L_L1, so this line must stay above
            // it.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 401, ("EVT_CDU_R_L1")));
            // Per-unit offset for the right CDU. It subtracts the getEvtVal results for two names
            // added earlier. Those entries were given 69632 + 401 and 69632 + 328, whose
            // difference is 73 because the base cancels. This entry's own number is therefore the
            // bare 73, not a base-relative value. The lines below name it and must come after it.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("EVT_CDU_R_L1") - getEvtVal("EVT_CDU_L_L1")), ("CDU_EVT_OFFSET_R")));
            // Each right CDU key from here on is CDU_EVT_OFFSET_R plus the matching left key. For
            // L2 that is 73 + (69632 + 329) = 70034, which is offset 402, one above the R_L1
            // anchor. The right line-select keys therefore run from 402 to 412, mirroring the left
            // 329 to 339.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L2")), ("EVT_CDU_R_L2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L3")), ("EVT_CDU_R_L3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L4")), ("EVT_CDU_R_L4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L5")), ("EVT_CDU_R_L5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L6")), ("EVT_CDU_R_L6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R1")), ("EVT_CDU_R_R1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R2")), ("EVT_CDU_R_R2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R3")), ("EVT_CDU_R_R3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R4")), ("EVT_CDU_R_R4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R5")), ("EVT_CDU_R_R5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R6")), ("EVT_CDU_R_R6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_INIT_REF")), ("EVT_CDU_R_INIT_REF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_RTE")), ("EVT_CDU_R_RTE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_DEP_ARR")), ("EVT_CDU_R_DEP_ARR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_ALTN")), ("EVT_CDU_R_ALTN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_VNAV")), ("EVT_CDU_R_VNAV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_FIX")), ("EVT_CDU_R_FIX")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_LEGS")), ("EVT_CDU_R_LEGS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_HOLD")), ("EVT_CDU_R_HOLD")));
            // The right FMC communication key is given a literal 4201, not computed from the
            // offset. Adding 73 to the left key's 3471 would give 3544, a different number, so
            // this key does not line up with its left counterpart the way the other right keys do.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4201, ("EVT_CDU_R_FMCCOMM")));
            // PROG through NEXT_PAGE go back to the offset sum: 348 + 73 = 421 through 353 + 73 =
            // 426.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_PROG")), ("EVT_CDU_R_PROG")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_EXEC")), ("EVT_CDU_R_EXEC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_MENU")), ("EVT_CDU_R_MENU")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_NAV_RAD")), ("EVT_CDU_R_NAV_RAD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_PREV_PAGE")), ("EVT_CDU_R_PREV_PAGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_NEXT_PAGE")), ("EVT_CDU_R_NEXT_PAGE")));
            // Right digit keys: 354 + 73 = 427 for 1, up to 364 + 73 = 437 for 0. DOT keeps its
            // place between 9 and 0 at 436, because it mirrors the left layout.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_1")), ("EVT_CDU_R_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_2")), ("EVT_CDU_R_2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_3")), ("EVT_CDU_R_3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_4")), ("EVT_CDU_R_4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_5")), ("EVT_CDU_R_5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_6")), ("EVT_CDU_R_6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_7")), ("EVT_CDU_R_7")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_8")), ("EVT_CDU_R_8")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_9")), ("EVT_CDU_R_9")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_DOT")), ("EVT_CDU_R_DOT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_0")), ("EVT_CDU_R_0")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_PLUS_MINUS")), ("EVT_CDU_R_PLUS_MINUS")));
            // Right letter keys: A is 366 + 73 = 439 and Z is 391 + 73 = 464. They stay
            // consecutive because the left letters are.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_A")), ("EVT_CDU_R_A")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_B")), ("EVT_CDU_R_B")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_C")), ("EVT_CDU_R_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_D")), ("EVT_CDU_R_D")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_E")), ("EVT_CDU_R_E")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_F")), ("EVT_CDU_R_F")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_G")), ("EVT_CDU_R_G")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_H")), ("EVT_CDU_R_H")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_I")), ("EVT_CDU_R_I")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_J")), ("EVT_CDU_R_J")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_K")), ("EVT_CDU_R_K")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_L")), ("EVT_CDU_R_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_M")), ("EVT_CDU_R_M")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_N")), ("EVT_CDU_R_N")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_O")), ("EVT_CDU_R_O")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_P")), ("EVT_CDU_R_P")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_Q")), ("EVT_CDU_R_Q")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_R")), ("EVT_CDU_R_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_S")), ("EVT_CDU_R_S")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_T")), ("EVT_CDU_R_T")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_U")), ("EVT_CDU_R_U")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_V")), ("EVT_CDU_R_V")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_W")), ("EVT_CDU_R_W")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_X")), ("EVT_CDU_R_X")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_Y")), ("EVT_CDU_R_Y")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_Z")), ("EVT_CDU_R_Z")));
            // SPACE to CLR give 465 to 468. Brightness is 400 + 73 = 473, so the same four-number
            // break as on the left (469 to 472) appears here.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_SPACE")), ("EVT_CDU_R_SPACE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_DEL")), ("EVT_CDU_R_DEL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_SLASH")), ("EVT_CDU_R_SLASH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_CLR")), ("EVT_CDU_R_CLR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_R") + getEvtVal("EVT_CDU_L_BRITENESS")), ("EVT_CDU_R_BRITENESS")));
            // Anchor of the centre CDU block, given as a literal 653 and stored as 70285. It sits
            // just above the engine fire handle entries at 651 and 652 further down.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 653, ("EVT_CDU_C_L1")));
            // Per-unit offset for the centre CDU, built the same way as the right one: (69632 +
            // 653) − (69632 + 328) = 325. Like CDU_EVT_OFFSET_R, this entry stores the bare
            // difference, 325, and it must stay above every line that names it.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("EVT_CDU_C_L1") - getEvtVal("EVT_CDU_L_L1")), ("CDU_EVT_OFFSET_C")));
            // Centre keys are CDU_EVT_OFFSET_C plus the matching left key. L2 gives 325 + 329 =
            // 654, so the line-select keys run from 654 to 664.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L2")), ("EVT_CDU_C_L2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L3")), ("EVT_CDU_C_L3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L4")), ("EVT_CDU_C_L4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L5")), ("EVT_CDU_C_L5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L6")), ("EVT_CDU_C_L6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R1")), ("EVT_CDU_C_R1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R2")), ("EVT_CDU_C_R2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R3")), ("EVT_CDU_C_R3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R4")), ("EVT_CDU_C_R4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R5")), ("EVT_CDU_C_R5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R6")), ("EVT_CDU_C_R6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_INIT_REF")), ("EVT_CDU_C_INIT_REF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_RTE")), ("EVT_CDU_C_RTE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_DEP_ARR")), ("EVT_CDU_C_DEP_ARR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_ALTN")), ("EVT_CDU_C_ALTN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_VNAV")), ("EVT_CDU_C_VNAV")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_FIX")), ("EVT_CDU_C_FIX")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_LEGS")), ("EVT_CDU_C_LEGS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_HOLD")), ("EVT_CDU_C_HOLD")));
            // The centre FMC communication key is a literal 6721. Computing it would give 3471 +
            // 325 = 3796, so this key is set apart from the offset pattern, as the right one is.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6721, ("EVT_CDU_C_FMCCOMM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_PROG")), ("EVT_CDU_C_PROG")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_EXEC")), ("EVT_CDU_C_EXEC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_MENU")), ("EVT_CDU_C_MENU")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_NAV_RAD")), ("EVT_CDU_C_NAV_RAD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_PREV_PAGE")), ("EVT_CDU_C_PREV_PAGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_NEXT_PAGE")), ("EVT_CDU_C_NEXT_PAGE")));
            // Centre digits: 354 + 325 = 679 for 1 through 364 + 325 = 689 for 0, with DOT at 688.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_1")), ("EVT_CDU_C_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_2")), ("EVT_CDU_C_2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_3")), ("EVT_CDU_C_3")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_4")), ("EVT_CDU_C_4")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_5")), ("EVT_CDU_C_5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_6")), ("EVT_CDU_C_6")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_7")), ("EVT_CDU_C_7")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_8")), ("EVT_CDU_C_8")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_9")), ("EVT_CDU_C_9")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_DOT")), ("EVT_CDU_C_DOT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_0")), ("EVT_CDU_C_0")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_PLUS_MINUS")), ("EVT_CDU_C_PLUS_MINUS")));
            // Centre letters run from A at 366 + 325 = 691 to Z at 391 + 325 = 716.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_A")), ("EVT_CDU_C_A")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_B")), ("EVT_CDU_C_B")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_C")), ("EVT_CDU_C_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_D")), ("EVT_CDU_C_D")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_E")), ("EVT_CDU_C_E")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_F")), ("EVT_CDU_C_F")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_G")), ("EVT_CDU_C_G")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_H")), ("EVT_CDU_C_H")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_I")), ("EVT_CDU_C_I")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_J")), ("EVT_CDU_C_J")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_K")), ("EVT_CDU_C_K")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_L")), ("EVT_CDU_C_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_M")), ("EVT_CDU_C_M")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_N")), ("EVT_CDU_C_N")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_O")), ("EVT_CDU_C_O")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_P")), ("EVT_CDU_C_P")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_Q")), ("EVT_CDU_C_Q")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_R")), ("EVT_CDU_C_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_S")), ("EVT_CDU_C_S")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_T")), ("EVT_CDU_C_T")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_U")), ("EVT_CDU_C_U")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_V")), ("EVT_CDU_C_V")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_W")), ("EVT_CDU_C_W")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_X")), ("EVT_CDU_C_X")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_Y")), ("EVT_CDU_C_Y")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_Z")), ("EVT_CDU_C_Z")));
            // SPACE to CLR give 717 to 720, and brightness gives 400 + 325 = 725. That keeps the
            // centre block below the flight control trim entries, which start at 727.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_SPACE")), ("EVT_CDU_C_SPACE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_DEL")), ("EVT_CDU_C_DEL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_SLASH")), ("EVT_CDU_C_SLASH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_CLR")), ("EVT_CDU_C_CLR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", (getEvtVal("CDU_EVT_OFFSET_C") + getEvtVal("EVT_CDU_L_BRITENESS")), ("EVT_CDU_C_BRITENESS")));
            // Pedestal display controls take 478 to 484, plus 4811 for the lower terrain
            // brightness. The right cursor control entries take 489 to 491, listed in the reverse
            // order of the left ones.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 478, ("EVT_PED_DSPL_CTRL_SOURCE_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 479, ("EVT_PED_EICAS_EVENT_RCD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 480, ("EVT_PED_UPPER_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 481, ("EVT_PED_LOWER_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4811, ("EVT_PED_LOWER_TERR_BRIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 482, ("EVT_PED_L_CCD_SIDE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 483, ("EVT_PED_L_CCD_INBD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 484, ("EVT_PED_L_CCD_LWR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 489, ("EVT_PED_R_CCD_LWR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 490, ("EVT_PED_R_CCD_INBD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 491, ("EVT_PED_R_CCD_SIDE")));
            // Engine fire handles take 651 and 652. Their bottom and unlock actions append a
            // digit: 6511 and 6512 for engine 1, 6521 and 6522 for engine 2.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 651, ("EVT_FIRE_HANDLE_ENGINE_1_TOP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6511, ("EVT_FIRE_HANDLE_ENGINE_1_BOTTOM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6512, ("EVT_FIRE_UNLOCK_SWITCH_ENGINE_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 652, ("EVT_FIRE_HANDLE_ENGINE_2_TOP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6521, ("EVT_FIRE_HANDLE_ENGINE_2_BOTTOM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 6522, ("EVT_FIRE_UNLOCK_SWITCH_ENGINE_2")));
            // Alternate flaps take 510 to 512, and the engine start levers 520 and 521. The
            // control stand entries further down fill most of the 496–521 range between them.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 510, ("EVT_ALTN_FLAPS_ARM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 511, ("EVT_ALTN_FLAPS_ARM_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 512, ("EVT_ALTN_FLAPS_POS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 520, ("EVT_CONTROL_STAND_ENG1_START_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 521, ("EVT_CONTROL_STAND_ENG2_START_LEVER")));
            // The first COM1 panel control is at 525. The START_RANGE entry on the next line
            // copies this number through getEvtVal, so it must stay below this line.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 525, ("EVT_COM1_HF_SENSOR_KNOB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM1_HF_SENSOR_KNOB"), ("EVT_COM1_START_RANGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 526, ("EVT_COM1_TRANSFER_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 527, ("EVT_COM1_OUTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 528, ("EVT_COM1_INNER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 529, ("EVT_COM1_VHFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 530, ("EVT_COM1_VHFC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 531, ("EVT_COM1_VHFR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 532, ("EVT_COM1_PNL_OFF_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 533, ("EVT_COM1_HFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 534, ("EVT_COM1_AM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 535, ("EVT_COM1_HFR_SWITCH")));
            // COM1_END_RANGE copies the HFR switch number, 535. With START_RANGE at 525, the pair
            // covers 11 numbers, 69657 through 69667, which are exactly the 11 COM1 controls
            // listed above.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM1_HFR_SWITCH"), ("EVT_COM1_END_RANGE")));
            // The COM2 panel is numbered in the reverse order of COM1: HFR at 792, up to the HF
            // sensor knob at 802. START_RANGE therefore copies HFR, the lowest number here, on the
            // next line.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 792, ("EVT_COM2_HFR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM2_HFR_SWITCH"), ("EVT_COM2_START_RANGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 793, ("EVT_COM2_AM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 794, ("EVT_COM2_HFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 795, ("EVT_COM2_PNL_OFF_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 796, ("EVT_COM2_VHFR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 797, ("EVT_COM2_VHFC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 798, ("EVT_COM2_VHFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 799, ("EVT_COM2_INNER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 800, ("EVT_COM2_OUTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 801, ("EVT_COM2_TRANSFER_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 802, ("EVT_COM2_HF_SENSOR_KNOB")));
            // COM2_END_RANGE copies the HF sensor knob, 802. So for COM2 the range markers are
            // tied to the opposite controls from COM1, but the start is still the lower number.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM2_HF_SENSOR_KNOB"), ("EVT_COM2_END_RANGE")));
            // COM3 follows the COM1 order, from the HF sensor knob at 596 to HFR at 606. The outer
            // and inner selectors are listed in swapped order relative to their offsets, 599 and
            // 598.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 596, ("EVT_COM3_HF_SENSOR_KNOB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM3_HF_SENSOR_KNOB"), ("EVT_COM3_START_RANGE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 597, ("EVT_COM3_TRANSFER_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 599, ("EVT_COM3_OUTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 598, ("EVT_COM3_INNER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 600, ("EVT_COM3_VHFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 601, ("EVT_COM3_VHFC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 602, ("EVT_COM3_VHFR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 603, ("EVT_COM3_PNL_OFF_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 604, ("EVT_COM3_HFL_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 605, ("EVT_COM3_AM_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 606, ("EVT_COM3_HFR_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_COM3_HFR_SWITCH"), ("EVT_COM3_END_RANGE")));
            // Captain's audio panel: microphone selects at 536–541 and 555–558, receivers at
            // 548–553 and 564–568, and other controls up to 575. Several numbers inside the span,
            // such as 542 to 547, have no entry.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 536, ("EVT_ACP_CAPT_MIC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 537, ("EVT_ACP_CAPT_MIC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 538, ("EVT_ACP_CAPT_MIC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 539, ("EVT_ACP_CAPT_MIC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 540, ("EVT_ACP_CAPT_MIC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 541, ("EVT_ACP_CAPT_MIC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 555, ("EVT_ACP_CAPT_MIC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 556, ("EVT_ACP_CAPT_MIC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 557, ("EVT_ACP_CAPT_MIC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 558, ("EVT_ACP_CAPT_MIC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 548, ("EVT_ACP_CAPT_REC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 549, ("EVT_ACP_CAPT_REC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 550, ("EVT_ACP_CAPT_REC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 551, ("EVT_ACP_CAPT_REC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 552, ("EVT_ACP_CAPT_REC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 553, ("EVT_ACP_CAPT_REC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 565, ("EVT_ACP_CAPT_REC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 566, ("EVT_ACP_CAPT_REC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 567, ("EVT_ACP_CAPT_REC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 568, ("EVT_ACP_CAPT_REC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 564, ("EVT_ACP_CAPT_REC_SPKR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 571, ("EVT_ACP_CAPT_REC_VORADF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 573, ("EVT_ACP_CAPT_REC_APP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 554, ("EVT_ACP_CAPT_MIC_INT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 572, ("EVT_ACP_CAPT_FILTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 569, ("EVT_ACP_CAPT_VOR_ADF_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 575, ("EVT_ACP_CAPT_APP_SELECTOR")));
            // FIRST copies the VHF-left mic number, 536, and LAST copies the approach selector,
            // 575. Every captain ACP entry above lies between them, so a range check on the two
            // markers matches all of them.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_CAPT_MIC_VHFL"), ("EVT_ACP_CAPT_FIRST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_CAPT_APP_SELECTOR"), ("EVT_ACP_CAPT_LAST")));
            // The first officer's audio panel is numbered downward from the VHF-left mic at 791.
            // The matching approach selector ends up at 752, so the order runs opposite to the
            // captain's panel.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 791, ("EVT_ACP_FO_MIC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 790, ("EVT_ACP_FO_MIC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 789, ("EVT_ACP_FO_MIC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 788, ("EVT_ACP_FO_MIC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 787, ("EVT_ACP_FO_MIC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 786, ("EVT_ACP_FO_MIC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 772, ("EVT_ACP_FO_MIC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 771, ("EVT_ACP_FO_MIC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 770, ("EVT_ACP_FO_MIC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 769, ("EVT_ACP_FO_MIC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 779, ("EVT_ACP_FO_REC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 778, ("EVT_ACP_FO_REC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 777, ("EVT_ACP_FO_REC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 776, ("EVT_ACP_FO_REC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 775, ("EVT_ACP_FO_REC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 774, ("EVT_ACP_FO_REC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 762, ("EVT_ACP_FO_REC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 761, ("EVT_ACP_FO_REC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 760, ("EVT_ACP_FO_REC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 759, ("EVT_ACP_FO_REC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 763, ("EVT_ACP_FO_REC_SPKR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 756, ("EVT_ACP_FO_REC_VORADF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 754, ("EVT_ACP_FO_REC_APP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 773, ("EVT_ACP_FO_MIC_INT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 755, ("EVT_ACP_FO_FILTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 758, ("EVT_ACP_FO_VOR_ADF_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 752, ("EVT_ACP_FO_APP_SELECTOR")));
            // Because the numbering is reversed, FIRST copies the approach selector at 752 and
            // LAST copies the VHF-left mic at 791. FIRST is still the lower bound, but it is tied
            // to the opposite control from the captain's marker.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_FO_APP_SELECTOR"), ("EVT_ACP_FO_FIRST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_FO_MIC_VHFL"), ("EVT_ACP_FO_LAST")));
            // Observer's audio panel, numbered upward like the captain's, from 607 for the
            // VHF-left mic to 646 for the approach selector.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 607, ("EVT_ACP_OBS_MIC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 608, ("EVT_ACP_OBS_MIC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 609, ("EVT_ACP_OBS_MIC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 610, ("EVT_ACP_OBS_MIC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 611, ("EVT_ACP_OBS_MIC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 612, ("EVT_ACP_OBS_MIC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 626, ("EVT_ACP_OBS_MIC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 627, ("EVT_ACP_OBS_MIC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 628, ("EVT_ACP_OBS_MIC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 629, ("EVT_ACP_OBS_MIC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 619, ("EVT_ACP_OBS_REC_VHFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 620, ("EVT_ACP_OBS_REC_VHFC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 621, ("EVT_ACP_OBS_REC_VHFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 622, ("EVT_ACP_OBS_REC_FLT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 623, ("EVT_ACP_OBS_REC_CAB")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 624, ("EVT_ACP_OBS_REC_PA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 636, ("EVT_ACP_OBS_REC_HFL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 637, ("EVT_ACP_OBS_REC_HFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 638, ("EVT_ACP_OBS_REC_SAT1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 639, ("EVT_ACP_OBS_REC_SAT2")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 635, ("EVT_ACP_OBS_REC_SPKR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 642, ("EVT_ACP_OBS_REC_VORADF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 644, ("EVT_ACP_OBS_REC_APP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 625, ("EVT_ACP_OBS_MIC_INT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 643, ("EVT_ACP_OBS_FILTER_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 640, ("EVT_ACP_OBS_VOR_ADF_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 646, ("EVT_ACP_OBS_APP_SELECTOR")));
            // The observer markers copy 607 and 646. Every observer ACP entry above falls within
            // that span, matching the way the captain's markers were set.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_OBS_MIC_VHFL"), ("EVT_ACP_OBS_FIRST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_ACP_OBS_APP_SELECTOR"), ("EVT_ACP_OBS_LAST")));
            // Weather radar. The left-side buttons take 576 to 580, the shared AUTO, L/R and TEST
            // take 583 to 585, and the right buttons take 588 to 592. The tilt and gain knobs fill
            // 581, 582, 586 and 587.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 576, ("EVT_WXR_L_TFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 577, ("EVT_WXR_L_WX")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 578, ("EVT_WXR_L_WX_T")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 579, ("EVT_WXR_L_MAP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 580, ("EVT_WXR_L_GC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 583, ("EVT_WXR_AUTO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 584, ("EVT_WXR_L_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 585, ("EVT_WXR_TEST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 588, ("EVT_WXR_R_TFR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 589, ("EVT_WXR_R_WX")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 590, ("EVT_WXR_R_WX_T")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 591, ("EVT_WXR_R_MAP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 592, ("EVT_WXR_R_GC")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 581, ("EVT_WXR_L_TILT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 582, ("EVT_WXR_L_GAIN_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 586, ("EVT_WXR_R_TILT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 587, ("EVT_WXR_R_GAIN_CONTROL")));
            // TCAS controls take 743 to 751 and append digits for extra functions: 7431 to 7434
            // for the above/below and absolute/relative buttons, and 7491 for test.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 743, ("EVT_TCAS_ALTSOURCE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7431, ("EVT_TCAS_L_ABV_BLW")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7432, ("EVT_TCAS_L_ABS_REL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7433, ("EVT_TCAS_R_ABV_BLW")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7434, ("EVT_TCAS_R_ABS_REL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 744, ("EVT_TCAS_KNOB_L_OUTER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 745, ("EVT_TCAS_KNOB_L_INNER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 746, ("EVT_TCAS_IDENT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 747, ("EVT_TCAS_KNOB_R_OUTER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 748, ("EVT_TCAS_KNOB_R_INNER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 749, ("EVT_TCAS_MODE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 7491, ("EVT_TCAS_TEST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 751, ("EVT_TCAS_XPNDR")));
            // The call panel switches take 1078 to 1083. The FIRST_SWITCH marker copies the ground
            // call at 1078, so it must come after that line.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1078, ("EVT_PED_CALL_GND")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_PED_CALL_GND"), ("EVT_PED_CALL_PANEL_FIRST_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1079, ("EVT_PED_CALL_CREW_REST")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1080, ("EVT_PED_CALL_SUPRNMRY")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1081, ("EVT_PED_CALL_CARGO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1082, ("EVT_PED_CALL_CARGO_AUDIO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1083, ("EVT_PED_CALL_MAIN_DK_ALERT")));
            // LAST_SWITCH copies the main-deck alert at 1083, so the two markers bound the six
            // call switches listed between them.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", getEvtVal("EVT_PED_CALL_MAIN_DK_ALERT"), ("EVT_PED_CALL_PANEL_LAST_SWITCH")));
            // Observer audio selector at 648, then flight control trims at 727 to 729. The trims
            // are stored as 70359 to 70361, just above the centre CDU brightness at 725.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 648, ("EVT_PED_OBS_AUDIO_SELECTOR")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 727, ("EVT_FCTL_AILERON_TRIM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 728, ("EVT_FCTL_RUDDER_TRIM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 729, ("EVT_FCTL_RUDDER_TRIM_CANCEL")));
            // Pedestal floor, panel and flood lights take 735 to 737. The evacuation switch,
            // guard, horn and test take 739 to 742.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 735, ("EVT_PED_FLOOR_LIGHTS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 736, ("EVT_PED_PANEL_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 737, ("EVT_PED_FLOOD_LIGHT_CONTROL")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 739, ("EVT_PED_EVAC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 740, ("EVT_PED_EVAC_SWITCH_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 741, ("EVT_PED_EVAC_HORN_SHUTOFF")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 742, ("EVT_PED_EVAC_TEST_SWITCH")));
            // The speed brake lever takes 498. Its fixed positions append a digit, 4981 to 4984,
            // stored as 74613 to 74616.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 498, ("EVT_CONTROL_STAND_SPEED_BRAKE_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4981, ("EVT_CONTROL_STAND_SPEED_BRAKE_LEVER_DOWN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4982, ("EVT_CONTROL_STAND_SPEED_BRAKE_LEVER_ARM")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4983, ("EVT_CONTROL_STAND_SPEED_BRAKE_LEVER_UP")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 4984, ("EVT_CONTROL_STAND_SPEED_BRAKE_LEVER_50")));
            // The flaps lever takes 507. Its seven detent entries, 0 through 30, take 5071 to 5077
            // in order, stored as 74703 to 74709.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 507, ("EVT_CONTROL_STAND_FLAPS_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5071, ("EVT_CONTROL_STAND_FLAPS_LEVER_0")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5072, ("EVT_CONTROL_STAND_FLAPS_LEVER_1")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5073, ("EVT_CONTROL_STAND_FLAPS_LEVER_5")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5074, ("EVT_CONTROL_STAND_FLAPS_LEVER_15")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5075, ("EVT_CONTROL_STAND_FLAPS_LEVER_20")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5076, ("EVT_CONTROL_STAND_FLAPS_LEVER_25")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 5077, ("EVT_CONTROL_STAND_FLAPS_LEVER_30")));
            // Pitch trim takes 496. Per-engine thrust controls come in blocks of four: reverse,
            // TOGA, forward and autothrottle disengage at 499 to 502 for engine 1 and 503 to 506
            // for engine 2. Each engine 2 control is therefore its engine 1 counterpart plus 4.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 496, ("EVT_CONTROL_STAND_ALT_PITCH_TRIM_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 499, ("EVT_CONTROL_STAND_REV_THRUST1_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 503, ("EVT_CONTROL_STAND_REV_THRUST2_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 501, ("EVT_CONTROL_STAND_FWD_THRUST1_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 505, ("EVT_CONTROL_STAND_FWD_THRUST2_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 502, ("EVT_CONTROL_STAND_AT1_DISENGAGE_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 506, ("EVT_CONTROL_STAND_AT2_DISENGAGE_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 500, ("EVT_CONTROL_STAND_TOGA1_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 504, ("EVT_CONTROL_STAND_TOGA2_SWITCH")));
            // The park brake takes 515. The stabilizer cutout guards and switches take 516 to 519,
            // with the guard listed before its switch each time.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 515, ("EVT_CONTROL_STAND_PARK_BRAKE_LEVER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 516, ("EVT_CONTROL_STAND_STABCUTOUT_SWITCH_C_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 517, ("EVT_CONTROL_STAND_STABCUTOUT_SWITCH_C")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 518, ("EVT_CONTROL_STAND_STABCUTOUT_SWITCH_R_GUARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 519, ("EVT_CONTROL_STAND_STABCUTOUT_SWITCH_R")));
            // Oxygen controls come in steps of three per station: test/reset at 1063, 1066, 1069
            // and 1072, and normal/emergency one higher at 1064, 1067, 1070 and 1073. No entry
            // takes 1065, 1068 or 1071.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1063, ("EVT_OXY_TEST_RESET_SWITCH_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1066, ("EVT_OXY_TEST_RESET_SWITCH_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1069, ("EVT_OXY_TEST_RESET_SWITCH_OBS_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1072, ("EVT_OXY_TEST_RESET_SWITCH_OBS_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1064, ("EVT_OXY_NORM_EMER_L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1067, ("EVT_OXY_NORM_EMER_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1070, ("EVT_OXY_NORM_EMER_OBS_R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1073, ("EVT_OXY_NORM_EMER_OBS_L")));
            // Yoke autopilot disconnect at 1084. The clickspot entries take 1101 to 1104 and 1112,
            // stored as 70733 to 70736 and 70744.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1084, ("EVT_YOKE_AP_DISC_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1101, ("EVT_CLICKSPOT_ISFD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1102, ("EVT_CLICKSPOT_STBY_ADI")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1103, ("EVT_CLICKSPOT_STBY_ASI")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1104, ("EVT_CLICKSPOT_STBY_ALTIMETER")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1112, ("EVT_CLICKSPOT_GMCS_ZOOM")));
            // Armrest switches take 1006 to 1009, just below the fuel to-remain pull at 1011.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1006, ("EVT_CA_ARMREST_LEFT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1007, ("EVT_CA_ARMREST_RIGHT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1008, ("EVT_FO_ARMREST_LEFT_SWITCH")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1009, ("EVT_FO_ARMREST_RIGHT_SWITCH")));
            // Toggle entries start a high range: 14000 gives 69632 + 14000 = 83632, and the five
            // toggles run to 14004.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14000, ("EVT_LDG_LIGHTS_TOGGLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14001, ("EVT_TURNOFF_LIGHTS_TOGGLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14002, ("EVT_COCKPIT_LIGHTS_TOGGLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14003, ("EVT_PANEL_LIGHTS_TOGGLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14004, ("EVT_FLOOD_LIGHTS_TOGGLE")));
            // Doors take 14011 to 14026 in order, and the autothrottle arm entry continues at
            // 14027. No entry takes 14005 to 14010.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14011, ("EVT_DOOR_1L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14012, ("EVT_DOOR_1R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14013, ("EVT_DOOR_2L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14014, ("EVT_DOOR_2R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14015, ("EVT_DOOR_3L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14016, ("EVT_DOOR_3R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14017, ("EVT_DOOR_4L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14018, ("EVT_DOOR_4R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14019, ("EVT_DOOR_5L")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14020, ("EVT_DOOR_5R")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14021, ("EVT_DOOR_CARGO_FWD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14022, ("EVT_DOOR_CARGO_AFT")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14023, ("EVT_DOOR_CARGO_BULK")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14024, ("EVT_DOOR_CARGO_MAIN")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14025, ("EVT_DOOR_FWD_ACCESS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14026, ("EVT_DOOR_EE_ACCESS")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14027, ("EVT_AT_ARM_SWITCHES")));
            // Window entries take 1012 to 1017, between the fuel to-remain pull at 1011 and the
            // tail valve entries much further down.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1012, ("EVT_DOOR_WINDOW_CA")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1013, ("EVT_DOOR_WINDOW_FO")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1014, ("EVT_WINDOW_CA_HANDLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1015, ("EVT_WINDOW_CA_CLIPBOARD")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1016, ("EVT_WINDOW_FO_HANDLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 1017, ("EVT_WINDOW_FO_CLIPBOARD")));
            // Set entries for MCP values take 14502 to 14507, stored as 84134 to 84139.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14502, ("EVT_MCP_IAS_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14503, ("EVT_MCP_MACH_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14504, ("EVT_MCP_HDGTRK_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14505, ("EVT_MCP_ALT_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14506, ("EVT_MCP_VS_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14507, ("EVT_MCP_FPA_SET")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14600, ("EVT_CTRL_ACCELERATION_DISABLE")));
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", THIRD_PARTY_EVENT_ID_MIN + 14600, ("EVT_CTRL_ACCELERATION_ENABLE")));
            // Written as 0 + 20000, so it stores 20000 with no base added. Like the two CDU offset
            // entries, this number lies below THIRD_PARTY_EVENT_ID_MIN's 69632.
            simEvents.Add(new SimConnectDefinitions.FlightSimEvent("PMDG_777_MSFS", 0+20000, ("EVT_2D_PANEL_OFFSET")));
        } 
    }
}
