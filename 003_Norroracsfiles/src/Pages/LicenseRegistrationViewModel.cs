/*
 * Lets the program go on only after a license check. The constructor starts one check that
 * validates the stored license online. If the license is not valid, the check loads the trial
 * state and a message of the day, then asks for the main window to be shown. The user can then
 * open the license or trial-code dialogs, whose outcomes are re-read from the managers, or
 * continue an active trial. Every path that lets the program go on passes through
 * PublishLicenseSuccessfullyRegistered.
 */
using System;
using Stylet;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Models.Http;
using NorroRa.Models.Trial;

namespace NorroRa.Pages
{
    /// <summary>
    /// The first screen of the shell: lets the program go on (LicenseSuccessfullyRegisteredEvent)
    /// only with a valid license or an active trial.
    /// </summary>
    public class LicenseRegistrationViewModel : Screen
    {
        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        private ILicenseRegistrationEntryDialogFactory licenseRegistrationEntryDialogFactory;
        private IExtendTrialDialogFactory extendTrialDialogFactory;

        /// <summary>
        /// Null until the trial state loads, and stays null if loading it failed; IsTrialActive
        /// only becomes true while it is non-null, which ContinueTrial relies on.
        /// </summary>
        private TrialManager trialManager;
        /// <summary>
        /// Caches the single check task so the check starts only once.
        /// </summary>
        private System.Threading.Tasks.Task initialization;
        /// <summary>
        /// Set once and never cleared; once it is set every action guard reads false and
        /// PublishLicenseSuccessfullyRegistered does nothing.
        /// </summary>
        private bool hasPublishedLicenseSuccessfullyRegistered = false;

        private bool _isCheckingLicense;
        public bool IsCheckingLicense
        {
            get { return _isCheckingLicense; }
            private set
            {
                // All three action guards read this flag, so each must be re-announced.
                SetAndNotify(ref _isCheckingLicense, value);
                NotifyOfPropertyChange(() => CanEnterLicense);
                NotifyOfPropertyChange(() => CanExtendTrial);
                NotifyOfPropertyChange(() => CanContinueTrial);
            }
        }

        private bool _isLicenseValid;
        public bool IsLicenseValid
        {
            get { return _isLicenseValid; }
            private set { SetAndNotify(ref _isLicenseValid, value); }
        }

        private bool _isTrialActive;
        public bool IsTrialActive
        {
            get { return _isTrialActive; }
            private set
            {
                SetAndNotify(ref _isTrialActive, value);
                NotifyOfPropertyChange(() => CanContinueTrial);
            }
        }

        private string _trialStatusMessage = "";
        public string TrialStatusMessage
        {
            get { return _trialStatusMessage; }
            private set { SetAndNotify(ref _trialStatusMessage, value); }
        }

        private string _licenseMessage = "";
        public string LicenseMessage
        {
            get { return _licenseMessage; }
            private set { SetAndNotify(ref _licenseMessage, value); }
        }

        private string _userMessage = "";
        public string UserMessage
        {
            get { return _userMessage; }
            private set { SetAndNotify(ref _userMessage, value); }
        }

        private string _messageOfTheDayForTrialUsers = "";
        public string MessageOfTheDayForTrialUsers
        {
            get { return _messageOfTheDayForTrialUsers; }
            private set { SetAndNotify(ref _messageOfTheDayForTrialUsers, value); }
        }

        public bool CanEnterLicense
        {
            // Both dialogs stay available whether or not a trial is active, until the program has
            // been let through.
            get { return !IsCheckingLicense && !hasPublishedLicenseSuccessfullyRegistered; }
        }

        public bool CanExtendTrial
        {
            get { return !IsCheckingLicense && !hasPublishedLicenseSuccessfullyRegistered; }
        }

        public bool CanContinueTrial
        {
            get { return IsTrialActive && !IsCheckingLicense && !hasPublishedLicenseSuccessfullyRegistered; }
        }

        public LicenseRegistrationViewModel(IWindowManager windowManager, IEventAggregator eventAggregator,
            ILicenseRegistrationEntryDialogFactory licenseRegistrationEntryDialogFactory, IExtendTrialDialogFactory extendTrialDialogFactory)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.licenseRegistrationEntryDialogFactory = licenseRegistrationEntryDialogFactory;
            this.extendTrialDialogFactory = extendTrialDialogFactory;

            // Starts the check without awaiting; the running task is kept in initialization and
            // the constructor returns at once.
            InitializeAsync();
        }

        /// <summary>
        /// Validates the stored license, then reads the trial state when the license is not valid.
        /// Started once (by the constructor); later calls return the same task.
        /// </summary>
        public System.Threading.Tasks.Task InitializeAsync()
        {
            if (initialization == null)
            {
                initialization = CheckLicenseAndTrialAsync();
            }
            return initialization;
        }

        private async System.Threading.Tasks.Task CheckLicenseAndTrialAsync()
        {
            // Disables every action during the check; finally clears it, even after the early
            // return for a valid license.
            IsCheckingLicense = true;
            try
            {
                // Declared outside the inner try so that if getting the manager throws,
                // ReadLicenseMessages receives null and clears both messages.
                LicenseManager licenseManager = null;
                try
                {
                    licenseManager = await LicenseManager.GetLicenseManagerAsync();
                    await licenseManager.ValidateLicenseInformationOnlineFromLocalFileAsync();
                    IsLicenseValid = licenseManager.IsLicenseValid;
                }
                catch (Exception)
                {
                    // Any failure during validation counts as an invalid license, so the flow
                    // falls through to the trial check.
                    IsLicenseValid = false;
                }
                ReadLicenseMessages(licenseManager);

                if (IsLicenseValid)
                {
                    PublishLicenseSuccessfullyRegistered();
                    // A valid license skips both the trial load and the request to show the main
                    // window.
                    return;
                }

                await LoadTrialStateAsync();

                // The user has to act on this screen, so the shell window is shown even when set to start minimized
                eventAggregator.Publish(new RequestShowMainWindowEvent(true));
            }
            finally
            {
                IsCheckingLicense = false;
            }
        }

        private void ReadLicenseMessages(LicenseManager licenseManager)
        {
            // A missing manager or missing license info leaves both messages empty; UserMessage is
            // filled only when ShowUserMessage is set.
            LicenseInformation licenseInfo = licenseManager?.LicenseInfo;
            LicenseMessage = licenseInfo?.Message ?? "";
            UserMessage = licenseInfo != null && licenseInfo.ShowUserMessage ? (licenseInfo.UserMessage ?? "") : "";
        }

        private async System.Threading.Tasks.Task LoadTrialStateAsync()
        {
            // In its own try, so a failure to fetch the message of the day only empties that text
            // and does not skip loading the trial manager.
            try
            {
                WebInfoManager webInfoManager = await WebInfoManager.GetWebInfoManagerAsync();
                MessageOfTheDayForTrialUsers = webInfoManager?.LatestWebInfo?.MessageOfTheDayForTrialUsers ?? "";
            }
            catch (Exception)
            {
                MessageOfTheDayForTrialUsers = "";
            }

            try
            {
                trialManager = await TrialManager.GetTrialManager();
            }
            catch (Exception)
            {
                // A manager that cannot be obtained leaves trialManager null, which
                // RefreshTrialState reports as no active trial.
                trialManager = null;
            }
            RefreshTrialState();
        }

        /// <summary>
        /// Reads the trial state again. A trial state that cannot be read counts as no active trial.
        /// </summary>
        private void RefreshTrialState()
        {
            // Computed into locals first, so the bound properties change once, after any exception
            // has been turned into the inactive defaults.
            bool isTrialActive = false;
            int daysRemaining = 0;
            try
            {
                if (trialManager != null)
                {
                    trialManager.CheckIsTrialActive();
                    isTrialActive = trialManager.TrialInfo.IsTrialActive;
                    // Remaining days are only requested for an active trial; otherwise they stay
                    // 0.
                    daysRemaining = isTrialActive ? trialManager.GetDaysRemainingInTrial(trialManager.TrialInfo) : 0;
                }
            }
            catch (Exception)
            {
                isTrialActive = false;
                daysRemaining = 0;
            }

            IsTrialActive = isTrialActive;
            if (isTrialActive)
            {
                // Singular only for exactly one day: 1 gives "1 day remaining in your trial.",
                // while 5 gives "5 days remaining in your trial." and 0 gives "0 days remaining in
                // your trial.".
                TrialStatusMessage = daysRemaining == 1 ? "1 day remaining in your trial." : daysRemaining + " days remaining in your trial.";
            }
            else
            {
                TrialStatusMessage = "No active trial. Enter a license key, or a trial code to extend the trial.";
            }
        }

        public void EnterLicense()
        {
            if (!CanEnterLicense)
                return;

            LicenseRegistrationEntryDialogViewModel dialog = licenseRegistrationEntryDialogFactory.CreateLicenseRegistrationEntryDialog();
            // The opened and closed events bracket ShowDialog, which blocks until the dialog
            // closes.
            eventAggregator.Publish(new ModalWindowOpenedEvent(dialog, this));
            bool? result = windowManager.ShowDialog(dialog);
            eventAggregator.Publish(new ModalWindowClosedEvent(dialog, this));

            // If no LicenseManager instance has been initialized, the screen keeps its current
            // state.
            LicenseManager licenseManager = LicenseManager.InitializedInstance;
            if (licenseManager == null)
                return;

            // Refreshed even after a cancelled dialog, so the screen shows the manager's latest
            // state and messages.
            IsLicenseValid = licenseManager.IsLicenseValid;
            ReadLicenseMessages(licenseManager);

            // All three must hold: the dialog closed with true, the dialog saw a valid license,
            // and the manager still reports one.
            if (result == true && dialog.IsLicenseValid && licenseManager.IsLicenseValid)
            {
                PublishLicenseSuccessfullyRegistered();
            }
        }

        public void ContinueTrial()
        {
            if (!CanContinueTrial)
                return;

            // The trial may have ended while this screen was open
            RefreshTrialState();
            // A trial found inactive on refresh stops here, and the status message already says
            // so.
            if (!IsTrialActive)
                return;

            // trialManager is non-null here, because IsTrialActive was just set true from it.
            trialManager.OnTrialContinued();
            PublishLicenseSuccessfullyRegistered();
        }

        public void ExtendTrial()
        {
            if (!CanExtendTrial)
                return;

            ExtendTrialDialogViewModel dialog = extendTrialDialogFactory.CreateExtendTrialDialog();
            eventAggregator.Publish(new ModalWindowOpenedEvent(dialog, this));
            // The dialog result is ignored; the trial state is re-read afterward whatever the
            // outcome.
            windowManager.ShowDialog(dialog);
            eventAggregator.Publish(new ModalWindowClosedEvent(dialog, this));

            RefreshTrialState();
        }

        private void PublishLicenseSuccessfullyRegistered()
        {
            // Every path that lets the program go on calls this method, so the flag makes the
            // event fire at most once.
            if (hasPublishedLicenseSuccessfullyRegistered)
                return;

            hasPublishedLicenseSuccessfullyRegistered = true;
            eventAggregator.Publish(new LicenseSuccessfullyRegisteredEvent());
        }
    }
}
