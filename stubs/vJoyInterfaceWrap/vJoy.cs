// Stand-in for vJoyInterfaceWrap, the managed wrapper of the vJoy virtual joystick driver; the
// real wrapper and driver aren't here. The driver is reported as not installed: vJoyEnabled() is
// false, every device is missing, and no call takes effect.
namespace vJoyInterfaceWrap
{
    public enum VjdStat
    {
        VJD_STAT_OWN,
        VJD_STAT_FREE,
        VJD_STAT_MISS = 3
    }

    public enum HID_USAGES
    {
        HID_USAGE_X = 0x30,
        HID_USAGE_Y = 0x31,
        HID_USAGE_Z = 0x32,
        HID_USAGE_RX = 0x33,
        HID_USAGE_RY = 0x34,
        HID_USAGE_RZ = 0x35,
        HID_USAGE_SL0 = 0x36,
        HID_USAGE_SL1 = 0x37,
        HID_USAGE_WHL = 0x38,
        HID_USAGE_POV = 0x39
    }

    public class vJoy
    {
        /// <summary>Whether the vJoy driver is installed and enabled: not here.</summary>
        public bool vJoyEnabled() => false;

        public VjdStat GetVJDStatus(uint rID) => VjdStat.VJD_STAT_MISS;
        public int GetVJDButtonNumber(uint rID) => 0;
        public int GetVJDDiscPovNumber(uint rID) => 0;
        public int GetVJDContPovNumber(uint rID) => 0;
        public bool GetVJDAxisExist(uint rID, HID_USAGES Axis) => false;
        public bool GetVJDAxisMin(uint rID, HID_USAGES Axis, ref long Min) => false;
        public bool GetVJDAxisMax(uint rID, HID_USAGES Axis, ref long Max) => false;
        public bool AcquireVJD(uint rID) => false;
        public void RelinquishVJD(uint rID) { }
        public bool ResetVJD(uint rID) => false;
        public bool SetBtn(bool Value, uint rID, uint nBtn) => false;
        public bool SetDiscPov(int Value, uint rID, uint nPov) => false;
        public bool SetContPov(int Value, uint rID, uint nPov) => false;
        public bool SetAxis(int Value, uint rID, HID_USAGES Axis) => false;
    }
}
