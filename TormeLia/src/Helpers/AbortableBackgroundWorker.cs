/*
 * Lets a BackgroundWorker's running DoWork handler be stopped by aborting its thread. OnDoWork
 * records the executing thread and Abort takes and aborts it. The resulting ThreadAbortException
 * is then caught, reported as cancelled and reset.
 */
using System.ComponentModel;
using System.Threading;

namespace TormeLia.Helpers
{
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true; //We must set Cancel property to true!
                Thread.ResetAbort(); //Prevents ThreadAbortException propagation
            }
            finally
            {
                workerThread = null;
            }
        }

        public void Abort()
        {
            // Exchange clears the field atomically, so only one caller gets the thread to abort.
            Thread thread = Interlocked.Exchange(ref workerThread, null);
            if (thread != null)
            {
                thread.Abort();
            }
        }
    }
}
