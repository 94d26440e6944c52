/*
 * Fills the evtDefs table, which maps numeric key IDs to the text names of key events. Each key is
 * built as KEY_ID_MIN plus a fixed offset. Initialize empties the table first, then adds entries
 * in rising offset order from 0 to 2031. Offsets that have no Add are simply absent, so looking up
 * their sum finds nothing; no placeholder is stored for them. A few values hold two names joined
 * by " or ", meaning that one key answers to both names.
 */
namespace TormeLia.SimConnectDefinitions
{
    public partial class EventIdList
    {
        /// <summary>
        /// Rebuilds the whole table in one pass. It takes no input and returns nothing, so its only
        /// effect is on evtDefs. Being private, it can be reached only from members of EventIdList.
        /// Every key is written as a sum, for example KEY_ID_MIN + 34 is stored with GEAR_TOGGLE.
        /// Because of this, a change to KEY_ID_MIN moves all entries together and no offset needs
        /// to change.
        /// </summary>
        private void Initialize()
        {
            // Emptying evtDefs first means a second call produces the same table instead of
            // stacking the same keys on top of the old ones. With a dictionary-style Add, which
            // rejects a key that is already present, skipping this step would make a repeat call
            // fail on the very first entry at KEY_ID_MIN. After this point the offsets only rise
            // up to 2031 and none is used twice, so no Add in this method collides with another.
            evtDefs.Clear();

            // Offset 0 is given the text NULL, so the lowest key resolves to a name rather than
            // being absent. A caller that tests for an absent entry will therefore not see
            // KEY_ID_MIN itself as absent.
            evtDefs.Add(KEY_ID_MIN, "NULL");
            // This value holds two event names in one string, separated by " or ", so the stored
            // text is not a single identifier. An exact comparison against REPLAY_STOP alone does
            // not match this entry. The same joined form recurs at offsets 43, 67, 248, 487 to 489
            // and 836.
            evtDefs.Add(KEY_ID_MIN + 1, "DEMO_STOP or REPLAY_STOP");
            // SELECT_1 through SELECT_4 sit on consecutive offsets, so SELECT_n is at offset 1 +
            // n. For example, SELECT_3 is stored at KEY_ID_MIN + 4.
            evtDefs.Add(KEY_ID_MIN + 2, "SELECT_1");
            evtDefs.Add(KEY_ID_MIN + 3, "SELECT_2");
            evtDefs.Add(KEY_ID_MIN + 4, "SELECT_3");
            evtDefs.Add(KEY_ID_MIN + 5, "SELECT_4");

            // Skip 6

            evtDefs.Add(KEY_ID_MIN + 7, "DEMO_RECORD_1_SEC");
            // Offsets 6 and 9 around this pair get no Add, so KEY_ID_MIN + 6 and KEY_ID_MIN + 9
            // are not keys of evtDefs after this method runs. The two DEMO_RECORD entries keep
            // their offsets 7 and 8 rather than closing the gap.
            evtDefs.Add(KEY_ID_MIN + 8, "DEMO_RECORD_5_SEC");

            // Skip 9

            evtDefs.Add(KEY_ID_MIN + 10, "MACRO_BEGIN");
            evtDefs.Add(KEY_ID_MIN + 11, "MACRO_END");
            evtDefs.Add(KEY_ID_MIN + 12, "MINUS");
            evtDefs.Add(KEY_ID_MIN + 13, "PLUS");
            evtDefs.Add(KEY_ID_MIN + 14, "ZOOM_1X");
            evtDefs.Add(KEY_ID_MIN + 15, "PANEL_SELECT_1");
            // Related names are spread far apart in this table, not grouped together. SOUND_TOGGLE
            // is at 16, SOUND_SET at 156, and SOUND_ON and SOUND_OFF at 526 and 527. Finding every
            // sound-related key therefore needs a scan by name, not a range of offsets.
            evtDefs.Add(KEY_ID_MIN + 16, "SOUND_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 17, "FULL_WINDOW_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 18, "ENGINE");
            evtDefs.Add(KEY_ID_MIN + 19, "SIM_RATE");
            // XPNDR at 20 is the first of many XPNDR names. Its digit increments are at 115 to
            // 118, the matching decrements at 919 to 922, XPNDR_SET at 179, and the XPNDR_IDENT
            // group at 1776 to 1779.
            evtDefs.Add(KEY_ID_MIN + 20, "XPNDR");
            evtDefs.Add(KEY_ID_MIN + 21, "SLEW_TOGGLE");
            // EGT at 22 has its general INC, DEC and SET entries at 496 to 498. The per-engine
            // triples start at 545 with a stride of 3, so EGTn_SET is at 544 + 3n. For example,
            // EGT2_SET is at 550.
            evtDefs.Add(KEY_ID_MIN + 22, "EGT");
            // SMOKE_TOGGLE at 23 and STROBES_TOGGLE at 24 are paired with ON, OFF and SET triples
            // much later. SMOKE_ON is at 513 and STROBES_ON at 516, each followed by its OFF and
            // SET.
            evtDefs.Add(KEY_ID_MIN + 23, "SMOKE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 24, "STROBES_TOGGLE");
            // PAUSE_TOGGLE at 25 has its explicit states elsewhere: PAUSE_ON is at 258, PAUSE_OFF
            // at 259 and PAUSE_SET at 519. A toggle and its set form never share a key.
            evtDefs.Add(KEY_ID_MIN + 25, "PAUSE_TOGGLE");
            // After REFRESH_SCENERY at 26, offsets 27 and 29 get no entry while 28 (ATC) and 30
            // (ADF) do. Present and absent keys therefore alternate here, and a lookup of
            // KEY_ID_MIN + 27 misses even though both of its neighbours hit.
            evtDefs.Add(KEY_ID_MIN + 26, "REFRESH_SCENERY");

            // Skip 27

            evtDefs.Add(KEY_ID_MIN + 28, "ATC");

            // Skip 29

            evtDefs.Add(KEY_ID_MIN + 30, "ADF");
            // VIEW_MODE at 31 has its reverse partner VIEW_MODE_REV much later at 213, so stepping
            // through view modes in both directions uses two keys that are 182 apart.
            evtDefs.Add(KEY_ID_MIN + 31, "VIEW_MODE");
            evtDefs.Add(KEY_ID_MIN + 32, "HEADING_GYRO_SET");
            evtDefs.Add(KEY_ID_MIN + 33, "DME");
            // GEAR_TOGGLE at 34 is one of four gear keys. GEAR_SET is at 164, GEAR_UP at 543 and
            // GEAR_DOWN at 544, and GEAR_PUMP at 316 and GEAR_EMERGENCY_HANDLE_TOGGLE at 1190 sit
            // elsewhere.
            evtDefs.Add(KEY_ID_MIN + 34, "GEAR_TOGGLE");
            // ANTI_ICE_TOGGLE at 35 is the general form. ANTI_ICE_ON, OFF and SET are at 493 to
            // 495. The per-engine toggles are at 947 + n, the per-engine sets at 951 + n, and the
            // gradual sets at 1475 + n, so engine 2's gradual set is 1477.
            evtDefs.Add(KEY_ID_MIN + 35, "ANTI_ICE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 36, "JET_STARTER");
            evtDefs.Add(KEY_ID_MIN + 37, "JOYSTICK_CALIBRATE");
            evtDefs.Add(KEY_ID_MIN + 38, "ALL_LIGHTS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 39, "SITUATION_SAVE");
            // VIEW_WINDOW_TO_FRONT closes a run without gaps from 30 to 40. Offsets 41 and 42 that
            // follow get no Add, so the next present key after KEY_ID_MIN + 40 is KEY_ID_MIN + 43.
            evtDefs.Add(KEY_ID_MIN + 40, "VIEW_WINDOW_TO_FRONT");

            // Skip 41,42

            evtDefs.Add(KEY_ID_MIN + 43, "DEMO_RECORD_STOP or ANALYSIS_MANEUVER_STOP");
            // AP_MASTER at 44 toggles, while AUTOPILOT_OFF and AUTOPILOT_ON are at 255 and 256 and
            // AP_MASTER_ALT is at 133. Any mapping between toggle and state keys has to name each
            // offset explicitly.
            evtDefs.Add(KEY_ID_MIN + 44, "AP_MASTER");
            evtDefs.Add(KEY_ID_MIN + 45, "FREQUENCY_SWAP");
            evtDefs.Add(KEY_ID_MIN + 46, "COM_RADIO");
            evtDefs.Add(KEY_ID_MIN + 47, "VOR_OBS");
            evtDefs.Add(KEY_ID_MIN + 48, "BAROMETRIC");
            evtDefs.Add(KEY_ID_MIN + 49, "NAV_RADIO");
            // MAGNETO at 50 is followed much later by MAGNETO_DECR and INCR at 98 and 99, the
            // named positions at 487 to 491, and MAGNETO_SET at 863. The numbered MAGNETOn_SET
            // entries then sit at 863 + n.
            evtDefs.Add(KEY_ID_MIN + 50, "MAGNETO");
            evtDefs.Add(KEY_ID_MIN + 51, "DEMO_RECORD_MESSAGE");
            // BRAKES at 52 is the both-sides key. BRAKES_LEFT and BRAKES_RIGHT are at 184 and 185,
            // PARKING_BRAKES at 216, PARKING_BRAKE_SET at 1735, and the axis forms at 851, 852,
            // 1766 and 1767.
            evtDefs.Add(KEY_ID_MIN + 52, "BRAKES");
            // SPOILERS_TOGGLE at 53 is followed by a skipped 54, SITUATION_RESET at 55 and a
            // skipped 56 to 58. The other spoiler keys are SPOILERS_SET at 250, ON and OFF at 528
            // and 529, and INC and DEC at 1971 and 1972.
            evtDefs.Add(KEY_ID_MIN + 53, "SPOILERS_TOGGLE");

            // Skip 54

            evtDefs.Add(KEY_ID_MIN + 55, "SITUATION_RESET");

            // Skip 56,57,58

            evtDefs.Add(KEY_ID_MIN + 59, "FLAPS_UP");
            // From 59 to 68 flap and throttle keys alternate. FLAPS_UP is at 59 and FLAPS_n at 59
            // + 2n, so FLAPS_2 is 63. The throttle entries take the even offsets 60, 62, 64, 66
            // and 68 in the order FULL, INCR, INCR_SMALL, DECR, CUT.
            evtDefs.Add(KEY_ID_MIN + 60, "THROTTLE_FULL");
            evtDefs.Add(KEY_ID_MIN + 61, "FLAPS_1");
            evtDefs.Add(KEY_ID_MIN + 62, "THROTTLE_INCR");
            evtDefs.Add(KEY_ID_MIN + 63, "FLAPS_2");
            evtDefs.Add(KEY_ID_MIN + 64, "THROTTLE_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 65, "FLAPS_3");
            evtDefs.Add(KEY_ID_MIN + 66, "THROTTLE_DECR");
            // FLAPS_4 fits the 59 + 2n pattern with n = 4, and the same key also carries
            // FLAPS_DOWN. No other offset in the table holds FLAPS_DOWN, so a name lookup for it
            // must match inside this joined string.
            evtDefs.Add(KEY_ID_MIN + 67, "FLAPS_4 or FLAPS_DOWN");
            // THROTTLE_CUT at 68 ends the alternating block. Offset 69 gets no entry, so the
            // pattern does not continue to a FLAPS_5 or any other key at 69.
            evtDefs.Add(KEY_ID_MIN + 68, "THROTTLE_CUT");

            // Skip 69

            evtDefs.Add(KEY_ID_MIN + 70, "VIEW");
            // The down or decrease keys here each have an up or increase partner exactly 8 above.
            // ELEV_TRIM_DN at 71 pairs with ELEV_TRIM_UP at 79, ELEV_DOWN at 72 with ELEV_UP at
            // 80, and INCREASE_THROTTLE at 73 with DECREASE_THROTTLE at 81.
            evtDefs.Add(KEY_ID_MIN + 71, "ELEV_TRIM_DN");
            evtDefs.Add(KEY_ID_MIN + 72, "ELEV_DOWN");
            evtDefs.Add(KEY_ID_MIN + 73, "INCREASE_THROTTLE");

            // Skip 74

            evtDefs.Add(KEY_ID_MIN + 75, "AILERONS_LEFT");
            // AILERONS_LEFT, CENTER_AILER_RUDDER and AILERONS_RIGHT take 75 to 77. Offset 74
            // before them and 78 after them get no entry, so this trio stands on its own.
            evtDefs.Add(KEY_ID_MIN + 76, "CENTER_AILER_RUDDER");
            evtDefs.Add(KEY_ID_MIN + 77, "AILERONS_RIGHT");

            // Skip 78

            evtDefs.Add(KEY_ID_MIN + 79, "ELEV_TRIM_UP");
            evtDefs.Add(KEY_ID_MIN + 80, "ELEV_UP");
            evtDefs.Add(KEY_ID_MIN + 81, "DECREASE_THROTTLE");

            // Skip 82

            evtDefs.Add(KEY_ID_MIN + 83, "MOUSE_AS_YOKE_TOGGLE");
            // Two seven-key slew blocks follow. SLEW_ALTIT runs from 84 to 90 and SLEW_PITCH from
            // 91 to 97. Each FREEZE sits third, at 86 and 93, so every pitch key is 7 above the
            // altitude key in the same position. Note that the pitch block lists its down
            // direction first.
            evtDefs.Add(KEY_ID_MIN + 84, "SLEW_ALTIT_UP_FAST");
            evtDefs.Add(KEY_ID_MIN + 85, "SLEW_ALTIT_UP_SLOW");
            evtDefs.Add(KEY_ID_MIN + 86, "SLEW_ALTIT_FREEZE");
            evtDefs.Add(KEY_ID_MIN + 87, "SLEW_ALTIT_DN_SLOW");
            evtDefs.Add(KEY_ID_MIN + 88, "SLEW_ALTIT_DN_FAST");
            evtDefs.Add(KEY_ID_MIN + 89, "SLEW_ALTIT_PLUS");
            evtDefs.Add(KEY_ID_MIN + 90, "SLEW_ALTIT_MINUS");
            evtDefs.Add(KEY_ID_MIN + 91, "SLEW_PITCH_DN_FAST");
            evtDefs.Add(KEY_ID_MIN + 92, "SLEW_PITCH_DN_SLOW");
            evtDefs.Add(KEY_ID_MIN + 93, "SLEW_PITCH_FREEZE");
            evtDefs.Add(KEY_ID_MIN + 94, "SLEW_PITCH_UP_SLOW");
            evtDefs.Add(KEY_ID_MIN + 95, "SLEW_PITCH_UP_FAST");
            evtDefs.Add(KEY_ID_MIN + 96, "SLEW_PITCH_PLUS");
            evtDefs.Add(KEY_ID_MIN + 97, "SLEW_PITCH_MINUS");
            // MAGNETO_DECR at 98 and MAGNETO_INCR at 99 are the general pair. The numbered pairs
            // come much later at 590 to 597, where MAGNETOn_DECR is at 588 + 2n and MAGNETOn_INCR
            // at 589 + 2n.
            evtDefs.Add(KEY_ID_MIN + 98, "MAGNETO_DECR");
            evtDefs.Add(KEY_ID_MIN + 99, "MAGNETO_INCR");
            // The radio tuning keys from 100 to 111 form a 3 by 4 grid. Radio r (COM = 0, NAV1 =
            // 1, NAV2 = 2) with step k (WHOLE_DEC, WHOLE_INC, FRACT_DEC, FRACT_INC, counted from
            // 0) is at 100 + 4r + k. For example, NAV2_RADIO_FRACT_INC is 100 + 8 + 3 = 111.
            evtDefs.Add(KEY_ID_MIN + 100, "COM_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 101, "COM_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 102, "COM_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 103, "COM_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 104, "NAV1_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 105, "NAV1_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 106, "NAV1_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 107, "NAV1_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 108, "NAV2_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 109, "NAV2_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 110, "NAV2_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 111, "NAV2_RADIO_FRACT_INC");
            // ADF_100_INC, ADF_10_INC and ADF_1_INC take 112 to 114. Their decrements are exactly
            // 18 higher, at 130 to 132, so ADF_10_DEC is 113 + 18 = 131.
            evtDefs.Add(KEY_ID_MIN + 112, "ADF_100_INC");
            evtDefs.Add(KEY_ID_MIN + 113, "ADF_10_INC");
            evtDefs.Add(KEY_ID_MIN + 114, "ADF_1_INC");
            // XPNDR digit increments take 115 to 118 in the order 1000, 100, 10, 1. The matching
            // decrements are 804 higher, at 919 to 922, so XPNDR_100_DEC is 116 + 804 = 920.
            evtDefs.Add(KEY_ID_MIN + 115, "XPNDR_1000_INC");
            evtDefs.Add(KEY_ID_MIN + 116, "XPNDR_100_INC");
            evtDefs.Add(KEY_ID_MIN + 117, "XPNDR_10_INC");
            evtDefs.Add(KEY_ID_MIN + 118, "XPNDR_1_INC");
            // ZOOM_IN at 119 and ZOOM_OUT at 120 have fine forms ZOOM_IN_FINE and ZOOM_OUT_FINE at
            // 218 and 219, exactly 99 higher.
            evtDefs.Add(KEY_ID_MIN + 119, "ZOOM_IN");
            evtDefs.Add(KEY_ID_MIN + 120, "ZOOM_OUT");
            // The clock adjust keys are at 121 to 125. The direct set forms CLOCK_HOURS_SET and
            // CLOCK_MINUTES_SET come much later at 508 and 509, and there is no seconds set key
            // alongside them.
            evtDefs.Add(KEY_ID_MIN + 121, "CLOCK_HOURS_DEC");
            evtDefs.Add(KEY_ID_MIN + 122, "CLOCK_HOURS_INC");
            evtDefs.Add(KEY_ID_MIN + 123, "CLOCK_MINUTES_DEC");
            evtDefs.Add(KEY_ID_MIN + 124, "CLOCK_MINUTES_INC");
            evtDefs.Add(KEY_ID_MIN + 125, "CLOCK_SECONDS_ZERO");
            // VOR1_OBI_DEC and INC at 126 and 127 and VOR2 at 128 and 129 have FAST forms exactly
            // 705 higher, at 831 to 834, so VOR2_OBI_FAST_DEC is 128 + 705 = 833.
            evtDefs.Add(KEY_ID_MIN + 126, "VOR1_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 127, "VOR1_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 128, "VOR2_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 129, "VOR2_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 130, "ADF_100_DEC");
            evtDefs.Add(KEY_ID_MIN + 131, "ADF_10_DEC");
            evtDefs.Add(KEY_ID_MIN + 132, "ADF_1_DEC");
            evtDefs.Add(KEY_ID_MIN + 133, "AP_MASTER_ALT");
            // The two map zoom keys bracket the horizontal pans. MAP_ZOOM_FINE_IN is at 134 and
            // MAP_ZOOM_FINE_OUT at 137, with PAN_LEFT and PAN_RIGHT between them at 135 and 136.
            // The vertical pans PAN_UP and PAN_DOWN are far away at 198 and 199.
            evtDefs.Add(KEY_ID_MIN + 134, "MAP_ZOOM_FINE_IN");
            evtDefs.Add(KEY_ID_MIN + 135, "PAN_LEFT");
            evtDefs.Add(KEY_ID_MIN + 136, "PAN_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 137, "MAP_ZOOM_FINE_OUT");
            // The nine view directions run from 138 to 146, ending with VIEW_DOWN. Their _UP
            // counterparts at 601 to 609 keep the same order 463 higher, so VIEW_REAR_UP is 142 +
            // 463 = 605 and VIEW_UP pairs with VIEW_DOWN.
            evtDefs.Add(KEY_ID_MIN + 138, "VIEW_FORWARD");
            evtDefs.Add(KEY_ID_MIN + 139, "VIEW_FORWARD_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 140, "VIEW_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 141, "VIEW_REAR_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 142, "VIEW_REAR");
            evtDefs.Add(KEY_ID_MIN + 143, "VIEW_REAR_LEFT");
            evtDefs.Add(KEY_ID_MIN + 144, "VIEW_LEFT");
            evtDefs.Add(KEY_ID_MIN + 145, "VIEW_FORWARD_LEFT");
            evtDefs.Add(KEY_ID_MIN + 146, "VIEW_DOWN");
            // Elevator, aileron and rudder steps take 147 to 154. The aileron and rudder trios
            // each go LEFT, CENTER, RIGHT, so RUDDER_CENTER sits 3 above AILERON_CENTER at 153.
            evtDefs.Add(KEY_ID_MIN + 147, "ELEVATOR_DOWN");
            evtDefs.Add(KEY_ID_MIN + 148, "ELEVATOR_UP");
            evtDefs.Add(KEY_ID_MIN + 149, "AILERON_LEFT");
            evtDefs.Add(KEY_ID_MIN + 150, "AILERON_CENTER");
            evtDefs.Add(KEY_ID_MIN + 151, "AILERON_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 152, "RUDDER_LEFT");
            evtDefs.Add(KEY_ID_MIN + 153, "RUDDER_CENTER");
            evtDefs.Add(KEY_ID_MIN + 154, "RUDDER_RIGHT");
            // A run of single-value set keys begins at 155 and ends at 166. The VIEW2 counterparts
            // further on are not at one fixed distance: VIEW2_MODE_SET is 19 above VIEW1_MODE_SET,
            // but VIEW2_ZOOM_SET is only 11 above VIEW1_ZOOM_SET.
            evtDefs.Add(KEY_ID_MIN + 155, "VIEW1_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 156, "SOUND_SET");
            evtDefs.Add(KEY_ID_MIN + 157, "VIEW1_DIRECTION_SET");
            evtDefs.Add(KEY_ID_MIN + 158, "ELEVATOR_SET");
            evtDefs.Add(KEY_ID_MIN + 159, "AILERON_SET");
            evtDefs.Add(KEY_ID_MIN + 160, "RUDDER_SET");
            evtDefs.Add(KEY_ID_MIN + 161, "THROTTLE_SET");
            evtDefs.Add(KEY_ID_MIN + 162, "FLAPS_SET");
            // Offset 163 receives no Add, so after FLAPS_SET at 162 the next key is GEAR_SET at
            // 164. A lookup of KEY_ID_MIN + 163 finds nothing.
            evtDefs.Add(KEY_ID_MIN + 164, "GEAR_SET");
            evtDefs.Add(KEY_ID_MIN + 165, "VIEW1_ZOOM_SET");
            evtDefs.Add(KEY_ID_MIN + 166, "AXIS_IND_SET");

            // Skip 167, 168, 169

            evtDefs.Add(KEY_ID_MIN + 170, "ELEVATOR_TRIM_SET");
            // COM_RADIO_SET, NAV1_RADIO_SET and NAV2_RADIO_SET take 171 to 173, after the gap at
            // 167 to 169 and ELEVATOR_TRIM_SET at 170. Their later kin are COM2_RADIO_SET at 906,
            // COM3_RADIO_SET at 1418, NAV3_RADIO_SET at 1721 and NAV4_RADIO_SET at 1727.
            evtDefs.Add(KEY_ID_MIN + 171, "COM_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 172, "NAV1_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 173, "NAV2_RADIO_SET");
            // VIEW2_MODE_SET, VIEW2_DIRECTION_SET and VIEW2_ZOOM_SET sit together at 174 to 176.
            // Their VIEW1 partners are scattered at 155, 157 and 165, so the two views cannot be
            // paired by one offset.
            evtDefs.Add(KEY_ID_MIN + 174, "VIEW2_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 175, "VIEW2_DIRECTION_SET");
            evtDefs.Add(KEY_ID_MIN + 176, "VIEW2_ZOOM_SET");
            evtDefs.Add(KEY_ID_MIN + 177, "MAP_ZOOM_SET");
            // ADF_SET, XPNDR_SET, VOR1_SET and VOR2_SET take 178 to 181. The later radios join
            // much further on: ADF2_SET at 1981, and VOR3_SET and VOR4_SET at 1900 and 1901.
            evtDefs.Add(KEY_ID_MIN + 178, "ADF_SET");
            evtDefs.Add(KEY_ID_MIN + 179, "XPNDR_SET");
            evtDefs.Add(KEY_ID_MIN + 180, "VOR1_SET");
            evtDefs.Add(KEY_ID_MIN + 181, "VOR2_SET");
            evtDefs.Add(KEY_ID_MIN + 182, "ZOOM_MINUS");
            evtDefs.Add(KEY_ID_MIN + 183, "ZOOM_PLUS");
            evtDefs.Add(KEY_ID_MIN + 184, "BRAKES_LEFT");
            evtDefs.Add(KEY_ID_MIN + 185, "BRAKES_RIGHT");
            // The autopilot toggles from 186 to 193 go ATT, LOC, APR, HDG, ALT, WING_LEVELER, BC,
            // NAV1. Their ON forms at 268 to 275 and OFF forms at 276 to 283 use the same order,
            // so mode i is toggled at 186 + i, set on at 268 + i and set off at 276 + i.
            evtDefs.Add(KEY_ID_MIN + 186, "AP_ATT_HOLD");
            evtDefs.Add(KEY_ID_MIN + 187, "AP_LOC_HOLD");
            evtDefs.Add(KEY_ID_MIN + 188, "AP_APR_HOLD");
            evtDefs.Add(KEY_ID_MIN + 189, "AP_HDG_HOLD");
            evtDefs.Add(KEY_ID_MIN + 190, "AP_ALT_HOLD");
            evtDefs.Add(KEY_ID_MIN + 191, "AP_WING_LEVELER");
            evtDefs.Add(KEY_ID_MIN + 192, "AP_BC_HOLD");
            evtDefs.Add(KEY_ID_MIN + 193, "AP_NAV1_HOLD");
            // SLEW_OFF at 194 and SLEW_ON at 195 complement SLEW_TOGGLE at 21. SLEW_RESET is at
            // 260 and SLEW_SET at 512, so five different offsets drive the same slew state.
            evtDefs.Add(KEY_ID_MIN + 194, "SLEW_OFF");
            evtDefs.Add(KEY_ID_MIN + 195, "SLEW_ON");
            evtDefs.Add(KEY_ID_MIN + 196, "EXIT");
            evtDefs.Add(KEY_ID_MIN + 197, "ABORT");
            evtDefs.Add(KEY_ID_MIN + 198, "PAN_UP");
            evtDefs.Add(KEY_ID_MIN + 199, "PAN_DOWN");
            evtDefs.Add(KEY_ID_MIN + 200, "READOUTS_SLEW");
            evtDefs.Add(KEY_ID_MIN + 201, "READOUTS_FLIGHT");
            // The nine slew keys from 202 to 210 have SLEW_FREEZE in the middle at 206, with four
            // on each side. Note that these names are not grouped by axis: BANK_MINUS at 202 and
            // BANK_PLUS at 204 are split by AHEAD_PLUS at 203.
            evtDefs.Add(KEY_ID_MIN + 202, "SLEW_BANK_MINUS");
            evtDefs.Add(KEY_ID_MIN + 203, "SLEW_AHEAD_PLUS");
            evtDefs.Add(KEY_ID_MIN + 204, "SLEW_BANK_PLUS");
            evtDefs.Add(KEY_ID_MIN + 205, "SLEW_LEFT");
            evtDefs.Add(KEY_ID_MIN + 206, "SLEW_FREEZE");
            evtDefs.Add(KEY_ID_MIN + 207, "SLEW_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 208, "SLEW_HEADING_MINUS");
            evtDefs.Add(KEY_ID_MIN + 209, "SLEW_AHEAD_MINUS");
            evtDefs.Add(KEY_ID_MIN + 210, "SLEW_HEADING_PLUS");
            // PANEL_SELECT_2 at 211 is 196 above PANEL_SELECT_1 at 15. The numbered PANEL_1 to
            // PANEL_9 keys come later at 369 + n, so PANEL_SELECT_n and PANEL_n are separate
            // families.
            evtDefs.Add(KEY_ID_MIN + 211, "PANEL_SELECT_2");
            evtDefs.Add(KEY_ID_MIN + 212, "PANEL_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 213, "VIEW_MODE_REV");
            // The light toggles here pair with later triples. PANEL_LIGHTS_TOGGLE at 214 matches
            // ON, OFF and SET at 520 to 522, and LANDING_LIGHTS_TOGGLE at 215 matches ON, OFF and
            // SET at 523 to 525.
            evtDefs.Add(KEY_ID_MIN + 214, "PANEL_LIGHTS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 215, "LANDING_LIGHTS_TOGGLE");
            // PARKING_BRAKES at 216 is followed by an empty 217, so the run picks up at
            // ZOOM_IN_FINE 218. The set form PARKING_BRAKE_SET is at 1735.
            evtDefs.Add(KEY_ID_MIN + 216, "PARKING_BRAKES");

            // Skip 217

            evtDefs.Add(KEY_ID_MIN + 218, "ZOOM_IN_FINE");
            evtDefs.Add(KEY_ID_MIN + 219, "ZOOM_OUT_FINE");
            // MINUS_SHIFT and PLUS_SHIFT at 220 and 221 are exactly 208 above MINUS and PLUS at 12
            // and 13, and they keep the same minus-then-plus order.
            evtDefs.Add(KEY_ID_MIN + 220, "MINUS_SHIFT");
            evtDefs.Add(KEY_ID_MIN + 221, "PLUS_SHIFT");
            // FLAPS_INCR, FLAPS_DECR and FLAPS_DETENTS_SET take 222 to 224, and 225 is left empty.
            // The continuous flap keys that behave alongside these are far away at 1520 to 1522.
            evtDefs.Add(KEY_ID_MIN + 222, "FLAPS_INCR");
            evtDefs.Add(KEY_ID_MIN + 223, "FLAPS_DECR");
            evtDefs.Add(KEY_ID_MIN + 224, "FLAPS_DETENTS_SET");

            // Skip 225

            evtDefs.Add(KEY_ID_MIN + 226, "AXIS_ELEVATOR_SET");
            // The axis set keys from 226 to 230 come in the order ELEVATOR, AILERONS, RUDDER,
            // THROTTLE, ELEV_TRIM. The per-engine throttle, propeller and mixture axes start much
            // later at 884.
            evtDefs.Add(KEY_ID_MIN + 227, "AXIS_AILERONS_SET");
            evtDefs.Add(KEY_ID_MIN + 228, "AXIS_RUDDER_SET");
            evtDefs.Add(KEY_ID_MIN + 229, "AXIS_THROTTLE_SET");
            evtDefs.Add(KEY_ID_MIN + 230, "AXIS_ELEV_TRIM_SET");
            // The general prop pitch keys go SET, LO, INCR, INCR_SMALL, DECR, HI from 231 to 236.
            // The per-engine blocks from 467 drop SET, keep the other five in this order, and step
            // by 5, so PROP_PITCHn_LO is at 462 + 5n.
            evtDefs.Add(KEY_ID_MIN + 231, "PROP_PITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 232, "PROP_PITCH_LO");
            evtDefs.Add(KEY_ID_MIN + 233, "PROP_PITCH_INCR");
            evtDefs.Add(KEY_ID_MIN + 234, "PROP_PITCH_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 235, "PROP_PITCH_DECR");
            evtDefs.Add(KEY_ID_MIN + 236, "PROP_PITCH_HI");
            // The general mixture keys go SET, RICH, INCR, INCR_SMALL, DECR, LEAN from 237 to 242.
            // The per-engine blocks from 447 keep RICH to LEAN in five-key steps, so MIXTURE3_DECR
            // is 447 + 10 + 3 = 460. Offsets 243 to 245 after this block are empty.
            evtDefs.Add(KEY_ID_MIN + 237, "MIXTURE_SET");
            evtDefs.Add(KEY_ID_MIN + 238, "MIXTURE_RICH");
            evtDefs.Add(KEY_ID_MIN + 239, "MIXTURE_INCR");
            evtDefs.Add(KEY_ID_MIN + 240, "MIXTURE_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 241, "MIXTURE_DECR");
            evtDefs.Add(KEY_ID_MIN + 242, "MIXTURE_LEAN");

            // Skip 243,244,245

            evtDefs.Add(KEY_ID_MIN + 246, "SCRIPT_EVENT_1");
            // SCRIPT_EVENT_1 and SCRIPT_EVENT_2 take 246 and 247, right after the empty 243 to
            // 245. A third script event would have no key here, because 248 is already used.
            evtDefs.Add(KEY_ID_MIN + 247, "SCRIPT_EVENT_2");

            // Offset 248 holds two names joined by " or ", so MOUSE_AS_YOKE_SUSPEND shares a key
            // with VIEW_DIRECTION_SET. Its partner MOUSE_AS_YOKE_RESUME is at 249 and
            // MOUSE_AS_YOKE_TOGGLE is back at 83.
            evtDefs.Add(KEY_ID_MIN + 248, "VIEW_DIRECTION_SET or MOUSE_AS_YOKE_SUSPEND");
            evtDefs.Add(KEY_ID_MIN + 249, "MOUSE_AS_YOKE_RESUME");
            evtDefs.Add(KEY_ID_MIN + 250, "SPOILERS_SET");
            // DME1_TOGGLE and DME2_TOGGLE at 251 and 252 sit beside DME at 33, DME_TOGGLE at 750
            // and DME_SELECT at 1114. Each is its own key even though their names overlap.
            evtDefs.Add(KEY_ID_MIN + 251, "DME1_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 252, "DME2_TOGGLE");
            // SIM_RATE_INCR and SIM_RATE_DECR at 253 and 254 go with SIM_RATE at 19 and
            // SIM_RATE_SET at 505. Four offsets drive one rate.
            evtDefs.Add(KEY_ID_MIN + 253, "SIM_RATE_INCR");
            evtDefs.Add(KEY_ID_MIN + 254, "SIM_RATE_DECR");
            evtDefs.Add(KEY_ID_MIN + 255, "AUTOPILOT_OFF");
            evtDefs.Add(KEY_ID_MIN + 256, "AUTOPILOT_ON");
            // YAW_DAMPER_TOGGLE at 257 has its explicit ON, OFF and SET forms at 533 to 535.
            evtDefs.Add(KEY_ID_MIN + 257, "YAW_DAMPER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 258, "PAUSE_ON");
            evtDefs.Add(KEY_ID_MIN + 259, "PAUSE_OFF");
            evtDefs.Add(KEY_ID_MIN + 260, "SLEW_RESET");

            // Skip 261

            evtDefs.Add(KEY_ID_MIN + 262, "AP_PANEL_HEADING_HOLD");
            // AP_PANEL_HEADING_HOLD and AP_PANEL_ALTITUDE_HOLD take 262 and 263, after the empty
            // 261. Their ON, OFF and SET triples are later, with heading at 570 and altitude at
            // 567, so that order is reversed.
            evtDefs.Add(KEY_ID_MIN + 263, "AP_PANEL_ALTITUDE_HOLD");
            evtDefs.Add(KEY_ID_MIN + 264, "CHVPP_LEFT_HAT_UP");
            evtDefs.Add(KEY_ID_MIN + 265, "CHVPP_LEFT_HAT_DOWN");
            evtDefs.Add(KEY_ID_MIN + 266, "CHVPP_AP_ALT_WING");
            evtDefs.Add(KEY_ID_MIN + 267, "CENTER_NT361_CHECK");
            // The explicit autopilot ON keys start here at 268, in the same mode order as the
            // toggles at 186. For example, AP_HDG_HOLD_ON is 268 + 3 = 271, matching AP_HDG_HOLD
            // at 186 + 3.
            evtDefs.Add(KEY_ID_MIN + 268, "AP_ATT_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 269, "AP_LOC_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 270, "AP_APR_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 271, "AP_HDG_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 272, "AP_ALT_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 273, "AP_WING_LEVELER_ON");
            evtDefs.Add(KEY_ID_MIN + 274, "AP_BC_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 275, "AP_NAV1_HOLD_ON");
            // The OFF keys repeat the ON order 8 higher, so AP_ALT_HOLD_OFF is 272 + 8 = 280.
            // After 283 the next entry changes family to THROTTLE1_SET.
            evtDefs.Add(KEY_ID_MIN + 276, "AP_ATT_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 277, "AP_LOC_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 278, "AP_APR_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 279, "AP_HDG_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 280, "AP_ALT_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 281, "AP_WING_LEVELER_OFF");
            evtDefs.Add(KEY_ID_MIN + 282, "AP_BC_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 283, "AP_NAV1_HOLD_OFF");
            // THROTTLEn_SET is at 283 + n, from 284 to 287. The matching mixture and prop sets
            // come later at 382 + n and 386 + n.
            evtDefs.Add(KEY_ID_MIN + 284, "THROTTLE1_SET");
            evtDefs.Add(KEY_ID_MIN + 285, "THROTTLE2_SET");
            evtDefs.Add(KEY_ID_MIN + 286, "THROTTLE3_SET");
            evtDefs.Add(KEY_ID_MIN + 287, "THROTTLE4_SET");
            // The view management keys from 288 to 294 pair NEW_VIEW with CLOSE_VIEW, NEXT_VIEW
            // with PREV_VIEW, and VIEW_TYPE with VIEW_TYPE_REV. Offset 295 after them is empty.
            evtDefs.Add(KEY_ID_MIN + 288, "CLOSE_VIEW");
            evtDefs.Add(KEY_ID_MIN + 289, "NEW_VIEW");
            evtDefs.Add(KEY_ID_MIN + 290, "NEW_MAP");
            evtDefs.Add(KEY_ID_MIN + 291, "NEXT_VIEW");
            evtDefs.Add(KEY_ID_MIN + 292, "PREV_VIEW");
            evtDefs.Add(KEY_ID_MIN + 293, "VIEW_TYPE");
            evtDefs.Add(KEY_ID_MIN + 294, "VIEW_TYPE_REV");

            // Skip 295

            evtDefs.Add(KEY_ID_MIN + 296, "RADIO_VOR1_IDENT_DISABLE");
            // The radio ident block from 296 to 315 is a grid of five radios (VOR1, VOR2, DME1,
            // DME2, ADF, r from 0) by four actions (DISABLE, ENABLE, TOGGLE, SET, a from 0),
            // placed at 296 + 5a + r. For example, RADIO_DME1_IDENT_TOGGLE is 296 + 10 + 2 = 308.
            evtDefs.Add(KEY_ID_MIN + 297, "RADIO_VOR2_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 298, "RADIO_DME1_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 299, "RADIO_DME2_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 300, "RADIO_ADF_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 301, "RADIO_VOR1_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 302, "RADIO_VOR2_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 303, "RADIO_DME1_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 304, "RADIO_DME2_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 305, "RADIO_ADF_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 306, "RADIO_VOR1_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 307, "RADIO_VOR2_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 308, "RADIO_DME1_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 309, "RADIO_DME2_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 310, "RADIO_ADF_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 311, "RADIO_VOR1_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 312, "RADIO_VOR2_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 313, "RADIO_DME1_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 314, "RADIO_DME2_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 315, "RADIO_ADF_IDENT_SET");
            // GEAR_PUMP at 316 comes right after the ident grid. SPOILERS_ARM_TOGGLE at 317 pairs
            // with SPOILERS_ARM_ON, OFF and SET at 530 to 532.
            evtDefs.Add(KEY_ID_MIN + 316, "GEAR_PUMP");
            evtDefs.Add(KEY_ID_MIN + 317, "SPOILERS_ARM_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 318, "PAN_LEFT_UP");
            evtDefs.Add(KEY_ID_MIN + 319, "PAN_LEFT_DOWN");
            evtDefs.Add(KEY_ID_MIN + 320, "PAN_RIGHT_UP");
            evtDefs.Add(KEY_ID_MIN + 321, "PAN_RIGHT_DOWN");
            // PITOT_HEAT_TOGGLE at 322 pairs with PITOT_HEAT_ON, OFF and SET at 536 to 538, which
            // is 214 higher for the first of them.
            evtDefs.Add(KEY_ID_MIN + 322, "PITOT_HEAT_TOGGLE");
            // AP_AIRSPEED_HOLD at 323 pairs with AP_AIRSPEED_ON, OFF and SET at 557 to 559.
            // AUTO_THROTTLE_ARM and TO_GA follow at 324 and 325, and AUTO_THROTTLE_DISCONNECT is
            // far away at 1743.
            evtDefs.Add(KEY_ID_MIN + 323, "AP_AIRSPEED_HOLD");
            evtDefs.Add(KEY_ID_MIN + 324, "AUTO_THROTTLE_ARM");
            evtDefs.Add(KEY_ID_MIN + 325, "AUTO_THROTTLE_TO_GA");
            // The five LANDING_LIGHT aiming keys take 326 to 330 in the order UP, DOWN, LEFT,
            // RIGHT, HOME. These differ from the LANDING_LIGHTS keys with a plural S.
            evtDefs.Add(KEY_ID_MIN + 326, "LANDING_LIGHT_UP");
            evtDefs.Add(KEY_ID_MIN + 327, "LANDING_LIGHT_DOWN");
            evtDefs.Add(KEY_ID_MIN + 328, "LANDING_LIGHT_LEFT");
            evtDefs.Add(KEY_ID_MIN + 329, "LANDING_LIGHT_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 330, "LANDING_LIGHT_HOME");
            // The six slew axis keys take 331 to 336 in the order AHEAD, SIDEWAYS, HEADING, ALT,
            // BANK, PITCH. This order does not follow the SLEW_ALTIT and SLEW_PITCH blocks at 84
            // to 97.
            evtDefs.Add(KEY_ID_MIN + 331, "AXIS_SLEW_AHEAD_SET");
            evtDefs.Add(KEY_ID_MIN + 332, "AXIS_SLEW_SIDEWAYS_SET");
            evtDefs.Add(KEY_ID_MIN + 333, "AXIS_SLEW_HEADING_SET");
            evtDefs.Add(KEY_ID_MIN + 334, "AXIS_SLEW_ALT_SET");
            evtDefs.Add(KEY_ID_MIN + 335, "AXIS_SLEW_BANK_SET");
            evtDefs.Add(KEY_ID_MIN + 336, "AXIS_SLEW_PITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 337, "PAN_TILT_LEFT");
            evtDefs.Add(KEY_ID_MIN + 338, "PAN_TILT_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 339, "PAN_RESET");
            evtDefs.Add(KEY_ID_MIN + 340, "KNEEBOARD");
            // Five INC and DEC pairs run from 341 to 350: GYRO_DRIFT, HEADING_BUG, ADF_CARD,
            // KOHLSMAN, TRUE_AIRSPEED_CALIBRATE. Their set keys are GYRO_DRIFT_SET at 510,
            // HEADING_BUG_SET at 506, ADF_CARD_SET at 503, KOHLSMAN_SET at 504 and
            // TRUE_AIRSPEED_CAL_SET at 507.
            evtDefs.Add(KEY_ID_MIN + 341, "GYRO_DRIFT_INC");
            evtDefs.Add(KEY_ID_MIN + 342, "GYRO_DRIFT_DEC");
            evtDefs.Add(KEY_ID_MIN + 343, "HEADING_BUG_INC");
            evtDefs.Add(KEY_ID_MIN + 344, "HEADING_BUG_DEC");
            evtDefs.Add(KEY_ID_MIN + 345, "ADF_CARD_INC");
            evtDefs.Add(KEY_ID_MIN + 346, "ADF_CARD_DEC");
            evtDefs.Add(KEY_ID_MIN + 347, "KOHLSMAN_INC");
            evtDefs.Add(KEY_ID_MIN + 348, "KOHLSMAN_DEC");
            evtDefs.Add(KEY_ID_MIN + 349, "TRUE_AIRSPEED_CALIBRATE_INC");
            evtDefs.Add(KEY_ID_MIN + 350, "TRUE_AIRSPEED_CALIBRATE_DEC");
            // CROSS_FEED_OFF, LEFT_TO_RIGHT and RIGHT_TO_LEFT take 351 to 353. CROSS_FEED_OPEN and
            // CROSS_FEED_TOGGLE are at 1059 and 1060, so the cross feed keys span two separate
            // ranges.
            evtDefs.Add(KEY_ID_MIN + 351, "CROSS_FEED_OFF");
            evtDefs.Add(KEY_ID_MIN + 352, "CROSS_FEED_LEFT_TO_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 353, "CROSS_FEED_RIGHT_TO_LEFT");
            evtDefs.Add(KEY_ID_MIN + 354, "AP_PANEL_VS_HOLD");
            evtDefs.Add(KEY_ID_MIN + 355, "AP_PANEL_SPEED_HOLD");
            // The INC and DEC pairs from 356 to 363 go ALT, VS, SPD, N1_REF, with N1_REF_SET at
            // 364. The matching sets are spread out: AP_ALT_VAR_SET_METRIC at 499,
            // AP_VS_VAR_SET_ENGLISH at 500, AP_SPD_VAR_SET at 501, and the other unit forms at 588
            // and 589.
            evtDefs.Add(KEY_ID_MIN + 356, "AP_ALT_VAR_INC");
            evtDefs.Add(KEY_ID_MIN + 357, "AP_ALT_VAR_DEC");
            evtDefs.Add(KEY_ID_MIN + 358, "AP_VS_VAR_INC");
            evtDefs.Add(KEY_ID_MIN + 359, "AP_VS_VAR_DEC");
            evtDefs.Add(KEY_ID_MIN + 360, "AP_SPD_VAR_INC");
            evtDefs.Add(KEY_ID_MIN + 361, "AP_SPD_VAR_DEC");
            evtDefs.Add(KEY_ID_MIN + 362, "AP_N1_REF_INC");
            evtDefs.Add(KEY_ID_MIN + 363, "AP_N1_REF_DEC");
            evtDefs.Add(KEY_ID_MIN + 364, "AP_N1_REF_SET");
            // The five MULTIPLAYER keys take 365 to 369. Other multiplayer keys are far away:
            // voice capture at 1148 and 1149, broadcast capture at 1199 and 1200, and pause
            // session at 1311.
            evtDefs.Add(KEY_ID_MIN + 365, "MULTIPLAYER_TRANSFER_CONTROL");
            evtDefs.Add(KEY_ID_MIN + 366, "MULTIPLAYER_PLAYER_CYCLE");
            evtDefs.Add(KEY_ID_MIN + 367, "MULTIPLAYER_PLAYER_FOLLOW");
            evtDefs.Add(KEY_ID_MIN + 368, "MULTIPLAYER_CHAT");
            evtDefs.Add(KEY_ID_MIN + 369, "MULTIPLAYER_ACTIVATE_CHAT");
            // PANEL_n is at 369 + n for n from 1 to 9, so PANEL_5 is at 374. No PANEL_0 entry
            // exists.
            evtDefs.Add(KEY_ID_MIN + 370, "PANEL_1");
            evtDefs.Add(KEY_ID_MIN + 371, "PANEL_2");
            evtDefs.Add(KEY_ID_MIN + 372, "PANEL_3");
            evtDefs.Add(KEY_ID_MIN + 373, "PANEL_4");
            evtDefs.Add(KEY_ID_MIN + 374, "PANEL_5");
            evtDefs.Add(KEY_ID_MIN + 375, "PANEL_6");
            evtDefs.Add(KEY_ID_MIN + 376, "PANEL_7");
            evtDefs.Add(KEY_ID_MIN + 377, "PANEL_8");
            evtDefs.Add(KEY_ID_MIN + 378, "PANEL_9");
            // The mach keys take 379 to 382: AP_PANEL_MACH_HOLD, VAR_INC, VAR_DEC and
            // AP_MACH_HOLD. Their explicit triples are AP_MACH_ON, OFF and SET at 560 to 562, and
            // AP_PANEL_MACH_ON, OFF and SET at 573 to 575.
            evtDefs.Add(KEY_ID_MIN + 379, "AP_PANEL_MACH_HOLD");
            evtDefs.Add(KEY_ID_MIN + 380, "AP_MACH_VAR_INC");
            evtDefs.Add(KEY_ID_MIN + 381, "AP_MACH_VAR_DEC");
            evtDefs.Add(KEY_ID_MIN + 382, "AP_MACH_HOLD");
            // MIXTUREn_SET is at 382 + n and PROP_PITCHn_SET at 386 + n. Together with
            // THROTTLEn_SET at 283 + n, these give each engine a direct set key for all three
            // levers.
            evtDefs.Add(KEY_ID_MIN + 383, "MIXTURE1_SET");
            evtDefs.Add(KEY_ID_MIN + 384, "MIXTURE2_SET");
            evtDefs.Add(KEY_ID_MIN + 385, "MIXTURE3_SET");
            evtDefs.Add(KEY_ID_MIN + 386, "MIXTURE4_SET");
            evtDefs.Add(KEY_ID_MIN + 387, "PROP_PITCH1_SET");
            evtDefs.Add(KEY_ID_MIN + 388, "PROP_PITCH2_SET");
            evtDefs.Add(KEY_ID_MIN + 389, "PROP_PITCH3_SET");
            evtDefs.Add(KEY_ID_MIN + 390, "PROP_PITCH4_SET");
            // Each engine's magneto block has six keys (OFF, RIGHT, LEFT, BOTH, START,
            // STARTERn_SET) and starts at 391 + 6(n - 1). For example, MAGNETO3_BOTH is 403 + 3 =
            // 406 and STARTER4_SET is 409 + 5 = 414.
            evtDefs.Add(KEY_ID_MIN + 391, "MAGNETO1_OFF");
            evtDefs.Add(KEY_ID_MIN + 392, "MAGNETO1_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 393, "MAGNETO1_LEFT");
            evtDefs.Add(KEY_ID_MIN + 394, "MAGNETO1_BOTH");
            evtDefs.Add(KEY_ID_MIN + 395, "MAGNETO1_START");
            evtDefs.Add(KEY_ID_MIN + 396, "STARTER1_SET");
            evtDefs.Add(KEY_ID_MIN + 397, "MAGNETO2_OFF");
            evtDefs.Add(KEY_ID_MIN + 398, "MAGNETO2_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 399, "MAGNETO2_LEFT");
            evtDefs.Add(KEY_ID_MIN + 400, "MAGNETO2_BOTH");
            evtDefs.Add(KEY_ID_MIN + 401, "MAGNETO2_START");
            evtDefs.Add(KEY_ID_MIN + 402, "STARTER2_SET");
            evtDefs.Add(KEY_ID_MIN + 403, "MAGNETO3_OFF");
            evtDefs.Add(KEY_ID_MIN + 404, "MAGNETO3_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 405, "MAGNETO3_LEFT");
            evtDefs.Add(KEY_ID_MIN + 406, "MAGNETO3_BOTH");
            evtDefs.Add(KEY_ID_MIN + 407, "MAGNETO3_START");
            evtDefs.Add(KEY_ID_MIN + 408, "STARTER3_SET");
            evtDefs.Add(KEY_ID_MIN + 409, "MAGNETO4_OFF");
            evtDefs.Add(KEY_ID_MIN + 410, "MAGNETO4_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 411, "MAGNETO4_LEFT");
            evtDefs.Add(KEY_ID_MIN + 412, "MAGNETO4_BOTH");
            evtDefs.Add(KEY_ID_MIN + 413, "MAGNETO4_START");
            evtDefs.Add(KEY_ID_MIN + 414, "STARTER4_SET");
            // AUTOCOORD_TOGGLE, OFF, ON and SET take 415 to 418. Here OFF comes before ON, and
            // that order differs between families, so no parity rule finds ON from OFF.
            evtDefs.Add(KEY_ID_MIN + 415, "AUTOCOORD_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 416, "AUTOCOORD_OFF");
            evtDefs.Add(KEY_ID_MIN + 417, "AUTOCOORD_ON");
            evtDefs.Add(KEY_ID_MIN + 418, "AUTOCOORD_SET");
            // FUEL_SELECTOR keys from 419 to 426 go OFF, ALL, LEFT, RIGHT, LEFT_AUX, RIGHT_AUX,
            // CENTER, SET. Selectors 2, 3 and 4 repeat this order at 980, 1025 and 1033, so
            // FUEL_SELECTOR_3_CENTER is 1025 + 6 = 1031.
            evtDefs.Add(KEY_ID_MIN + 419, "FUEL_SELECTOR_OFF");
            evtDefs.Add(KEY_ID_MIN + 420, "FUEL_SELECTOR_ALL");
            evtDefs.Add(KEY_ID_MIN + 421, "FUEL_SELECTOR_LEFT");
            evtDefs.Add(KEY_ID_MIN + 422, "FUEL_SELECTOR_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 423, "FUEL_SELECTOR_LEFT_AUX");
            evtDefs.Add(KEY_ID_MIN + 424, "FUEL_SELECTOR_RIGHT_AUX");
            evtDefs.Add(KEY_ID_MIN + 425, "FUEL_SELECTOR_CENTER");
            evtDefs.Add(KEY_ID_MIN + 426, "FUEL_SELECTOR_SET");
            // Engine throttle blocks step by 5 from 427 in the order FULL, INCR, INCR_SMALL, DECR,
            // CUT, which is the same order as the general keys at 60 to 68. For example,
            // THROTTLE3_DECR is 427 + 10 + 3 = 440.
            evtDefs.Add(KEY_ID_MIN + 427, "THROTTLE1_FULL");
            evtDefs.Add(KEY_ID_MIN + 428, "THROTTLE1_INCR");
            evtDefs.Add(KEY_ID_MIN + 429, "THROTTLE1_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 430, "THROTTLE1_DECR");
            evtDefs.Add(KEY_ID_MIN + 431, "THROTTLE1_CUT");
            evtDefs.Add(KEY_ID_MIN + 432, "THROTTLE2_FULL");
            evtDefs.Add(KEY_ID_MIN + 433, "THROTTLE2_INCR");
            evtDefs.Add(KEY_ID_MIN + 434, "THROTTLE2_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 435, "THROTTLE2_DECR");
            evtDefs.Add(KEY_ID_MIN + 436, "THROTTLE2_CUT");
            evtDefs.Add(KEY_ID_MIN + 437, "THROTTLE3_FULL");
            evtDefs.Add(KEY_ID_MIN + 438, "THROTTLE3_INCR");
            evtDefs.Add(KEY_ID_MIN + 439, "THROTTLE3_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 440, "THROTTLE3_DECR");
            evtDefs.Add(KEY_ID_MIN + 441, "THROTTLE3_CUT");
            evtDefs.Add(KEY_ID_MIN + 442, "THROTTLE4_FULL");
            evtDefs.Add(KEY_ID_MIN + 443, "THROTTLE4_INCR");
            evtDefs.Add(KEY_ID_MIN + 444, "THROTTLE4_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 445, "THROTTLE4_DECR");
            evtDefs.Add(KEY_ID_MIN + 446, "THROTTLE4_CUT");
            // Engine mixture blocks step by 5 from 447 in the order RICH, INCR, INCR_SMALL, DECR,
            // LEAN. For example, MIXTURE4_RICH is 447 + 15 = 462.
            evtDefs.Add(KEY_ID_MIN + 447, "MIXTURE1_RICH");
            evtDefs.Add(KEY_ID_MIN + 448, "MIXTURE1_INCR");
            evtDefs.Add(KEY_ID_MIN + 449, "MIXTURE1_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 450, "MIXTURE1_DECR");
            evtDefs.Add(KEY_ID_MIN + 451, "MIXTURE1_LEAN");
            evtDefs.Add(KEY_ID_MIN + 452, "MIXTURE2_RICH");
            evtDefs.Add(KEY_ID_MIN + 453, "MIXTURE2_INCR");
            evtDefs.Add(KEY_ID_MIN + 454, "MIXTURE2_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 455, "MIXTURE2_DECR");
            evtDefs.Add(KEY_ID_MIN + 456, "MIXTURE2_LEAN");
            evtDefs.Add(KEY_ID_MIN + 457, "MIXTURE3_RICH");
            evtDefs.Add(KEY_ID_MIN + 458, "MIXTURE3_INCR");
            evtDefs.Add(KEY_ID_MIN + 459, "MIXTURE3_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 460, "MIXTURE3_DECR");
            evtDefs.Add(KEY_ID_MIN + 461, "MIXTURE3_LEAN");
            evtDefs.Add(KEY_ID_MIN + 462, "MIXTURE4_RICH");
            evtDefs.Add(KEY_ID_MIN + 463, "MIXTURE4_INCR");
            evtDefs.Add(KEY_ID_MIN + 464, "MIXTURE4_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 465, "MIXTURE4_DECR");
            evtDefs.Add(KEY_ID_MIN + 466, "MIXTURE4_LEAN");
            // Engine prop pitch blocks step by 5 from 467 in the order LO, INCR, INCR_SMALL, DECR,
            // HI. For example, PROP_PITCH2_HI is 472 + 4 = 476. The blocks end at 486.
            evtDefs.Add(KEY_ID_MIN + 467, "PROP_PITCH1_LO");
            evtDefs.Add(KEY_ID_MIN + 468, "PROP_PITCH1_INCR");
            evtDefs.Add(KEY_ID_MIN + 469, "PROP_PITCH1_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 470, "PROP_PITCH1_DECR");
            evtDefs.Add(KEY_ID_MIN + 471, "PROP_PITCH1_HI");
            evtDefs.Add(KEY_ID_MIN + 472, "PROP_PITCH2_LO");
            evtDefs.Add(KEY_ID_MIN + 473, "PROP_PITCH2_INCR");
            evtDefs.Add(KEY_ID_MIN + 474, "PROP_PITCH2_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 475, "PROP_PITCH2_DECR");
            evtDefs.Add(KEY_ID_MIN + 476, "PROP_PITCH2_HI");
            evtDefs.Add(KEY_ID_MIN + 477, "PROP_PITCH3_LO");
            evtDefs.Add(KEY_ID_MIN + 478, "PROP_PITCH3_INCR");
            evtDefs.Add(KEY_ID_MIN + 479, "PROP_PITCH3_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 480, "PROP_PITCH3_DECR");
            evtDefs.Add(KEY_ID_MIN + 481, "PROP_PITCH3_HI");
            evtDefs.Add(KEY_ID_MIN + 482, "PROP_PITCH4_LO");
            evtDefs.Add(KEY_ID_MIN + 483, "PROP_PITCH4_INCR");
            evtDefs.Add(KEY_ID_MIN + 484, "PROP_PITCH4_INCR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 485, "PROP_PITCH4_DECR");
            evtDefs.Add(KEY_ID_MIN + 486, "PROP_PITCH4_HI");
            // Offsets 487 to 489 each carry a magneto name and a starter name joined by " or ".
            // MAGNETO_BOTH, MAGNETO_START and STARTER_SET follow as single names at 490 to 492.
            evtDefs.Add(KEY_ID_MIN + 487, "MAGNETO_OFF or STARTER_OFF");
            evtDefs.Add(KEY_ID_MIN + 488, "MAGNETO_RIGHT or STARTER_START");
            evtDefs.Add(KEY_ID_MIN + 489, "MAGNETO_LEFT or STARTER_GEN");
            evtDefs.Add(KEY_ID_MIN + 490, "MAGNETO_BOTH");
            evtDefs.Add(KEY_ID_MIN + 491, "MAGNETO_START");
            evtDefs.Add(KEY_ID_MIN + 492, "STARTER_SET");
            evtDefs.Add(KEY_ID_MIN + 493, "ANTI_ICE_ON");
            evtDefs.Add(KEY_ID_MIN + 494, "ANTI_ICE_OFF");
            evtDefs.Add(KEY_ID_MIN + 495, "ANTI_ICE_SET");
            evtDefs.Add(KEY_ID_MIN + 496, "EGT_INC");
            evtDefs.Add(KEY_ID_MIN + 497, "EGT_DEC");
            evtDefs.Add(KEY_ID_MIN + 498, "EGT_SET");
            // AP_ALT_VAR_SET_METRIC and AP_VS_VAR_SET_ENGLISH at 499 and 500 have their other-unit
            // partners at 588 and 589. The unit for altitude and vertical speed changes between
            // the two pairs.
            evtDefs.Add(KEY_ID_MIN + 499, "AP_ALT_VAR_SET_METRIC");
            evtDefs.Add(KEY_ID_MIN + 500, "AP_VS_VAR_SET_ENGLISH");
            evtDefs.Add(KEY_ID_MIN + 501, "AP_SPD_VAR_SET");
            evtDefs.Add(KEY_ID_MIN + 502, "AP_MACH_VAR_SET");
            // The set forms for the earlier INC and DEC pairs cluster from 503 to 510.
            // SIM_RATE_SET at 505 and the clock sets at 508 and 509 are interleaved with them, so
            // this cluster is not in the same order as 341 to 350.
            evtDefs.Add(KEY_ID_MIN + 503, "ADF_CARD_SET");
            evtDefs.Add(KEY_ID_MIN + 504, "KOHLSMAN_SET");
            evtDefs.Add(KEY_ID_MIN + 505, "SIM_RATE_SET");
            evtDefs.Add(KEY_ID_MIN + 506, "HEADING_BUG_SET");
            evtDefs.Add(KEY_ID_MIN + 507, "TRUE_AIRSPEED_CAL_SET");
            evtDefs.Add(KEY_ID_MIN + 508, "CLOCK_HOURS_SET");
            evtDefs.Add(KEY_ID_MIN + 509, "CLOCK_MINUTES_SET");
            evtDefs.Add(KEY_ID_MIN + 510, "GYRO_DRIFT_SET");
            evtDefs.Add(KEY_ID_MIN + 511, "ADF_EXTENDED_SET");
            evtDefs.Add(KEY_ID_MIN + 512, "SLEW_SET");
            // ON, OFF and SET triples for toggles defined earlier run from 513 to 538. SMOKE
            // starts at 513 and STROBES at 516. PAUSE_SET at 519 stands alone, and SOUND at 526
            // has only ON and OFF because SOUND_SET is at 156.
            evtDefs.Add(KEY_ID_MIN + 513, "SMOKE_ON");
            evtDefs.Add(KEY_ID_MIN + 514, "SMOKE_OFF");
            evtDefs.Add(KEY_ID_MIN + 515, "SMOKE_SET");
            evtDefs.Add(KEY_ID_MIN + 516, "STROBES_ON");
            evtDefs.Add(KEY_ID_MIN + 517, "STROBES_OFF");
            evtDefs.Add(KEY_ID_MIN + 518, "STROBES_SET");
            evtDefs.Add(KEY_ID_MIN + 519, "PAUSE_SET");
            evtDefs.Add(KEY_ID_MIN + 520, "PANEL_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 521, "PANEL_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 522, "PANEL_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 523, "LANDING_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 524, "LANDING_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 525, "LANDING_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 526, "SOUND_ON");
            evtDefs.Add(KEY_ID_MIN + 527, "SOUND_OFF");
            evtDefs.Add(KEY_ID_MIN + 528, "SPOILERS_ON");
            evtDefs.Add(KEY_ID_MIN + 529, "SPOILERS_OFF");
            evtDefs.Add(KEY_ID_MIN + 530, "SPOILERS_ARM_ON");
            evtDefs.Add(KEY_ID_MIN + 531, "SPOILERS_ARM_OFF");
            evtDefs.Add(KEY_ID_MIN + 532, "SPOILERS_ARM_SET");
            evtDefs.Add(KEY_ID_MIN + 533, "YAW_DAMPER_ON");
            evtDefs.Add(KEY_ID_MIN + 534, "YAW_DAMPER_OFF");
            evtDefs.Add(KEY_ID_MIN + 535, "YAW_DAMPER_SET");
            evtDefs.Add(KEY_ID_MIN + 536, "PITOT_HEAT_ON");
            evtDefs.Add(KEY_ID_MIN + 537, "PITOT_HEAT_OFF");
            evtDefs.Add(KEY_ID_MIN + 538, "PITOT_HEAT_SET");
            // ZULU_HOURS, MINUTES, DAY and YEAR sets take 539 to 542. There is no ZULU month key,
            // and the local clock sets are at 508 and 509.
            evtDefs.Add(KEY_ID_MIN + 539, "ZULU_HOURS_SET");
            evtDefs.Add(KEY_ID_MIN + 540, "ZULU_MINUTES_SET");
            evtDefs.Add(KEY_ID_MIN + 541, "ZULU_DAY_SET");
            evtDefs.Add(KEY_ID_MIN + 542, "ZULU_YEAR_SET");
            evtDefs.Add(KEY_ID_MIN + 543, "GEAR_UP");
            evtDefs.Add(KEY_ID_MIN + 544, "GEAR_DOWN");
            // Each EGTn triple (INC, DEC, SET) starts at 542 + 3n, so EGT3_INC is 551. It follows
            // the general EGT_INC, DEC and SET at 496 to 498.
            evtDefs.Add(KEY_ID_MIN + 545, "EGT1_INC");
            evtDefs.Add(KEY_ID_MIN + 546, "EGT1_DEC");
            evtDefs.Add(KEY_ID_MIN + 547, "EGT1_SET");
            evtDefs.Add(KEY_ID_MIN + 548, "EGT2_INC");
            evtDefs.Add(KEY_ID_MIN + 549, "EGT2_DEC");
            evtDefs.Add(KEY_ID_MIN + 550, "EGT2_SET");
            evtDefs.Add(KEY_ID_MIN + 551, "EGT3_INC");
            evtDefs.Add(KEY_ID_MIN + 552, "EGT3_DEC");
            evtDefs.Add(KEY_ID_MIN + 553, "EGT3_SET");
            evtDefs.Add(KEY_ID_MIN + 554, "EGT4_INC");
            evtDefs.Add(KEY_ID_MIN + 555, "EGT4_DEC");
            evtDefs.Add(KEY_ID_MIN + 556, "EGT4_SET");
            // Three autopilot triples follow at 557, 560 and 564, for AIRSPEED, MACH and VS.
            // AP_VS_HOLD at 563 sits between them, which pushes the VS triple one place later than
            // a stride of 3 would give.
            evtDefs.Add(KEY_ID_MIN + 557, "AP_AIRSPEED_ON");
            evtDefs.Add(KEY_ID_MIN + 558, "AP_AIRSPEED_OFF");
            evtDefs.Add(KEY_ID_MIN + 559, "AP_AIRSPEED_SET");
            evtDefs.Add(KEY_ID_MIN + 560, "AP_MACH_ON");
            evtDefs.Add(KEY_ID_MIN + 561, "AP_MACH_OFF");
            evtDefs.Add(KEY_ID_MIN + 562, "AP_MACH_SET");
            evtDefs.Add(KEY_ID_MIN + 563, "AP_VS_HOLD");
            evtDefs.Add(KEY_ID_MIN + 564, "AP_VS_ON");
            evtDefs.Add(KEY_ID_MIN + 565, "AP_VS_OFF");
            evtDefs.Add(KEY_ID_MIN + 566, "AP_VS_SET");
            // Five AP_PANEL triples (ON, OFF, SET) start every 3 offsets from 567, in the order
            // ALTITUDE, HEADING, MACH, SPEED, VS. For example, AP_PANEL_SPEED_SET is 576 + 2 =
            // 578.
            evtDefs.Add(KEY_ID_MIN + 567, "AP_PANEL_ALTITUDE_ON");
            evtDefs.Add(KEY_ID_MIN + 568, "AP_PANEL_ALTITUDE_OFF");
            evtDefs.Add(KEY_ID_MIN + 569, "AP_PANEL_ALTITUDE_SET");
            evtDefs.Add(KEY_ID_MIN + 570, "AP_PANEL_HEADING_ON");
            evtDefs.Add(KEY_ID_MIN + 571, "AP_PANEL_HEADING_OFF");
            evtDefs.Add(KEY_ID_MIN + 572, "AP_PANEL_HEADING_SET");
            evtDefs.Add(KEY_ID_MIN + 573, "AP_PANEL_MACH_ON");
            evtDefs.Add(KEY_ID_MIN + 574, "AP_PANEL_MACH_OFF");
            evtDefs.Add(KEY_ID_MIN + 575, "AP_PANEL_MACH_SET");
            evtDefs.Add(KEY_ID_MIN + 576, "AP_PANEL_SPEED_ON");
            evtDefs.Add(KEY_ID_MIN + 577, "AP_PANEL_SPEED_OFF");
            evtDefs.Add(KEY_ID_MIN + 578, "AP_PANEL_SPEED_SET");
            evtDefs.Add(KEY_ID_MIN + 579, "AP_PANEL_VS_ON");
            evtDefs.Add(KEY_ID_MIN + 580, "AP_PANEL_VS_OFF");
            evtDefs.Add(KEY_ID_MIN + 581, "AP_PANEL_VS_SET");
            evtDefs.Add(KEY_ID_MIN + 582, "SEE_OWN_AC_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 583, "SEE_OWN_AC_ON");
            evtDefs.Add(KEY_ID_MIN + 584, "SEE_OWN_AC_OFF");
            evtDefs.Add(KEY_ID_MIN + 585, "SEE_OWN_AC_SET");
            // ADF_LOWRANGE_SET and ADF_HIGHRANGE_SET at 586 and 587 have ADF2 forms exactly 1397
            // higher, at 1983 and 1984. AP_ALT_VAR_SET_ENGLISH and AP_VS_VAR_SET_METRIC then take
            // 588 and 589.
            evtDefs.Add(KEY_ID_MIN + 586, "ADF_LOWRANGE_SET");
            evtDefs.Add(KEY_ID_MIN + 587, "ADF_HIGHRANGE_SET");
            evtDefs.Add(KEY_ID_MIN + 588, "AP_ALT_VAR_SET_ENGLISH");
            evtDefs.Add(KEY_ID_MIN + 589, "AP_VS_VAR_SET_METRIC");
            // The engine magneto step keys from 590 to 597 alternate DECR and INCR. MAGNETOn_DECR
            // is at 588 + 2n, so MAGNETO3_DECR is 594 and MAGNETO3_INCR is 595.
            evtDefs.Add(KEY_ID_MIN + 590, "MAGNETO1_DECR");
            evtDefs.Add(KEY_ID_MIN + 591, "MAGNETO1_INCR");
            evtDefs.Add(KEY_ID_MIN + 592, "MAGNETO2_DECR");
            evtDefs.Add(KEY_ID_MIN + 593, "MAGNETO2_INCR");
            evtDefs.Add(KEY_ID_MIN + 594, "MAGNETO3_DECR");
            evtDefs.Add(KEY_ID_MIN + 595, "MAGNETO3_INCR");
            evtDefs.Add(KEY_ID_MIN + 596, "MAGNETO4_DECR");
            evtDefs.Add(KEY_ID_MIN + 597, "MAGNETO4_INCR");

            // Skip 598

            evtDefs.Add(KEY_ID_MIN + 599, "GUNSIGHT_SEL");
            // Offset 598 is empty, and the two gunsight keys take 599 and 600. The weapon keys
            // that come later (620 to 622, 660 to 667, 733 to 736) do not form one block with
            // these.
            evtDefs.Add(KEY_ID_MIN + 600, "GUNSIGHT_TOGGLE");
            // The nine _UP views keep the order of 138 to 146, 463 higher each. VIEW_UP at 609 is
            // the partner of VIEW_DOWN at 146.
            evtDefs.Add(KEY_ID_MIN + 601, "VIEW_FORWARD_UP");
            evtDefs.Add(KEY_ID_MIN + 602, "VIEW_FORWARD_RIGHT_UP");
            evtDefs.Add(KEY_ID_MIN + 603, "VIEW_RIGHT_UP");
            evtDefs.Add(KEY_ID_MIN + 604, "VIEW_REAR_RIGHT_UP");
            evtDefs.Add(KEY_ID_MIN + 605, "VIEW_REAR_UP");
            evtDefs.Add(KEY_ID_MIN + 606, "VIEW_REAR_LEFT_UP");
            evtDefs.Add(KEY_ID_MIN + 607, "VIEW_LEFT_UP");
            evtDefs.Add(KEY_ID_MIN + 608, "VIEW_FORWARD_LEFT_UP");
            evtDefs.Add(KEY_ID_MIN + 609, "VIEW_UP");
            // The single keys from 610 to 614 each have partners elsewhere. MAP_ORIENTATION_SET at
            // 612 pairs with MAP_ORIENTATION_CYCLE at 1155, and WINDOW_TITLES_SET at 613 pairs
            // with WINDOW_TITLES_TOGGLE at 1153.
            evtDefs.Add(KEY_ID_MIN + 610, "SKIP_ACTION");
            evtDefs.Add(KEY_ID_MIN + 611, "VIEW_RESET");
            evtDefs.Add(KEY_ID_MIN + 612, "MAP_ORIENTATION_SET");
            evtDefs.Add(KEY_ID_MIN + 613, "WINDOW_TITLES_SET");
            evtDefs.Add(KEY_ID_MIN + 614, "TEXT_SCROLL_SET");
            evtDefs.Add(KEY_ID_MIN + 615, "VIEW_ALWAYS_PAN_UP");
            evtDefs.Add(KEY_ID_MIN + 616, "VIEW_ALWAYS_PAN_DOWN");
            evtDefs.Add(KEY_ID_MIN + 617, "NEXT_SUB_VIEW");
            evtDefs.Add(KEY_ID_MIN + 618, "PREV_SUB_VIEW");

            // Skip 619

            evtDefs.Add(KEY_ID_MIN + 620, "FIRE_ALL_GUNS");
            // FIRE_ALL_GUNS, FIRE_PRIMARY_GUNS and FIRE_SECONDARY_GUNS take 620 to 622, after the
            // empty 619. The STOP keys at 734 to 736 list PRIMARY, SECONDARY, ALL, so the gap
            // between FIRE and STOP is 113 for primary but 116 for all.
            evtDefs.Add(KEY_ID_MIN + 621, "FIRE_PRIMARY_GUNS");
            evtDefs.Add(KEY_ID_MIN + 622, "FIRE_SECONDARY_GUNS");

            // Skip 623,624,625

            evtDefs.Add(KEY_ID_MIN + 626, "COWLFLAP1_SET");
            // COWLFLAPn_SET is at 625 + n, from 626 to 629, right after the empty 623 to 625. The
            // cowl flap step keys are at 707, 708 and 793 to 800.
            evtDefs.Add(KEY_ID_MIN + 627, "COWLFLAP2_SET");
            evtDefs.Add(KEY_ID_MIN + 628, "COWLFLAP3_SET");
            evtDefs.Add(KEY_ID_MIN + 629, "COWLFLAP4_SET");
            // The view keys take 630 to 632. Offsets 633 and 635 are empty around TOGGLE_RADAR at
            // 634, so present and absent keys alternate again.
            evtDefs.Add(KEY_ID_MIN + 630, "VIEW_TRACK_PAN_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 631, "VIEW_PREVIOUS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 632, "VIEW_CAMERA_SELECT_STARTING");

            // Skip 633

            evtDefs.Add(KEY_ID_MIN + 634, "TOGGLE_RADAR");

            // Skip 635

            evtDefs.Add(KEY_ID_MIN + 636, "ATC_MENU_1");
            // ATC_MENU_d is at 635 + d for d from 1 to 9, and ATC_MENU_0 comes last at 645 instead
            // of first. So ATC_MENU_4 is 639, and digit 0 cannot be found with the same formula.
            evtDefs.Add(KEY_ID_MIN + 637, "ATC_MENU_2");
            evtDefs.Add(KEY_ID_MIN + 638, "ATC_MENU_3");
            evtDefs.Add(KEY_ID_MIN + 639, "ATC_MENU_4");
            evtDefs.Add(KEY_ID_MIN + 640, "ATC_MENU_5");
            evtDefs.Add(KEY_ID_MIN + 641, "ATC_MENU_6");
            evtDefs.Add(KEY_ID_MIN + 642, "ATC_MENU_7");
            evtDefs.Add(KEY_ID_MIN + 643, "ATC_MENU_8");
            evtDefs.Add(KEY_ID_MIN + 644, "ATC_MENU_9");
            evtDefs.Add(KEY_ID_MIN + 645, "ATC_MENU_0");
            // VIEW_AUX_0n is at 646 + n for n from 0 to 5, ending at 651. Offsets 652 to 658 that
            // follow have no entries.
            evtDefs.Add(KEY_ID_MIN + 646, "VIEW_AUX_00");
            evtDefs.Add(KEY_ID_MIN + 647, "VIEW_AUX_01");
            evtDefs.Add(KEY_ID_MIN + 648, "VIEW_AUX_02");
            evtDefs.Add(KEY_ID_MIN + 649, "VIEW_AUX_03");
            evtDefs.Add(KEY_ID_MIN + 650, "VIEW_AUX_04");
            evtDefs.Add(KEY_ID_MIN + 651, "VIEW_AUX_05");

            // Skip 652 - 658

            evtDefs.Add(KEY_ID_MIN + 659, "INVOKE_HELP");
            // SELECT_NEXT_TARGET at 660 is followed by an empty 661 and then UNLOCK_TARGET at 662.
            // SELECT_PREV_TARGET is far away at 733.
            evtDefs.Add(KEY_ID_MIN + 660, "SELECT_NEXT_TARGET");

            // Skip 661

            evtDefs.Add(KEY_ID_MIN + 662, "UNLOCK_TARGET");
            // The seven keys from 663 to 669 run without a break up to KEYBOARD_OVERLAY. Offsets
            // 670 to 672 are then empty before HUD_UNITS at 673.
            evtDefs.Add(KEY_ID_MIN + 663, "TOGGLE_AIRCRAFT_LABELS");
            evtDefs.Add(KEY_ID_MIN + 664, "TOGGLE_DAMAGE_TEXT");
            evtDefs.Add(KEY_ID_MIN + 665, "TOGGLE_ENEMY_INDICATOR");
            evtDefs.Add(KEY_ID_MIN + 666, "WAR_EMERGENCY_POWER");
            evtDefs.Add(KEY_ID_MIN + 667, "BAIL_OUT");
            evtDefs.Add(KEY_ID_MIN + 668, "TOGGLE_RADIO");
            evtDefs.Add(KEY_ID_MIN + 669, "KEYBOARD_OVERLAY");

            // Skip 670, 671, 672

            evtDefs.Add(KEY_ID_MIN + 673, "HUD_UNITS");
            // HUD_COLOR at 674 is the last key before the empty stretch from 675 to 686, which is
            // twelve keys that all miss on lookup.
            evtDefs.Add(KEY_ID_MIN + 674, "HUD_COLOR");

            // Skip 675 - 686

            evtDefs.Add(KEY_ID_MIN + 687, "LETTERBOX");
            evtDefs.Add(KEY_ID_MIN + 688, "ENGINE_AUTO_START");
            // THROTTLE_p for p from 10 to 90 in steps of 10 is at 688 + p / 10. For example,
            // THROTTLE_50 is 693. There are no THROTTLE_0 or THROTTLE_100 entries; THROTTLE_CUT
            // and THROTTLE_FULL cover those ends.
            evtDefs.Add(KEY_ID_MIN + 689, "THROTTLE_10");
            evtDefs.Add(KEY_ID_MIN + 690, "THROTTLE_20");
            evtDefs.Add(KEY_ID_MIN + 691, "THROTTLE_30");
            evtDefs.Add(KEY_ID_MIN + 692, "THROTTLE_40");
            evtDefs.Add(KEY_ID_MIN + 693, "THROTTLE_50");
            evtDefs.Add(KEY_ID_MIN + 694, "THROTTLE_60");
            evtDefs.Add(KEY_ID_MIN + 695, "THROTTLE_70");
            evtDefs.Add(KEY_ID_MIN + 696, "THROTTLE_80");
            evtDefs.Add(KEY_ID_MIN + 697, "THROTTLE_90");
            // FORCE_END at 698 is followed by the empty 699 and 700. ENGINE_AUTO_START at 688
            // pairs with ENGINE_AUTO_SHUTDOWN at 995.
            evtDefs.Add(KEY_ID_MIN + 698, "FORCE_END");

            // Skip 699, 700

            evtDefs.Add(KEY_ID_MIN + 701, "FUEL_PUMP");
            evtDefs.Add(KEY_ID_MIN + 702, "ENGINE_PRIMER");
            evtDefs.Add(KEY_ID_MIN + 703, "TOGGLE_BEACON_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 704, "TOGGLE_TAXI_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 705, "TOGGLE_MASTER_BATTERY");
            evtDefs.Add(KEY_ID_MIN + 706, "TOGGLE_MASTER_ALTERNATOR");
            // INC_COWL_FLAPS and DEC_COWL_FLAPS at 707 and 708 are the general pair. The engine
            // pairs at 793 to 800 put INC_COWL_FLAPSn at 791 + 2n. The empty stretch from 709 to
            // 730 follows.
            evtDefs.Add(KEY_ID_MIN + 707, "INC_COWL_FLAPS");
            evtDefs.Add(KEY_ID_MIN + 708, "DEC_COWL_FLAPS");

            // Skip 709 - 730

            evtDefs.Add(KEY_ID_MIN + 731, "OVERLAYMENU");
            // USERINTERRUPT at 732 follows OVERLAYMENU at 731, which is the first key after the 22
            // empty offsets from 709 to 730.
            evtDefs.Add(KEY_ID_MIN + 732, "USERINTERRUPT");
            evtDefs.Add(KEY_ID_MIN + 733, "SELECT_PREV_TARGET");
            evtDefs.Add(KEY_ID_MIN + 734, "STOP_PRIMARY_GUNS");
            evtDefs.Add(KEY_ID_MIN + 735, "STOP_SECONDARY_GUNS");
            evtDefs.Add(KEY_ID_MIN + 736, "STOP_ALL_GUNS");
            evtDefs.Add(KEY_ID_MIN + 737, "SP_MULTIPLAYER_SCORE_DISPLAY");

            // Skip 738, 739

            evtDefs.Add(KEY_ID_MIN + 740, "AILERON_TRIM_LEFT");
            // The trim step keys take 740 to 743, after the empty 738 and 739. AILERON_TRIM_SET
            // and RUDDER_TRIM_SET are at 1195 and 1196, while their _EX1 forms at 1699 and 1700
            // swap that order.
            evtDefs.Add(KEY_ID_MIN + 741, "AILERON_TRIM_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 742, "RUDDER_TRIM_LEFT");
            evtDefs.Add(KEY_ID_MIN + 743, "RUDDER_TRIM_RIGHT");
            // The radio test and autoswitch toggles take 744 to 749, with COMM and NAV alternating
            // for units 1 and 2. RADIO_COMMNAV3_TEST_TOGGLE is much later at 1427.
            evtDefs.Add(KEY_ID_MIN + 744, "RADIO_COMMNAV1_TEST_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 745, "RADIO_COMMNAV2_TEST_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 746, "RADIO_COMM1_AUTOSWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 747, "RADIO_NAV1_AUTOSWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 748, "RADIO_COMM2_AUTOSWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 749, "RADIO_NAV2_AUTOSWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 750, "DME_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 751, "TOGGLE_PROP_SYNC");
            evtDefs.Add(KEY_ID_MIN + 752, "TOGGLE_FLIGHT_DIRECTOR");
            evtDefs.Add(KEY_ID_MIN + 753, "SYNC_FLIGHT_DIRECTOR_PITCH");
            evtDefs.Add(KEY_ID_MIN + 754, "TOGGLE_ELECTRIC_VACUUM_PUMP");
            evtDefs.Add(KEY_ID_MIN + 755, "AXIS_PROPELLER_SET");
            evtDefs.Add(KEY_ID_MIN + 756, "AXIS_MIXTURE_SET");
            evtDefs.Add(KEY_ID_MIN + 757, "TOGGLE_AVIONICS_MASTER");
            // INC_CONCORDE_NOSE_VISOR and DEC_CONCORDE_NOSE_VISOR at 758 and 759 pair with the
            // full extend and retract keys at 847 and 848.
            evtDefs.Add(KEY_ID_MIN + 758, "INC_CONCORDE_NOSE_VISOR");
            evtDefs.Add(KEY_ID_MIN + 759, "DEC_CONCORDE_NOSE_VISOR");
            evtDefs.Add(KEY_ID_MIN + 760, "TOGGLE_AFTERBURNER");
            evtDefs.Add(KEY_ID_MIN + 761, "TOGGLE_ARM_AUTOFEATHER");
            evtDefs.Add(KEY_ID_MIN + 762, "INC_AUTOBRAKE_CONTROL");
            evtDefs.Add(KEY_ID_MIN + 763, "DEC_AUTOBRAKE_CONTROL");
            // TOGGLE_STARTERn is at 763 + n, from 764 to 767, and TOGGLE_ALL_STARTERS is at 768.
            // The held forms SET_STARTERn_HELD are at 1470 + n.
            evtDefs.Add(KEY_ID_MIN + 764, "TOGGLE_STARTER1");
            evtDefs.Add(KEY_ID_MIN + 765, "TOGGLE_STARTER2");
            evtDefs.Add(KEY_ID_MIN + 766, "TOGGLE_STARTER3");
            evtDefs.Add(KEY_ID_MIN + 767, "TOGGLE_STARTER4");
            evtDefs.Add(KEY_ID_MIN + 768, "TOGGLE_ALL_STARTERS");
            // The failure toggles run from 769 to 781. TOGGLE_ENGINEn_FAILURE is at 776 + n, so
            // engine 3 is 779.
            evtDefs.Add(KEY_ID_MIN + 769, "TOGGLE_VACUUM_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 770, "TOGGLE_ELECTRICAL_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 771, "TOGGLE_PITOT_BLOCKAGE");
            evtDefs.Add(KEY_ID_MIN + 772, "TOGGLE_STATIC_PORT_BLOCKAGE");
            evtDefs.Add(KEY_ID_MIN + 773, "TOGGLE_HYDRAULIC_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 774, "TOGGLE_TOTAL_BRAKE_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 775, "TOGGLE_LEFT_BRAKE_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 776, "TOGGLE_RIGHT_BRAKE_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 777, "TOGGLE_ENGINE1_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 778, "TOGGLE_ENGINE2_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 779, "TOGGLE_ENGINE3_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 780, "TOGGLE_ENGINE4_FAILURE");
            evtDefs.Add(KEY_ID_MIN + 781, "TOGGLE_ALTERNATE_STATIC");
            // ATTITUDE_BARS_POSITION_INC and DEC at 782 and 783 pair with
            // ATTITUDE_BARS_POSITION_SET at 1457. DECISION_HEIGHT_INC and DEC at 785 and 786 pair
            // with DECISION_HEIGHT_SET at 1876.
            evtDefs.Add(KEY_ID_MIN + 782, "ATTITUDE_BARS_POSITION_INC");
            evtDefs.Add(KEY_ID_MIN + 783, "ATTITUDE_BARS_POSITION_DEC");
            evtDefs.Add(KEY_ID_MIN + 784, "TOGGLE_RAD_INS_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 785, "DECISION_HEIGHT_INC");
            evtDefs.Add(KEY_ID_MIN + 786, "DECISION_HEIGHT_DEC");
            // The strings at 787 and 788 are stored exactly as written, and they differ from the
            // strings at 1210 and 1211. They are four separate keys, and a lookup by text has to
            // use the exact string held at the key it targets.
            evtDefs.Add(KEY_ID_MIN + 787, "LOW_HIGHT_WARNING_SET");
            evtDefs.Add(KEY_ID_MIN + 788, "LOW_HIGHT_WARNING_GAUGE_WILL_SET");
            // SET_FUEL_TRANSFER_FORWARD, AFT, AUTO and OFF take 789 to 792.
            // SET_FUEL_TRANSFER_CUSTOM and its index toggle come much later, at 1531 and 1532.
            evtDefs.Add(KEY_ID_MIN + 789, "SET_FUEL_TRANSFER_FORWARD");
            evtDefs.Add(KEY_ID_MIN + 790, "SET_FUEL_TRANSFER_AFT");
            evtDefs.Add(KEY_ID_MIN + 791, "SET_FUEL_TRANSFER_AUTO");
            evtDefs.Add(KEY_ID_MIN + 792, "SET_FUEL_TRANSFER_OFF");
            // The engine cowl flap pairs alternate INC and DEC from 793 to 800. INC_COWL_FLAPSn is
            // at 791 + 2n, so DEC_COWL_FLAPS2 is 796.
            evtDefs.Add(KEY_ID_MIN + 793, "INC_COWL_FLAPS1");
            evtDefs.Add(KEY_ID_MIN + 794, "DEC_COWL_FLAPS1");
            evtDefs.Add(KEY_ID_MIN + 795, "INC_COWL_FLAPS2");
            evtDefs.Add(KEY_ID_MIN + 796, "DEC_COWL_FLAPS2");
            evtDefs.Add(KEY_ID_MIN + 797, "INC_COWL_FLAPS3");
            evtDefs.Add(KEY_ID_MIN + 798, "DEC_COWL_FLAPS3");
            evtDefs.Add(KEY_ID_MIN + 799, "INC_COWL_FLAPS4");
            evtDefs.Add(KEY_ID_MIN + 800, "DEC_COWL_FLAPS4");
            evtDefs.Add(KEY_ID_MIN + 801, "TOGGLE_STRUCTURAL_DEICE");
            evtDefs.Add(KEY_ID_MIN + 802, "TOGGLE_PROPELLER_DEICE");
            evtDefs.Add(KEY_ID_MIN + 803, "TOGGLE_ELECT_FUEL_PUMP");
            evtDefs.Add(KEY_ID_MIN + 804, "TOGGLE_ELECT_FUEL_PUMP1");
            evtDefs.Add(KEY_ID_MIN + 805, "TOGGLE_ELECT_FUEL_PUMP2");
            evtDefs.Add(KEY_ID_MIN + 806, "TOGGLE_ELECT_FUEL_PUMP3");
            evtDefs.Add(KEY_ID_MIN + 807, "TOGGLE_ELECT_FUEL_PUMP4");
            evtDefs.Add(KEY_ID_MIN + 808, "TOGGLE_PRIMER");
            evtDefs.Add(KEY_ID_MIN + 809, "TOGGLE_PRIMER1");
            evtDefs.Add(KEY_ID_MIN + 810, "TOGGLE_PRIMER2");
            evtDefs.Add(KEY_ID_MIN + 811, "TOGGLE_PRIMER3");
            evtDefs.Add(KEY_ID_MIN + 812, "TOGGLE_PRIMER4");
            // ENGINE_FUELFLOW_BUG_POSITIONn is at 812 + n, from 813 to 816. This follows the
            // deice, fuel pump and primer keys, where TOGGLE_ELECT_FUEL_PUMPn is at 803 + n and
            // TOGGLE_PRIMERn at 808 + n.
            evtDefs.Add(KEY_ID_MIN + 813, "ENGINE_FUELFLOW_BUG_POSITION1");
            evtDefs.Add(KEY_ID_MIN + 814, "ENGINE_FUELFLOW_BUG_POSITION2");
            evtDefs.Add(KEY_ID_MIN + 815, "ENGINE_FUELFLOW_BUG_POSITION3");
            evtDefs.Add(KEY_ID_MIN + 816, "ENGINE_FUELFLOW_BUG_POSITION4");
            // The AUTOPILOT speed keys take 817 to 822. They are separate from AP_AIRSPEED_ON, OFF
            // and SET at 557 to 559, even though both groups act on airspeed.
            evtDefs.Add(KEY_ID_MIN + 817, "AUTOPILOT_AIRSPEED_HOLD_CURRENT");
            evtDefs.Add(KEY_ID_MIN + 818, "AUTOPILOT_AIRSPEED_ACQUIRE");
            evtDefs.Add(KEY_ID_MIN + 819, "AUTOPILOT_PANEL_AIRSPEED_SET");
            evtDefs.Add(KEY_ID_MIN + 820, "AUTOPILOT_MACH_HOLD_CURRENT");
            evtDefs.Add(KEY_ID_MIN + 821, "AUTOPILOT_PANEL_MAX_SPEED");
            evtDefs.Add(KEY_ID_MIN + 822, "AUTOPILOT_PANEL_CRUISE_SPEED");
            // TOGGLE_AFTERBURNERn is at 822 + n and TOGGLE_ALTERNATORn at 826 + n. The general
            // TOGGLE_AFTERBURNER is back at 760.
            evtDefs.Add(KEY_ID_MIN + 823, "TOGGLE_AFTERBURNER1");
            evtDefs.Add(KEY_ID_MIN + 824, "TOGGLE_AFTERBURNER2");
            evtDefs.Add(KEY_ID_MIN + 825, "TOGGLE_AFTERBURNER3");
            evtDefs.Add(KEY_ID_MIN + 826, "TOGGLE_AFTERBURNER4");
            evtDefs.Add(KEY_ID_MIN + 827, "TOGGLE_ALTERNATOR1");
            evtDefs.Add(KEY_ID_MIN + 828, "TOGGLE_ALTERNATOR2");
            evtDefs.Add(KEY_ID_MIN + 829, "TOGGLE_ALTERNATOR3");
            evtDefs.Add(KEY_ID_MIN + 830, "TOGGLE_ALTERNATOR4");
            // These four FAST keys are 705 above the normal VOR OBI keys at 126 to 129. The same
            // pattern for VOR3 and VOR4 appears interleaved at 1906 to 1909.
            evtDefs.Add(KEY_ID_MIN + 831, "VOR1_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 832, "VOR1_OBI_FAST_INC");
            evtDefs.Add(KEY_ID_MIN + 833, "VOR2_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 834, "VOR2_OBI_FAST_INC");
            evtDefs.Add(KEY_ID_MIN + 835, "COM_STBY_RADIO_SET");
            // COM_STBY_RADIO_SWITCH_TO and COM_RADIO_SWAP share offset 836 in one joined string.
            // COM1_RADIO_SWAP at 1513 is a different key with its own text.
            evtDefs.Add(KEY_ID_MIN + 836, "COM_STBY_RADIO_SWITCH_TO or COM_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 837, "TOGGLE_ATTITUDE_CAGE");
            evtDefs.Add(KEY_ID_MIN + 838, "TOGGLE_MASTER_BATTERY_ALTERNATOR");
            evtDefs.Add(KEY_ID_MIN + 839, "TOGGLE_GPS_DRIVES_NAV1");
            // The light toggles at 840 to 843 go LOGO, RECOGNITION, WING, NAV. Their sets are
            // spread out: LOGO_LIGHTS_SET at 1697, RECOGNITION at 1698, WING_LIGHTS OFF, ON and
            // SET at 1769 to 1771, and NAV_LIGHTS ON and OFF at 1634 and 1635 with SET at 1650.
            evtDefs.Add(KEY_ID_MIN + 840, "TOGGLE_LOGO_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 841, "TOGGLE_RECOGNITION_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 842, "TOGGLE_WING_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 843, "TOGGLE_NAV_LIGHTS");
            // HELI_BEEP_INCREASE and HELI_BEEP_DECREASE at 844 and 845 pair with HELI_BEEP_SET,
            // which is the very last entry at 2031.
            evtDefs.Add(KEY_ID_MIN + 844, "HELI_BEEP_INCREASE");
            evtDefs.Add(KEY_ID_MIN + 845, "HELI_BEEP_DECREASE");
            evtDefs.Add(KEY_ID_MIN + 846, "AXIS_SPOILER_SET");
            evtDefs.Add(KEY_ID_MIN + 847, "CONCORDE_NOSE_VISOR_FULL_EXT");
            evtDefs.Add(KEY_ID_MIN + 848, "CONCORDE_NOSE_VISOR_FULL_RET");
            evtDefs.Add(KEY_ID_MIN + 849, "LOD_ZOOM_IN");
            evtDefs.Add(KEY_ID_MIN + 850, "LOD_ZOOM_OUT");
            // AXIS_LEFT_BRAKE_SET and AXIS_RIGHT_BRAKE_SET at 851 and 852 have linear forms
            // exactly 915 higher, at 1766 and 1767.
            evtDefs.Add(KEY_ID_MIN + 851, "AXIS_LEFT_BRAKE_SET");
            evtDefs.Add(KEY_ID_MIN + 852, "AXIS_RIGHT_BRAKE_SET");
            // Three toggles here have set forms later. TOGGLE_WING_FOLD at 854 pairs with
            // SET_WING_FOLD at 1346 and with WING_FOLD_OFF, ON and SET at 2020 to 2022.
            // TOGGLE_TAIL_HOOK_HANDLE at 855 pairs with SET_TAIL_HOOK_HANDLE at 1345.
            // TOGGLE_AIRCRAFT_EXIT at 853 has a FAST form at 1485.
            evtDefs.Add(KEY_ID_MIN + 853, "TOGGLE_AIRCRAFT_EXIT");
            evtDefs.Add(KEY_ID_MIN + 854, "TOGGLE_WING_FOLD");
            evtDefs.Add(KEY_ID_MIN + 855, "TOGGLE_TAIL_HOOK_HANDLE");
            // The drop tank keys take 856 to 858, with only tanks 1 and 2 named. Offsets 859 to
            // 862 after them are empty.
            evtDefs.Add(KEY_ID_MIN + 856, "RELEASE_DROP_TANK_ALL");
            evtDefs.Add(KEY_ID_MIN + 857, "RELEASE_DROP_TANK_1");
            evtDefs.Add(KEY_ID_MIN + 858, "RELEASE_DROP_TANK_2");

            // Skip 859 - 862

            evtDefs.Add(KEY_ID_MIN + 863, "MAGNETO_SET");
            // MAGNETOn_SET is at 863 + n, from 864 to 867, following MAGNETO_SET at 863.
            evtDefs.Add(KEY_ID_MIN + 864, "MAGNETO1_SET");
            evtDefs.Add(KEY_ID_MIN + 865, "MAGNETO2_SET");
            evtDefs.Add(KEY_ID_MIN + 866, "MAGNETO3_SET");
            evtDefs.Add(KEY_ID_MIN + 867, "MAGNETO4_SET");
            // PANEL_HUD_NEXT at 868 and PANEL_HUD_PREVIOUS at 871 are split by the two tooltip
            // keys, so they are not adjacent. Offsets 872 to 876 after them are empty.
            evtDefs.Add(KEY_ID_MIN + 868, "PANEL_HUD_NEXT");
            evtDefs.Add(KEY_ID_MIN + 869, "TOOLTIP_UNITS_SET");
            evtDefs.Add(KEY_ID_MIN + 870, "TOOLTIP_UNITS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 871, "PANEL_HUD_PREVIOUS");

            // Skip 872 - 876

            evtDefs.Add(KEY_ID_MIN + 877, "VIEW_SNAP_PANEL");
            // The view snap and pan keys take 877 to 881, and 882 and 883 are empty.
            // PAN_RESET_COCKPIT at 879 is distinct from PAN_RESET at 339.
            evtDefs.Add(KEY_ID_MIN + 878, "VIEW_SNAP_PANEL_RESET");
            evtDefs.Add(KEY_ID_MIN + 879, "PAN_RESET_COCKPIT");
            evtDefs.Add(KEY_ID_MIN + 880, "PAN_VIEW");
            evtDefs.Add(KEY_ID_MIN + 881, "SNAP_VIEW");

            // Skip 882, 883

            evtDefs.Add(KEY_ID_MIN + 884, "AXIS_THROTTLE1_SET");
            // The engine axis keys form triples from 884 to 895 in the order THROTTLE, PROPELLER,
            // MIXTURE. AXIS_THROTTLEn_SET is at 881 + 3n, AXIS_PROPELLERn_SET at 882 + 3n and
            // AXIS_MIXTUREn_SET at 883 + 3n, so AXIS_MIXTURE2_SET is 889.
            evtDefs.Add(KEY_ID_MIN + 885, "AXIS_PROPELLER1_SET");
            evtDefs.Add(KEY_ID_MIN + 886, "AXIS_MIXTURE1_SET");
            evtDefs.Add(KEY_ID_MIN + 887, "AXIS_THROTTLE2_SET");
            evtDefs.Add(KEY_ID_MIN + 888, "AXIS_PROPELLER2_SET");
            evtDefs.Add(KEY_ID_MIN + 889, "AXIS_MIXTURE2_SET");
            evtDefs.Add(KEY_ID_MIN + 890, "AXIS_THROTTLE3_SET");
            evtDefs.Add(KEY_ID_MIN + 891, "AXIS_PROPELLER3_SET");
            evtDefs.Add(KEY_ID_MIN + 892, "AXIS_MIXTURE3_SET");
            evtDefs.Add(KEY_ID_MIN + 893, "AXIS_THROTTLE4_SET");
            evtDefs.Add(KEY_ID_MIN + 894, "AXIS_PROPELLER4_SET");
            evtDefs.Add(KEY_ID_MIN + 895, "AXIS_MIXTURE4_SET");
            evtDefs.Add(KEY_ID_MIN + 896, "FLIGHT_MAP");
            evtDefs.Add(KEY_ID_MIN + 897, "LABEL_COLOR_CYCLE");
            // The COM carry keys are at 898 and 899. The COM2 block from 900 to 908 puts each
            // carry key right after its fraction step, unlike COM3 at 1418 to 1426, so the same
            // COM2 and COM3 name is 512 apart for RADIO_SET but 518 apart for RADIO_SWAP.
            evtDefs.Add(KEY_ID_MIN + 898, "COM_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 899, "COM_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 900, "COM2_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 901, "COM2_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 902, "COM2_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 903, "COM2_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 904, "COM2_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 905, "COM2_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 906, "COM2_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 907, "COM2_STBY_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 908, "COM2_RADIO_SWAP");
            // NAV1 has DEC_CARRY, INC_CARRY, STBY_SET and SWAP at 909 to 912, and NAV2 repeats
            // them 4 higher at 913 to 916. So NAV2_STBY_SET is 911 + 4 = 915.
            evtDefs.Add(KEY_ID_MIN + 909, "NAV1_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 910, "NAV1_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 911, "NAV1_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 912, "NAV1_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 913, "NAV2_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 914, "NAV2_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 915, "NAV2_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 916, "NAV2_RADIO_SWAP");
            // ADF1_RADIO_TENTHS_DEC and INC at 917 and 918 list DEC first. The ADF2 tenths keys
            // are at 1011 for INC and 1015 for DEC, so the two radios do not share one offset.
            evtDefs.Add(KEY_ID_MIN + 917, "ADF1_RADIO_TENTHS_DEC");
            evtDefs.Add(KEY_ID_MIN + 918, "ADF1_RADIO_TENTHS_INC");
            evtDefs.Add(KEY_ID_MIN + 919, "XPNDR_1000_DEC");
            evtDefs.Add(KEY_ID_MIN + 920, "XPNDR_100_DEC");
            evtDefs.Add(KEY_ID_MIN + 921, "XPNDR_10_DEC");
            evtDefs.Add(KEY_ID_MIN + 922, "XPNDR_1_DEC");
            // XPNDR_DEC_CARRY and INC_CARRY at 923 and 924 complement the digit keys.
            // ADF_FRACT_DEC_CARRY and INC_CARRY at 925 and 926 pair with ADF2_FRACT_INC_CARRY and
            // DEC_CARRY at 1018 and 1019, which are listed in the other order.
            evtDefs.Add(KEY_ID_MIN + 923, "XPNDR_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 924, "XPNDR_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 925, "ADF_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 926, "ADF_FRACT_INC_CARRY");
            // COM1_TRANSMIT_SELECT and COM2_TRANSMIT_SELECT take 927 and 928, and there is no COM3
            // transmit select. The receive all toggle and set take 929 and 930, and then 931 to
            // 940 are empty.
            evtDefs.Add(KEY_ID_MIN + 927, "COM1_TRANSMIT_SELECT");
            evtDefs.Add(KEY_ID_MIN + 928, "COM2_TRANSMIT_SELECT");
            evtDefs.Add(KEY_ID_MIN + 929, "COM_RECEIVE_ALL_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 930, "COM_RECEIVE_ALL_SET");

            // Skip 931 - 940

            evtDefs.Add(KEY_ID_MIN + 941, "MARKER_SOUND_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 942, "MARKER_SOUND_SET");
            evtDefs.Add(KEY_ID_MIN + 943, "ADF_COMPLETE_SET");
            evtDefs.Add(KEY_ID_MIN + 944, "ADF_OUTSIDE_SOURCE");
            evtDefs.Add(KEY_ID_MIN + 945, "ADF_NEEDLE_SET");
            evtDefs.Add(KEY_ID_MIN + 946, "TOGGLE_WATER_RUDDER");
            // PUSHBACK_SET at 947 leads the engine anti-ice keys. TOGGLE_ENGn is at 947 + n and
            // SET_ENGn at 951 + n, so ANTI_ICE_SET_ENG3 is 954.
            evtDefs.Add(KEY_ID_MIN + 947, "PUSHBACK_SET");
            evtDefs.Add(KEY_ID_MIN + 948, "ANTI_ICE_TOGGLE_ENG1");
            evtDefs.Add(KEY_ID_MIN + 949, "ANTI_ICE_TOGGLE_ENG2");
            evtDefs.Add(KEY_ID_MIN + 950, "ANTI_ICE_TOGGLE_ENG3");
            evtDefs.Add(KEY_ID_MIN + 951, "ANTI_ICE_TOGGLE_ENG4");
            evtDefs.Add(KEY_ID_MIN + 952, "ANTI_ICE_SET_ENG1");
            evtDefs.Add(KEY_ID_MIN + 953, "ANTI_ICE_SET_ENG2");
            evtDefs.Add(KEY_ID_MIN + 954, "ANTI_ICE_SET_ENG3");
            evtDefs.Add(KEY_ID_MIN + 955, "ANTI_ICE_SET_ENG4");
            evtDefs.Add(KEY_ID_MIN + 956, "RELOAD_PANELS");
            // TOGGLE_FUEL_VALVE_ALL at 957 is followed by TOGGLE_FUEL_VALVE_ENGn at 957 + n. The
            // set forms SET_FUEL_VALVE_ENGn are at 1743 + n.
            evtDefs.Add(KEY_ID_MIN + 957, "TOGGLE_FUEL_VALVE_ALL");
            evtDefs.Add(KEY_ID_MIN + 958, "TOGGLE_FUEL_VALVE_ENG1");
            evtDefs.Add(KEY_ID_MIN + 959, "TOGGLE_FUEL_VALVE_ENG2");
            evtDefs.Add(KEY_ID_MIN + 960, "TOGGLE_FUEL_VALVE_ENG3");
            evtDefs.Add(KEY_ID_MIN + 961, "TOGGLE_FUEL_VALVE_ENG4");
            // TUG_HEADING and TUG_SPEED at 962 and 963 go with TUG_DISABLE at 997 and PUSHBACK_SET
            // at 947. CHASE_VIEW_NEXT and PREV follow at 964 and 965, with CHASE_VIEW_TOGGLE at
            // 979.
            evtDefs.Add(KEY_ID_MIN + 962, "TUG_HEADING");
            evtDefs.Add(KEY_ID_MIN + 963, "TUG_SPEED");
            evtDefs.Add(KEY_ID_MIN + 964, "CHASE_VIEW_NEXT");
            evtDefs.Add(KEY_ID_MIN + 965, "CHASE_VIEW_PREV");
            evtDefs.Add(KEY_ID_MIN + 966, "AP_NAV_SELECT_SET");
            evtDefs.Add(KEY_ID_MIN + 967, "AXIS_PAN_PITCH");
            evtDefs.Add(KEY_ID_MIN + 968, "AXIS_PAN_HEADING");
            evtDefs.Add(KEY_ID_MIN + 969, "AXIS_PAN_TILT");
            evtDefs.Add(KEY_ID_MIN + 970, "PANEL_ID_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 971, "PANEL_ID_OPEN");
            evtDefs.Add(KEY_ID_MIN + 972, "PANEL_ID_CLOSE");
            // The bug select keys are HEADING at 973, ALTITUDE at 974 and VSI at 975.
            // AIRSPEED_BUG_SELECT is apart from them at 996.
            evtDefs.Add(KEY_ID_MIN + 973, "HEADING_BUG_SELECT");
            evtDefs.Add(KEY_ID_MIN + 974, "ALTITUDE_BUG_SELECT");
            evtDefs.Add(KEY_ID_MIN + 975, "VSI_BUG_SELECT");
            evtDefs.Add(KEY_ID_MIN + 976, "CONTROL_RELOAD_USER_AIRCRAFT");
            evtDefs.Add(KEY_ID_MIN + 977, "ATC_MENU_OPEN");
            evtDefs.Add(KEY_ID_MIN + 978, "ATC_MENU_CLOSE");
            evtDefs.Add(KEY_ID_MIN + 979, "CHASE_VIEW_TOGGLE");
            // Selector 2 repeats the eight-key order of 419 to 426 at 980 to 987, exactly 561
            // higher. For example, FUEL_SELECTOR_2_RIGHT is 422 + 561 = 983.
            evtDefs.Add(KEY_ID_MIN + 980, "FUEL_SELECTOR_2_OFF");
            evtDefs.Add(KEY_ID_MIN + 981, "FUEL_SELECTOR_2_ALL");
            evtDefs.Add(KEY_ID_MIN + 982, "FUEL_SELECTOR_2_LEFT");
            evtDefs.Add(KEY_ID_MIN + 983, "FUEL_SELECTOR_2_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 984, "FUEL_SELECTOR_2_LEFT_AUX");
            evtDefs.Add(KEY_ID_MIN + 985, "FUEL_SELECTOR_2_RIGHT_AUX");
            evtDefs.Add(KEY_ID_MIN + 986, "FUEL_SELECTOR_2_CENTER");
            evtDefs.Add(KEY_ID_MIN + 987, "FUEL_SELECTOR_2_SET");
            // The seven EYEPOINT keys take 988 to 994 in the order UP, DOWN, RIGHT, LEFT, FORWARD,
            // BACK, RESET. Note that RIGHT comes before LEFT here.
            evtDefs.Add(KEY_ID_MIN + 988, "EYEPOINT_UP");
            evtDefs.Add(KEY_ID_MIN + 989, "EYEPOINT_DOWN");
            evtDefs.Add(KEY_ID_MIN + 990, "EYEPOINT_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 991, "EYEPOINT_LEFT");
            evtDefs.Add(KEY_ID_MIN + 992, "EYEPOINT_FORWARD");
            evtDefs.Add(KEY_ID_MIN + 993, "EYEPOINT_BACK");
            evtDefs.Add(KEY_ID_MIN + 994, "EYEPOINT_RESET");
            evtDefs.Add(KEY_ID_MIN + 995, "ENGINE_AUTO_SHUTDOWN");
            evtDefs.Add(KEY_ID_MIN + 996, "AIRSPEED_BUG_SELECT");
            evtDefs.Add(KEY_ID_MIN + 997, "TUG_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 998, "AXIS_FLAPS_SET");
            evtDefs.Add(KEY_ID_MIN + 999, "TOGGLE_MASTER_IGNITION_SWITCH");
            // TOGGLE_FEATHER_SWITCHES at 1000 is followed by TOGGLE_FEATHER_SWITCH_n at 1000 + n,
            // from 1001 to 1004.
            evtDefs.Add(KEY_ID_MIN + 1000, "TOGGLE_FEATHER_SWITCHES");
            evtDefs.Add(KEY_ID_MIN + 1001, "TOGGLE_FEATHER_SWITCH_1");
            evtDefs.Add(KEY_ID_MIN + 1002, "TOGGLE_FEATHER_SWITCH_2");
            evtDefs.Add(KEY_ID_MIN + 1003, "TOGGLE_FEATHER_SWITCH_3");
            evtDefs.Add(KEY_ID_MIN + 1004, "TOGGLE_FEATHER_SWITCH_4");
            evtDefs.Add(KEY_ID_MIN + 1005, "TOGGLE_TAILWHEEL_LOCK");
            evtDefs.Add(KEY_ID_MIN + 1006, "ADF_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1007, "ADF_WHOLE_DEC");
            // The ADF2 block from 1008 to 1020 puts each digit decrement 4 above its increment, so
            // ADF2_10_DEC is 1009 + 4 = 1013. The ADF1 counterparts are scattered, so no single
            // offset maps ADF to ADF2.
            evtDefs.Add(KEY_ID_MIN + 1008, "ADF2_100_INC");
            evtDefs.Add(KEY_ID_MIN + 1009, "ADF2_10_INC");
            evtDefs.Add(KEY_ID_MIN + 1010, "ADF2_1_INC");
            evtDefs.Add(KEY_ID_MIN + 1011, "ADF2_RADIO_TENTHS_INC");
            evtDefs.Add(KEY_ID_MIN + 1012, "ADF2_100_DEC");
            evtDefs.Add(KEY_ID_MIN + 1013, "ADF2_10_DEC");
            evtDefs.Add(KEY_ID_MIN + 1014, "ADF2_1_DEC");
            evtDefs.Add(KEY_ID_MIN + 1015, "ADF2_RADIO_TENTHS_DEC");
            evtDefs.Add(KEY_ID_MIN + 1016, "ADF2_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1017, "ADF2_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1018, "ADF2_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1019, "ADF2_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1020, "ADF2_COMPLETE_SET");
            // The RADIO_ADF2_IDENT keys at 1021 to 1024 use the action order DISABLE, ENABLE,
            // TOGGLE, SET, which is the same as the grid at 296. The VOR3 and VOR4 ident keys at
            // 1973 use a different order.
            evtDefs.Add(KEY_ID_MIN + 1021, "RADIO_ADF2_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 1022, "RADIO_ADF2_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 1023, "RADIO_ADF2_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1024, "RADIO_ADF2_IDENT_SET");
            // Selector 3 repeats the eight-key selector order at 1025 to 1032, and selector 4
            // follows 8 higher at 1033 to 1040. So FUEL_SELECTOR_4_SET is 1032 + 8 = 1040.
            evtDefs.Add(KEY_ID_MIN + 1025, "FUEL_SELECTOR_3_OFF");
            evtDefs.Add(KEY_ID_MIN + 1026, "FUEL_SELECTOR_3_ALL");
            evtDefs.Add(KEY_ID_MIN + 1027, "FUEL_SELECTOR_3_LEFT");
            evtDefs.Add(KEY_ID_MIN + 1028, "FUEL_SELECTOR_3_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 1029, "FUEL_SELECTOR_3_LEFT_AUX");
            evtDefs.Add(KEY_ID_MIN + 1030, "FUEL_SELECTOR_3_RIGHT_AUX");
            evtDefs.Add(KEY_ID_MIN + 1031, "FUEL_SELECTOR_3_CENTER");
            evtDefs.Add(KEY_ID_MIN + 1032, "FUEL_SELECTOR_3_SET");
            evtDefs.Add(KEY_ID_MIN + 1033, "FUEL_SELECTOR_4_OFF");
            evtDefs.Add(KEY_ID_MIN + 1034, "FUEL_SELECTOR_4_ALL");
            evtDefs.Add(KEY_ID_MIN + 1035, "FUEL_SELECTOR_4_LEFT");
            evtDefs.Add(KEY_ID_MIN + 1036, "FUEL_SELECTOR_4_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 1037, "FUEL_SELECTOR_4_LEFT_AUX");
            evtDefs.Add(KEY_ID_MIN + 1038, "FUEL_SELECTOR_4_RIGHT_AUX");
            evtDefs.Add(KEY_ID_MIN + 1039, "FUEL_SELECTOR_4_CENTER");
            evtDefs.Add(KEY_ID_MIN + 1040, "FUEL_SELECTOR_4_SET");
            evtDefs.Add(KEY_ID_MIN + 1041, "INDUCTOR_COMPASS_REF_INC");
            evtDefs.Add(KEY_ID_MIN + 1042, "INDUCTOR_COMPASS_REF_DEC");
            evtDefs.Add(KEY_ID_MIN + 1043, "TOGGLE_CABIN_LIGHTS");
            evtDefs.Add(KEY_ID_MIN + 1044, "RESET_G_FORCE_INDICATOR");
            evtDefs.Add(KEY_ID_MIN + 1045, "RESET_MAX_RPM_INDICATOR");
            evtDefs.Add(KEY_ID_MIN + 1046, "MANUAL_FUEL_TRANSFER");
            // AP_PITCH_REF_INC_UP, INC_DN and SELECT take 1047 to 1049. AP_PITCH_REF_SET is much
            // later at 1762.
            evtDefs.Add(KEY_ID_MIN + 1047, "AP_PITCH_REF_INC_UP");
            evtDefs.Add(KEY_ID_MIN + 1048, "AP_PITCH_REF_INC_DN");
            evtDefs.Add(KEY_ID_MIN + 1049, "AP_PITCH_REF_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1050, "SIM_RESET");
            evtDefs.Add(KEY_ID_MIN + 1051, "ROTOR_BRAKE");
            evtDefs.Add(KEY_ID_MIN + 1052, "ROTOR_CLUTCH_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1053, "ROTOR_CLUTCH_SWITCH_SET");
            // The rotor keys from 1051 to 1058 each come in their own shape. ROTOR_BRAKE is a
            // single key, CLUTCH and GOV have TOGGLE and SET, and LATERAL_TRIM has INC, DEC and
            // SET. The LONGITUDINAL_TRIM keys at 1935 to 1937 list SET first instead.
            evtDefs.Add(KEY_ID_MIN + 1054, "ROTOR_GOV_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1055, "ROTOR_GOV_SWITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 1056, "ROTOR_LATERAL_TRIM_INC");
            evtDefs.Add(KEY_ID_MIN + 1057, "ROTOR_LATERAL_TRIM_DEC");
            evtDefs.Add(KEY_ID_MIN + 1058, "ROTOR_LATERAL_TRIM_SET");
            evtDefs.Add(KEY_ID_MIN + 1059, "CROSS_FEED_OPEN");
            evtDefs.Add(KEY_ID_MIN + 1060, "CROSS_FEED_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1061, "VIRTUAL_COPILOT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1062, "VIRTUAL_COPILOT_SET");
            evtDefs.Add(KEY_ID_MIN + 1063, "VIRTUAL_COPILOT_ACTION");
            evtDefs.Add(KEY_ID_MIN + 1064, "MIXTURE_SET_BEST");
            evtDefs.Add(KEY_ID_MIN + 1065, "ADD_FUEL_QUANTITY");
            // GPS_POWER_BUTTON at 1066 is followed by an empty 1067. The GPS button run then
            // resumes at GPS_NEAREST_BUTTON, 1068.
            evtDefs.Add(KEY_ID_MIN + 1066, "GPS_POWER_BUTTON");

            // Skip 1067

            evtDefs.Add(KEY_ID_MIN + 1068, "GPS_NEAREST_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1069, "GPS_OBS_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1070, "GPS_MSG_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1071, "GPS_MSG_BUTTON_DOWN");
            evtDefs.Add(KEY_ID_MIN + 1072, "GPS_MSG_BUTTON_UP");
            evtDefs.Add(KEY_ID_MIN + 1073, "GPS_FLIGHTPLAN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1074, "GPS_VNAV_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1075, "GPS_TERRAIN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1076, "GPS_PROCEDURE_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1077, "GPS_SETUP_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1078, "GPS_ACTIVATE_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1079, "GPS_ZOOMIN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1080, "GPS_ZOOMOUT_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1081, "GPS_DIRECTTO_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1082, "GPS_MENU_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1083, "GPS_CLEAR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1084, "GPS_CLEAR_ALL_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1085, "GPS_CLEAR_BUTTON_DOWN");
            evtDefs.Add(KEY_ID_MIN + 1086, "GPS_CLEAR_BUTTON_UP");
            evtDefs.Add(KEY_ID_MIN + 1087, "GPS_ENTER_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1088, "GPS_CURSOR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1089, "GPS_GROUP_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1090, "GPS_GROUP_KNOB_DEC");
            evtDefs.Add(KEY_ID_MIN + 1091, "GPS_PAGE_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1092, "GPS_PAGE_KNOB_DEC");
            // GPS_BUTTONn is at 1092 + n, from 1093 to 1097. Only five numbered GPS buttons have
            // keys.
            evtDefs.Add(KEY_ID_MIN + 1093, "GPS_BUTTON1");
            evtDefs.Add(KEY_ID_MIN + 1094, "GPS_BUTTON2");
            evtDefs.Add(KEY_ID_MIN + 1095, "GPS_BUTTON3");
            evtDefs.Add(KEY_ID_MIN + 1096, "GPS_BUTTON4");
            evtDefs.Add(KEY_ID_MIN + 1097, "GPS_BUTTON5");
            // The DECR_SMALL keys come in three groups of five: THROTTLE at 1098, PROP_PITCH at
            // 1103 and MIXTURE at 1108. Each group gives its engine n key at the base offset plus
            // n, so PROP_PITCH3_DECR_SMALL is 1106.
            evtDefs.Add(KEY_ID_MIN + 1098, "THROTTLE_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1099, "THROTTLE1_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1100, "THROTTLE2_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1101, "THROTTLE3_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1102, "THROTTLE4_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1103, "PROP_PITCH_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1104, "PROP_PITCH1_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1105, "PROP_PITCH2_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1106, "PROP_PITCH3_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1107, "PROP_PITCH4_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1108, "MIXTURE_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1109, "MIXTURE1_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1110, "MIXTURE2_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1111, "MIXTURE3_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1112, "MIXTURE4_DECR_SMALL");
            evtDefs.Add(KEY_ID_MIN + 1113, "REPAIR_AND_REFUEL");
            evtDefs.Add(KEY_ID_MIN + 1114, "DME_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1115, "FUEL_DUMP_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1116, "HORN_TRIGGER");
            evtDefs.Add(KEY_ID_MIN + 1117, "VIEW_COCKPIT_FORWARD");
            evtDefs.Add(KEY_ID_MIN + 1118, "VIEW_VIRTUAL_COCKPIT_FORWARD");
            evtDefs.Add(KEY_ID_MIN + 1119, "ADVENTURE_ACTION");

            // Skip 1120

            evtDefs.Add(KEY_ID_MIN + 1121, "REQUEST_FUEL");
            evtDefs.Add(KEY_ID_MIN + 1122, "RELEASE_DROPPABLE_OBJECTS");
            evtDefs.Add(KEY_ID_MIN + 1123, "VIEW_PANEL_ALPHA_SET");
            evtDefs.Add(KEY_ID_MIN + 1124, "VIEW_PANEL_ALPHA_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1125, "VIEW_PANEL_ALPHA_INC");
            evtDefs.Add(KEY_ID_MIN + 1126, "VIEW_PANEL_ALPHA_DEC");
            evtDefs.Add(KEY_ID_MIN + 1127, "VIEW_LINKING_SET");
            evtDefs.Add(KEY_ID_MIN + 1128, "VIEW_LINKING_TOGGLE");
            // The RADIO_SELECTED_DME_IDENT keys go ENABLE, DISABLE, SET, TOGGLE at 1129 to 1132.
            // This is a different action order from the grid at 296, so an index into one group
            // does not carry over to the other.
            evtDefs.Add(KEY_ID_MIN + 1129, "RADIO_SELECTED_DME_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 1130, "RADIO_SELECTED_DME_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 1131, "RADIO_SELECTED_DME_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 1132, "RADIO_SELECTED_DME_IDENT_TOGGLE");
            // LEFT_MAIN for selector n is at 1132 + n and RIGHT_MAIN at 1136 + n, for 1 to 4.
            // Selector 1 is written without a digit, so FUEL_SELECTOR_LEFT_MAIN at 1133 is its
            // entry.
            evtDefs.Add(KEY_ID_MIN + 1133, "FUEL_SELECTOR_LEFT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1134, "FUEL_SELECTOR_2_LEFT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1135, "FUEL_SELECTOR_3_LEFT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1136, "FUEL_SELECTOR_4_LEFT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1137, "FUEL_SELECTOR_RIGHT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1138, "FUEL_SELECTOR_2_RIGHT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1139, "FUEL_SELECTOR_3_RIGHT_MAIN");
            evtDefs.Add(KEY_ID_MIN + 1140, "FUEL_SELECTOR_4_RIGHT_MAIN");

            // Skip 1141 - 1146

            evtDefs.Add(KEY_ID_MIN + 1147, "GAUGE_KEYSTROKE");
            // MULTIPLAYER_VOICE_CAPTURE_START and STOP at 1148 and 1149 have broadcast forms
            // exactly 51 higher, at 1199 and 1200. This follows GAUGE_KEYSTROKE at 1147, after the
            // empty 1141 to 1146.
            evtDefs.Add(KEY_ID_MIN + 1148, "MULTIPLAYER_VOICE_CAPTURE_START");
            evtDefs.Add(KEY_ID_MIN + 1149, "MULTIPLAYER_VOICE_CAPTURE_STOP");
            evtDefs.Add(KEY_ID_MIN + 1150, "SIMUI_WINDOW_HIDESHOW");
            evtDefs.Add(KEY_ID_MIN + 1151, "TOGGLE_VARIOMETER_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1152, "TOGGLE_TURN_INDICATOR_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1153, "WINDOW_TITLES_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1154, "AXIS_INDICATOR_CYCLE");
            evtDefs.Add(KEY_ID_MIN + 1155, "MAP_ORIENTATION_CYCLE");
            evtDefs.Add(KEY_ID_MIN + 1156, "POINT_OF_INTEREST_TOGGLE_POINTER");
            evtDefs.Add(KEY_ID_MIN + 1157, "POINT_OF_INTEREST_CYCLE_PREVIOUS");
            evtDefs.Add(KEY_ID_MIN + 1158, "POINT_OF_INTEREST_CYCLE_NEXT");
            evtDefs.Add(KEY_ID_MIN + 1159, "TOGGLE_JETWAY");
            evtDefs.Add(KEY_ID_MIN + 1160, "RETRACT_FLOAT_SWITCH_DEC");
            evtDefs.Add(KEY_ID_MIN + 1161, "RETRACT_FLOAT_SWITCH_INC");
            evtDefs.Add(KEY_ID_MIN + 1162, "TOGGLE_WATER_BALLAST_VALVE");
            evtDefs.Add(KEY_ID_MIN + 1163, "VIEW_CHASE_DISTANCE_ADD");
            evtDefs.Add(KEY_ID_MIN + 1164, "VIEW_CHASE_DISTANCE_SUB");
            evtDefs.Add(KEY_ID_MIN + 1165, "AVIONICS_MASTER_SET");
            evtDefs.Add(KEY_ID_MIN + 1166, "EXTERNAL_SYSTEM_SET");
            evtDefs.Add(KEY_ID_MIN + 1167, "EXTERNAL_SYSTEM_TOGGLE");
            // The APU keys take 1168 to 1171 and EXTINGUISH_ENGINE_FIRE follows at 1172.
            // APU_EXTINGUISH_FIRE is at 1290, and the APU bleed air keys are at 1550 and 1551.
            evtDefs.Add(KEY_ID_MIN + 1168, "APU_STARTER");
            evtDefs.Add(KEY_ID_MIN + 1169, "APU_OFF_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1170, "APU_GENERATOR_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1171, "APU_GENERATOR_SWITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 1172, "EXTINGUISH_ENGINE_FIRE");
            // AP_MAX_BANK_INC and DEC at 1173 and 1174 pair with AP_MAX_BANK_SET at 1717,
            // AP_MAX_BANK_ANGLE_SET at 1897 and AP_MAX_BANK_VELOCITY_SET at 1898.
            evtDefs.Add(KEY_ID_MIN + 1173, "AP_MAX_BANK_INC");
            evtDefs.Add(KEY_ID_MIN + 1174, "AP_MAX_BANK_DEC");
            evtDefs.Add(KEY_ID_MIN + 1175, "AP_N1_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1176, "HYDRAULIC_SWITCH_TOGGLE");
            // DECISION_ALTITUDE_MSL_INC and DEC at 1177 and 1178 pair with
            // DECISION_ALTITUDE_MSL_SET at 1877. BLEED_AIR_SOURCE_CONTROL_INC and DEC at 1179 and
            // 1180 pair with BLEED_AIR_SOURCE_CONTROL_SET at 1350.
            evtDefs.Add(KEY_ID_MIN + 1177, "DECISION_ALTITUDE_MSL_INC");
            evtDefs.Add(KEY_ID_MIN + 1178, "DECISION_ALTITUDE_MSL_DEC");
            evtDefs.Add(KEY_ID_MIN + 1179, "BLEED_AIR_SOURCE_CONTROL_INC");
            evtDefs.Add(KEY_ID_MIN + 1180, "BLEED_AIR_SOURCE_CONTROL_DEC");
            // TURBINE_IGNITION_SWITCH_TOGGLE at 1181 has set forms at 1480, and
            // TURBINE_IGNITION_SWITCH_SETn is at 1480 + n.
            evtDefs.Add(KEY_ID_MIN + 1181, "TURBINE_IGNITION_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1182, "CABIN_NO_SMOKING_ALERT_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1183, "CABIN_SEATBELTS_ALERT_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1184, "ANTISKID_BRAKES_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1185, "GPWS_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1186, "VIDEO_RECORD_TOGGLE");
            // SET_AUTOBRAKE_CONTROL at 1187 joins the autobrake INC and DEC at 762 and 763,
            // AUTOBRAKE_LO, MED and HI_SET at 1740 to 1742, and AUTOBRAKE_DISARM at 1756.
            evtDefs.Add(KEY_ID_MIN + 1187, "SET_AUTOBRAKE_CONTROL");
            evtDefs.Add(KEY_ID_MIN + 1188, "TOGGLE_AIRPORT_NAME_DISPLAY");
            evtDefs.Add(KEY_ID_MIN + 1189, "TOGGLE_MASTER_STARTER_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1190, "GEAR_EMERGENCY_HANDLE_TOGGLE");

            // Skip 1191 - 1194

            evtDefs.Add(KEY_ID_MIN + 1195, "AILERON_TRIM_SET");
            // RUDDER_TRIM_SET at 1196 follows AILERON_TRIM_SET at 1195, after the empty 1191 to
            // 1194. RUDDER_TRIM_RESET is at 1736.
            evtDefs.Add(KEY_ID_MIN + 1196, "RUDDER_TRIM_SET");
            evtDefs.Add(KEY_ID_MIN + 1197, "CAPTURE_SCREENSHOT");
            evtDefs.Add(KEY_ID_MIN + 1198, "MOUSE_LOOK_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1199, "MULTIPLAYER_BROADCAST_VOICE_CAPTURE_START");
            evtDefs.Add(KEY_ID_MIN + 1200, "MULTIPLAYER_BROADCAST_VOICE_CAPTURE_STOP");
            evtDefs.Add(KEY_ID_MIN + 1201, "FLY_BY_WIRE_ELAC_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1202, "FLY_BY_WIRE_FAC_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1203, "FLY_BY_WIRE_SEC_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1204, "MANUAL_FUEL_PRESSURE_PUMP");
            // ADF1_RADIO_SWAP and ADF2_RADIO_SWAP take 1205 and 1206, and YAXIS_INVERT_TOGGLE
            // follows at 1207. Offsets 1208 and 1209 after it are empty.
            evtDefs.Add(KEY_ID_MIN + 1205, "ADF1_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1206, "ADF2_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1207, "YAXIS_INVERT_TOGGLE");

            // Skip 1208, 1209

            evtDefs.Add(KEY_ID_MIN + 1210, "LOW_HEIGHT_WARNING_SET");
            evtDefs.Add(KEY_ID_MIN + 1211, "LOW_HEIGHT_WARNING_GAUGE_WILL_SET");
            // The G1000 PFD buttons and knobs take 1212 to 1224, in an order that differs from the
            // GPS block at 1068 to 1092. An index into one does not carry over to the other.
            evtDefs.Add(KEY_ID_MIN + 1212, "G1000_PFD_ZOOMIN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1213, "G1000_PFD_ZOOMOUT_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1214, "G1000_PFD_DIRECTTO_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1215, "G1000_PFD_MENU_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1216, "G1000_PFD_FLIGHTPLAN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1217, "G1000_PFD_PROCEDURE_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1218, "G1000_PFD_CLEAR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1219, "G1000_PFD_ENTER_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1220, "G1000_PFD_CURSOR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1221, "G1000_PFD_GROUP_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1222, "G1000_PFD_GROUP_KNOB_DEC");
            evtDefs.Add(KEY_ID_MIN + 1223, "G1000_PFD_PAGE_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1224, "G1000_PFD_PAGE_KNOB_DEC");
            // G1000_PFD_SOFTKEYn is at 1224 + n for n from 1 to 12, ending at 1236.
            evtDefs.Add(KEY_ID_MIN + 1225, "G1000_PFD_SOFTKEY1");
            evtDefs.Add(KEY_ID_MIN + 1226, "G1000_PFD_SOFTKEY2");
            evtDefs.Add(KEY_ID_MIN + 1227, "G1000_PFD_SOFTKEY3");
            evtDefs.Add(KEY_ID_MIN + 1228, "G1000_PFD_SOFTKEY4");
            evtDefs.Add(KEY_ID_MIN + 1229, "G1000_PFD_SOFTKEY5");
            evtDefs.Add(KEY_ID_MIN + 1230, "G1000_PFD_SOFTKEY6");
            evtDefs.Add(KEY_ID_MIN + 1231, "G1000_PFD_SOFTKEY7");
            evtDefs.Add(KEY_ID_MIN + 1232, "G1000_PFD_SOFTKEY8");
            evtDefs.Add(KEY_ID_MIN + 1233, "G1000_PFD_SOFTKEY9");
            evtDefs.Add(KEY_ID_MIN + 1234, "G1000_PFD_SOFTKEY10");
            evtDefs.Add(KEY_ID_MIN + 1235, "G1000_PFD_SOFTKEY11");
            evtDefs.Add(KEY_ID_MIN + 1236, "G1000_PFD_SOFTKEY12");
            // Offsets 1237 to 1239 get no entry. The MFD keys then mirror the PFD keys exactly 28
            // higher, so G1000_MFD_SOFTKEYn is at 1252 + n, and G1000_MFD_ENTER_BUTTON is 1219 +
            // 28 = 1247.
            evtDefs.Add(KEY_ID_MIN + 1240, "G1000_MFD_ZOOMIN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1241, "G1000_MFD_ZOOMOUT_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1242, "G1000_MFD_DIRECTTO_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1243, "G1000_MFD_MENU_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1244, "G1000_MFD_FLIGHTPLAN_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1245, "G1000_MFD_PROCEDURE_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1246, "G1000_MFD_CLEAR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1247, "G1000_MFD_ENTER_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1248, "G1000_MFD_CURSOR_BUTTON");
            evtDefs.Add(KEY_ID_MIN + 1249, "G1000_MFD_GROUP_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1250, "G1000_MFD_GROUP_KNOB_DEC");
            evtDefs.Add(KEY_ID_MIN + 1251, "G1000_MFD_PAGE_KNOB_INC");
            evtDefs.Add(KEY_ID_MIN + 1252, "G1000_MFD_PAGE_KNOB_DEC");
            evtDefs.Add(KEY_ID_MIN + 1253, "G1000_MFD_SOFTKEY1");
            evtDefs.Add(KEY_ID_MIN + 1254, "G1000_MFD_SOFTKEY2");
            evtDefs.Add(KEY_ID_MIN + 1255, "G1000_MFD_SOFTKEY3");
            evtDefs.Add(KEY_ID_MIN + 1256, "G1000_MFD_SOFTKEY4");
            evtDefs.Add(KEY_ID_MIN + 1257, "G1000_MFD_SOFTKEY5");
            evtDefs.Add(KEY_ID_MIN + 1258, "G1000_MFD_SOFTKEY6");
            evtDefs.Add(KEY_ID_MIN + 1259, "G1000_MFD_SOFTKEY7");
            evtDefs.Add(KEY_ID_MIN + 1260, "G1000_MFD_SOFTKEY8");
            evtDefs.Add(KEY_ID_MIN + 1261, "G1000_MFD_SOFTKEY9");
            evtDefs.Add(KEY_ID_MIN + 1262, "G1000_MFD_SOFTKEY10");
            evtDefs.Add(KEY_ID_MIN + 1263, "G1000_MFD_SOFTKEY11");
            evtDefs.Add(KEY_ID_MIN + 1264, "G1000_MFD_SOFTKEY12");

            // Skip 1265 - 1269

            evtDefs.Add(KEY_ID_MIN + 1270, "TOW_PLANE_RELEASE");
            // REQUEST_TOW_PLANE at 1271 follows TOW_PLANE_RELEASE at 1270, which is the first key
            // after the empty 1265 to 1269. Offsets 1272 to 1279 after them are empty.
            evtDefs.Add(KEY_ID_MIN + 1271, "REQUEST_TOW_PLANE");

            // Skip 1272-1279

            evtDefs.Add(KEY_ID_MIN + 1280, "STEERING_INC");
            // STEERING_INC, DEC and SET take 1280 to 1282. AXIS_STEERING_SET at 1930 and
            // NOSE_WHEEL_STEERING_LIMIT_SET at 1899 belong with them, and 1283 to 1289 are empty.
            evtDefs.Add(KEY_ID_MIN + 1281, "STEERING_DEC");
            evtDefs.Add(KEY_ID_MIN + 1282, "STEERING_SET");

            // Skip 1283-1289

            evtDefs.Add(KEY_ID_MIN + 1290, "APU_EXTINGUISH_FIRE");
            // The freeze keys from 1291 to 1298 come as TOGGLE then SET pairs, so each SET is one
            // above its TOGGLE. For example, FREEZE_ALTITUDE_SET is 1297 + 1 = 1298.
            evtDefs.Add(KEY_ID_MIN + 1291, "FREEZE_ATTITUDE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1292, "FREEZE_ATTITUDE_SET");
            evtDefs.Add(KEY_ID_MIN + 1293, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1294, "FREEZE_LATITUDE_LONGITUDE_SET");
            // The strings at 1295 and 1296 are stored exactly as written, and they differ from
            // those at 1293 and 1294. Each of the four is its own key.
            evtDefs.Add(KEY_ID_MIN + 1295, "FREEZE_LATITUDE_LONGITUE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1296, "FREEZE_LATITUDE_LONGITUE_SET");
            evtDefs.Add(KEY_ID_MIN + 1297, "FREEZE_ALTITUDE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1298, "FREEZE_ALTITUDE_SET");

            // Skip 1299
            evtDefs.Add(KEY_ID_MIN + 1300, "PRESSURIZATION_PRESSURE_ALT_INC");
            // The six PRESSURIZATION keys take 1300 to 1305 and go straight on from the empty
            // 1299. Offsets 1306 to 1309 after them are empty.
            evtDefs.Add(KEY_ID_MIN + 1301, "PRESSURIZATION_PRESSURE_ALT_DEC");
            evtDefs.Add(KEY_ID_MIN + 1302, "PRESSURIZATION_CLIMB_RATE_INC");
            evtDefs.Add(KEY_ID_MIN + 1303, "PRESSURIZATION_CLIMB_RATE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1304, "PRESSURIZATION_CLIMB_RATE_SET");
            evtDefs.Add(KEY_ID_MIN + 1305, "PRESSURIZATION_PRESSURE_DUMP_SWITCH");

            // Skip 1306 - 1309

            evtDefs.Add(KEY_ID_MIN + 1310, "BAROMETRIC_STD_PRESSURE");
            // BAROMETRIC_STD_PRESSURE at 1310 joins BAROMETRIC at 48. MULTIPLAYER_PAUSE_SESSION at
            // 1311 is followed by the empty 1312 to 1314.
            evtDefs.Add(KEY_ID_MIN + 1311, "MULTIPLAYER_PAUSE_SESSION");

            // Skip 1312, 1313, 1314

            evtDefs.Add(KEY_ID_MIN + 1315, "VIEW_CAMERA_SELECT_1");
            // VIEW_CAMERA_SELECT_d is at 1314 + d for d from 1 to 9, and VIEW_CAMERA_SELECT_0
            // comes last at 1324. This is the same last-zero layout as ATC_MENU at 636 to 645.
            evtDefs.Add(KEY_ID_MIN + 1316, "VIEW_CAMERA_SELECT_2");
            evtDefs.Add(KEY_ID_MIN + 1317, "VIEW_CAMERA_SELECT_3");
            evtDefs.Add(KEY_ID_MIN + 1318, "VIEW_CAMERA_SELECT_4");
            evtDefs.Add(KEY_ID_MIN + 1319, "VIEW_CAMERA_SELECT_5");
            evtDefs.Add(KEY_ID_MIN + 1320, "VIEW_CAMERA_SELECT_6");
            evtDefs.Add(KEY_ID_MIN + 1321, "VIEW_CAMERA_SELECT_7");
            evtDefs.Add(KEY_ID_MIN + 1322, "VIEW_CAMERA_SELECT_8");
            evtDefs.Add(KEY_ID_MIN + 1323, "VIEW_CAMERA_SELECT_9");
            evtDefs.Add(KEY_ID_MIN + 1324, "VIEW_CAMERA_SELECT_0");
            // The sling and hoist keys take 1325 to 1331, with the deploy TOGGLE and SET last.
            // Offsets 1332 to 1334 after them are empty.
            evtDefs.Add(KEY_ID_MIN + 1325, "SLING_PICKUP_RELEASE");
            evtDefs.Add(KEY_ID_MIN + 1326, "HOIST_SWITCH_EXTEND");
            evtDefs.Add(KEY_ID_MIN + 1327, "HOIST_SWITCH_RETRACT");
            evtDefs.Add(KEY_ID_MIN + 1328, "HOIST_SWITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 1329, "HOIST_SWITCH_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1330, "HOIST_DEPLOY_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1331, "HOIST_DEPLOY_SET");

            // Skip 1332 - 1334

            evtDefs.Add(KEY_ID_MIN + 1335, "TOGGLE_ANTIDETONATION_TANK_VALVE");
            evtDefs.Add(KEY_ID_MIN + 1336, "TOGGLE_NITROUS_TANK_VALVE");

            // Skip 1337 - 1339

            evtDefs.Add(KEY_ID_MIN + 1340, "TAKEOFF_ASSIST_ARM_TOGGLE");
            // The takeoff assist, launch bar, tail hook and wing fold keys take 1340 to 1347. They
            // come after the two valve toggles at 1335 and 1336 and the empty 1337 to 1339.
            evtDefs.Add(KEY_ID_MIN + 1341, "TAKEOFF_ASSIST_ARM_SET");
            evtDefs.Add(KEY_ID_MIN + 1342, "TAKEOFF_ASSIST_FIRE");
            evtDefs.Add(KEY_ID_MIN + 1343, "TOGGLE_LAUNCH_BAR_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1344, "SET_LAUNCH_BAR_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1345, "SET_TAIL_HOOK_HANDLE");
            evtDefs.Add(KEY_ID_MIN + 1346, "SET_WING_FOLD");
            evtDefs.Add(KEY_ID_MIN + 1347, "TOGGLE_RACERESULTS_WINDOW");

            // Skip 1348 - 1349

            evtDefs.Add(KEY_ID_MIN + 1350, "BLEED_AIR_SOURCE_CONTROL_SET");
            // FUEL_DUMP_SWITCH_SET at 1351 is the set form of FUEL_DUMP_TOGGLE at 1115. It follows
            // BLEED_AIR_SOURCE_CONTROL_SET at 1350, after the empty 1348 and 1349.
            evtDefs.Add(KEY_ID_MIN + 1351, "FUEL_DUMP_SWITCH_SET");

            // The ANNUNCIATOR_SWITCH and SHUTOFF_VALVE groups each go TOGGLE, ON, OFF, so
            // SHUTOFF_VALVE_OFF is 3 above ANNUNCIATOR_SWITCH_OFF at 1354.
            evtDefs.Add(KEY_ID_MIN + 1352, "ANNUNCIATOR_SWITCH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1353, "ANNUNCIATOR_SWITCH_ON");
            evtDefs.Add(KEY_ID_MIN + 1354, "ANNUNCIATOR_SWITCH_OFF");
            evtDefs.Add(KEY_ID_MIN + 1355, "SHUTOFF_VALVE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1356, "SHUTOFF_VALVE_ON");
            evtDefs.Add(KEY_ID_MIN + 1357, "SHUTOFF_VALVE_OFF");
            // LIGHT_POTENTIOMETER_INC and DEC at 1358 and 1359 have numbered set forms in two
            // runs. Potentiometers 1 to 10 are at 1368 + n and 11 to 30 are at 1482 + n. The
            // unnumbered LIGHT_POTENTIOMETER_SET is at 1691.
            evtDefs.Add(KEY_ID_MIN + 1358, "LIGHT_POTENTIOMETER_INC");
            evtDefs.Add(KEY_ID_MIN + 1359, "LIGHT_POTENTIOMETER_DEC");
            // The ISOLATE and CROSSFEED keys alternate, with FUEL_SELECTOR_n_ISOLATE at 1358 + 2n
            // and CROSSFEED at 1359 + 2n. So FUEL_SELECTOR_3_CROSSFEED is 1365.
            evtDefs.Add(KEY_ID_MIN + 1360, "FUEL_SELECTOR_1_ISOLATE");
            evtDefs.Add(KEY_ID_MIN + 1361, "FUEL_SELECTOR_1_CROSSFEED");
            evtDefs.Add(KEY_ID_MIN + 1362, "FUEL_SELECTOR_2_ISOLATE");
            evtDefs.Add(KEY_ID_MIN + 1363, "FUEL_SELECTOR_2_CROSSFEED");
            evtDefs.Add(KEY_ID_MIN + 1364, "FUEL_SELECTOR_3_ISOLATE");
            evtDefs.Add(KEY_ID_MIN + 1365, "FUEL_SELECTOR_3_CROSSFEED");
            evtDefs.Add(KEY_ID_MIN + 1366, "FUEL_SELECTOR_4_ISOLATE");
            evtDefs.Add(KEY_ID_MIN + 1367, "FUEL_SELECTOR_4_CROSSFEED");
            // AUTOPILOT_DISENGAGE_TOGGLE at 1368 pairs with AUTOPILOT_DISENGAGE_SET at 1492.
            evtDefs.Add(KEY_ID_MIN + 1368, "AUTOPILOT_DISENGAGE_TOGGLE");
            // The first ten potentiometer sets run from 1369 to 1378, with
            // LIGHT_POTENTIOMETER_n_SET at 1368 + n. For example, LIGHT_POTENTIOMETER_7_SET is
            // 1375.
            evtDefs.Add(KEY_ID_MIN + 1369, "LIGHT_POTENTIOMETER_1_SET");
            evtDefs.Add(KEY_ID_MIN + 1370, "LIGHT_POTENTIOMETER_2_SET");
            evtDefs.Add(KEY_ID_MIN + 1371, "LIGHT_POTENTIOMETER_3_SET");
            evtDefs.Add(KEY_ID_MIN + 1372, "LIGHT_POTENTIOMETER_4_SET");
            evtDefs.Add(KEY_ID_MIN + 1373, "LIGHT_POTENTIOMETER_5_SET");
            evtDefs.Add(KEY_ID_MIN + 1374, "LIGHT_POTENTIOMETER_6_SET");
            evtDefs.Add(KEY_ID_MIN + 1375, "LIGHT_POTENTIOMETER_7_SET");
            evtDefs.Add(KEY_ID_MIN + 1376, "LIGHT_POTENTIOMETER_8_SET");
            evtDefs.Add(KEY_ID_MIN + 1377, "LIGHT_POTENTIOMETER_9_SET");
            evtDefs.Add(KEY_ID_MIN + 1378, "LIGHT_POTENTIOMETER_10_SET");
            // Fifteen breaker toggles take 1379 to 1393, and their sets follow in the same order
            // 15 higher, so BREAKER_XPNDR_SET is 1385 + 15 = 1400. The NAVCOM3 breaker at 1514 and
            // 1515 lists SET before TOGGLE instead.
            evtDefs.Add(KEY_ID_MIN + 1379, "BREAKER_AVNFAN_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1380, "BREAKER_AUTOPILOT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1381, "BREAKER_GPS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1382, "BREAKER_NAVCOM1_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1383, "BREAKER_NAVCOM2_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1384, "BREAKER_ADF_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1385, "BREAKER_XPNDR_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1386, "BREAKER_FLAP_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1387, "BREAKER_INST_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1388, "BREAKER_AVNBUS1_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1389, "BREAKER_AVNBUS2_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1390, "BREAKER_TURNCOORD_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1391, "BREAKER_INSTLTS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1392, "BREAKER_ALTFLD_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1393, "BREAKER_WARN_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1394, "BREAKER_AVNFAN_SET");
            evtDefs.Add(KEY_ID_MIN + 1395, "BREAKER_AUTOPILOT_SET");
            evtDefs.Add(KEY_ID_MIN + 1396, "BREAKER_GPS_SET");
            evtDefs.Add(KEY_ID_MIN + 1397, "BREAKER_NAVCOM1_SET");
            evtDefs.Add(KEY_ID_MIN + 1398, "BREAKER_NAVCOM2_SET");
            evtDefs.Add(KEY_ID_MIN + 1399, "BREAKER_ADF_SET");
            evtDefs.Add(KEY_ID_MIN + 1400, "BREAKER_XPNDR_SET");
            evtDefs.Add(KEY_ID_MIN + 1401, "BREAKER_FLAP_SET");
            evtDefs.Add(KEY_ID_MIN + 1402, "BREAKER_INST_SET");
            evtDefs.Add(KEY_ID_MIN + 1403, "BREAKER_AVNBUS1_SET");
            evtDefs.Add(KEY_ID_MIN + 1404, "BREAKER_AVNBUS2_SET");
            evtDefs.Add(KEY_ID_MIN + 1405, "BREAKER_TURNCOORD_SET");
            evtDefs.Add(KEY_ID_MIN + 1406, "BREAKER_INSTLTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1407, "BREAKER_ALTFLD_SET");
            evtDefs.Add(KEY_ID_MIN + 1408, "BREAKER_WARN_SET");
            // The audio keys from 1409 to 1414 end with AUDIO_PANEL_VOLUME_INC and DEC. Their set
            // form AUDIO_PANEL_VOLUME_SET is at 1686.
            evtDefs.Add(KEY_ID_MIN + 1409, "PILOT_TRANSMITTER_SET");
            evtDefs.Add(KEY_ID_MIN + 1410, "COPILOT_TRANSMITTER_SET");
            evtDefs.Add(KEY_ID_MIN + 1411, "TOGGLE_SPEAKER");
            evtDefs.Add(KEY_ID_MIN + 1412, "TOGGLE_ICS");
            evtDefs.Add(KEY_ID_MIN + 1413, "AUDIO_PANEL_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1414, "AUDIO_PANEL_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1415, "MARKER_BEACON_SENSITIVITY_HIGH");
            evtDefs.Add(KEY_ID_MIN + 1416, "MARKER_BEACON_TEST_MUTE");
            evtDefs.Add(KEY_ID_MIN + 1417, "INTERCOM_MODE_SET");
            // The COM3 block from 1418 to 1426 puts RADIO_SET and STBY_RADIO_SET first and SWAP
            // last. RADIO_COMMNAV3_TEST_TOGGLE follows at 1427.
            evtDefs.Add(KEY_ID_MIN + 1418, "COM3_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 1419, "COM3_STBY_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 1420, "COM3_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1421, "COM3_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1422, "COM3_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 1423, "COM3_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 1424, "COM3_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1425, "COM3_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1426, "COM3_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1427, "RADIO_COMMNAV3_TEST_TOGGLE");
            // COMn_RECEIVE_SELECT is at 1427 + n for n from 1 to 3, while the transmit selects
            // exist only for COM1 and COM2, at 927 and 928.
            evtDefs.Add(KEY_ID_MIN + 1428, "COM1_RECEIVE_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1429, "COM2_RECEIVE_SELECT");
            evtDefs.Add(KEY_ID_MIN + 1430, "COM3_RECEIVE_SELECT");
            // PEDESTRAL_LIGHTS goes TOGGLE, ON, OFF, SET from 1431, and GLARESHIELD_LIGHTS repeats
            // this 4 higher. CABIN_LIGHTS has only ON, OFF and SET at 1439 to 1441, because its
            // toggle is at 1043.
            evtDefs.Add(KEY_ID_MIN + 1431, "PEDESTRAL_LIGHTS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1432, "PEDESTRAL_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1433, "PEDESTRAL_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1434, "PEDESTRAL_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1435, "GLARESHIELD_LIGHTS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1436, "GLARESHIELD_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1437, "GLARESHIELD_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1438, "GLARESHIELD_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1439, "CABIN_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1440, "CABIN_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1441, "CABIN_LIGHTS_SET");
            // The volume triples go SET, INC, DEC. COMn_VOLUME_SET is at 1439 + 3n and
            // NAVn_VOLUME_SET at 1448 + 3n, so NAV2_VOLUME_DEC is 1454 + 2 = 1456.
            evtDefs.Add(KEY_ID_MIN + 1442, "COM1_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1443, "COM1_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1444, "COM1_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1445, "COM2_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1446, "COM2_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1447, "COM2_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1448, "COM3_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1449, "COM3_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1450, "COM3_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1451, "NAV1_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1452, "NAV1_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1453, "NAV1_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1454, "NAV2_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1455, "NAV2_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1456, "NAV2_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1457, "ATTITUDE_BARS_POSITION_SET");
            // The stored frequency pairs alternate SET and INDEX_SET. COMn_STORED_FREQUENCY_SET is
            // at 1456 + 2n, and the _HZ forms are at 1709 + n.
            evtDefs.Add(KEY_ID_MIN + 1458, "COM1_STORED_FREQUENCY_SET");
            evtDefs.Add(KEY_ID_MIN + 1459, "COM1_STORED_FREQUENCY_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1460, "COM2_STORED_FREQUENCY_SET");
            evtDefs.Add(KEY_ID_MIN + 1461, "COM2_STORED_FREQUENCY_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1462, "COM3_STORED_FREQUENCY_SET");
            evtDefs.Add(KEY_ID_MIN + 1463, "COM3_STORED_FREQUENCY_INDEX_SET");
            // The trim disabled pairs go SET then TOGGLE, for RUDDER at 1464, ELEVATOR at 1466 and
            // AILERON at 1468.
            evtDefs.Add(KEY_ID_MIN + 1464, "RUDDER_TRIM_DISABLED_SET");
            evtDefs.Add(KEY_ID_MIN + 1465, "RUDDER_TRIM_DISABLED_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1466, "ELEVATOR_TRIM_DISABLED_SET");
            evtDefs.Add(KEY_ID_MIN + 1467, "ELEVATOR_TRIM_DISABLED_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1468, "AILERON_TRIM_DISABLED_SET");
            evtDefs.Add(KEY_ID_MIN + 1469, "AILERON_TRIM_DISABLED_TOGGLE");
            // SET_STARTER_ALL_HELD at 1470 is followed by SET_STARTERn_HELD at 1470 + n, from 1471
            // to 1474.
            evtDefs.Add(KEY_ID_MIN + 1470, "SET_STARTER_ALL_HELD");
            evtDefs.Add(KEY_ID_MIN + 1471, "SET_STARTER1_HELD");
            evtDefs.Add(KEY_ID_MIN + 1472, "SET_STARTER2_HELD");
            evtDefs.Add(KEY_ID_MIN + 1473, "SET_STARTER3_HELD");
            evtDefs.Add(KEY_ID_MIN + 1474, "SET_STARTER4_HELD");
            // ANTI_ICE_GRADUAL_SET at 1475 is followed by the engine forms at 1475 + n, so
            // ANTI_ICE_GRADUAL_SET_ENG4 is 1479.
            evtDefs.Add(KEY_ID_MIN + 1475, "ANTI_ICE_GRADUAL_SET");
            evtDefs.Add(KEY_ID_MIN + 1476, "ANTI_ICE_GRADUAL_SET_ENG1");
            evtDefs.Add(KEY_ID_MIN + 1477, "ANTI_ICE_GRADUAL_SET_ENG2");
            evtDefs.Add(KEY_ID_MIN + 1478, "ANTI_ICE_GRADUAL_SET_ENG3");
            evtDefs.Add(KEY_ID_MIN + 1479, "ANTI_ICE_GRADUAL_SET_ENG4");
            // TURBINE_IGNITION_SWITCH_SET at 1480 is followed by SETn at 1480 + n, and the ELT and
            // ENGINE_MASTER keys come after them at 1485 onward.
            evtDefs.Add(KEY_ID_MIN + 1480, "TURBINE_IGNITION_SWITCH_SET");
            evtDefs.Add(KEY_ID_MIN + 1481, "TURBINE_IGNITION_SWITCH_SET1");
            evtDefs.Add(KEY_ID_MIN + 1482, "TURBINE_IGNITION_SWITCH_SET2");
            evtDefs.Add(KEY_ID_MIN + 1483, "TURBINE_IGNITION_SWITCH_SET3");
            evtDefs.Add(KEY_ID_MIN + 1484, "TURBINE_IGNITION_SWITCH_SET4");
            evtDefs.Add(KEY_ID_MIN + 1485, "TOGGLE_AIRCRAFT_EXIT_FAST");
            evtDefs.Add(KEY_ID_MIN + 1486, "ELT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1487, "ELT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1488, "ELT_ON");
            evtDefs.Add(KEY_ID_MIN + 1489, "ELT_SET");
            evtDefs.Add(KEY_ID_MIN + 1490, "ENGINE_MASTER_SET");
            evtDefs.Add(KEY_ID_MIN + 1491, "ENGINE_MASTER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1492, "AUTOPILOT_DISENGAGE_SET");
            // The second run of potentiometer sets, 11 to 30, takes 1493 to 1512, with
            // LIGHT_POTENTIOMETER_n_SET at 1482 + n. For example, LIGHT_POTENTIOMETER_20_SET is
            // 1502.
            evtDefs.Add(KEY_ID_MIN + 1493, "LIGHT_POTENTIOMETER_11_SET");
            evtDefs.Add(KEY_ID_MIN + 1494, "LIGHT_POTENTIOMETER_12_SET");
            evtDefs.Add(KEY_ID_MIN + 1495, "LIGHT_POTENTIOMETER_13_SET");
            evtDefs.Add(KEY_ID_MIN + 1496, "LIGHT_POTENTIOMETER_14_SET");
            evtDefs.Add(KEY_ID_MIN + 1497, "LIGHT_POTENTIOMETER_15_SET");
            evtDefs.Add(KEY_ID_MIN + 1498, "LIGHT_POTENTIOMETER_16_SET");
            evtDefs.Add(KEY_ID_MIN + 1499, "LIGHT_POTENTIOMETER_17_SET");
            evtDefs.Add(KEY_ID_MIN + 1500, "LIGHT_POTENTIOMETER_18_SET");
            evtDefs.Add(KEY_ID_MIN + 1501, "LIGHT_POTENTIOMETER_19_SET");
            evtDefs.Add(KEY_ID_MIN + 1502, "LIGHT_POTENTIOMETER_20_SET");
            evtDefs.Add(KEY_ID_MIN + 1503, "LIGHT_POTENTIOMETER_21_SET");
            evtDefs.Add(KEY_ID_MIN + 1504, "LIGHT_POTENTIOMETER_22_SET");
            evtDefs.Add(KEY_ID_MIN + 1505, "LIGHT_POTENTIOMETER_23_SET");
            evtDefs.Add(KEY_ID_MIN + 1506, "LIGHT_POTENTIOMETER_24_SET");
            evtDefs.Add(KEY_ID_MIN + 1507, "LIGHT_POTENTIOMETER_25_SET");
            evtDefs.Add(KEY_ID_MIN + 1508, "LIGHT_POTENTIOMETER_26_SET");
            evtDefs.Add(KEY_ID_MIN + 1509, "LIGHT_POTENTIOMETER_27_SET");
            evtDefs.Add(KEY_ID_MIN + 1510, "LIGHT_POTENTIOMETER_28_SET");
            evtDefs.Add(KEY_ID_MIN + 1511, "LIGHT_POTENTIOMETER_29_SET");
            evtDefs.Add(KEY_ID_MIN + 1512, "LIGHT_POTENTIOMETER_30_SET");
            evtDefs.Add(KEY_ID_MIN + 1513, "COM1_RADIO_SWAP");
            // Unlike the fifteen breakers at 1379, the NAVCOM3 breaker has its SET before its
            // TOGGLE, so the rule that a set is 15 above its toggle does not hold here.
            evtDefs.Add(KEY_ID_MIN + 1514, "BREAKER_NAVCOM3_SET");
            evtDefs.Add(KEY_ID_MIN + 1515, "BREAKER_NAVCOM3_TOGGLE");
            // ELECT_FUEL_PUMPn_SET is at 1515 + n, from 1516 to 1519. The unnumbered
            // ELECT_FUEL_PUMP_SET is much later at 2014.
            evtDefs.Add(KEY_ID_MIN + 1516, "ELECT_FUEL_PUMP1_SET");
            evtDefs.Add(KEY_ID_MIN + 1517, "ELECT_FUEL_PUMP2_SET");
            evtDefs.Add(KEY_ID_MIN + 1518, "ELECT_FUEL_PUMP3_SET");
            evtDefs.Add(KEY_ID_MIN + 1519, "ELECT_FUEL_PUMP4_SET");
            evtDefs.Add(KEY_ID_MIN + 1520, "FLAPS_CONTINUOUS_INCR");
            evtDefs.Add(KEY_ID_MIN + 1521, "FLAPS_CONTINUOUS_DECR");
            evtDefs.Add(KEY_ID_MIN + 1522, "FLAPS_CONTINUOUS_SET");
            // ENGINE_MASTER_n_SET is at 1522 + n and ENGINE_MASTER_n_TOGGLE at 1526 + n. The
            // unnumbered ENGINE_MASTER_SET and TOGGLE are at 1490 and 1491.
            evtDefs.Add(KEY_ID_MIN + 1523, "ENGINE_MASTER_1_SET");
            evtDefs.Add(KEY_ID_MIN + 1524, "ENGINE_MASTER_2_SET");
            evtDefs.Add(KEY_ID_MIN + 1525, "ENGINE_MASTER_3_SET");
            evtDefs.Add(KEY_ID_MIN + 1526, "ENGINE_MASTER_4_SET");
            evtDefs.Add(KEY_ID_MIN + 1527, "ENGINE_MASTER_1_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1528, "ENGINE_MASTER_2_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1529, "ENGINE_MASTER_3_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1530, "ENGINE_MASTER_4_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1531, "SET_FUEL_TRANSFER_CUSTOM");
            evtDefs.Add(KEY_ID_MIN + 1532, "FUEL_TRANSFER_CUSTOM_INDEX_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1533, "AP_PITCH_LEVELER");
            evtDefs.Add(KEY_ID_MIN + 1534, "AP_PITCH_LEVELER_ON");
            evtDefs.Add(KEY_ID_MIN + 1535, "AP_PITCH_LEVELER_OFF");
            evtDefs.Add(KEY_ID_MIN + 1536, "ELECTRICAL_CIRCUIT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1537, "ELECTRICAL_BUS_TO_BUS_CONNECTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1538, "ELECTRICAL_BUS_TO_BATTERY_CONNECTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1539, "ELECTRICAL_BUS_TO_ALTERNATOR_CONNECTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1540, "ELECTRICAL_BUS_TO_CIRCUIT_CONNECTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1541, "ELECTRICAL_BUS_BREAKER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1542, "ELECTRICAL_BATTERY_BREAKER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1543, "ELECTRICAL_ALTERNATOR_BREAKER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1544, "ELECTRICAL_CIRCUIT_BREAKER_TOGGLE");
            // ADF_VOLUME_SET, INC and DEC at 1545 to 1547 have ADF2 forms exactly 442 higher, at
            // 1987 to 1989.
            evtDefs.Add(KEY_ID_MIN + 1545, "ADF_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1546, "ADF_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1547, "ADF_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1548, "ENGINE_BLEED_AIR_SOURCE_SET");
            evtDefs.Add(KEY_ID_MIN + 1549, "ENGINE_BLEED_AIR_SOURCE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1550, "APU_BLEED_AIR_SOURCE_SET");
            evtDefs.Add(KEY_ID_MIN + 1551, "APU_BLEED_AIR_SOURCE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1552, "ELECTRICAL_BUS_TO_EXTERNAL_POWER_CONNECTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1553, "ELECTRICAL_EXTERNAL_POWER_BREAKER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1554, "TOGGLE_EXTERNAL_POWER");
            evtDefs.Add(KEY_ID_MIN + 1555, "SET_EXTERNAL_POWER");
            // The general reverse thrust TOGGLE and HOLD are at 1556 and 1557, with PROPELLER
            // forms at 1558 and 1559. The per-engine throttle reverse keys begin at 1858.
            evtDefs.Add(KEY_ID_MIN + 1556, "THROTTLE_REVERSE_THRUST_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1557, "THROTTLE_REVERSE_THRUST_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1558, "PROPELLER_REVERSE_THRUST_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1559, "PROPELLER_REVERSE_THRUST_HOLD");
            // Each _EX1 throttle block has seven keys (AXIS_SET, INCREASE, INCREASE_SMALL,
            // DECREASE, DECREASE_SMALL, FULL, CUT). The general block starts at 1560 and engine n
            // at 1560 + 7n, so THROTTLE2_FULL_EX1 is 1574 + 5 = 1579.
            evtDefs.Add(KEY_ID_MIN + 1560, "THROTTLE_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1561, "THROTTLE_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1562, "THROTTLE_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1563, "THROTTLE_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1564, "THROTTLE_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1565, "THROTTLE_FULL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1566, "THROTTLE_CUT_EX1");
            evtDefs.Add(KEY_ID_MIN + 1567, "THROTTLE1_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1568, "THROTTLE1_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1569, "THROTTLE1_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1570, "THROTTLE1_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1571, "THROTTLE1_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1572, "THROTTLE1_FULL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1573, "THROTTLE1_CUT_EX1");
            evtDefs.Add(KEY_ID_MIN + 1574, "THROTTLE2_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1575, "THROTTLE2_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1576, "THROTTLE2_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1577, "THROTTLE2_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1578, "THROTTLE2_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1579, "THROTTLE2_FULL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1580, "THROTTLE2_CUT_EX1");
            evtDefs.Add(KEY_ID_MIN + 1581, "THROTTLE3_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1582, "THROTTLE3_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1583, "THROTTLE3_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1584, "THROTTLE3_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1585, "THROTTLE3_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1586, "THROTTLE3_FULL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1587, "THROTTLE3_CUT_EX1");
            evtDefs.Add(KEY_ID_MIN + 1588, "THROTTLE4_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1589, "THROTTLE4_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1590, "THROTTLE4_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1591, "THROTTLE4_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1592, "THROTTLE4_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1593, "THROTTLE4_FULL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1594, "THROTTLE4_CUT_EX1");
            // The prop pitch _EX1 blocks keep the seven-key stride but end with LO and HI instead
            // of FULL and CUT. The general block is at 1595 and engine n at 1595 + 7n, so
            // PROP_PITCH4_HI_EX1 is 1623 + 6 = 1629.
            evtDefs.Add(KEY_ID_MIN + 1595, "PROP_PITCH_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1596, "PROP_PITCH_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1597, "PROP_PITCH_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1598, "PROP_PITCH_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1599, "PROP_PITCH_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1600, "PROP_PITCH_LO_EX1");
            evtDefs.Add(KEY_ID_MIN + 1601, "PROP_PITCH_HI_EX1");
            evtDefs.Add(KEY_ID_MIN + 1602, "PROP_PITCH1_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1603, "PROP_PITCH1_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1604, "PROP_PITCH1_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1605, "PROP_PITCH1_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1606, "PROP_PITCH1_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1607, "PROP_PITCH1_LO_EX1");
            evtDefs.Add(KEY_ID_MIN + 1608, "PROP_PITCH1_HI_EX1");
            evtDefs.Add(KEY_ID_MIN + 1609, "PROP_PITCH2_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1610, "PROP_PITCH2_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1611, "PROP_PITCH2_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1612, "PROP_PITCH2_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1613, "PROP_PITCH2_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1614, "PROP_PITCH2_LO_EX1");
            evtDefs.Add(KEY_ID_MIN + 1615, "PROP_PITCH2_HI_EX1");
            evtDefs.Add(KEY_ID_MIN + 1616, "PROP_PITCH3_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1617, "PROP_PITCH3_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1618, "PROP_PITCH3_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1619, "PROP_PITCH3_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1620, "PROP_PITCH3_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1621, "PROP_PITCH3_LO_EX1");
            evtDefs.Add(KEY_ID_MIN + 1622, "PROP_PITCH3_HI_EX1");
            evtDefs.Add(KEY_ID_MIN + 1623, "PROP_PITCH4_AXIS_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1624, "PROP_PITCH4_INCREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1625, "PROP_PITCH4_INCREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1626, "PROP_PITCH4_DECREASE_EX1");
            evtDefs.Add(KEY_ID_MIN + 1627, "PROP_PITCH4_DECREASE_SMALL_EX1");
            evtDefs.Add(KEY_ID_MIN + 1628, "PROP_PITCH4_LO_EX1");
            evtDefs.Add(KEY_ID_MIN + 1629, "PROP_PITCH4_HI_EX1");
            // The light ON and OFF pairs start here in the order ON, OFF. Their SET forms are
            // grouped at 1648 to 1650, as TAXI, BEACON, NAV.
            evtDefs.Add(KEY_ID_MIN + 1630, "TAXI_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1631, "TAXI_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1632, "BEACON_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1633, "BEACON_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1634, "NAV_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1635, "NAV_LIGHTS_OFF");
            // MASTER_BATTERY and ALTERNATOR list OFF before ON, while the avionics masters list ON
            // before OFF. Which of two adjacent keys means on therefore changes between families.
            evtDefs.Add(KEY_ID_MIN + 1636, "MASTER_BATTERY_OFF");
            evtDefs.Add(KEY_ID_MIN + 1637, "MASTER_BATTERY_ON");
            evtDefs.Add(KEY_ID_MIN + 1638, "ALTERNATOR_OFF");
            evtDefs.Add(KEY_ID_MIN + 1639, "ALTERNATOR_ON");
            evtDefs.Add(KEY_ID_MIN + 1640, "AVIONICS_MASTER_1_ON");
            evtDefs.Add(KEY_ID_MIN + 1641, "AVIONICS_MASTER_1_OFF");
            evtDefs.Add(KEY_ID_MIN + 1642, "AVIONICS_MASTER_2_ON");
            evtDefs.Add(KEY_ID_MIN + 1643, "AVIONICS_MASTER_2_OFF");
            evtDefs.Add(KEY_ID_MIN + 1644, "MASTER_BATTERY_SET");
            evtDefs.Add(KEY_ID_MIN + 1645, "ALTERNATOR_SET");
            evtDefs.Add(KEY_ID_MIN + 1646, "AVIONICS_MASTER_1_SET");
            evtDefs.Add(KEY_ID_MIN + 1647, "AVIONICS_MASTER_2_SET");
            evtDefs.Add(KEY_ID_MIN + 1648, "TAXI_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1649, "BEACON_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1650, "NAV_LIGHTS_SET");
            // BATTERYn_SET is at 1650 + n, from 1651 to 1654. MASTER_BATTERY_SET is separate at
            // 1644.
            evtDefs.Add(KEY_ID_MIN + 1651, "BATTERY1_SET");
            evtDefs.Add(KEY_ID_MIN + 1652, "BATTERY2_SET");
            evtDefs.Add(KEY_ID_MIN + 1653, "BATTERY3_SET");
            evtDefs.Add(KEY_ID_MIN + 1654, "BATTERY4_SET");
            // PUMP, VALVE and TRIGGER each take four keys in the order TOGGLE, SET, off state, on
            // state. The single FUELSYSTEM_JUNCTION_SET at 1663 sits between VALVE and TRIGGER,
            // which shifts TRIGGER by one from a plain stride of 4.
            evtDefs.Add(KEY_ID_MIN + 1655, "FUELSYSTEM_PUMP_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1656, "FUELSYSTEM_PUMP_SET");
            evtDefs.Add(KEY_ID_MIN + 1657, "FUELSYSTEM_PUMP_OFF");
            evtDefs.Add(KEY_ID_MIN + 1658, "FUELSYSTEM_PUMP_ON");
            evtDefs.Add(KEY_ID_MIN + 1659, "FUELSYSTEM_VALVE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1660, "FUELSYSTEM_VALVE_SET");
            evtDefs.Add(KEY_ID_MIN + 1661, "FUELSYSTEM_VALVE_CLOSE");
            evtDefs.Add(KEY_ID_MIN + 1662, "FUELSYSTEM_VALVE_OPEN");
            evtDefs.Add(KEY_ID_MIN + 1663, "FUELSYSTEM_JUNCTION_SET");
            evtDefs.Add(KEY_ID_MIN + 1664, "FUELSYSTEM_TRIGGER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1665, "FUELSYSTEM_TRIGGER_SET");
            evtDefs.Add(KEY_ID_MIN + 1666, "FUELSYSTEM_TRIGGER_OFF");
            evtDefs.Add(KEY_ID_MIN + 1667, "FUELSYSTEM_TRIGGER_ON");
            evtDefs.Add(KEY_ID_MIN + 1668, "REQUEST_LUGGAGE");
            evtDefs.Add(KEY_ID_MIN + 1669, "TOGGLE_RAMPTRUCK");
            evtDefs.Add(KEY_ID_MIN + 1670, "REQUEST_POWER_SUPPLY");
            evtDefs.Add(KEY_ID_MIN + 1671, "REQUEST_CATERING");
            evtDefs.Add(KEY_ID_MIN + 1672, "ELECTRICAL_CIRCUIT_POWER_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1673, "PANEL_LIGHTS_POWER_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1674, "CABIN_LIGHTS_POWER_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1675, "PEDESTRAL_LIGHTS_POWER_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1676, "GLARESHIELD_LIGHTS_POWER_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1677, "ELECTRICAL_EXECUTE_PROCEDURE");
            evtDefs.Add(KEY_ID_MIN + 1678, "AP_FLIGHT_LEVEL_CHANGE");
            evtDefs.Add(KEY_ID_MIN + 1679, "AP_FLIGHT_LEVEL_CHANGE_ON");
            evtDefs.Add(KEY_ID_MIN + 1680, "AP_FLIGHT_LEVEL_CHANGE_OFF");
            // The slot index sets take 1681 to 1685 in the order ALTITUDE, HEADING, VS, SPEED,
            // RPM. They come after the flight level change keys at 1678 to 1680.
            evtDefs.Add(KEY_ID_MIN + 1681, "AP_ALTITUDE_SLOT_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1682, "AP_HEADING_SLOT_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1683, "AP_VS_SLOT_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1684, "AP_SPEED_SLOT_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1685, "AP_RPM_SLOT_INDEX_SET");
            evtDefs.Add(KEY_ID_MIN + 1686, "AUDIO_PANEL_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1687, "WINDSHIELD_DEICE_SET");
            evtDefs.Add(KEY_ID_MIN + 1688, "WINDSHIELD_DEICE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1689, "WINDSHIELD_DEICE_ON");
            evtDefs.Add(KEY_ID_MIN + 1690, "WINDSHIELD_DEICE_OFF");
            evtDefs.Add(KEY_ID_MIN + 1691, "LIGHT_POTENTIOMETER_SET");
            evtDefs.Add(KEY_ID_MIN + 1692, "AP_MANAGED_SPEED_IN_MACH_SET");
            evtDefs.Add(KEY_ID_MIN + 1693, "AP_MANAGED_SPEED_IN_MACH_ON");
            evtDefs.Add(KEY_ID_MIN + 1694, "AP_MANAGED_SPEED_IN_MACH_OFF");
            evtDefs.Add(KEY_ID_MIN + 1695, "AP_MANAGED_SPEED_IN_MACH_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1696, "AP_VS_VAR_SET_CURRENT");
            evtDefs.Add(KEY_ID_MIN + 1697, "LOGO_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1698, "RECOGNITION_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1699, "RUDDER_TRIM_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1700, "AILERON_TRIM_SET_EX1");
            // COM_n_SPACING_MODE_SWITCH is at 1700 + n, from 1701 to 1703.
            evtDefs.Add(KEY_ID_MIN + 1701, "COM_1_SPACING_MODE_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1702, "COM_2_SPACING_MODE_SWITCH");
            evtDefs.Add(KEY_ID_MIN + 1703, "COM_3_SPACING_MODE_SWITCH");
            // The _HZ set keys from 1704 to 1716 follow the active and standby pairs for COM, COM2
            // and COM3. After them come the three stored frequency forms, and then the NAV1 and
            // NAV2 standby and active forms.
            evtDefs.Add(KEY_ID_MIN + 1704, "COM_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1705, "COM_STBY_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1706, "COM2_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1707, "COM2_STBY_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1708, "COM3_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1709, "COM3_STBY_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1710, "COM1_STORED_FREQUENCY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1711, "COM2_STORED_FREQUENCY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1712, "COM3_STORED_FREQUENCY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1713, "NAV1_STBY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1714, "NAV2_STBY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1715, "NAV1_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1716, "NAV2_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1717, "AP_MAX_BANK_SET");
            evtDefs.Add(KEY_ID_MIN + 1718, "NAV1_CLOSE_FREQ_SET");
            evtDefs.Add(KEY_ID_MIN + 1719, "NAV2_CLOSE_FREQ_SET");
            // NAV3 takes six keys (SWAP, SET, SET_HZ, STBY_SET, STBY_SET_HZ, CLOSE_FREQ_SET) from
            // 1720, and NAV4 repeats them 6 higher. So NAV4_STBY_SET is 1723 + 6 = 1729.
            evtDefs.Add(KEY_ID_MIN + 1720, "NAV3_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1721, "NAV3_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 1722, "NAV3_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1723, "NAV3_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 1724, "NAV3_STBY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1725, "NAV3_CLOSE_FREQ_SET");
            evtDefs.Add(KEY_ID_MIN + 1726, "NAV4_RADIO_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1727, "NAV4_RADIO_SET");
            evtDefs.Add(KEY_ID_MIN + 1728, "NAV4_RADIO_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1729, "NAV4_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 1730, "NAV4_STBY_SET_HZ");
            evtDefs.Add(KEY_ID_MIN + 1731, "NAV4_CLOSE_FREQ_SET");
            evtDefs.Add(KEY_ID_MIN + 1732, "AP_SPD_VAR_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1733, "AP_MACH_VAR_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1734, "HEADING_BUG_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1735, "PARKING_BRAKE_SET");
            evtDefs.Add(KEY_ID_MIN + 1736, "RUDDER_TRIM_RESET");
            evtDefs.Add(KEY_ID_MIN + 1737, "ENGINE_MODE_CRANK_SET");
            evtDefs.Add(KEY_ID_MIN + 1738, "ENGINE_MODE_NORM_SET");
            evtDefs.Add(KEY_ID_MIN + 1739, "ENGINE_MODE_IGN_START");
            evtDefs.Add(KEY_ID_MIN + 1740, "AUTOBRAKE_LO_SET");
            evtDefs.Add(KEY_ID_MIN + 1741, "AUTOBRAKE_MED_SET");
            evtDefs.Add(KEY_ID_MIN + 1742, "AUTOBRAKE_HI_SET");
            evtDefs.Add(KEY_ID_MIN + 1743, "AUTO_THROTTLE_DISCONNECT");
            // SET_FUEL_VALVE_ENGn is at 1743 + n, from 1744 to 1747. These are the set forms of
            // the toggles at 957 + n.
            evtDefs.Add(KEY_ID_MIN + 1744, "SET_FUEL_VALVE_ENG1");
            evtDefs.Add(KEY_ID_MIN + 1745, "SET_FUEL_VALVE_ENG2");
            evtDefs.Add(KEY_ID_MIN + 1746, "SET_FUEL_VALVE_ENG3");
            evtDefs.Add(KEY_ID_MIN + 1747, "SET_FUEL_VALVE_ENG4");
            evtDefs.Add(KEY_ID_MIN + 1748, "RUDDER_AXIS_PLUS");
            evtDefs.Add(KEY_ID_MIN + 1749, "RUDDER_AXIS_MINUS");
            evtDefs.Add(KEY_ID_MIN + 1750, "GPS_OBS");
            evtDefs.Add(KEY_ID_MIN + 1751, "GPS_OBS_ON");
            evtDefs.Add(KEY_ID_MIN + 1752, "GPS_OBS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1753, "GPS_OBS_SET");
            evtDefs.Add(KEY_ID_MIN + 1754, "GPS_OBS_INC");
            evtDefs.Add(KEY_ID_MIN + 1755, "GPS_OBS_DEC");
            evtDefs.Add(KEY_ID_MIN + 1756, "AUTOBRAKE_DISARM");
            evtDefs.Add(KEY_ID_MIN + 1757, "MANUAL_FUEL_PRESSURE_PUMP_SET");
            // ADF_ACTIVE_SET and ADF_STBY_SET are at 1758 and 1759, and ADF2 repeats them 2 higher
            // at 1760 and 1761.
            evtDefs.Add(KEY_ID_MIN + 1758, "ADF_ACTIVE_SET");
            evtDefs.Add(KEY_ID_MIN + 1759, "ADF_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 1760, "ADF2_ACTIVE_SET");
            evtDefs.Add(KEY_ID_MIN + 1761, "ADF2_STBY_SET");
            evtDefs.Add(KEY_ID_MIN + 1762, "AP_PITCH_REF_SET");
            evtDefs.Add(KEY_ID_MIN + 1763, "AP_BANK_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1764, "AP_BANK_HOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 1765, "AP_BANK_HOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 1766, "AXIS_LEFT_BRAKE_LINEAR_SET");
            evtDefs.Add(KEY_ID_MIN + 1767, "AXIS_RIGHT_BRAKE_LINEAR_SET");
            evtDefs.Add(KEY_ID_MIN + 1768, "GYRO_DRIFT_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1769, "WING_LIGHTS_OFF");
            evtDefs.Add(KEY_ID_MIN + 1770, "WING_LIGHTS_ON");
            evtDefs.Add(KEY_ID_MIN + 1771, "WING_LIGHTS_SET");
            evtDefs.Add(KEY_ID_MIN + 1772, "AP_AVIONICS_MANAGED_ON");
            evtDefs.Add(KEY_ID_MIN + 1773, "AP_AVIONICS_MANAGED_OFF");
            evtDefs.Add(KEY_ID_MIN + 1774, "AP_AVIONICS_MANAGED_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1775, "AP_AVIONICS_MANAGED_SET");
            evtDefs.Add(KEY_ID_MIN + 1776, "XPNDR_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 1777, "XPNDR_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1778, "XPNDR_IDENT_ON");
            evtDefs.Add(KEY_ID_MIN + 1779, "XPNDR_IDENT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1780, "AXIS_THROTTLE_PLUS");
            evtDefs.Add(KEY_ID_MIN + 1781, "AXIS_THROTTLE_MINUS");
            // OIL_COOLING_FLAPS goes SET, UP, DOWN, TOGGLE from 1782, and RADIATOR_COOLING_FLAPS
            // repeats this 4 higher. So RADIATOR_COOLING_FLAPS_DOWN is 1784 + 4 = 1788.
            evtDefs.Add(KEY_ID_MIN + 1782, "OIL_COOLING_FLAPS_SET");
            evtDefs.Add(KEY_ID_MIN + 1783, "OIL_COOLING_FLAPS_UP");
            evtDefs.Add(KEY_ID_MIN + 1784, "OIL_COOLING_FLAPS_DOWN");
            evtDefs.Add(KEY_ID_MIN + 1785, "OIL_COOLING_FLAPS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1786, "RADIATOR_COOLING_FLAPS_SET");
            evtDefs.Add(KEY_ID_MIN + 1787, "RADIATOR_COOLING_FLAPS_UP");
            evtDefs.Add(KEY_ID_MIN + 1788, "RADIATOR_COOLING_FLAPS_DOWN");
            evtDefs.Add(KEY_ID_MIN + 1789, "RADIATOR_COOLING_FLAPS_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1790, "NAV1_VOLUME_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1791, "NAV2_VOLUME_SET_EX1");
            // Each TACAN block has eight keys from ACTIVE_CHANNEL_SET to VOLUME_SET. TACAN2
            // repeats TACAN1 8 higher, so TACAN2_SWAP is 1796 + 8 = 1804.
            evtDefs.Add(KEY_ID_MIN + 1792, "TACAN1_ACTIVE_CHANNEL_SET");
            evtDefs.Add(KEY_ID_MIN + 1793, "TACAN1_ACTIVE_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 1794, "TACAN1_STANDBY_CHANNEL_SET");
            evtDefs.Add(KEY_ID_MIN + 1795, "TACAN1_STANDBY_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 1796, "TACAN1_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1797, "TACAN1_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1798, "TACAN1_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1799, "TACAN1_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1800, "TACAN2_ACTIVE_CHANNEL_SET");
            evtDefs.Add(KEY_ID_MIN + 1801, "TACAN2_ACTIVE_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 1802, "TACAN2_STANDBY_CHANNEL_SET");
            evtDefs.Add(KEY_ID_MIN + 1803, "TACAN2_STANDBY_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 1804, "TACAN2_SWAP");
            evtDefs.Add(KEY_ID_MIN + 1805, "TACAN2_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1806, "TACAN2_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1807, "TACAN2_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1808, "G_LIMITER_ON");
            evtDefs.Add(KEY_ID_MIN + 1809, "G_LIMITER_OFF");
            evtDefs.Add(KEY_ID_MIN + 1810, "G_LIMITER_SET");
            evtDefs.Add(KEY_ID_MIN + 1811, "G_LIMITER_TOGGLE");
            // The TACAN sets and OBI keys interleave, with TACAN1 on even offsets and TACAN2 on
            // odd ones from 1812 to 1821. So TACAN2_OBI_FAST_INC is 1821.
            evtDefs.Add(KEY_ID_MIN + 1812, "TACAN1_SET");
            evtDefs.Add(KEY_ID_MIN + 1813, "TACAN2_SET");
            evtDefs.Add(KEY_ID_MIN + 1814, "TACAN1_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 1815, "TACAN2_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 1816, "TACAN1_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 1817, "TACAN2_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 1818, "TACAN1_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 1819, "TACAN2_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 1820, "TACAN1_OBI_FAST_INC");
            evtDefs.Add(KEY_ID_MIN + 1821, "TACAN2_OBI_FAST_INC");
            evtDefs.Add(KEY_ID_MIN + 1822, "TOGGLE_TACAN_DRIVES_NAV1");
            // The general condition lever block has seven keys (SET, INC, DEC, HIGH_IDLE,
            // LOW_IDLE, CUT_OFF, AXIS_SET) at 1823. Lever n repeats it at 1823 + 7n, so
            // CONDITION_LEVER_3_LOW_IDLE is 1844 + 4 = 1848.
            evtDefs.Add(KEY_ID_MIN + 1823, "CONDITION_LEVER_SET");
            evtDefs.Add(KEY_ID_MIN + 1824, "CONDITION_LEVER_INC");
            evtDefs.Add(KEY_ID_MIN + 1825, "CONDITION_LEVER_DEC");
            evtDefs.Add(KEY_ID_MIN + 1826, "CONDITION_LEVER_HIGH_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1827, "CONDITION_LEVER_LOW_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1828, "CONDITION_LEVER_CUT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1829, "AXIS_CONDITION_LEVER_SET");
            evtDefs.Add(KEY_ID_MIN + 1830, "CONDITION_LEVER_1_SET");
            evtDefs.Add(KEY_ID_MIN + 1831, "CONDITION_LEVER_1_INC");
            evtDefs.Add(KEY_ID_MIN + 1832, "CONDITION_LEVER_1_DEC");
            evtDefs.Add(KEY_ID_MIN + 1833, "CONDITION_LEVER_1_HIGH_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1834, "CONDITION_LEVER_1_LOW_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1835, "CONDITION_LEVER_1_CUT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1836, "AXIS_CONDITION_LEVER_1_SET");
            evtDefs.Add(KEY_ID_MIN + 1837, "CONDITION_LEVER_2_SET");
            evtDefs.Add(KEY_ID_MIN + 1838, "CONDITION_LEVER_2_INC");
            evtDefs.Add(KEY_ID_MIN + 1839, "CONDITION_LEVER_2_DEC");
            evtDefs.Add(KEY_ID_MIN + 1840, "CONDITION_LEVER_2_HIGH_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1841, "CONDITION_LEVER_2_LOW_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1842, "CONDITION_LEVER_2_CUT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1843, "AXIS_CONDITION_LEVER_2_SET");
            evtDefs.Add(KEY_ID_MIN + 1844, "CONDITION_LEVER_3_SET");
            evtDefs.Add(KEY_ID_MIN + 1845, "CONDITION_LEVER_3_INC");
            evtDefs.Add(KEY_ID_MIN + 1846, "CONDITION_LEVER_3_DEC");
            evtDefs.Add(KEY_ID_MIN + 1847, "CONDITION_LEVER_3_HIGH_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1848, "CONDITION_LEVER_3_LOW_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1849, "CONDITION_LEVER_3_CUT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1850, "AXIS_CONDITION_LEVER_3_SET");
            evtDefs.Add(KEY_ID_MIN + 1851, "CONDITION_LEVER_4_SET");
            evtDefs.Add(KEY_ID_MIN + 1852, "CONDITION_LEVER_4_INC");
            evtDefs.Add(KEY_ID_MIN + 1853, "CONDITION_LEVER_4_DEC");
            evtDefs.Add(KEY_ID_MIN + 1854, "CONDITION_LEVER_4_HIGH_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1855, "CONDITION_LEVER_4_LOW_IDLE");
            evtDefs.Add(KEY_ID_MIN + 1856, "CONDITION_LEVER_4_CUT_OFF");
            evtDefs.Add(KEY_ID_MIN + 1857, "AXIS_CONDITION_LEVER_4_SET");
            // The per-engine reverse thrust keys are TOGGLE at 1857 + n, SET_ON at 1863 + n,
            // SET_OFF at 1867 + n and HOLD at 1871 + n. The general SET ON and OFF keys sit at
            // 1862 and 1863.
            evtDefs.Add(KEY_ID_MIN + 1858, "TOGGLE_THROTTLE1_REVERSE_THRUST");
            evtDefs.Add(KEY_ID_MIN + 1859, "TOGGLE_THROTTLE2_REVERSE_THRUST");
            evtDefs.Add(KEY_ID_MIN + 1860, "TOGGLE_THROTTLE3_REVERSE_THRUST");
            evtDefs.Add(KEY_ID_MIN + 1861, "TOGGLE_THROTTLE4_REVERSE_THRUST");
            evtDefs.Add(KEY_ID_MIN + 1862, "SET_THROTTLE_REVERSE_THRUST_ON");
            evtDefs.Add(KEY_ID_MIN + 1863, "SET_THROTTLE_REVERSE_THRUST_OFF");
            evtDefs.Add(KEY_ID_MIN + 1864, "SET_THROTTLE1_REVERSE_THRUST_ON");
            evtDefs.Add(KEY_ID_MIN + 1865, "SET_THROTTLE2_REVERSE_THRUST_ON");
            evtDefs.Add(KEY_ID_MIN + 1866, "SET_THROTTLE3_REVERSE_THRUST_ON");
            evtDefs.Add(KEY_ID_MIN + 1867, "SET_THROTTLE4_REVERSE_THRUST_ON");
            evtDefs.Add(KEY_ID_MIN + 1868, "SET_THROTTLE1_REVERSE_THRUST_OFF");
            evtDefs.Add(KEY_ID_MIN + 1869, "SET_THROTTLE2_REVERSE_THRUST_OFF");
            evtDefs.Add(KEY_ID_MIN + 1870, "SET_THROTTLE3_REVERSE_THRUST_OFF");
            evtDefs.Add(KEY_ID_MIN + 1871, "SET_THROTTLE4_REVERSE_THRUST_OFF");
            evtDefs.Add(KEY_ID_MIN + 1872, "THROTTLE1_REVERSE_THRUST_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1873, "THROTTLE2_REVERSE_THRUST_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1874, "THROTTLE3_REVERSE_THRUST_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1875, "THROTTLE4_REVERSE_THRUST_HOLD");
            evtDefs.Add(KEY_ID_MIN + 1876, "DECISION_HEIGHT_SET");
            evtDefs.Add(KEY_ID_MIN + 1877, "DECISION_ALTITUDE_MSL_SET");
            // MASTER_WARNING goes SET, ON, OFF, TOGGLE, ACKNOWLEDGE from 1878, and MASTER_CAUTION
            // repeats this 5 higher. So MASTER_CAUTION_TOGGLE is 1881 + 5 = 1886.
            evtDefs.Add(KEY_ID_MIN + 1878, "MASTER_WARNING_SET");
            evtDefs.Add(KEY_ID_MIN + 1879, "MASTER_WARNING_ON");
            evtDefs.Add(KEY_ID_MIN + 1880, "MASTER_WARNING_OFF");
            evtDefs.Add(KEY_ID_MIN + 1881, "MASTER_WARNING_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1882, "MASTER_WARNING_ACKNOWLEDGE");
            evtDefs.Add(KEY_ID_MIN + 1883, "MASTER_CAUTION_SET");
            evtDefs.Add(KEY_ID_MIN + 1884, "MASTER_CAUTION_ON");
            evtDefs.Add(KEY_ID_MIN + 1885, "MASTER_CAUTION_OFF");
            evtDefs.Add(KEY_ID_MIN + 1886, "MASTER_CAUTION_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1887, "MASTER_CAUTION_ACKNOWLEDGE");
            evtDefs.Add(KEY_ID_MIN + 1888, "AP_ALT_RADIO_MODE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1889, "AP_ALT_RADIO_MODE_SET");
            evtDefs.Add(KEY_ID_MIN + 1890, "AP_ALT_RADIO_MODE_ON");
            evtDefs.Add(KEY_ID_MIN + 1891, "AP_ALT_RADIO_MODE_OFF");
            evtDefs.Add(KEY_ID_MIN + 1892, "MENU_RENO_KICK_PLAYER");
            evtDefs.Add(KEY_ID_MIN + 1893, "ISOLATE_TURBINE_SET");
            evtDefs.Add(KEY_ID_MIN + 1894, "ISOLATE_TURBINE_ON");
            evtDefs.Add(KEY_ID_MIN + 1895, "ISOLATE_TURBINE_OFF");
            evtDefs.Add(KEY_ID_MIN + 1896, "ISOLATE_TURBINE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1897, "AP_MAX_BANK_ANGLE_SET");
            evtDefs.Add(KEY_ID_MIN + 1898, "AP_MAX_BANK_VELOCITY_SET");
            evtDefs.Add(KEY_ID_MIN + 1899, "NOSE_WHEEL_STEERING_LIMIT_SET");
            // VOR3 and VOR4 interleave from 1900 to 1909, with VOR3 on even offsets. This is
            // unlike VOR1 and VOR2 at 126 to 129, which sit in pairs.
            evtDefs.Add(KEY_ID_MIN + 1900, "VOR3_SET");
            evtDefs.Add(KEY_ID_MIN + 1901, "VOR4_SET");
            evtDefs.Add(KEY_ID_MIN + 1902, "VOR3_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 1903, "VOR4_OBI_DEC");
            evtDefs.Add(KEY_ID_MIN + 1904, "VOR3_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 1905, "VOR4_OBI_INC");
            evtDefs.Add(KEY_ID_MIN + 1906, "VOR3_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 1907, "VOR4_OBI_FAST_DEC");
            evtDefs.Add(KEY_ID_MIN + 1908, "VOR3_OBI_FAST_INC");
            evtDefs.Add(KEY_ID_MIN + 1909, "VOR4_OBI_FAST_INC");
            // NAV3 and NAV4 also interleave from 1910 to 1929, with NAV3 on even offsets. So
            // NAV4_RADIO_FRACT_INC_CARRY is 1929.
            evtDefs.Add(KEY_ID_MIN + 1910, "NAV3_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1911, "NAV4_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1912, "NAV3_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1913, "NAV4_VOLUME_DEC");
            evtDefs.Add(KEY_ID_MIN + 1914, "NAV3_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1915, "NAV4_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1916, "NAV3_VOLUME_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1917, "NAV4_VOLUME_SET_EX1");
            evtDefs.Add(KEY_ID_MIN + 1918, "NAV3_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1919, "NAV4_RADIO_WHOLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1920, "NAV3_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1921, "NAV4_RADIO_WHOLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1922, "NAV3_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 1923, "NAV4_RADIO_FRACT_DEC");
            evtDefs.Add(KEY_ID_MIN + 1924, "NAV3_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 1925, "NAV4_RADIO_FRACT_INC");
            evtDefs.Add(KEY_ID_MIN + 1926, "NAV3_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1927, "NAV4_RADIO_FRACT_DEC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1928, "NAV3_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1929, "NAV4_RADIO_FRACT_INC_CARRY");
            evtDefs.Add(KEY_ID_MIN + 1930, "AXIS_STEERING_SET");
            evtDefs.Add(KEY_ID_MIN + 1931, "AXIS_VERTICAL_SPEED_SET");
            evtDefs.Add(KEY_ID_MIN + 1932, "VERTICAL_SPEED_INC");
            evtDefs.Add(KEY_ID_MIN + 1933, "VERTICAL_SPEED_DEC");
            evtDefs.Add(KEY_ID_MIN + 1934, "VERTICAL_SPEED_ZERO");
            // ROTOR_LONGITUDINAL_TRIM lists SET before INC and DEC, which is the reverse of
            // ROTOR_LATERAL_TRIM at 1056 to 1058. ROTOR_TRIM_RESET at 1938 has no lateral
            // counterpart.
            evtDefs.Add(KEY_ID_MIN + 1935, "ROTOR_LONGITUDINAL_TRIM_SET");
            evtDefs.Add(KEY_ID_MIN + 1936, "ROTOR_LONGITUDINAL_TRIM_INC");
            evtDefs.Add(KEY_ID_MIN + 1937, "ROTOR_LONGITUDINAL_TRIM_DEC");
            evtDefs.Add(KEY_ID_MIN + 1938, "ROTOR_TRIM_RESET");
            evtDefs.Add(KEY_ID_MIN + 1939, "AXIS_TAIL_ROTOR_SET");
            evtDefs.Add(KEY_ID_MIN + 1940, "PROP_FORCE_BETA_SET");
            evtDefs.Add(KEY_ID_MIN + 1941, "PROP_FORCE_BETA_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1942, "PROP_FORCE_BETA_ON");
            evtDefs.Add(KEY_ID_MIN + 1943, "PROP_FORCE_BETA_OFF");
            evtDefs.Add(KEY_ID_MIN + 1944, "PROP_FORCE_BETA_VALUE_SET");
            evtDefs.Add(KEY_ID_MIN + 1945, "AXIS_ROTOR_BRAKE_SET");
            evtDefs.Add(KEY_ID_MIN + 1946, "ROTOR_BRAKE_ON");
            evtDefs.Add(KEY_ID_MIN + 1947, "ROTOR_BRAKE_OFF");
            evtDefs.Add(KEY_ID_MIN + 1948, "ROTOR_BRAKE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1949, "MAC_CREADY_SETTING_DEC");
            evtDefs.Add(KEY_ID_MIN + 1950, "MAC_CREADY_SETTING_INC");
            evtDefs.Add(KEY_ID_MIN + 1951, "MAC_CREADY_SETTING_SET");
            evtDefs.Add(KEY_ID_MIN + 1952, "PROP_LOCK_ON");
            evtDefs.Add(KEY_ID_MIN + 1953, "PROP_LOCK_OFF");
            evtDefs.Add(KEY_ID_MIN + 1954, "PROP_LOCK_SET");
            evtDefs.Add(KEY_ID_MIN + 1955, "PROP_LOCK_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1956, "AXIS_COLLECTIVE_SET");
            evtDefs.Add(KEY_ID_MIN + 1957, "COLLECTIVE_INCR");
            evtDefs.Add(KEY_ID_MIN + 1958, "COLLECTIVE_DECR");
            evtDefs.Add(KEY_ID_MIN + 1959, "TAIL_ROTOR_INCR");
            evtDefs.Add(KEY_ID_MIN + 1960, "TAIL_ROTOR_DECR");
            // ROTOR_GOV_SWITCH_OFF and ON at 1961 and 1962 pair with the toggle and set at 1054
            // and 1055.
            evtDefs.Add(KEY_ID_MIN + 1961, "ROTOR_GOV_SWITCH_OFF");
            evtDefs.Add(KEY_ID_MIN + 1962, "ROTOR_GOV_SWITCH_ON");
            // AUTO_HOVER goes TOGGLE, OFF, SET, ON, so its ON key is last and not next to OFF.
            evtDefs.Add(KEY_ID_MIN + 1963, "AUTO_HOVER_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1964, "AUTO_HOVER_OFF");
            evtDefs.Add(KEY_ID_MIN + 1965, "AUTO_HOVER_SET");
            evtDefs.Add(KEY_ID_MIN + 1966, "AUTO_HOVER_ON");
            evtDefs.Add(KEY_ID_MIN + 1967, "PLASMA_ON");
            evtDefs.Add(KEY_ID_MIN + 1968, "PLASMA_OFF");
            evtDefs.Add(KEY_ID_MIN + 1969, "PLASMA_SET");
            evtDefs.Add(KEY_ID_MIN + 1970, "PLASMA_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1971, "SPOILERS_INC");
            evtDefs.Add(KEY_ID_MIN + 1972, "SPOILERS_DEC");
            // RADIO_VOR3_IDENT goes TOGGLE, SET, ENABLE, DISABLE, and VOR4 repeats this 4 higher.
            // This order differs from the grid at 296, where DISABLE comes first.
            evtDefs.Add(KEY_ID_MIN + 1973, "RADIO_VOR3_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1974, "RADIO_VOR3_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 1975, "RADIO_VOR3_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 1976, "RADIO_VOR3_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 1977, "RADIO_VOR4_IDENT_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 1978, "RADIO_VOR4_IDENT_SET");
            evtDefs.Add(KEY_ID_MIN + 1979, "RADIO_VOR4_IDENT_ENABLE");
            evtDefs.Add(KEY_ID_MIN + 1980, "RADIO_VOR4_IDENT_DISABLE");
            evtDefs.Add(KEY_ID_MIN + 1981, "ADF2_SET");
            evtDefs.Add(KEY_ID_MIN + 1982, "ADF2_EXTENDED_SET");
            evtDefs.Add(KEY_ID_MIN + 1983, "ADF2_LOWRANGE_SET");
            evtDefs.Add(KEY_ID_MIN + 1984, "ADF2_HIGHRANGE_SET");
            evtDefs.Add(KEY_ID_MIN + 1985, "ADF2_OUTSIDE_SOURCE");
            evtDefs.Add(KEY_ID_MIN + 1986, "ADF2_NEEDLE_SET");
            evtDefs.Add(KEY_ID_MIN + 1987, "ADF2_VOLUME_SET");
            evtDefs.Add(KEY_ID_MIN + 1988, "ADF2_VOLUME_INC");
            evtDefs.Add(KEY_ID_MIN + 1989, "ADF2_VOLUME_DEC");
            // The HELICOPTER_THROTTLE blocks have six keys (INC, DEC, AXIS_SET, SET, CUT, FULL).
            // The general block starts at 1990 and engine n at 1990 + 6n, so
            // HELICOPTER_THROTTLE2_CUT is 2002 + 4 = 2006.
            evtDefs.Add(KEY_ID_MIN + 1990, "HELICOPTER_THROTTLE_INC");
            evtDefs.Add(KEY_ID_MIN + 1991, "HELICOPTER_THROTTLE_DEC");
            evtDefs.Add(KEY_ID_MIN + 1992, "AXIS_HELICOPTER_THROTTLE_SET");
            evtDefs.Add(KEY_ID_MIN + 1993, "HELICOPTER_THROTTLE_SET");
            evtDefs.Add(KEY_ID_MIN + 1994, "HELICOPTER_THROTTLE_CUT");
            evtDefs.Add(KEY_ID_MIN + 1995, "HELICOPTER_THROTTLE_FULL");
            evtDefs.Add(KEY_ID_MIN + 1996, "HELICOPTER_THROTTLE1_INC");
            evtDefs.Add(KEY_ID_MIN + 1997, "HELICOPTER_THROTTLE1_DEC");
            evtDefs.Add(KEY_ID_MIN + 1998, "AXIS_HELICOPTER_THROTTLE1_SET");
            evtDefs.Add(KEY_ID_MIN + 1999, "HELICOPTER_THROTTLE1_SET");
            evtDefs.Add(KEY_ID_MIN + 2000, "HELICOPTER_THROTTLE1_CUT");
            evtDefs.Add(KEY_ID_MIN + 2001, "HELICOPTER_THROTTLE1_FULL");
            evtDefs.Add(KEY_ID_MIN + 2002, "HELICOPTER_THROTTLE2_INC");
            evtDefs.Add(KEY_ID_MIN + 2003, "HELICOPTER_THROTTLE2_DEC");
            evtDefs.Add(KEY_ID_MIN + 2004, "AXIS_HELICOPTER_THROTTLE2_SET");
            evtDefs.Add(KEY_ID_MIN + 2005, "HELICOPTER_THROTTLE2_SET");
            evtDefs.Add(KEY_ID_MIN + 2006, "HELICOPTER_THROTTLE2_CUT");
            evtDefs.Add(KEY_ID_MIN + 2007, "HELICOPTER_THROTTLE2_FULL");
            evtDefs.Add(KEY_ID_MIN + 2008, "AXIS_CYCLIC_LATERAL_SET");
            evtDefs.Add(KEY_ID_MIN + 2009, "AXIS_CYCLIC_LONGITUDINAL_SET");
            evtDefs.Add(KEY_ID_MIN + 2010, "CYCLIC_LATERAL_LEFT");
            evtDefs.Add(KEY_ID_MIN + 2011, "CYCLIC_LATERAL_RIGHT");
            evtDefs.Add(KEY_ID_MIN + 2012, "CYCLIC_LONGITUDINAL_DOWN");
            evtDefs.Add(KEY_ID_MIN + 2013, "CYCLIC_LONGITUDINAL_UP");
            evtDefs.Add(KEY_ID_MIN + 2014, "ELECT_FUEL_PUMP_SET");
            // The values from 2015 to 2019 begin with a digit, and they are stored as plain text
            // like every other value.
            evtDefs.Add(KEY_ID_MIN + 2015, "3RD_PARTY_WINDOW_OPEN_PRIMARY");
            evtDefs.Add(KEY_ID_MIN + 2016, "3RD_PARTY_WINDOW_OPEN_SECONDARY");
            evtDefs.Add(KEY_ID_MIN + 2017, "3RD_PARTY_WINDOW_MOVE_DOWN");
            evtDefs.Add(KEY_ID_MIN + 2018, "3RD_PARTY_WINDOW_MOVE_UP");
            evtDefs.Add(KEY_ID_MIN + 2019, "3RD_PARTY_WINDOW_VALIDATE");
            // WING_FOLD_OFF, ON and SET at 2020 to 2022 add a third form for wing fold, alongside
            // TOGGLE_WING_FOLD at 854 and SET_WING_FOLD at 1346.
            evtDefs.Add(KEY_ID_MIN + 2020, "WING_FOLD_OFF");
            evtDefs.Add(KEY_ID_MIN + 2021, "WING_FOLD_ON");
            evtDefs.Add(KEY_ID_MIN + 2022, "WING_FOLD_SET");
            evtDefs.Add(KEY_ID_MIN + 2023, "ORNI_DIVE_MODE_OFF");
            evtDefs.Add(KEY_ID_MIN + 2024, "ORNI_DIVE_MODE_ON");
            evtDefs.Add(KEY_ID_MIN + 2025, "ORNI_DIVE_MODE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 2026, "ORNI_GLIDE_MODE_OFF");
            evtDefs.Add(KEY_ID_MIN + 2027, "ORNI_GLIDE_MODE_ON");
            evtDefs.Add(KEY_ID_MIN + 2028, "ORNI_GLIDE_MODE_TOGGLE");
            evtDefs.Add(KEY_ID_MIN + 2029, "ORNI_BOOST_SET");
            evtDefs.Add(KEY_ID_MIN + 2030, "ORNI_WINGS_BRAKE_SET");
            // HELI_BEEP_SET at 2031 is the highest offset added. KEY_ID_MIN + 2032 and anything
            // above it are not keys of evtDefs, so looking up such a value finds nothing.
            evtDefs.Add(KEY_ID_MIN + 2031, "HELI_BEEP_SET");
        }
    }
}
