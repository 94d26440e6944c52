/*
 * Binds one simulator axis action to a physical input, either a joystick axis (device guid plus
 * state property) or a MIDI control (device, channel, event), and smooths the readings it
 * receives. Raw readings are written to CurrentValue, which snaps them to detents, coarsens and
 * clamps them by filterValue, and keeps a short window of samples whose average is read back.
 * InitializeValueStack must run before the first read or write, since it creates that window.
 * SetJoystick, SetMidiEvent and Clear switch the binding, and the Assigned, AxisType and
 * AssignmentId members build display text and identity from it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;
using TormeLia.SimConnectDefinitions;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace TormeLia
{
    public class GlobalAxis : IEquatable<GlobalAxis>
    {
        public string joystickStateProperty; // axis0, x etc.
        public Guid joystickGuid;   // joystick guid
        public string joystickName;
        public int midiDeviceId;
        public int midiChannel;
        public int midiEvent;
        /// <summary>
        /// Used twice: as the number of samples kept for averaging and, above 1, as the rounding
        /// step of each new sample.
        /// </summary>
        public int filterValue;

        public FlightSimAxis assignedAxis;
        public List<Detent> detents;
        public GlobalHotkey combinedKey;

        public string Action { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Fields marked XmlIgnore below hold runtime state only and are left out of XML
        /// serialization.
        /// </summary>
        private int _controlLayer = 0;

        public int ControlLayer
        {
            get { return _controlLayer; }
            set
            {
                _controlLayer = value;
            }
        }

        [XmlIgnore]
        public bool LayerExclusive { get; set; }

        [XmlIgnore]
        public int hashcode;
        [XmlIgnore]
        public List<int> valueStack;
        [XmlIgnore]
        public JoystickAxisControl myControl { get { return (JoystickAxisControl)control; } set { control = value; } }
        // Held as object so the axis (and the profile holding it) loads without the WPF assemblies, as under Mono in the tests.
        private object control;
        [XmlIgnore]
        public bool active;
        [XmlIgnore]
        public bool deviceAttached;

        [XmlIgnore]
        public int CurrentValue
        {
            get
            {
                // Reads back the integer mean of the stored samples, e.g. samples 100, 101 and 103
                // give 304 / 3 = 101. An empty window reads as 0.
                int value = 0;
                int cnt = valueStack.Count;
                for (int xx = 0; xx < cnt; xx++)
                {
                    value += valueStack[xx];
                }
                if (cnt > 0)
                    return value / cnt;
                return 0;
            }
            set
            {
                double newValue = value;

                // Any value inside a detent's band, center ± width/2, is replaced by that center.
                // Each detent is tested against the already adjusted value.
                if (detents != null)
                    foreach (var detent in detents)
                    {
                        if (newValue >= (detent.center - (detent.width / 2)) &&
                             newValue <= (detent.center + (detent.width / 2)))
                        {
                            newValue = detent.center;
                        }
                    }

                if (assignedAxis != null && filterValue > 1)
                {
                    // Rounding step for filterValue f is ceil(f/2) * 10^(f-1): f=2 gives 10, f=3
                    // gives 200, f=4 gives 2000. For example, with f=2 a reading of 1234 becomes
                    // round(123.4) * 10 = 1230. Math.Round rounds halves to the even neighbour.
                    var factor = Math.Ceiling((filterValue / 2.0)) * (Math.Pow(10, (filterValue - 1)));
                    newValue = (Math.Round(newValue / factor) * factor);

                    // Rounding can push the value past the device range, so it is clamped back to
                    // deviceMin..deviceMax.
                    if (newValue > assignedAxis.deviceMax)
                        newValue = assignedAxis.deviceMax;
                    else if (newValue < assignedAxis.deviceMin)
                        newValue = assignedAxis.deviceMin;
                }

                valueStack.Add(Convert.ToInt32(newValue));
                // Keeps at most filterValue samples, dropping the oldest first, so the getter
                // averages a moving window.
                if (valueStack.Count > filterValue)
                {
                    valueStack.RemoveAt(0);
                }
            }
        }


        [XmlIgnore]
        public bool fromTemplate;

        public GlobalAxis() { }

        public GlobalAxis(FlightSimAxis assignedAxis, string joystickStateProperty, Guid joystickGuid, 
            string joystickName, int midiDevice, int midiChannel, int midiEvent, GlobalHotkey comboKey,
            int filterValue, List<Detent> detents = null)
        {
            this.assignedAxis = assignedAxis;
            if (assignedAxis != null)
                Action = assignedAxis.Label;

            this.joystickStateProperty = joystickStateProperty;
            this.joystickGuid = joystickGuid;
            this.joystickName = joystickName;
            this.midiDeviceId = midiDevice;
            this.midiChannel = midiChannel;
            this.midiEvent = midiEvent;
            this.combinedKey = comboKey;
            this.filterValue = filterValue;
            // The detent list is copied into a new list, so later changes to the caller's list do
            // not reach this axis.
            if (detents != null)
            {
                this.detents = new List<Detent>();
                this.detents.AddRange(detents);
            }
        }

        public void InitializeValueStack()
        {
            // Limits the window to 4 samples and turns 0 into 1, so every write keeps at least the
            // latest sample.
            if (filterValue > 4)
                filterValue = 4;

            if (valueStack == null)
            {
                valueStack = new List<int>();
            }

            if (filterValue == 0)
                filterValue = 1;

            // Drops old samples, so averaging starts fresh after a rebind or reload.
            valueStack.Clear();

            if (assignedAxis != null)
                assignedAxis.InitLastValue();
        }

        [XmlIgnore]
        public string Assigned
        {
            get
            {
                // A joystick binding wins when a device guid and a state property are set.
                // Otherwise a MIDI binding counts when channel and event are not negative, as
                // SetJoystick and Clear mark them with -1.
                if (!joystickGuid.Equals(Guid.Empty) && joystickStateProperty != null)
                {
                    return joystickName + " " + joystickStateProperty;
                }
                else
                    if (midiChannel >= 0 && midiEvent >= 0)
                    {
                        return MainWindow.Instance.GetMidiDeviceName(midiDeviceId) +
                            " CHN: " + midiChannel.ToString() + " EVT: " + midiEvent.ToString();
                    }

                return "";
            }
        }

        [XmlIgnore]
        public string AssignedAxis
        {
            get
            {
                if (!joystickGuid.Equals(Guid.Empty) && joystickStateProperty != null)
                {
                    return joystickStateProperty;
                }
                else
                    if (midiChannel >= 0 && midiEvent >= 0)
                {
                    return "CHN: " + midiChannel.ToString() + " EVT: " + midiEvent.ToString();
                }

                return "";
            }
        }

        [XmlIgnore]
        public string AssignedDevice
        {
            get
            {
                if (!joystickGuid.Equals(Guid.Empty) && joystickStateProperty != null)
                {
                    return joystickName + " [" + joystickGuid.ToString() + "]";
                }
                else
                    if (midiChannel >= 0 && midiEvent >= 0)
                {
                    return MainWindow.Instance.GetMidiDeviceName(midiDeviceId) + " # [" + midiDeviceId + "]";
                }

                return "";
            }
        }

        public override string ToString()
        {
            return Action;
        }

        public Guid GetJoystickGuid()
        {
            return joystickGuid;
        }

        public void SetJoystick(Guid guid, string joyName, string joyProperty)
        {
            // Setting a joystick clears the MIDI fields to -1, so only one kind of binding is
            // active at a time.
            joystickGuid = guid;
            joystickName = joyName;
            joystickStateProperty = joyProperty;
            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
        }

        public string GetJoystickName()
        {
            return joystickName;
        }

        public string GetJoystickStateProperty()
        {
            return joystickStateProperty;
        }

        public void SetMidiEvent(int midiDevice, int midiChannel, int midiEvent)
        {
            // The reverse of SetJoystick: an empty guid drops the joystick binding, so AxisType
            // reports MIDI.
            joystickGuid = Guid.Empty;
            joystickName = "";
            joystickStateProperty = "";
            this.midiDeviceId = midiDevice;
            this.midiChannel = midiChannel;
            this.midiEvent = midiEvent;
        }

        public int GetMidiDevice() { return midiDeviceId; }

        public int GetMidiChannel() { return midiChannel; }

        public int GetMidiEvent() { return midiEvent; }

        public FlightSimAxis GetAction()
        {
            return assignedAxis;
        }

        public GlobalAxis CloneToEmpty()
        {
            // Keeps only a cloned simulator axis, with no binding, no detents and a filterValue of
            // 1.
            GlobalAxis newButton = new GlobalAxis(assignedAxis.Clone(), "", Guid.Empty, 
                "", -1, -1, -1, null, 1, null);
            return newButton;
        }

        public GlobalAxis Clone()
        {
            GlobalAxis newEvent = new GlobalAxis(
                assignedAxis.Clone(), joystickStateProperty, joystickGuid, joystickName,
                midiDeviceId, midiChannel, midiEvent,
                combinedKey != null ? combinedKey.Clone() : null, filterValue, detents);

            newEvent.Label = Label;
            newEvent.ControlLayer = ControlLayer;
            newEvent.LayerExclusive = LayerExclusive;

            return newEvent;
        }

        public void AddDiffValue(int value)
        {
            // Each read of CurrentValue recomputes the average. The sum is pushed as a new sample,
            // and the later checks test the resulting average, pushing 0 or 65535 as one more
            // sample when it falls outside 0..65535.
            CurrentValue += value;
            if (CurrentValue < 0)
                CurrentValue = 0;
            if (CurrentValue > 65535)
                CurrentValue = 65535;
        }

        /// <summary>
        /// Copies the binding and settings of another axis onto this one. The simulator axis is
        /// merged only when both sides have one, and detents are replaced only when the other axis
        /// has some. The combined key is shared by reference, not cloned.
        /// </summary>
        public void MergeAxis(GlobalAxis other)
        {
            Action = other.Action;
            joystickGuid = other.joystickGuid;
            joystickName = other.joystickName;
            joystickStateProperty = other.joystickStateProperty;
            midiDeviceId = other.midiDeviceId;
            midiChannel = other.midiChannel;
            midiEvent = other.midiEvent;
            filterValue = other.filterValue;

            if (assignedAxis != null && other.assignedAxis != null)
            {
                assignedAxis.Merge(other.assignedAxis);
            }

            combinedKey = other.combinedKey;

            if (other.detents != null)
            {
                detents = new List<Detent>();
                detents.AddRange(other.detents);
            }

            Label = other.Label;
            ControlLayer = other.ControlLayer;
            LayerExclusive = other.LayerExclusive;
        }

        public AXIS_TYPE AxisType {
            get
            {
                // Decided by the guid alone, so an axis with no binding at all also reports MIDI.
                if (!joystickGuid.Equals(Guid.Empty))
                    return AXIS_TYPE.JOYSTICK;

                return AXIS_TYPE.MIDI;
            }
        }

        public bool AssignmentEquals(GlobalAxis other)
        {
            // Any exception here, for example a null joystickStateProperty or a null argument,
            // makes the result false.
            try
            {
                // joystick equals ?
                if (AxisType == AXIS_TYPE.JOYSTICK && other.AxisType == AXIS_TYPE.JOYSTICK &&
                    joystickGuid.Equals(other.joystickGuid) &&
                    joystickStateProperty.Equals(other.joystickStateProperty)
                    )
                    return true;

                if (AxisType == AXIS_TYPE.MIDI && other.AxisType == AXIS_TYPE.MIDI && 
                    midiChannel == other.midiChannel && 
                    midiDeviceId == other.midiDeviceId &&
                    midiEvent == other.midiEvent)
                    return true;
            }
            catch
            {

            }
            return false;
        }

        [XmlIgnore]
        public string AssignmentId
        {
            get
            {
                if (AxisType == AXIS_TYPE.JOYSTICK)
                {
                    return AxisType.ToString() + joystickGuid.ToString() + joystickStateProperty;
                }
                else
                if (AxisType == AXIS_TYPE.MIDI)
                {
                    // When MidiChannelPriority is true for the device, the device id is left out,
                    // so the same channel and event on different devices give the same id.
                    if (Definitions.Instance.MidiChannelPriority(midiDeviceId))
                        return AxisType.ToString() + midiChannel.ToString() + '-' + midiEvent.ToString();
                    else
                        return AxisType.ToString() + midiDeviceId.ToString() + '-' + midiChannel.ToString() + '-' + midiEvent.ToString();
                }

                return null;
            }
        }

        public void SetHashcode(int hashCode)
        {
            hashcode = hashCode;
        }

        public bool Equals(GlobalAxis other)
        {
            // Equality compares only the value given through SetHashcode. Two axes that never had
            // it set both hold 0 and compare equal.
            return hashcode == other.hashcode;
        }

        public void Clear()
        {
            // Resets to the no-binding markers used above: empty guid and -1 for the MIDI fields.
            joystickGuid = Guid.Empty;
            joystickName = "";
            joystickStateProperty = "";
            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
        }
    }
}
