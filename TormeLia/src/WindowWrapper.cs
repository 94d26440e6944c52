using System;
using System.Windows;
using System.Windows.Interop;

namespace TormeLia
{
    /// <summary>
    /// Lets a WPF window own a Windows Forms window (Form.Show(IWin32Window)).
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private readonly IntPtr handle;

        public WindowWrapper(Window window)
        {
            handle = new WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle
        {
            get { return handle; }
        }
    }
}
