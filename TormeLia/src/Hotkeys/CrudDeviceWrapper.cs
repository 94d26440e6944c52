/*
 * Pairs a device name with its GUID string; ToString returns the name, so anything displaying the
 * object as text shows the name.
 */
namespace TormeLia.Hotkeys
{
    public class CrudDeviceWrapper
    {
        public string deviceName;
        public string deviceGuid;

        public CrudDeviceWrapper(string deviceName, string deviceGuid)
        {
            this.deviceName = deviceName;
            this.deviceGuid = deviceGuid;
        }

        public override string ToString()
        {
            return deviceName;
        }
    }
}
