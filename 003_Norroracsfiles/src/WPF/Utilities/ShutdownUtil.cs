/*
 * Turns closing a window into hiding it, unless the program has asked to shut down, and holds that
 * shutdown back while tasks are running. Attaching a ShutdownInfo hooks the window's Closing event
 * and gives the ShutdownInfo a callback that calls Close again. Every close attempt restores and
 * hides the window and cancels the close. The close only goes through when
 * IsProgramRequestingShutdown is set and HasActiveTasks returns false. Otherwise ShutdownTimer is
 * started, and a later run of that callback repeats the whole check.
 */
using System.ComponentModel;
using System.Windows;

using NorroRa.Models;

namespace NorroRa.WPF.Utilities
{
    public static class ShutdownUtil
    {
        #region WaitForTasksBeforeShutdown

        public static readonly DependencyProperty WaitForTasksBeforeShutdownProperty =
            DependencyProperty.RegisterAttached(
                "WaitForTasksBeforeShutdown",
                typeof(ShutdownInfo),
                typeof(ShutdownUtil),
                new UIPropertyMetadata(OnWaitForTasksBeforeShutdownChanged));

        public static ShutdownInfo GetWaitForTasksBeforeShutdown(Window obj)
        { return (ShutdownInfo)obj.GetValue(WaitForTasksBeforeShutdownProperty); }
        public static void SetWaitForTasksBeforeShutdown(Window obj, ShutdownInfo value)
        { obj.SetValue(WaitForTasksBeforeShutdownProperty, value); }

        private static void OnWaitForTasksBeforeShutdownChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var window = sender as Window;
            var shutdownInfo = e.NewValue as ShutdownInfo;
            if (shutdownInfo != null)
            {
                // Removing before adding keeps a single Closing subscription even if the property
                // is set more than once.
                window.Closing -= OnClosing;
                window.Closing += OnClosing;
                shutdownInfo.AttachToShutdownTimer(
                    (s, args) =>
                    {
                        window.Close();
                    });
            }
        }

        private static void OnClosing(object sender, CancelEventArgs e)
        {
            var window = sender as Window;
            if (window != null)
            {
                // The ShutdownInfo is read back from the closing window itself, so it must have
                // been attached to that window.
                var shutdownInfo = GetWaitForTasksBeforeShutdown(window);
                // A minimized window is set back to Normal before hiding, so its state is Normal
                // whenever it is shown again.
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                if (window.Visibility != Visibility.Hidden)
                {
                    window.Hide();
                }
                
                // cancel the form's close event
                e.Cancel = true;

                // A close the program did not request, such as the user closing the window, stays
                // cancelled and only hides the window.
                if(shutdownInfo.IsProgramRequestingShutdown)
                {
                    //program requested shutdown
                    if(shutdownInfo.HasActiveTasks())
                    {
                        //wait for tasks to finish
                        shutdownInfo.ShutdownTimer.Start();
                    }
                    else
                    {
                        //we're shutting down
                        e.Cancel = false;
                    }
                }
            }
        }

        #endregion
    }
}
