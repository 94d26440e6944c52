/*
 * Pairs a base folder with a parsed gauge list; a null folder is stored as an empty string.
 */
using System;

namespace TormeLia.SaitekPanels.XmlConfiguration
{
    public class GaugesDefinitionFile
    {
        public String baseFolder;
        public LogiFlightSim config;

        public GaugesDefinitionFile(String baseFolder, LogiFlightSim cfg)
        {
            this.baseFolder = baseFolder != null ? baseFolder : "";
            config = cfg;
        }
    }
}
