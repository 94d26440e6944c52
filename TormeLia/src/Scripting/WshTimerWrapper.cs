using System.Timers;

namespace TormeLia.Scripting
{
    /// <summary>
    /// The timer behind setTimeout and setInterval of Windows Script Host scripts. It repeats until
    /// stopped; a timeout stops it in its own Tick handler.
    /// </summary>
    public class WshTimerWrapper
    {
        public delegate void Elapsed(WshTimerWrapper sender);
        public event Elapsed Tick;

        public string tag;
        public object[] prms;

        private Timer timer;

        public WshTimerWrapper(int milliseconds)
        {
            timer = new Timer(milliseconds > 0 ? milliseconds : 1);
            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Tick?.Invoke(this);
        }

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// No parameters are handed on as null, as WshInclude does for its calls.
        /// </summary>
        public object[] GetParameters()
        {
            return (prms == null || prms.Length == 0) ? null : prms;
        }
    }
}
