/*
 * Holds the name lists the program uses for simulator events and variables, shared through one
 * lazily created instance. The constructor fills the html event list with a fixed set of names and
 * sorts it. The other four lists start empty, and nothing in this class adds to them, so their
 * entries can only come in through the public fields. Reset empties all five lists and adds the
 * defaults again, so anything put into the other lists has to be added again afterward. IsVariable
 * checks a string against the sim variable list by case-insensitive substring match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object. Every caller
    /// therefore shares the same lists, and a change one caller makes, such as adding a variable or
    /// calling Reset, is seen by all the others.
    /// </summary>
    public class MsfsHTMLEvents
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static MsfsHTMLEvents instance = null;
        /// <summary>
        /// The first read builds the object, which runs AddDefaults; every later read returns that
        /// same object without filling it again.
        /// </summary>
        public static MsfsHTMLEvents Instance { get { if (instance == null) instance = new MsfsHTMLEvents(); return instance; } }

        /// <summary>
        /// Event name strings filled by AddDefaults and left in sorted order when it finishes.
        /// Names added later through this public field are not sorted unless the caller sorts the
        /// list.
        /// </summary>
        public List<string> htmlEvents = new List<string>();
        /// <summary>
        /// These four lists start empty. Within this class they are only ever cleared by Reset, and
        /// IsVariable reads only simVars.
        /// </summary>
        public List<string> lvars = new List<string>();
        public List<string> bvars = new List<string>();
        public List<string> simVars = new List<string>();
        public List<string> simEvents = new List<string>();

        /// <summary>
        /// Reached only through Instance, so the defaults are added once per process unless Reset
        /// or AddDefaults is called.
        /// </summary>
        private MsfsHTMLEvents()
        {
            AddDefaults();
        }

        /// <summary>
        /// Brings the object back to its just-built state: all five lists are emptied and
        /// htmlEvents gets its sorted defaults again. The lists are cleared in place rather than
        /// replaced, so a caller holding a reference to one of them sees the emptied list.
        /// </summary>
        public void Reset()
        {
            htmlEvents.Clear();
            simVars.Clear();
            simEvents.Clear();
            lvars.Clear();
            bvars.Clear();
            // The clears must come first because AddDefaults appends instead of replacing. Without
            // them, each default name would be in the list twice.
            AddDefaults();
        }

        /// <summary>
        /// Appends the built-in event names to htmlEvents, then sorts the whole list. It neither
        /// clears the list nor checks for existing entries, so calling it on a list that is already
        /// filled adds a second copy of every default. Names already in the list are sorted
        /// together with the defaults.
        /// </summary>
        public void AddDefaults()
        {
            // The PFD and MFD groups below use the same suffixes, one entry each, so every PFD
            // name has an MFD counterpart that differs only in that segment.
            htmlEvents.Add("AS1000_PFD_VOL_1_INC");
            htmlEvents.Add("AS1000_PFD_VOL_1_DEC");
            htmlEvents.Add("AS1000_PFD_VOL_2_INC");
            htmlEvents.Add("AS1000_PFD_VOL_2_DEC");
            htmlEvents.Add("AS1000_PFD_NAV_Switch");
            htmlEvents.Add("AS1000_PFD_NAV_Large_INC");
            htmlEvents.Add("AS1000_PFD_NAV_Large_DEC");
            htmlEvents.Add("AS1000_PFD_NAV_Small_INC");
            htmlEvents.Add("AS1000_PFD_NAV_Small_DEC");
            htmlEvents.Add("AS1000_PFD_NAV_Push");
            htmlEvents.Add("AS1000_PFD_COM_Switch_Long");
            htmlEvents.Add("AS1000_PFD_COM_Switch");
            htmlEvents.Add("AS1000_PFD_COM_Large_INC");
            htmlEvents.Add("AS1000_PFD_COM_Large_DEC");
            htmlEvents.Add("AS1000_PFD_COM_Small_INC");
            htmlEvents.Add("AS1000_PFD_COM_Small_DEC");
            htmlEvents.Add("AS1000_PFD_COM_Push");
            htmlEvents.Add("AS1000_PFD_BARO_INC");
            htmlEvents.Add("AS1000_PFD_BARO_DEC");
            htmlEvents.Add("AS1000_PFD_CRS_INC");
            htmlEvents.Add("AS1000_PFD_CRS_DEC");
            htmlEvents.Add("AS1000_PFD_CRS_PUSH");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_1");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_2");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_3");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_4");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_5");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_6");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_7");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_8");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_9");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_10");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_11");
            htmlEvents.Add("AS1000_PFD_SOFTKEYS_12");
            htmlEvents.Add("AS1000_PFD_DIRECTTO");
            htmlEvents.Add("AS1000_PFD_ENT_Push");
            htmlEvents.Add("AS1000_PFD_CLR_Long");
            htmlEvents.Add("AS1000_PFD_CLR");
            htmlEvents.Add("AS1000_PFD_MENU_Push");
            htmlEvents.Add("AS1000_PFD_FPL_Push");
            htmlEvents.Add("AS1000_PFD_PROC_Push");
            htmlEvents.Add("AS1000_PFD_FMS_Upper_INC");
            htmlEvents.Add("AS1000_PFD_FMS_Upper_DEC");
            htmlEvents.Add("AS1000_PFD_FMS_Upper_PUSH");
            htmlEvents.Add("AS1000_PFD_FMS_Lower_INC");
            htmlEvents.Add("AS1000_PFD_FMS_Lower_DEC");
            htmlEvents.Add("AS1000_PFD_RANGE_INC");
            htmlEvents.Add("AS1000_PFD_RANGE_DEC");
            htmlEvents.Add("AS1000_PFD_JOYSTICK_PUSH");
            htmlEvents.Add("AS1000_PFD_ActivateMapCursor");
            htmlEvents.Add("AS1000_PFD_DeactivateMapCursor");
            htmlEvents.Add("AS1000_PFD_JOYSTICK_RIGHT");
            htmlEvents.Add("AS1000_PFD_JOYSTICK_LEFT");
            htmlEvents.Add("AS1000_PFD_JOYSTICK_UP");
            htmlEvents.Add("AS1000_PFD_JOYSTICK_DOWN");
            htmlEvents.Add("AS1000_MFD_VOL_1_INC");
            htmlEvents.Add("AS1000_MFD_VOL_1_DEC");
            htmlEvents.Add("AS1000_MFD_VOL_2_INC");
            htmlEvents.Add("AS1000_MFD_VOL_2_DEC");
            htmlEvents.Add("AS1000_MFD_NAV_Switch");
            htmlEvents.Add("AS1000_MFD_NAV_Large_INC");
            htmlEvents.Add("AS1000_MFD_NAV_Large_DEC");
            htmlEvents.Add("AS1000_MFD_NAV_Small_INC");
            htmlEvents.Add("AS1000_MFD_NAV_Small_DEC");
            htmlEvents.Add("AS1000_MFD_NAV_Push");
            htmlEvents.Add("AS1000_MFD_COM_Switch_Long");
            htmlEvents.Add("AS1000_MFD_COM_Switch");
            htmlEvents.Add("AS1000_MFD_COM_Large_INC");
            htmlEvents.Add("AS1000_MFD_COM_Large_DEC");
            htmlEvents.Add("AS1000_MFD_COM_Small_INC");
            htmlEvents.Add("AS1000_MFD_COM_Small_DEC");
            htmlEvents.Add("AS1000_MFD_COM_Push");
            htmlEvents.Add("AS1000_MFD_BARO_INC");
            htmlEvents.Add("AS1000_MFD_BARO_DEC");
            htmlEvents.Add("AS1000_MFD_CRS_INC");
            htmlEvents.Add("AS1000_MFD_CRS_DEC");
            htmlEvents.Add("AS1000_MFD_CRS_PUSH");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_1");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_2");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_3");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_4");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_5");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_6");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_7");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_8");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_9");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_10");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_11");
            htmlEvents.Add("AS1000_MFD_SOFTKEYS_12");
            htmlEvents.Add("AS1000_MFD_DIRECTTO");
            htmlEvents.Add("AS1000_MFD_ENT_Push");
            htmlEvents.Add("AS1000_MFD_CLR_Long");
            htmlEvents.Add("AS1000_MFD_CLR");
            htmlEvents.Add("AS1000_MFD_MENU_Push");
            htmlEvents.Add("AS1000_MFD_FPL_Push");
            htmlEvents.Add("AS1000_MFD_PROC_Push");
            htmlEvents.Add("AS1000_MFD_FMS_Upper_INC");
            htmlEvents.Add("AS1000_MFD_FMS_Upper_DEC");
            htmlEvents.Add("AS1000_MFD_FMS_Upper_PUSH");
            htmlEvents.Add("AS1000_MFD_FMS_Lower_INC");
            htmlEvents.Add("AS1000_MFD_FMS_Lower_DEC");
            htmlEvents.Add("AS1000_MFD_RANGE_INC");
            htmlEvents.Add("AS1000_MFD_RANGE_DEC");
            htmlEvents.Add("AS1000_MFD_JOYSTICK_PUSH");
            htmlEvents.Add("AS1000_MFD_ActivateMapCursor");
            htmlEvents.Add("AS1000_MFD_DeactivateMapCursor");
            htmlEvents.Add("AS1000_MFD_JOYSTICK_RIGHT");
            htmlEvents.Add("AS1000_MFD_JOYSTICK_LEFT");
            htmlEvents.Add("AS1000_MFD_JOYSTICK_UP");
            htmlEvents.Add("AS1000_MFD_JOYSTICK_DOWN");
            // The MID group has no PFD or MFD counterpart, and most of its names end in _Push.
            htmlEvents.Add("AS1000_MID_COM_1_Push");
            htmlEvents.Add("AS1000_MID_COM_2_Push");
            htmlEvents.Add("AS1000_MID_COM_3_Push");
            htmlEvents.Add("AS1000_MID_COM_Mic_1_Push");
            htmlEvents.Add("AS1000_MID_COM_Mic_2_Push");
            htmlEvents.Add("AS1000_MID_COM_Mic_3_Push");
            htmlEvents.Add("AS1000_MID_COM_Swap_1_2_Push");
            htmlEvents.Add("AS1000_MID_TEL_Push");
            htmlEvents.Add("AS1000_MID_PA_Push");
            htmlEvents.Add("AS1000_MID_SPKR_Push");
            htmlEvents.Add("AS1000_MID_MKR_Mute_Push");
            htmlEvents.Add("AS1000_MID_HI_SENS_Push");
            htmlEvents.Add("AS1000_MID_DME_Push");
            htmlEvents.Add("AS1000_MID_NAV_1_Push");
            htmlEvents.Add("AS1000_MID_NAV_2_Push");
            htmlEvents.Add("AS1000_MID_ADF_Push");
            htmlEvents.Add("AS1000_MID_AUX_Push");
            htmlEvents.Add("AS1000_MID_MAN_SQ_Push");
            htmlEvents.Add("AS1000_MID_Play_Push");
            htmlEvents.Add("AS1000_MID_Isolate_Pilot_Push");
            htmlEvents.Add("AS1000_MID_Isolate_Copilot_Push");
            htmlEvents.Add("AS1000_MID_Pass_Copilot_INC");
            htmlEvents.Add("AS1000_MID_Pass_Copilot_DEC");
            htmlEvents.Add("AS1000_MID_Display_Backup_Push");

            // For AS3000, only PFD_1 has knob events here; the MFD group below contains just its
            // twelve softkeys.
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_1");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_2");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_3");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_4");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_5");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_6");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_7");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_8");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_9");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_10");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_11");
            htmlEvents.Add("AS3000_PFD_1_SOFTKEYS_12");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Small_INC");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Small_DEC");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Push_Long");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Push");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Large_INC");
            htmlEvents.Add("AS3000_PFD_1_BottomKnob_Large_DEC");
            htmlEvents.Add("AS3000_PFD_1_TopKnob_Large_INC");
            htmlEvents.Add("AS3000_PFD_1_TopKnob_Large_DEC");
            htmlEvents.Add("AS3000_PFD_1_TopKnob_Small_INC");
            htmlEvents.Add("AS3000_PFD_1_TopKnob_Small_DEC");

            htmlEvents.Add("AS3000_MFD_SOFTKEYS_1");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_2");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_3");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_4");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_5");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_6");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_7");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_8");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_9");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_10");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_11");
            htmlEvents.Add("AS3000_MFD_SOFTKEYS_12");

            // The Horizontal_1 group has three softkeys plus knob events, while the Vertical_1
            // group has knob events only.
            htmlEvents.Add("AS3000_TSC_Horizontal_1_SoftKey_1");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_SoftKey_2");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_SoftKey_3");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Large_INC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Large_DEC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Small_INC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Small_DEC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Push_Long");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_TopKnob_Push");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_BottomKnob_Small_INC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_BottomKnob_Small_DEC");
            htmlEvents.Add("AS3000_TSC_Horizontal_1_BottomKnob_Push");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Small_INC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Small_DEC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Push_Long");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Push");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Large_INC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_BottomKnob_Large_DEC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_TopKnob_Large_INC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_TopKnob_Large_DEC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_TopKnob_Small_INC");
            htmlEvents.Add("AS3000_TSC_Vertical_1_TopKnob_Small_DEC");

            // KAP140 names follow a different pattern: Push or Long_Push comes before the control
            // name rather than after it.
            htmlEvents.Add("KAP140_Push_AP");
            htmlEvents.Add("KAP140_Push_HDG");
            htmlEvents.Add("KAP140_Push_NAV");
            htmlEvents.Add("KAP140_Push_APR");
            htmlEvents.Add("KAP140_Push_REV");
            htmlEvents.Add("KAP140_Push_ALT");
            htmlEvents.Add("KAP140_Push_UP");
            htmlEvents.Add("KAP140_Push_DN");
            htmlEvents.Add("KAP140_Long_Push_BARO");
            htmlEvents.Add("KAP140_Push_BARO");
            htmlEvents.Add("KAP140_Push_ARM");
            htmlEvents.Add("KAP140_Knob_Inner_INC");
            htmlEvents.Add("KAP140_Knob_Inner_DEC");
            htmlEvents.Add("KAP140_Knob_Outer_INC");
            htmlEvents.Add("KAP140_Knob_Outer_DEC");

            // The AS530 and AS430 groups use the same suffixes, except that only AS530 has
            // VNAV_Push, so AS430 has one entry fewer.
            htmlEvents.Add("AS530_ENT_Push");
            htmlEvents.Add("AS530_MENU_Push");
            htmlEvents.Add("AS530_FPL_Push");
            htmlEvents.Add("AS530_DirectTo_Push");
            htmlEvents.Add("AS530_CLR_Push_Long");
            htmlEvents.Add("AS530_CLR_Push");
            htmlEvents.Add("AS530_MSG_Push");
            htmlEvents.Add("AS530_OBS_Push");
            htmlEvents.Add("AS530_VNAV_Push");
            htmlEvents.Add("AS530_PROC_Push");
            htmlEvents.Add("AS530_COMSWAP_Push");
            htmlEvents.Add("AS530_NAVSWAP_Push");
            htmlEvents.Add("AS530_RNG_Dezoom");
            htmlEvents.Add("AS530_RNG_Zoom");
            htmlEvents.Add("AS530_RightLargeKnob_Right");
            htmlEvents.Add("AS530_RightLargeKnob_Left");
            htmlEvents.Add("AS530_LeftLargeKnob_Right");
            htmlEvents.Add("AS530_LeftLargeKnob_Left");
            htmlEvents.Add("AS530_RightSmallKnob_Right");
            htmlEvents.Add("AS530_RightSmallKnob_Left");
            htmlEvents.Add("AS530_RightSmallKnob_Push");
            htmlEvents.Add("AS530_LeftSmallKnob_Right");
            htmlEvents.Add("AS530_LeftSmallKnob_Left");
            htmlEvents.Add("AS530_LeftSmallKnob_Push");

            htmlEvents.Add("AS430_ENT_Push");
            htmlEvents.Add("AS430_MENU_Push");
            htmlEvents.Add("AS430_FPL_Push");
            htmlEvents.Add("AS430_DirectTo_Push");
            htmlEvents.Add("AS430_CLR_Push_Long");
            htmlEvents.Add("AS430_CLR_Push");
            htmlEvents.Add("AS430_MSG_Push");
            htmlEvents.Add("AS430_OBS_Push");
            htmlEvents.Add("AS430_PROC_Push");
            htmlEvents.Add("AS430_COMSWAP_Push");
            htmlEvents.Add("AS430_NAVSWAP_Push");
            htmlEvents.Add("AS430_RNG_Dezoom");
            htmlEvents.Add("AS430_RNG_Zoom");
            htmlEvents.Add("AS430_RightLargeKnob_Right");
            htmlEvents.Add("AS430_RightLargeKnob_Left");
            htmlEvents.Add("AS430_LeftLargeKnob_Right");
            htmlEvents.Add("AS430_LeftLargeKnob_Left");
            htmlEvents.Add("AS430_RightSmallKnob_Right");
            htmlEvents.Add("AS430_RightSmallKnob_Left");
            htmlEvents.Add("AS430_RightSmallKnob_Push");
            htmlEvents.Add("AS430_LeftSmallKnob_Right");
            htmlEvents.Add("AS430_LeftSmallKnob_Left");
            htmlEvents.Add("AS430_LeftSmallKnob_Push");

            // Sorting after all the adds means the grouped order above does not survive. List.Sort
            // with no comparer uses the default, culture-sensitive string comparison, so the
            // resulting order does not follow raw character codes.
            htmlEvents.Sort();
        }

        /// <summary>
        /// Returns true when the text before any colon appears, ignoring case, inside at least one
        /// simVars entry. The stored entry must contain the query, not the other way round. So a
        /// short query such as "alt" matches "PLANE ALTITUDE", while a query longer than every
        /// entry never matches. htmlEvents is not checked, so a default event name returns false
        /// unless it is also in simVars. A null argument throws at the ToLower call.
        /// </summary>
        public bool IsVariable(string evtStr)
        {
            // Both the query and each stored entry are lowered, which makes the match
            // case-insensitive. The stored entries are lowered only for the comparison, so the
            // list itself is left unchanged.
            var test = evtStr.ToLower();
            // Only the part before the first colon is compared, and any suffix is dropped. For
            // example, "PLANE ALTITUDE:1" becomes "plane altitude" and matches an entry "PLANE
            // ALTITUDE". A string with no colon is used whole.
            if (test.Contains(":")) test = test.Substring(0, test.IndexOf(":"));
            // A linear scan that stops at the first match. If simVars is empty, the loop never
            // runs and the method returns false.
            foreach (var s in simVars)
            {
                if (s.ToLower().Contains(test)) return true;
            }
            return false;
        }
    }


}
