/*
 * Holds shutdown state: a flag for a shutdown the program requested, a quarter-second
 * DispatcherTimer, and a check on TaskSystem's count of active tasks. Callers attach a Tick
 * handler and then start the timer.
 */
using System;
using System.Windows.Threading;

namespace NorroRa.Models
{
    public class ShutdownInfo
    {
        public bool IsProgramRequestingShutdown { get; set; }

        public DispatcherTimer ShutdownTimer = new DispatcherTimer();

        EventHandler shutdownEventHandler;

        public ShutdownInfo()
        {
            ShutdownTimer.Interval = TimeSpan.FromSeconds(1.0/4.0);
        }

        /// <summary>
        /// Detaches the previously attached handler first, so repeated calls replace it instead of
        /// stacking handlers.
        /// </summary>
        public void AttachToShutdownTimer(EventHandler handler)
        {
            if (shutdownEventHandler != null)
            {
                ShutdownTimer.Tick -= shutdownEventHandler;
            }

            shutdownEventHandler = handler;
            ShutdownTimer.Tick += handler;
        }

        public void StartShutdownTimer()
        {
            ShutdownTimer.Start();
        }

        public bool HasActiveTasks()
        {
            if (NorroRa.Threading.TaskSystem.NumberOfActiveTasks > 0)
            {
                return true;
            }

            return false;
        }
    }
}
