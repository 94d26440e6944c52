/*
 * Drives one HID CAN adapter. Connect opens the device, subscribes to insert and remove events,
 * and starts a timer that writes queued outgoing messages as output reports. Initialize starts a
 * read chain. Each OnReport decodes the report into a MIDI event or an LVar update, optionally
 * copies it to the CAN monitor, and then requests the next report. Reports are dropped until both
 * initialized and _attached are set, and _attached is set only by the Inserted handler. The
 * expected order is constructor with a device, then Connect, then Initialize, with Disconnect
 * ending both the timer and the read chain.
 */
using HidLibrary;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Timers;

namespace TormeLia.CAN
{
    public class CANhidInterface : ICanInterface
    {
        int index;
        HidDevice device;
        bool initialized = false;
        /// <summary>
        /// This is the device's feature report length, raised to at least 2.
        /// </summary>
        short bufferSize;

        private Definitions profile = Definitions.Instance;

        private bool _attached;
        private Timer updateTimer = new Timer();
        /// <summary>
        /// CANDeviceHandler fills this through AddToSendQueue; only UpdateTimer_Elapsed empties it.
        /// </summary>
        private readonly ConcurrentQueue<CANMessage> sendQueue = new ConcurrentQueue<CANMessage>();

        public CANhidInterface(int idx, HidDevice device)
        {
            index = idx;
            // With a null device, only the index is kept; Connect and Initialize would then fail
            // when they use device.
            if (device != null)
            {
                updateTimer = new Timer();

                // The send queue is flushed every 27 ms in high-sensitivity mode and every 55 ms
                // otherwise.
                if (profile.AxisHighSensitivityMode)
                    updateTimer.Interval = 27;
                else
                    updateTimer.Interval = 55;

                updateTimer.Elapsed += UpdateTimer_Elapsed;

                this.device = device;
                this.bufferSize = device.Capabilities.FeatureReportByteLength;
                if (this.bufferSize <= 1)
                    this.bufferSize = 2;
                profile = Definitions.Instance;
                profile.StartupLog ("CANhidInterface " + idx.ToString() + " " + device.DevicePath);
            }
        }

        public void Connect()
        {
           device.OpenDevice();
           device.Inserted += DeviceAttachedHandler;
           device.Removed += DeviceRemovedHandler;
           device.MonitorDeviceEvents = true;

            updateTimer.Start();
        }

        /// <summary>
        /// Each call issues another read, and OnReport requests the next one, so every call adds
        /// its own read chain.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
            }
            device.ReadReport(OnReport);
        }

        /// <summary>
        /// Clearing initialized ends the read chain, because OnReport returns before asking for
        /// another report. If closing throws, the device reference and flag stay as they were.
        /// </summary>
        public void Disconnect()
        {
            updateTimer.Stop();

            if (device != null)
            {
                device.Inserted -= DeviceAttachedHandler;
                device.Removed -= DeviceRemovedHandler;
                device.MonitorDeviceEvents = false;

                try
                {
                    device.CloseDevice();
                    device.Dispose();
                    initialized = false;
                    device = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each message becomes a 15-byte report: report ID 0x01, then the two ID bytes high byte
        /// first, then the payload, zero-padded to 14 data bytes. For example, ID 0x123 with {AA,
        /// BB} gives 01 23 AA BB 00 .... A payload longer than 12 bytes throws, and that message is
        /// lost.
        /// </summary>
        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            while (sendQueue.TryDequeue(out CANMessage canMessage))
            {
                try
                {
                    HidReport report = new HidReport(15);
                    report.ReportId = 0x01;
                    report.Data = new byte[14];
                    Buffer.BlockCopy(canMessage.CanIdBA, 0, report.Data, 0, 2);
                    Buffer.BlockCopy(canMessage.data, 0, report.Data, 2, canMessage.data.Length);
                    device.WriteReport(report);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reports shorter than 8 data bytes are ignored. Data[0] == 7 selects a sensor type by
        /// Data[1]: 8-15 encoder, 16-23 switch, 24-31 analog, 32-39 key, and 48-63 a numeric value
        /// stored as an LVar rather than sent as MIDI.
        /// </summary>
        private void OnReport(HidReport report)
        {
            if (!initialized || _attached == false || report == null || report.Data == null || report.Data.Length < 8)
            {
                return;
            }

            try
            {
                MidiEvent ev = null;
                if (report.Data[0] == 7)
                {
                    if (report.Data[1] >= 8 && report.Data[1] <= 15)
                    {
                        ev = new EncoderData(report.Data).ToMidiEvent();
                    }
                    else if (report.Data[1] >= 16 && report.Data[1] <= 23)
                    {
                        ev = new SwitchData(report.Data).ToMidiEvent();
                    }
                    else if (report.Data[1] >= 24 && report.Data[1] <= 31)
                    {
                        ev = new AnalogData(report.Data).ToMidiEvent();
                    }
                    else if (report.Data[1] >= 32 && report.Data[1] <= 39)
                    {
                        ev = new KeyboardData(report.Data).ToMidiEvent();
                        MainWindow.Instance.EnqueueMIDIEvent(ev);
                        // A key press goes out at once; a second copy with eventData cleared is
                        // sent as the release below.
                        ev = new KeyboardData(report.Data).ToMidiEvent();
                        // This release copy is enqueued by the shared check below.
                        ev.eventData = 0;
                        
                    }
                    else if (report.Data[1] >= 48 && report.Data[1] <= 63)
                    {
                        NumericalData numData = new NumericalData(report.Data);
                        SimVarCache.AddOrUpdateLvar(numData.GetLVar());
                    }
                }
                else if (report.Data[0] == 0x01)
                {
                    if (report.Data[1] >= 144 && report.Data[1] <= 151 ||
                        report.Data[1] >= 157 && report.Data[1] <= 182 )
                    {
                        // The float in bytes 6-9 is scaled around 32767: -1 gives 0, 0 gives 32767
                        // and 1 gives 65534. Values outside -1 to 1 fall outside the stated
                        // 0-65535 range.
                        Single value = BitConverter.ToSingle(report.Data, 6);
                        ev = new MidiAxisEvent(report.Data[2], report.Data[0], report.Data[4], 
                            Convert.ToInt32((value * 32767f) + 32767f), 0, 65535);
                    }
                }
         
                if(ev != null)
                    MainWindow.Instance.EnqueueMIDIEvent(ev);

                // Every report whose first byte is not 0 is copied to the monitor, even if it was
                // not decoded.
                if (profile.MonitorCANMessages)
                {
                    if (report.Data[0] != 0x00)
                    {
                        MonitorReport(report);
                    }
                }
            }
            catch
            {
            }

            // The next read is requested even when decoding failed. A failure to start the read
            // ends the chain without notice.
            try
            {
                device.ReadReport(OnReport);
            }
            catch
            {
                // read error
            }
        }

        private void MonitorReport(HidReport report)
        {
            // The first two report bytes form the ID with Data[0] as the high byte on
            // little-endian hosts, and the rest is the payload; for example, 07 10 ... gives ID
            // 0x0710.
            CANMessage canmsg = new CANMessage((UInt32)BitConverter.ToUInt16(new byte[2] { report.Data[1], report.Data[0] }, 0));
            canmsg.deviceId = Convert.ToUInt32(index);
            canmsg.data = new byte[report.Data.Length - 2];
            Buffer.BlockCopy(report.Data, 2, canmsg.data, 0, canmsg.data.Length);
            CANMonitor._MsgQueue.Enqueue(canmsg);
        }

        /// <summary>
        /// This may be called from any thread; the message is written on the next timer tick.
        /// </summary>
        public void AddToSendQueue(CANMessage msg)
        {
            sendQueue.Enqueue(msg);
        }


        /// <summary>
        /// OnReport accepts reports only while this flag is true.
        /// </summary>
        private void DeviceAttachedHandler()
        {
            _attached = true;
        }

        private void DeviceRemovedHandler()
        {
            _attached = false;
        }

        /// <summary>
        /// The bytes are logged through profile.logIt as two-digit hex values separated by spaces.
        /// </summary>
        protected void WriteBufferToConsole(byte[] arr)
        {
            StringBuilder sb = new StringBuilder(arr.Length * 2);
            foreach (byte b in arr)
            {
                sb.AppendFormat("{0:x2}", b);
                sb.Append(" ");
            }
            profile.logIt("CAN buffer: <" + sb.ToString() + ">");
        }

        /// <summary>
        /// CANDeviceHandler matches this against CANMessage.deviceId to route outgoing messages.
        /// </summary>
        public int Index()
        {
            return index;
        }

    }
}
