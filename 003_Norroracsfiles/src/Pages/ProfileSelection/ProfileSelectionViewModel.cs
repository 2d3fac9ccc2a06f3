using System.Threading.Tasks;
using NorroRa.Events;
using NorroRa.Models;
using System;
using NorroRa.Threading;
using Stylet;
using StyletIoC;
using System.Collections.Generic;
using System.Linq;
using NorroRa.DataAccess.ProfileMaintenance;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace NorroRa.Pages
{
    public class ProfileSelectionViewModel : Screen, IHaveMenuBar,
        IHandle<ProfileToggleFavoriteEvent>, IHandle<DeleteProfileEvent>, IHandle<ProfileRenamedEvent>
    {
        #region Lifecycle Methods

        public BindableCollection<ProfileViewModel> Profiles { get; set; }
            = new BindableCollection<ProfileViewModel>();

        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        public ProfileManager profileManager;
        private IGlobalSettingsScreenFactory globalSettingsWindowFactory;
        private GlobalSettingsManager globalSettingsManager;
        private IConfirmationDialogFactory confirmationDialogFactory;
        private IProfileFactory profileFactory;
        private IProfileCreationDialogFactory profileCreationDialogFactory;
        private IAboutDialogFactory aboutDialogFactory;

        public ProfileSelectionViewModel(
            IWindowManager windowManager,
            IEventAggregator eventAggregator,
            GlobalSettingsManager globalSettingsManager,
            ProfileManager profileManager,
            IGlobalSettingsScreenFactory globalSettingsWindowFactory,
            IConfirmationDialogFactory confirmationDialogFactory,
            IProfileFactory profileFactory,
            IProfileCreationDialogFactory profileCreationDialogFactory,
            IAboutDialogFactory aboutDialogFactory)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            // Subscribed for the object's lifetime until OnClose unsubscribes.
            this.eventAggregator.Subscribe(this);

            this.globalSettingsManager = globalSettingsManager;
            this.profileManager = profileManager;
            this.globalSettingsWindowFactory = globalSettingsWindowFactory;
            this.confirmationDialogFactory = confirmationDialogFactory;
            this.profileFactory = profileFactory;
            this.profileCreationDialogFactory = profileCreationDialogFactory;
            this.aboutDialogFactory = aboutDialogFactory;

            // Not awaited; the constructor returns before any profile is listed.
            InitializeAsync();
        }

        private async System.Threading.Tasks.Task InitializeAsync()
        {
            try
            {
                await LoadProfileViewModelsAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Control Logic

        /// <summary>
        /// Attempts to initialize the profiles from the profile manager that is passed.
        /// The assumption is that the files are all loaded already.
        /// </summary>
        /// <remarks>
        /// Published events:
        /// - Main Window Show Event (to show the main window only once the profiles have initialized -> user needs to see it).
        /// - Profile Selection Initialized Event (once profiles are initialized for plugins to use).
        /// </remarks>
        public async System.Threading.Tasks.Task LoadProfileViewModelsAsync()
        {
            // View models are built on a thread-pool thread. Profiles is a Stylet
            // BindableCollection, which raises its change notifications on the UI thread.
            await System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var profile in profileManager.Profiles)
                {
                    var profileViewModel = profileFactory.CreateProfileViewModel();
                    profileViewModel.SetProfile(profile);
                    Profiles.Add(profileViewModel);
                }

                SortProfiles();
            });

            // Published only after the list is filled and sorted, so the main window never shows a
            // half-loaded list.
            eventAggregator.Publish(new RequestShowMainWindowEvent());
            eventAggregator.Publish(new ProfileSelectionInitializedEvent(profileManager.Profiles));
        }

        public void CreateNewProfile()
        {
            var profileCreationDialog = profileCreationDialogFactory.CreateProfileCreationDialogViewModel();
            eventAggregator.Publish(new ModalWindowOpenedEvent(profileCreationDialog, this));
            var result = windowManager.ShowDialog(profileCreationDialog);

            if (result == true)
            {
                var profileViewModel = profileFactory.CreateProfileViewModel();
                var profile = profileManager.CreateProfile(profileCreationDialog.Name);
                // CreateProfile may return null; then nothing is added and the new view model is
                // dropped.
                if (profile != null)
                {
                    profileViewModel.SetProfile(profile);
                    Profiles.Add(profileViewModel);
                    SortProfiles();
                }
            }

            // Published after the list update, not straight after the dialog closes as in the
            // other dialogs.
            eventAggregator.Publish(new ModalWindowClosedEvent(profileCreationDialog, this));
        }

        private void SortProfiles()
        {
            // An empty list is left as it is.
            if (Profiles.Count > 0)
            {
                List<ProfileViewModel> sortedList = new List<ProfileViewModel>();

                var favoriteProfiles = Profiles.Where(x => x.IsFavorited)?.ToList();

                // Favorites come first and each group is ordered by name with the natural
                // comparer, e.g. "Profile 2" before "Profile 10".
                sortedList = favoriteProfiles.OrderBy((x) => x.ProfileName, new NaturalComparer()).ToList();

                // NOTE: Combining favorited and non-favorited list in case there are favorited profiles to maintain
                //         remaining profiles under the favorited section. This way we can now just append profiles
                //         that are not favorited at the end of the list.
                sortedList.AddRange(
                    Profiles.Where(x => x.IsFavorited != true).OrderBy((x) => x.ProfileName, new NaturalComparer()).ToList()
                    );

                // Rebuilds the collection rather than moving items, so listeners see a clear
                // followed by re-adds.
                Profiles.Clear();
                Profiles.AddRange(sortedList);
            }
        }

        #region IHaveMenuBar Implementation

        public void ExitApplication()
        {
            eventAggregator.Publish(new SystemRequestShutDownEvent());
        }

        public void OpenSettings()
        {
            var window = globalSettingsWindowFactory.CreateGlobalSettings();

            eventAggregator.Publish(new ModalWindowOpenedEvent(window, this));
            var result = windowManager.ShowDialog(window);
            eventAggregator.Publish(new ModalWindowClosedEvent(window, this));

        }

        public void OpenAbout()
        {
            AboutDialogViewModel aboutDialog = aboutDialogFactory.CreateAboutDialog();

            eventAggregator.Publish(new ModalWindowOpenedEvent(aboutDialog, this));
            var result = windowManager.ShowDialog(aboutDialog);
            eventAggregator.Publish(new ModalWindowClosedEvent(aboutDialog, this));
        }

        private void OpenPathInExplorer(string path)
        {
            // Path Error Handling       
            if (path == null) { return; }
            if (!System.IO.Directory.Exists(path)) { return; }

            // Ensure we can open it in explorer
            if (path[path.Length - 1] != Path.DirectorySeparatorChar)
            {
                path = path + Path.DirectorySeparatorChar;
            }

            // Open in Windows Explorer
            Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
        }

        public void OpenProfilesFolder()
        {
            // Find path
            string path = ProfileBackupCreator.GetProfilesFolderPath();

            // Open in windows explorer
            OpenPathInExplorer(path);
        }

        public void OpenBackupFolder()
        {
            // Find path
            string path = ProfileBackupCreator.GetBackupFolderPath();

            // Open in windows explorer
            OpenPathInExplorer(path);
        }

        protected override void OnClose()
        {
            base.OnClose();
            eventAggregator.Unsubscribe(this);
        }
        #endregion

        public void OpenBrowserNorroraHelp()
        {
            string url = "https://app-vendor.example/help/";

            // Any failure to start the browser is swallowed.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch
            {
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handle event received from Profile View Model that it wants to toggle its favorites.
        /// </summary>
        public void Handle(ProfileToggleFavoriteEvent message)
        {
            // The profile view model flips IsFavorited before it publishes, so the sort sees the
            // new value.
            SortProfiles();
        }

        /// <summary>
        /// Handler responsible for receiving Profile deletion request from profile view model
        /// then handling the removal from profile list using the profile view models.
        /// </summary>
        public void Handle(DeleteProfileEvent message)
        {
            // Matched by Profile reference; only the first match is removed, and an unknown
            // profile is ignored.
            if (Profiles.FirstOrDefault((x) => x.Profile == message.profile) != null)
            {
                Profiles.Remove(Profiles.First((x) => x.Profile == message.profile));
            }
        }

        public void Handle(ProfileRenamedEvent message)
        {
            // Find view model and update its name
            ProfileViewModel profileViewModel = Profiles.FirstOrDefault((x) => x.ProfileName == message.previousName);
            if (profileViewModel != null)
            {
                profileViewModel.ProfileName = message.newName;
            }

            // NOTE: the sorting function is case insensitive.
            SortProfiles();
        }

        #endregion
    }
}
