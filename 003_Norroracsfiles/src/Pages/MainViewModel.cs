/*
 * Main window view model that holds four section view models and turns menu commands into dialogs,
 * windows or published events. The constructor subscribes to the event aggregator and calls
 * ConductWith on each section, so the sections share this screen's lifecycle.
 * ShowUpdateMessageIfAvailable mirrors the global ShowUpdateAvailable setting: it is read once at
 * construction and again on each GlobalSettingsChangedEvent. Modal dialogs are bracketed by opened
 * and closed events. At most one task history window is tracked, in _taskHistoryInstance.
 */
using Stylet;
using NorroRa.Events;
using NorroRa.Models;
using System.Windows;
using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace NorroRa.Pages
{
    /// <summary>
    /// Implementing IHandle lets the Subscribe call in the constructor route
    /// GlobalSettingsChangedEvent messages to Handle.
    /// </summary>
    public class MainViewModel : Screen, IHaveMenuBar, IHandle<GlobalSettingsChangedEvent>
    {
        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        private ProfileManager profileManager;

        private IGlobalSettingsScreenFactory settingsViewFactory;
        private IAboutDialogFactory aboutDialogFactory;
        private IHistoryFactory historyFactory;

        public TaskSectionViewModel TaskSectionViewModel { get; set; }
        public TaskGroupSectionViewModel TaskGroupSectionViewModel { get; set; }
        public TimelineSectionViewModel TimelineSectionViewModel { get; set; }
        public RecurringTaskSectionViewModel RecurringTaskSectionViewModel { get; set; }

        public LatestVersionChecker LatestVersionChecker { get; set; }

        /// <summary>
        /// Holds the open history window's view model, or null when none is open;
        /// OnTaskHistoryClosed resets it.
        /// </summary>
        private TaskHistoryViewModel _taskHistoryInstance = null;
        private GlobalSettingsManager _globalSettingsManager;

        private bool _showUpdateMessageIfAvailable;
        public bool ShowUpdateMessageIfAvailable
        {
            get => _showUpdateMessageIfAvailable;
            set => SetAndNotify(ref _showUpdateMessageIfAvailable, value);
        }

        /// <summary>
        /// Reads and writes the active profile's name directly, and raises a change notification
        /// only when the new value differs from the stored name.
        /// </summary>
        public string ProfileName
        {
            get => profileManager.ActiveProfile.Name;
            set
            {
                if (value != profileManager.ActiveProfile.Name)
                {
                    profileManager.ActiveProfile.Name = value;
                    NotifyOfPropertyChange(nameof(ProfileName));
                }
            }
        }

        /// <summary>
        /// Sets no dependencies, so every field and section property stays null.
        /// </summary>
        public MainViewModel()
        {
            
        }

        public MainViewModel(
            IWindowManager windowManager,
            IEventAggregator eventAggregator,
            ProfileManager profileManager,
            IGlobalSettingsScreenFactory settingsViewFactory,
            TaskSectionViewModel taskSectionViewModel,
            TaskGroupSectionViewModel taskGroupSectionViewModel,
            TimelineSectionViewModel timelineSectionViewModel,
            RecurringTaskSectionViewModel recurringTaskSectionViewModel,
            IAboutDialogFactory aboutDialogFactory,
            IHistoryFactory historyFactory,
            LatestVersionChecker latestVersionChecker,
            GlobalSettingsManager globalSettingsManager)
        {
            this.windowManager = windowManager;

            this.eventAggregator = eventAggregator;
            // Subscribing here means settings changes reach Handle from construction onward.
            this.eventAggregator.Subscribe(this);

            this.profileManager = profileManager;

            this.settingsViewFactory = settingsViewFactory;

            this.TaskSectionViewModel = taskSectionViewModel;
            // ConductWith ties the child screen's activation, deactivation and closing to this
            // screen; the same applies to the three sections below.
            TaskSectionViewModel.ConductWith(this);

            this.TaskGroupSectionViewModel = taskGroupSectionViewModel;
            TaskGroupSectionViewModel.ConductWith(this);

            this.TimelineSectionViewModel = timelineSectionViewModel;
            TimelineSectionViewModel.ConductWith(this);

            this.RecurringTaskSectionViewModel = recurringTaskSectionViewModel;
            RecurringTaskSectionViewModel.ConductWith(this);

            this.aboutDialogFactory = aboutDialogFactory;
            this.historyFactory = historyFactory;

            LatestVersionChecker = latestVersionChecker;

            _globalSettingsManager = globalSettingsManager;

            eventAggregator.Publish(new RequestShowMainWindowEvent());

            InitializeFromGlobalSettings();
        }

        private void InitializeFromGlobalSettings()
        {
            // The initial value comes from settings; later changes arrive through Handle.
            ShowUpdateMessageIfAvailable = _globalSettingsManager.Settings.ShowUpdateAvailable;
        }

        public void CloseProfile()
        {
            eventAggregator.Publish(new CloseProfileEvent(profileManager.ActiveProfile));
        }

        public void ExitApplication()
        {
            eventAggregator.Publish(new SystemRequestShutDownEvent());
        }

        public void OpenAbout()
        {
            var viewModel = aboutDialogFactory.CreateAboutDialog();
            eventAggregator.Publish(new ModalWindowOpenedEvent(viewModel, this));
            // ShowDialog blocks until the dialog is dismissed, so the closed event is published
            // only after the user closes it. The opened and closed events therefore bracket the
            // whole modal period; OpenSettings follows the same pattern.
            windowManager.ShowDialog(viewModel);
            eventAggregator.Publish(new ModalWindowClosedEvent(viewModel, this));
        }

        public void OpenSettings()
        {
            var viewModel = settingsViewFactory.CreateGlobalSettings();
            eventAggregator.Publish(new ModalWindowOpenedEvent(viewModel, this));
            windowManager.ShowDialog(viewModel);
            eventAggregator.Publish(new ModalWindowClosedEvent(viewModel, this));
        }

        public void OpenTaskHistory()
        {
            // If a history window is already open, IsTopmost is pulsed true then false on it
            // instead of creating a second window.
            if (_taskHistoryInstance != null)
            {
                _taskHistoryInstance.IsTopmost = true;
                _taskHistoryInstance.IsTopmost = false;
                return;
            }

            var viewModel = historyFactory.CreateHistory();
            windowManager.ShowWindow(viewModel);
            // Subscribing to Closed lets OnTaskHistoryClosed clear the field, so the next call
            // creates a fresh window.
            viewModel.Closed += OnTaskHistoryClosed;
            _taskHistoryInstance = viewModel;
            _taskHistoryInstance.IsTopmost = true;
            _taskHistoryInstance.IsTopmost = false;
        }

        private void OnTaskHistoryClosed(object sender, CloseEventArgs e)
        {
            (sender as TaskHistoryViewModel).Closed -= OnTaskHistoryClosed;
            _taskHistoryInstance = null;
        }

        protected override void OnClose()
        {
            base.OnClose();
        }

        public void OpenBrowserNorroraHelp()
        {
            string url = $"https://product-site.example/help/";
            try
            {
                // UseShellExecute set to true lets the operating system open the URL with its
                // default handler. Any exception from starting the process is caught and ignored,
                // so a failed launch has no visible effect.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception e)
            {
            }
        }

        public void Handle(GlobalSettingsChangedEvent message)
        {
            // Re-reads the setting from the manager rather than from the message.
            ShowUpdateMessageIfAvailable = _globalSettingsManager.Settings.ShowUpdateAvailable;
        }
    }
}
