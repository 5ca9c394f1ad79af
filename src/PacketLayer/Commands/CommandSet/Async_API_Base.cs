/*
 * Keeps each pending asynchronous receiver in a list, so it stays referenced until it reports
 * done. A 500 ms timer removes finished receivers and stops itself once the list is empty.
 * AddAsyncPacketToPool adds a receiver and restarts the timer, and derived command sets call it
 * right after each SendAsync.
 */
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using System.Collections.Generic;
using System.Timers;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet
{
    public class Async_API_Base
    {
        /// <summary>
        /// Guarded by commandListLock, because the timer handler runs on a thread-pool thread while
        /// callers add receivers from their own threads.
        /// </summary>
        private List<AsyncReceiveCleanInterface> commandList = new List<AsyncReceiveCleanInterface>();
        private object commandListLock = new object();

        private Timer CleanTimer = new Timer();

        public Async_API_Base()
        {
            CleanTimer.Elapsed += new ElapsedEventHandler(CleanTimer_Elapsed);
            CleanTimer.AutoReset = true;
            CleanTimer.Interval = 500;
            CleanTimer.Start();
            CleanTimer.Enabled = true;
        }

        private void CleanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (commandListLock)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // checked yet.
                for (int i = commandList.Count - 1; i > -1; i--)
                {
                    if (commandList[i].GetPacketEventDoneFlag())
                    {
                        commandList.RemoveAt(i);
                    }
                }
                if (commandList.Count == 0)
                {
                    CleanTimer.Stop();
                }
            }
        }

        protected void AddAsyncPacketToPool(AsyncReceiveCleanInterface asyncReceivePacket)
        {
            lock (commandListLock)
            {
                // A null receiver is ignored and does not restart the timer.
                if (asyncReceivePacket != null)
                {
                    commandList.Add(asyncReceivePacket);
                    CleanTimer.Start();
                }
            }
        }

        /// <summary>
        /// The finalizer stops the timer; the timer's handler keeps this instance reachable while
        /// the timer runs, so it runs only while requests are pending.
        /// </summary>
        ~Async_API_Base()
        {
            CleanTimer.Close();
            CleanTimer.Dispose();
        }
    }
}
