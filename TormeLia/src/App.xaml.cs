using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// The WPF application: it opens MainWindow.xaml (StartupUri), which reads its own
    /// command line (-offline &lt;aircraft configuration&gt;).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// With "Start With App Admin Rights" on, an unelevated start runs the program again
        /// elevated with the same command line and ends without opening its window; when the
        /// user refuses the elevation, it goes on unelevated.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (Definitions.Instance.AlwaysStartAsAdmin && !Definitions.IsAdministrator())
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, string.Join(" ", e.Args.Select(a => "\"" + a + "\"")))
                    {
                        Verb = "runas",
                        UseShellExecute = true,
                        WorkingDirectory = Environment.CurrentDirectory
                    });
                    StartupUri = null;
                    Shutdown();
                }
                catch (Win32Exception) { }
            }
            base.OnStartup(e);
        }
    }
}
