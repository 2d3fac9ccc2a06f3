/*
 * A Stylet dialog screen that collects a profile name, used both to create a profile and, with
 * IsEditModeEnabled and PreviousName set, to rename one. CanConfirmCreateProfile is the guard
 * Stylet pairs with ConfirmCreateProfile. It rejects empty names, unchanged names in edit mode,
 * names already held by another profile in ProfileManager, and names that are too long or contain
 * invalid file-name characters. The Name setter re-raises notifications for the guard and for
 * ShowInvalidProfileNameMessage because both are computed from Name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stylet;
using NorroRa.DataAccess;
using NorroRa.Models;


namespace NorroRa.Pages
{
    public class ProfileCreationDialogViewModel : Screen
    {
        #region PUBLIC MEMBERS

        private IWindowManager windowManager;
        private ProfileManager profileManager;

        private bool _iseditModeEnabled = false;
        public bool IsEditModeEnabled
        {
            get { return _iseditModeEnabled; }
            set 
            {
                SetAndNotify(ref _iseditModeEnabled, value);
            }
        }

        public string PreviousName { get; set; }

        private string _name = null;
        public string Name
        {
            get { return _name; }
            set {
                SetAndNotify(ref _name, value);
                NotifyOfPropertyChange(() => CanConfirmCreateProfile);
                NotifyOfPropertyChange(() => ShowInvalidProfileNameMessage);
            }
        }

        public bool ShowInvalidProfileNameMessage
        {
            get
            {
                // Hides the warning for an empty name and for an untouched name in edit mode.
                // Editing "Alpha" with Name still "Alpha" shows nothing. "Alpha " is rejected by
                // the trimmed comparison yet differs from PreviousName, so the warning appears.
                return !CanConfirmCreateProfile && 
                    !String.IsNullOrEmpty(Name) && 
                    (IsEditModeEnabled == false || PreviousName != Name);
            }
        }

        #endregion

        #region Lifecycle Methods

        public ProfileCreationDialogViewModel()
        {
            Name = "Test Name";
            IsEditModeEnabled = true;
        }

        /// <summary>
        /// Window initializer that takes profile dependency via inject.
        /// </summary>
        public ProfileCreationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
        {
            this.windowManager = windowManager;
            this.profileManager = profileManager;
        }
        #endregion

        #region Public Functions

        public void ConfirmCreateProfile()
        {
            // Trailing whitespace is trimmed from both names before closing, so callers reading
            // Name and PreviousName after a true result get the trimmed values. In edit mode
            // PreviousName must not be null.
            if (IsEditModeEnabled) PreviousName = PreviousName.TrimEnd();
            Name = Name.TrimEnd();
            this.RequestClose(true);
        }
        
        public bool CanConfirmCreateProfile
        {
            get
            {
                // Cannot be empty
                if (String.IsNullOrEmpty(Name))
                {
                    return false;
                }

                // Cannot be the same as initial in edit mode
                if (IsEditModeEnabled && 
                    Name.TrimEnd() == PreviousName.TrimEnd())
                {
                    return false;
                }

                // Check against duplicates and invalid characters
                if (IsDuplicateFileName() || !IsFileNameValid())
                {
                    return false;
                }

                return true;
            }
        }

        private bool IsFileNameValid()
        {
            // Check against maximum length (240 to include 15 outside character buffer):
            //   https://learn.microsoft.com/en-US/windows/win32/fileio/naming-a-file#maximum-path-length-limitation
            int characterCount = ProfileRepository.GetProfilePath("").Length + Name.Length;
            // The limit applies to the profile folder path plus the name. If GetProfilePath("")
            // returned 100 characters, names of up to 139 characters would pass.
            if (characterCount >= 240)
            {
                return false;
            }

            char[] invalidChars = Path.GetInvalidFileNameChars();
            return !Name.Any(f => invalidChars.Contains(f));
        }

        private bool IsDuplicateFileName()
        {
            // Create a list of the profile names
            List<string> profileNames = new List<string>();
            // Collects every name from profileManager.Profiles. The candidate is later compared
            // after TrimEnd, while stored names are used as they are.
            foreach (var profile in profileManager.Profiles)
            {
                profileNames.Add(profile.Name);
            }

            // ---- Editing? Remove itself
            if (IsEditModeEnabled)
            {
                // List.Remove drops only the first exact match, so the profile being renamed does
                // not count as its own duplicate.
                profileNames.Remove(PreviousName);
            }

            // ---- Check for duplicates
            return profileNames.Contains(Name.TrimEnd(), new StringToLowerComparer());
        }

        private bool _flashAlertBorder = false;
        public bool FlashAlertBorder
        {
            get { return _flashAlertBorder; }
            set
            {
                _flashAlertBorder = value;
                NotifyOfPropertyChange(() => FlashAlertBorder);
            }
        }
        /// <summary>
        /// Sets FlashAlertBorder, whose setter notifies even when the flag is already true.
        /// </summary>
        public void TriggerFlashAlertBorder()
        {
            FlashAlertBorder = true;
        }
        #endregion
    }
}
