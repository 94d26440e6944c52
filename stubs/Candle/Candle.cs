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
            CANDLE_MODE_NORMAL = 0x00,
            CANDLE_MODE_LISTEN_ONLY = 0x01,
            CANDLE_MODE_LOOP_BACK = 0x02,
            CANDLE_MODE_TRIPLE_SAMPLE = 0x04,
            CANDLE_MODE_ONE_SHOT = 0x08,
            CANDLE_MODE_HW_TIMESTAMP = 0x10
        }
    }

    public class Frame
    {
        public uint Identifier { get; set; }
        public bool Extended { get; set; }
        public bool RTR { get; set; }
        public bool Error { get; set; }
        public byte[] Data { get; set; } = new byte[0];
        public uint Timestamp { get; set; }
    }

    public class Channel
    {
        private readonly Device device;

        internal Channel(Device device, int number)
        {
            this.device = device;
            Number = number;
        }

        public int Number { get; }
        public bool IsStarted { get; private set; }

        public void Start(uint bitrate, NativeFunctions.candle_mode_t mode = NativeFunctions.candle_mode_t.CANDLE_MODE_NORMAL)
        {
            if (!device.IsOpen)
                throw new InvalidOperationException("The CAN adapter is not open.");
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void Send(Frame frame, bool blocking = false)
        {
            if (!IsStarted)
                throw new InvalidOperationException("The CAN channel is not started.");
        }

        /// <summary>Frames received since the last call: none arrive without an adapter.</summary>
        public List<Frame> Receive()
        {
            return new List<Frame>();
        }
    }

    public class Device : IDisposable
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
        public bool IsOpen { get; private set; }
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

        public void Dispose()
        {
            Close();
        }
    }
}
