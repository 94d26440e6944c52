using HidLibrary;

namespace TormeLia.CAN
{
    /// <summary>
    /// List entry for a CAN adapter seen as a HID device, the sibling of CandleDeviceDisplayWrapper.
    /// </summary>
    public class HidDeviceDisplayWrapper : iListItemWrapper
    {
        private int index;
        private string DevicePath;
        private HidDevice device;

        public HidDeviceDisplayWrapper(int idx, string path, HidDevice device)
        {
            index = idx;
            DevicePath = path;
            this.device = device;
        }

        public override string ToString()
        {
            // Index in square brackets, then the HID description and the device path.
            return "[" + index + "] " + device.Description + " " + DevicePath;
        }

        public int GetIndex()
        {
            return index;
        }

        public void SetIndex(int idx)
        {
            index = idx;
        }

        public string GetPath()
        {
            return DevicePath;
        }
    }
}
