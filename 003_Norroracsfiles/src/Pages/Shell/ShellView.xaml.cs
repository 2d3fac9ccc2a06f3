/*
 * The main window's code-behind. When the Windows session ends, it marks the title and delays
 * returning until TaskSystem reports no active tasks.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using NorroRa.Events;
using NorroRa.Pages;
using NorroRa.Threading;

namespace NorroRa.Pages
{
    public partial class ShellView : Window
    {
        private DispatcherTimer closeTimer;            

        #region Lifecycle Methods

        public ShellView()
        {
            InitializeComponent();

            // NOTE: go check ShellViewModel.OnClose() for cleaning up other resources
            Application.Current.SessionEnding +=  this.OnApplicationSessionEnding;

        }

        private void OnApplicationSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // The handler runs on the UI thread and blocks it, polling every 250 ms until
            // NumberOfActiveTasks reaches zero.
            this.Title += " (DO NOT FORCE SHUTDOWN: Writing to database)";

            // Await any running tasks.
            while (TaskSystem.NumberOfActiveTasks > 0)
            {
                // Wait a bit.
                Thread.Sleep(250);
            }
        }



        #endregion

        /// <summary>
        /// Defers entirely to the base Window closing behaviour.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }
    }
}
