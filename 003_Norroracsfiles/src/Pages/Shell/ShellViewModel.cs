/*
 * Drives the main window by conducting one active screen. It starts at license registration, moves
 * to profile selection once a license is registered, to the main view when a profile is loaded,
 * and back to selection when the profile is closed. Screen switches, theme, settings, shutdown and
 * window-show requests arrive as event aggregator messages handled here, so the constructor
 * subscribes the instance. Window visibility, state and topmost are bindable properties, some set
 * through dispatcher callbacks. A counter of open modal windows drives IsModalWindowOpen.
 */
using System;
using Stylet;
using StyletIoC;
using GongSolutions.Wpf.DragDrop;
using NorroRa.DragDrop;
using NorroRa.Models;
using NorroRa.DataAccess;
using NorroRa.Startup;
using System.Windows.Threading;
using NorroRa.Events;
using NorroRa.Utilities;
using NorroRa.Threading;
using System.Windows;

namespace NorroRa.Pages
{
    public class ShellViewModel : Conductor<IScreen>, IHandle<ThemeChangedEvent>, IHandle<LoadProfileEvent>, IHandle<CloseProfileEvent>, IHandle<GlobalSettingsChangedEvent>, IHandle<SystemRequestShutDownEvent>, IHandle<LicenseSuccessfullyRegisteredEvent>, IHandle<RequestShowMainWindowEvent>, IHandle<ModalWindowOpenedEvent>, IHandle<ModalWindowClosedEvent>
    {
        //There are manually set by user profile manager
        //We need to check this for profile switching
        private Visibility _currentVisibility = Visibility.Hidden;
        public Visibility CurrentVisibility
        {
            get { return _currentVisibility; }
            set { SetAndNotify(ref _currentVisibility, value); }
        }

        private bool _isTopmost;
        public bool IsTopmost
        {
            get { return _isTopmost; }
            set { SetAndNotify(ref _isTopmost, value); }
        }

        /// <summary>
        /// Counts nested modal windows so that IsModalWindowOpen clears only when the last one
        /// closes.
        /// </summary>
        private int _modalWindowCount = 0;

        private bool _isModalWindowOpen;
        public bool IsModalWindowOpen
        {
            get { return _isModalWindowOpen; }
            set { SetAndNotify(ref _isModalWindowOpen, value); }
        }

        private ThemeInfo _theme;
        public ThemeInfo Theme
        {
            get { return _theme; }
            set { SetAndNotify(ref _theme, value); }
        }

        /// <summary>
        /// Starts minimized; ShowWindow restores it to Normal while it is still minimized.
        /// </summary>
        private WindowState _windowState = WindowState.Minimized;
        public WindowState WindowState
        {
            get { return _windowState; }
            set { SetAndNotify(ref _windowState, value); }
        }

        private bool _isTimelineVisualizerClickThroughEnabled;
        public bool IsTimelineVisualizerClickThroughEnabled
        {
            get { return _isTimelineVisualizerClickThroughEnabled; }
            set { SetAndNotify(ref _isTimelineVisualizerClickThroughEnabled, value); }
        }

        public ShellDropHandler DropHandler { get; set; } = new ShellDropHandler();

        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;

        private GlobalSettingsManager globalSettingsManager;
        private StartupManager startupManager;
        private ILicenseRegistrationViewFactory licenseRegistrationFactory;
        private IProfileSelectionFactory profileSelectionFactory;
        private IMainViewFactory mainViewFactory;
        private ProfileManager profileManager { get; set; }
        private GlobalSettingsRepository globalSettingsRepository;
        private IGlobalSettingsScreenFactory globalSettingsScreenFactory;

        /// <summary>
        /// Set by the first ShowWindow call; until then, a non-forced show request is ignored when
        /// minimized-on-start is enabled.
        /// </summary>
        private bool windowHasBeenShown = false;
        public ShutdownInfo ShutdownInfo { get; set; }

        public ShellViewModel() {}

        public ShellViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager, StartupManager startupManager, ILicenseRegistrationViewFactory licenseRegistrationFactory, IProfileSelectionFactory profileSelectionFactory, IMainViewFactory mainViewFactory, ProfileManager profileManager, GlobalSettingsRepository globalSettingsRepository, IGlobalSettingsScreenFactory globalSettingsScreenFactory)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            // Registers this instance for every IHandle message type the class declares.
            this.eventAggregator.Subscribe(this);
            this.globalSettingsManager = globalSettingsManager;
            this.startupManager = startupManager;
            this.licenseRegistrationFactory = licenseRegistrationFactory;
            this.profileSelectionFactory = profileSelectionFactory;
            this.mainViewFactory = mainViewFactory;
            this.profileManager = profileManager;
            this.globalSettingsRepository = globalSettingsRepository;
            this.globalSettingsScreenFactory = globalSettingsScreenFactory;
            Initialize();
        }

        private void Initialize()
        {
            // Whenever MultipleApplicationInstanceManager raises its signal, ShowWindow runs.
            MultipleApplicationInstanceManager.SingleApplicationInstanceSignalled += OnSingleApplicationInstanceSignalled;
            ShutdownInfo = new ShutdownInfo();
            LoadGlobalSettings();

            LicenseRegistrationViewModel licenseRegistrationViewModel = licenseRegistrationFactory.CreateLicenseRegistrationViewModel();
            // The constructor makes license registration the first screen; profile selection
            // follows only after a successful registration.
            ActiveItem = licenseRegistrationViewModel;
        }

        private void LoadGlobalSettings()
        {
            Theme = globalSettingsManager.Settings.Theme;
            IsTimelineVisualizerClickThroughEnabled = globalSettingsManager.Settings.TimelineVisualizerIsClickthrough;
            // The start-with-Windows setting is reapplied from the stored value each time this
            // view model is constructed with its dependencies.
            StartWithWindowsUtility.SetStartWithWindows(globalSettingsManager.Settings.StartWithWindows);
        }

        private void LoadProfile(Profile profile)
        {
            // The profile is made active before the main view is created and swapped in with
            // activation.
            profileManager.SetActiveProfile(profile);
            MainViewModel mainViewModel = mainViewFactory.CreateMainView();
            ChangeActiveItem(mainViewModel, autoActivate: true);
        }

        private void OnCloseProfile()
        {
            ProfileSelectionViewModel profileSelection = profileSelectionFactory.CreateProfileSelection();
            ChangeActiveItem(profileSelection, autoActivate: true);
        }

        /// <summary>
        /// Queues Background-priority callbacks in order: make the window visible, restore it if it
        /// is minimized, then activate it; it also requests the timeline visualizer.
        /// </summary>
        public void ShowWindow()
        {
            windowHasBeenShown = true;

            // Background priority runs this after pending higher-priority dispatcher work such as
            // input and rendering.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                CurrentVisibility = Visibility.Visible;
            }));

            //Main Reason for two Applciation.Dispatcher.Begin is if window is minimized currently
            if(WindowState == WindowState.Minimized)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    CurrentVisibility = Visibility.Visible;
                    WindowState = WindowState.Normal;
                }));
            }

            //Activate the Window
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () => 
            {
                // Activation holds IsTopmost true for 50 ms and then clears it, so the flag does
                // not stay set.
                IsTopmost = true;
                await System.Threading.Tasks.Task.Delay(50);
                IsTopmost = false;
            }));

            // Each show also asks the timeline visualizer to appear.
            eventAggregator.Publish(new RequestShowTimelineVisualizerEvent());
        }

        public void HideWindow()
        {
            CurrentVisibility = Visibility.Hidden;
        }

        private void OnGlobalSettingsChanged()
        {
            // Saving is handed to TaskSystem.StartTask so this handler does not wait for the
            // repository write; the click-through flag is refreshed right after.
            TaskSystem.StartTask(() => globalSettingsRepository.UpdateGlobalSettings(globalSettingsManager.Settings));

            IsTimelineVisualizerClickThroughEnabled = globalSettingsManager.Settings.TimelineVisualizerIsClickthrough;
        }

        public void ToggleClickthroughVisualizer()
        {
            // Only flips the setting. The GlobalSettingsChangedEvent, which this class also
            // handles, then saves it and updates IsTimelineVisualizerClickThroughEnabled.
            globalSettingsManager.Settings.TimelineVisualizerIsClickthrough = !globalSettingsManager.Settings.TimelineVisualizerIsClickthrough;
            eventAggregator.Publish(new GlobalSettingsChangedEvent());
        }

        public void RequestShutDown()
        {
            // After OnSystemRequestShutDown has set the flag, later calls publish nothing.
            if(!ShutdownInfo.IsProgramRequestingShutdown)
                eventAggregator.Publish(new SystemRequestShutDownEvent());
        }

        private void OnSystemRequestShutDown()
        {
            // The flag is set before RequestClose, so any RequestShutDown reached during closing
            // does not publish again.
            ShutdownInfo.IsProgramRequestingShutdown = true;
            RequestClose();
        }

        private void OnLicenseSuccessfullyRegistered()
        {
            //This should only occur when licenseRegistration is the current active view model
            if(ActiveItem == null || ActiveItem is LicenseRegistrationViewModel)
            { 
                // The profile manager is initialized before profile selection is built, and both
                // steps are deferred to Background priority.
                Action action = () => {
                    profileManager.InitializeProfileManager();
                    ProfileSelectionViewModel profileSelectionViewModel = profileSelectionFactory.CreateProfileSelection();
                    ChangeActiveItem(profileSelectionViewModel, true);
                };

                // Dispatcher.CurrentDispatcher belongs to the thread running this handler, not
                // necessarily the application's UI dispatcher.
                Dispatcher.CurrentDispatcher.BeginInvoke(action, DispatcherPriority.Background);
            }
        }

        public void RequestTimelineVisualizer()
        {
            eventAggregator.Publish(new RequestShowTimelineVisualizerEvent());
        }

        public void OnSingleApplicationInstanceSignalled()
        {
            ShowWindow();
        }

        public void Handle(ThemeChangedEvent message)
        {
            // Builds a new ThemeInfo from the message's style and background and foreground hex
            // values.
            Theme = new ThemeInfo(message.themeStyle, message.newBackgroundHex, message.newForegroundHex);
        }

        public void Handle(LoadProfileEvent message)
        {
            LoadProfile(message.profile);
        }

        public void Handle(CloseProfileEvent message)
        {
            OnCloseProfile();
        }

        public void Handle(GlobalSettingsChangedEvent message)
        {
            OnGlobalSettingsChanged();
        }

        public void Handle(SystemRequestShutDownEvent message)
        {
            OnSystemRequestShutDown();
        }

        public void Handle(LicenseSuccessfullyRegisteredEvent message)
        {
            OnLicenseSuccessfullyRegistered();
        }

        public void Handle(RequestShowMainWindowEvent message)
        {
            // Example: with forceOpen false, the window not yet shown and minimized-on-start on,
            // nothing happens; if any of those three differs, the window is shown.
            if(!message.forceOpen && windowHasBeenShown == false && globalSettingsManager.Settings.IsMinimizedOnStart)
                return;

            ShowWindow();
        }

        public void Handle(ModalWindowOpenedEvent message)
        {
            // Each open raises the count; two opens and then one close leave it at 1 with the flag
            // still true.
            _modalWindowCount++;
            IsModalWindowOpen = true;
        }

        public void Handle(ModalWindowClosedEvent message)
        {
            // A close without a matching open leaves the count at zero instead of letting it go
            // negative.
            if(_modalWindowCount > 0)
                _modalWindowCount--;

            if(_modalWindowCount == 0)
                IsModalWindowOpen = false;
        }
    }
}
