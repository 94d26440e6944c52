/*
 * Holds a device's name together with an instance GUID or a MIDI device id. DisplayText is left
 * out of XML serialization and shows the GUID, or the MIDI id when the GUID is empty.
 */
using System;
using System.Xml.Serialization;

namespace TormeLia
{
    public class DisabledJoystick
    {
        [XmlIgnore]
        public string DisplayText { get { 
            if(InstanceGuid != System.Guid.Empty) {
                return InstanceName + " [" + InstanceGuid.ToString() + "]"; 
            } else
                {
                    return InstanceName + " [" + MidiDeviceId.ToString() + "]";
                }
        } }

    public Guid InstanceGuid { get; set; }
        public int MidiDeviceId { get; set; }
        public string InstanceName { get; set; }

     }
}
