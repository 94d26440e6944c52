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

        /// <summary>
        /// Local (L:) variables reported by the simulator; they survive Reset and are cleared by
        /// ResetLocalSimvars before a new scan.
        /// </summary>
        private List<FlightSimVariable> localSimvars = new List<FlightSimVariable>();

        /// <summary>
        /// Rebuilds the catalogue from the user's custom variables (profile.custEvtDb) and the
        /// scanned local variables, then sorts and groups them.
        /// </summary>
        public void Reset()
        {
            simVars.Clear();
            groupedVars.Clear();
            CustomEventDatabase custDb = Definitions.Instance.custEvtDb;
            if (custDb != null && custDb.customVariables != null)
            {
                simVars.AddRange(custDb.customVariables);
            }
            simVars.AddRange(localSimvars);
            SortLists();
        }

        public void ResetLocalSimvars()
        {
            foreach (FlightSimVariable v in localSimvars)
            {
                simVars.Remove(v);
            }
            localSimvars.Clear();
        }

        /// <summary>
        /// Adds a local variable found in the simulator, unless one of that name is listed.
        /// </summary>
        public void AddLocalSimvar(string lvar)
        {
            if (lvar == null || lvar.Length == 0 || IsSimVariable(lvar))
            {
                return;
            }
            FlightSimVariable v = new FlightSimVariable("Local Variables", "L:", lvar, "Number", "", "Y");
            localSimvars.Add(v);
            simVars.Add(v);
        }

        /// <summary>
        /// True when a variable of that name (case ignored) is in the catalogue.
        /// </summary>
        public bool IsSimVariable(string varName)
        {
            foreach (FlightSimVariable v in simVars)
            {
                if (v.SimulatorVariableName != null && v.SimulatorVariableName.Equals(varName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the variables and rebuilds the groups from them.
        /// </summary>
        public void SortLists()
        {
            simVars.Sort();
            groupedVars.Clear();
            foreach (FlightSimVariable simVar in simVars)
            {
                FlightSimVariableGroup group = groupedVars.Find(g => g.Label.Equals(simVar.Group));
                if (group == null)
                {
                    group = new FlightSimVariableGroup(simVar.Group);
                    groupedVars.Add(group);
                }
                group.variables.Add(simVar);
            }
            groupedVars.Sort();
        }
    }
}
