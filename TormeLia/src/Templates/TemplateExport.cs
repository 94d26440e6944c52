/*
 * Bundles a template with its scripts, the MIDI in and out devices and joysticks it uses, and a
 * MIDI version number into one object, with a settable property for each.
 */
using TormeLia.Scripting;
using System.Collections.Generic;

namespace TormeLia.Templates
{
    public class TemplateExport
    {
        public int midiVersion { get; set; }
        public List<TemplateDevice> midiInDevicesUsed { get; set; }
        public List<TemplateDevice> midiOutDevicesUsed { get; set; }
        public List<TemplateDevice> JoysticksUsed { get; set; }
        public AircraftConfiguration template { get; set; }
        public List<Script> scripts { get; set; }

        public TemplateExport()
        {
        }
    }
}
