/*
 * Keeps the list of TimelinePlayer objects for running timelines and routes start, stop, pause and
 * resume requests to them by timeline. A start first checks that the timeline can play and that
 * any given element is one of its main elements. It then reuses the player already running that
 * timeline or makes a new one from the factory, binds it to the profile and adds it to the list.
 * Stopping stops a player, unsubscribes it from events and removes it. Players are added to and
 * removed from the same List instance, so no property change is raised for TimelinePlayers when
 * the list changes.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using NorroRa.Audio;
using NorroRa.Events;

namespace NorroRa.Models {
    public class TimelinePlayerManager : PropertyChangedBase {
        private IEventAggregator eventAggregator;
        private ITimelinePlayerFactory timelinePlayerFactory;
        private GlobalSettingsManager globalSettingsManager;

        private bool _hasPlayingTimelines;

        public bool HasPlayingTimelines {
            get { return _hasPlayingTimelines; }
            set {
                SetAndNotify(ref _hasPlayingTimelines, value);
            }
        }
        private List<TimelinePlayer> _timelinePlayers = new List<TimelinePlayer>();
        public List<TimelinePlayer> TimelinePlayers {
            get { return _timelinePlayers; }
            set {
                SetAndNotify(ref _timelinePlayers, value);
            }
        }

        public TimelinePlayerManager(IEventAggregator eventAggregator, ITimelinePlayerFactory timelinePlayerFactory, SoundManager soundManager, GlobalSettingsManager globalSettingsManager) {
            this.eventAggregator = eventAggregator;
            this.timelinePlayerFactory = timelinePlayerFactory;
            this.globalSettingsManager = globalSettingsManager;
        }

        public TimelinePlayer StartTimeline(Profile profile, Timeline timeline) {
            TimelinePlayer timelinePlayer = null;
            // Starts at the first main element, or passes null when there are none; the overload
            // below accepts a null element.
            if (timeline.MainElements.Count > 0) {
                timelinePlayer = StartTimeline(profile, timeline, timeline.MainElements[0]);
            } else {
                timelinePlayer = StartTimeline(profile, timeline, null);
            }
            return timelinePlayer;
        }

        public TimelinePlayer StartTimeline(Profile profile, Timeline timeline, TimelineElement element) {
            if (!TimelinePlayer.CanPlayTimeline(timeline)) {
                return null;
            }

            // A null element skips this check; a non-null element outside the main elements makes
            // the call return null without starting anything.
            if (element != null && !timeline.MainElements.Contains(element)) {
                return null;
            }

            TimelinePlayer timelinePlayer = null;
            // With the setting false, the player already running this timeline is restarted
            // instead of adding another. With it true, the search is skipped and a new player is
            // always created.
            if (!globalSettingsManager.Settings.AllowStartingMultipleTimelines) {
                timelinePlayer = TimelinePlayers.FirstOrDefault(x => x.Timeline == timeline);
            }

            if (timelinePlayer == null) {
                timelinePlayer = timelinePlayerFactory.CreateTimelinePlayer();
                // Only new players receive this profile; a reused player keeps the profile it was
                // created with.
                timelinePlayer.SetProfile(profile);
                TimelinePlayers.Add(timelinePlayer);
            }
            timelinePlayer.StartTimeline(timeline, element);
            return timelinePlayer;
        }

        public void StopTimeline(Timeline timeline) {
            // Iterates backward so RemoveAt does not shift entries not yet visited. Every player
            // of this timeline is stopped, which can be more than one when multiple starts are
            // allowed.
            for (int i = TimelinePlayers.Count - 1; i >= 0; i--) {
                var timelinePlayer = TimelinePlayers[i];
                if (timelinePlayer.Timeline == timeline) {
                    timelinePlayer.StopTimeline();
                    timelinePlayer.UnsubscribeFromEvents();
                    TimelinePlayers.RemoveAt(i);
                }
            }
        }

        public void StopAllUserCreatedTimelines(Profile profile) {
            for (int i = TimelinePlayers.Count - 1; i >= 0; i--) {
                var timelinePlayer = TimelinePlayers[i];
                
                // Only players whose timeline is in the profile's timeline manager list are
                // stopped; other players keep running.
                if (profile.TimelineManager.Timelines.Contains(timelinePlayer.Timeline)) {
                    timelinePlayer.StopTimeline();
                    timelinePlayer.UnsubscribeFromEvents();
                    TimelinePlayers.RemoveAt(i);
                }
            }
        }

        public void StopAllTimelines(Profile profile) {
            // Stops and removes every player in the list.
            for (int i = TimelinePlayers.Count - 1; i >= 0; i--) {
                var timelinePlayer = TimelinePlayers[i];
                timelinePlayer.StopTimeline();
                timelinePlayer.UnsubscribeFromEvents();
                TimelinePlayers.RemoveAt(i);
            }
        }

        public void PauseAllTimelines(Profile profile) {
            for (int i = TimelinePlayers.Count - 1; i >= 0; i--) {
                var timelinePlayer = TimelinePlayers[i];
                timelinePlayer.PauseTimeline();
            }
        }

        public void ResumeAllTimelines(Profile profile) {
            for (int i = TimelinePlayers.Count - 1; i >= 0; i--) {
                var timelinePlayer = TimelinePlayers[i];
                timelinePlayer.ResumeTimeline();
            }
            // After resuming, requests that the timeline visualizer be shown; pausing publishes no
            // such request.
            this.eventAggregator.Publish(new RequestShowTimelineVisualizerEvent());
        }
        public void PauseTimeline(Timeline timeline) {
            // Acts on every player of this timeline, which can be more than one when multiple
            // starts are allowed.
            foreach (var timelinePlayer in TimelinePlayers) {
                if (timelinePlayer.Timeline == timeline) {
                    timelinePlayer.PauseTimeline();
                }
            }
        }

        public void ResumeTimeline(Timeline timeline) {
            foreach (var timelinePlayer in TimelinePlayers) {
                if (timelinePlayer.Timeline == timeline) {
                    timelinePlayer.ResumeTimeline();
                }
            }
        }

        public bool TryGetTimelinePlayer(Timeline timeline, out TimelinePlayer timelinePlayer) {
            // Returns only the first matching player in list order, or false with null when none
            // runs this timeline.
            timelinePlayer = TimelinePlayers.FirstOrDefault(x => x.Timeline == timeline);
            return timelinePlayer != null;
        }
    }
}
