// Stand-in for SharpDX.DirectInput (Windows' DirectInput): a joystick and its state record.
// No device is attached here, so a Joystick can't be opened (see Device).
using System;

namespace SharpDX.DirectInput
{
    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid deviceGuid) : base(directInput, deviceGuid) { }

        /// <summary>Reads the current state into the given record (all axes centred, nothing pressed).</summary>
        public void GetCurrentState(ref JoystickState state)
        {
            Acquire();
            // SharpDX fills the record from the device; this stub leaves a passed-in record as it
            // was and only replaces a null one with a default record.
            if (state == null)
                state = new JoystickState();
        }

        public JoystickState GetCurrentState()
        {
            JoystickState state = new JoystickState();
            GetCurrentState(ref state);
            return state;
        }
    }

    /// <summary>
    /// SharpDX's record also has velocity, acceleration and force fields; this stub has only these.
    /// </summary>
    public class JoystickState
    {
        public int X;
        public int Y;
        public int Z;
        public int RotationX;
        public int RotationY;
        public int RotationZ;
        public int[] Sliders = new int[2];
        public int[] PointOfViewControllers = new int[] { -1, -1, -1, -1 };
        public bool[] Buttons = new bool[128];
    }

    /// <summary>Byte offsets of the fields of a DirectInput joystick state record.</summary>
    public enum JoystickOffset
    {
        X = 0, Y = 4, Z = 8, RotationX = 12, RotationY = 16, RotationZ = 20, Sliders0 = 24, Sliders1 = 28,
        PointOfViewControllers0 = 32, PointOfViewControllers1 = 36, PointOfViewControllers2 = 40, PointOfViewControllers3 = 44,
        Buttons0 = 48, Buttons1, Buttons2, Buttons3, Buttons4, Buttons5, Buttons6, Buttons7,
        Buttons8, Buttons9, Buttons10, Buttons11, Buttons12, Buttons13, Buttons14, Buttons15,
        Buttons16, Buttons17, Buttons18, Buttons19, Buttons20, Buttons21, Buttons22, Buttons23,
        Buttons24, Buttons25, Buttons26, Buttons27, Buttons28, Buttons29, Buttons30, Buttons31,
        Buttons32, Buttons33, Buttons34, Buttons35, Buttons36, Buttons37, Buttons38, Buttons39,
        Buttons40, Buttons41, Buttons42, Buttons43, Buttons44, Buttons45, Buttons46, Buttons47,
        Buttons48, Buttons49, Buttons50, Buttons51, Buttons52, Buttons53, Buttons54, Buttons55,
        Buttons56, Buttons57, Buttons58, Buttons59, Buttons60, Buttons61, Buttons62, Buttons63,
        Buttons64, Buttons65, Buttons66, Buttons67, Buttons68, Buttons69, Buttons70, Buttons71,
        Buttons72, Buttons73, Buttons74, Buttons75, Buttons76, Buttons77, Buttons78, Buttons79,
        Buttons80, Buttons81, Buttons82, Buttons83, Buttons84, Buttons85, Buttons86, Buttons87,
        Buttons88, Buttons89, Buttons90, Buttons91, Buttons92, Buttons93, Buttons94, Buttons95,
        Buttons96, Buttons97, Buttons98, Buttons99, Buttons100, Buttons101, Buttons102, Buttons103,
        Buttons104, Buttons105, Buttons106, Buttons107, Buttons108, Buttons109, Buttons110, Buttons111,
        Buttons112, Buttons113, Buttons114, Buttons115, Buttons116, Buttons117, Buttons118, Buttons119,
        Buttons120, Buttons121, Buttons122, Buttons123, Buttons124, Buttons125, Buttons126, Buttons127
    }
}
