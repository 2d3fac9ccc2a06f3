/*
 * Carries out the start-up options from the global settings by reacting to events. When the
 * profile list is initialized it may publish a LoadProfileEvent for the configured profile. When
 * the timeline section is initialized it may select and start the configured timeline. Two flags,
 * set on LoadProfileEvent and TimelinePlayerStartedEvent, stop each action once a profile has
 * loaded or a timeline has started, so later initializations are ignored. Because this class also
 * handles LoadProfileEvent, its own published event sets the profile flag.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorroRa.Events;
using NorroRa.Pages;

namespace NorroRa.Models {
    public class StartupManager : IHandle<LoadProfileEvent>, IHandle<TimelinePlayerStartedEvent>, IHandle<ProfileSelectionInitializedEvent>, IHandle<TimelineSectionInitializedEvent> {
        public bool ProfileHasLoadedSinceApplicationStart = false;
        public bool TimelineHasStartedSinceApplicationStart = false;
        private IEventAggregator eventAggregator;
        private GlobalSettingsManager globalSettingsManager;
        public StartupManager(IEventAggregator eventAggregator, GlobalSettingsManager globalSettingsManager) {
            this.eventAggregator = eventAggregator;
            this.eventAggregator.Subscribe(this);
            this.globalSettingsManager = globalSettingsManager;
        }

        private void OnProfileLoaded() {
            ProfileHasLoadedSinceApplicationStart = true;
        }

        private void OnProfileSelectionInitialized(List<Profile> profiles) {
            if (ProfileHasLoadedSinceApplicationStart) {
                return;
            }

            if (globalSettingsManager.Settings.OpenProfileOnStart) { 
                // Both names are lowercased, so a setting of "work" matches a profile named
                // "Work". With several matches the first in list order is loaded, and with none
                // nothing is published.
                Profile profileToLoad = profiles.FirstOrDefault(p => p.Name.ToLower() == globalSettingsManager.Settings.ProfileToOpenOnStart.ToLower());
                if (profileToLoad != null) {
                    eventAggregator.Publish(new LoadProfileEvent(profileToLoad));
                }
            }
        }

        private void OnTimelineStart() {
            TimelineHasStartedSinceApplicationStart = true;
        }

        private void OnTimelineSectionInitialized(TimelineSectionViewModel timelineSection) {
            if (TimelineHasStartedSinceApplicationStart) {
                return;
            }
            // StartTimelineOnStart has no effect unless OpenProfileOnStart is also true.
            if (globalSettingsManager.Settings.OpenProfileOnStart && globalSettingsManager.Settings.StartTimelineOnStart) {

                // IDs are compared exactly, unlike the case-insensitive name match for profiles.
                Timeline timelineToPlay = timelineSection.Timelines.FirstOrDefault(t => t.ID == globalSettingsManager.Settings.TimelineToStartOnStart);
                if (timelineToPlay != null) {
                    timelineSection.SelectedTimeline = timelineToPlay;
                    timelineSection.StartTimeline();
                }
            }
        }

        public void Handle(LoadProfileEvent message) {
            OnProfileLoaded();
        }

        public void Handle(ProfileSelectionInitializedEvent message) {
            OnProfileSelectionInitialized(message.profiles);
        }

        public void Handle(TimelinePlayerStartedEvent message) {
            OnTimelineStart();
        }

        public void Handle(TimelineSectionInitializedEvent message) {
            OnTimelineSectionInitialized(message.timelineSection);
        }
    }
}
