using System.Windows.Forms;

namespace TormeLia.VirtualGauges
{
    /// <summary>
    /// The WinForms browser of DesktopWebForm, with page zoom.
    /// </summary>
    public class MyBrowser : WebBrowser
    {
        private const int OLECMDID_OPTICAL_ZOOM = 63;
        private const int OLECMDEXECOPT_DONTPROMPTUSER = 2;

        /// <summary>
        /// Zooms the loaded page to the given percent (100 = normal size).
        /// </summary>
        public void Zoom(int percent)
        {
            try
            {
                dynamic browser = ActiveXInstance;
                object zoom = percent;
                object output = null;
                browser.ExecWB(OLECMDID_OPTICAL_ZOOM, OLECMDEXECOPT_DONTPROMPTUSER, ref zoom, ref output);
            }
            catch { }
        }
    }
}
