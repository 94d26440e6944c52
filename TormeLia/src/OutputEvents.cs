/*
 * Defines input events that carry an action and an optional override value, each reducing to a
 * string key through EventId. Joystick events describe either a button or a POV direction on a
 * device identified by Guid, and keyboard events a key hash code. Every event is stamped with the
 * creation time in ticks when it is constructed.
 */
using System;
using System.IO.Ports;
using System.Collections.Concurrent;
using vJoyInterfaceWrap;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.Windows.Interop;

namespace TormeLia
{
    // Outgoing events must subclass InputEvent or substitute
    public abstract class InputEvent
    {
        /// <summary>
        /// Taken from DateTime.Now when the instance is built, not when it is later handled, so it
        /// orders events by creation time.
        /// </summary>
        public long timestamp = DateTime.Now.Ticks;     // for handling multithreaded race conditions
        public BUTTON_ACTION action;
        public bool overrideValue = false;
        public double valueToSet = 0;

        public abstract string EventId();
    }

    // Joystick button = guid + button index
    public class JoystickEvent : InputEvent
    {
        public Guid joystickGuid = Guid.Empty;
        public int joystickButton = -1;
        /// <summary>
        /// -1 marks fields the chosen constructor leaves unset: the button constructor keeps both
        /// POV fields at -1, the POV constructor keeps the button at -1.
        /// </summary>
        public int joystickPovControl = -1;
        public int joystickPovDirection = -1;

        public JoystickEvent(Guid guid, int buttonIndex, BUTTON_ACTION act)
        {
            this.joystickGuid = guid;
            joystickButton = buttonIndex;
            this.action = act;
        }

        public JoystickEvent(Guid guid, int povIndex, int povDirection, BUTTON_ACTION act)
        {
            this.joystickGuid = guid;
            joystickPovControl = povIndex;
            joystickPovDirection = povDirection;
            this.action = act;
        }

        public override string EventId()
        {
            // Parts are joined with no separator, so for button 3 the key ends in 3-1-1, and for
            // POV 0 direction 2 it ends in -102.
            return BUTTON_TYPE.JOYSTICK.ToString() + joystickGuid.ToString() + joystickButton.ToString() + joystickPovControl.ToString() + joystickPovDirection.ToString();
        }
    }

    // Client can press function keys etc. and have action in FS
    // Key code = unique id for virtual key
    public class KeyboardEvent : InputEvent
    {
        public int keyHashCode;

        public KeyboardEvent(int keyHashCode, BUTTON_ACTION act)
        {
            this.keyHashCode = keyHashCode;
            this.action = act;
        }
        public override string EventId()
        {
            // The key is the keyboard type text followed by the hash code, so equal hash codes
            // give equal keys whatever the action.
            return BUTTON_TYPE.KEYBOARD.ToString() + this.keyHashCode.ToString();
        }
    }

}
