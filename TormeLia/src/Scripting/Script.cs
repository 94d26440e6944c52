/*
 * A user script record that XmlSerializer writes field by field. scriptId and repeat are computed
 * and marked XmlIgnore. Equality uses label and group, and ordering uses the "group-label" text.
 * GetSubScriptIDs scans the script text for references to scripts in known groups.
 */
using System;
using System.Collections.Generic;

namespace TormeLia.Scripting
{
    public class Script : IEquatable<Script>, IComparable<Script>
    {
        [System.Xml.Serialization.XmlIgnore]
        public bool IsSelected { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string scriptId
        {
            // The id is computed from group, so changing group changes the id. Renaming code has
            // to capture the old id first.
            get { return this.group + "-" + this.label; }
        }

        public string group = null;
        public string label = null;
        public string script = null;
        public string edition = null;
        public string repeating = null;
        [System.Xml.Serialization.XmlIgnore]
        public bool repeat
        {
            // Only the exact string "True" reads as true; any other value, including null, reads
            // as false. Setting false stores null.
            get { if (repeating == null || !repeating.Equals("True")) { return false; } else { return true; } }
            set { if (value) { repeating = "True"; } else { repeating = null; } }
        }

        /// <summary>
        /// Labels must be equal, and groups must both be null or be equal strings.
        /// List&lt;Script&gt;.Remove relies on this through IEquatable&lt;Script&gt;.
        /// </summary>
        public bool Equals(Script other)
        {
            bool same = this.label.Equals(other.label);
            if (same)
            {
                if (this.group == null)
                {
                    if (other.group == null)
                    {
                        same = true;
                    }
                    else
                    {
                        same = false;
                    }
                }
                else
                {
                    if (other.group == null)
                    {
                        same = false;
                    }
                    else
                    {
                        same = same && this.group.Equals(other.group);
                    }
                }
            }

            return same;
        }
        public Script Clone()
        {
            // IsSelected is not copied, so every clone starts unselected.
            Script clone = new Script()
            {
                group = this.group,
                label = this.label,
                script = this.script,
                edition = this.edition,
                repeating = this.repeating
            };

            return clone;
        }
        public List<string> GetSubScriptIDs()
        {
            List<string> list = new List<string>();
            List<string> gr = Definitions.Instance.AllScriptGroups;
            foreach(string group in gr)
            {
                // Example: for group "Nav" in "(>K:Nav-Lights)", the match is at 4, ")" is at 14,
                // and the name is "Nav-Lights". The next ">K:Nav-" search finds nothing, so the
                // loop ends. A hit with no ")" after it adds nothing.
                int offset = this.script.IndexOf(group+"-");
                // A match at position 0 is not taken. Each name ends at the next ")", as in
                // "(>K:Group-Label)".
                while(offset>0)
                {
                    int end = this.script.IndexOf(")", offset);
                    if (end > offset)
                    {
                        string name = this.script.Substring(offset, end - offset);
                        list.Add(name);
                    }
                    offset = this.script.IndexOf(">K:"+group+"-", offset+1);
                    // The name starts after ">K:".
                    if (offset >= 0)
                        offset += 3;
                }
            }
            return list;
        }
        public override string ToString()
        {
            return this.group + "-" + this.label;
        }

        /// <summary>
        /// Ordering compares "group-label" strings with string.CompareTo, which is
        /// culture-sensitive. The Sort calls in the windows use this order.
        /// </summary>
        int IComparable<Script>.CompareTo(Script other)
        {
            return this.ToString().CompareTo(other.ToString());
        }
    }

}
