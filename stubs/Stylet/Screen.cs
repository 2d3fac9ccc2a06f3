// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Windows;

namespace Stylet
{
    public class CloseEventArgs : EventArgs
    {
    }

    /// <summary>A view model with a lifetime that ends when it is closed.</summary>
    public interface IScreen
    {
        event EventHandler<CloseEventArgs> Closed;

        void RequestClose(bool? dialogResult = null);
    }

    public class Screen : PropertyChangedBase, IScreen
    {
        private bool isClosed;
        private Window window;
        private bool windowIsModal;

        public event EventHandler<CloseEventArgs> Closed;

        /// <summary>
        /// Closes this screen: the window showing it (if any) closes, with dialogResult when shown modally,
        /// then OnClose runs and Closed is raised. Does nothing if the screen is already closed.
        /// </summary>
        public void RequestClose(bool? dialogResult = null)
        {
            if (isClosed)
            {
                return;
            }
            isClosed = true;
            Window shownIn = window;
            window = null;
            if (shownIn != null)
            {
                shownIn.Closed -= OnWindowClosed;
                if (windowIsModal && dialogResult.HasValue)
                {
                    shownIn.DialogResult = dialogResult;
                }
                else
                {
                    shownIn.Close();
                }
            }
            OnClose();
            Closed?.Invoke(this, new CloseEventArgs());
        }

        /// <summary>Runs once when the screen closes.</summary>
        protected virtual void OnClose()
        {
        }

        /// <summary>Called by WindowManager: the screen is now shown in window (and is open again).</summary>
        internal void AttachWindow(Window shownIn, bool modal)
        {
            isClosed = false;
            window = shownIn;
            windowIsModal = modal;
            shownIn.Closed += OnWindowClosed;
        }

        internal Window Window
        {
            get { return window; }
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The window is gone (closed by the user or the system): close the screen without touching it.
            ((Window)sender).Closed -= OnWindowClosed;
            window = null;
            RequestClose();
        }
    }

    public static class ScreenExtensions
    {
        /// <summary>Makes child close when parent closes.</summary>
        public static T ConductWith<T>(this T child, IScreen parent) where T : IScreen
        {
            parent.Closed += (sender, e) => child.RequestClose();
            return child;
        }
    }
}
