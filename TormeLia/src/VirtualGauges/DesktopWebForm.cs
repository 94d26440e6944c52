/*
 * Hosts one panel described by a DesktopWebDef. An absolute http or https URL is shown in the
 * embedded browser. Any other URL is treated as a program: a running process with that name is
 * adopted, or the program is started, and its window is then kept over the form's area with Win32
 * calls. The form's geometry and the definition's xPos, yPos, xSize and ySize are kept in step,
 * mostly through the PositionChanged getter, which also moves a drifting app window back. Closing
 * is refused until shutdown is set; the close then kills a started program or returns an adopted
 * one to its saved placement, and writes the form geometry back to the definition.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.Remoting.Messaging;


namespace TormeLia.VirtualGauges
{
    public partial class DesktopWebForm : Form, IDesktopWebWindow
    {
        public bool isApp;

        /// <summary>
        /// The attached program, null while a web page is shown; Navigate, Zoom and the lock,
        /// top-most and visibility methods all branch on it.
        /// </summary>
        Process myApp = null;
        /// <summary>
        /// True when Navigate started the program itself, so closing or navigating away kills it;
        /// false for an adopted process, which is moved back to its saved placement instead.
        /// </summary>
        public bool selfCreated = false;


        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hwnd, out Rectangle rect);
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Values match the Win32 SW_HIDE, SW_SHOWNORMAL, SW_SHOWMINIMIZED and SW_SHOWMAXIMIZED
        /// codes, so a showCmd read by GetWindowPlacement can be cast to int and passed back to
        /// ShowWindow, as extState is.
        /// </summary>
        internal enum ShowWindowCommands : int
        {
            Hide = 0,
            Normal = 1,
            Minimized = 2,
            Maximized = 3,
        }

        const int SW_HIDE = 0;
        const int SW_NORMAL = 1;
        const int SW_SHOW = 5;
        const int SW_MINIMIZE = 6;
        const int SW_SHOWNA = 8;
        const int SW_RESTORE = 9;

        /// <summary>
        /// Pixels the app window sits below the form's top while unlocked, leaving that strip of
        /// the form uncovered; in lock mode the form has no border and the offset is 0.
        /// </summary>
        const int TOPOFFSET = 30;

        /// <summary>
        /// Laid out sequentially to match the native placement record; the Rectangle receives the
        /// native left, top, right and bottom in its X, Y, Width and Height slots.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public ShowWindowCommands showCmd;
            public System.Drawing.Point ptMinPosition;
            public System.Drawing.Point ptMaxPosition;
            public System.Drawing.Rectangle rcNormalPosition;
        }

        WINDOWPLACEMENT place;

        /// <summary>
        /// Placement of an adopted window before it was moved, captured in Navigate and used to put
        /// it back on shutdown or when another URL is loaded.
        /// </summary>
        public int extTop = 0;
        public int extLeft = 0;
        public int extWidth = 0;
        public int extHeight = 0; 
        public int extState = SW_NORMAL;

        bool isTopMost = false;

        /// <summary>
        /// Volatile so a value set from another thread is seen by the closing handler.
        /// </summary>
        public volatile Boolean shutdown = false;

        public DesktopWebForm(int id, DesktopWebDef def)
        {
            InitializeComponent();
            
            FormClosing += DesktopWebForm_FormClosing;
            this.Load += new System.EventHandler(this.DesktopWebForm_Load);

            myId = id;
            myDefinition = def;
        }

        /// <summary>
        /// The designer sets StartPosition to Manual, so these Top and Left values are kept rather
        /// than replaced by a default position.
        /// </summary>
        private void DesktopWebForm_Load(object sender, EventArgs e)
        {
            this.Top = myDefinition.yPos;
            this.Left = myDefinition.xPos;
            this.Width = myDefinition.xSize;
            this.Height = myDefinition.ySize;
        }


        /// <summary>
        /// Without shutdown every close is cancelled and the form stays open. On shutdown, failures
        /// to kill or move the program are swallowed so the geometry is still saved.
        /// </summary>
        private void DesktopWebForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.shutdown)
            {
                if (myApp != null)
                {
                    try
                    {
                        if (selfCreated)
                        {
                            myApp.Kill();
                        }
                        else
                        {
                            MoveWindow(myApp.MainWindowHandle, extLeft, extTop, extWidth, extHeight, true);
                            ShowWindow(myApp.MainWindowHandle, extState);
                        }
                    }
                    catch { }
                }

                if (myDefinition != null)
                {
                    myDefinition.xPos = this.Left;
                    myDefinition.yPos = this.Top;
                    myDefinition.xSize = this.Width;
                    myDefinition.ySize = this.Height;
                }
                return;
            }
            e.Cancel = true;

        }

        public DesktopWebDef myDefinition
        {
            get; set;
        }

        public int myId { get; set; }

        public event EventHandler<DesktopFipLocationChangeParam> OnLocationChange;

        public void Navigate()
        {
            if ((myDefinition.url != null) && (myDefinition.url.Length > 0))
            {
                if (myApp != null)
                {
                    bool sameApp = false;
                    // Matches when the URL contains the process name, ignoring case, e.g. URL
                    // C:\Tools\notepad.exe and process notepad; an exited process throws on
                    // ProcessName, which leaves sameApp false.
                    try { sameApp = myDefinition.url.ToLower().Contains(myApp.ProcessName.ToLower()); } catch { }
                    if (sameApp)
                    {
                        BringAppToFront();
                        return;
                    }
                    try
                    {
                        // A started program is killed with a one-second pause; an adopted one is
                        // moved back to its saved rectangle.
                        if (selfCreated)
                        {
                            myApp.Kill();
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            MoveWindow(myApp.MainWindowHandle, extLeft, extTop, extWidth, extHeight, true); // Restore old position
                        }
                    }
                    catch { }
                    myApp = null;
                }
                Uri uriResult;
                // Only absolute http or https URLs go to the browser; anything else, such as a
                // file path, is run as a program.
                if (Uri.TryCreate(myDefinition.url, UriKind.Absolute, out uriResult)
                    && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    webBrowser.Visible = true;
                    webBrowser.Navigate(myDefinition.url);
                }
                else
                {
                    isApp = true;
                    webBrowser.Visible = false;


                    try
                    {
                        try
                        {
                            // Strips directory and extension to get the name GetProcessesByName
                            // expects: C:\Tools\viewer.exe becomes viewer.
                            string process = myDefinition.url;
                            if (process.Contains(System.IO.Path.DirectorySeparatorChar))
                                process = process.Substring(process.LastIndexOf(@System.IO.Path.DirectorySeparatorChar) + 1);
                            if (process.Contains("."))
                                process = process.Substring(0, process.LastIndexOf("."));
                            Process[] p = Process.GetProcessesByName(process);
                            if (p.Length > 0)
                            {
                                myApp = p[0];
                                selfCreated = false;
                                if (GetWindowPlacement(myApp.MainWindowHandle, ref place))
                                {
                                    Rectangle r = place.rcNormalPosition;
                                    extTop = r.Top;
                                    extLeft = r.Left;
                                    // The native record holds right and bottom where Rectangle has
                                    // Width and Height, so subtracting gives the size: left 100
                                    // and right 900 give a width of 800.
                                    extWidth = r.Width - r.Left;
                                    extHeight = r.Height - r.Top;
                                    extState = (int)place.showCmd;
                                    if (myDefinition.minimize) // minimize if not already
                                    {
                                        if (place.showCmd != ShowWindowCommands.Minimized)
                                            ShowWindow(myApp.MainWindowHandle, SW_MINIMIZE);
                                    }
                                }
                            }
                        }
                        catch { }

                        // No running match, so the program is started. Arguments may follow a
                        // comma, e.g. viewer.exe,-full passes -full; any text after a second comma
                        // is not used.
                        if (myApp == null)
                        {
                            string[] args = myDefinition.url.Split(new char[] { ',' });
                            myApp = new Process();
                            selfCreated = true;
                            // Quoted so a path containing spaces stays one file name.
                            myApp.StartInfo.FileName = "\"" + args[0] + "\"";
                            if (args.Length > 1)
                                myApp.StartInfo.Arguments = args[1];

                            if (myDefinition.minimize)
                                myApp.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

                            myApp.StartInfo.UseShellExecute = true;
                            // With shell execute the runas verb requests elevation, so the program
                            // runs elevated when this process is an administrator.
                            if (Definitions.IsAdministrator())
                                myApp.StartInfo.Verb = "runas";


                            myApp.Start();
                            // Gives the new process a second before its MainWindowHandle is used
                            // below.
                            Thread.Sleep(1000);
                        }

                        // Placed at the saved rectangle without TOPOFFSET; PositionChanged and
                        // SetLockMode apply the offset for the current lock mode when they run.
                        if (myApp != null)
                            MoveWindow(myApp.MainWindowHandle, myDefinition.xPos, myDefinition.yPos, myDefinition.xSize, myDefinition.ySize, true);
                    }
                    catch
                    {
                        myApp = null;
                    }
                }
            }
        
            // Runs after either branch and also when the URL is empty.
            if ((myDefinition != null) && (myDefinition.myControl != null))
            {
                myDefinition.myControl.SetCheckboxes();
            }
        }

        /// <summary>
        /// Only affects browser panels; a zoom of 0 or less calls Navigate, which loads the URL
        /// again.
        /// </summary>
        public void Zoom()
        {
            if (myApp == null)
            {
                if (myDefinition.zoom > 0)
                {
                    webBrowser.Zoom(myDefinition.zoom);
                }
                else
                {
                    Navigate();
                }
            }
            
        }

        /// <summary>
        /// A getter with side effects. If the form moved or resized, its geometry is copied into
        /// the definition, the app window follows and true is returned; otherwise false is returned
        /// after the app window is checked.
        /// </summary>
        public Boolean PositionChanged
        {
            get
            {
                if ((this.Top != myDefinition.yPos) ||
                        (this.Left != myDefinition.xPos) ||
                        (this.Width != myDefinition.xSize) ||
                        (this.Height != myDefinition.ySize))
                {
                    myDefinition.xPos = this.Left;
                    myDefinition.yPos = this.Top;
                    myDefinition.xSize = this.Width;
                    myDefinition.ySize = this.Height;
                    if (myApp != null)
                        MoveWindow(myApp.MainWindowHandle, myDefinition.xPos, myDefinition.yPos + (posLocLocked ? 0 : TOPOFFSET), myDefinition.xSize, myDefinition.ySize, true);
                    return true;
                }

                // check move when locked
                if ((myApp != null) && (GetWindowPlacement(myApp.MainWindowHandle, ref place)))
                {
                    Rectangle r = place.rcNormalPosition;
                    // Tolerates 5 pixels of drift: with xPos 100, an app left of 104 is left alone
                    // while 106 triggers a move back.
                    if ((Math.Abs(r.Left - myDefinition.xPos) > 5) ||
                        (Math.Abs(r.Top - (myDefinition.yPos + (posLocLocked ? 0 : TOPOFFSET))) > 5))
                    {
                        MoveWindow(myApp.MainWindowHandle, myDefinition.xPos, myDefinition.yPos + (posLocLocked ? 0 : TOPOFFSET), myDefinition.xSize, myDefinition.ySize, true);
                    }
                    // Brings the app's minimized state into line with the definition's minimize
                    // flag in either direction.
                    if ((place.showCmd != ShowWindowCommands.Minimized) && myDefinition.minimize)
                    {
                        ShowWindow(myApp.MainWindowHandle, SW_MINIMIZE);
                    }
                    else if ((place.showCmd == ShowWindowCommands.Minimized) && !myDefinition.minimize)
                    {
                        ShowWindow(myApp.MainWindowHandle, SW_RESTORE); 
                    }
                }
                return false;
            }
        }

        public int iTop
        {
            get
            {
                return this.Top;
            }
            set
            {
                this.Top = value;
            }
        }

        public int iLeft
        {
            get
            {
                return Left;
            }
            set
            {
                this.Left = value;
            }
        }

        public int iWidth
        {
            get
            {
                return Width;
            }
            set
            {
                this.Width = value;
            }
        }

        public int iHeight
        {
            get
            {
                return this.Height;
            }
            set
            {
                this.Height = value;
            }
        }

        public int OldTop = 0;
        public int OldLeft = 0;
        public int OldWidth = 0;
        public int OldHeight = 0;
        public bool stopLocChange = false;
        public bool posLocLocked = false;

        public void BringAppToFront()
        {
            if (myApp != null)
            {
                SetForegroundWindow(myApp.MainWindowHandle);
            }
        }

        /// <summary>
        /// Locking removes the border and, with an app, hides the form and brings the app forward;
        /// unlocking restores a sizable border and shows the form. Either way the app is then moved
        /// with the offset for the new mode.
        /// </summary>
        public void SetLockMode(Boolean locked)
        {
            if (locked)
            {
                posLocLocked = true;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

                if (myApp != null)
                {
                    this.Visible = false;
                    SetForegroundWindow(myApp.MainWindowHandle);
                }
            }
            else
            {
                posLocLocked = false;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
                if (myApp != null)
                {
                    this.Visible = true;
                }
            }
            if (myApp != null)
                MoveWindow(myApp.MainWindowHandle, myDefinition.xPos,
                    myDefinition.yPos + (posLocLocked ? 0 : TOPOFFSET), myDefinition.xSize, myDefinition.ySize, true);
        }

        /// <summary>
        /// Reports the move as a delta from the last seen position: from (100, 50) to (120, 40)
        /// sends 20 and -10. The stored position updates even when stopLocChange suppresses the
        /// event, so a suppressed move is never reported later; the first event measures from 0, 0.
        /// </summary>
        private void DesktopWebForm_LocationChanged(object sender, EventArgs e)
        {
            if ((this.OnLocationChange != null) && !stopLocChange)
                this.OnLocationChange.Invoke(this,
                    new DesktopFipLocationChangeParam(myId, this.Left - OldLeft, this.Top - OldTop));
            OldTop = this.Top;
            OldLeft = this.Left;
        }

        /// <summary>
        /// Reapplies a non-zero zoom after each completed page load.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (myDefinition.zoom != 0)
            {
                webBrowser.Zoom(myDefinition.zoom);
            }
        }

        /// <summary>
        /// Without an app the form's TopMost follows the flag. With one, TopMost is switched on
        /// then off to raise the form once before the app is brought forward, so the form is not
        /// left top-most.
        /// </summary>
        public void SetTopMostMode(Boolean topmost)
        {
            isTopMost = topmost;
            if (myApp == null)
            {
                this.TopMost = isTopMost;
                return;
            }
            TopMost = true;
            TopMost = false;
            BringAppToFront();
        }

        public void SetVisibility(Boolean viz)
        {
            if (!viz)
            {
                // Acts only on a real change, or when an app is attached since lock mode may have
                // hidden the form already, so repeated calls do not re-show the app window.
                if (this.Visible || (myApp != null))
                {
                    this.Visible = false;
                    if (myApp != null)
                        ShowWindow(myApp.MainWindowHandle, SW_HIDE);
                }
            }
            else // make visible
            {
                // Acts only when hidden; SW_RESTORE also un-minimizes the app window.
                if (!this.Visible)
                {
                    this.Visible = true;
                    if (myApp != null)
                        ShowWindow(myApp.MainWindowHandle, SW_RESTORE);
                }
            }
        }

    }
}
