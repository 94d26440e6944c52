using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TormeLia.CAN;
using TormeLia.XPlane;
using Xunit;

namespace TormeLia.Tests
{
    public class PanelsTests
    {
        // HID report layout of CANhidInterface: kind/channel at 1, node at 2, id at 4, payload at 6 to 9.
        private static byte[] HidReport(byte kind, byte node, byte id, params byte[] payload)
        {
            byte[] r = new byte[14];
            r[0] = 7; r[1] = kind; r[2] = node; r[4] = id;
            Buffer.BlockCopy(payload, 0, r, 6, payload.Length);
            return r;
        }

        [Fact]
        public void HidReportPayloadsDecodeIntoTheEventsOfTheirKind()
        {
            MidiEvent enc = new EncoderData(HidReport(8, 2, 5, 0x00, 0x03)).ToMidiEvent();
            Assert.Equal(3002, enc.deviceId);
            Assert.Equal(8, enc.midiChannel);
            Assert.Equal(5, enc.eventId);
            Assert.Equal(67, enc.eventData);
            Assert.Equal(MidiEncoderType.TURN_RIGHT, enc.encoderType);

            Assert.Equal(127, new SwitchData(HidReport(16, 2, 4, 1)).ToMidiEvent().eventData);
            Assert.Equal(0, new SwitchData(HidReport(16, 2, 4, 0)).ToMidiEvent().eventData);

            MidiAxisEvent axis = (MidiAxisEvent)new AnalogData(HidReport(24, 2, 1, 0x12, 0x34)).ToMidiEvent();
            Assert.Equal(0x1234, axis.eventData);
            Assert.Equal(65535, axis.deviceMax);

            MidiEvent key = new KeyboardData(HidReport(32, 2, 3, 2, 5)).ToMidiEvent();
            Assert.Equal(2005, key.eventId);
            Assert.Equal(127, key.eventData);

            LVarValue lv = new NumericalData(HidReport(48, 2, 6, BitConverter.GetBytes(1.5f))).GetLVar();
            Assert.Equal("(L:CAN_2_48_6)", lv.varStr);
            Assert.Equal(1.5, lv.dVal);
        }

        // A CAN frame carries node at 0, id at 2, payload at 4 to 7; the channel is the low byte of
        // the identifier, so a numeric frame names the same variable as its HID report.
        [Fact]
        public void CanFramePayloadsTakeTheChannelFromTheIdentifier()
        {
            MidiEvent enc = new EncoderData(9, new byte[] { 4, 0, 7, 0, 0xFF, 0xFE, 0, 0 }).ToMidiEvent();
            Assert.Equal(3004, enc.deviceId);
            Assert.Equal(9, enc.midiChannel);
            Assert.Equal(7, enc.eventId);
            Assert.Equal(62, enc.eventData);
            Assert.Equal(MidiEncoderType.TURN_LEFT, enc.encoderType);

            byte[] frame = new byte[8];
            frame[0] = 2; frame[2] = 6;
            Buffer.BlockCopy(BitConverter.GetBytes(1.5f), 0, frame, 4, 4);
            LVarValue lv = new NumericalData(48, frame).GetLVar();
            Assert.Equal("(L:CAN_2_48_6)", lv.varStr);
            Assert.Equal(1.5, lv.dVal);
        }

        // Short reports leave the message empty and decoding throws, which the interfaces' catch
        // turns into a dropped message; short frames already fail in the constructor.
        [Fact]
        public void MalformedPayloadsAreRefused()
        {
            Assert.ThrowsAny<Exception>(() => new SwitchData(new byte[9]).ToMidiEvent());
            Assert.ThrowsAny<Exception>(() => new NumericalData(new byte[9]).GetLVar());
            Assert.ThrowsAny<Exception>(() => new EncoderData(9, new byte[7]));
        }

        private static byte[] ReceiveKind(UdpClient xp, string kind, ref IPEndPoint from)
        {
            byte[] p;
            do { p = xp.Receive(ref from); } while (Encoding.ASCII.GetString(p, 0, 4) != kind);
            return p;
        }

        private static byte[] Reply(int idx, params float[] values)
        {
            List<byte> b = new List<byte>(Encoding.ASCII.GetBytes("RREF,"));
            foreach (float v in values)
            {
                b.AddRange(BitConverter.GetBytes(idx));
                b.AddRange(BitConverter.GetBytes(v));
            }
            return b.ToArray();
        }

        private static void WaitFor(Func<bool> cond)
        {
            for (int i = 0; i < 100 && !cond(); i++) Thread.Sleep(50);
        }

        // The test stands in for X-Plane on this machine, at the address and port the profile gives.
        // Replies go to the port the requests came from, sent from a second socket: on Linux a
        // datagram from the very peer the interface's sender is connected to would go to that
        // sender instead of the listening receiver.
        [Fact]
        public void XPlaneRequestGoesToProfileAddressAndRepliesLandInDataRefs()
        {
            using (UdpClient xp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (UdpClient replier = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                xp.Client.ReceiveTimeout = 5000;
                Definitions profile = Definitions.Instance;
                profile.XPlaneIP = "127.0.0.1";
                profile.XPlanePort = ((IPEndPoint)xp.Client.LocalEndPoint).Port;
                XPlaneInterface xpi = XPlaneInterface.Instance;
                xpi.Connect();
                try
                {
                    IPEndPoint from = null;
                    xpi.AddDataRef("sim/test/panels_alt", "float");
                    xpi.GetDataRef("sim/test/panels_alt", false);
                    byte[] rref = ReceiveKind(xp, "RREF", ref from);
                    Assert.Equal(profile.XPlaneNumUpdate, BitConverter.ToInt32(rref, 5));
                    Assert.Equal("sim/test/panels_alt\0", Encoding.UTF8.GetString(rref, 13, 20));
                    int idx = BitConverter.ToInt32(rref, 9);

                    // A datagram too short to carry a header must not stop the replies after it.
                    replier.Send(new byte[2], 2, from);
                    replier.Send(Reply(idx, 1234.5f), 13, from);
                    LVarValue alt = SimVarCache.LocalVariables["(DREF:sim/test/panels_alt)"];
                    WaitFor(() => alt.dVal == 1234.5);
                    Assert.Equal(1234.5, alt.dVal);

                    // A one-shot string dataref is asked for per character and cancelled once
                    // its terminating 0 arrives.
                    xpi.AddDataRef("sim/test/panels_tail", "String4");
                    xpi.GetDataRef("sim/test/panels_tail", true);
                    byte[] first = ReceiveKind(xp, "RREF", ref from);
                    Assert.Equal("sim/test/panels_tail[0]\0", Encoding.UTF8.GetString(first, 13, 24));
                    int sidx = BitConverter.ToInt32(first, 9);
                    for (int i = 1; i < 4; i++) ReceiveKind(xp, "RREF", ref from);

                    replier.Send(Reply(sidx, 'N', '1', 0), 29, from);
                    byte[] cancel = ReceiveKind(xp, "RREF", ref from);
                    Assert.Equal(0, BitConverter.ToInt32(cancel, 5));
                    LVarValue tail = SimVarCache.LocalVariables["(DREF:sim/test/panels_tail, String)"];
                    Assert.Equal("N1", tail.strVal);
                    Assert.True(tail.stringComplete);
                }
                finally
                {
                    xpi.Close();
                }
            }
        }

        [Fact]
        public void XPlaneDataRefsLineWithTwoFieldsDoesNotEndTheScan()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "sim/test/short\tfloat\nsim/test/full\tfloat\ty\tfeet\n");
            try
            {
                XPlaneFinderResult res = new XPlaneFinderResult();
                new DataRefsFile(new FileInfo(path)).Scan(res);
                Assert.Equal("sim/test/full", Assert.Single(res.vars).SimulatorVariableName);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
