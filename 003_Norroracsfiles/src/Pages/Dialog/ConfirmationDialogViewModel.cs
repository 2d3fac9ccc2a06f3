/*
 * A Stylet screen holding the text and options of a confirm-or-cancel dialog. A caller such as
 * ProfileViewModel.Delete sets Title, MessageHeader, Message and ConfirmButtonText, then shows the
 * dialog with IWindowManager.ShowDialog. Confirm closes it through RequestClose(true), so
 * ShowDialog returns true only on confirmation. Each bindable property raises change notification
 * through SetAndNotify, and the alert-border members let a caller ask the view to flash its
 * border.
 */
using Stylet;
using NorroRa.Models;

namespace NorroRa.Pages
{
    public class ConfirmationDialogViewModel : Screen
    {
        #region Public Properties

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetAndNotify(ref _title, value); }
        }
        private string _messageHeader;
        public string MessageHeader
        {
            get { return _messageHeader; }
            set { SetAndNotify(ref _messageHeader, value); }
        }
        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetAndNotify(ref _message, value); }
        }
        private string _messageFooter;
        public string MessageFooter
        {
            get { return _messageFooter; }
            set { SetAndNotify(ref _messageFooter, value); }
        }

        private bool _showMessageCheckBox;
        public bool ShowMessageCheckBox
        {
            get { return _showMessageCheckBox; }
            set { SetAndNotify(ref _showMessageCheckBox, value); }
        }

        private string _messageCheckBox;
        public string MessageCheckBox
        {
            get { return _messageCheckBox; }
            set { SetAndNotify(ref _messageCheckBox, value); }
        }

        private bool _isMessageCheckBoxChecked;
        public bool IsMessageCheckBoxChecked
        {
            get { return _isMessageCheckBoxChecked; }
            set { SetAndNotify(ref _isMessageCheckBoxChecked, value); }
        }

        private string _confirmButtonText;
        public string ConfirmButtonText
        {
            get { return _confirmButtonText; }
            set { SetAndNotify(ref _confirmButtonText, value); }
        }

        /// <summary>
        /// Defaults to true, so the dialog offers a cancel button unless the caller turns it off.
        /// </summary>
        private bool _showCancelButton = true;
        public bool ShowCancelButton
        {
            get { return _showCancelButton; }
            set { SetAndNotify(ref _showCancelButton, value); }
        }

        #endregion

        private IWindowManager windowManager;
        private ProfileManager profileManager;

        #region Public Helpers

        /// <summary>
        /// Without injected services, this constructor fills in the title, header and button text
        /// and sets AlertBorderZIndex to -1 instead of its default 10. The windowManager and
        /// profileManager fields stay null.
        /// </summary>
        public ConfirmationDialogViewModel()
        {
            Title = "Test Title";
            MessageHeader = "This is a test message\n" +
                            "This is a test message\n" +
                            "This is a test message\n" +
                            "This is a test message\n\n";
            ConfirmButtonText = "Test Confirm";
            AlertBorderZIndex = -1;
        }

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// Window initializer that takes profile dependency via inject.
        /// </summary>
        public ConfirmationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
        {
            this.windowManager = windowManager;
            this.profileManager = profileManager;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// RequestClose(true) ends the dialog with a true result, which is the value callers test
        /// before acting.
        /// </summary>
        public void Confirm()
        {
            RequestClose(true);
        }

        #endregion

        #region View Functionality

        /// <summary>
        /// Starts at 10; only the parameterless constructor lowers it, to -1.
        /// </summary>
        private int _alertBorderZIndex = 10;
        public int AlertBorderZIndex
        {
            get { return _alertBorderZIndex; }
            set { SetAndNotify(ref _alertBorderZIndex, value); }
        }
        private bool _flashAlertBorder = false;
        public bool FlashAlertBorder
        {
            get { return _flashAlertBorder; }
            set
            {
                // Assigns and notifies unconditionally, unlike SetAndNotify, which skips
                // notification when the value is unchanged. A second TriggerFlashAlertBorder call
                // while the flag is still true therefore still raises PropertyChanged.
                _flashAlertBorder = value;
                NotifyOfPropertyChange(() => FlashAlertBorder);
            }
        }

        /// <summary>
        /// Sets the flag to true only; nothing in this class resets it to false.
        /// </summary>
        public void TriggerFlashAlertBorder()
        {
            FlashAlertBorder = true;
        }

        #endregion
    }
}
