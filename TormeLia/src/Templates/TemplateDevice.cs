/*
 * Identifies a device that a template uses; equality is decided solely by the devid string.
 */
using System;

namespace TormeLia.Templates
{
    public class TemplateDevice : IEquatable<TemplateDevice>
    {
        public int id { get; set; }
        public string name { get; set; }
        public string devid { get; set; }

        public TemplateDevice()
        {
        }

        public TemplateDevice(int id, string name)
        {
            this.id = id;
            this.name = name;
            // Joins the name and number with an underscore: name "Pedals" with id 2 gives devid
            // "Pedals_2".
            this.devid = name + "_" + id;
        }

        public TemplateDevice(int id, string name, Guid guid)
        {
            this.id = id;
            this.name = name;
            this.devid = guid.ToString();
        }

        public bool Equals(TemplateDevice other)
        {
            // Two devices are equal only when both devid values are non-null and match; id and
            // name are ignored.
            return (devid != null) && (other.devid != null)
                && devid.Equals(other.devid);
        }
    }
}
