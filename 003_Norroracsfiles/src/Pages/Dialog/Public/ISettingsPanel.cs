using System;

namespace NorroRa.Pages
{
    public interface ISettingsPanel
    {
        string Name { get; set; }
        /// <summary>
        /// The event carries no arguments. Listeners must read MatchesGlobalSettings and
        /// AreSettingsValid themselves after it fires.
        /// </summary>
        event Action SettingChanged;

        /// <summary>
        /// Returns true if the file stored on disk have the same setting values as the panel
        /// </summary>
        bool MatchesGlobalSettings { get; set; }

        /// <summary>
        /// Returns true of all the settings are valid (exist, are numbers, etc.)
        /// This tells whether or not the settings have errors
        /// </summary>
        bool AreSettingsValid { get; set; }

        /// <summary>
        /// Populates values in UI from values stored internally
        /// </summary>
        void InitializeFromGlobalSettings();

        /// <summary>
        /// Stores values internally from values stored in the UI 
        /// </summary>
        void ApplyToGlobalSettings();
    }
}
