/*
 * Owns the GlobalSettings object for the program. The constructor loads it from the repository,
 * callers change Settings in place, and SaveGlobalSettings writes the whole object back.
 */
using Stylet;
using NorroRa.DataAccess;
using NorroRa.Events;
using NorroRa.Pages;

namespace NorroRa.Models {
    public class GlobalSettingsManager {
        private IEventAggregator eventAggregator;
        private GlobalSettingsRepository globalSettingsRepository;
        public GlobalSettings Settings { get; set; }

        public GlobalSettingsManager(IEventAggregator eventAggregator, GlobalSettingsRepository globalSettingsRepository) {
            this.eventAggregator = eventAggregator;
            this.globalSettingsRepository = globalSettingsRepository;
            InitializeGlobalSettings();
        }

        private void InitializeGlobalSettings() {
            Settings = globalSettingsRepository.GetGlobalSettings();
        }

        public void SaveGlobalSettings() {
            // Nothing is persisted automatically; changes made through Settings are stored only
            // when this is called.
            globalSettingsRepository.UpdateGlobalSettings(Settings);
        }
    }
}
