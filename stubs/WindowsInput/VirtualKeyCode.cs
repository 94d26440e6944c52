// Replacement for WindowsInput.Native.VirtualKeyCode of the InputSimulator library (not served
// here): the Windows virtual-key codes the program compares key presses with.
namespace WindowsInput.Native
{
    public enum VirtualKeyCode : ushort
    {
        SHIFT = 0x10,
        CONTROL = 0x11,
        LSHIFT = 0xA0,
        RSHIFT = 0xA1,
        LCONTROL = 0xA2,
        RCONTROL = 0xA3,
        LMENU = 0xA4,
        RMENU = 0xA5
    }
}
