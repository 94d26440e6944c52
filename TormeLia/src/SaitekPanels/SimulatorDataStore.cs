/*
 * Keeps one shared snapshot of flight simulator state as plain settable properties: electrical and
 * avionics switches, barometer settings, radio frequencies, DME readings, autopilot targets and
 * modes, gear, per-engine switches, de-ice and lights. Callers reach the store only through
 * Instance, which builds it lazily on first access and hands back that same object afterwards.
 * Properties hold whatever value was last assigned, with no range checks or conversions.
 * IsEngineSelected is the only logic besides Instance; it reads selectedEngineMask as one bit per
 * engine.
 */
using Newtonsoft.Json.Linq;

namespace TormeLia.SaitekPanels {
    public class SimulatorDataStore {
        /// <summary>
        /// Backing field for Instance; null until Instance is first read.
        /// </summary>
        static SimulatorDataStore _instance;

        /// <summary>
        /// Private, so Instance is the only way to obtain a store and every caller shares it.
        /// </summary>
        private SimulatorDataStore() {
        }

        public bool electricalMaster { get; set; }
        public bool avionicsMaster { get; set; }

        /// <summary>
        /// The millibar and inches-of-mercury values are separate properties; setting one does not
        /// change the other.
        /// </summary>
        public double kohlsmannMb { get; set; }
        public double kohlsmannHg { get; set; }

        public double com1ActiveFrequency { get; set; }
        public double com1StandbyFrequency { get; set; }

        public double com2ActiveFrequency { get; set; }
        public double com2StandbyFrequency { get; set; }

        public double nav1ActiveFrequency { get; set; }
        public double nav1StandbyFrequency { get; set; }

        public double nav2ActiveFrequency { get; set; }
        public double nav2StandbyFrequency { get; set; }

        public double adf1ActiveFrequency { get; set; }
        public double adf1StandbyFrequency { get; set; }

        public double adf2ActiveFrequency { get; set; }
        public double adf2StandbyFrequency { get; set; }

        public double dme1Dist { get; set; }
        public double dme1Speed { get; set; }
        public double dme2Dist { get; set; }
        public double dme2Speed { get; set; }
        /// <summary>
        /// Kept as a plain number; nothing in this class links it to the dme1 or dme2 properties.
        /// </summary>
        public long selectedDme { get; set; }

        public double transponder { get; set; }

        public bool com1Spacing8333 { get; set; }
        public bool com2Spacing8333 { get; set; }

        public double altsel { get; set; }
        public double vssel { get; set; }
        public double iassel { get; set; }
        public double hdgsel { get; set; }
        public double crssel { get; set; }

        public bool altHold { get; set; }
        public bool vsHold { get; set; }
        public bool iasHold { get; set; }
        public bool hdgHold { get; set; }
        public bool navHold { get; set; }
        public bool revHold { get; set; }
        public bool aprHold { get; set; }
        public bool autopilotOn { get; set; }
        public bool atArmed { get; set; }

        public bool gearRetractable { get; set; }

        public bool gearDamage { get; set; }
        public double gearCenterPercent { get; set; }
        public double gearLeftPercent { get; set; }
        public double gearRightPercent { get; set; }

        /// <summary>
        /// Read as bit flags by IsEngineSelected: value 1 is engine 1, 2 is engine 2, 4 is engine
        /// 3, 8 is engine 4; any higher bits are never checked there.
        /// </summary>
        public int selectedEngineMask { get; set; }
        public bool leftMagnetoOn_1 { get; set; }
        public bool rightMagnetoOn_1 { get; set; }

        public bool leftMagnetoOn_2 { get; set; }
        public bool rightMagnetoOn_2 { get; set; }

        public bool leftMagnetoOn_3 { get; set; }
        public bool rightMagnetoOn_3 { get; set; }

        public bool leftMagnetoOn_4 { get; set; }
        public bool rightMagnetoOn_4 { get; set; }

        public bool masterAlternator_1 { get; set; }
        public bool masterAlternator_2 { get; set; }
        public bool masterAlternator_3 { get; set; }
        public bool masterAlternator_4 { get; set; }

        /// <summary>
        /// Stored apart from avionicsMaster above; assigning one leaves the other unchanged.
        /// </summary>
        public bool masterAvionics { get; set; }

        public bool fuelPump_1 { get; set; }
        public bool fuelPump_2 { get; set; }
        public bool fuelPump_3 { get; set; }
        public bool fuelPump_4 { get; set; }

        public bool structDeice { get; set; }
        public bool prop1Deice { get; set; }
        public bool prop2Deice { get; set; }
        public bool prop3Deice { get; set; }
        public bool prop4Deice { get; set; }
        public bool engine1Deice { get; set; }
        public bool engine2Deice { get; set; }
        public bool engine3Deice { get; set; }
        public bool engine4Deice { get; set; }

        public bool cowlFlap1Open { get; set; }
        public bool cowlFlap2Open { get; set; }
        public bool cowlFlap3Open { get; set; }
        public bool cowlFlap4Open { get; set; }

        public bool pitotHeat { get; set; }

        public bool panelLights { get; set; }
        public bool beaconLights { get; set; }
        public bool navLights { get; set; }
        public bool strobes { get; set; }
        public bool taxiLights { get; set; }
        public bool landingLights { get; set; }

        /// <summary>
        /// Takes a 1-based engine number and tests bit (index - 1) of selectedEngineMask. With a
        /// mask of 5 (binary 0101), indices 1 and 3 return true while 2 and 4 return false. Any
        /// index other than 1 to 4, including 0 or a negative number, falls through to false.
        /// </summary>
        public bool IsEngineSelected(int index) {
            if (index == 1 && (selectedEngineMask & 1) > 0) { return true; }
            if (index == 2 && (selectedEngineMask & 2) > 0) { return true; }
            if (index == 3 && (selectedEngineMask & 4) > 0) { return true; }
            if (index == 4 && (selectedEngineMask & 8) > 0) { return true; }

            return false;
        }

        /// <summary>
        /// The first get creates the store with all properties at their defaults (false or 0);
        /// later gets return that same object.
        /// </summary>
        public static SimulatorDataStore Instance {
            get {
                if (_instance == null) {
                    _instance = new SimulatorDataStore();
                }
                return _instance;
            }
        }
    }
}
