using TormeLia.Helpers;

namespace TormeLia.vMouseSdk
{
    /// <summary>
    /// Reads the mouse cursor position on the screen, in pixels.
    /// </summary>
    public static class VMouseHook
    {
        public static int GetMouseXPosition()
        {
            NativeInput.POINT p;
            NativeInput.GetCursorPos(out p);
            return p.x;
        }

        public static int GetMouseYPosition()
        {
            NativeInput.POINT p;
            NativeInput.GetCursorPos(out p);
            return p.y;
        }
    }
}
