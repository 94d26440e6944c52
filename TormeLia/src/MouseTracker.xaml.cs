using System;
using System.Windows;
using System.Windows.Threading;
using TormeLia.vMouseSdk;

namespace TormeLia
{
    /// <summary>
    /// Small always-on-top window showing the mouse cursor's screen position, for writing virtual
    /// mouse commands such as (VMOXY:x|y).
    /// </summary>
    public partial class MouseTracker : Window
    {
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        public MouseTracker()
        {
            InitializeComponent();
            timer.Tick += Timer_Tick;
            timer.Start();
            Closed += (s, e) => timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            tbPosition.Text = "X: " + VMouseHook.GetMouseXPosition() + "  Y: " + VMouseHook.GetMouseYPosition();
        }
    }
}
