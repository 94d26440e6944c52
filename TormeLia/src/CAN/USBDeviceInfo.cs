namespace TormeLia.CAN
{
    /// <summary>
    /// What WMI tells about one USB device (Win32_PnPEntity DeviceID, Name and Caption).
    /// </summary>
    public class USBDeviceInfo
    {
        public string DeviceID;
        public string Name;
        public string Description;

        public USBDeviceInfo(string deviceID, string name, string description)
        {
            DeviceID = deviceID;
            Name = name;
            Description = description;
        }
    }
}
