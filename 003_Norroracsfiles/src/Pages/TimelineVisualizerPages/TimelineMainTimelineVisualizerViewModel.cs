/*
 * Drives a view that shows the main timeline's current task, as a countdown or as a stopwatch, and
 * shows confirm controls once a timed task runs out. The owner calls SetTimelinePlayer and
 * SetParentContainer, and from then on events from the shared event aggregator keep the view in
 * sync. Timeline events are checked against the held TimelinePlayer, and task events against the
 * last task holder player seen. They then lead to UpdateTimelineInfo, which recomputes the bound
 * strings and flags from the player's state. Task completion, confirmation requests and nag
 * intervals set ShouldAlert, and a global settings change refreshes the click-through flag.
 */
using LL.Common;
using Stylet;
using System;
using System.Threading.Tasks;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Pages.TimelineVisualizer;

namespace NorroRa.Pages
{
    /// <summary>
    /// Each IHandle&lt;T&gt; interface lets the event aggregator deliver that event type here once
    /// the service constructor has subscribed the instance; the handlers at the end of the class
    /// filter them.
    /// </summary>
    public class TimelineMainTimelineVisualizerViewModel : Screen, IHaveTimelinePlayer, IHandle<GlobalSettingsChangedEvent>, IHandle<TimelinePlayerTickEvent>, IHandle<TimelinePlayerStartedEvent>, IHandle<TimelinePlayerPausedChangedEvent>, IHandle<TimelinePlayerCompletedEvent>, IHandle<TaskHolderPlayerCompletedEvent>, IHandle<TaskHolderPlayerRequestedConfirmationEvent>, IHandle<TaskHolderPlayerNagIntervalElapsedEvent>
    {
        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        private ProfileManager profileManager;
        private Profile profile;
        private GlobalSettingsManager _globalSettingsManager;
        /// <summary>
        /// Set by whoever hosts this view model; Close invokes it and does nothing while it is
        /// unset.
        /// </summary>
        public Action AttemptClose;

        /** Properties **/
        public WindowStackViewModel.SubWindowPlacement SelectedSubWindowPlacement  { 
            // Forwards to the parent container, so SetParentContainer must have run before
            // anything reads this, or the getter throws; the empty setter discards writes, leaving
            // the parent's value as the only source.
            get 
            {
                return ParentContainer.SelectedSubWindowPlacement;
            }
            set
            {
            }
        }
        public TimelineVisualizerViewModel ParentContainer { get; set; }
        private TimelinePlayer _timelinePlayer;
        public TimelinePlayer TimelinePlayer {
            get { return _timelinePlayer; }
            set
            {
                // The old value is captured before SetAndNotify overwrites the field, so
                // OnTimelinePlayerChanged can tell a first assignment (old value null) from a
                // swap; assigning the same instance again runs nothing, because SetAndNotify then
                // returns false.
                TimelinePlayer oldValue = _timelinePlayer;
                if(SetAndNotify(ref _timelinePlayer, value))
                {
                    OnTimelinePlayerChanged(oldValue, value);
                }
            }
        }
        private int _minWidth = 400;
        public int MinWidth
        {
            get { return _minWidth; }
            set
            {
                SetAndNotify(ref _minWidth, value);
            }
        }
        private int _minHeight = 50;
        public int MinHeight
        {
            get { return _minHeight; }
            set
            {
                SetAndNotify(ref _minHeight, value);
            }
        }
        private string _timerString;
        public string TimerString
        {
            get { return _timerString; }
            set
            {
                SetAndNotify(ref _timerString, value);
            }
        }
        private string _confirmTimerString;
        public string ConfirmTimerString
        {
            get { return _confirmTimerString; }
            set
            {
                SetAndNotify(ref _confirmTimerString, value);
            }
        }
        private bool _showConfirmTimer;
        public bool ShowConfirmTimer
        {
            get { return _showConfirmTimer; }
            set
            {
                SetAndNotify(ref _showConfirmTimer, value);
            }
        }
        private bool _showConfirmButtons;
        public bool ShowConfirmButtons
        {
            get { return _showConfirmButtons; }
            set
            {
                SetAndNotify(ref _showConfirmButtons, value);
            }
        }
        private string _taskName;
        public string TaskName
        {
            get { return _taskName; }
            set
            {
                SetAndNotify(ref _taskName, value);
            }
        }
        private bool _isStopwatch;
        public bool IsStopwatch
        {
            get { return _isStopwatch; }
            set { SetAndNotify(ref _isStopwatch, value); }
        }
        private bool _shouldAlert;
        public bool ShouldAlert
        {
            get { return _shouldAlert; }
            set
            {
                // Unlike the other properties, this raises PropertyChanged on every set, even when
                // the value is already true, so each new alert reaches bindings instead of being
                // dropped as unchanged.
                _shouldAlert = value;
                NotifyOfPropertyChange("ShouldAlert");
            }
        }
        private bool _isTimelinePaused;
        public bool IsTimelinePaused
        {
            get { return _isTimelinePaused; }
            set { SetAndNotify(ref _isTimelinePaused, value); }
        }
        /// <summary>
        /// Holds the last task holder player that UpdateTimelineInfo found; it is not cleared when
        /// no task is current, so events from that player still pass the alert filters afterwards.
        /// </summary>
        private TaskHolderPlayer _latestTaskHolderPlayer {
            get;
            set;
        } = null;
        /// <summary>
        /// Starts true and becomes false only when UpdateTimelineInfo finds no current task holder
        /// player.
        /// </summary>
        private bool _hasActiveTask = true;
        public bool HasActiveTask {
            get { return _hasActiveTask; }
            set {  SetAndNotify(ref _hasActiveTask, value); }
        }
        private bool _isClickthrough = true;
        public bool IsClickthrough
        {
            get { return _isClickthrough; }
            set
            {
                SetAndNotify(ref _isClickthrough, value);
            }
        }
        public TimelineVisualizerAnimations Animations { get; } = new TimelineVisualizerAnimations();

        /// <summary>
        /// Fills placeholder text and flags only; no services are stored and no subscription is
        /// made, so eventAggregator and the managers stay null.
        /// </summary>
        public TimelineMainTimelineVisualizerViewModel()
        {
            TaskName = "Design Instance Timeline";
            TimerString = "00 : 00 : 00";
            ConfirmTimerString = "(+ 00 : 00 : 00)";
            ShowConfirmTimer = true;
            ShowConfirmButtons = true;
        }
        public TimelineMainTimelineVisualizerViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, ProfileManager profileManager, GlobalSettingsManager globalSettingsManager)
        {
            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            // From here every event type in the IHandle list reaches this instance, until
            // UnsubscribeFromEvents runs, which OnClose does.
            this.eventAggregator.Subscribe(this);
            this.profileManager = profileManager;
            profile = profileManager.ActiveProfile;
            _globalSettingsManager = globalSettingsManager;

            // Reads the click-through setting once at construction; later changes arrive through
            // GlobalSettingsChangedEvent.
            LoadGlobalSettings();
        }

        private void LoadGlobalSettings()
        {
            UpdateClickthrough();
        }

        private void UpdateClickthrough()
        {
            GlobalSettings settings = _globalSettingsManager.Settings;
            IsClickthrough = settings.TimelineVisualizerIsClickthrough;
        }

        /** Public Methods **/
        public void SetTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            // The setter's change callback refreshes only when replacing an earlier player, so
            // this explicit refresh covers the first assignment; on a swap the info is computed
            // twice.
            TimelinePlayer = timelinePlayer;
            UpdateTimelineInfo();
        }

        public void SetParentContainer(TimelineVisualizerViewModel parent)
        {
            ParentContainer = parent;
        }

        public void UnsubscribeFromEvents()
        {
            eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Rebuilds every displayed value from the player's current state: both spans start at zero
        /// and are filled only by the branch that applies, flags are set per branch, and the two
        /// strings are formatted at the end. With a null TimelinePlayer the paused flag becomes
        /// false and the waiting text is shown.
        /// </summary>
        private void UpdateTimelineInfo()
        {
            TimeSpan timeElapsed = TimeSpan.FromSeconds(0);
            TimeSpan timeElapsedAfterConfirmation = TimeSpan.FromSeconds(0);
            bool showTaskInfo = false;

            IsTimelinePaused = TimelinePlayer?.IsTimelinePaused ?? false;

            // A null at any step of this chain means there is no current task.
            TaskHolderPlayer taskHolderPlayer = TimelinePlayer?.CurrentTimelineElementPlayer?.CurrentTaskHolderPlayer;
            if (taskHolderPlayer != null)
            {
                _latestTaskHolderPlayer = taskHolderPlayer;

                showTaskInfo = true;
                HasActiveTask = true;
                TaskName = taskHolderPlayer.taskHolder.Task.Name;
                IsStopwatch = taskHolderPlayer.taskHolder.IsStopwatch;

                if (!taskHolderPlayer.taskHolder.IsStopwatch)
                {
                    // Countdown: with Length 300 and 120 seconds elapsed, timeRemaining is 180, so
                    // the timer shows 00 : 03 : 00 with confirm controls hidden.
                    int timeRemaining = taskHolderPlayer.taskHolder.Length - taskHolderPlayer.GetTimeElapsed();
                    if (timeRemaining > 0)
                    {
                        timeElapsed = TimeSpan.FromSeconds(timeRemaining);
                        ShowConfirmTimer = false;
                        ShowConfirmButtons = false;
                    }
                    else if (timeRemaining == 0)
                    {
                        // At exactly zero the timer reads zero. Confirm buttons appear only if
                        // confirmation is required, and the confirm timer only if the task also
                        // continues. Without required confirmation, both flags keep their values
                        // from the previous refresh.
                        timeElapsed = TimeSpan.FromSeconds(0);
                        if (taskHolderPlayer.taskHolder.IsConfirmationRequiredAfterLengthElapsed)
                        {
                            ShowConfirmButtons = true;
                            if (taskHolderPlayer.taskHolder.IsContinuedAfterLengthElapsed)
                            {
                                ShowConfirmTimer = true;
                            }
                            else
                            {
                                ShowConfirmTimer = false;
                            }
                        }
                    }
                    else
                    {
                        // Overtime with confirmation required: the main timer stays at zero, and
                        // for a continuing task the confirm timer counts the excess, so 330
                        // elapsed on Length 300 gives 30 seconds, shown as (00 : 00 : 30). Without
                        // required confirmation nothing here changes.
                        if (taskHolderPlayer.taskHolder.IsConfirmationRequiredAfterLengthElapsed)
                        {
                            timeElapsed = TimeSpan.FromSeconds(0);
                            ShowConfirmButtons = true;
                            if (taskHolderPlayer.taskHolder.IsContinuedAfterLengthElapsed)
                            {
                                ShowConfirmTimer = true;
                                timeElapsedAfterConfirmation = TimeSpan.FromSeconds(taskHolderPlayer.GetTimeElapsed() - taskHolderPlayer.taskHolder.Length);
                            }
                            else
                            {
                                ShowConfirmTimer = false;
                            }
                        }
                    }

                }
                else
                {
                    ShowConfirmButtons = false;
                    ShowConfirmTimer = false;
                    // The stopwatch is shown one second behind the elapsed count, so 61 elapsed
                    // shows 00 : 01 : 00; an elapsed count of 0 gives -1, which the clamp below
                    // turns into zero.
                    if (taskHolderPlayer.GetTimeElapsed() < 0)
                    {
                        timeElapsed = TimeSpan.FromSeconds(0);
                    }
                    else
                    {
                        timeElapsed = TimeSpan.FromSeconds(taskHolderPlayer.GetTimeElapsed() - 1);
                    }
                }


            }

            // Final clamp, so no negative span reaches the formatter.
            if (timeElapsed.TotalSeconds < 0)
            {
                timeElapsed = TimeSpan.FromSeconds(0);
            }

            if (!showTaskInfo)
            {
                TaskName = "Waiting for Recurring Tasks";
                HasActiveTask = false;
            }

            // Hours come from the truncated TotalHours rather than Hours, so spans over a day keep
            // counting: 90000 seconds shows 25 : 00 : 00. D2 pads each field to two digits.
            TimerString = String.Format("{0:D2} : {1:D2} : {2:D2}", (int)timeElapsed.TotalHours, timeElapsed.Minutes, timeElapsed.Seconds);
            // This format has no plus sign, unlike the placeholder set by the parameterless
            // constructor.
            ConfirmTimerString = String.Format("({0:D2} : {1:D2} : {2:D2})", (int)timeElapsedAfterConfirmation.TotalHours, timeElapsedAfterConfirmation.Minutes, timeElapsedAfterConfirmation.Seconds);
        }

        public void CompleteTask()
        {
            // Besides hiding the confirm buttons once the main timeline is complete, no refresh
            // follows here, so the display changes on the next handled timeline event.
            // TimelinePlayer must be set before any of these command methods run.
            TimelinePlayer.GoToNextTask();
            if (TimelinePlayer.IsMainTimelineComplete)
            {
                ShowConfirmButtons = false;
            }
        }

        public void RestartTask()
        {
            // Restart and skip refresh right away instead of waiting for the next handled event.
            TimelinePlayer.RestartCurrentMainTimelineTask();
            UpdateTimelineInfo();
        }

        public void SkipTask()
        {
            TimelinePlayer.SkipCurrentMainTimelineTask();
            UpdateTimelineInfo();
        }

        public void PauseTimeline()
        {
            TimelinePlayer.PauseTimeline();
        }

        public void ResumeTimeline()
        {
            TimelinePlayer.ResumeTimeline();
        }

        public void StopTimeline()
        {
            TimelinePlayer.StopTimeline();
        }

        public void Close()
        {
            AttemptClose?.Invoke();
        }

        /** Private Methods **/
        private void OnTimelinePlayerTick()
        {
            UpdateTimelineInfo();
        }

        private void OnTimelinePlayerStarted()
        {
            UpdateTimelineInfo();
        }

        protected override void OnClose()
        {
            // Unsubscribing before the base close stops the aggregator from delivering further
            // events to this screen.
            UnsubscribeFromEvents();
            base.OnClose();
        }

        /** Handle local events **/
        private void OnTaskHolderPlayerCompleted(TaskHolderPlayer taskHolderPlayer)
        {
            // Only the task holder player this view last showed can raise an alert, and
            // completions flagged WasCompletedByForce are ignored.
            if (_latestTaskHolderPlayer != taskHolderPlayer) return;
            if (taskHolderPlayer.WasCompletedByForce) return;
            ShouldAlert = true;
        }

        private void OnTaskHolderPlayerRequestedConfirmation(TaskHolderPlayer taskHolderPlayer)
        {
            if (_latestTaskHolderPlayer != taskHolderPlayer) return;
            ShouldAlert = true;
        }

        private void OnTaskHolderPlayerNagIntervalElapsed(TaskHolderPlayer taskHolderPlayer)
        {
            if (_latestTaskHolderPlayer != taskHolderPlayer) return;
            ShouldAlert = true;
        }

        private void OnTimelinePlayerChanged(TimelinePlayer previous, TimelinePlayer current)
        {
            // A first assignment, from null, neither refreshes nor alerts; replacing one player
            // with another does both.
            if (previous == null) return;
            UpdateTimelineInfo();
            ShouldAlert = true;
        }

        private void OnTimelinePlayerCompleted(TimelinePlayer timelinePlayer)
        {
            // Completion events from every player arrive here, so only this view's player triggers
            // a refresh.
            if (TimelinePlayer != timelinePlayer) return;
            UpdateTimelineInfo();
        }

        private void OnGlobalSettingsChanged()
        {
            UpdateClickthrough();
        }

        /** Handle events **/
        public void Handle(TimelinePlayerTickEvent message)
        {
            // Timeline events are compared by reference with the held player, so events from other
            // players are dropped.
            if (message.timelinePlayer != TimelinePlayer) return;
            OnTimelinePlayerTick();
        }

        public void Handle(TimelinePlayerStartedEvent message)
        {
            if (message.timelinePlayer != TimelinePlayer) return;
            OnTimelinePlayerStarted();
        }

        public void Handle(TimelinePlayerPausedChangedEvent message)
        {
            if (message.timelinePlayer != TimelinePlayer) return;
            UpdateTimelineInfo();
        }

        public void Handle(TaskHolderPlayerCompletedEvent message)
        {
            OnTaskHolderPlayerCompleted(message.taskHolderPlayer);
        }

        public void Handle(TaskHolderPlayerRequestedConfirmationEvent message)
        {
            OnTaskHolderPlayerRequestedConfirmation(message.taskHolderPlayer);
        }

        public void Handle(TaskHolderPlayerNagIntervalElapsedEvent message)
        {
            OnTaskHolderPlayerNagIntervalElapsed(message.taskHolderPlayer);
        }

        public void Handle(TimelinePlayerCompletedEvent message)
        {
            OnTimelinePlayerCompleted(message.timelinePlayer);
        }

        /// <summary>
        /// Any settings change re-reads the click-through flag; no other setting is used here.
        /// </summary>
        public void Handle(GlobalSettingsChangedEvent message)
        {
            OnGlobalSettingsChanged();
        }
    }
}
