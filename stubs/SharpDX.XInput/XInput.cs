// Stand-in for SharpDX.XInput (Windows' XInput for Xbox controllers); the real assembly isn't
// served here. Controllers are hardware: none is connected, so reading one fails as the real
// library does for an empty slot.
using System;

namespace SharpDX.XInput
{
    public enum UserIndex { One = 0, Two = 1, Three = 2, Four = 3 }

    [Flags]
    public enum GamepadButtonFlags : short { }

    public struct Gamepad
    {
        public GamepadButtonFlags Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short LeftThumbX;
        public short LeftThumbY;
        public short RightThumbX;
        public short RightThumbY;
    }

    public struct State
    {
        public Gamepad Gamepad;
    }

    public class Controller
    {
        // ERROR_DEVICE_NOT_CONNECTED as an HRESULT.
        private static readonly Result DeviceNotConnected = new Result(unchecked((int)0x8007048F));

        public Controller(UserIndex userIndex)
        {
            UserIndex = userIndex;
        }

        public UserIndex UserIndex { get; private set; }

        /// <summary>No controller is connected to any slot here.</summary>
        public bool IsConnected => false;

        public State GetState()
        {
            if (!IsConnected)
                throw new SharpDXException(DeviceNotConnected);
            return new State();
        }
    }
}
