/*
 * Wraps a selectable input device (a joystick, a gamepad or a MIDI device) as a list item
 * identified by its DisplayText, which joins the name with the GUID or the MIDI device id. Both
 * equality and sort order go through DisplayText. SetWhite and SetBlue switch the text colour and
 * then raise PropertyChanged so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace TormeLia
{
    public class AvailableJoystick : IComparable<AvailableJoystick>, System.ComponentModel.INotifyPropertyChanged
    {
        public string InstanceName;
        public string InstanceGuid;
        public int midiDeviceId;

        public System.Windows.Media.Brush TextColor { get; set; }
        public List<AircraftConfiguration> acfg = new List<AircraftConfiguration>();

        protected AvailableJoystick()
        {
            TextColor = System.Windows.Media.Brushes.White;
        }

        public AvailableJoystick(ActiveJoystick aj)
        {
            // The joystick is checked first, so it wins if both are set. If neither is set, name
            // and GUID stay null, and DisplayText becomes " [0]".
            if (null != aj.joystick)
            {
                // Concatenating with "" turns the GUID into its string form.
                InstanceGuid = "" + aj.joystick.Information.InstanceGuid;
                InstanceName = aj.joystick.Information.InstanceName;
            }
            else if (null != aj.gamepad)
            {
                InstanceGuid = "" + aj.gamePadGuid;
                InstanceName = aj.DisplayText;
            }
            TextColor = System.Windows.Media.Brushes.White;
        }

        public AvailableJoystick(MidiDeviceInfo midi, string prefix)
        {
            // A null GUID marks a MIDI entry, so DisplayText shows the device id instead.
            InstanceGuid = null;
            InstanceName = midi.Name + " " + prefix;
            midiDeviceId = midi.DeviceId;
            TextColor = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// For example, a MIDI device named "Keys" with prefix "In" and id 3 gives "Keys In [3]".
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (InstanceGuid != null)
                {
                    return InstanceName + " [" + InstanceGuid + "]";
                }
                else
                {
                    return InstanceName + " [" + midiDeviceId + "]";
                }
            }
        }

        public void SetWhite()
        {
            TextColor = System.Windows.Media.Brushes.White;
            NotifyOnly();
        }

        public void SetBlue()
        {
            TextColor = System.Windows.Media.Brushes.Aquamarine;
            NotifyOnly();
        }

        public override bool Equals(object obj)
        {
            return obj is AvailableJoystick && this.DisplayText.Equals(((AvailableJoystick)obj).DisplayText);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public int CompareTo(AvailableJoystick other)
        {
            // This uses culture-sensitive string comparison of the display texts.
            return this.DisplayText.CompareTo(other.DisplayText);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This does nothing when no handler is subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public void NotifyOnly()
        {
            NotifyPropertyChanged("DisplayText");
        }
    }
}
