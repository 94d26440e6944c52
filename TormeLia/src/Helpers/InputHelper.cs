namespace TormeLia.Helpers
{
    /// <summary>
    /// Values match the Win32 WM_KEYDOWN and WM_KEYUP window messages.
    /// </summary>
    public enum KeyboardMessages
    {
        WM_KEYDOWN = 0x100,
        WM_KEYUP = 0x0101
    }

    public enum MouseMessages
	{
		/// <summary>
		/// NONE is 0, outside the Win32 message range, so it can mark "no message".
		/// </summary>
		NONE				= 0x0000,
		WM_MOUSEMOVE        = 0x0200,
		WM_LBUTTONDOWN      = 0x0201,
		WM_LBUTTONUP	    = 0x0202,
		WM_LBUTTONDBLCLK    = 0x0203,
		WM_RBUTTONDOWN      = 0x0204,
		WM_RBUTTONUP        = 0x0205,
		WM_RBUTTONDBLCLK    = 0x0206,
		WM_MBUTTONDOWN      = 0x0207,
		WM_MBUTTONUP        = 0x0208,
		WM_MBUTTONDBLCLK    = 0x0209,
		WM_MOUSEWHEEL       = 0x020A,
		WM_MOUSEHWHEEL		= 0x020E,
        /// <summary>
        /// Non-client messages are numbered in a separate, lower range, 0x00A0 to 0x00A9.
        /// </summary>
        WM_NCMOUSEMOVE      = 0x00A0,
        WM_NCLBUTTONDOWN    = 0x00A1,
        WM_NCLBUTTONUP      = 0x00A2,
        WM_NCLBUTTONDBLCLK  = 0x00A3,
        WM_NCRBUTTONDOWN    = 0x00A4,
        WM_NCRBUTTONUP      = 0x00A5,
        WM_NCRBUTTONDBLCLK  = 0x00A6,
        WM_NCMBUTTONDOWN    = 0x00A7,
        WM_NCMBUTTONUP      = 0x00A8,
        WM_NCMBUTTONDBLCLK  = 0x00A9
    };

    public enum MouseClicks
    {
        /// <summary>
        /// These are Win32 mouse_event flags, each a single bit, so they can be OR-ed together,
        /// e.g. LEFTDOWN|LEFTUP = 0x0006.
        /// </summary>
        MOUSEEVENTF_MOVE = 0x0001,	    // Movement occurred.
        MOUSEEVENTF_LEFTDOWN = 0x0002,	// The left button was pressed.
        MOUSEEVENTF_LEFTUP = 0x0004,	// The left button was released.
        MOUSEEVENTF_RIGHTDOWN = 0x0008,	// The right button was pressed.
        MOUSEEVENTF_RIGHTUP = 0x0010,	// The right button was released.
        MOUSEEVENTF_MIDDLEDOWN = 0x0020,	// The middle button was pressed.
        MOUSEEVENTF_MIDDLEUP = 0x0040,	// The middle button was released.
        MOUSEEVENTF_WHEEL = 0x0800,		// The wheel was moved.
        MOUSEEVENTF_ABSOLUTE = 0x8000		// Event is absolute
    }
}
