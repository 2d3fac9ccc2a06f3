using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorroRa.Threading
{
    /// <summary>
    /// Runs background work (database writes) off the UI thread, one action at a time,
    /// in the order the actions were started.
    /// </summary>
    public static class TaskSystem
    {
        private static readonly object queueLock = new object();
        private static Task lastTask = Task.CompletedTask;
        private static int numberOfActiveTasks;

        /// <summary>
        /// The number of started actions that have not finished yet (running or waiting for their turn).
        /// </summary>
        public static int NumberOfActiveTasks
        {
            get { return Volatile.Read(ref numberOfActiveTasks); }
        }

        /// <summary>
        /// Queues an action to run in the background after every action started before it.
        /// An exception thrown by the action is logged and does not stop the actions queued after it.
        /// </summary>
        public static void StartTask(Action action)
        {
            lock (queueLock)
            {
                Interlocked.Increment(ref numberOfActiveTasks);
                lastTask = lastTask.ContinueWith(
                    previous => RunAction(action),
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default);
            }
        }

        private static void RunAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Diagnostics.Debug.LogError("A background task failed: " + exception);
            }
            finally
            {
                Interlocked.Decrement(ref numberOfActiveTasks);
            }
        }
    }
}
