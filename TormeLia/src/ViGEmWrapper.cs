/*
 * Wraps the Nefarius ViGEm client. StartUp creates the client and one Xbox 360 target and connects
 * it. The Set methods then forward button, stick and trigger values by translating names into the
 * library's enums. StartUp must have succeeded before any Set call, since those use the controller
 * field directly. ShutDown disconnects and drops both objects, and it is also used to tear down a
 * failed StartUp.
 */
using System;
using Nefarius.ViGEm.Client;
using Nefarius.ViGEm.Client.Targets;
using Nefarius.ViGEm.Client.Targets.Xbox360;
using TormeLia.ViGEmSdk;

namespace TormeLia
{
    /// <summary>
    /// The program's side of the ViGEm virtual Xbox 360 controller: plugs one controller in at
    /// start and sets its buttons, sticks and triggers by name (the names of viGEmButton and
    /// viGEmAxis).
    /// </summary>
    public class ViGEmWrapper
    {
        /// <summary>
        /// Owns the bus connection. The controller is created from it, so ShutDown releases the
        /// controller before disposing the client.
        /// </summary>
        private ViGEmClient client;
        private IXbox360Controller controller;

        /// <summary>
        /// False when the ViGEm bus driver is missing or the controller cannot be connected.
        /// </summary>
        public bool StartUp()
        {
            try
            {
                client = new ViGEmClient();
                controller = client.CreateXbox360Controller();
                controller.Connect();
                return true;
            }
            catch
            {
                // Any partial setup, such as a client without a connected controller, is torn down
                // so both fields are null again and a later StartUp starts fresh.
                ShutDown();
                return false;
            }
        }

        public void ShutDown()
        {
            try
            {
                // A failed disconnect is ignored so the client below is still disposed.
                if (controller != null)
                    controller.Disconnect();
            }
            catch
            {
            }
            controller = null;
            if (client != null)
                client.Dispose();
            client = null;
        }

        public void SetButton(viGEmButton button, bool pressed)
        {
            // A buttonId outside ButtonNames yields an empty name, which ButtonByName rejects with
            // an ArgumentException.
            SetButton(button.buttonName, pressed);
        }

        public void SetButton(string name, bool pressed)
        {
            // An unknown name throws here rather than silently pressing nothing.
            controller.SetButtonState(ButtonByName(name), pressed);
        }

        /// <summary>
        /// Stick axes take -32768 to 32767.
        /// </summary>
        public void SetAxisValue(string name, short value)
        {
            controller.SetAxisValue(AxisByName(name), value);
        }

        /// <summary>
        /// Triggers take 0 to 255.
        /// </summary>
        public void SetSliderValue(string name, byte value)
        {
            controller.SetSliderValue(SliderByName(name), value);
        }

        /// <summary>
        /// The cases are exactly the fifteen names of viGEmButton.ButtonNames, so every valid
        /// stored button id maps one to one onto a library button.
        /// </summary>
        private static Xbox360Button ButtonByName(string name)
        {
            switch (name)
            {
                case "Y": return Xbox360Button.Y;
                case "X": return Xbox360Button.X;
                case "B": return Xbox360Button.B;
                case "A": return Xbox360Button.A;
                case "Up": return Xbox360Button.Up;
                case "Down": return Xbox360Button.Down;
                case "Right": return Xbox360Button.Right;
                case "Left": return Xbox360Button.Left;
                case "RightShoulder": return Xbox360Button.RightShoulder;
                case "LeftShoulder": return Xbox360Button.LeftShoulder;
                case "RightThumb": return Xbox360Button.RightThumb;
                case "LeftThumb": return Xbox360Button.LeftThumb;
                case "Back": return Xbox360Button.Back;
                case "Start": return Xbox360Button.Start;
                case "Guide": return Xbox360Button.Guide;
            }
            throw new ArgumentException("Unknown ViGEm button " + name);
        }

        /// <summary>
        /// Matches viGEmAxis.AxisNames, just as SliderByName below matches SliderNames; any other
        /// name throws an ArgumentException.
        /// </summary>
        private static Xbox360Axis AxisByName(string name)
        {
            switch (name)
            {
                case "LeftThumbX": return Xbox360Axis.LeftThumbX;
                case "LeftThumbY": return Xbox360Axis.LeftThumbY;
                case "RightThumbX": return Xbox360Axis.RightThumbX;
                case "RightThumbY": return Xbox360Axis.RightThumbY;
            }
            throw new ArgumentException("Unknown ViGEm axis " + name);
        }

        private static Xbox360Slider SliderByName(string name)
        {
            switch (name)
            {
                case "LeftTrigger": return Xbox360Slider.LeftTrigger;
                case "RightTrigger": return Xbox360Slider.RightTrigger;
            }
            throw new ArgumentException("Unknown ViGEm slider " + name);
        }
    }
}
