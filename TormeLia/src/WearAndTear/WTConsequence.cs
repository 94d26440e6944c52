/*
 * Holds one consequence of wear: a description, a minimum threshold, fired and continuous flags,
 * and a script. It is serialized with XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia.WearAndTear {
    public class WTConsequence : IEquatable<WTConsequence> {
        /// <summary>
        /// The guid is not serialized, so every new or deserialized object gets a new Guid.
        /// </summary>
        [XmlIgnore]
        public Guid guid = Guid.NewGuid();
        public string description { get; set; }
        public int thresholdMin { get; set; }
        public bool fired { get; set; }
        public bool continuous { get; set; }
        public string script { get; set; }

        /// <summary>
        /// A clone gets its own Guid, so it never Equals its source. Null text fields become empty
        /// strings.
        /// </summary>
        public WTConsequence clone() {
            return new WTConsequence() {
                description = this.description ?? "",
                thresholdMin = this.thresholdMin,
                fired = this.fired,
                continuous = this.continuous,
                script = this.script ?? ""
            };
        }

        /// <summary>
        /// Equality uses only the guid, not the field values.
        /// </summary>
        public bool Equals(WTConsequence other) {
            return this.guid.Equals(other.guid);
        }
    }
}
