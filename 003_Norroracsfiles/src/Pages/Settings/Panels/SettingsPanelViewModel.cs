/*
 * Minimal settings panel that keeps its window manager and event aggregator, reports matching and
 * valid settings by default, and has empty load and apply methods.
 */
using Stylet;
using System;

namespace NorroRa.Pages
{
    public class SettingsPanelViewModel : Screen, ISettingsPanel
    {
        IWindowManager windowManager;
        IEventAggregator eventAggregator;

        public string Name { get; set; } = "NAME HERE";
        public bool MatchesGlobalSettings { get; set; } = true;
        public bool AreSettingsValid { get; set; } = true;

        public event Action SettingChanged;

        /// <summary>
        /// C
        /// </summary>
        public SettingsPanelViewModel()
        {

        }

        /// <summary>
        /// Calls InitializeFromGlobalSettings as the other panels do; here that call does nothing.
        /// </summary>
        public SettingsPanelViewModel(IWindowManager windowManager, IEventAggregator eventAggregator)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            InitializeFromGlobalSettings();

        }

        public void ApplyToGlobalSettings()
        {
        }

        public void InitializeFromGlobalSettings()
        {
        }
    }
}
