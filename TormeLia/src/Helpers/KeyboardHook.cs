using System;
using System.Runtime.InteropServices;

namespace TormeLia.Helpers
{
    /// <summary>
    /// One key message seen by the low-level keyboard hook: virtual key code, scan codes of the
    /// key press and release, the hook flags (bit 0 = extended key) and down or up.
    /// </summary>
    public class KeyArgs
    {
        public uint key;
        public uint makeCode;
        public uint breakCode;
        public uint flags;
        public KeyboardMessages type;

        public KeyArgs(uint key, uint makeCode, uint flags, KeyboardMessages type)
        {
            this.key = key;
            this.makeCode = makeCode;
            // Scan code set 1: the release code is the press code with the top bit set.
            this.breakCode = makeCode | 0x80;
            this.flags = flags;
            this.type = type;
        }
    }

    /// <summary>
    /// Low-level keyboard hook (WH_KEYBOARD_LL) for the whole desktop. While started, every key
    /// press and release is reported through OnKeyAction (system keys such as Alt combinations
    /// included) and passed on unchanged. SendKeyEvent types a key through SendInput.
    /// </summary>
    public static class KeyboardHook
    {
        public delegate void KeyAction(KeyArgs args);
        public static event KeyAction OnKeyAction;

        private static IntPtr hookId = IntPtr.Zero;
        // Held in a field so the delegate handed to Windows is not collected while hooked.
        private static readonly NativeInput.LowLevelProc proc = HookCallback;

        public static void Start()
        {
            if (hookId == IntPtr.Zero)
                hookId = NativeInput.Hook(NativeInput.WH_KEYBOARD_LL, proc);
        }

        public static void Stop()
        {
            if (hookId != IntPtr.Zero)
            {
                NativeInput.UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }

        public static bool Started()
        {
            return hookId != IntPtr.Zero;
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                try
                {
                    NativeInput.KBDLLHOOKSTRUCT data = (NativeInput.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeInput.KBDLLHOOKSTRUCT));
                    int msg = wParam.ToInt32();
                    KeyboardMessages type = (msg == (int)KeyboardMessages.WM_KEYDOWN || msg == NativeInput.WM_SYSKEYDOWN) ? KeyboardMessages.WM_KEYDOWN : KeyboardMessages.WM_KEYUP;
                    OnKeyAction?.Invoke(new KeyArgs(data.vkCode, data.scanCode, data.flags, type));
                }
                catch
                {
                }
            }
            return NativeInput.CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        /// <summary>
        /// Presses (WM_KEYDOWN) or releases (WM_KEYUP) the key, with its scan code and extended
        /// flag.
        /// </summary>
        public static void SendKeyEvent(VirtualKey vk, KeyboardMessages message)
        {
            NativeInput.INPUT input = new NativeInput.INPUT { type = NativeInput.INPUT_KEYBOARD };
            input.u.ki.wVk = (ushort)vk.vkCode;
            input.u.ki.wScan = (ushort)vk.makeCode;
            input.u.ki.dwFlags = (vk.extendedKey ? NativeInput.KEYEVENTF_EXTENDEDKEY : 0) |
                (message == KeyboardMessages.WM_KEYUP ? NativeInput.KEYEVENTF_KEYUP : 0);
            NativeInput.Send(input);
        }
    }
}
