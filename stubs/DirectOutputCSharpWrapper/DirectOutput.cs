// Stand-in for DirectOutputCSharpWrapper.DirectOutput, the managed wrapper of Saitek's DirectOutput
// driver that drives the FIP screens; the real wrapper and driver aren't here. The driver finds no
// device: Enumerate reports none, and calls on a device handle fail with E_HANDLE.
using System;
using System.Collections.Generic;

namespace DirectOutputCSharpWrapper
{
    public class DirectOutput
    {
        public delegate void EnumerateCallback(IntPtr device, IntPtr context);
        public delegate void PageCallback(IntPtr device, int page, bool activated, IntPtr context);
        public delegate void SoftButtonCallback(IntPtr device, uint buttons, IntPtr context);

        private const int S_OK = 0;
        private const int E_HANDLE = unchecked((int)0x80070006);

        /// <summary>Devices the driver reports: none here.</summary>
        private readonly List<IntPtr> devices = new List<IntPtr>();

        public DirectOutput(string libraryPath)
        {
        }

        public int Initialize(string pluginName)
        {
            return S_OK;
        }

        public int Deinitialize()
        {
            return S_OK;
        }

        public int Enumerate(EnumerateCallback callback)
        {
            foreach (IntPtr device in devices.ToArray())
                callback(device, IntPtr.Zero);
            return S_OK;
        }

        public Guid GetDeviceType(IntPtr device)
        {
            return Guid.Empty;
        }

        public string GetDeviceSerial(IntPtr device)
        {
            return string.Empty;
        }

        public int RegisterPageCallback(IntPtr device, PageCallback callback) => Known(device);
        public int RegisterSoftButtonCallback(IntPtr device, SoftButtonCallback callback) => Known(device);
        public int AddPage(IntPtr device, int page, int flags) => Known(device);
        public int SetLed(IntPtr device, int page, int index, int value) => Known(device);
        public int SetImage(IntPtr device, int page, int index, byte[] buffer) => Known(device);

        private int Known(IntPtr device)
        {
            return devices.Contains(device) ? S_OK : E_HANDLE;
        }
    }
}
