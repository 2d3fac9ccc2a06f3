/*
 * A list-item view model wrapping one Profile on the profile selection page. SetProfile copies the
 * profile's name, favorite flag and timelines into bindable properties. The actions then talk to
 * the rest of the app only through IEventAggregator, publishing load, delete, rename-request and
 * favorite events. Each dialog it shows is bracketed by ModalWindowOpenedEvent before ShowDialog
 * and ModalWindowClosedEvent afterward, whether or not the user confirmed.
 */
using Stylet;
using StyletIoC;
using NorroRa.DataAccess;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <remarks>
    /// Published events:
    /// - LoadProfileEvent
    /// - ProfileToggleFavoriteEvent
    /// </remarks>
    public class ProfileViewModel : Screen
    {
        /// <summary>
        /// Holds the profile's timelines as copied from its TimelineManager by SetProfile and
        /// RefreshStats.
        /// </summary>
        public BindableCollection<Timeline> Timelines { get; set; } = new BindableCollection<Timeline>();
        private string _profileName = "Unname Profile";
        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        private IConfirmationDialogFactory confirmationDialogFactory;
        private IProfileCreationDialogFactory profileCreationDialogFactory; 

        private Profile _profile;
        private bool _isFavorited;


        public Profile Profile
        {
            get { return _profile; }
            set { SetAndNotify(ref _profile, value); }
        }
        public string ProfileName
        {
            get { return _profileName; }
            set { SetAndNotify(ref _profileName, value); }
        }
        public bool IsFavorited
        {
            get { return _isFavorited; }
            set { SetAndNotify(ref _isFavorited, value); }
        }

        #region Lifecycle Methods

        /// <summary>
        /// For design time.
        /// </summary> 
        public ProfileViewModel()
        {
            ProfileName = "Design Profile";

            // Seven null timelines give the collection items even though no Profile exists.
            Timelines.Add(null);
            Timelines.Add(null);
            Timelines.Add(null);
            Timelines.Add(null);
            Timelines.Add(null);
            Timelines.Add(null);
            Timelines.Add(null);
        }

        /// <summary>
        /// Window initializer that takes profile dependency via inject.
        /// </summary>
        public ProfileViewModel(IWindowManager windowManager, 
            IEventAggregator eventAggregator,
            IConfirmationDialogFactory confirmationDialogFactory,
            IProfileCreationDialogFactory profileCreationDialogFactory)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.confirmationDialogFactory = confirmationDialogFactory;
            this.profileCreationDialogFactory = profileCreationDialogFactory;
        }

        #endregion

        #region Public Functions

        public void LoadProfile()
        {
            // Only publishes the current Profile; the loading itself is done by whichever handler
            // receives LoadProfileEvent.
            eventAggregator.Publish(new LoadProfileEvent(Profile));
        }

        public void Delete()
        {
            var deleteConfirmationDialog = confirmationDialogFactory.CreateConfirmationDialog();
            deleteConfirmationDialog.Title = "Delete Profile";
            deleteConfirmationDialog.MessageHeader = "Are you sure you want to delete this profile?";
            deleteConfirmationDialog.Message = ProfileName;
            deleteConfirmationDialog.ConfirmButtonText = "Delete Profile";

            eventAggregator.Publish(new ModalWindowOpenedEvent(deleteConfirmationDialog, this));
            var result = windowManager.ShowDialog(deleteConfirmationDialog);

            // The profile is not removed here; ProfileSelectionViewModel removes the matching item
            // when it handles DeleteProfileEvent.
            if (result == true)
            {
                eventAggregator.Publish(new DeleteProfileEvent(Profile));
            }
            eventAggregator.Publish(new ModalWindowClosedEvent(deleteConfirmationDialog, this));
        }

        public void RenameProfile()
        {
            var profileCreationDialog = profileCreationDialogFactory.CreateProfileCreationDialogViewModel();
            
            // Setting PreviousName and Name to the same value with edit mode on makes the dialog
            // start unconfirmable until the name changes.
            profileCreationDialog.PreviousName = ProfileName;
            profileCreationDialog.Name = ProfileName;
            profileCreationDialog.IsEditModeEnabled = true;

            eventAggregator.Publish(new ModalWindowOpenedEvent(profileCreationDialog, this));
            var result = windowManager.ShowDialog(profileCreationDialog);

            if (result == true)
            {
                // ProfileName is not changed here; ProfileSelectionViewModel updates it when a
                // ProfileRenamedEvent with the old and new names arrives. Both names were already
                // trimmed by ConfirmCreateProfile.
                eventAggregator.Publish(new ProfileRequestRenameEvent(profileCreationDialog.PreviousName, profileCreationDialog.Name));
            }
            eventAggregator.Publish(new ModalWindowClosedEvent(profileCreationDialog, this));
        }

        public void SetProfile(Profile profile)
        {
            Profile = profile;
            // With a null profile, Profile becomes null but the name, favorite flag and timelines
            // keep their earlier values.
            if (Profile != null)
            {
                ProfileName = profile.Name;
                IsFavorited = profile.Settings.IsFavorited;
                // Clearing first keeps repeated SetProfile calls from accumulating timelines.
                Timelines.Clear();
                Timelines.AddRange(profile.TimelineManager.Timelines);
            }
        }

        public void ToggleFavorite()
        {
            IsFavorited = !IsFavorited;
            // The settings object is updated before the events are published, so handlers of
            // ProfileSettingsChangedEvent see the new value. ProfileToggleFavoriteEvent then makes
            // the selection page re-sort favorites to the top. Profile must not be null.
            Profile.Settings.IsFavorited = IsFavorited;

            eventAggregator.Publish(new ProfileSettingsChangedEvent(Profile, ProfileSetting.IsFavorited));
            eventAggregator.Publish(new ProfileToggleFavoriteEvent(Profile));
        }

        public void RefreshStats()
        {
            // Replaces the copied timelines with the profile's current list; requires a non-null
            // Profile.
            Timelines.Clear();
            Timelines.AddRange(Profile.TimelineManager.Timelines);
        }
        #endregion
    }
}
