using System;

namespace TormeLia
{
    /// <summary>
    /// A device as the saved configurations name it, listed beside the attached devices
    /// (AvailableJoystick) in the hardware change window: a joystick by name and instance GUID, a
    /// MIDI device by its id. It collects the aircraft configurations that use it; a device that
    /// is not attached shows red.
    /// </summary>
    public class ConfiguredJoystick : AvailableJoystick
    {
        public ConfiguredJoystick(GlobalAxis axis)
        {
            if (axis.AxisType == AXIS_TYPE.JOYSTICK)
            {
                InstanceGuid = axis.GetJoystickGuid().ToString();
                InstanceName = axis.GetJoystickName();
            }
            else
            {
                midiDeviceId = axis.GetMidiDevice();
                InstanceName = MainWindow.Instance.GetMidiDeviceName(midiDeviceId);
            }
        }

        public ConfiguredJoystick(GlobalHotkey ghk)
        {
            if (ghk.ButtonType == BUTTON_TYPE.JOYSTICK)
            {
                InstanceGuid = ghk.GetJoystickGuid().ToString();
                InstanceName = ghk.joystickName;
            }
            else
            {
                midiDeviceId = ghk.midiDeviceId;
                InstanceName = ghk.ButtonType == BUTTON_TYPE.KEYBOARD ? "Keyboard" : MainWindow.Instance.GetMidiDeviceName(midiDeviceId);
            }
        }

        /// <summary>
        /// A MIDI device named only in a script (">MIDI:id:...").
        /// </summary>
        public ConfiguredJoystick(int midiDeviceId)
        {
            this.midiDeviceId = midiDeviceId;
            InstanceName = MainWindow.Instance.GetMidiDeviceName(midiDeviceId);
        }

        public void AddAircraftCfg(AircraftConfiguration cfg)
        {
            if (!acfg.Contains(cfg))
                acfg.Add(cfg);
        }

        public void SetRed()
        {
            TextColor = System.Windows.Media.Brushes.Red;
            NotifyOnly();
        }
    }
}
