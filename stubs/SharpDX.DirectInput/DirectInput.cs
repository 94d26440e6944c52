// Stand-in for SharpDX.DirectInput (Windows' DirectInput); the real assembly isn't served here.
// Devices are hardware: this stand-in lists no attached device, and opening a device by its
// instance Guid fails as for a device that is not attached.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Device = 17, Mouse = 18, Keyboard = 19, Joystick = 20, Gamepad = 21, Driving = 22,
        Flight = 23, FirstPerson = 24, ControlDevice = 25, ScreenPointer = 26, Remote = 27, Supplemental = 28
    }

    [Flags]
    public enum DeviceEnumerationFlags { AttachedOnly = 1 }

    public class DirectInput : IDisposable
    {
        /// <summary>Devices attached to this machine: none here.</summary>
        private readonly List<DeviceInstance> attached = new List<DeviceInstance>();

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            return attached.FindAll(d => d.Type == deviceType);
        }

        internal DeviceInstance Find(Guid instanceGuid)
        {
            return attached.Find(d => d.InstanceGuid == instanceGuid);
        }

        public void Dispose() { }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        public Guid ProductGuid { get; internal set; }
        public string InstanceName { get; internal set; }
        public string ProductName { get; internal set; }
        public DeviceType Type { get; internal set; }
    }

    public class Capabilities
    {
        public int AxeCount { get; internal set; }
        public int ButtonCount { get; internal set; }
        public int PovCount { get; internal set; }
    }

    public class DeviceProperties
    {
        /// <summary>Number of input events the device keeps between reads.</summary>
        public int BufferSize { get; set; }
    }

    /// <summary>A DirectInput device opened by its instance Guid.</summary>
    public class Device : IDisposable
    {
        // DIERR_DEVICENOTREG: the Guid names no attached device.
        private static readonly Result DeviceNotRegistered = new Result(unchecked((int)0x80040154));

        private bool disposed;

        protected Device(DirectInput directInput, Guid deviceGuid)
        {
            Information = directInput.Find(deviceGuid);
            if (Information == null)
                throw new SharpDXException(DeviceNotRegistered);
        }

        public DeviceInstance Information { get; }
        public Capabilities Capabilities { get; } = new Capabilities();
        public DeviceProperties Properties { get; } = new DeviceProperties();

        public void Acquire()
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
