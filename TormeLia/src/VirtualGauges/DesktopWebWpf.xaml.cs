/*
 * Hosts one web panel in a WPF window with a WebView2 control and keeps its DesktopWebDef in step
 * with the window. The handler drives it through the IDesktopWebWindow members: Navigate loads the
 * definition's url and zoom, the Set methods change border, topmost and visibility, and
 * PositionChanged copies moved bounds back. Moves are reported as offsets through OnLocationChange
 * so the handler can move other selected panels by the same amount. The window closes only after
 * the handler has set shutdown.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// Web panel shown with WebView2 (a definition with chromium set); the WPF twin of the
    /// WinForms DesktopWebForm, driven by the handler through IDesktopWebWindow in the same way.
    /// </summary>
    public partial class DesktopWebWpf : Window, IDesktopWebWindow
    {
        public event EventHandler<DesktopFipLocationChangeParam> OnLocationChange;

        /// <summary>
        /// Read in the Closing handler; volatile makes a write from another thread visible there.
        /// </summary>
        public volatile bool shutdown = false;
        /// <summary>
        /// Last position seen by LocationChanged; the next move is reported as the difference from
        /// it.
        /// </summary>
        public int OldTop = 0;
        public int OldLeft = 0;
        public int OldWidth = 0;
        public int OldHeight = 0;
        /// <summary>
        /// While this is true, moves are not reported but OldTop and OldLeft still follow the
        /// window. The first move reported after it is cleared therefore starts from the new place.
        /// </summary>
        public bool stopLocChange = false;
        public bool posLocLocked = false;

        public DesktopWebWpf(int id, DesktopWebDef def)
        {
            InitializeComponent();
            myId = id;
            myDefinition = def;
            Closing += DesktopWebWpf_Closing;
            LocationChanged += DesktopWebWpf_LocationChanged;
            webView.NavigationCompleted += WebView_NavigationCompleted;
        }

        public DesktopWebDef myDefinition { get; set; }

        public int myId { get; set; }

        /// <summary>
        /// Convert.ToInt32 rounds half to even, so a Left of 10.5 reads as 10 and 11.5 reads as 12.
        /// </summary>
        public int iTop { get { return Convert.ToInt32(Top); } set { Top = value; } }
        public int iLeft { get { return Convert.ToInt32(Left); } set { Left = value; } }
        public int iWidth { get { return Convert.ToInt32(Width); } set { Width = value; } }
        public int iHeight { get { return Convert.ToInt32(Height); } set { Height = value; } }

        /// <summary>
        /// Copies the window bounds into the definition when they changed.
        /// </summary>
        public bool PositionChanged
        {
            // The getter has a side effect. After it returns true the definition already matches
            // the window, so an immediate second read returns false.
            get
            {
                if (iTop != myDefinition.yPos || iLeft != myDefinition.xPos || iWidth != myDefinition.xSize || iHeight != myDefinition.ySize)
                {
                    myDefinition.xPos = iLeft;
                    myDefinition.yPos = iTop;
                    myDefinition.xSize = iWidth;
                    myDefinition.ySize = iHeight;
                    return true;
                }
                return false;
            }
        }

        public void Navigate()
        {
            // With no url, only the checkboxes are refreshed. new Uri throws on a relative or
            // malformed address, and the catch then leaves both the page and the zoom as they
            // were. A zoom of 0 or less keeps the current factor.
            if (myDefinition.url != null && myDefinition.url.Length > 0)
            {
                try
                {
                    webView.Source = new Uri(myDefinition.url);
                    if (myDefinition.zoom > 0) webView.ZoomFactor = myDefinition.zoom / 100.0;
                }
                catch { }
            }
            if (myDefinition.myControl != null)
            {
                myDefinition.myControl.SetCheckboxes();
            }
        }

        private void WebView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            // keeps the panel zoom after each page load
            if (myDefinition.zoom > 0)
            {
                webView.ZoomFactor = myDefinition.zoom / 100.0;
            }
        }

        public void SetLockMode(bool locked)
        {
            posLocLocked = locked;
            // Locked leaves no title bar to drag and no resize border.
            WindowStyle = locked ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            ResizeMode = locked ? ResizeMode.NoResize : ResizeMode.CanResize;
        }

        public void SetTopMostMode(bool topmost)
        {
            Topmost = topmost;
        }

        public void SetVisibility(bool viz)
        {
            Visibility = viz ? Visibility.Visible : Visibility.Hidden;
        }

        private void DesktopWebWpf_LocationChanged(object sender, EventArgs e)
        {
            // The Old values are updated even when nobody listens, so offsets never add up across
            // unreported moves.
            if (OnLocationChange != null && !stopLocChange)
                OnLocationChange.Invoke(this, new DesktopFipLocationChangeParam(myId, iLeft - OldLeft, iTop - OldTop));
            OldTop = iTop;
            OldLeft = iLeft;
        }

        /// <summary>
        /// Only a close by the handler (shutdown set) goes through; it keeps the final bounds.
        /// </summary>
        private void DesktopWebWpf_Closing(object sender, CancelEventArgs e)
        {
            if (shutdown)
            {
                if (myDefinition != null)
                {
                    myDefinition.xPos = iLeft;
                    myDefinition.yPos = iTop;
                    myDefinition.xSize = iWidth;
                    myDefinition.ySize = iHeight;
                }
                try { webView.Dispose(); } catch { }
                return;
            }
            // Any other close, such as one by the user, is cancelled and the window stays open.
            e.Cancel = true;
        }
    }
}
