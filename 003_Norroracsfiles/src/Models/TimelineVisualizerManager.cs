/*
 * Keeps at most one timeline visualizer window and brings it up in response to player events
 * published on the aggregator. GetTimelineVisualizer creates the view model through the factory on
 * first use. It sets the title and shows the window on every call, and forgets the view model when
 * the window closes, so the next request builds a new one. A show request displays every running
 * timeline player from the player manager. Task completion, confirmation, nag and
 * recurring-instance-start events each show the single task holder player involved. Pause changes
 * show the timeline player only when it resumes.
 */
using System;
using Stylet;
using NorroRa.Events;
using NorroRa.Pages;

namespace NorroRa.Models
{
    public class TimelineVisualizerManager: IHandle<RequestShowTimelineVisualizerEvent>, IHandle<TaskHolderPlayerCompletedEvent>, 
        IHandle<TaskHolderPlayerRequestedConfirmationEvent>, IHandle<TaskHolderPlayerNagIntervalElapsedEvent>,
        IHandle<TimelinePlayerRecurringElementInstanceStartedEvent>, IHandle<TimelinePlayerPausedChangedEvent>
    {
        IWindowManager windowManager;
        IEventAggregator eventAggregator;

        /// <summary>
        /// Null until first needed, and null again after the window closes.
        /// </summary>
        public TimelineVisualizerViewModel Visualizer { get; private set; }

        ProfileManager profileManager;

        TimelinePlayerManager timelinePlayerManager;

        ITimelineVisualizerFactory timelineVisualizerFactory;

        public TimelineVisualizerManager(IWindowManager windowManager, IEventAggregator eventAggregator, ProfileManager profileManager, ITimelineVisualizerFactory timelineVisualizerFactory,
            TimelinePlayerManager timelinePlayerManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            this.eventAggregator.Subscribe(this);

            this.profileManager = profileManager;

            this.timelinePlayerManager = timelinePlayerManager;

            this.timelineVisualizerFactory = timelineVisualizerFactory;
        }

        public void ShowTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            GetTimelineVisualizer().ShowTimelinePlayer(timelinePlayer);
        }

        void ShowTaskHolderPlayer(TaskHolderPlayer taskHolderPlayer)
        {
            GetTimelineVisualizer().ShowTaskHolderPlayer(taskHolderPlayer);
        }

        TimelineVisualizerViewModel GetTimelineVisualizer()
        {
            TimelineVisualizerViewModel visualizer = Visualizer;
            if (visualizer == null)
            {
                visualizer = timelineVisualizerFactory.CreateTimelineVisualizer();

                // Clearing Visualizer on close is what lets a later call create a fresh view model
                // instead of reusing a closed one.
                visualizer.Closed += OnTimelineVisualizerClosed;

                Visualizer = visualizer;
            }

            visualizer.Title = "timeline visualizer";

            // Called on every request, not only after creation, so each handled event brings the
            // window up again.
            windowManager.ShowWindow(visualizer);

            return visualizer;
        }

        private void OnTimelineVisualizerClosed(object sender, CloseEventArgs e)
        {
            Visualizer = null;
        }

        #region EventHandling
        public void Handle(RequestShowTimelineVisualizerEvent message)
        {
            var players = timelinePlayerManager.TimelinePlayers;

            foreach (var player in players)
            {
                if (player != null)
                {
                    // Stopped players are skipped; paused players still count as not stopped and
                    // are shown.
                    if (!player.IsTimelineStopped)
                    {
                        ShowTimelinePlayer(player);
                    }
                }
            }
        }

        public void Handle(TaskHolderPlayerCompletedEvent message)
        {
            ShowTaskHolderPlayer(message.taskHolderPlayer);
        }

        public void Handle(TaskHolderPlayerRequestedConfirmationEvent message)
        {
            ShowTaskHolderPlayer(message.taskHolderPlayer);
        }

        public void Handle(TimelinePlayerRecurringElementInstanceStartedEvent message)
        {
            ShowTaskHolderPlayer(message.recurringElementInstancePlayer.CurrentTaskHolderPlayer);
        }

        public void Handle(TaskHolderPlayerNagIntervalElapsedEvent message)
        {
            ShowTaskHolderPlayer(message.taskHolderPlayer);
        }

        public void Handle(TimelinePlayerPausedChangedEvent message)
        {
            // The paused-changed event fires for both pause and resume; only a resume shows the
            // player.
            if (!message.timelinePlayer.IsTimelinePaused)
            {
                ShowTimelinePlayer(message.timelinePlayer);
            }
        }
        #endregion
    }
}
