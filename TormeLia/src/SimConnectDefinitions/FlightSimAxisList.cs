/*
 * Holds two static lookup tables describing the simulator controls this program can drive, each
 * entry pairing a display label with a simulator variable or event name and a numeric range. Axis
 * lists controls that are mostly read or written as simulation variables, with a unit string, plus
 * some that carry only an event name. EventAxis lists axis events under one shared category label,
 * each with its own value range. Neither table is computed; every value is fixed here, so changing
 * a name, label or bound here changes what the rest of the program sees.
 */
namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// Has no instance members; both tables are public static fields, so any code can read them and
    /// could also replace or edit entries at run time.
    /// </summary>
    public class FlightSimAxisList
    {
        /// <summary>
        /// Entries come in three shapes. Five arguments give label, variable name, unit
        /// ("Position", "Number" or "Bool"), minimum and maximum. Four arguments give label, event
        /// name, minimum and maximum, with no unit. The reverser rows add a trailing true after a
        /// range of -16383 to 0, so they cover only the negative half of the event range. Ranges
        /// differ by entry. Most "Position" rows span -1 to +1, the spoiler handle spans 0 to 1,
        /// and the flaps index spans 0 to 10. The brake rows span 0 to 32766, the same width as
        /// -16383 to 16383 (16383 × 2 = 32766) but starting at zero. "Rudder" and "Tiller" both
        /// name "RUDDER POSITION", so one variable backs two labels. "Elevator Trim" and
        /// "Collective" use event names rather than variables. Entries are positional, so inserting
        /// or reordering rows shifts the index of every later row.
        /// </summary>
        public static FlightSimAxis[] Axis =
        {
           new FlightSimAxis("Aileron", "AILERON POSITION", "Position", -1, 1),
            new FlightSimAxis("Elevator", "ELEVATOR POSITION",  "Position",-1, +1),
            new FlightSimAxis("Elevator Trim", "AXIS_ELEV_TRIM_SET", -16383, 16383  ),
            new FlightSimAxis("Rudder", "RUDDER POSITION",  "Position", -1, +1),
            new FlightSimAxis("Brake left", "BRAKE LEFT POSITION",  "Position", 0, 32766),
            new FlightSimAxis("Brake right", "BRAKE RIGHT POSITION",  "Position", 0, 32766),
            new FlightSimAxis("Brake left EX1", "BRAKE LEFT POSITION EX1",  "Position", 0, 32766),
            new FlightSimAxis("Brake right EX1", "BRAKE RIGHT POSITION EX1",  "Position", 0, 32766),
            new FlightSimAxis("Collective", "AXIS_THROTTLE1_SET", -16383, 16383),
            new FlightSimAxis("Spoiler handle", "SPOILERS HANDLE POSITION",  "Position", 0, 1),
            new FlightSimAxis("Flaps handle", "FLAPS HANDLE INDEX", "Number", 0, 10),
            new FlightSimAxis("Tiller", "RUDDER POSITION",  "Position", -1, +1),
            new FlightSimAxis("Throttle 1", "GENERAL ENG THROTTLE LEVER POSITION:1",  "Position", -1, +1),
            new FlightSimAxis("Throttle 2", "GENERAL ENG THROTTLE LEVER POSITION:2",  "Position", -1, +1),
            new FlightSimAxis("Throttle 3", "GENERAL ENG THROTTLE LEVER POSITION:3",  "Position", -1, +1),
            new FlightSimAxis("Throttle 4", "GENERAL ENG THROTTLE LEVER POSITION:4",  "Position", -1, +1),
            new FlightSimAxis("Propeller 1", "GENERAL ENG PROPELLER LEVER POSITION:1",  "Position", -1, +1),
            new FlightSimAxis("Propeller 2", "GENERAL ENG PROPELLER LEVER POSITION:2",  "Position", -1, +1),
            new FlightSimAxis("Propeller 3", "GENERAL ENG PROPELLER LEVER POSITION:3",  "Position", -1, +1),
            new FlightSimAxis("Propeller 4", "GENERAL ENG PROPELLER LEVER POSITION:4",  "Position", -1, +1),
            new FlightSimAxis("Mixture 1", "GENERAL ENG MIXTURE LEVER POSITION:1",  "Position", -1, +1),
            new FlightSimAxis("Mixture 2", "GENERAL ENG MIXTURE LEVER POSITION:2",  "Position", -1, +1),
            new FlightSimAxis("Mixture 3", "GENERAL ENG MIXTURE LEVER POSITION:3",  "Position", -1, +1),
            new FlightSimAxis("Mixture 4", "GENERAL ENG MIXTURE LEVER POSITION:4",  "Position", -1, +1),
            new FlightSimAxis("Parking brake", "BRAKE PARKING POSITION",  "Bool", 0, 1),            
            new FlightSimAxis("Helicopter Collective", "AXIS_COLLECTIVE_SET",  0, 16383),
            new FlightSimAxis("Helicopter Cyclic Lateral", "AXIS_CYCLIC_LATERAL_SET",  -16383, 16383),
            new FlightSimAxis("Helicopter Cyclic Longitudinal", "AXIS_CYCLIC_LONGITUDINAL_SET",  -16383, 16383),
            new FlightSimAxis("Helicopter Steering", "AXIS_STEERING_SET",  -16383, 16383),
            new FlightSimAxis("Helicopter Tail Rotor Pitch", "AXIS_RUDDER_SET",  -16383, 16383),
            new FlightSimAxis("Helicopter Tail Rotor Speed", "AXIS_TAIL_ROTOR_SET",  0, 16383),
            new FlightSimAxis("Helicopter Throttle", "AXIS_HELICOPTER_THROTTLE_SET",  0, 16383),
            new FlightSimAxis("Helicopter Throttle 1", "AXIS_HELICOPTER_THROTTLE1_SET",  0, 16383),
            new FlightSimAxis("Helicopter Throttle 2", "AXIS_HELICOPTER_THROTTLE2_SET",  0, 16383),
            new FlightSimAxis("Reverser 1", "THROTTLE1_SET",  -16383, 0, true),
            new FlightSimAxis("Reverser 2", "THROTTLE2_SET",  -16383, 0, true),
            new FlightSimAxis("Reverser 3", "THROTTLE3_SET",  -16383, 0, true),
            new FlightSimAxis("Reverser 4", "THROTTLE4_SET",  -16383, 0, true),
          };


        /// <summary>
        /// Every row uses the arguments category, event name, display label, minimum and maximum,
        /// and all share the category "!! Flight control axis". Most rows span -16383 to 16383. The
        /// collective, tail rotor and helicopter throttle rows span 0 to 16383, and the reverser
        /// rows span -16383 to 0. Labels are not unique: "Throttle 1" to "Throttle 4" each appear
        /// twice, once for AXIS_THROTTLEn_SET and once for THROTTLEn_AXIS_SET_EX1. A lookup by
        /// label alone would therefore find more than one row, while the event names in this table
        /// are all distinct. Some labels match those in Axis and others differ, such as "Tail
        /// Rotor" against "Helicopter Tail Rotor Speed". Matching the two tables by label would
        /// miss those pairs.
        /// </summary>
        public static FlightSimEvent[] EventAxis =
        {
            new FlightSimEvent("!! Flight control axis", "AXIS_AILERONS_SET", "Aileron", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_ELEVATOR_SET", "Elevator", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_ELEV_TRIM_SET", "Elevator Trim", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_RUDDER_SET", "Rudder", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_SPOILER_SET", "Spoilers", -16383, 16383 ),
              new FlightSimEvent("!! Flight control axis", "AXIS_FLAPS_SET", "Flaps", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_TILLER_SET", "Tiller", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_THROTTLE1_SET", "Throttle 1", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_THROTTLE2_SET", "Throttle 2", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_THROTTLE3_SET", "Throttle 3", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_THROTTLE4_SET", "Throttle 4", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "THROTTLE1_AXIS_SET_EX1", "Throttle 1", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "THROTTLE2_AXIS_SET_EX1", "Throttle 2", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "THROTTLE3_AXIS_SET_EX1", "Throttle 3", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "THROTTLE4_AXIS_SET_EX1", "Throttle 4", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_COLLECTIVE_SET", "Collective", 0, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_CYCLIC_LATERAL_SET", "Cyclic Lateral", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_CYCLIC_LONGITUDINAL_SET", "Cyclic Longitudinal", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_STEERING_SET", "Helicopter Steering", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_TAIL_ROTOR_SET", "Tail Rotor", 0, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_HELICOPTER_THROTTLE_SET", "Helicopter Throttle", 0, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_HELICOPTER_THROTTLE1_SET", "Helicopter Throttle 1", 0, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_HELICOPTER_THROTTLE2_SET", "Helicopter Throttle 2", 0, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_PROPELLER1_SET", "Propeller 1", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_PROPELLER2_SET", "Propeller 2", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_PROPELLER3_SET", "Propeller 3", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_PROPELLER4_SET", "Propeller 4", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_MIXTURE1_SET", "Mixture 1", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_MIXTURE2_SET", "Mixture 2", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_MIXTURE3_SET", "Mixture 3", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_MIXTURE4_SET", "Mixture 4", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_LEFT_BRAKE_SET", "Brake left", -16383, 16383 ),
            new FlightSimEvent("!! Flight control axis", "AXIS_RIGHT_BRAKE_SET", "Brake right", -16383, 16383 ),
           new FlightSimEvent("!! Flight control axis", "THROTTLE1_SET", "Reverser 1", -16383, 0 ),
           new FlightSimEvent("!! Flight control axis", "THROTTLE2_SET", "Reverser 2", -16383, 0 ),
           new FlightSimEvent("!! Flight control axis", "THROTTLE3_SET", "Reverser 3", -16383, 0 ),
           new FlightSimEvent("!! Flight control axis", "THROTTLE4_SET", "Reverser 4", -16383, 0 ),
        };

    }
}
