/*
 * Builds two in-memory catalogues under the single group string "LeonardoSH_MD": a list of 429
 * events and a list of 38 variables. Each event pairs a name with a numeric id. Every variable
 * shares one prefix, unit and trailing flag, and differs only by name. The constructor fills both
 * lists in a fixed order, so an entry's index matches its order of appearance below. Both lists
 * are public, mutable fields, so every holder of an instance reads and can change the same two
 * lists. A nested struct describes a fixed 344-byte block that interop marshaling copies to and
 * from unmanaged memory.
 */
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.LeonardoSH
{
    /// <summary>
    /// Holds no state beyond the two lists and has no lookup helpers, so callers search the lists
    /// themselves. Each construction allocates fresh lists through the field initializers, so
    /// adding to or clearing one instance's lists leaves another instance untouched. Building a new
    /// instance repeats all 467 Add calls, so code that needs the catalogue often may prefer to
    /// keep one instance.
    /// </summary>
    public class LshMDMSFSEventList
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the Add calls below never
        /// meet a null list. Because the field is public and not readonly, assigning it another
        /// list, or null, replaces the event catalogue for every later reader of this instance.
        /// List keeps insertion order, so simEvents[0] is the first entry added below.
        /// </summary>
        public List<FlightSimEvent> simEvents = new List<FlightSimEvent>();
        /// <summary>
        /// Same lifetime rules as simEvents. Events and variables sit in separate lists, and no
        /// index in one refers to an index in the other.
        /// </summary>
        public List<FlightSimVariable> simVars = new List<FlightSimVariable>();

        /// <summary>
        /// Appends all 429 events first, then all 38 variables. Nothing checks for a repeated id or
        /// name, so adding an entry twice leaves two entries that a linear search would find in
        /// list order. The events are not sorted by id: the first four ids are 70121, 70120, 70119
        /// and 70130. A search by id must therefore scan, or sort a copy, rather than binary-search
        /// this list. The work grows linearly with the number of entries and happens once per
        /// instance.
        /// </summary>
        public LshMDMSFSEventList()
        {
            // Every event in this constructor passes the same group string, then an int id, then a
            // name. Renaming the group means changing every occurrence together. Worked example:
            // after construction, simEvents[0] holds id 70121 with name "MD_AP_HDG_VAR_INC". These
            // first three names lack the "KEY_" part that the following entries carry, and the
            // names are stored exactly as written, so any match by name must use the exact
            // spelling.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70121, "MD_AP_HDG_VAR_INC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70120, "MD_AP_MACH_VAR_INC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70119, "MD_AP_SPD_VAR_INC"));
            // Together with the three lines above, the INC/DEC entries cover ids 70119 to 70130
            // without a gap. The six INC ids run 70119 to 70124 and the six DEC ids run 70125 to
            // 70130, but the lines are ordered by name rather than by id. For example,
            // MD_KEY_AP_ALT_VIS_VAR_DEC is 70130 while its INC partner is 70124. Before adding a
            // twelfth-style pair here, check both sub-ranges for a free id.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70130, "MD_KEY_AP_ALT_VIS_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70124, "MD_KEY_AP_ALT_VIS_VAR_INC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70127, "MD_KEY_AP_HDG_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70129, "MD_KEY_AP_IAS_MACH_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70123, "MD_KEY_AP_IAS_MACH_VAR_INC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70126, "MD_KEY_AP_MACH_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70125, "MD_KEY_AP_SPD_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70128, "MD_KEY_AP_VSPEED_VAR_DEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70122, "MD_KEY_AP_VSPEED_VAR_INC"));
            // These two ids, 70630 and 70631, are the only ones above 70132 (PARKING_BRAKE_SET).
            // That leaves a gap of 498, so code that treats the ids as one dense range must allow
            // for it.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70630, "MD_KEY_LOAD_CFG"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70631, "MD_KEY_SYSTEM_INIT"));
            // The ids in this opening block jump around: 69991 here, then 70102, then 69746.
            // Entries that belong together by number are often far apart in the list.
            // SC_DISCONNECT (70102) sits here, while 70100 and 70101 (SC_CONNECT_AS_CM1/CM2) are
            // added near the end.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69991, "TCASSET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70102, "SC_DISCONNECT"));
            // ZFW_SET 69746, DH1_SET 69748 and DH2_SET 69749 leave room for 69744 (ZFW_TEST_SET)
            // and 69747 (GEAR_TEST_SET), which are added much further down. Because related ids
            // are scattered this way, search the whole list for an id before reusing it.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69746, "ZFW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69748, "DH1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69749, "DH2_SET"));
            // The three FMS ids here run 69758 to 69760 in a row. Other FMS names are spread
            // across the list: FMS_LSK_LEFT/RIGHT use 69756/69757, FMS_CLEAR uses 69789 and
            // FMS_PLUS_MINUS uses 69846.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69758, "FMS_FUNCTION"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69759, "FMS_ALPHA"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69760, "FMS_DELETE"));
            // The ten EOAP entries take consecutive ids in line order, from 69761 for EOAP_ELEC to
            // 69770 for EOAP_DOWN. An entry's id is 69761 plus its position in this run;
            // EOAP_CTRL, the fourth, is 69761 + 3 = 69764.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69761, "EOAP_ELEC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69762, "EOAP_ICE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69763, "EOAP_ENG"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69764, "EOAP_CTRL"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69765, "EOAP_MISC"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69766, "EOAP_HYD"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69767, "EOAP_MON"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69768, "EOAP_DOOR"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69769, "EOAP_UP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69770, "EOAP_DOWN"));
            // HYD_PUMP1 and HYD_PUMP2 take 69785 and 69786. HYD_PUMP_AUX (69787) and
            // HYD_PUMP_TRANS (69788) follow them numerically but are added about eighty lines
            // later. HYD_PUMP_TRANS_GUARD uses the unrelated 69981.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69784, "FU_RESET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69785, "HYD_PUMP1"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69786, "HYD_PUMP2"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69789, "FMS_CLEAR"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69790, "SELECT_ENGINE"));
            // CB_PUSHED and CB_TRIPPED form an adjacent pair, 69791 and 69792.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69791, "CB_PUSHED"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69792, "CB_TRIPPED"));
            // The EFIS2 entries mirror EFIS1 at an offset of 12: TEST 69907→69919, RANGE
            // 69911→69923, MODE 69912→69924. The same offset holds for the DIM and SHOW_* entries
            // added later (69908–69918 versus 69920–69930). EFIS1_NAV_RAD_SET and
            // EFIS2_NAV_RAD_SET break the pattern with 70010 and 70011. Keep the offset in mind
            // when adding a matching pair.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69907, "EFIS1_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69911, "EFIS1_RANGE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69912, "EFIS1_MODE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69919, "EFIS2_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69923, "EFIS2_RANGE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69924, "EFIS2_MODE"));
            // From PTT_SET down to MDVOICE_COMMAND the ids rise on every line, from 69972 to
            // 70118, but with wide gaps such as 70009 to 70058. Ids inside those gaps are used by
            // entries elsewhere in the list, so a gap here does not mean an id is free.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69972, "PTT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69974, "TOGGLE_EXIT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69995, "TOGGLE_SPEEDS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69999, "TOGGLE_YOKE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70008, "PMS_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70009, "PMS_KEY"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70058, "EGPWS_OVRD"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70098, "AP_DISCONNECT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70099, "HANDSET_CALL"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70107, "AT_DISCONNECT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70108, "MDMC_SWAP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70109, "MDZFW_KNOB"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70110, "MDSPEEDCHART_TOGGLE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70112, "MDEFB_HOME"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70115, "MDEFB_EVENT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70118, "MDVOICE_COMMAND"));
            // From this line down to PARKING_BRAKE_SET, each id is larger than the one on the line
            // before. That stretch is the only long ascending run in the list. The first twenty
            // entries, NAV1_FREQ_SET through AP_FD2_SET, take the unbroken ids 69633 to 69652.
            // NAV1_FREQ_SET is 69633, so AP_FD1_SET, the nineteenth, is 69633 + 18 = 69651.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69633, "NAV1_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69634, "NAV2_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69635, "ADF1_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69636, "ADF2_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69637, "ADF1_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69638, "ADF2_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69639, "ADF_TONE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69640, "ADF1_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69641, "ADF2_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69642, "LEFT_LDG_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69643, "RIGHT_LDG_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69644, "NOSE_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69645, "LEFT_FLOOD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69646, "RIGHT_FLOOD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69647, "WING_NACELLE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69648, "ANTI_COLLISION_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69649, "POS_STROBE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69650, "LOGO_LIGHTS_SET"));
            // The AP_* ids here (69651–69680) interleave with AP_* ids added far below. For
            // example, 69653 AP_SPD_VAR_SET and 69655 AP_SPD_MACH_SHOW come later, and 69657 and
            // 69661–69663 appear near the end. Inserting a new AP entry in this block does not
            // keep its ids contiguous with the others.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69651, "AP_FD1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69652, "AP_FD2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69665, "AP_AUTOTHROTTLE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69666, "AP_AUTOPILOT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69667, "AP_DFGS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69672, "AP_NAV_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69674, "AP_ILS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69675, "AP_AUTOLAND_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69678, "AP_VNAV_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69680, "AP_TURB_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69737, "ART_SWITCH_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69738, "ASSUMED_TEMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69739, "TRP_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69740, "TRP_MODE_SET"));
            // ZFW_TEST_SET (69744) and GEAR_TEST_SET (69747) fill in around ZFW_SET (69746) from
            // the opening block. Together they show that one id neighbourhood can be split across
            // lines hundreds apart.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69744, "ZFW_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69747, "GEAR_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69750, "MASTER_WARNING_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69751, "MASTER_CAUTION_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69752, "GS_INHIBIT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69753, "PUSH_STICKER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69754, "MAN_EPR1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69755, "MAN_EPR2_SET"));
            // FMS_LSK_LEFT and FMS_LSK_RIGHT take 69756 and 69757, directly below the FMS_FUNCTION
            // run (69758–69760) added near the top.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69756, "FMS_LSK_LEFT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69757, "FMS_LSK_RIGHT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69771, "TO_CG_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69772, "TO_FLAP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69773, "PRESS_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69774, "PRESS_WHEEL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69775, "RUDDER_CTRL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69776, "FUEL_XFEED_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69778, "TO_GA_SET"));
            // XPNDR_ATC_SET plus the three TCAS_* entries take the consecutive ids 69779 to 69782.
            // Other TCAS names use 69959, 69990 and 69991 elsewhere, so grouping by name prefix
            // does not give a numeric range.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69779, "XPNDR_ATC_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69780, "TCAS_STATUS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69781, "TCAS_RANGE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69782, "TCAS_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69783, "FF_FU_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69787, "HYD_PUMP_AUX"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69788, "HYD_PUMP_TRANS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69795, "MAINT_PHONE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69804, "MECH_CALL_SET"));
            // The five *_SW_SET entries from CADC to EFIS take 69806–69810. 69811
            // (RADIO_NAV_SW_SET) is added much later, and 69812 continues here with
            // ENGINE_SYNC_SET.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69806, "CADC_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69807, "FD_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69808, "AHRS_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69809, "FMS_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69810, "EFIS_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69812, "ENGINE_SYNC_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69813, "LEFT_CSD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69814, "RIGHT_CSD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69815, "CSD_TEMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69824, "GALLEY_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69832, "APU_DOORS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69833, "BATTERY_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69837, "IGNITION_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69846, "FMS_PLUS_MINUS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69854, "PITOT_METER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69862, "WIPER_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69863, "LIGHTS_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69867, "RATE_LIMIT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69868, "LDG_BARO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69869, "LDG_ALT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69870, "STBY_PRIMARY_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69879, "ATTENDANT_CALL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69886, "RESET_LOCKOUT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69890, "THNDR_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69894, "WNDSHR_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69896, "FLTREC_EVENT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69897, "FLTREC_INSERT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69900, "FLTREC_NUM_SET"));
            // CPT, FO and STBY baro entries are consecutive, 69901 to 69903, in that order.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69901, "CPT_BARO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69902, "FO_BARO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69903, "STBY_BARO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69904, "PNEU_XFEED1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69905, "PNEU_XFEED2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69908, "EFIS1_WX_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69909, "EFIS1_ND_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69910, "EFIS1_PFD_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69913, "EFIS1_SHOW_ADF1"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69914, "EFIS1_SHOW_ADF2"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69915, "EFIS1_SHOW_FIXES"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69916, "EFIS1_SHOW_DATA"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69917, "EFIS1_SHOW_APTS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69918, "EFIS1_SHOW_NAIDS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69920, "EFIS2_WX_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69921, "EFIS2_ND_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69922, "EFIS2_PFD_DIM"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69925, "EFIS2_SHOW_ADF1"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69926, "EFIS2_SHOW_ADF2"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69927, "EFIS2_SHOW_FIXES"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69928, "EFIS2_SHOW_DATA"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69929, "EFIS2_SHOW_APTS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69930, "EFIS2_SHOW_NAIDS"));
            // The RMI entries take 69945–69948, left then right for unit 1 and then unit 2, so
            // RMIn_LEFT is 69945 + 2·(n−1). The CHRONO mode/chr pairs use 69951–69954, and their
            // GMT entries use 70000/70001 further down.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69945, "RMI1_LEFT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69946, "RMI1_RIGHT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69947, "RMI2_LEFT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69948, "RMI2_RIGHT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69951, "CHRONO1_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69952, "CHRONO1_CHR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69953, "CHRONO2_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69954, "CHRONO2_CHR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69960, "WX_POWER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69961, "WX_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69973, "TRIM_BRAKE_SET"));
            // COM entries come in swap/freq pairs, listed from COM3 down to COM1. Within a pair,
            // the swap id is one less than the freq id. The swap id for COMn is 69975 + 2·(3−n),
            // so COM1_RADIO_SWAP is 69975 + 4 = 69979 and COM1_FREQ_SET is 69980.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69975, "COM3_RADIO_SWAP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69976, "COM3_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69977, "COM2_RADIO_SWAP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69978, "COM2_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69979, "COM1_RADIO_SWAP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69980, "COM1_FREQ_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69982, "BRAKE_TEMP_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69983, "BRAKE_TEMP_SEL"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69984, "SHOW_SAT_TAT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69985, "CM1_WINDOW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69986, "CM2_WINDOW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69987, "PILOT_POSITION_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69988, "AUTOBRAKE_ARM_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69989, "AUTOBRAKE_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69990, "TCAS_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69992, "FUELQTY_AB_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69994, "ASI_BUGS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69996, "TOGGLE_FLT_DOCS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69997, "OPT_FLAP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69998, "TOGGLE_VIEWS_SELECT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70000, "CHRONO1_GMT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70001, "CHRONO2_GMT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70002, "FLAP_LEVER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70007, "RESET_ACARS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70012, "ACARS_LOADSHEET_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70013, "PA_BUTTON_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70014, "AC_XTIE_RESET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70015, "PAX_MASK_REL"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70016, "NAV1_CRS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70017, "NAV2_CRS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70029, "EPR_SEL_SET"));
            // The four captain bugs take 70030–70033 and the FO bugs repeat them at an offset of 4
            // (70034–70037). The two WGO entries follow at 70038 and 70039. ASIFO_BUGk is 70034 +
            // k, so ASIFO_BUG2_SET is 70036.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70030, "ASICPT_BUG0_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70031, "ASICPT_BUG1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70032, "ASICPT_BUG2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70033, "ASICPT_BUG3_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70034, "ASIFO_BUG0_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70035, "ASIFO_BUG1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70036, "ASIFO_BUG2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70037, "ASIFO_BUG3_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70038, "ASICPT_WGO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70039, "ASIFO_WGO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70040, "VSI1_LIGHT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70041, "VSI2_LIGHT_SET"));
            // CM2's OXY entries repeat CM1's five in the same order (MODE, OXY, PWR, INT, PA),
            // offset by 5. CM1 uses 70046–70050 and CM2 uses 70051–70055, so CM2_OXY_INT is 70049
            // + 5 = 70054.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70046, "CM1_OXY_MODE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70047, "CM1_OXY_OXY"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70048, "CM1_OXY_PWR"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70049, "CM1_OXY_INT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70050, "CM1_OXY_PA"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70051, "CM2_OXY_MODE"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70052, "CM2_OXY_OXY"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70053, "CM2_OXY_PWR"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70054, "CM2_OXY_INT"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70055, "CM2_OXY_PA"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70056, "EGPWS_ON1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70057, "EGPWS_ON2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70059, "FMA1_RESET_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70060, "FMA2_RESET_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70061, "GEAR_PULLED_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70065, "CM1_AUTOBRAKE_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70066, "CM2_AUTOBRAKE_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70069, "XPNDR_IDENT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70070, "PMS_LIGHT_TEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70073, "CM1_SUNVISOR_FLIP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70074, "CM2_SUNVISOR_FLIP"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70075, "CM1_SUNVISOR_ROLL"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70076, "CM2_SUNVISOR_ROLL"));
            // The three SPEAKER entries take 70080–70082, one per CM number. The related
            // MIC_TX_DEST triple (70077–70079) and the AUDIO block (70089–70097) are added later,
            // the latter in groups of three per CM.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70080, "CM1_SPEAKER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70081, "CM2_SPEAKER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70082, "CM3_SPEAKER_SET"));
            // The six PRN entries are consecutive, 70083 to 70088, in the order shown.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70083, "PRN_PAPER_RMV"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70084, "PRN_PAPER_OFS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70085, "PRN_ONOFF_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70086, "PRN_PAPER_ADV"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70087, "PRN_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70088, "PRN_ALERT_RESET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70103, "SPEEDCHART_WGO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70111, "MDEFB_TOGGLE_ONOFF"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70113, "MDEFB_ALPHA_KEY"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70114, "MDPMS_ALPHA_KEY"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70117, "MDMC_CONNECT_OBS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70131, "BOTH_LDG_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70132, "PARKING_BRAKE_SET"));
            // 69632 is the lowest id in the list and sits one below NAV1_FREQ_SET. From here on
            // the ascending order of the previous run ends: the next lines go 70105, 70106, 70100,
            // 70101, 69955. Appending new entries at the end therefore does not disturb any
            // ordering a reader could rely on.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69632, "SHARED_COCKPIT_STATUS"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70105, "FUEL_SHUTOFF_ENG_1"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70106, "FUEL_SHUTOFF_ENG_2"));
            // These two, together with SC_DISCONNECT near the top, form the consecutive ids
            // 70100–70102.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70100, "SC_CONNECT_AS_CM1"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70101, "SC_CONNECT_AS_CM2"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69955, "ALT_CPT_BUG1_SET"));
            // The MIC_TX_DEST triple takes 70077–70079, one id below the SPEAKER triple, with CMn
            // at 70076 + n.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70077, "CM1_MIC_TX_DEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70078, "CM2_MIC_TX_DEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70079, "CM3_MIC_TX_DEST"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69981, "HYD_PUMP_TRANS_GUARD"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70116, "MDMC_CONNECT_LIS_OBS"));
            // This block supplies most of the AP_*_SET ids between 69653 and 69679 that the
            // earlier AP block skipped. 69655, 69657 and 69661–69663 still come later still. Look
            // across all three places before choosing an id near 69660.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69653, "AP_SPD_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69654, "AP_MACH_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69656, "AP_HDG_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69658, "AP_HDG_HOLD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69659, "AP_HDG_SEL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69660, "AP_VSPEED_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69664, "AP_ALT_ARM_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69668, "AP_FMS_OVRD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69669, "AP_SPD_SEL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69671, "AP_EPR_LIM_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69673, "AP_VOR_LOC_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69676, "AP_VERT_SPEED_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69677, "AP_IAS_MACH_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69679, "AP_ALT_HOLD_SET"));
            // The fire-related entries 69732–69736 are consecutive. They sit just below
            // ART_SWITCH_SET (69737) from the ascending run.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69732, "FIRE_HNDL_LEFT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69733, "FIRE_HNDL_RIGHT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69734, "LOOP_A_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69735, "LOOP_B_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69736, "FIRE_BELL_OFF_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69745, "AP_MACH_SEL_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69777, "GEAR_HORN_OFF_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69793, "GND_BUS_APU_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69794, "GND_BUS_EXT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69796, "FIRE_LOOP_ENG1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69797, "FIRE_LOOP_ENG2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69798, "FIRE_LOOP_APU_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69799, "CARGO_FIRE_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69800, "CARGO_FIRE_RESET_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69801, "CARGO_FIRE_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69802, "CARGO_FIRE_DSCH1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69803, "CARGO_FIRE_DSCH2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69805, "FLT_REC_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69811, "RADIO_NAV_SW_SET"));
            // The generator, APU, external-power and XTIE switch entries run 69816 to 69826 in
            // line order, except that 69824 belongs to GALLEY_SW_SET, which is added in the
            // ascending run above.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69816, "LEFT_GEN_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69817, "APU_GEN_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69818, "RIGHT_GEN_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69819, "AC_DC_METER_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69820, "LEFT_APU_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69821, "RIGHT_APU_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69822, "LEFT_EXT_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69823, "RIGHT_EXT_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69825, "AC_XTIE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69826, "DC_XTIE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69827, "APU_FIRE_AGENT1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69828, "APU_FIRE_AGENT2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69829, "APU_FIRE_CONT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69830, "APU_AIR_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69831, "APU_MASTER_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69834, "APU_NORM_ECON_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69835, "EMER_PWR_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69836, "START_PUMP_SW_SET"));
            // The AFT pumps take 69842–69844 and the FWD pumps take 69848–69850, in left, centre,
            // right order. Between them, 69846 is FMS_PLUS_MINUS from the earlier run.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69838, "FUEL_HEAT_LEFT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69839, "FUEL_HEAT_RIGHT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69840, "START_LEFT_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69841, "START_RIGHT_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69842, "LEFT_AFT_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69843, "CTR_AFT_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69844, "RIGHT_AFT_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69848, "LEFT_FWD_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69849, "CTR_FWD_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69850, "RIGHT_FWD_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69851, "EMER_LTS_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69852, "NO_SMOKE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69853, "SEAT_BELTS_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69855, "AIR_FOIL_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69856, "TAIL_DEICE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69861, "FLT_DK_DOOR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69864, "PULL_TO_DIM_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69865, "RAM_AIR_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69866, "AIR_COND_SHUTOFF_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69871, "CKPT_TEMP_AUTO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69872, "CKPT_TEMP_MAN_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69873, "CABIN_TEMP_AUTO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69874, "CABIN_TEMP_MAN_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69875, "LEFT_SUPPLY_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69876, "RIGHT_SUPPLY_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69877, "TEMP_SEL_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69878, "RADIO_RACK_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69880, "ATTND_CALL_RESET_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69881, "ANTI_SKID_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69882, "STALL_TEST_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69883, "YAW_DAMP_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69884, "MAX_SPD_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69885, "MACH_TRIM_COMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69887, "ICE_FOD_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69888, "OVHD_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69889, "OVHD_FLOOD_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69891, "CKPT_FLOOD_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69892, "CKT_BKR_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69893, "STBY_COMP_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69895, "GND_PROX_WARN_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69899, "FLOW_LT_TEST_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69931, "CPT_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69934, "CPT_FMA_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69935, "FO_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69938, "FO_FMA_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69939, "CNT_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69940, "CNT_FLOOD_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69941, "CNT_DIGITAL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69942, "PED_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69943, "FGCP_PANEL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69944, "FGCP_DIGITAL_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69949, "STBY_HOR_REF_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69950, "STBY_HOR_STATE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69957, "ALT_FO_BUG1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69959, "TCAS_FL_MODE_SET"));
            // The right-hand WX entries repeat the left-hand ones in the same order (GAIN, TILT,
            // TFR, MODE, GCS) at an offset of 5. WX_LEFT_TILT_SET is 69963, so WX_RIGHT_TILT_SET
            // is 69968.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69962, "WX_LEFT_GAIN_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69963, "WX_LEFT_TILT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69964, "WX_LEFT_TFR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69965, "WX_LEFT_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69966, "WX_LEFT_GCS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69967, "WX_RIGHT_GAIN_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69968, "WX_RIGHT_TILT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69969, "WX_RIGHT_TFR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69970, "WX_RIGHT_MODE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69971, "WX_RIGHT_GCS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70010, "EFIS1_NAV_RAD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70011, "EFIS2_NAV_RAD_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70042, "FLOOR_LTS_CPT_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70043, "FLOOR_LTS_FO_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70044, "CPT_STATIC_AIR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70045, "FO_STATIC_AIR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70071, "CM1_CMP_MIRROR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70072, "CM2_CMP_MIRROR_SET"));
            // The AUDIO entries come in groups of three per CM number (ADF1, ADF2, VOICE),
            // starting at 70089. CMn_AUDIO_ADF1_SET is 70089 + 3·(n−1), which gives 70095 for CM3.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70089, "CM1_AUDIO_ADF1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70090, "CM1_AUDIO_ADF2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70091, "CM1_AUDIO_VOICE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70092, "CM2_AUDIO_ADF1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70093, "CM2_AUDIO_ADF2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70094, "CM2_AUDIO_VOICE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70095, "CM3_AUDIO_ADF1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70096, "CM3_AUDIO_ADF2_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70097, "CM3_AUDIO_VOICE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69655, "AP_SPD_MACH_SHOW"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69932, "CPT_FLOOD_I_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69933, "CPT_FLOOD_O_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69936, "FO_FLOOD_I_LTS_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69937, "FO_FLOOD_O_LTS_SET"));
            // The four AUX pump entries are consecutive, 70003 to 70006: FWD A, FWD B, AFT A, AFT
            // B.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70003, "AUX_FWD_A_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70004, "AUX_FWD_B_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70005, "AUX_AFT_A_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70006, "AUX_AFT_B_PUMP_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70062, "MD_GEAR_REL_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69857, "WND_ANTI_FOG_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69858, "WND_ANTI_ICE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69859, "ENG1_ANTI_ICE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69860, "ENG2_ANTI_ICE_SW_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70067, "MD_LONG_TRIM_HANDLE_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70068, "MD_LONG_TRIM_TICK_SET"));
            // These four complete the AP_* ids between 69657 and 69663 that were skipped by both
            // earlier AP blocks.
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69657, "AP_HDG_LIM_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69661, "AP_IAS_MACH_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69662, "AP_ALT_VIS_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",69663, "AP_ALT_ARM_VAR_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70063, "MD_TOGGLE_CMD_TRC_EPR1_SET"));
            simEvents.Add(new FlightSimEvent("LeonardoSH_MD",70064, "MD_TOGGLE_CMD_TRC_EPR2_SET"));
            // Every variable passes six strings in the same order: group, "L:", name, "Number", an
            // empty string, "N". Only the name differs between lines. The names are added in
            // ascending alphabetical order, so inserting a new one at its sorted place keeps that
            // order. Worked example: simVars[0] is named "md_ipc_adf1_active_freq_khz".
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_adf1_active_freq_khz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_adf2_active_freq_khz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_alt", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_hdg", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_ias_mach", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_on", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_pitch", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_ap_vs", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_at_display_mach", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_at_mach", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_at_on", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_at_spd", "Number", "", "N"));
            // The unit string passed is "Number" even where the name ends in _mhz or _khz. The
            // unit argument is a fixed literal and is not derived from the name.
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_com1_active_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_com1_stby_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_com2_active_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_com2_stby_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_dfgs_on", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fd_on", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fma_arm_pitch_mode", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fma_arm_roll_mode", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fma_at_mode", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fma_pitch_mode", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fma_roll_mode", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fuelauxaft", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fuelauxfwd", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fuelcenter", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fuelleft", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fuelright", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_fueltotal", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_lowbattery", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_lowfuelpress", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_lowhydpress", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_lowpneupress", "Number", "", "N"));
            // The course and frequency variables for NAV1 and NAV2 sit next to each other because
            // of the alphabetical order, not because of any pairing in the code.
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_nav1_course", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_nav1_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_nav2_course", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_nav2_freq_mhz", "Number", "", "N"));
            simVars.Add(new FlightSimVariable("LeonardoSH_MD", "L:", "md_ipc_weight", "Number", "", "N"));
        }
        /// <summary>
        /// Sequential layout with Pack = 1 keeps fields in declaration order with no padding. With
        /// one inline byte array as the only field, the unmanaged size is 344 bytes, which is what
        /// Marshal.SizeOf reports for this type. The struct is nested, so outside code names it
        /// LshMDMSFSEventList.cduDataStruct. It holds no reference to the lists above. A default
        /// value of the struct leaves the managed cdu field null until something assigns or
        /// marshals into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct cduDataStruct
        {
            /// <summary>
            /// ByValArray with SizeConst = 344 stores the bytes inline in the struct rather than as
            /// a pointer, and U1 makes each element one unsigned byte. When marshaling reads from
            /// native memory it creates a 344-byte array. Changing SizeConst changes the struct's
            /// unmanaged size and how many bytes each marshaling copy moves.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 344, ArraySubType = UnmanagedType.U1)]
            public byte[] cdu;
        }
    }
}
