// Stand-in for Candle (the managed library for candleLight/gs_usb USB-CAN adapters); the real
// assembly isn't served here. Adapters are hardware: ListDevices finds none, and a channel of an
// adapter that is not there sends and receives nothing.
using System;
using System.Collections.Generic;

namespace Candle
{
    public static class NativeFunctions
    {
        public enum candle_mode_t : uint
        {
            CANDLE_MODE_NORMAL = 0x00
        }
    }

    public class Frame
    {
        public uint Identifier { get; set; }
        public bool Extended { get; set; }
        public byte[] Data { get; set; } = new byte[0];
    }

    public class Channel
    {
        private readonly Device device;

        internal Channel(Device device)
        {
            this.device = device;
        }

        private bool started;

        public void Start(uint bitrate, NativeFunctions.candle_mode_t mode = NativeFunctions.candle_mode_t.CANDLE_MODE_NORMAL)
        {
            if (!device.IsOpen)
                throw new InvalidOperationException("The CAN adapter is not open.");
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        public void Send(Frame frame, bool blocking = false)
        {
            if (!started)
                throw new InvalidOperationException("The CAN channel is not started.");
        }

        /// <summary>Frames received since the last call: none arrive without an adapter.</summary>
        public List<Frame> Receive()
        {
            return new List<Frame>();
        }
    }

    public class Device
    {
        /// <summary>Adapters plugged into this machine: none here.</summary>
        private static readonly List<Device> present = new List<Device>();

        internal Device(string path)
        {
            Path = path;
        }

        public static List<Device> ListDevices()
        {
            return new List<Device>(present);
        }

        public string Path { get; }
        internal bool IsOpen { get; private set; }
        public Dictionary<int, Channel> Channels { get; } = new Dictionary<int, Channel>();

        public void Open()
        {
            // An adapter that was unplugged can't be opened.
            if (!present.Contains(this))
                throw new InvalidOperationException("The CAN adapter " + Path + " is not connected.");
            IsOpen = true;
        }

        public void Close()
        {
            foreach (Channel channel in Channels.Values)
                channel.Stop();
            IsOpen = false;
        }
    }
}
