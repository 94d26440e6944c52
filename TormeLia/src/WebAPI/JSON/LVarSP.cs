/*
 * Data shapes for the web API's JSON: key events, axis and button inputs, and a SimVar list whose
 * adds and removes set a change flag that HasChanged reads and resets. A converter writes doubles
 * as fixed six-decimal numbers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace TormeLia.WebAPI.JSON
{
    /// <summary>
    /// Klasse für Events
    /// </summary>
    public class KeyEvent 
    {
        public int evt { get; set; }
        public int toset { get; set; }
        /// <summary>
        /// Equality looks only at evt, so two events with different toset values compare equal.
        /// </summary>
        public bool Equals(KeyEvent other)
        {
            return evt.Equals(other.evt);
        }
    }
    /// <summary>
    /// An axis value together with the device's own minimum and maximum; the web server negates dev
    /// before queuing it as a MIDI axis event.
    /// </summary>
    public class Axis
    {
        public int dev { get; set; }
        public int chn { get; set; }
        public int axis { get; set; }
        public int value { get; set; }
        public int devMin { get; set; }
        public int devMax { get; set; }
    }
    public class Button
    {
        public int dev { get; set; }
        public int chn { get; set; }
        public int btn { get; set; }
        /// <summary>
        /// The web server deserializes with DefaultValueHandling.IgnoreAndPopulate, so a missing
        /// bval becomes -1, which it turns into a press of 127 followed by a release of 0.
        /// </summary>
        [DefaultValue(-1)]
        public int bval { get; set; }
    }

    /// <summary>
    /// Klasse für Liste von Events, welche an MSFS gesendet werden sollen
    /// </summary>
    public class LVarGetCommObject
    {
        public List<SimVar> lvars { get; set; }
        
        [JsonIgnore]
        bool _changed = false;
        /// <summary>
        /// Creates the list on first use; an entry already found by List.Contains is not added
        /// again and returns false without touching the change flag.
        /// </summary>
        public bool AddVar(SimVar lv)
        {
            if(lvars == null)
                lvars = new List<SimVar>();
            if (!lvars.Contains(lv))
            {
                _changed = true;
                lvars.Add(lv);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Read-and-reset: a true result is returned once, then the flag stays false until the next
        /// AddVar or RemoveVar. RemoveLastVar and Clear do not set it.
        /// </summary>
        public bool HasChanged()
        {
            bool ret = _changed;
            _changed = false;
            return ret;
        }
        public void RemoveVar(SimVar lv)
        {
            if(lvars != null && lvars.Contains(lv) )
            {
                _changed = true;
                lvars.Remove(lv);
            }
        }
        public void RemoveLastVar()
        {
            if(lvars != null)
            {
                lvars.RemoveAt(lvars.Count - 1);
            }
        }
        /// <summary>
        /// Drops the list rather than emptying it, so GetLVars then returns null and the next
        /// AddVar starts a new list.
        /// </summary>
        public void Clear()
        {
            lvars = null;
        }

        public bool HasData()
        {
            if (lvars != null && lvars.Count > 0)
                return true;
            return false;
        }

        public bool HasLvars()
        {
            if (lvars != null && lvars.Count > 0)
                return true;
            return false;
        }

        public List<SimVar> GetLVars()
        {
            return lvars;
        }
    }
    
    internal class DoubleJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(double);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            throw new System.NotImplementedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Six fixed decimals in invariant culture, so 1.5 is written as 1.500000 with a dot
            // whatever the machine's locale.
            writer.WriteRawValue(((double)value).ToString("F6", CultureInfo.InvariantCulture));
        }
    }    

}
