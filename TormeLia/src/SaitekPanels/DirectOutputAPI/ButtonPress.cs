using System;

namespace TormeLia.SaitekPanels.DirectOutputAPI
{
    public class ButtonPress
    {
        public UInt32 buttonCode;
        public string evtStr;
        public bool wasActive;
        
        /// <summary>
        /// Maps single-bit button codes 32 to 1024 (bits 5 to 10) to LEDs 1 to 6. For example 256
        /// gives 4. Any other code, including combined bits, gives -1.
        /// </summary>
        public int LedNum { //used by the DirectOutput API...
            get {
                switch (this.buttonCode) {
                    case 32:
                        return 1;
                    case 64:
                        return 2;
                    case 128:
                        return 3;
                    case 256:
                        return 4;
                    case 512:
                        return 5;
                    case 1024:
                        return 6;
                    default:
                        return -1;
                }
            } 
        }
    }

    /// <summary>
    /// Pairs the GUID assigned to a device with its device handle.
    /// </summary>
    public class DeviceRegistration
    {
        //This is keeping track of assigned GUID and Device ptr for each Saitek HID device
        public Guid assignedGuid;
        public IntPtr assignedPtr;
    }
}
