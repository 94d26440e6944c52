using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TormeLia.SimConnectDefinitions;
using Xunit;

namespace TormeLia.Tests
{
    public class DevicesTests
    {
        private static GlobalAxis Axis(FlightSimAxis fsa, int filterValue = 1)
        {
            GlobalAxis ga = new GlobalAxis(fsa, "Z", Guid.NewGuid(), "Stick", -1, -1, -1, null, filterValue);
            ga.InitializeValueStack();
            return ga;
        }

        // A raw position goes through GlobalAxis (value stack) and FlightSimAxis.Translate into
        // the configured range, linearly or along the response curve.
        [Fact]
        public void AxisTurnsRawPositionsIntoTheConfiguredRange()
        {
            FlightSimAxis fsa = new FlightSimAxis("Throttle", "GENERAL ENG THROTTLE LEVER POSITION:1", "percent", 0, 100);
            GlobalAxis ga = Axis(fsa);

            ga.CurrentValue = 0;
            Assert.Equal(0, fsa.Translate(ga.CurrentValue), 3);
            ga.CurrentValue = 65535;
            Assert.Equal(100, fsa.Translate(ga.CurrentValue), 3);
            ga.CurrentValue = 32767;
            Assert.InRange(fsa.Translate(ga.CurrentValue), 49.9, 50.1);

            fsa.curve = true;
            fsa.Response = 2;
            Assert.InRange(fsa.Translate(ga.CurrentValue), 24.9, 25.1);
        }

        // A centred axis (negative minimum) is split at the centre and is 0 inside the dead zone.
        [Fact]
        public void CentredAxisIsSplitAtTheCentreWithItsDeadZone()
        {
            FlightSimAxis fsa = new FlightSimAxis("Aileron", "AXIS_AILERONS_SET", -16383, 16383);
            fsa.deadzone = 1000;

            Assert.Equal(0, fsa.Translate(33100));
            Assert.Equal(16383, fsa.Translate(65535), 3);
            Assert.Equal(-16383, fsa.Translate(0), 3);
        }

        // A detent snaps readings within half its width onto its centre, and only those.
        [Fact]
        public void DetentSnapsNearbyPositionsOntoItsCentre()
        {
            GlobalAxis ga = Axis(new FlightSimAxis("Flaps", "FLAPS_SET", 0, 16383));
            ga.detents = new List<Detent> { new Detent { center = 20000, width = 2000 } };

            ga.CurrentValue = 20800;
            Assert.Equal(20000, ga.CurrentValue);
            ga.CurrentValue = 21500;
            Assert.Equal(21500, ga.CurrentValue);
        }

        // Positions beyond the usable band (right margin) or the device range give the end of the
        // output range; IsInRange reports entering a margin once.
        [Fact]
        public void PositionsOutsideTheDeviceRangeAreHeldAtItsEnds()
        {
            FlightSimAxis fsa = new FlightSimAxis("Throttle", "GENERAL ENG THROTTLE LEVER POSITION:1", "percent", 0, 100);
            fsa.rightMargin = -5000;
            Assert.Equal(100, fsa.Translate(62000), 3);
            Assert.True(fsa.IsInRange(62000));
            Assert.False(fsa.IsInRange(63000));
            Assert.True(fsa.IsInRange(30000));

            GlobalAxis filtered = Axis(new FlightSimAxis("Throttle", "THROTTLE_SET", 0, 16383), 2);
            filtered.CurrentValue = 70000;
            Assert.Equal(65535, filtered.CurrentValue);
        }

        // A MIDI note/CC message carries the id of the button assigned to that device, channel and
        // event, and a MIDI axis message starts with the id of its axis assignment.
        [Fact]
        public void MidiEventMatchesOnlyTheAssignmentOfItsControl()
        {
            GlobalHotkey hk = new GlobalHotkey(true);
            hk.SetMidiEvent(2, 1, 60, MidiEncoderType.CLICK, false, false);

            MidiEvent press = new MidiEvent(2, 1, 60, 127);
            Assert.Equal(hk.AssignmentId, press.EventId());
            Assert.Equal(BUTTON_ACTION.DOWN, press.action);
            Assert.Equal(BUTTON_ACTION.UP, new MidiEvent(2, 1, 60, 0).action);
            Assert.NotEqual(hk.AssignmentId, new MidiEvent(2, 1, 61, 127).EventId());
            Assert.NotEqual(hk.AssignmentId, new MidiEvent(3, 1, 60, 127).EventId());
            Assert.NotEqual(hk.AssignmentId, new MidiEvent(2, 2, 60, 127).EventId());

            GlobalAxis ga = Axis(new FlightSimAxis("Throttle", "THROTTLE_SET", 0, 16383));
            ga.SetMidiEvent(2, 1, 7);
            Assert.StartsWith(ga.AssignmentId, new MidiAxisEvent(2, 1, 7, 64, 0, 127).EventId());
            Assert.False(new MidiAxisEvent(2, 1, 8, 64, 0, 127).EventId().StartsWith(ga.AssignmentId));

            // A recognized phrase carries the id of its voice button (set up as the recognizers do).
            GlobalHotkey voice = new GlobalHotkey(true) { voiceCommand = "gear up", midiDeviceId = -2, midiChannel = 1, midiEvent = 1, midiEncoder = MidiEncoderType.CLICK };
            Assert.Equal(voice.AssignmentId, new VoiceControl.VoiceEvent(-2, 1, 1, 127).EventId());
        }

        // A cached control in rocker mode turns its movement into encoder turns: up is
        // TURN_RIGHT, down TURN_LEFT, an unchanged value turns towards the end it is on; without rocker
        // mode the newer message's click and action are taken over.
        [Fact]
        public void RockerModeTurnsMovementIntoEncoderDirections()
        {
            MidiEvent cached = new MidiEvent(2, 1, 60, 10);
            MidiEvent next = new MidiEvent(2, 1, 60, 20);
            Assert.True(cached.Equals(next));
            Assert.False(cached.Equals(new MidiEvent(2, 2, 60, 20)));

            cached.Update(next, true);
            Assert.Equal(MidiEncoderType.TURN_RIGHT, cached.encoderType);
            Assert.Equal(BUTTON_ACTION.DOWN, cached.action);
            cached.Update(new MidiEvent(2, 1, 60, 15), true);
            Assert.Equal(MidiEncoderType.TURN_LEFT, cached.encoderType);
            // A first message (updated with itself) of a relative encoder: 65 right, 63 left.
            MidiEvent right = new MidiEvent(2, 1, 61, 65);
            right.Update(right, true);
            Assert.Equal(MidiEncoderType.TURN_RIGHT, right.encoderType);
            MidiEvent left = new MidiEvent(2, 1, 61, 63);
            left.Update(left, true);
            Assert.Equal(MidiEncoderType.TURN_LEFT, left.encoderType);

            cached.Update(new MidiEvent(2, 1, 60, 0), false);
            Assert.Equal(MidiEncoderType.CLICK, cached.encoderType);
            Assert.Equal(BUTTON_ACTION.UP, cached.action);
        }

        // Keyboard and joystick input events carry the id of the hotkey bound to those keys or
        // that button, and not of another.
        [Fact]
        public void HotkeyMatchesOnlyItsKeysOrButton()
        {
            GlobalHotkey keys = new GlobalHotkey(true);
            keys.SetKey(Keys.ControlKey);
            keys.SetKey(Keys.A);
            Assert.Equal(keys.AssignmentId, new KeyboardEvent(keys.KeyHashCode, BUTTON_ACTION.DOWN).EventId());
            Assert.True(keys.IsAssignedKeys(new List<uint> { (uint)Keys.A, (uint)Keys.ControlKey }));
            Assert.False(keys.IsAssignedKeys(new List<uint> { (uint)Keys.ControlKey }));
            Assert.False(keys.IsAssignedKeys(new List<uint> { (uint)Keys.ControlKey, (uint)Keys.B }));

            Guid stick = Guid.NewGuid();
            GlobalHotkey button = new GlobalHotkey(true);
            button.SetJoystick(stick, "Stick", 3, false);
            Assert.Equal(button.AssignmentId, new JoystickEvent(stick, 3, BUTTON_ACTION.DOWN).EventId());
            Assert.NotEqual(button.AssignmentId, new JoystickEvent(stick, 4, BUTTON_ACTION.DOWN).EventId());
            Assert.NotEqual(button.AssignmentId, new JoystickEvent(Guid.NewGuid(), 3, BUTTON_ACTION.DOWN).EventId());

            GlobalHotkey hat = new GlobalHotkey(true);
            hat.SetJoystick(stick, "Stick", 0, 9000, false);
            Assert.Equal(hat.AssignmentId, new JoystickEvent(stick, 0, 9000, BUTTON_ACTION.DOWN).EventId());
            Assert.NotEqual(hat.AssignmentId, new JoystickEvent(stick, 0, 18000, BUTTON_ACTION.DOWN).EventId());
            // A key pressed for a hat button replaces the hat.
            hat.SetKey(Keys.B);
            Assert.Equal(BUTTON_TYPE.KEYBOARD, hat.ButtonType);
        }

        // While an assignment dialog captures input, an axis counts as moved only beyond the
        // jitter threshold (smaller with one device locked), and a button on each change.
        [Fact]
        public void CaptureIgnoresAxisJitterAndReportsButtonChanges()
        {
            ActiveJoystick aj = new ActiveJoystick((SharpDX.DirectInput.Joystick)null);
            SharpDX.DirectInput.JoystickState state = new SharpDX.DirectInput.JoystickState();
            state.Z = 30000;
            Assert.Null(aj.GetChangedAxis(state, false));
            state.Z = 33000;
            Assert.Null(aj.GetChangedAxis(state, false));
            state.Z = 40000;
            AxisValue moved = aj.GetChangedAxis(state, false);
            Assert.Equal("Z", moved.property);
            Assert.Equal(40000, moved.value);
            state.Z = 43000;
            Assert.Null(aj.GetChangedAxis(state, false));
            Assert.Equal("Z", aj.GetChangedAxis(state, true).property);

            state.Buttons[5] = true;
            Assert.Equal(new List<int> { 5 }, aj.GetChangedButtons(state));
            Assert.Empty(aj.GetChangedButtons(state));
            state.Buttons[5] = false;
            Assert.Equal(new List<int> { 5 }, aj.GetChangedButtons(state));
        }
    }
}
