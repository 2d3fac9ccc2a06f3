/*
 * Edits the general application settings as a staging copy: values are loaded from
 * GlobalSettingsManager.Settings into bindable properties, edited by the view, and written back
 * only when ApplyToGlobalSettings is called. Every setter that changes a value goes through
 * OnSettingChanged, which recomputes MatchesGlobalSettings by comparing each field with the stored
 * settings and then raises SettingChanged. The _initialized flag keeps that from happening while
 * InitializeFromGlobalSettings is loading values. Picking a profile refills the timeline list and
 * chooses a timeline. The auto-backup interval comes from a fixed preset list with a hidden Custom
 * entry for stored values that match no preset.
 */
using Stylet;
using StyletIoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// One choice in the auto-backup interval list: a display label, the interval in hours, and
    /// whether the entry is meant to be shown. Hours of -1 marks the Custom entry, which stands for
    /// a stored interval outside the presets.
    /// </summary>
    public class AutoBackupIntervalSetting
    {
        public string Label { get; set; }
        public int Hours { get; set; }
        public bool Visible { get; set; }

        public AutoBackupIntervalSetting(string label, int hours, bool visible = true)
        {
            Label = label;
            Hours = hours;
            Visible = visible;
        }
    }
    public class GeneralSettingsPanelViewModel : Screen, ISettingsPanel
    {

        IWindowManager windowManager;
        IEventAggregator eventAggregator;

        GlobalSettingsManager globalSettingsManager;
        ProfileManager profileManager;

        /// <summary>
        /// Preset intervals in hours, each a multiple of 24 (Monthly is 30 × 24 = 720).
        /// InitializeFromGlobalSettings selects the hidden Custom entry (-1) when the stored
        /// interval matches no preset, and ApplyToGlobalSettings and CheckMatchesGlobalSettings
        /// then leave the stored interval alone.
        /// </summary>
        public List<AutoBackupIntervalSetting> AutoBackupIntervalSettings { get; set; } = new List<AutoBackupIntervalSetting>()
        {
            new AutoBackupIntervalSetting("Custom...", -1, false),
            new AutoBackupIntervalSetting("Daily", 24),
            new AutoBackupIntervalSetting("Every 2 Days", 48),
            new AutoBackupIntervalSetting("Every 3 Days", 72),
            new AutoBackupIntervalSetting("Every 4 Days", 96),
            new AutoBackupIntervalSetting("Every 5 Days", 120),
            new AutoBackupIntervalSetting("Every 6 Days", 144),
            new AutoBackupIntervalSetting("Weekly", 168),
            new AutoBackupIntervalSetting("Every 2 Weeks", 336),
            new AutoBackupIntervalSetting("Monthly", 720),
        };

        /// <summary>
        /// False while InitializeFromGlobalSettings assigns properties, so those assignments
        /// neither raise SettingChanged nor recompute MatchesGlobalSettings; it starts false, so
        /// loading from the constructor is also silent.
        /// </summary>
        bool _initialized = false;

        bool _openProfileOnApplicationStart;
        public bool OpenProfileOnApplicationStart
        {
            get => _openProfileOnApplicationStart;
            set
            {
                if (SetAndNotify(ref _openProfileOnApplicationStart, value))
                {
                    OnSettingChanged();
                }
            }
        }

        bool _startTimelineOnApplicationStart;
        public bool StartTimelineOnApplicationStart
        {
            get => _startTimelineOnApplicationStart;
            set
            {
                if (SetAndNotify(ref _startTimelineOnApplicationStart, value))
                {
                    OnSettingChanged();
                }
            }
        }

        bool _autoBackupProfiles;
        public bool AutoBackupProfiles
        {
            get => _autoBackupProfiles;
            set
            {
                if (SetAndNotify(ref _autoBackupProfiles, value))
                {
                    OnSettingChanged();
                }
            }
        }

        AutoBackupIntervalSetting _selectedAutoBackupInterval = null;
        public AutoBackupIntervalSetting SelectedAutoBackupInterval
        {
            get => _selectedAutoBackupInterval;
            set
            {
                if (SetAndNotify(ref _selectedAutoBackupInterval, value))
                {
                    OnSettingChanged();
                }
            }
        }

        bool _allowStartingMultipleTimelines;
        public bool AllowStartingMultipleTimelines
        {
            get => _allowStartingMultipleTimelines;
            set
            {
                if (SetAndNotify(ref _allowStartingMultipleTimelines, value))
                {
                    OnSettingChanged();
                }
            }
        }

        Profile _selectedProfile;
        public Profile SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                if (SetAndNotify(ref _selectedProfile, value))
                {
                    // Runs before OnSettingChanged so the timeline list and SelectedTimeline
                    // already belong to the new profile when the match check compares timeline
                    // IDs.
                    OnSelectedProfileChanged();
                    OnSettingChanged();
                }
            }
        }

        private List<Profile> _profiles = new List<Profile>();
        public List<Profile> Profiles
        {
            get => _profiles;
            set => SetAndNotify(ref _profiles, value);
        }

        Timeline _selectedTimeline;
        public Timeline SelectedTimeline
        {
            get => _selectedTimeline;
            set
            {
                if (SetAndNotify(ref _selectedTimeline, value))
                {
                    OnSettingChanged();
                }
            }
        }

        List<Timeline> _timelines = new List<Timeline>();
        public List<Timeline> Timelines
        {
            get => _timelines;
            set => SetAndNotify(ref _timelines, value);
        }

        /// <summary>
        /// InitializeFromGlobalSettings replaces this instance; the initial one never gets a
        /// ValueChanged handler.
        /// </summary>
        private IntBackedString _minimumSecondsToLogHistory = new IntBackedString(5, int.MinValue, int.MaxValue);
        public IntBackedString MinimumSecondsToLogHistory
        {
            get => _minimumSecondsToLogHistory;
            set => SetAndNotify(ref _minimumSecondsToLogHistory, value);
        }

        public string Name { get; set; } = "General";
        public bool MatchesGlobalSettings { get; set; } = true;
        public bool AreSettingsValid { get; set; } = true;

        public event Action SettingChanged;


        // C ===============================================================================================
        public GeneralSettingsPanelViewModel()
        {

        }

        /// <summary>
        /// The services must be assigned before the two loading calls, since both read from
        /// profileManager and globalSettingsManager.
        /// </summary>
        public GeneralSettingsPanelViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager, ProfileManager profileManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.globalSettingsManager = globalSettingsManager;
            this.profileManager = profileManager;

            InitializeProfiles();
            InitializeFromGlobalSettings();
        }

        void InitializeProfiles()
        {
            Profiles = profileManager.Profiles;
        }

        public void ApplyToGlobalSettings()
        {
            GlobalSettings settings = globalSettingsManager.Settings;

            settings.OpenProfileOnStart = OpenProfileOnApplicationStart;
            // A missing profile or timeline is stored as an empty string, the same value
            // CheckMatchesGlobalSettings compares against, so applying with nothing selected still
            // counts as a match afterwards.
            settings.ProfileToOpenOnStart = SelectedProfile != null ? SelectedProfile.Name : "";
            settings.StartTimelineOnStart = StartTimelineOnApplicationStart;
            settings.TimelineToStartOnStart = SelectedTimeline != null ? SelectedTimeline.ID : "";

            settings.AutoBackupProfiles = AutoBackupProfiles;
            // With the Custom entry (-1) selected, the stored interval is kept. For example, a
            // stored 60 hours loads as Custom and is still 60 after applying.
            settings.AutoBackupProfileInterval = SelectedAutoBackupInterval.Hours != -1 ? SelectedAutoBackupInterval.Hours : settings.AutoBackupProfileInterval;

            settings.AllowStartingMultipleTimelines = AllowStartingMultipleTimelines;

            settings.MinimumTimeToLogHistory = MinimumSecondsToLogHistory.Value;
            // Rewrites the text from the stored integer so the shown string follows the value that
            // was applied.
            MinimumSecondsToLogHistory.ValueString = settings.MinimumTimeToLogHistory.ToString();
        }

        public void InitializeFromGlobalSettings()
        {
            _initialized = false;

            GlobalSettings settings = globalSettingsManager.Settings;

            OpenProfileOnApplicationStart = settings.OpenProfileOnStart;

            // Falls back to the first profile when the stored name is not found. With no profiles,
            // SelectedProfile keeps its current value and the timeline lookup below runs only if
            // that value is non-null.
            Profile selectedProfile = profileManager.Profiles.FirstOrDefault(p => p.Name == settings.ProfileToOpenOnStart);
            if (selectedProfile != null)
            {
                SelectedProfile = selectedProfile;
            } else
            {
                if (profileManager.Profiles.Count > 0)
                    SelectedProfile = profileManager.Profiles[0];
            }

            // Setting SelectedProfile above already chose a timeline through
            // OnSelectedProfileChanged. This lookup overrides it with the timeline whose ID
            // matches the stored one, or with null when no timeline in that profile has that ID.
            if (SelectedProfile != null)
            {
                if (settings.TimelineToStartOnStart != null)
                {
                    SelectedTimeline = SelectedProfile.TimelineManager.Timelines.FirstOrDefault(t => t.ID == settings.TimelineToStartOnStart);
                }
            }

            StartTimelineOnApplicationStart = settings.StartTimelineOnStart;


            AutoBackupProfiles = settings.AutoBackupProfiles;
            // The stored hour count is matched exactly against the presets; any other value
            // selects the Custom entry.
            AutoBackupIntervalSetting intervalSetting = AutoBackupIntervalSettings.FirstOrDefault(x => x.Hours == settings.AutoBackupProfileInterval);
            if (intervalSetting != null)
            {
                SelectedAutoBackupInterval = intervalSetting;
            } else
            {
                SelectedAutoBackupInterval = AutoBackupIntervalSettings.FirstOrDefault(x => x.Hours == -1);
            }



            AllowStartingMultipleTimelines = settings.AllowStartingMultipleTimelines;

            // The replacement is built from the stored value with 1 and int.MaxValue. The handler
            // is attached here because the earlier instance is discarded.
            MinimumSecondsToLogHistory = new IntBackedString(settings.MinimumTimeToLogHistory, 1, int.MaxValue);
            MinimumSecondsToLogHistory.ValueChanged += OnMinimumSecondsToLogHistoryChanged;

            // Set only after every property is loaded, so later edits from the view start
            // reporting changes.
            _initialized = true;
        }

        private void OnMinimumSecondsToLogHistoryChanged()
        {
            OnSettingChanged();
        }

        /// <summary>
        /// Loads the new profile's timelines and prefers the one whose ID equals the stored
        /// start-up timeline; otherwise it uses the profile's TimelineManager.SelectedTimeline.
        /// </summary>
        void OnSelectedProfileChanged()
        {
            Timelines = SelectedProfile.TimelineManager.Timelines;
            Timeline timelineToStartOnStart = SelectedProfile?.TimelineManager.Timelines.FirstOrDefault(t => t.ID == globalSettingsManager.Settings.TimelineToStartOnStart);
            SelectedTimeline = timelineToStartOnStart != null ? timelineToStartOnStart : SelectedProfile.TimelineManager.SelectedTimeline;
        }

        void OnSettingChanged()
        {
            if (!_initialized)
                return;

            CheckMatchesGlobalSettings();
            SettingChanged?.Invoke();
        }

        /// <summary>
        /// Compares each edited field with the stored settings and sets MatchesGlobalSettings to
        /// false if any differ. Null selections compare as empty strings, matching how
        /// ApplyToGlobalSettings stores them.
        /// </summary>
        void CheckMatchesGlobalSettings()
        {
            GlobalSettings settings = globalSettingsManager.Settings;
            bool matches = true;
            if (OpenProfileOnApplicationStart != settings.OpenProfileOnStart)
            {
                matches = false;
            }

            string selectedProfileName = SelectedProfile != null ? SelectedProfile.Name : "";
            if (selectedProfileName != settings.ProfileToOpenOnStart)
            {
                matches = false;
            }

            if (StartTimelineOnApplicationStart != settings.StartTimelineOnStart)
            {
                matches = false;
            }

            string selectedTimelineID = SelectedTimeline != null ? SelectedTimeline.ID : "";
            if (selectedTimelineID != settings.TimelineToStartOnStart)
            {
                matches = false;
            }

            if (AutoBackupProfiles != settings.AutoBackupProfiles)
            {
                matches = false;
            }

            if (AllowStartingMultipleTimelines != settings.AllowStartingMultipleTimelines)
            {
                matches = false;
            }

            // The interval counts as different only when a preset is selected; the Custom entry
            // always matches because applying it keeps the stored value.
            if (SelectedAutoBackupInterval.Hours != settings.AutoBackupProfileInterval && SelectedAutoBackupInterval.Hours != -1)
            {
                matches = false;
            }

            if (MinimumSecondsToLogHistory.Value != settings.MinimumTimeToLogHistory)
            {
                matches = false;
            }

            MatchesGlobalSettings = matches;
        }
    }
}
