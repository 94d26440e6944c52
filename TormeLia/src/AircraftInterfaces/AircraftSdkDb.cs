/*
 * Container data for aircraft SDK modules: the database holds a list of modules, each identified
 * by ModuleId and carrying its own events, variables and scripts.
 */
using System.Collections.Generic;
using TormeLia.Scripting;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.AircraftInterfaces
{
    public class AircraftSdkDb
    {
        public List<AircraftSdkModule> Modules { get; set; }
    }

    public class AircraftSdkModule
    {
        public string ModuleId { get; set; }
        public List<FlightSimEvent> Events { get; set; }
        public List<FlightSimVariable> Variables { get; set; }
        public List<Script> Scripts { get; set; }
    }
}
