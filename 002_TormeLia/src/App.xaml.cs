using System.Windows;

namespace TormeLia
{
    /// <summary>
    /// The WPF application: it opens MainWindow.xaml (StartupUri), which reads its own
    /// command line (-offline &lt;aircraft configuration&gt;).
    /// </summary>
    public partial class App : Application
    {
    }
}
