/*
 * Collects a trial code, passes it to the shared TrialManager and judges success by reading the
 * trial state back. TrialCode and IsExtending both feed the CanExtendTrial guard, so the action is
 * off while the field is blank or a run is in progress. Outcomes appear in Message.
 */
using System;
using Stylet;
using NorroRa.Models.Trial;

namespace NorroRa.Pages
{
    /// <summary>
    /// The dialog in which the user enters a trial code. The TrialManager keeps the code
    /// only when it validates; the dialog closes with a true result when the trial is then active.
    /// </summary>
    public class ExtendTrialDialogViewModel : Screen
    {
        public string Title { get; } = "Extend Trial";

        private string _trialCode = "";
        public string TrialCode
        {
            get { return _trialCode; }
            set
            {
                SetAndNotify(ref _trialCode, value);
                // CanExtendTrial is computed from TrialCode, so the guard must be re-announced on
                // every edit.
                NotifyOfPropertyChange(() => CanExtendTrial);
            }
        }

        private string _message = "";
        public string Message
        {
            get { return _message; }
            private set { SetAndNotify(ref _message, value); }
        }

        private bool _isExtending;
        public bool IsExtending
        {
            get { return _isExtending; }
            private set
            {
                SetAndNotify(ref _isExtending, value);
                NotifyOfPropertyChange(() => CanExtendTrial);
            }
        }

        public bool CanExtendTrial
        {
            get { return !IsExtending && !String.IsNullOrWhiteSpace(TrialCode); }
        }

        public async System.Threading.Tasks.Task ExtendTrial()
        {
            if (!CanExtendTrial)
                return;

            // Set before the first await so a second click cannot start another run; finally
            // clears it on every path.
            IsExtending = true;
            bool isCodeAccepted = false;
            try
            {
                string trialCode = TrialCode.Trim();
                TrialManager trialManager = await TrialManager.GetTrialManager();

                trialManager.SetTimestampInRegistry(trialCode);
                trialManager.CheckIsTrialActive();

                // Acceptance comes from re-reading state, not from a return value: the trial must
                // be active and the stored timestamp must equal the trimmed code, so " abc " is
                // stored and compared as "abc".
                isCodeAccepted = trialManager.TrialInfo.IsTrialActive && trialManager.TrialInfo.Timestamp == trialCode;
                if (!isCodeAccepted)
                    Message = "The trial code is not valid.";
            }
            catch (Exception)
            {
                Message = "The trial could not be extended.";
            }
            finally
            {
                IsExtending = false;
            }

            // Runs after finally, so IsExtending is already reset; on failure the dialog stays
            // open and shows Message.
            if (isCodeAccepted)
            {
                RequestClose(true);
            }
        }

        public void Cancel()
        {
            RequestClose(false);
        }
    }
}
