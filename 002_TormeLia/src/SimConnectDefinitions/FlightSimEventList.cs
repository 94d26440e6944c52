using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Generic;


namespace TormeLia.SimConnectDefinitions
{
    public partial class FlightSimEventList
    {
        #region Singleton

        private static FlightSimEventList instance;

        public static FlightSimEventList Instance // singleton var
        {
            get
            {
                // Built on first read, so the catalogue is filled only when something first asks
                // for it.
                if (instance == null)
                {
                    instance = new FlightSimEventList();
                }


                return instance;
            }
        }
        #endregion

        public List<FlightSimEvent> simEvents = new List<FlightSimEvent>();
        public List<FlightSimEventGroup> groupedEvents = new List<FlightSimEventGroup>();
        /// <summary>
        /// Private, so Instance is the only way to obtain the shared catalogue.
        /// </summary>
        private FlightSimEventList() //constructor private
        {

            Reset();
        }
    }
}
