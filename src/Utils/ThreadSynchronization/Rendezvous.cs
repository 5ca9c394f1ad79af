using System.Threading;

namespace CommunicationLibrary.Communication.Utils.ThreadSynchronization
{
    /// <summary>
    /// Lets threads wait until every started unit of work has finished: MarkStart raises a counter
    /// and closes the gate, MarkFinish lowers it and opens the gate at zero. The event starts
    /// signaled, so Wait returns at once before any MarkStart.
    /// </summary>
    public class Rendezvous
    {
        private readonly ManualResetEvent Synch = new ManualResetEvent(true);
        private readonly object Locker = new object();
        private int Counter;

        public void MarkStart()
        {
            lock (Locker)
            {
                // Clamping keeps surplus finish calls from leaving a negative count that later
                // starts would have to make up.
                if (Counter < 0) Counter = 0;
                Counter++;
                Synch.Reset();
            }
        }

        public void Wait()
        {
            Synch.WaitOne();
        }


        public void Wait(int timeout)
        {
            Synch.WaitOne(timeout);
        }


        public void MarkFinishAndWait()
        {
            lock (Locker)
            {
                if (--Counter <= 0) Synch.Set();
            }
            Wait();
        }
        public void MarkFinish()
        {
            lock (Locker)
            {
                if (--Counter <= 0) Synch.Set();
            }
        }

    }
}
