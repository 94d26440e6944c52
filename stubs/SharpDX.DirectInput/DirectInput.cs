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

    public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

    [Flags]
    public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1, ForceFeedback = 0x100, IncludeAliases = 0x10000, IncludePhantoms = 0x20000, IncludeHidden = 0x40000 }

    public class DirectInput : IDisposable
    {
        /// <summary>Devices attached to this machine: none here.</summary>
        private readonly List<DeviceInstance> attached = new List<DeviceInstance>();

        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags flags)
        {
            return attached.FindAll(d => d.Type == deviceType);
        }

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>(attached);
        }

        public IList<DeviceInstance> GetDevices()
        {
            return GetDevices(DeviceClass.All, DeviceEnumerationFlags.AllDevices);
        }

        public bool IsDeviceAttached(Guid deviceGuid)
        {
            return attached.Exists(d => d.InstanceGuid == deviceGuid);
        }

        internal DeviceInstance Find(Guid instanceGuid)
        {
            return attached.Find(d => d.InstanceGuid == instanceGuid);
        }

        public void Dispose() { }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public Guid ProductGuid { get; set; }
        public string InstanceName { get; set; }
        public string ProductName { get; set; }
        public DeviceType Type { get; set; }
        public int Subtype { get; set; }
        public Guid ForceFeedbackDriverGuid { get; set; }
        public short UsagePage { get; set; }
        public short Usage { get; set; }
    }

    public class Capabilities
    {
        public int AxeCount { get; set; }
        public int ButtonCount { get; set; }
        public int PovCount { get; set; }
        public DeviceType Type { get; set; }
        public int Subtype { get; set; }
    }

    public class DeviceProperties
    {
        public int BufferSize { get; set; }
        public int AxisMode { get; set; }
        public int DeadZone { get; set; }
        public int Saturation { get; set; }
        public string InstanceName { get; set; }
        public string ProductName { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string InterfacePath { get; set; }
    }

    /// <summary>A DirectInput device opened by its instance Guid.</summary>
    public class Device : IDisposable
    {
        // DIERR_DEVICENOTREG: the Guid names no attached device.
        private static readonly Result DeviceNotRegistered = new Result(unchecked((int)0x80040154));

        protected Device(DirectInput directInput, Guid deviceGuid)
        {
            DeviceInstance instance = directInput.Find(deviceGuid);
            if (instance == null)
                throw new SharpDXException(DeviceNotRegistered);
            Information = instance;
            Capabilities = new Capabilities { Type = instance.Type };
            Properties = new DeviceProperties { InstanceName = instance.InstanceName, ProductName = instance.ProductName };
        }

        public DeviceInstance Information { get; private set; }
        public Capabilities Capabilities { get; private set; }
        public DeviceProperties Properties { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Acquire()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public void Unacquire() { }

        public void Poll() { }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
