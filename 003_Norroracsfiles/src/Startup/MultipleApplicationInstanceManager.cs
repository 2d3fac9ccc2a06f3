using System;
using System.Collections.Generic;
using System.Threading;

namespace NorroRa.Startup
{
    /// <summary>
    /// Keeps the program to one instance per user: a second start signals the first instance and then ends.
    /// The first instance raises SingleApplicationInstanceSignalled (the shell shows its window).
    /// </summary>
    public static class MultipleApplicationInstanceManager
    {
        /// <summary>
        /// Raised in the first instance when another start of the program signalled it
        /// </summary>
        public static event Action SingleApplicationInstanceSignalled;

        private static Mutex singleInstanceMutex;
        private static EventWaitHandle signalWaitHandle;
        private static SynchronizationContext synchronizationContext;
        private static ISingleInstanceApp application;

        /// <summary>
        /// Called by the start of the program, on the UI thread. Returns true for the first instance, which then
        /// listens for signals of later starts; returns false (after signalling the first instance) otherwise.
        /// A signal is handed to the application's SignalExternalCommandLineArgs,
        /// which is expected to call SignalSingleApplicationInstance.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName, ISingleInstanceApp application)
        {
            // The user name is part of the name, so each user on the machine gets one instance.
            string userUniqueName = uniqueName + "_" + Environment.UserName;
            // Initially owned by the calling thread. ReleaseMutex in Cleanup must run on that same
            // thread, or it throws.
            singleInstanceMutex = new Mutex(true, userUniqueName, out bool isFirstInstance);

            if (!isFirstInstance)
            {
                // OpenExisting throws when the first instance has not yet created its signal
                // handle. The signal is then lost, and this start still ends.
                try
                {
                    using (EventWaitHandle firstInstanceHandle = EventWaitHandle.OpenExisting(userUniqueName + "_signal"))
                    {
                        firstInstanceHandle.Set();
                    }
                }
                catch (Exception)
                {
                }
                // A second start never owned the mutex, so it disposes it without releasing it.
                singleInstanceMutex.Dispose();
                singleInstanceMutex = null;
                return false;
            }

            MultipleApplicationInstanceManager.application = application;
            // Captured so that signals reach the application on the UI thread. Posting fails if
            // this is called where Current is null.
            synchronizationContext = SynchronizationContext.Current;
            // AutoReset: each wait consumes one signal, so several starts close together can merge
            // into one.
            signalWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, userUniqueName + "_signal");

            Thread listener = new Thread(ListenForSignals);
            // A background thread, so it does not keep the process alive after the UI ends.
            listener.IsBackground = true;
            listener.Name = "SingleInstanceListener";
            listener.Start();
            return true;
        }

        /// <summary>
        /// Raises SingleApplicationInstanceSignalled
        /// </summary>
        public static void SignalSingleApplicationInstance()
        {
            SingleApplicationInstanceSignalled?.Invoke();
        }

        /// <summary>
        /// Releases the instance lock, when the program ends
        /// </summary>
        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Dispose();
                singleInstanceMutex = null;
            }
        }

        private static void ListenForSignals()
        {
            // WaitOne without a timeout returns only true, so this loop runs until the process
            // ends.
            while (signalWaitHandle.WaitOne())
            {
                // Later starts pass no command line, so an empty list is handed on.
                synchronizationContext.Post(state => application.SignalExternalCommandLineArgs(new List<string>()), null);
            }
        }
    }
}
