/*
 * Keeps one data definition per variable and unit pair. The first BindVariable call for a pair
 * registers the given definition id with SimConnect and stores it. Later calls for that pair
 * return the stored id without registering anything or using their own defId. The cache lives in
 * one lazily created instance, and ClearCache empties it so the next calls register again.
 */
using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Generic;

namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// Counterpart of Scripting.EventAssignmentCache for simulator variables: each variable/unit
    /// pair is registered as a data definition once, and later axes bound to the same variable
    /// share that definition.
    /// </summary>
    public class VariableAssignmentCache
    {
        private static VariableAssignmentCache _instance;
        private Dictionary<string, MainWindow.DEFINITIONS> variableCache;

        private VariableAssignmentCache()
        {
            variableCache = new Dictionary<string, MainWindow.DEFINITIONS>();
        }

        public static VariableAssignmentCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VariableAssignmentCache();
                }
                return _instance;
            }
        }

        public MainWindow.DEFINITIONS BindVariable(SimConnect simconnect, string variableName, string variableUnit, MainWindow.DEFINITIONS defId)
        {
            // The key joins name and unit with '|', so the same variable with another unit gets
            // its own definition.
            string key = variableName + "|" + variableUnit;
            if (variableCache.TryGetValue(key, out MainWindow.DEFINITIONS assignedDef))
            {
                return assignedDef;
            }

            if (simconnect != null)
            {
                // The value is read as a 64-bit float into axisValueStruct.
                simconnect.AddToDataDefinition(defId, variableName, variableUnit, SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<MainWindow.axisValueStruct>(defId);
            }

            variableCache.Add(key, defId);
            return defId;
        }

        public void ClearCache()
        {
            variableCache.Clear();
        }
    }
}
