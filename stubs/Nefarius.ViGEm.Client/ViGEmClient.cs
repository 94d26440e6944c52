// Stand-in for Nefarius.ViGEm.Client, the client library of the ViGEm virtual gamepad bus driver;
// the real library and driver aren't here. The bus driver is reported as not installed: opening a
// ViGEmClient fails with VigemBusNotFoundException, so no virtual controller is ever plugged in.
using System;
using Nefarius.ViGEm.Client.Exceptions;
using Nefarius.ViGEm.Client.Targets;

namespace Nefarius.ViGEm.Client
{
    public class ViGEmClient : IDisposable
    {
        public ViGEmClient()
        {
            throw new VigemBusNotFoundException();
        }

        public IXbox360Controller CreateXbox360Controller()
        {
            throw new VigemBusNotFoundException();
        }

        public void Dispose() { }
    }
}

namespace Nefarius.ViGEm.Client.Exceptions
{
    public class VigemBusNotFoundException : Exception
    {
        public VigemBusNotFoundException() : base("The ViGEm bus driver is not installed.") { }
    }
}

namespace Nefarius.ViGEm.Client.Targets
{
    using Nefarius.ViGEm.Client.Targets.Xbox360;

    public interface IXbox360Controller
    {
        void Connect();
        void Disconnect();
        void SetButtonState(Xbox360Button button, bool pressed);
        void SetAxisValue(Xbox360Axis axis, short value);
        void SetSliderValue(Xbox360Slider slider, byte value);
    }
}

namespace Nefarius.ViGEm.Client.Targets.Xbox360
{
    public enum Xbox360Button
    {
        Up, Down, Left, Right, Start, Back, LeftThumb, RightThumb,
        LeftShoulder, RightShoulder, Guide, A, B, X, Y
    }

    public enum Xbox360Axis { LeftThumbX, LeftThumbY, RightThumbX, RightThumbY }

    public enum Xbox360Slider { LeftTrigger, RightTrigger }
}
