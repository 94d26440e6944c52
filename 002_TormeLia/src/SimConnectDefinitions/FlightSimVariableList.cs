using System.Collections.Generic;

namespace TormeLia.SimConnectDefinitions
{
    public partial class FlightSimVariableList
    {
        private static FlightSimVariableList instance;
        /// <summary>
        /// Created on first access; every later caller gets the same instance.
        /// </summary>
        public static FlightSimVariableList Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlightSimVariableList();
                }
                return instance;
            }
        }

        public List<FlightSimVariable> simVars = new List<FlightSimVariable>();
        public List<FlightSimVariableGroup> groupedVars = new List<FlightSimVariableGroup>();

        /// <summary>
        /// Field initializers run before this body, so both lists already exist when Reset is
        /// called.
        /// </summary>
        private FlightSimVariableList() { Reset(); }
    }
}
