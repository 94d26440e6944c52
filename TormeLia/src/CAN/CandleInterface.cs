/*
 * Bridges a Candle CAN adapter to the rest of the program. The constructor picks a polling
 * interval, Connect opens the device, Initialize starts every channel and then the timer, and
 * Disconnect stops the timer before the channels and the device. On each tick, for every started
 * channel, queued outgoing messages are sent first. Received frames are then decoded by their
 * identifier bytes into MIDI events for the main window, into variables in the SimVar cache, or
 * into nothing. The outgoing queue is the state shared between callers and the timer thread.
 */
using Candle;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Timers;

namespace TormeLia.CAN
{
    public class CandleInterface : ICanInterface
    {
        /// <summary>
        /// Used only to tag monitor copies of received frames and to be returned by Index.
        /// </summary>
        private int index;
        private Device device;
        /// <summary>
        /// Filled by Initialize; the tick handler and Disconnect work only on the channels listed
        /// here.
        /// </summary>
        private List<Channel> channels = new List<Channel>();
        private System.Timers.Timer updateTimer = new System.Timers.Timer();
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// A concurrent queue because AddToSendQueue can run on any thread while the timer's
        /// Elapsed handler runs on a thread-pool thread.
        /// </summary>
        private ConcurrentQueue<CANMessage> sendQueue = new ConcurrentQueue<CANMessage>();

        public CandleInterface(int idx, Device device)
        {
            index = idx;
            if (device != null)
            {
                this.device = device;
                updateTimer = new System.Timers.Timer();
                // Ticks every 27 ms in high-sensitivity mode and every 55 ms otherwise, so axis
                // changes are read about twice as often in that mode.
                if (profile.AxisHighSensitivityMode)
                    updateTimer.Interval = 27;
                else
                    updateTimer.Interval = 55;
                updateTimer.Elapsed += new ElapsedEventHandler(UpdateTimer_Elapsed);               
            }
        }

        public void Connect()
        {
            device.Open();
        }

        /// <summary>
        /// Each step swallows its own errors, so one channel that fails to stop does not keep the
        /// others or the device from closing.
        /// </summary>
        public void Disconnect()
        {
            updateTimer.Stop();
            foreach (Channel channel in channels)
            {
                try
                {
                    channel.Stop();
                }
                catch
                {

                }
            }
            try
            {
                device.Close();
            }
            catch
            {

            }
        }

        public void Initialize()
        {
            // Each channel of the device is started at bitrate 500000 in normal mode; a Start that
            // throws leaves later channels unstarted and the timer not running.
            foreach (KeyValuePair<int, Channel> channel in device.Channels)
            {
                Channel c = channel.Value;
                c.Start(500000, Candle.NativeFunctions.candle_mode_t.CANDLE_MODE_NORMAL);
                channels.Add(c);
            }
            // Started last so that the first tick already sees the full channel list.
            updateTimer.Start();
        }

        public void AddToSendQueue(CANMessage msg)
        {
            sendQueue.Enqueue(msg);
        }

        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            foreach (Channel c in channels)
            {
                // The queue is shared, so the first channel in the list sends everything queued,
                // and later channels in the same tick get only messages added in the meantime. A
                // null entry ends the loop and is dropped. Each frame is sent with an extended
                // identifier, and a failed send skips only that message.
                while (sendQueue.TryDequeue(out CANMessage msg2Send) && msg2Send != null)
                {
                    try
                    {
                        Frame frame = new Frame();
                        frame.Identifier = msg2Send.CANId;
                        frame.Extended = true;
                        frame.Data = msg2Send.data;
                        c.Send(frame, false);
                    }
                    catch
                    {
                    }
                }
                foreach (Frame frame in c.Receive())
                {
                    // A frame that fails to decode, such as one whose payload is too short for the
                    // float read, is skipped without affecting the other frames.
                    try
                    {
                        MidiEvent mevt = null;
                        // On little-endian hardware the identifier's bytes come out least
                        // significant first, so canId[0] is the low byte. Example: identifier
                        // 0x0712 gives canId[0] 0x12 and canId[1] 0x07, which selects the switch
                        // range 0x10–0x17.
                        byte[] canId = BitConverter.GetBytes(frame.Identifier);
                        if (canId[1] == 0x07)
                        {
                            if (canId[0] >= 0x08 && canId[0] <= 0x0F)
                            {
                                mevt = new EncoderData((short)canId[0], frame.Data).ToMidiEvent();
                            }
                            else if (canId[0] >= 0x10 && canId[0] <= 0x17)
                            {
                                mevt = new SwitchData((short)canId[0], frame.Data).ToMidiEvent();
                            }
                            else if (canId[0] >= 0x18 && canId[0] <= 0x1F)
                            {
                                mevt = new AnalogData((short)canId[0], frame.Data).ToMidiEvent();
                            }
                            else if (canId[0] >= 0x20 && canId[0] <= 0x27)
                            {
                                // A keyboard frame gives two events: the decoded one is queued
                                // first, then a second decoded copy is queued with data 0. The
                                // two queue entries are separate objects.
                                mevt = new KeyboardData((short)canId[0], frame.Data).ToMidiEvent();
                                // in principle 2 events:
                                MainWindow.Instance.EnqueueMIDIEvent(mevt);
                                mevt = new KeyboardData((short)canId[0], frame.Data).ToMidiEvent();
                                mevt.eventData = 0;
                            }
                            else if(canId[0] >= 0x30 && canId[0] <= 0x3F)
                            {
                                // numerical
                                NumericalData n = new NumericalData((short)canId[0], frame.Data);
                                // Numerical frames only update the variable cache; mevt stays
                                // null, so no MIDI event is queued for them.
                                SimVarCache.AddOrUpdateLvar(n.GetLVar());
                            }
                        }
                        else if (canId[1] == 0x01)
                        {
                            // Standardized MIDI event                        
                            if ((canId[0] >= 0x90 && canId[0] <= 0x97) || (canId[0] >= 0x9D && canId[0] <= 0xB6))
                            {
                                // Uses the same float scaling onto 0..65534 as the other axis
                                // path, with payload byte 0 and byte 3 passed as the first and
                                // third constructor arguments.
                                float f = BitConverter.ToSingle(frame.Data, 4);
                                mevt = new MidiAxisEvent(frame.Data[0], canId[0], frame.Data[3],
                                    Convert.ToInt32(f * 32767 + 32767),
                                    0, 65535
                                );
                            }
                        }
                        if (mevt != null)
                        {
                            MainWindow.Instance.EnqueueMIDIEvent(mevt);
                        }
                        // When monitoring is on, a copy of every received frame goes to the
                        // monitor queue, whether it was decoded or not, tagged with this
                        // interface's index.
                        if (profile.MonitorCANMessages == true)
                        {
                            CANMessage cmsg = new CANMessage(frame.Identifier);
                            cmsg.deviceId = Convert.ToUInt32(index);
                            cmsg.data = frame.Data;
                            CANMonitor._MsgQueue.Enqueue(cmsg);
                        }
                    }
                    catch
                    {

                    }
                }
            }


        }

        public int Index()
        {
            return index;
        }
    }
}
