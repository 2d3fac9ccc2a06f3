/*
 * Plain settings object holding the application-wide options and their defaults. These cover
 * start-up behavior, profile backups, the history logging threshold, the theme, the timeline
 * visualizer window, and a sound file and volume for each kind of notification.
 * GlobalSettingsManager loads one instance from its repository and writes the same instance back
 * on save.
 */
using NorroRa.DataAccess;
using NorroRa.Events;
using NorroRa.Pages;

namespace NorroRa.Models {
    public class GlobalSettings {
        public bool IsMinimizedOnStart { get; set; } = false;
        public bool StartWithWindows { get; set; } = false;
        public bool ShowUpdateAvailable { get; set; } = true;
        public bool OpenProfileOnStart { get; set; } = false;
        public bool StartTimelineOnStart { get; set; } = false;
        /// <summary>
        /// StartupManager compares this to profile names after lowercasing both sides.
        /// </summary>
        public string ProfileToOpenOnStart { get; set; } = "";
        /// <summary>
        /// StartupManager compares this exactly to timeline IDs and uses it only when
        /// OpenProfileOnStart is also true.
        /// </summary>
        public string TimelineToStartOnStart { get; set; } = "";

        public bool AutoBackupProfiles { get; set; } = true;
        public int AutoBackupProfileInterval { get; set; } = 120;

        /// <summary>
        /// A public field rather than a property, like AllowStartingMultipleTimelines below.
        /// </summary>
        public int MinimumTimeToLogHistory = 10;

        /// <summary>
        /// Dark style with background and foreground given as hex strings;
        /// CustomBackgroundColorManager feeds these to the brush generator.
        /// </summary>
        public ThemeInfo Theme { get; set; } = new ThemeInfo(ThemeInfo.ThemeStyle.Dark, "121418", "FFFFFF");

        public bool TimelineVisualizerIsClickthrough { get; set; } = false;
        public bool TimelineVisualizerIsStayOnTopEnabled { get; set; } = true;
        public bool TimelineVisualizerIsDropShadowEnabled { get; set; } = true;
        public float TimelineVisualizerBackgroundOpacity { get; set; } = 0.85f;
        public float TimelineVisualizerBorderOpacity { get; set; } = 0.9f;
        public WindowStackViewModel.SubWindowPlacement TimelineVisualizerTaskPlacement { get; set; } = WindowStackViewModel.SubWindowPlacement.Bottom;
        public WindowStackViewModel.ExpandDirection TimelineVisualizerExpandDirection { get; set; } = WindowStackViewModel.ExpandDirection.Downward;

        public string RecurringElementStartedSoundFileName { get; set; } = "Ring Alert.mp3";
        public float RecurringElementStartedSoundVolume { get; set; } = 0.7f;
        public string TaskCompleteSoundFileName { get; set; } = "Ring Ding.mp3";
        public float TaskCompleteSoundVolume { get; set; } = 0.7f;
        public string TaskRequestingConfirmationSoundFileName { get; set; } = "Ring Check.mp3";
        public float TaskRequestingConfirmationSoundVolume { get; set; } = 0.7f;
        public string TaskNagSoundFileName { get; set; } = "Ring Attention.mp3";
        public float TaskNagSoundVolume { get; set; } = 0.7f;
        public string TimelineCompleteSoundFileName { get; set; } = "Ring Strum.mp3";
        public float TimelineCompleteSoundVolume { get; set; } = 0.7f;

        /// <summary>
        /// When false, TimelinePlayerManager restarts the player already running a timeline instead
        /// of adding a second one.
        /// </summary>
        public bool AllowStartingMultipleTimelines = false;
    }
}
