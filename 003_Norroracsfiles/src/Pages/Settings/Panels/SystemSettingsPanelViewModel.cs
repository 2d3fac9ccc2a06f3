/*
 * Stages three start-up and update options from GlobalSettingsManager.Settings in bindable
 * properties. Any change recomputes MatchesGlobalSettings and raises SettingChanged.
 * ApplyToGlobalSettings writes the options back and changes the start-with-Windows setting only
 * when that option differs from the stored one.
 */
using Stylet;
using StyletIoC;
using System;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    public class SystemSettingsPanelViewModel : Screen, ISettingsPanel
    {

        IWindowManager windowManager;
        IEventAggregator eventAggregator;
        GlobalSettingsManager globalSettingsManager;


        bool _startMinimized;
        public bool StartMinimized
        {
            get => _startMinimized;
            set
            {
                if (SetAndNotify(ref _startMinimized, value))
                {
                    OnSettingChanged();
                }
            }
        }

        bool _startWithWindows;
        public bool StartWithWindows
        {
            get => _startWithWindows;
            set
            {
                if (SetAndNotify(ref _startWithWindows, value))
                {
                    OnSettingChanged();
                }
            }
        }

        bool _showUpdateAvailable;
        public bool ShowUpdateAvailable
        {
            get => _showUpdateAvailable;
            set
            {
                if (SetAndNotify(ref _showUpdateAvailable, value))
                {
                    OnSettingChanged();
                }
            }
        }

        /// <summary>
        /// True only when all three properties equal their stored counterparts.
        /// </summary>
        void CheckMatchesGlobalSettings()
        {
            MatchesGlobalSettings = true;
            if (StartMinimized != globalSettingsManager.Settings.IsMinimizedOnStart || StartWithWindows != globalSettingsManager.Settings.StartWithWindows || ShowUpdateAvailable != globalSettingsManager.Settings.ShowUpdateAvailable)
            {
                MatchesGlobalSettings = false;
            }
        }

        /// <summary>
        /// There is no initialization guard, so the assignments in InitializeFromGlobalSettings run
        /// this too. It needs globalSettingsManager to be set first, which the constructor does
        /// before loading.
        /// </summary>
        void OnSettingChanged()
        {
            CheckMatchesGlobalSettings();
            SettingChanged?.Invoke();
        }

        public string Name { get; set; } = "System";
        public bool MatchesGlobalSettings { get; set; } = true;
        public bool AreSettingsValid { get; set; } = true;

        public event Action SettingChanged;

        public SystemSettingsPanelViewModel()
        {

        }

        public SystemSettingsPanelViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.globalSettingsManager = globalSettingsManager;
            InitializeFromGlobalSettings();
        }

        public void ApplyToGlobalSettings()
        {
            // Compared before the stored value is overwritten below; done afterwards, the two
            // would always be equal and the Windows start-up change would be skipped.
            if (StartWithWindows != globalSettingsManager.Settings.StartWithWindows)
            {
                DataAccess.StartWithWindowsUtility.SetStartWithWindows(StartWithWindows);
            }

            globalSettingsManager.Settings.IsMinimizedOnStart = StartMinimized;
            globalSettingsManager.Settings.StartWithWindows = StartWithWindows;
            globalSettingsManager.Settings.ShowUpdateAvailable = ShowUpdateAvailable;

            // After the writes every property equals its stored value, so this sets
            // MatchesGlobalSettings to true.
            CheckMatchesGlobalSettings();
        }

        /// <summary>
        /// Values equal to the current fields raise nothing, because SetAndNotify reports no change
        /// for them.
        /// </summary>
        public void InitializeFromGlobalSettings()
        {
            StartMinimized = globalSettingsManager.Settings.IsMinimizedOnStart;
            StartWithWindows = globalSettingsManager.Settings.StartWithWindows;
            ShowUpdateAvailable = globalSettingsManager.Settings.ShowUpdateAvailable;
        }
    }
}
