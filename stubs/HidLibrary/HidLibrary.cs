// Stand-in for HidLibrary (USB HID device access, used for the Saitek panels and CAN over HID);
// the real assembly isn't served here. Devices are hardware: enumeration finds no device, so no
// HidDevice is ever handed out. A HidDevice behaves as one that has been unplugged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidLibrary
{
    public delegate void InsertedEventHandler();
    public delegate void RemovedEventHandler();
    public delegate void ReadReportCallback(HidReport report);

    public static class HidDevices
    {
        /// <summary>HID devices present on this machine: none here.</summary>
        private static readonly List<HidDevice> present = new List<HidDevice>();

        public static IEnumerable<HidDevice> Enumerate()
        {
            return present.ToList();
        }

        public static IEnumerable<HidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            return present.Where(d => d.Attributes.VendorId == vendorId
                && (productIds.Length == 0 || productIds.Contains(d.Attributes.ProductId))).ToList();
        }
    }

    public class HidDeviceAttributes
    {
        public int VendorId { get; internal set; }
        public int ProductId { get; internal set; }
        public int Version { get; internal set; }
    }

    public class HidDeviceCapabilities
    {
        public short FeatureReportByteLength { get; internal set; }
    }

    public class HidReport
    {
        public HidReport(int reportSize)
        {
            Data = new byte[Math.Max(reportSize - 1, 0)];
        }

        public byte ReportId { get; set; }
        public byte[] Data { get; set; }
    }

    public class HidDevice : IDisposable
    {
        internal HidDevice(string devicePath, string description)
        {
            DevicePath = devicePath;
            Description = description;
        }

        public string DevicePath { get; }
        public string Description { get; }
        public HidDeviceAttributes Attributes { get; } = new HidDeviceAttributes();
        public HidDeviceCapabilities Capabilities { get; } = new HidDeviceCapabilities();
        public bool IsOpen { get; private set; }
        public bool MonitorDeviceEvents { get; set; }

#pragma warning disable CS0067 // raised when the device is plugged in or out, which never happens here
        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;
#pragma warning restore CS0067

        /// <summary>An unplugged device can't be opened: it stays closed.</summary>
        public void OpenDevice() { }

        public void CloseDevice()
        {
            IsOpen = false;
        }

        public bool ReadFeatureData(out byte[] data, byte reportId = 0)
        {
            data = new byte[0];
            return false;
        }

        public bool WriteFeatureData(byte[] data) => false;

        public bool ReadProduct(out byte[] data)
        {
            data = new byte[0];
            return false;
        }

        public bool ReadManufacturer(out byte[] data)
        {
            data = new byte[0];
            return false;
        }

        public bool ReadSerialNumber(out byte[] data)
        {
            data = new byte[0];
            return false;
        }

        /// <summary>Reads the next input report; from an unplugged device none ever arrives.</summary>
        public void ReadReport(ReadReportCallback callback) { }

        /// <summary>Reads an input report at once; an unplugged device gives an empty one.</summary>
        public HidReport ReadReportSync(byte reportId)
        {
            return new HidReport(0) { ReportId = reportId };
        }

        public bool WriteReport(HidReport report) => false;

        public void Dispose()
        {
            CloseDevice();
        }
    }
}
