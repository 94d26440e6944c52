/*
 * Describes one mapping from a joystick axis to a simulator target (a SimConnect variable, a
 * simulator event, an input event name or a script variable) and turns raw device positions into
 * output values. Constructors and CloneTo set the device range, Bind ties the axis to a SimConnect
 * definition or event id through shared caches, and Translate or TranslateProgresive then converts
 * each raw reading. The mapping settings (output range, margins, deadzone, curve, reversal) are
 * plain fields saved with the profile. Fields marked XmlIgnore hold per-session state such as the
 * bound ids, the out-of-range flag and the last value sent. Clone, Merge and CloneMerge copy
 * settings between axes, and the remaining members manage and describe the attached virtual keys,
 * buttons and axes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TormeLia.SimConnectDefinitions
{
    /// <summary>
    /// Sorted by Label through CompareTo; all public fields are the serialized profile settings.
    /// </summary>
    public class FlightSimAxis : IComparable<FlightSimAxis>
    {
        public string Label;
        public string SimulatorVariableName;
        public string SimulatorVariableUnit;
        public string SimulatorEventName;
        public string ScriptVariableName; //new with AAO 3.15
        public string MsfsInputEventName; //new with AAO v3.20.22
        /// <summary>
        /// Output range; MinValue below zero with MaxValue above zero selects the two-sided,
        /// center-based mapping in Translate.
        /// </summary>
        public double MinValue;
        public double MaxValue;
        public double DefMinValue;
        public double DefMaxValue;
        /// <summary>
        /// When set, Translate bends the linear mapping with Response as the exponent of the
        /// SmoothIt power curve.
        /// </summary>
        public bool curve;
        /// <summary>
        /// A slider always uses the one-sided linear mapping, even when MinValue is negative and
        /// MaxValue is positive.
        /// </summary>
        public bool isSlider;
        public double Response;
        /// <summary>
        /// Raw device range; the constructors default it to 0..65535 with center 32767, and Clone,
        /// CloneTo and CloneMerge restore those defaults on the source when deviceMax is 0.
        /// </summary>
        public double deviceMin;
        public double deviceMax;
        public double deviceCenter;
        /// <summary>
        /// Amounts trimmed from each end of the device travel; readings beyond them are clamped in
        /// Translate and reported once by IsInRange.
        /// </summary>
        public double leftMargin;
        public double rightMargin;
        /// <summary>
        /// Full deadzone width in device units; half of it applies on each side of deviceCenter.
        /// </summary>
        public double deadzone;
        /// <summary>
        /// Two-sided mapping only: when set, output starts at zero at the deadzone edge instead of
        /// jumping to the value it would have at that offset from the center.
        /// </summary>
        public bool nonlineardeadzone;
        public bool reversed;
        /// <summary>
        /// Selects TranslateProgresive instead of the margin, deadzone and curve pipeline.
        /// </summary>
        public bool progressive;
        public bool onChangeOnly;
        public TRIGGER_DIRECTION triggerDir;
        public TRIGGER_REPEAT triggerRepeat;
        public OUTPUT_TYPE outputType;
        public List<VirtualKey> vkModifiers;
        public List<VirtualKey> vkKeys;

        public vJoySdk.vJoyAxis vAxis;
        public vJoySdk.vJoyButton vButton;
        public ViGEmSdk.viGEmAxis vGEmAxis;          //new with AAO v3.21.0
        public ViGEmSdk.viGEmButton vGEmButton;      //new with AAO v3.21.0
        public vMouseSdk.vMouseButton vMouseButton;  //new with AAO v3.15
        public vMouseSdk.vMouseAxis vMouseAxis;      //new with AAO v3.15

        [System.Xml.Serialization.XmlIgnore]
        public MainWindow.DEFINITIONS attachedDefinition { get { return (MainWindow.DEFINITIONS)definition; } set { definition = (int)value; } }
        // Held as int so the axis (and the profile holding it) loads without the WPF assemblies, as under Mono in the tests.
        private int definition;

        [System.Xml.Serialization.XmlIgnore()]
        public MainWindow.EVENTS attachedEvent { get { return (MainWindow.EVENTS)simEvent; } set { simEvent = (int)value; } }
        /// <summary>
        /// Backing int for attachedEvent, stored this way for the same reason as definition.
        /// </summary>
        private int simEvent;

        [System.Xml.Serialization.XmlIgnore()]
        public bool duplicateAssignment; //true if only one simulation variable definition is shared between more than one assignment

        [System.Xml.Serialization.XmlIgnore()]
        public int triggerRepCount;

        [System.Xml.Serialization.XmlIgnore()]
        public double lastValue; //this will keep track of the last value given to simconnect for Onchange

        [System.Xml.Serialization.XmlIgnore()]
        public GlobalHotkey triggerHotkey; //keep the handler for the hotkey

        [System.Xml.Serialization.XmlIgnore()]
        public bool triggerHotkeyFired; //indicate if hotkey was fired at the last cycle

        /// <summary>
        /// Set by IsInRange while the reading sits in a margin, so the out-of-range report is given
        /// once.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public bool isOutOfRange;

        [System.Xml.Serialization.XmlIgnore()]
        private KeysConverter converter = new KeysConverter();


        public FlightSimAxis()
        {
        }

        /// <summary>
        /// Variable-target constructor; it also sets Response to 1, so a curve enabled later starts
        /// as a straight line.
        /// </summary>
        public FlightSimAxis(string label, string simulatorVariableName, string simulatorVariableUnit, double minValue, double maxValue)
        {
            Label = label;
            SimulatorVariableName = simulatorVariableName;
            SimulatorVariableUnit = simulatorVariableUnit;
            MinValue = minValue;
            MaxValue = maxValue;

            //default value
            Response = 1;
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            isSlider = false;
        }

        /// <summary>
        /// Same as the variable constructor above, with the slider flag taken from the caller.
        /// </summary>
        public FlightSimAxis(string label, string simulatorVariableName, string simulatorVariableUnit, double minValue, double maxValue, bool isSlider)
        {
            Label = label;
            SimulatorVariableName = simulatorVariableName;
            SimulatorVariableUnit = simulatorVariableUnit;
            MinValue = minValue;
            MaxValue = maxValue;

            //default value
            Response = 1;
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            this.isSlider = isSlider;
        }

        /// <summary>
        /// Event-target constructor; it sets the default device range but leaves Response at its
        /// default of 0.
        /// </summary>
        public FlightSimAxis(string label, string simulatorEventName, double minValue, double maxValue)
        {
            Label = label;
            SimulatorEventName = simulatorEventName;
            MinValue = minValue;
            MaxValue = maxValue;

            //default value
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            isSlider = false;
        }

        /// <summary>
        /// Routes the name to MsfsInputEventName when the type is INPUT_EVENT, and to
        /// SimulatorEventName for every other type.
        /// </summary>
        public FlightSimAxis(string label, string simulatorEventName, double minValue, double maxValue, FS_EVENT_TYPE type)
        {
            Label = label;
            if (type == FS_EVENT_TYPE.INPUT_EVENT)
                MsfsInputEventName = simulatorEventName;
            else
                SimulatorEventName = simulatorEventName;
            MinValue = minValue;
            MaxValue = maxValue;

            //default value
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            isSlider = false;
        }

        /// <summary>
        /// Script-variable target: the name serves as both label and variable, with a fixed output
        /// range.
        /// </summary>
        public FlightSimAxis(string scriptVariableName)
        {
            Label = scriptVariableName;
            ScriptVariableName = scriptVariableName;
            MinValue = -16838;
            MaxValue = 16383;
            //default value
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            isSlider = false;
        }

        public FlightSimAxis(string label, string simulatorEventName, double minValue, double maxValue, bool isSlider)
        {
            Label = label;
            SimulatorEventName = simulatorEventName;
            MinValue = minValue;
            MaxValue = maxValue;

            //default value
            deviceMin = 0;
            deviceCenter = 32767;
            deviceMax = 65535;
            this.isSlider = isSlider;
        }

        /// <summary>
        /// Binds to a SimConnect data definition; the shared cache may hand back an id already used
        /// for the same variable and unit, so several axes can share one definition.
        /// </summary>
        public void Bind(SimConnectWrapper Sim, MainWindow.DEFINITIONS defToBind)
        {
            // Offline, no SimConnect binding is made; a dummy event id is stored instead.
            if (Sim is SimConnectWrapperOffline)
            {
                attachedEvent = MainWindow.EVENTS.OFFLINE_MODE_DUMMY_EVENT;
                return;
            }

            attachedDefinition = VariableAssignmentCache.Instance.BindVariable(Sim.Connect, SimulatorVariableName, SimulatorVariableUnit, defToBind);
        }

        public void Bind(SimConnectWrapper Sim, MainWindow.EVENTS eventToBind)
        {
            if (Sim is SimConnectWrapperOffline)
            {
                attachedEvent = MainWindow.EVENTS.OFFLINE_MODE_DUMMY_EVENT;
                return;
            }

            // The cache returns eventToBind for a name it has not seen, or the id already bound to
            // that name otherwise.
            attachedEvent = EventAssignmentCache.Instance.BindEvent(Sim.Connect, SimulatorEventName, eventToBind);

            //Only register for notification in case this is a new assignment
            if (attachedEvent == eventToBind)
            {
                // Added as non-maskable to the event notification group.
                Sim.Connect.AddClientEventToNotificationGroup(MainWindow.NOTIFICATION_GROUPS.EVENT_GROUP, attachedEvent, /* maskable = */ false);
            }
        }
        public void Unbind(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect, MainWindow.DEFINITIONS defToBind)
        {
        }
        public void Unbind(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect, MainWindow.EVENTS eventToBind)
        {
        }

        public void UnHook(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect, MainWindow.DEFINITIONS defToBind)
        {
        }

        public void UnHook(Microsoft.FlightSimulator.SimConnect.SimConnect simconnect, MainWindow.EVENTS eventToBind)
        {
        }

        /// <summary>
        /// Quadratic response around the center, with sign restored. Example at center 32767, input
        /// 49151: m = 16384, 16384*16384/32767 ≈ 8192.25, rounded to 8192; with MinValue nonzero
        /// and MaxValue 16383 the result is 8192*16383/32767 ≈ 4096, so half deflection gives about
        /// a quarter of the output. Margins, deadzone, curve, clamping and INT rounding are not
        /// applied here.
        /// </summary>
        public double TranslateProgresive(int joystickValue)
        {
            int m = joystickValue - Convert.ToInt32(this.deviceCenter);

            //calculate value
            m = Convert.ToInt32(m * m / this.deviceCenter);

            // Squaring loses the sign, so readings below the center are made negative again.
            if (joystickValue < this.deviceCenter)
                m = m * (-1);

            if (this.reversed) m = m * (-1);

            // A zero MinValue scales over the whole device range; otherwise each side scales by
            // its own limit over the half range.
            if (this.MinValue == 0)
                return (m * MaxValue / deviceMax);
            else
            {
                if (m < 0)
                    return ((-1) * m * MinValue / deviceCenter);
                else
                    return (m * MaxValue / deviceCenter);
            }
        }

        /// <summary>
        /// Earlier mapping variant: the same clamp, deadzone and one-sided path as Translate, but
        /// on the two-sided path the curve is applied to the offset from the center and the side is
        /// tested again after smoothing; it has no NaN guard and no INT rounding.
        /// </summary>
        public double TranslateOld(int joystickValue)
        {
            //if progresive, use specific calculation
            if (progressive)
                return TranslateProgresive(joystickValue);

            double retval = 0;
            double value = joystickValue;
            //we need to adjust the joystick value to the reversed range if we are in the reverse mode.
            //so instead of having 0-65000 we need to have 65000-0
            if (reversed)
                value = Math.Abs(value - deviceMax);

            //Then we adjust the value based on margins
            if (value > (deviceMax - Math.Abs(rightMargin)))
            {
                value = deviceMax - Math.Abs(rightMargin);
            }
            else
                if (value < Math.Abs(leftMargin))
            {
                value = Math.Abs(leftMargin);
            }

            // Span that the one-sided mapping divides by, taken from deviceMax and both margins.
            double range = deviceMax - leftMargin + rightMargin;

            //Adjust the value wif its inside the deadzone territory
            if (Math.Abs(value - deviceCenter) < (deadzone / 2)) value = deviceCenter;

            //if we are working on the bottom part of the axis, make sure you keep movement alive
            if (MinValue >= 0 || ((MinValue < 0) && (MaxValue < 0)) || isSlider)
            {
                //if we need some smooming for the reaction...
                if (curve)
                    value = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/(value - leftMargin), /*power*/Response, /*reverse*/0);

                retval = MinValue + (((value - leftMargin) / range) * (MaxValue - MinValue));
            }
            else
            {
                retval = 0;
                //after smoothing, we need to test if we are off the center now
                if (value >= (deviceCenter + (deadzone / 2)))
                {
                    if (curve)
                        value = deviceCenter + SmoothIt(/* from=*/0, /*to=*/deviceMax + rightMargin - (deviceCenter + (deadzone / 2)), /*val=*/(value - deviceCenter), /*power*/Response, /*reverse*/0);

                    // Smoothing can pull the value back inside the deadzone edge; then retval
                    // stays 0.
                    if (value >= (deviceCenter + (deadzone / 2)))
                    {
                        //we are on the positive side
                        retval = (value - (deviceCenter + (deadzone / 2))) / (deviceMax + rightMargin - (deviceCenter + (deadzone / 2))) * MaxValue;
                    }
                }
                else
                    if (value <= (deviceCenter - (deadzone / 2)))
                {
                    if (curve)
                        value = deviceCenter - SmoothIt(/* from=*/0, /*to=*/deviceCenter - (deadzone / 2), /*val=*/(deviceCenter - (deadzone / 2) - value), /*power*/Response, /*reverse*/0);

                    if (value <= (deviceCenter - (deadzone / 2)))
                    {
                        //we are on the negative side
                        retval = ((deviceCenter - (deadzone / 2)) - value) / ((deviceCenter - (deadzone / 2)) - leftMargin) * MinValue;
                    }
                }
            }


            //limit output value as per max/min
            if (retval < MinValue)
                retval = MinValue;

            if (retval > MaxValue)
                retval = MaxValue;

            return retval;
        }

        /// <summary>
        /// Returns true when the reading is inside the margins, or on the first reading after it
        /// enters a margin; further readings in the margin return false until the value comes back
        /// inside. Example with rightMargin 1000 on the default range: 64000 gives true and sets
        /// the flag, 65000 gives false, then 30000 clears the flag and gives true.
        /// </summary>
        public bool IsInRange(int joystickValue)
        {
            double value = joystickValue;

            //we need to adjust the joystick value to the reversed range if we are in the reverse mode.
            //so instead of having 0-65000 we need to have 65000-0
            if (reversed)
                value = Math.Abs(value - deviceMax);

            //Check if value is not on the margin

            if (value > (deviceMax - Math.Abs(rightMargin)))
            {
                // Only the first reading in a margin reports true; later ones report false until
                // the value returns.
                if (!isOutOfRange)          // very flag us only once for the event
                {
                    isOutOfRange = true;
                    return true;
                }
                return false;
            }
            else
                if (value < Math.Abs(leftMargin))
            {
                if (!isOutOfRange)              // very flag us only once for the event
                {
                    isOutOfRange = true;
                    return true;
                }
                return false;
            }
            // Back inside the live range, the flag is cleared so a later exit is reported again.
            isOutOfRange = false;
            return true;
        }

        /// <summary>
        /// Main conversion from a raw reading to the output value: mirror if reversed, clamp to the
        /// margins, snap to the center inside the deadzone, then map one-sided or two-sided,
        /// optionally curved, and finally clamp and round. Example with the default range, MinValue
        /// -16383, MaxValue 16383, deadzone 1000, no margins or curve, INT output: input 49151
        /// takes the two-sided branch, 16384/32768*16383 = 8191.5, rounded to 8192.
        /// </summary>
        public double Translate(int joystickValue)
        {
            //if progresive, use specific calculation
            if (progressive)
                return TranslateProgresive(joystickValue);

            double retval = 0;
            double value = joystickValue;

            //we need to adjust the joystick value to the reversed range if we are in the reverse mode.
            //so instead of having 0-65000 we need to have 65000-0
            if (reversed)
                value = Math.Abs(value - deviceMax);

            //Then we adjust the value based on margins
            if (value > (deviceMax - Math.Abs(rightMargin)))
            {
                value = deviceMax - Math.Abs(rightMargin);
            }
            else
                if (value < Math.Abs(leftMargin))
            {
                value = Math.Abs(leftMargin);
            }

            double range = deviceMax - leftMargin + rightMargin;

            //Adjust the value wif its inside the deadzone territory
            if (Math.Abs(value - deviceCenter) < (deadzone / 2)) value = deviceCenter;

            //if we are working on the bottom part of the axis, make sure you keep movement alive
            if (MinValue >= 0 || ((MinValue < 0) && (MaxValue < 0)) || isSlider)
            {
                //if we need some smooming for the reaction...
                if (curve)
                    value = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/(value - leftMargin), /*power*/Response, /*reverse*/0);

                // Offset from the left margin as a fraction of range, spread over
                // MinValue..MaxValue.
                retval = MinValue + (((value - leftMargin) / range) * (MaxValue - MinValue));
            }
            else
            {
                retval = 0;
                //after smoothing, we need to test if we are off the center now
                if (nonlineardeadzone)
                {
                    // Measures travel from the deadzone edge, so the output grows from zero there.
                    // Example with deadzone 1000 and input 49151: range 31768, newValue 15884,
                    // exactly half of it, so the output is 0.5*MaxValue.
                    if (value >= (deviceCenter + (deadzone / 2)))
                    {
                        range = (deviceMax + rightMargin) - deviceCenter - deadzone;
                        double newValue = value - deviceCenter - (deadzone / 2);
                        if (curve)
                            newValue = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/newValue, /*power*/Response, /*reverse*/0);
                        retval = newValue / range * MaxValue;
                    }
                    else
                        if (value <= (deviceCenter - (deadzone / 2)))
                    {
                        range = deviceCenter - (deadzone / 2) - leftMargin;
                        double newValue = (deviceCenter - (deadzone / 2) - value);
                        if (curve)
                            newValue = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/newValue, /*power*/Response, /*reverse*/0);
                        // MinValue is negative on this path, so a positive fraction times MinValue
                        // gives the negative output.
                        retval = newValue / range * MinValue;
                    }
                }
                else
                {

                    // Measures travel from the center itself, so just past the deadzone edge the
                    // output already has the value for that offset, for example 500/32768 of
                    // MaxValue with deadzone 1000.
                    if (value >= (deviceCenter + (deadzone / 2)))
                    {
                        range = (deviceMax + rightMargin) - deviceCenter;
                        double newValue = value - deviceCenter;
                        if (curve)
                            newValue = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/newValue, /*power*/Response, /*reverse*/0);
                        retval = newValue / range * MaxValue;
                    }
                    else
                        if (value <= (deviceCenter - (deadzone / 2)))
                    {
                        range = deviceCenter - leftMargin;
                        double newValue = (deviceCenter - value);
                        if (curve)
                            newValue = SmoothIt(/* from=*/0, /*to=*/range, /*val=*/newValue, /*power*/Response, /*reverse*/0);
                        // Inside the deadzone neither side matches and retval stays 0.
                        retval = newValue / range * MinValue;
                    }
                }
            }


            // retval can be Nan, so we need to avoid it to be sent to simconnect causing an exception
            if (Double.IsNaN(retval))
                retval = 0;


            //limit output value as per max/min
            if (retval < MinValue)
                retval = MinValue;

            if (retval > MaxValue)
                retval = MaxValue;

            //round return if type = int
            if (outputType == OUTPUT_TYPE.INT)
                retval = Math.Round(retval);

            return retval;
        }

        /// <summary>
        /// Odd-symmetric power curve: the sign of val is kept and its magnitude is shaped. Example:
        /// max 100, val -50, power 2 gives -25.
        /// </summary>
        private double SmoothIt(double max, double val, double power)
        {
            if (val < 0)
                return ((-1) * Math.Pow(((-1 * val) / max), power) * max);
            else
                return (Math.Pow(val / max, power) * max);
        }

        /// <summary>
        /// With reverse 0 this maps val in from..to to ((val-from)/interval)^power*interval + from,
        /// so both ends stay fixed and power 1 is the identity; all calls in this class pass
        /// reverse 0.
        /// </summary>
        private double SmoothIt(double from, double to, double val, double power, int reverse)
        {
            double interval = to - from;

            if (reverse == 1)
                return (Math.Pow(((val - from) / interval) - 1, power) + 1) * interval + from;
            else
                return (Math.Pow((val - from) / interval, power) * interval) + from;
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool TriggerMode
        {
            // Any trigger direction other than NONE makes the axis act as a trigger instead of a
            // continuous axis.
            get { return (this.triggerDir != TRIGGER_DIRECTION.NONE); }
        }

        /// <summary>
        /// Copies the mapping settings onto a new device range and scales the deadzone to it:
        /// 1000/65535*deviceMax with the parameter deviceMax, so a 0..1023 device gets 16. Bound
        /// ids, default limits, trigger settings, keys and virtual outputs are not carried over.
        /// </summary>
        public FlightSimAxis CloneTo(int deviceMin, int deviceCenter, int deviceMax)
        {
            // Unlike the rest of the method, this line changes the source axis: a zero deviceMax
            // gets the default range.
            if (this.deviceMax == 0) { this.deviceMin = 0; this.deviceCenter = 32767; this.deviceMax = 65535; }

            return new FlightSimAxis()
            {
                Label = this.Label,
                SimulatorVariableName = this.SimulatorVariableName,
                SimulatorVariableUnit = this.SimulatorVariableUnit,
                SimulatorEventName = this.SimulatorEventName,
                ScriptVariableName = this.ScriptVariableName,
                MsfsInputEventName = this.MsfsInputEventName,
                MinValue = this.MinValue,
                MaxValue = this.MaxValue,
                curve = this.curve,
                Response = this.Response,
                reversed = this.reversed,
                onChangeOnly = this.onChangeOnly,
                outputType = this.outputType,
                progressive = this.progressive,
                deadzone = Convert.ToInt32(1000.0 / 65535.0 * deviceMax),
                nonlineardeadzone = this.nonlineardeadzone,
                deviceMin = deviceMin,
                deviceCenter = deviceCenter,
                deviceMax = deviceMax,
                leftMargin = this.leftMargin,
                rightMargin = this.rightMargin,
                isSlider = this.isSlider
            };
        }

        /// <summary>
        /// Full copy including the bound ids and trigger settings; key lists get new List instances
        /// and each virtual output is copied through its own Clone, so editing the copy does not
        /// change this axis. Runtime flags such as lastValue and isOutOfRange start fresh.
        /// </summary>
        public FlightSimAxis Clone()
        {
            if (this.deviceMax == 0) { this.deviceMin = 0; this.deviceCenter = 32767; this.deviceMax = 65535; }
            FlightSimAxis newAxis = new FlightSimAxis();
            newAxis.Label = this.Label;
            newAxis.SimulatorVariableName = this.SimulatorVariableName;
            newAxis.SimulatorVariableUnit = this.SimulatorVariableUnit;
            newAxis.SimulatorEventName = this.SimulatorEventName;
            newAxis.ScriptVariableName = this.ScriptVariableName;
            newAxis.MsfsInputEventName = this.MsfsInputEventName;
            newAxis.MinValue = this.MinValue;
            newAxis.MaxValue = this.MaxValue;
            newAxis.DefMinValue = this.DefMinValue;
            newAxis.DefMaxValue = this.DefMaxValue;
            newAxis.curve = this.curve;
            newAxis.isSlider = this.isSlider;
            newAxis.Response = this.Response;
            newAxis.deviceMin = this.deviceMin;
            newAxis.deviceMax = this.deviceMax;
            newAxis.deviceCenter = this.deviceCenter;
            newAxis.leftMargin = this.leftMargin;
            newAxis.rightMargin = this.rightMargin;
            newAxis.deadzone = this.deadzone;
            newAxis.nonlineardeadzone = this.nonlineardeadzone;
            newAxis.reversed = this.reversed;
            newAxis.progressive = this.progressive;
            newAxis.onChangeOnly = this.onChangeOnly;
            newAxis.outputType = this.outputType;
            newAxis.attachedDefinition = this.attachedDefinition;
            newAxis.attachedEvent = this.attachedEvent;
            newAxis.triggerDir = this.triggerDir;
            newAxis.triggerRepeat = this.triggerRepeat;
            if (this.vkModifiers != null)
            {
                newAxis.vkModifiers = new List<VirtualKey>();
                newAxis.vkModifiers.AddRange(this.vkModifiers);
            }
            if (this.vkKeys != null)
            {
                newAxis.vkKeys = new List<VirtualKey>();
                newAxis.vkKeys.AddRange(this.vkKeys);
            }
            if (this.vButton != null)
                newAxis.vButton = this.vButton.Clone();
            if (this.vAxis != null)
                newAxis.vAxis = this.vAxis.Clone();
            if (this.vGEmButton != null)
                newAxis.vGEmButton = this.vGEmButton.Clone();
            if (this.vGEmAxis != null)
                newAxis.vGEmAxis = this.vGEmAxis.Clone();
            if (this.vMouseButton != null)
                newAxis.vMouseButton = this.vMouseButton.Clone();
            if (this.vMouseAxis != null)
                newAxis.vMouseAxis = this.vMouseAxis.Clone();

            return newAxis;
        }

        /// <summary>
        /// Overwrites every setting of this axis with the other axis's values, bound ids included.
        /// </summary>
        public void Merge(FlightSimAxis other)
        {
            //copy settings coming from the globalaxis
            this.Label                   = other.Label;
            this.SimulatorVariableName   = other.SimulatorVariableName;
            this.SimulatorVariableUnit   = other.SimulatorVariableUnit;
            this.SimulatorEventName      = other.SimulatorEventName;
            this.ScriptVariableName      = other.ScriptVariableName;
            this.MsfsInputEventName      = other.MsfsInputEventName;
            this.MinValue                = other.MinValue;
            this.MaxValue                = other.MaxValue;
            this.DefMinValue             = other.DefMinValue;
            this.DefMaxValue             = other.DefMaxValue;
            this.curve                   = other.curve;
            this.isSlider                = other.isSlider;
            this.Response                = other.Response;
            this.deviceMin               = other.deviceMin;
            this.deviceMax               = other.deviceMax;
            this.deviceCenter            = other.deviceCenter;
            this.leftMargin              = other.leftMargin;
            this.rightMargin             = other.rightMargin;
            this.deadzone                = other.deadzone;
            this.nonlineardeadzone       = other.nonlineardeadzone;
            this.reversed                = other.reversed;
            this.progressive             = other.progressive;
            this.onChangeOnly            = other.onChangeOnly;
            this.outputType              = other.outputType;
            this.attachedDefinition      = other.attachedDefinition;
            this.attachedEvent           = other.attachedEvent;
            this.triggerDir              = other.triggerDir;
            this.triggerRepeat           = other.triggerRepeat;
            // When the other axis has no list, this axis keeps its own list unchanged instead of
            // being cleared.
            if (other.vkKeys != null)
            {
                this.vkKeys = new List<VirtualKey>();
                this.vkKeys.AddRange(other.vkKeys);
            }
            if (other.vkModifiers != null)
            {
                this.vkModifiers = new List<VirtualKey>();
                this.vkModifiers.AddRange(other.vkModifiers);
            }
            // The virtual outputs are assigned by reference, so both axes then hold the same
            // objects.
            this.vButton                 = other.vButton;
            this.vAxis                   = other.vAxis;
            this.vGEmButton              = other.vGEmButton;
            this.vGEmAxis                = other.vGEmAxis;
            this.vMouseButton            = other.vMouseButton;
            this.vMouseAxis              = other.vMouseAxis;
        }

        /// <summary>
        /// Builds a new axis whose target, output limits, device range and bound ids come from this
        /// axis, and whose response, margins, deadzone, triggers, keys and virtual outputs come
        /// from other; the virtual outputs stay shared with other by reference.
        /// </summary>
        public FlightSimAxis CloneMerge(FlightSimAxis other)
        {
            if (this.deviceMax == 0) { this.deviceMin = 0; this.deviceCenter = 32767; this.deviceMax = 65535; }
            FlightSimAxis newAxis        = new FlightSimAxis();
            newAxis.Label                = this.Label;
            newAxis.SimulatorVariableName= this.SimulatorVariableName;
            newAxis.SimulatorVariableUnit= this.SimulatorVariableUnit;
            newAxis.SimulatorEventName   = this.SimulatorEventName;
            newAxis.ScriptVariableName   = this.ScriptVariableName;
            newAxis.MsfsInputEventName   = this.MsfsInputEventName;
            newAxis.MinValue             = this.MinValue;
            newAxis.MaxValue             = this.MaxValue;
            newAxis.DefMinValue          = this.DefMinValue;
            newAxis.DefMaxValue          = this.DefMaxValue;
            newAxis.curve                = other.curve;
            newAxis.isSlider             = this.isSlider;
            newAxis.Response             = other.Response;
            newAxis.deviceMin            = this.deviceMin;
            newAxis.deviceMax            = this.deviceMax;
            newAxis.deviceCenter         = this.deviceCenter;
            newAxis.leftMargin           = other.leftMargin;
            newAxis.rightMargin          = other.rightMargin;
            newAxis.deadzone             = other.deadzone;
            newAxis.nonlineardeadzone    = other.nonlineardeadzone;
            newAxis.reversed             = other.reversed;
            newAxis.progressive          = other.progressive;
            newAxis.onChangeOnly         = other.onChangeOnly;
            newAxis.outputType           = other.outputType;
            newAxis.attachedDefinition   = this.attachedDefinition;
            newAxis.attachedEvent        = this.attachedEvent;
            newAxis.triggerDir           = other.triggerDir;
            newAxis.triggerRepeat        = other.triggerRepeat;
            if (other.vkModifiers != null)
            {
                newAxis.vkModifiers      = new List<VirtualKey>();
                newAxis.vkModifiers.AddRange(other.vkModifiers);
            }
            if (other.vkKeys != null)
            {
                newAxis.vkKeys           = new List<VirtualKey>();
                newAxis.vkKeys.AddRange(other.vkKeys);
            }
            newAxis.vButton              = other.vButton;
            newAxis.vAxis                = other.vAxis;
            newAxis.vGEmButton           = other.vGEmButton;
            newAxis.vGEmAxis             = other.vGEmAxis;
            newAxis.vMouseButton         = other.vMouseButton;
            newAxis.vMouseAxis           = other.vMouseAxis;

            return newAxis;
        }

        public int CompareTo(FlightSimAxis other)
        {
            // Sorting by Label; a null Label on this axis throws.
            return (Label.CompareTo(other.Label));
        }

        
        /// <summary>
        /// Also creates missing key lists as a side effect, so HasModifiers and the Get methods
        /// find non-null lists afterwards.
        /// </summary>
        public bool HasVirtualKey()
        {
            if (vkModifiers is null)
                vkModifiers = new List<VirtualKey>();
            if (vkKeys is null)
                vkKeys = new List<VirtualKey>();
            return (vkModifiers.Count > 0 || vkKeys.Count > 0 || vGEmButton != null || vButton != null || vMouseButton != null);
        }

        public bool HasVirtualAxis()
        {
            return (vGEmAxis != null || vAxis != null || vMouseAxis != null);
        }

        public List<VirtualKey> GetVirtualKeys()
        {
            return vkKeys;
        }
        public List<VirtualKey> GetVirtualModifiers()
        {
            return vkModifiers;
        }

        /// <summary>
        /// Needs a non-null vkModifiers, which HasVirtualKey or AddVirtualModifier ensure;
        /// otherwise reading it throws.
        /// </summary>
        public bool HasModifiers
        {
            get
            {
                if (vkModifiers.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Creates the list on first use and skips a key already present, as judged by
        /// List.Contains, that is, by VirtualKey equality.
        /// </summary>
        public void AddVirtualModifier(Helpers.KeyArgs modifier)
        {
            if (vkModifiers == null)
                vkModifiers = new List<VirtualKey>();
            VirtualKey vKey = new VirtualKey(modifier);
            if (!vkModifiers.Contains(vKey))
                vkModifiers.Add(vKey);
        }

        public void AddVirtualKey(Helpers.KeyArgs key)
        {
            if (vkKeys == null)
                vkKeys = new List<VirtualKey>();
            VirtualKey vKey = new VirtualKey(key);
            if (!vkKeys.Contains(vKey))
                vkKeys.Add(vKey);
        }

        /// <summary>
        /// Empties the lists but keeps them, so callers that read them after this get empty lists,
        /// not null.
        /// </summary>
        public void ClearVirtualKey()
        {
            vkModifiers?.Clear();
            vkKeys?.Clear(); 
        }

        public void InitLastValue()
        {
            // A sentinel, so the next output counts as changed unless it is exactly -999999.
            lastValue = -999999;
        }

        [System.Xml.Serialization.XmlIgnore]
        public string DuplicationKey
        { 
            get
            {
                // First non-null of event name, variable name and script variable name; null when
                // all three are null.
                return SimulatorEventName ?? (SimulatorVariableName ?? ScriptVariableName);
            }
        }

        /// <summary>
        /// Text for the assigned keys: known modifiers become words followed by a space, then the
        /// key names are appended without separators; modifiers not in the switch are left out.
        /// Example: LControlKey and LShiftKey with key A give "CTRL SHIFT A".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public String AssignedVirtualKey
        {
            get
            {
                String retval = "";
                if (vkModifiers != null)
                {
                    foreach (VirtualKey vKey in vkModifiers)
                    {
                        switch ((Keys)vKey.vkCode)
                        {
                            case Keys.LControlKey:
                                retval += "CTRL ";
                                break;
                            case Keys.LMenu:
                            case Keys.Alt:
                                retval += "ALT ";
                                break;
                            case Keys.RMenu:
                                retval += "RALT ";
                                break;
                            case Keys.LShiftKey:
                                retval += "SHIFT ";
                                break;
                            case Keys.LWin:
                                retval += "WIN ";
                                break;
                            default:
                                break;
                        }
                    }
                }
                if (vkKeys != null)
                {
                    foreach (VirtualKey vKey in vkKeys)
                    {
                        switch ((Keys)vKey.vkCode)
                        {
                            case Keys.OemPeriod:
                                retval += "Period";
                                break;
                            case Keys.Oemcomma:
                                retval += "Comma";
                                break;
                            case Keys.Alt:
                                retval += "Alt";
                                break;
                            default:
                                // KeysConverter supplies the key name, for example "A" for Keys.A.
                                retval += converter.ConvertToString((int)vKey.vkCode);
                                break;
                        }
                    }
                }
                // An axis without any listed key reads "None" instead of an empty string.
                if (retval.Length == 0)
                    return "None";
                else
                    return retval;
            }
        }

        /// <summary>
        /// Joins the key text and a short description of each virtual output with "|", for example
        /// "CTRL A|Mouse act " followed by the button; "None" when nothing is assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public String AssignedVirtualEvent
        {
            get
            {
                String retval = AssignedVirtualKey;
                // Clears the "None" placeholder so it does not appear beside real outputs.
                if (retval.Equals("None"))
                    retval = "";
                if (vButton != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    retval += "vJoy dev #" + vButton.deviceId + " " + ((vButton.type == vJoySdk.VJOY_BUTTON_TYPE.BUTTON) ? "btn #" + vButton.buttonId : "pov #" + vButton.buttonId + " dir #" + vButton.povVal);
                }
                if (vAxis != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    // Drops the first 10 characters of the axis enum name.
                    retval += "vJoy dev #" + vAxis.deviceId + " " + ((vAxis.type == vJoySdk.VJOY_AXIS_TYPE.AXIS) ? "axis " + vAxis.axis.ToString().Substring(10) : "pov #" + vAxis.povId);
                }
                if (vGEmButton != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    retval += "X360 btn " + vGEmButton.buttonName;
                }
                if (vGEmAxis != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    retval += "X360 " + ((vGEmAxis.type == ViGEmSdk.VIGEM_AXIS_TYPE.AXIS) ? vGEmAxis.axisName : vGEmAxis.sliderName);
                }
                if (vMouseButton != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    retval += "Mouse act " + vMouseButton.button;
                }
                if (vMouseAxis != null)
                {
                    if (retval.Length > 0)
                        retval += "|";
                    retval += "Mouse axis " + vMouseAxis.type;
                }
                if (retval.Length == 0)
                    return "None";
                else
                    return retval;
            }
        }


    }
}
