using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TormeLia.MsfsBvarHook
{
    /// <summary>
    /// A named set of LVar to BVar mappings. An aircraft configuration picks one by its guid
    /// (AircraftConfiguration.bVarProfileGuid). The component id and the two control LVars of the
    /// generated behaviour code are derived from the guid, so every profile gets its own.
    /// </summary>
    public class BVarMappingProfile : IComparable<BVarMappingProfile>
    {
        public Guid guid;
        public String name;
        public List<LVarBVarMapping> mappings = new List<LVarBVarMapping>();

        private String IdPart { get { return guid.ToString("N").ToUpper(); } }

        [XmlIgnore]
        public String ComponentId { get { return "AAO_BVAR_MAP_" + IdPart; } }

        /// <summary>
        /// The LVar that AAO sets to 1 to activate this profile's behaviour code.
        /// </summary>
        [XmlIgnore]
        public String ActivationLVar { get { return "(L:AAO_BVAR_ACTIVE_" + IdPart + ", Bool)"; } }

        /// <summary>
        /// The LVar that AAO sets to 0 to have the init mappings run once more.
        /// </summary>
        [XmlIgnore]
        public String InitializationLVar { get { return "(L:AAO_BVAR_INIT_" + IdPart + ", Bool)"; } }

        public int CompareTo(BVarMappingProfile other)
        {
            return String.Compare(name, other?.name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Root of the BVar mapping database kept in the profile (Definitions.bvarMappingsDB).
    /// </summary>
    [XmlRoot(ElementName = "BVarMappingDatabase")]
    public class BVarMappingDatabase
    {
        public List<BVarMappingProfile> mappingProfiles = new List<BVarMappingProfile>();
    }
}
