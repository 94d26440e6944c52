/*
 * Finds and connects CAN adapters when constructed: HID devices with vendor ID 0x4D8 and Candle
 * devices. Each device is matched by path to a stored CANDevice entry so it keeps that entry's
 * index. Devices with no stored entry get fresh indices and are added to the profile. A 50 ms
 * timer then drains the shared static send queue. Each message goes to the interface whose Index
 * equals the message's deviceId. When _stop is set, the next tick calls Stop, which disconnects
 * every interface and stops the timer.
 */
using Candle;
using HidLibrary;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;

namespace TormeLia.CAN
{

    public class CANDeviceHandler
    {
        /// <summary>
        /// This is set once Start gets past discovery; while it is set, Start returns false at
        /// once.
        /// </summary>
        private bool IsStarted = false;
        /// <summary>
        /// This is set from another thread and read on each timer tick, so it is volatile and every
        /// tick sees the current value.
        /// </summary>
        public volatile bool _stop = false;

        /// <summary>
        /// Any code can enqueue here; only the timer tick dequeues. A message whose deviceId
        /// matches no connected interface is dequeued and dropped.
        /// </summary>
        public static readonly ConcurrentQueue<CANMessage> _SendMsgQueue = new ConcurrentQueue<CANMessage>();

        private Definitions profile = Definitions.Instance;

        private System.Timers.Timer shutdownTimer = new System.Timers.Timer();
        private List<ICanInterface> canDevices = new List<ICanInterface>();

        public CANDeviceHandler()
        {
            // The constructor does not start the timer itself; Start starts it after discovery.
            shutdownTimer = new System.Timers.Timer();
            shutdownTimer.Interval = 50;
            shutdownTimer.Elapsed += ShutdownTimer_Elapsed;
            Start();
        }

        private void ShutdownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if(_stop)
            {
                Stop();
            }

            // Each message goes to the first interface with a matching index only. Draining stops
            // only when the queue is empty, even after Stop has run in this tick.
            while (_SendMsgQueue.TryDequeue(out CANMessage canMessage))
            {
                foreach(ICanInterface canInterface in canDevices)
                {
                    if(canMessage.deviceId == canInterface.Index())
                    {
                        canInterface.AddToSendQueue(canMessage);
                        break;
                    }

                }
            }
        }

        public bool Start()
        {
            if (IsStarted)
            {
                return false;
            }

            try
            {
                // This ends up one past the highest stored index among attached devices, so fresh
                // indices come after it; for example, attached stored indices 1 and 3 give 4, then
                // 5.
                int tempidx = 0;

                canDevices = new List<ICanInterface>();
                try
                {
                    // These lists run in parallel: entry i of newDevices is built by entry i of
                    // newInterfaces.
                    List<CANDevice> newDevices = new List<CANDevice>();
                    List<Func<int, ICanInterface>> newInterfaces = new List<Func<int, ICanInterface>>();
                    foreach (HidDevice hidDevice in HidLibrary.HidDevices.Enumerate(Convert.ToInt32(0x4D8)))
                    {
                        bool found = false;
                        foreach (CANDevice can in profile.CanDevices)
                        {
                            if (can.devicePath.Equals(hidDevice.DevicePath))
                            {
                                CANhidInterface hidr18 = new CANhidInterface(can.index, hidDevice);
                                if (can.index >= tempidx)
                                    tempidx = can.index + 1;

                                hidr18.Connect();
                                canDevices.Add(hidr18);
                                found = true;
                                profile.StartupLog("CAN HID interface " + can.devicePath + " added");
                                break;
                            }
                        }

                        if (!found)
                        {
                            CANDevice canDevice = new CANDevice();
                            canDevice.devicePath = hidDevice.DevicePath;
                            newDevices.Add(canDevice);
                            // New devices are created and connected below, once their stored index
                            // is given.
                            newInterfaces.Add(idx =>
                            {
                                CANhidInterface hidr18 = new CANhidInterface(idx, hidDevice);
                                hidr18.Connect();
                                return hidr18;
                            });
                            profile.StartupLog("CAN HID interface " + canDevice.devicePath + " added");
                        }
                    }

                    // Candle devices go through the same match-by-path step as HID devices.
                    // Unmatched ones are queued behind any new HID devices.
                    foreach (Device device in Device.ListDevices())
                    {
                        bool found = false;
                        foreach (CANDevice can in profile.CanDevices)
                        {
                            if (can.devicePath.Equals(device.Path))
                            {
                                CandleInterface candle = new CandleInterface(can.index, device);
                                if (can.index >= tempidx)
                                    tempidx = can.index + 1;
                                candle.Connect();
                                canDevices.Add(candle);
                                found = true;
                                profile.StartupLog("Candle interface " + device.Path + " added");
                                break;
                            }
                        }
                        if (!found)
                        {
                            CANDevice canDevice = new CANDevice();
                            canDevice.devicePath = device.Path;
                            newDevices.Add(canDevice);
                            newInterfaces.Add(idx =>
                            {
                                CandleInterface candle = new CandleInterface(idx, device);
                                candle.Connect();
                                return candle;
                            });
                            found = true;
                            profile.StartupLog("Candle interface " + device.Path + " added");
                        }
                    }

                    // If no stored device was attached, new indices start at 1 rather than 0.
                    if (tempidx == 0)
                        tempidx = 1;

                    // New devices get consecutive indices in discovery order, HID before Candle,
                    // and are added to profile.CanDevices before their interface is built and
                    // connected.
                    for (int i = 0; i < newDevices.Count; i++)
                    {
                        CANDevice canDevice = newDevices[i];
                        canDevice.index = tempidx++;
                        profile.CanDevices.Add(canDevice);
                        canDevices.Add(newInterfaces[i](canDevice.index));
                    }
                }
                catch (Exception x)
                {
                    profile.StartupLog("Can't start candlelight interface: " + x.Message);
                }

                shutdownTimer.Start();

                IsStarted = true;
                // Initialize runs only after every interface has been connected.
                foreach(ICanInterface canInterface in canDevices)
                {
                    canInterface.Initialize();
                }
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// This runs on the timer thread when _stop is set, and it may also be called directly.
        /// </summary>
        public void Stop()
        {
            foreach(ICanInterface iface in canDevices)
            {
                iface.Disconnect(); 
            }

            shutdownTimer.Stop();
        }
    }
}
