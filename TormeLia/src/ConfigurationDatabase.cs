/*
 * Serialization root holding template profiles, per-aircraft profiles and the version numbers
 * stored with them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia
{
    public class ConfigurationDatabase
    {
        public int DatabaseVersion;
        public List<AircraftConfiguration> templates;
        public List<AircraftConfiguration> acConfigs;
        public int midiVersion { get; set; }
    }
}
