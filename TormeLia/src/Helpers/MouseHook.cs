using System;
using System.Runtime.InteropServices;

namespace TormeLia.Helpers
{
    /// <summary>
    /// Mouse message numbers as the low-level mouse hook reports them in MouseArgs.mCode.
    /// </summary>
    public enum LLMouseMessages
    {
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONUP = 0x0202,
        WM_RBUTTONDOWN = 0x0204,
        WM_RBUTTONUP = 0x0205,
        WM_MBUTTONDOWN = 0x0207,
        WM_MBUTTONUP = 0x0208,
        WM_MOUSEWHEEL = 0x020A,
        WM_XBUTTONDOWN = 0x020B,
        WM_XBUTTONUP = 0x020C,
        WM_MOUSEHWHEEL = 0x020E
    }

    /// <summary>
    /// One mouse message: its type, the cursor position, the message number (mCode) and the
    /// signed high word of the mouse data (mAction): the wheel delta for wheels, the X button
    /// number for X buttons, 0 otherwise.
    /// </summary>
    public class MouseArgs
    {
        public MouseMessages type;
        public int x;
        public int y;
        public int mCode;
        public int mAction;

        public MouseArgs(int message, int x, int y, uint mouseData)
        {
            this.type = (MouseMessages)message;
            this.mCode = message;
            this.x = x;
            this.y = y;
            this.mAction = (short)((mouseData >> 16) & 0xFFFF);
        }
    }

    /// <summary>
    /// Low-level mouse hook (WH_MOUSE_LL) for the whole desktop. OnMouseAction reports button
    /// presses and wheel turns, the actions that can be assigned like buttons; OnMouseYokeAction
    /// reports every message, but only while the target window set by SetTarget is in front.
    /// Messages are passed on unchanged. SendKeyEvent sends mouse input through SendInput.
    /// </summary>
    public static class MouseHook
    {
        public delegate void MouseAction(MouseArgs args);
        public static event MouseAction OnMouseAction;
        public static event MouseAction OnMouseYokeAction;

        private static IntPtr hookId = IntPtr.Zero;
        private static IntPtr target = IntPtr.Zero;
        private static readonly NativeInput.LowLevelProc proc = HookCallback;

        public static void Start()
        {
            if (hookId == IntPtr.Zero)
                hookId = NativeInput.Hook(NativeInput.WH_MOUSE_LL, proc);
        }

        public static void Stop()
        {
            if (hookId != IntPtr.Zero)
            {
                NativeInput.UnhookWindowsHookEx(hookId);
                hookId = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Window whose mouse messages go to OnMouseYokeAction; IntPtr.Zero ends them.
        /// </summary>
        public static void SetTarget(IntPtr hWnd)
        {
            target = hWnd;
        }

        private static IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                try
                {
                    NativeInput.MSLLHOOKSTRUCT data = (NativeInput.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeInput.MSLLHOOKSTRUCT));
                    int msg = wParam.ToInt32();
                    MouseArgs args = new MouseArgs(msg, data.pt.x, data.pt.y, data.mouseData);
                    if (msg == (int)LLMouseMessages.WM_LBUTTONDOWN || msg == (int)LLMouseMessages.WM_RBUTTONDOWN ||
                        msg == (int)LLMouseMessages.WM_MBUTTONDOWN || msg == (int)LLMouseMessages.WM_XBUTTONDOWN ||
                        msg == (int)LLMouseMessages.WM_MOUSEWHEEL || msg == (int)LLMouseMessages.WM_MOUSEHWHEEL)
                    {
                        OnMouseAction?.Invoke(args);
                    }
                    if (target != IntPtr.Zero && NativeInput.GetForegroundWindow() == target)
                    {
                        OnMouseYokeAction?.Invoke(args);
                    }
                }
                catch
                {
                }
            }
            return NativeInput.CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        public static void SendKeyEvent(MouseClicks flags)
        {
            SendKeyEvent(flags, 0, 0, 0);
        }

        /// <summary>
        /// data is the wheel amount for MOUSEEVENTF_WHEEL (120 per notch, negative towards the user).
        /// </summary>
        public static void SendKeyEvent(MouseClicks flags, int data)
        {
            SendKeyEvent(flags, 0, 0, data);
        }

        /// <summary>
        /// dx and dy are a relative move for MOUSEEVENTF_MOVE.
        /// </summary>
        public static void SendKeyEvent(MouseClicks flags, int dx, int dy, int data)
        {
            NativeInput.INPUT input = new NativeInput.INPUT { type = NativeInput.INPUT_MOUSE };
            input.u.mi.dx = dx;
            input.u.mi.dy = dy;
            input.u.mi.mouseData = unchecked((uint)data);
            input.u.mi.dwFlags = (uint)flags;
            NativeInput.Send(input);
        }
    }
}
