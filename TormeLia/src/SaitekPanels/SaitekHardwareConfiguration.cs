using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TormeLia.SaitekPanels
{
    /// <summary>
    /// Settings of one Saitek panel, keyed by its device path and saved with the profile in
    /// Parameters.saitekConfigurations. The live panel holds the same object as its myConfig.
    /// </summary>
    public class SaitekHardwareConfiguration : IComparable<SaitekHardwareConfiguration>
    {
        public string DevicePath;
        public string DeviceType;
        public string DeviceVersion;
        public int channel;
        public bool SingleClickEncoderOne;
        public bool SingleClickEncoderTwo;
        public bool midiMode;
        public List<SaitekEvent> saitekEvents;
        public List<SaitekVariable> saitekVariables;

        /// <summary>
        /// Set while the panel is plugged in during this session; not saved, so a restored
        /// configuration shows as not connected until its panel is found.
        /// </summary>
        [JsonIgnore]
        public bool deviceIsConnected;

        /// <summary>
        /// Set from the loaded aircraft's override list, so it is not saved with the panel.
        /// </summary>
        [JsonIgnore]
        public bool localMidiMode;

        /// <summary>
        /// The panel sends MIDI-style events instead of simulator events when MIDI mode is set
        /// globally or for the loaded aircraft.
        /// </summary>
        [JsonIgnore]
        public bool ControllerMode
        {
            get { return midiMode || localMidiMode; }
        }

        public SaitekHardwareConfiguration()
        {
        }

        /// <summary>
        /// Sorted by device type, then by device path.
        /// </summary>
        public int CompareTo(SaitekHardwareConfiguration other)
        {
            if (other == null)
                return 1;
            int cmp = string.Compare(DeviceType, other.DeviceType, StringComparison.Ordinal);
            if (cmp == 0)
                cmp = string.Compare(DevicePath, other.DevicePath, StringComparison.Ordinal);
            return cmp;
        }
    }
}
