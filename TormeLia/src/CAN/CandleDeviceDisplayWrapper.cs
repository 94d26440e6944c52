/*
 * Holds a Candle adapter's index, path and WMI information for the device list box, which shows
 * ToString as "[index] description path". SetIndex changes only this wrapper's own copy of the
 * index.
 */
namespace TormeLia.CAN
{
    public class CandleDeviceDisplayWrapper : iListItemWrapper
    {
        private int index;
        private string DevicePath;
        private USBDeviceInfo device;

        public CandleDeviceDisplayWrapper(int idx, string path, USBDeviceInfo device)
        {
            index = idx;
            DevicePath = path;
            this.device = device;
        }

        public override string ToString()
        {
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
