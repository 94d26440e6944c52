using System.Collections.Generic;

namespace TormeLia
{
    /// <summary>
    /// Collection of disabled joystick devicess.
    /// </summary>
    public class DeviceBlacklist
    {
        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        public List<DisabledJoystick> devices { get; set; }
    }
}
