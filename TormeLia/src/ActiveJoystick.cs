using System;
using System.Collections.Generic;
using System.Text;
using SharpDX.DirectInput;

namespace TormeLia
{
    /// <summary>
    /// One attached game controller as the program polls it: either a DirectInput joystick or an
    /// XInput gamepad (then gamePadGuid names it). It holds the button, combo and axis
    /// assignments bound to it, the last state read (joyState) and what was already reported
    /// (activeButtons, activePovs), so held controls give one DOWN and one UP. Axis positions are
    /// on a 0 to 65535 scale for both kinds of device.
    /// </summary>
    public class ActiveJoystick
    {
        public Joystick joystick;
        public SharpDX.XInput.Controller gamepad;
        public Guid gamePadGuid = Guid.Empty;

        public JoystickState joyState = new JoystickState();
        public List<JoystickOffset> activeOffsets = new List<JoystickOffset>();
        public List<int> activeButtons = new List<int>();
        public List<int> activePovs = new List<int>();
        public List<GlobalHotkey> buttonCfgs = new List<GlobalHotkey>();
        public List<GlobalHotkey> comboCfgs = new List<GlobalHotkey>();
        public List<GlobalAxis> axisCfgs = new List<GlobalAxis>();
        /// <summary>
        /// Cleared when the assignments are loaded again; the next UpdateState then forgets what
        /// was reported before, so controls still held report DOWN afresh.
        /// </summary>
        public bool initialized;

        /// <summary>
        /// Axis movement smaller than this, counted from the last reported position, is not a
        /// change; with one device locked the smaller value applies.
        /// </summary>
        public const int AXIS_CHANGE_THRESHOLD = 6000;
        public const int AXIS_CHANGE_THRESHOLD_ISOLATED = 2000;

        public static readonly string[] DirectInputAxes = { "X", "Y", "Z", "RotationX", "RotationY", "RotationZ", "Sliders0", "Sliders1" };
        public static readonly string[] GamepadAxes = { "LeftThumbX", "LeftThumbY", "RightThumbX", "RightThumbY", "LeftTrigger", "RightTrigger" };

        private bool[] lastButtons = new bool[128];
        private Dictionary<string, int> axisBaseline = new Dictionary<string, int>();
        private DateTime lastAxisCheck = DateTime.MinValue;

        public ActiveJoystick(Joystick joystick)
        {
            this.joystick = joystick;
        }

        public ActiveJoystick(Joystick joystick, GlobalHotkey ghk) : this(joystick)
        {
            AddButtonConfig(ghk);
        }

        public ActiveJoystick(Joystick joystick, GlobalAxis axis) : this(joystick)
        {
            AddAxisConfig(axis);
        }

        public ActiveJoystick(SharpDX.XInput.Controller gamepad)
        {
            this.gamepad = gamepad;
        }

        public ActiveJoystick(SharpDX.XInput.Controller gamepad, Guid gamePadGuid) : this(gamepad)
        {
            this.gamePadGuid = gamePadGuid;
        }

        public ActiveJoystick(SharpDX.XInput.Controller gamepad, Guid gamePadGuid, GlobalHotkey ghk) : this(gamepad, gamePadGuid)
        {
            AddButtonConfig(ghk);
        }

        public ActiveJoystick(SharpDX.XInput.Controller gamepad, Guid gamePadGuid, GlobalAxis axis) : this(gamepad, gamePadGuid)
        {
            AddAxisConfig(axis);
        }

        /// <summary>
        /// A joystick shows as "name [instance guid]", the form GlobalAxis/GlobalHotkey use for
        /// their assigned device; a gamepad by its XInput slot.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (joystick != null)
                    return joystick.Information.InstanceName + " [" + joystick.Information.InstanceGuid + "]";
                if (gamepad != null)
                    return "XInput Controller " + gamepad.UserIndex;
                return "";
            }
        }

        /// <summary>
        /// Offset of a button assignment; a POV assignment has button -1 and is listed the same way.
        /// </summary>
        private static JoystickOffset ButtonOffset(GlobalHotkey ghk)
        {
            return (JoystickOffset)(ghk.joystickButton + (int)JoystickOffset.Buttons0);
        }

        public void AddButtonConfig(GlobalHotkey ghk)
        {
            if (!buttonCfgs.Contains(ghk))
                buttonCfgs.Add(ghk);
            if (!activeOffsets.Contains(ButtonOffset(ghk)))
                activeOffsets.Add(ButtonOffset(ghk));
        }

        public void AddComboButtonConfig(GlobalHotkey ghk)
        {
            if (!comboCfgs.Contains(ghk))
                comboCfgs.Add(ghk);
            if (!activeOffsets.Contains(ButtonOffset(ghk)))
                activeOffsets.Add(ButtonOffset(ghk));
        }

        public void AddAxisConfig(GlobalAxis axis)
        {
            if (!axisCfgs.Contains(axis))
                axisCfgs.Add(axis);
        }

        public void RemoveButtonConfig(GlobalHotkey ghk)
        {
            buttonCfgs.Remove(ghk);
            // The offset stays listed while a combo or another button still uses it.
            JoystickOffset offset = ButtonOffset(ghk);
            if (!buttonCfgs.Exists(b => ButtonOffset(b) == offset) && !comboCfgs.Exists(b => ButtonOffset(b) == offset))
                activeOffsets.Remove(offset);
        }

        /// <summary>
        /// Orders the button assignments by button, then by POV control and direction.
        /// </summary>
        public void SortButtons()
        {
            buttonCfgs.Sort((a, b) =>
            {
                int c = a.joystickButton.CompareTo(b.joystickButton);
                if (c == 0) c = a.joystickPovControl.CompareTo(b.joystickPovControl);
                if (c == 0) c = a.joystickPovDirection.CompareTo(b.joystickPovDirection);
                return c;
            });
        }

        /// <summary>
        /// Reads the device into joyState; a gamepad's state is carried over into the same form
        /// (buttons by bit number, sticks and triggers as axes). False when the read fails.
        /// </summary>
        public bool UpdateState()
        {
            if (!initialized)
            {
                activeButtons.Clear();
                activePovs.Clear();
                initialized = true;
            }
            try
            {
                if (joystick != null)
                {
                    joystick.GetCurrentState(ref joyState);
                    return true;
                }
                if (gamepad != null)
                {
                    SharpDX.XInput.Gamepad pad = gamepad.GetState().Gamepad;
                    JoystickState s = new JoystickState();
                    for (int i = 0; i < 16; i++)
                        s.Buttons[i] = (((int)pad.Buttons) & (1 << i)) != 0;
                    s.X = GetAxisValue(pad, "LeftThumbX");
                    s.Y = GetAxisValue(pad, "LeftThumbY");
                    s.RotationX = GetAxisValue(pad, "RightThumbX");
                    s.RotationY = GetAxisValue(pad, "RightThumbY");
                    s.Z = GetAxisValue(pad, "LeftTrigger");
                    s.RotationZ = GetAxisValue(pad, "RightTrigger");
                    joyState = s;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Position of a DirectInput axis by its property name; an unknown name reads -1.
        /// </summary>
        public static int GetAxisValue(JoystickState state, string property)
        {
            switch (property)
            {
                case "X": return state.X;
                case "Y": return state.Y;
                case "Z": return state.Z;
                case "RotationX": return state.RotationX;
                case "RotationY": return state.RotationY;
                case "RotationZ": return state.RotationZ;
                case "Sliders0": return state.Sliders[0];
                case "Sliders1": return state.Sliders[1];
            }
            return -1;
        }

        /// <summary>
        /// Position of a gamepad stick or trigger on the 0 to 65535 scale: sticks are shifted up
        /// by 32768, triggers (0 to 255) scaled by 257. An unknown name reads -1.
        /// </summary>
        public static int GetAxisValue(SharpDX.XInput.Gamepad pad, string property)
        {
            switch (property)
            {
                case "LeftThumbX": return pad.LeftThumbX + 32768;
                case "LeftThumbY": return pad.LeftThumbY + 32768;
                case "RightThumbX": return pad.RightThumbX + 32768;
                case "RightThumbY": return pad.RightThumbY + 32768;
                case "LeftTrigger": return pad.LeftTrigger * 257;
                case "RightTrigger": return pad.RightTrigger * 257;
            }
            return -1;
        }

        /// <summary>
        /// Buttons whose state differs from the previous call; the first call compares with all
        /// buttons released.
        /// </summary>
        public List<int> GetChangedButtons(JoystickState state)
        {
            List<int> result = new List<int>();
            for (int i = 0; i < state.Buttons.Length && i < lastButtons.Length; i++)
            {
                if (state.Buttons[i] != lastButtons[i])
                {
                    result.Add(i);
                    lastButtons[i] = state.Buttons[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Gamepad buttons held now, by bit number of the button flags.
        /// </summary>
        public List<int> GetPressedButtons(SharpDX.XInput.Gamepad pad)
        {
            List<int> result = new List<int>();
            ushort buttons = (ushort)pad.Buttons;
            for (int i = 0; i < 16; i++)
            {
                if ((buttons & (1 << i)) != 0)
                    result.Add(i);
            }
            return result;
        }

        /// <summary>
        /// The first axis that moved more than the threshold away from where it was last reported,
        /// or null. The first call, and the first after a pause of more than a second (a new
        /// dialog polling), only records the positions.
        /// </summary>
        public AxisValue GetChangedAxis(JoystickState state, bool isolated)
        {
            StartAxisCheck();
            int threshold = isolated ? AXIS_CHANGE_THRESHOLD_ISOLATED : AXIS_CHANGE_THRESHOLD;
            foreach (string property in DirectInputAxes)
            {
                AxisValue moved = CheckAxis(property, GetAxisValue(state, property), threshold);
                if (moved != null)
                    return moved;
            }
            return null;
        }

        public AxisValue GetChangedAxis(SharpDX.XInput.Gamepad pad)
        {
            StartAxisCheck();
            foreach (string property in GamepadAxes)
            {
                AxisValue moved = CheckAxis(property, GetAxisValue(pad, property), AXIS_CHANGE_THRESHOLD);
                if (moved != null)
                    return moved;
            }
            return null;
        }

        private void StartAxisCheck()
        {
            if ((DateTime.Now - lastAxisCheck).TotalSeconds > 1)
                axisBaseline.Clear();
            lastAxisCheck = DateTime.Now;
        }

        private AxisValue CheckAxis(string property, int value, int threshold)
        {
            int baseline;
            if (!axisBaseline.TryGetValue(property, out baseline))
            {
                axisBaseline[property] = value;
                return null;
            }
            if (Math.Abs(value - baseline) > threshold)
            {
                axisBaseline[property] = value;
                return new AxisValue(property, value);
            }
            return null;
        }

        /// <summary>
        /// The device's current state as one log line: axes, pressed buttons and POVs.
        /// </summary>
        public string StateString
        {
            get
            {
                StringBuilder sb = new StringBuilder(DisplayText);
                if (joystick != null)
                {
                    JoystickState state = joystick.GetCurrentState();
                    foreach (string property in DirectInputAxes)
                        sb.Append(" " + property + ":" + GetAxisValue(state, property));
                    sb.Append(" Buttons:");
                    for (int i = 0; i < state.Buttons.Length; i++)
                        if (state.Buttons[i])
                            sb.Append(" " + i);
                    sb.Append(" POV:");
                    foreach (int pov in state.PointOfViewControllers)
                        sb.Append(" " + pov);
                }
                else if (gamepad != null)
                {
                    SharpDX.XInput.Gamepad pad = gamepad.GetState().Gamepad;
                    foreach (string property in GamepadAxes)
                        sb.Append(" " + property + ":" + GetAxisValue(pad, property));
                    sb.Append(" Buttons:");
                    foreach (int b in GetPressedButtons(pad))
                        sb.Append(" " + b);
                }
                return sb.ToString();
            }
        }
    }
}
