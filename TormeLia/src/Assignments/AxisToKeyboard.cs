/*
 * Binds one joystick axis, identified by a state property name and a threshold, to keys plus
 * modifier keys, and builds display labels for them. Clear saves the current bindings before
 * emptying them, and Reset brings back what the last Clear saved, so an edit can be undone.
 * Assigned reads the live lists on every call.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Input;

namespace TormeLia.Assignments
{
    public class AxisToKeyboard
    {
        public string joystickStateProperty;
        public int threshold;
        /// <summary>
        /// GetModifiers and GetKeys return these same list objects, so changes made through them
        /// show up in Assigned.
        /// </summary>
        List<VirtualKey> modifiers = new List<VirtualKey>();
        List<VirtualKey> keys = new List<VirtualKey>();
        public bool buttonSent = false;
        /// <summary>
        /// Clear writes this snapshot and Reset consumes it; it stays empty until Clear runs.
        /// </summary>
        private List<VirtualKey> oldmodifiers = new List<VirtualKey>();
        private List<VirtualKey> oldkeys = new List<VirtualKey>();
        KeysConverter converter = new KeysConverter();

        public AxisToKeyboard() { }

        public AxisToKeyboard(string joystickStateProperty, VirtualKey assignedKey, int threshold)
        {
            this.joystickStateProperty = joystickStateProperty;
            this.keys.Add(assignedKey);
            this.threshold = threshold;
        }

        public string JoystickAxis
        {
            get
            {
                // Only a threshold of exactly 20000 reads as Low. For example, property X with
                // 20000 gives "X Low", and with 40000 gives "X High".
                return this.joystickStateProperty + " " + (threshold == 20000 ? "Low" : "High");
            }
        }

        public void AddModifier(Key modifier)
        {
        }

        public void AddKey(Key key)
        {
        }

        public void Clear()
        {
            // The snapshot is replaced, not added to, so a second Clear before Reset saves the
            // empty lists.
            oldmodifiers.Clear();
            oldkeys.Clear();
            oldmodifiers.AddRange(modifiers);
            oldkeys.AddRange(keys);
            modifiers.Clear();
            keys.Clear();
        }

        public string Assigned
        {
            get
            {
                string s = "";
                foreach (VirtualKey mod in modifiers)
                {
                    // Left Ctrl, Shift and Win, and LMenu or Alt, each add a label with a trailing
                    // space; any other code adds nothing.
                    switch ((System.Windows.Forms.Keys)mod.vkCode)
                    {
                        case Keys.LControlKey:
                            s += "CTRL ";
                            break;
                        case Keys.LMenu:
                        case Keys.Alt:
                            s += "ALT ";
                            break;
                        case Keys.LShiftKey:
                            s += "SHIFT ";
                            break;
                        case Keys.LWin:
                            s += "WIN ";
                            break;

                        case Keys.RShiftKey:
                            break;
                        case Keys.RControlKey:
                            break;

                        default:
                            break;
                    }
                }

                foreach (VirtualKey key in keys)
                {
                    // Key names are joined with no separator. For example, LControlKey plus A
                    // gives "CTRL A".
                    switch ((System.Windows.Forms.Keys)key.vkCode)
                    {
                        case Keys.Oemcomma:
                            s += "Comma";
                            break;
                        case Keys.OemPeriod:
                            s += "Period";
                            break;
                        default:
                            s += converter.ConvertToString((int)key.vkCode);
                            break;
                    }
                }
                return s;
            }
        }

        public List<VirtualKey> GetKeys() { return this.keys; }
        public List<VirtualKey> GetModifiers() { return this.modifiers; }

        internal void Reset()
        {
            // Without a prior Clear, the snapshot is empty and both lists end up empty.
            this.modifiers.Clear();
            this.keys.Clear();
            this.modifiers.AddRange(oldmodifiers);
            this.keys.AddRange(oldkeys);
            oldmodifiers.Clear();
            oldkeys.Clear();
        }
    }
}
