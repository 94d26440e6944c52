/*
 * Holds one scheduled script entry: XmlSerializer writes only scriptId, delayMilliseconds and
 * type, while the run-time flags, the linked Script and the template marker are skipped. Clone and
 * Reset rebuild or clear that run-time state, and ordering and equality go by scriptId alone.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;



namespace TormeLia.Scripting
{
    public class AutoScript : IEquatable<AutoScript>, IComparable<AutoScript>
    {
        [XmlIgnore]
        public DateTime startedAt;
        [XmlIgnore]
        public bool loaded;
        [XmlIgnore]
        public bool executed;
        [XmlIgnore]
        public Script myScript;
        [XmlIgnore]
        public bool fromTemplate;



        public string scriptId { get; set; }

        public int delayMilliseconds { get; set; }

        public AUTOSCRIPT_TYPE type { get; set; }


        [XmlIgnore]
        public Brush textColor 
        {  
            get 
            {
                if(fromTemplate) return Brushes.Gray;
                return Brushes.AntiqueWhite; 
            } 
        }

        [XmlIgnore]
        public string displayString 
        { 
            get 
            {
                if(fromTemplate) return scriptId + " (linked)";
                return scriptId; 
            } 
        }

        /// <summary>
        /// Orders by scriptId with string.CompareTo, so a sorted list of entries runs in id order;
        /// a null scriptId on this instance throws.
        /// </summary>
        int IComparable<AutoScript>.CompareTo(AutoScript other)
        {
            return scriptId.CompareTo(other.scriptId);
        }

        /// <summary>
        /// Equality exists only through the explicit interface, so object.Equals and GetHashCode
        /// still compare references.
        /// </summary>
        bool IEquatable<AutoScript>.Equals(AutoScript other)
        {
            return scriptId.Equals(other.scriptId);

        }

        public AutoScript Clone()
        {
            AutoScript temp = new AutoScript();
            temp.scriptId = scriptId;
            temp.type = type;
            temp.delayMilliseconds = delayMilliseconds;
            // Looks up the Script by id in the shared definitions and keeps the result of its
            // Clone rather than the shared instance; fromTemplate and the run-time flags are not
            // carried over.
            temp.myScript = Definitions.Instance.GetScript(scriptId);
            if(temp.myScript != null) temp.myScript = temp.myScript.Clone();
            return temp;
        }

        /// <summary>
        /// Clears only the two progress flags; startedAt and myScript keep their values.
        /// </summary>
        public void Reset()
        {
            loaded = false;
            executed = false;
        }
    }
}
