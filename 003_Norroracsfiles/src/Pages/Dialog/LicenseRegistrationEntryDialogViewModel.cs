/*
 * Collects a license key, name and e-mail, checks them locally, then registers them online through
 * the shared LicenseManager and reads validity and its message back. Each input setter
 * re-announces CanRegisterLicense, which also blocks while IsRegistering is set. The dialog closes
 * with true only on a valid license; otherwise it stays open, with Message explaining why.
 */
using System;
using Stylet;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// The dialog in which the user registers a license key online.
    /// Closes with a true result only when the license is then valid.
    /// </summary>
    public class LicenseRegistrationEntryDialogViewModel : Screen
    {
        public string Title { get; } = "Register License";

        private string _licenseKey = "";
        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                SetAndNotify(ref _licenseKey, value);
                // The guard reads all three inputs, so each setter must re-announce it.
                NotifyOfPropertyChange(() => CanRegisterLicense);
            }
        }

        private string _name = "";
        public string Name
        {
            get { return _name; }
            set
            {
                SetAndNotify(ref _name, value);
                NotifyOfPropertyChange(() => CanRegisterLicense);
            }
        }

        private string _email = "";
        public string Email
        {
            get { return _email; }
            set
            {
                SetAndNotify(ref _email, value);
                NotifyOfPropertyChange(() => CanRegisterLicense);
            }
        }

        private string _message = "";
        public string Message
        {
            get { return _message; }
            private set { SetAndNotify(ref _message, value); }
        }

        private bool _isRegistering;
        public bool IsRegistering
        {
            get { return _isRegistering; }
            private set
            {
                SetAndNotify(ref _isRegistering, value);
                NotifyOfPropertyChange(() => CanRegisterLicense);
            }
        }

        private bool _isLicenseValid;
        public bool IsLicenseValid
        {
            get { return _isLicenseValid; }
            private set { SetAndNotify(ref _isLicenseValid, value); }
        }

        public bool CanRegisterLicense
        {
            get
            {
                // All three fields must hold non-blank text and no registration may be running; a
                // name made only of spaces keeps the action off.
                return !IsRegistering &&
                    !String.IsNullOrWhiteSpace(LicenseKey) &&
                    !String.IsNullOrWhiteSpace(Name) &&
                    !String.IsNullOrWhiteSpace(Email);
            }
        }

        /// <summary>
        /// Registers the entered license online and shows the outcome.
        /// </summary>
        public async System.Threading.Tasks.Task RegisterLicense()
        {
            // Re-checks the guard so the method keeps its rules even if invoked while the guard is
            // false.
            if (!CanRegisterLicense)
                return;

            //The license file is only read back when its information is valid
            if (!new LicenseInformation(LicenseKey.Trim(), Name.Trim(), Email.Trim(), "", "", "", true).IsInfoValid())
            {
                Message = "Enter the license key, a name of at least 3 characters and an e-mail address such as name@example.com.";
                return;
            }

            // Blocks a second registration while the online call is awaited; finally clears it.
            IsRegistering = true;
            Message = "Registering license...";
            try
            {
                LicenseManager licenseManager = await LicenseManager.GetLicenseManagerAsync();
                await licenseManager.RegisterLicenseOnlineAsync(LicenseKey.Trim(), Name.Trim(), Email.Trim());

                // Results are read from the manager after the call rather than from a return
                // value.
                IsLicenseValid = licenseManager.IsLicenseValid;
                string licenseMessage = licenseManager.LicenseInfo?.Message;
                // An empty or missing manager message falls back to the generic failure text.
                Message = !String.IsNullOrEmpty(licenseMessage) ? licenseMessage : "The license could not be registered.";
            }
            catch (Exception)
            {
                // Any exception counts as an invalid license, so the dialog stays open.
                IsLicenseValid = false;
                Message = "The license could not be registered.";
            }
            finally
            {
                IsRegistering = false;
            }

            // Checked after finally, so IsRegistering is reset before the dialog closes.
            if (IsLicenseValid)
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
