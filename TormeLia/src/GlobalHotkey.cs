/*
 * Holds one input binding (a keyboard chord, a joystick button or POV direction, a MIDI event or a
 * voice phrase) together with the sim events, virtual keys and virtual controller buttons it
 * drives, plus the state used while it is held. The Set methods switch the binding to one source
 * kind by putting the unset markers -1, Guid.Empty, NONE or null into the other kinds, and
 * ButtonType reads those markers back to decide which kind is active. Clear copies the binding
 * into the old fields before blanking it so Reset can put it back. Register and Unregister map the
 * key chord into a SimConnect input group when isSimKey is set. PrepareClick, Clicked, Released,
 * RepeatNow and Expired make up the press cycle, and the Assigned and AssignmentId properties
 * derive display text and lookup keys from the same fields.
 */
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;
using TormeLia.vJoySdk;
using TormeLia.ViGEmSdk;
using TormeLia.vMouseSdk;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;

namespace TormeLia
{
    /// <summary>
    /// Members marked XmlIgnore are runtime or undo state and are left out when the hotkey is
    /// written by XmlSerializer; the other public fields and properties form the saved profile
    /// entry.
    /// </summary>
    public class GlobalHotkey : IEquatable<GlobalHotkey>
    {
        /// <summary>
        /// The old fields are a snapshot written only by Clear and read back only by Reset; until
        /// Clear runs they keep their type defaults.
        /// </summary>
        [XmlIgnore]
        private List<Keys> oldAssignedKeys;
        [XmlIgnore]
        private Guid oldjoystickGuid;
        [XmlIgnore]
        private string oldjoystickName;
        [XmlIgnore]
        private int oldjoystickButton;
        [XmlIgnore]
        private int oldjoystickPovControl;
        [XmlIgnore]
        private int oldjoystickPovDirection;
        [XmlIgnore]
        public MidiEncoderType oldMidiEncoder;
        [XmlIgnore]
        public int oldMidiChannel;
        [XmlIgnore]
        public int oldMidiDeviceId;
        [XmlIgnore]
        public int oldMidiEvent;
        [XmlIgnore]
        public string oldVoiceCommand;
        [XmlIgnore]
        public bool oldEndless;
        [XmlIgnore]
        public bool oldRockerMode;

        public string Label { get; set; }
        /// <summary>
        /// Sim event for the press; when it is null, Register gives no down client event and Action
        /// falls back to upEvent.
        /// </summary>
        public FlightSimEvent downEvent;
        public FlightSimEvent upEvent;
        /// <summary>
        /// RepeatNow can only return true while repeat is 0; any other value, such as the 16384 set
        /// by the init constructor, turns repetition off.
        /// </summary>
        public int repeat;
        /// <summary>
        /// Divisor for non-adaptive repeating: with 3, RepeatNow is true on every third poll. It
        /// also scales the adaptive step through adaptiveDamper.
        /// </summary>
        public int repeatFrequency = 1;
        /// <summary>
        /// Poll counter for RepeatNow: set to 1 by PrepareClick and Clicked, to 0 by Released, and
        /// wrapped back to 1 once it passes 32767.
        /// </summary>
        [XmlIgnore]
        public int repeatCounter;
        public int repeatLimit;
        /// <summary>
        /// Tick value of the last press or release as passed in by the caller; Expired measures its
        /// 100 ms window from here.
        /// </summary>
        [XmlIgnore]
        public long lastTriggerTicks;
        /// <summary>
        /// Guid.Empty means no joystick; ButtonType, the Assigned properties and AssignmentId test
        /// this before reading the button and POV fields.
        /// </summary>
        public Guid joystickGuid;
        public string joystickName;
        /// <summary>
        /// -1 marks joystickButton, joystickPovControl and joystickPovDirection as unset; a POV
        /// binding needs both of the last two at 0 or above.
        /// </summary>
        public int joystickButton;
        public int joystickPovControl;
        public int joystickPovDirection;
        /// <summary>
        /// The MIDI fields are read by the display properties only when midiEncoder is above NONE;
        /// the Set methods store -1 in them for other kinds.
        /// </summary>
        public int midiDeviceId;
        public int midiChannel;
        public int midiEvent;
        public bool endless;
        public bool rockerMode;
        public MidiEncoderType midiEncoder;
        public bool isSimKey;
        public bool isOnOffSwitch;
        public string voiceCommand;
        public GlobalHotkey combinedKey;
        public bool comboSuppressesEvent;
        public bool comboIsToggle;
        public bool longClick;
        public long longClickTimeoutMs;
        public bool fastTurn;
        public long timeoutMs;
        [XmlIgnore]
        public bool deviceAttached;
        [XmlIgnore]
        public bool longClickFired;
        public int skipActuations;
        public bool adaptiveRepeat;
        /// <summary>
        /// Step count for adaptive repeating, reset to 1 by Clicked and raised by RepeatNow as the
        /// hold time grows.
        /// </summary>
        [XmlIgnore]
        public int adaptiveMult;
        /// <summary>
        /// Press time taken from DateTime.Now in Clicked; the start point for the adaptive
        /// hold-time check in RepeatNow.
        /// </summary>
        [XmlIgnore]
        public long firstDownTicks;
        [XmlIgnore]
        public int skipRoll;
        [XmlIgnore]
        public bool fromTemplate;
        [XmlIgnore]
        public ButtonEventControl myControl { get { return (ButtonEventControl)control; } set { control = value; } }
        // Held as object so the hotkey (and the profile holding it) loads without the WPF assemblies, as under Mono in the tests.
        private object control;
        /// <summary>
        /// Keys of the input chord in the order they were added; getSzInputDefinition and
        /// KeyHashCode both depend on that order.
        /// </summary>
        public List<Keys> assignedKeys;
        /// <summary>
        /// Virtual keys and modifiers sent as the action, kept apart from assignedKeys, which
        /// describe the input side.
        /// </summary>
        public List<VirtualKey> vkModifiers;
        public List<VirtualKey> vkKeys;
        public vJoySdk.vJoyButton vButton;
        public ViGEmSdk.viGEmButton vGEmButton;
        public vMouseSdk.vMouseButton vMouseButton;
        /// <summary>
        /// One KeysConverter per hotkey, used to turn Keys values into names for the display
        /// strings and the SimConnect definition.
        /// </summary>
        [XmlIgnore]
        private KeysConverter converter = new KeysConverter();
        /// <summary>
        /// Identity used by Equals; set only through SetHashcode, so two hotkeys compare equal
        /// exactly when these stored values match, whatever their bindings.
        /// </summary>
        [XmlIgnore]
        public int hashcode;
        [XmlIgnore]
        public GlobalHotkey masterHotkey = null;
        /// <summary>
        /// Client event IDs handed out by Register; they stay NOOP until a sim registration assigns
        /// them.
        /// </summary>
        [XmlIgnore]
        public MainWindow.INPUT_EVENTS downEv { get { return (MainWindow.INPUT_EVENTS)downInputEvent; } set { downInputEvent = (int)value; } }
        [XmlIgnore]
        public MainWindow.INPUT_EVENTS upEv { get { return (MainWindow.INPUT_EVENTS)upInputEvent; } set { upInputEvent = (int)value; } }
        // Held as int for the same reason as myControl.
        private int downInputEvent = (int)MainWindow.INPUT_EVENTS.NOOP, upInputEvent = (int)MainWindow.INPUT_EVENTS.NOOP;

        public int ControlLayer { get; set; }
        [XmlIgnore]
        public bool LayerExclusive { get; set; }

        /// <summary>
        /// Public parameterless constructor for XmlSerializer; it leaves assignedKeys and the
        /// virtual key lists null. SetKey, Clear, HasVirtualKey and Clone allow for that, while
        /// SetJoystick, SetMidiEvent, SetVoiceCommand, Reset and the Assigned properties expect
        /// assignedKeys to exist.
        /// </summary>
        public GlobalHotkey()
        {

        }

        /// <summary>
        /// The flag is not read; this overload builds an empty hotkey with non-null lists and
        /// repeating turned off through repeat = 16384.
        /// </summary>
        public GlobalHotkey(bool init)
        {
            repeat = 16384;
            assignedKeys = new List<Keys>();
            vkModifiers = new List<VirtualKey>();
            vkKeys = new List<VirtualKey>();
        }

        /// <summary>
        /// Stores every source field as given, so the caller decides which kind is active; Clone
        /// uses it to copy those fields in one step before filling in the rest.
        /// </summary>
        public GlobalHotkey(int repeat, int skipActuations, Guid joyGuid, string joyName, int joyButton, int joyPovControl, int joyPovDirection, int midiDevice, int midiChannel, int midiEvent, MidiEncoderType midiEncoder, string voiceCommand, bool endless, bool rockerMode, bool isSimKey)
        {
            this.repeat = repeat;
            this.joystickGuid = joyGuid;
            this.joystickName = joyName;
            this.joystickButton = joyButton;
            this.joystickPovControl = joyPovControl;
            this.joystickPovDirection = joyPovDirection;
            this.midiDeviceId = midiDevice;
            this.midiChannel = midiChannel;
            this.midiEvent = midiEvent;
            this.midiEncoder = midiEncoder;
            this.voiceCommand = voiceCommand;
            this.endless = endless;
            this.rockerMode = rockerMode;
            this.isSimKey = isSimKey;
            this.skipActuations = skipActuations;
            assignedKeys = new List<Keys>();
            vkModifiers = new List<VirtualKey>();
            vkKeys = new List<VirtualKey>();
        }

        /// <summary>
        /// Adds a key to the chord rather than replacing it, so successive calls build combinations
        /// such as Ctrl then A, and a key already present is ignored. Joystick and MIDI fields are
        /// reset only when they are set, and joystickName is left as it was.
        /// </summary>
        public void SetKey(Keys key)
        {
            if (joystickButton >= 0 || joystickPovControl >= 0)
            {
                joystickGuid = Guid.Empty;
                joystickButton = -1;
                joystickPovControl = -1;
                joystickPovDirection = -1;
            }
            if (midiEncoder > MidiEncoderType.NONE)
            {
                midiDeviceId = -1;
                midiChannel = -1;
                midiEvent = -1;
                midiEncoder = MidiEncoderType.NONE;
                endless = false;
                rockerMode = false;
            }
            if (voiceCommand != null)
            {
                voiceCommand = null;
            }
            if (assignedKeys == null)
            {
                assignedKeys = new List<Keys>();
            }
            if (!assignedKeys.Contains(key))
                assignedKeys.Add(key);
        }

        /// <summary>
        /// Empties the binding while keeping an undo copy. The order matters: the snapshot comes
        /// first, then Unregister runs while isSimKey and assignedKeys still hold their values,
        /// because it rebuilds the SimConnect definition from the keys, and only then are the
        /// fields blanked. isSimKey is not part of the snapshot, so Reset does not bring it back.
        /// </summary>
        public void Clear()
        {
            if (assignedKeys == null)
            {
                assignedKeys = new List<Keys>();
            }
            // A new list holds the snapshot because assignedKeys is cleared in place below;
            // sharing the same list would empty the copy as well.
            oldAssignedKeys = new List<Keys>();
            oldAssignedKeys.AddRange(assignedKeys);
            oldjoystickGuid = joystickGuid;
            oldjoystickName = joystickName;
            oldjoystickButton = joystickButton;
            oldjoystickPovControl = joystickPovControl;
            oldjoystickPovDirection = joystickPovDirection;
            oldMidiDeviceId = midiDeviceId;
            oldMidiChannel = midiChannel;
            oldMidiEvent = midiEvent;
            oldMidiEncoder = midiEncoder;
            oldEndless = endless;
            oldRockerMode = rockerMode;
            oldVoiceCommand = voiceCommand;
            Unregister();
            isSimKey = false;
            assignedKeys.Clear();
            joystickGuid = Guid.Empty;
            joystickName = "";
            joystickButton = -1;
            joystickPovControl = -1;
            joystickPovDirection = -1;
            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
            midiEncoder = MidiEncoderType.NONE;
            endless = false;
            rockerMode = false;
            voiceCommand = null;
            // isSimKey is cleared only after Unregister has removed any sim
            // registration.
            skipActuations = 0;
        }

        /// <summary>
        /// Binds a joystick button and drops keys, POV, MIDI and voice. assignedKeys must already
        /// exist, since it is cleared without a null check.
        /// </summary>
        public void SetJoystick(Guid guid, string joyName, int buttonIndex, bool isOnOffSwitch)
        {
            assignedKeys.Clear();
            joystickGuid = guid;
            joystickName = joyName;
            joystickButton = buttonIndex;
            this.isOnOffSwitch = isOnOffSwitch;

            joystickPovControl = -1;
            joystickPovDirection = -1;
            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
            midiEncoder = MidiEncoderType.NONE;
            voiceCommand = null;
            endless = false;
            rockerMode = false;
        }

        /// <summary>
        /// POV variant: stores the POV index and direction and sets joystickButton to -1, because
        /// ButtonType, the Assigned properties and AssignmentEquals check the button before the
        /// POV.
        /// </summary>
        public void SetJoystick(Guid guid, string joyName, int povIndex, int povDirection, bool isOnOffSwitch)
        {
            assignedKeys.Clear();
            joystickGuid = guid;
            joystickName = joyName;
            joystickButton = -1;
            joystickPovControl = povIndex;
            joystickPovDirection = povDirection;
            this.isOnOffSwitch = isOnOffSwitch;

            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
            voiceCommand = null;
            endless = false;
            rockerMode = false;
            midiEncoder = MidiEncoderType.NONE;
        }

        /**
         * midi events
         * */
        public void SetMidiEvent(int midiDevice, int midiChannel, int midiEvent, MidiEncoderType midiEncoder, bool endless, bool rockerMode)
        {
            // Binds a MIDI event, with the joystick fields set to their unset markers and the name
            // blanked. ButtonType reports MIDI only when midiEncoder is not NONE, so passing NONE
            // here leaves what ButtonType reads as an empty keyboard binding.
            assignedKeys.Clear();
            joystickGuid = Guid.Empty;
            joystickName = "";
            joystickButton = -1;
            joystickPovControl = -1;
            joystickPovDirection = -1;
            this.midiDeviceId = midiDevice;
            this.midiChannel = midiChannel;
            this.midiEvent = midiEvent;
            this.midiEncoder = midiEncoder;
            this.endless = endless;
            this.rockerMode = rockerMode;
            voiceCommand = null;
        }

        /**
         * voice commands
         * */
        public void SetVoiceCommand(string voiceCommand)
        {
            // midiEncoder keeps whatever value it had; ButtonType and the Assigned properties
            // check voiceCommand first, so a non-null command takes precedence over the encoder.
            assignedKeys.Clear();
            joystickGuid = Guid.Empty;
            joystickName = "";
            joystickButton = -1;
            joystickPovControl = -1;
            joystickPovDirection = -1;
            midiDeviceId = -1;
            midiChannel = -1;
            midiEvent = -1;
            endless = false;
            rockerMode = false;
            this.voiceCommand = voiceCommand;
        }

        /// <summary>
        /// Decides the kind in a fixed order: a non-null voiceCommand first; then, with no
        /// joystick, MIDI if an encoder is set and keyboard otherwise; then a joystick with a
        /// button or a full POV. A joystick Guid with neither falls back to keyboard when keys
        /// exist and to MIDI when none do. Most of the class branches on this value.
        /// </summary>
        public BUTTON_TYPE ButtonType
        {
            get
            {
                if (voiceCommand != null)
                    return BUTTON_TYPE.VOICE;
                if (joystickGuid.Equals(Guid.Empty))
                {
                    if (midiEncoder == MidiEncoderType.NONE)
                        return BUTTON_TYPE.KEYBOARD;
                    return BUTTON_TYPE.MIDI;
                }
                else
                {
                    if (joystickButton >= 0 || (joystickPovDirection >= 0 && joystickPovControl >= 0))
                        return BUTTON_TYPE.JOYSTICK;
                    if (assignedKeys.Count > 0)
                        return BUTTON_TYPE.KEYBOARD;
                    return BUTTON_TYPE.MIDI;
                }
            }
        }
        /// <summary>
        /// Restores the snapshot taken by Clear, keys included; without an
        /// earlier Clear the old fields hold their defaults.
        /// </summary>
        public void Reset()
        {
            // assignedKeys is refilled in place, so any code holding the list reference sees the
            // restored keys.
            assignedKeys.Clear();
            if (oldAssignedKeys != null)
                assignedKeys.AddRange(oldAssignedKeys);
            joystickGuid = oldjoystickGuid;
            joystickName = oldjoystickName;
            joystickButton = oldjoystickButton;
            joystickPovControl = oldjoystickPovControl;
            joystickPovDirection = oldjoystickPovDirection;
            midiDeviceId = oldMidiDeviceId;
            midiChannel = oldMidiChannel;
            midiEvent = oldMidiEvent;
            midiEncoder = oldMidiEncoder;
            endless = oldEndless;
            rockerMode = oldRockerMode;
            voiceCommand = oldVoiceCommand;
        }
        /// <summary>
        /// Builds the full label. A joystick binding returns early with its name; otherwise the
        /// keys are joined with single spaces, " (Sim)" is appended for sim keys, and a voice
        /// command or a MIDI encoder then replaces the whole text. For keys [LControlKey, A] with
        /// isSimKey set, the result is the two converter names separated by a space, followed by "
        /// (Sim)".
        /// </summary>
        [XmlIgnore]
        public string Assigned
        {
            get
            {
                if (!joystickGuid.Equals(Guid.Empty))
                {
                    if (joystickButton >= 0)
                        return joystickName + " Button <" + joystickButton + ">";
                    else if (joystickPovControl >= 0 && joystickPovDirection >= 0)
                        return joystickName + " POV <" + joystickPovControl + "> DIR <" + joystickPovDirection + ">";
                }
                string result = "";
                if (assignedKeys.Count > 0)
                {
                    foreach (Keys key in assignedKeys)
                    {
                        // Comma, period and Alt get fixed names; every other key uses the
                        // KeysConverter text.
                        switch (key)
                        {
                            case Keys.Oemcomma:
                                result += "Comma";
                                break;
                            case Keys.OemPeriod:
                                result += "Period";
                                break;
                            case Keys.Alt:
                                result += "Alt";
                                break;
                            default:
                                result += converter.ConvertToString(key);
                                break;
                        }
                        result += " ";
                    }
                    // Count is above zero here, so at least one space was appended and Length - 1
                    // is never negative; this cuts off the trailing separator.
                    result = result.Substring(0, result.Length - 1);
                }
                if (isSimKey)
                {
                    result += " (Sim)";
                }
                if (voiceCommand != null)
                {
                    result = voiceCommand;
                }
                else if (midiEncoder > MidiEncoderType.NONE)
                {
                    // MainWindow.Instance must be set for MIDI labels, since the device name is
                    // looked up there.
                    result = MainWindow.Instance.GetMidiDeviceName(midiDeviceId) +
                    " CHN: " + midiChannel +
                    " EVT: " + midiEvent + " " + midiEncoder.ToString();
                }
                return result;
            }
        }
        /// <summary>
        /// Same rules as Assigned but without the device part: no joystick name and no MIDI device
        /// name, so it pairs with AssignedDevice.
        /// </summary>
        [XmlIgnore]
        public string AssignedButton
        {
            get
            {
                if (!joystickGuid.Equals(Guid.Empty))
                {
                    if (joystickButton >= 0)
                        return "Button <" + joystickButton + ">";
                    else if (joystickPovControl >= 0 && joystickPovDirection >= 0)
                        return "POV <" + joystickPovControl + "> DIR <" + joystickPovDirection + ">";
                }
                string result = "";
                if (assignedKeys.Count > 0)
                {
                    foreach (Keys key in assignedKeys)
                    {
                        switch (key)
                        {
                            case Keys.Oemcomma:
                                result += "Comma";
                                break;
                            case Keys.OemPeriod:
                                result += "Period";
                                break;
                            case Keys.Alt:
                                result += "Alt";
                                break;
                            default:
                                result += converter.ConvertToString(key);
                                break;
                        }
                        result += " ";
                    }
                    result = result.Substring(0, result.Length - 1);
                }
                if (isSimKey)
                {
                    result += " (Sim)";
                }
                if (voiceCommand != null)
                {
                    result = voiceCommand;
                }
                else if (midiEncoder > MidiEncoderType.NONE)
                {
                    result =
                    "CHN: " + midiChannel +
                    " EVT: " + midiEvent + " " + midiEncoder.ToString();
                }
                return result;
            }
        }
        /// <summary>
        /// Device half of the label: the joystick name with its Guid, "Keyboard" when keys exist,
        /// "Voice", or the MIDI device name with its id. Later checks overwrite earlier ones, so a
        /// voice command or an active encoder takes precedence over keys.
        /// </summary>
        [XmlIgnore]
        public string AssignedDevice
        {
            get
            {
                if (!joystickGuid.Equals(Guid.Empty))
                {
                    if (joystickButton >= 0)
                        return joystickName + " [" + joystickGuid + "]";
                    else if (joystickPovControl >= 0 && joystickPovDirection >= 0)
                        return joystickName + " [" + joystickGuid + "]";
                }
                string result = "";
                if (assignedKeys.Count > 0)
                {
                    result = "Keyboard";
                }
                if (voiceCommand != null)
                {
                    result = "Voice";
                }
                else if (midiEncoder > MidiEncoderType.NONE)
                {
                    result = MainWindow.Instance.GetMidiDeviceName(midiDeviceId) + " # [" + midiDeviceId + "]";
                }
                return result;
            }
        }

        /// <summary>
        /// The value stored here is all that Equals compares.
        /// </summary>
        public void SetHashcode(int hashCode)
        {
            this.hashcode = hashCode;
        }

        /// <summary>
        /// Maps the key chord into the sim's HOTKEY_GROUP. Unregister runs first, so a repeated
        /// call removes the earlier mapping of the same definition before adding it again. Nothing
        /// is mapped unless isSimKey is set and MainWindow.Instance.Sim.Connect holds a SimConnect
        /// object.
        /// </summary>
        public bool Register()
        {
            Unregister();
            if (isSimKey)
            {
                if (MainWindow.Instance.Sim.Connect is SimConnect sim)
                {
                    // downEv stays NOOP when there is no downEvent, while upEv always takes a
                    // fresh ID. Post-increment hands out IDs not used before: with the counter at
                    // 10 and a downEvent present, downEv gets 10, upEv gets 11, and the counter
                    // ends at 12.
                    downEv = MainWindow.INPUT_EVENTS.NOOP;
                    if (downEvent != null)
                        downEv = MainWindow.Instance.currentHotKeyEvent++;
                    upEv = MainWindow.Instance.currentHotKeyEvent++;
                    sim.MapClientEventToSimEvent(downEv, String.Empty);
                    sim.MapClientEventToSimEvent(upEv, String.Empty);
                    // The chord string from getSzInputDefinition is the input definition; downEv
                    // is sent on press and upEv on release, each with the value 1.
                    sim.MapInputEventToClientEvent(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, getSzInputDefinition(), downEv, 1, upEv, 1, true);
                    sim.AddClientEventToNotificationGroup(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, downEv, true);
                    sim.AddClientEventToNotificationGroup(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, upEv, true);
                    // State 1 switches the input group on; the priority constant is the highest
                    // maskable one.
                    sim.SetInputGroupState(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, 1);
                    sim.SetInputGroupPriority(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST_MASKABLE);
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the input event by its definition string, so it matches what Register added only
        /// while assignedKeys holds the same keys in the same order; Clear depends on calling it
        /// before the keys are wiped.
        /// </summary>
        public void Unregister()
        {
            if (isSimKey)
            {
                if (MainWindow.Instance.Sim.Connect is SimConnect sim)
                {
                    sim.RemoveInputEvent(MainWindow.INPUT_GROUPS.HOTKEY_GROUP, getSzInputDefinition());
                }
            }
        }

        /// <summary>
        /// Builds the SimConnect input definition for the chord: Alt, left Ctrl, left Shift and
        /// left Win are joined with "+" as modifiers in list order, and the last key in the list
        /// gives the final part. For [LControlKey, A] the modifier part is "Ctrl" and A gives "A",
        /// so the result is "Ctrl+A".
        /// </summary>
        public string getSzInputDefinition()
        {
            string result = "";
            string kr = "";
            foreach (Keys key in assignedKeys)
            {
                switch (key)
                {
                    case Keys.Alt:
                        if (result.Length == 0)
                            result = "Alt";
                        else
                            result += "+Alt";
                        break;
                    case Keys.LControlKey:
                        if (result.Length == 0)
                            result = "Ctrl";
                        else
                            result += "+Ctrl";
                        break;
                    case Keys.LShiftKey:
                        if (result.Length == 0)
                            result = "Shift";
                        else
                            result += "+Shift";
                        break;
                    case Keys.LWin:
                        if (result.Length == 0)
                            result = "VK_LWIN";
                        else
                            result += "+VK_LWIN";
                        break;
                }

                // Every key, modifiers included, overwrites kr here, so only the last key in the
                // list reaches the output; keys not named below use the KeysConverter text.
                switch (key)
                {
                    case Keys.Return:
                        kr = "Enter";
                        break;
                    case Keys.Back:
                        kr = "Backspace";
                        break;
                    case Keys.Tab:
                        kr = "Tab";
                        break;
                    case Keys.Space:
                        kr = "Space";
                        break;
                    case Keys.NumPad0:
                        kr = "VK_NUMPAD0";
                        break;
                    case Keys.NumPad1:
                        kr = "VK_NUMPAD1";
                        break;
                    case Keys.NumPad2:
                        kr = "VK_NUMPAD2";
                        break;
                    case Keys.NumPad3:
                        kr = "VK_NUMPAD3";
                        break;
                    case Keys.NumPad4:
                        kr = "VK_NUMPAD4";
                        break;
                    case Keys.NumPad5:
                        kr = "VK_NUMPAD5";
                        break;
                    case Keys.NumPad6:
                        kr = "VK_NUMPAD6";
                        break;
                    case Keys.NumPad7:
                        kr = "VK_NUMPAD7";
                        break;
                    case Keys.NumPad8:
                        kr = "VK_NUMPAD8";
                        break;
                    case Keys.NumPad9:
                        kr = "VK_NUMPAD9";
                        break;
                    case Keys.Oemcomma:
                        kr = "VK_COMMA";
                        break;
                    case Keys.OemPeriod:
                        kr = "VK_PERIOD";
                        break;
                    case Keys.OemMinus:
                        kr = "VK_MINUS";
                        break;
                    case Keys.Oemplus:
                        kr = "VK_PLUS";
                        break;
                    case Keys.OemBackslash:
                        kr = "VK_BACKSLASH";
                        break;
                    case Keys.Add:
                        kr = "VK_ADD";
                        break;
                    case Keys.Subtract:
                        kr = "VK_SUBTRACT";
                        break;
                    case Keys.Divide:
                        kr = "VK_DIVIDE";
                        break;
                    case Keys.Multiply:
                        kr = "VK_MULTIPLY";
                        break;
                    case Keys.Separator:
                        kr = "VK_SEPARATOR";
                        break;
                    default:
                        kr = converter.ConvertToString(key);
                        break;
                }
            }
            // With no modifier, the "+" is left out and only the key name remains.
            result = result + (result.Length > 0 ? "+" : "") + kr;
            return result;
        }

        /// <summary>
        /// True when activeKeys holds exactly as many entries as the chord and contains each of its
        /// first four keys, in any order. An empty chord never matches, and keys are compared by
        /// their Keys value cast to uint.
        /// </summary>
        public bool IsAssignedKeys(List<uint> activeKeys)
        {
            if (assignedKeys.Count != activeKeys.Count || assignedKeys.Count == 0)
                return false;
            if (assignedKeys.Count >= 1 && !activeKeys.Contains((uint)assignedKeys[0]))
                return false;
            if (assignedKeys.Count >= 2 && !activeKeys.Contains((uint)assignedKeys[1]))
                return false;
            if (assignedKeys.Count >= 3 && !activeKeys.Contains((uint)assignedKeys[2]))
                return false;
            if (assignedKeys.Count >= 4 && !activeKeys.Contains((uint)assignedKeys[3]))
                return false;
            return true;
        }

        /// <summary>
        /// A single match is enough, so this tests whether a pressed key belongs to the chord at
        /// all.
        /// </summary>
        public bool ContainsAssignedKey(uint activeKey)
        {
            foreach (Keys key in assignedKeys)
            {
                if (activeKey == (uint)key)
                    return true;
            }
            return false;
        }
        public int GetJoystickButton()
        {
            return joystickButton;
        }
        public int GetJoystickPovControl()
        {
            return joystickPovControl;
        }
        public int GetJoystickPovDirection()
        {
            return joystickPovDirection;
        }
        public Guid GetJoystickGuid()
        {
            return joystickGuid;
        }

        /// <summary>
        /// Deep copy: sim events, combinedKey and the virtual buttons are cloned, and the key lists
        /// are copied into the new lists made by the constructor. Runtime fields such as the
        /// counters, hashcode, myControl and the old snapshot are not carried over, so the copy
        /// starts with their defaults.
        /// </summary>
        public GlobalHotkey Clone()
        {
            GlobalHotkey result = new GlobalHotkey(repeat, skipActuations, joystickGuid, joystickName, joystickButton, joystickPovControl, joystickPovDirection, midiDeviceId, midiChannel, midiEvent, midiEncoder, voiceCommand, endless, rockerMode, isSimKey);
            result.Label = Label;
            result.downEvent = (downEvent != null) ? downEvent.clone() : null;
            result.upEvent = (upEvent != null) ? upEvent.clone() : null;
            result.repeatFrequency = repeatFrequency;
            if (assignedKeys != null)
                result.assignedKeys.AddRange(assignedKeys);
            if (vkKeys != null)
                result.vkKeys.AddRange(vkKeys);
            if (vkModifiers != null)
                result.vkModifiers.AddRange(vkModifiers);
            if (combinedKey != null)
                result.combinedKey = combinedKey.Clone();
            if (vButton != null)
                result.vButton = vButton.Clone();
            if (vGEmButton != null)
                result.vGEmButton = vGEmButton.Clone();
            if (vMouseButton != null)
                result.vMouseButton = vMouseButton.Clone();
            result.comboIsToggle = this.comboIsToggle;
            result.comboSuppressesEvent = this.comboSuppressesEvent;
            result.longClick = this.longClick;
            result.longClickTimeoutMs = this.longClickTimeoutMs;
            result.fastTurn = this.fastTurn;
            result.timeoutMs = this.timeoutMs;
            result.adaptiveRepeat = this.adaptiveRepeat;
            result.repeatLimit = this.repeatLimit;
            result.isOnOffSwitch = this.isOnOffSwitch;
            result.ControlLayer = this.ControlLayer;
            result.LayerExclusive = this.LayerExclusive;
            return result;
        }

        /// <summary>
        /// Tells whether two hotkeys use the same physical input. Different ButtonType values never
        /// match. Joystick buttons compare index and Guid, and POVs compare index, direction and
        /// Guid. Keyboard chords match as sets of equal size in any order. Voice compares the
        /// command text, and MIDI compares device, channel, event and encoder.
        /// </summary>
        public bool AssignmentEquals(GlobalHotkey other)
        {
            if (ButtonType != other.ButtonType)
            {
                return false;
            }
            if (ButtonType == BUTTON_TYPE.JOYSTICK)
            {
                if (joystickButton >= 0)
                {
                    if (joystickButton == other.joystickButton && joystickGuid.Equals(other.joystickGuid))
                    {
                        return true;
                    }
                }
                else
                {
                    if (joystickPovControl >= 0 && joystickPovControl == other.joystickPovControl && joystickPovDirection == other.joystickPovDirection && joystickGuid.Equals(other.joystickGuid))
                    {
                        return true;
                    }
                }
            }
            // Checking Contains in one direction is enough once the counts agree, as long as
            // neither list holds the same key twice, which SetKey prevents.
            if (ButtonType == BUTTON_TYPE.KEYBOARD && assignedKeys.Count == other.assignedKeys.Count)
            {
                foreach (Keys key in assignedKeys)
                {
                    if (!other.assignedKeys.Contains(key))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (ButtonType == BUTTON_TYPE.VOICE && voiceCommand != null && other.voiceCommand != null && voiceCommand.Equals(other.voiceCommand))
                return true;

            if (ButtonType == BUTTON_TYPE.MIDI && midiDeviceId == other.midiDeviceId &&
                midiChannel == other.midiChannel && midiEvent == other.midiEvent && midiEncoder == other.midiEncoder)
                return true;
            return false;
        }

        /// <summary>
        /// Starts a press at the given timestamp without touching the UI: repeatCounter goes to 1
        /// and the long-click flag is cleared.
        /// </summary>
        public void PrepareClick(long timestamp)
        {
            lastTriggerTicks = timestamp;
            repeatCounter = 1;
            longClickFired = false;
        }
        /// <summary>
        /// Records the press for repeating: the counter and the adaptive step go back to 1, and
        /// firstDownTicks takes the current time. The button control is updated only when the
        /// window is not minimized and a control is attached.
        /// </summary>
        public void Clicked(WindowState state, bool findButton)
        {
            repeatCounter = 1;
            adaptiveMult = 1;
            firstDownTicks = DateTime.Now.Ticks;
            if (state != WindowState.Minimized && myControl != null)
                myControl.HandleButtonClick(true, findButton);
        }
        /// <summary>
        /// Ends the press: repeatCounter goes to 0 and the release time is stored for Expired. The
        /// UI update follows the same window and control rules as Clicked.
        /// </summary>
        public void Released(WindowState state, long timestamp, bool findButton)
        {
            longClickFired = false;
            lastTriggerTicks = timestamp;
            repeatCounter = 0;
            if (state != WindowState.Minimized && myControl != null)
                myControl.HandleButtonClick(false, findButton);
        }

        /// <summary>
        /// Polled while the input is held; true means send the action again. Only repeat == 0 can
        /// return true. With adaptiveRepeat, every poll returns true, and adaptiveMult grows once
        /// the hold lasts longer than adaptiveMult × 250 ms × adaptiveDamper (2,500,000 ticks are
        /// 250 ms). Otherwise the counter is tested and then incremented: with repeatFrequency 3
        /// and a start of 1, the polls see 1, 2 and 3, and the third returns true.
        /// </summary>
        [XmlIgnore]
        public bool RepeatNow
        {
            get
            {
                if (repeatCounter > 32767)
                    repeatCounter = 1;   // overflow
                if (repeat == 0)
                {
                    // Integer division: repeatFrequency 4 gives 2 and 3 gives 1, while 1 gives 1
                    // through the explicit case.
                    int adaptiveDamper = repeatFrequency == 1 ? 1 : repeatFrequency / 2;
                    if (adaptiveRepeat)
                    {
                        if (DateTime.Now.Ticks - firstDownTicks > adaptiveMult * 2500000 * adaptiveDamper)
                            adaptiveMult++;
                    }
                    // The || short-circuits, so repeatCounter does not advance while
                    // adaptiveRepeat is on.
                    if (adaptiveRepeat || (repeatCounter++ % repeatFrequency == 0))
                        return true;
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool IsSimKey
        {
            get { return isSimKey; }
            set
            {
                isSimKey = value;
            }
        }

        /// <summary>
        /// Creates any missing list first, so GetVirtualKeys and GetVirtualModifiers return
        /// non-null afterwards. A virtual key, a modifier, or a vJoy, ViGEm or mouse button each
        /// counts.
        /// </summary>
        public bool HasVirtualKey()
        {
            if (vkModifiers == null)
                vkModifiers = new List<VirtualKey>();
            if (vkKeys == null)
                vkKeys = new List<VirtualKey>();
            return vkModifiers.Count > 0 || vkKeys.Count > 0 || vButton != null || vGEmButton != null || vMouseButton != null;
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
        /// Expects vkModifiers to exist, for example after the init constructor or HasVirtualKey.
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
        /// Wraps the key data in a VirtualKey and skips it when an equal one is already listed, as
        /// judged by VirtualKey's own equality.
        /// </summary>
        public void AddVirtualModifier(KeyArgs modifier)
        {
            VirtualKey vkm = new VirtualKey(modifier);
            if (!vkModifiers.Contains(vkm))
                vkModifiers.Add(vkm);
        }

        public void AddVirtualKey(KeyArgs key)
        {
            VirtualKey vk = new VirtualKey(key);
            if (!vkKeys.Contains(vk))
                vkKeys.Add(vk);
        }

        public void ClearVirtualKey()
        {
            if (vkModifiers != null)
                vkModifiers.Clear();
            if (vkKeys != null)
                vkKeys.Clear();
        }

        /// <summary>
        /// Copies the binding and the actions of another hotkey into this one in place. The key
        /// lists get fresh copies, but sim events, combinedKey and virtual buttons are shared
        /// references, not clones. Identity and runtime state (hashcode, myControl, counters,
        /// masterHotkey) stay as they were, as do comboIsToggle and comboSuppressesEvent, and no
        /// sim registration is changed.
        /// </summary>
        public void MergeHotkey(GlobalHotkey other)
        {
            joystickGuid = other.joystickGuid;
            joystickButton = other.joystickButton;
            joystickPovControl = other.joystickPovControl;
            joystickPovDirection = other.joystickPovDirection;
            joystickName = other.joystickName;
            midiDeviceId = other.midiDeviceId;
            midiChannel = other.midiChannel;
            midiEvent = other.midiEvent;
            midiEncoder = other.midiEncoder;
            endless = other.endless;
            rockerMode = other.rockerMode;
            downEvent = other.downEvent;
            upEvent = other.upEvent;
            repeat = other.repeat;
            skipActuations = other.skipActuations;
            adaptiveRepeat = other.adaptiveRepeat;
            repeatLimit = other.repeatLimit;
            repeatFrequency = other.repeatFrequency;
            isSimKey = other.isSimKey;
            isOnOffSwitch = other.isOnOffSwitch;
            combinedKey = other.combinedKey;
            longClick = other.longClick;
            longClickTimeoutMs = other.longClickTimeoutMs;
            fastTurn = other.fastTurn;
            timeoutMs = other.timeoutMs;
            assignedKeys = new List<Keys>();
            assignedKeys.AddRange(other.assignedKeys);
            vkKeys = new List<VirtualKey>();
            vkKeys.AddRange(other.vkKeys);
            vkModifiers = new List<VirtualKey>();
            vkModifiers.AddRange(other.vkModifiers);
            vButton = other.vButton;
            vGEmButton = other.vGEmButton;
            vMouseButton = other.vMouseButton;
            voiceCommand = other.voiceCommand;
            Label = other.Label;
            ControlLayer = other.ControlLayer;
            LayerExclusive = other.LayerExclusive;
        }

        /// <summary>
        /// Compares only the hashcode stored by SetHashcode, not the binding; AssignmentEquals is
        /// the method that compares inputs.
        /// </summary>
        public bool Equals(GlobalHotkey other)
        {
            return this.hashcode == other.hashcode;
        }

        /// <summary>
        /// Label of the first action present, in this order: down event, up event, virtual keys,
        /// vJoy, ViGEm, mouse. An event's DisplayString is used unless it is empty, in which case
        /// its Description is used. Null when nothing is bound.
        /// </summary>
        [XmlIgnore]
        public string Action
        {
            get
            {
                if (downEvent != null)
                    return downEvent.DisplayString != String.Empty ? downEvent.DisplayString : downEvent.Description;
                if (upEvent != null)
                    return upEvent.DisplayString != String.Empty ? upEvent.DisplayString : upEvent.Description;
                if ((vkKeys != null && vkKeys.Count > 0) || (vkModifiers != null && vkModifiers.Count > 0))
                    return "Virtual Key";
                if (vButton != null)
                    return "vJoy button";
                if (vGEmButton != null)
                    return "vGEm button";
                if (vMouseButton != null)
                    return "Virtual mouse button";
                return null;
            }
        }
        /// <summary>
        /// Modifiers come first, each as an upper-case name with a trailing space; modifier codes
        /// not in the switch add nothing. Keys follow with no separator between them. When nothing
        /// is added the text is "None", which AssignedVirtualEvent checks for. For LCTRL plus the
        /// comma key the result is "LCTRL Comma".
        /// </summary>
        [XmlIgnore]
        public string AssignedVirtualKey
        {
            get
            {
                string result = "";
                if (vkModifiers != null)
                {
                    foreach (VirtualKey key in vkModifiers)
                    {
                        switch ((Keys)key.vkCode)
                        {
                            case Keys.ControlKey:
                                result += "CTRL ";
                                break;
                            case Keys.Menu:
                                result += "ALT ";
                                break;
                            case Keys.ShiftKey:
                                result += "SHIFT ";
                                break;
                            case Keys.LControlKey:
                                result += "LCTRL ";
                                break;
                            case Keys.LMenu:
                                result += "LALT ";
                                break;
                            case Keys.LShiftKey:
                                result += "LSHIFT ";
                                break;
                            case Keys.LWin:
                                result += "LWIN ";
                                break;
                            case Keys.RControlKey:
                                result += "RCTRL ";
                                break;
                            case Keys.RMenu:
                                result += "RALT ";
                                break;
                            case Keys.RShiftKey:
                                result += "RSHIFT ";
                                break;
                            case Keys.RWin:
                                result += "RWIN ";
                                break;
                        }
                    }
                }
                if (vkKeys != null)
                {
                    foreach (VirtualKey key in vkKeys)
                    {
                        switch ((Keys)key.vkCode)
                        {
                            case Keys.Oemcomma:
                                result += "Comma";
                                break;
                            case Keys.OemPeriod:
                                result += "Period";
                                break;
                            case Keys.Alt:
                                result += "Alt";
                                break;
                            default:
                                result += converter.ConvertToString((int)key.vkCode);
                                break;
                        }
                    }
                }
                if (result.Length == 0)
                    return "None";
                return result;
            }
        }

        /// <summary>
        /// Joins the virtual key text with the vJoy, ViGEm and mouse parts using "|", first turning
        /// "None" into an empty start so it is not included. A vJoy type of 0 is shown as a button
        /// and any other type as a POV with its value. With only button 5 on vJoy device 1, the
        /// text is "vJoy dev #1 btn #5".
        /// </summary>
        [XmlIgnore]
        public string AssignedVirtualEvent
        {
            get
            {
                string result = AssignedVirtualKey;
                if (result.Equals("None"))
                    result = "";
                if (vButton != null)
                {
                    if (result.Length > 0)
                        result += "|";
                    result += "vJoy dev #" + vButton.deviceId + " " + ((vButton.type == 0) ? "btn #" + vButton.buttonId : "pov #" + vButton.buttonId + " dir #" + vButton.povVal);
                }
                if (vGEmButton != null)
                {
                    if (result.Length > 0)
                        result += "|";
                    result += "ViGEm X360 " + vGEmButton.buttonName;
                }
                if (vMouseButton != null)
                {
                    if (result.Length > 0)
                        result += "|";
                    result += "Mouse " + vMouseButton.button;
                }
                if (result.Length == 0)
                    return "None";
                return result;
            }
        }

        /// <summary>
        /// For MIDI bindings that use encoder turns, mouse clicks or wheel steps, or that have a
        /// negative device id with midiEvent 1, reports true once more than 1,000,000 ticks (100
        /// ms) have passed since lastTriggerTicks. Every other binding reports false.
        /// </summary>
        [XmlIgnore]
        public bool Expired
        {
            get
            {
                if (ButtonType == BUTTON_TYPE.MIDI &&
                    ((midiDeviceId < 0 && midiEvent == 1) ||
                    (midiEncoder == MidiEncoderType.TURN_RIGHT || midiEncoder == MidiEncoderType.TURN_LEFT || midiEncoder == MidiEncoderType.MOUSE_CLICK || midiEncoder == MidiEncoderType.MOUSE_WHEEL_UP || midiEncoder == MidiEncoderType.MOUSE_WHEEL_DOWN)))
                {
                    if ((DateTime.Now.Ticks - this.lastTriggerTicks) > 1000000)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Lookup key for the input, starting with the ButtonType name. A joystick appends its
        /// Guid, button, POV index and direction as plain numbers, so button 3 with no POV gives
        /// "JOYSTICK", the Guid, then "3-1-1". A keyboard binding appends KeyHashCode. MIDI leaves
        /// out the device id when Definitions reports channel priority for that device, so the same
        /// channel and event give one id across devices. Voice builds its id from the MIDI fields.
        /// </summary>
        [XmlIgnore]
        public string AssignmentId
        {
            get
            {
                if (ButtonType == BUTTON_TYPE.JOYSTICK)
                    return ButtonType.ToString() + joystickGuid.ToString() + joystickButton + joystickPovControl + joystickPovDirection;
                else if (ButtonType == BUTTON_TYPE.KEYBOARD)
                    return ButtonType.ToString() + KeyHashCode;
                else if (ButtonType == BUTTON_TYPE.MIDI)
                    if (Definitions.Instance.MidiChannelPriority(midiDeviceId))
                        return ButtonType.ToString() + midiChannel + "-" + midiEvent + "-" + midiEncoder;
                    else
                        return ButtonType.ToString() + midiDeviceId + "-" + midiChannel + "-" + midiEvent + "-" + midiEncoder;
                else if (ButtonType == BUTTON_TYPE.VOICE)
                    return ButtonType.ToString() + midiDeviceId + "-" + midiChannel + "-" + midiEvent + "-" + midiEncoder;
                return null;
            }
        }

        /// <summary>
        /// Same as AssignmentId except that a joystick ends in -1 instead of its POV direction, so
        /// a POV release gives one id whichever direction was pressed. For a plain button, whose
        /// direction is already -1, both ids are the same.
        /// </summary>
        [XmlIgnore]
        public string AssignmentIdUp
        {
            get
            {
                if (ButtonType == BUTTON_TYPE.JOYSTICK)
                    return ButtonType.ToString() + joystickGuid.ToString() + joystickButton + joystickPovControl + "-1";
                return AssignmentId;
            }
        }

        /// <summary>
        /// Weights keys by powers of ten by position, so key order changes the result. Keys is an
        /// int enum, so each hash code equals the key's value: [A, B] gives 65 + 10 × 66 = 725.
        /// </summary>
        public int KeyHashCode
        {
            get
            {
                int result = 0;
                int multi = 1;
                foreach (Keys key in assignedKeys)
                {
                    result += key.GetHashCode() * multi;
                    multi *= 10;
                }
                return result;
            }
        }
    }
}
