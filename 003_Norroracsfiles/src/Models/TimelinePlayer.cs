/*
 * Plays one timeline: its main elements one after another and its recurring elements alongside
 * them, driven by a one-second DispatcherTimer whose ticks run Tick. Each tick first advances the
 * main sequence through a TimelineElementPlayer built by a factory, unless the sequence is
 * complete or held by a recurring element. It then ticks every recurring player and publishes a
 * tick event. StartTimeline, PauseTimeline, ResumeTimeline and StopTimeline set the IsPlaying,
 * IsTimelinePaused and IsTimelineStopped flags, which Tick checks before doing any work. The
 * public OnTaskHolderPlayer methods turn reports about single task holder players into sounds,
 * history entries, published events and, at the end of the main sequence, OnMainTimelineComplete.
 * Aggregator event handlers keep recurring players in step with edits and stop playback when a
 * profile closes or a shutdown is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Stylet;
using NorroRa.Events;
using NorroRa.Audio;
using NorroRa.Models.History;

namespace NorroRa.Models
{
    /// <summary>
    /// Subscribes itself in the constructor, so each IHandle method below runs whenever a matching
    /// event is published, until UnsubscribeFromEvents is called.
    /// </summary>
    public class TimelinePlayer: PropertyChangedBase, IHandle<CloseProfileEvent>, IHandle<NewRecurringElementCreatedEvent>,
        IHandle<DeleteRecurringElementEvent>, IHandle<RecurringElementIsEnabledChangedEvent>, IHandle<SystemRequestShutDownEvent>
    {
        IEventAggregator _eventAggregator;
        ITimelineElementPlayerFactory _timelineElementPlayerFactory;
        IRecurringElementPlayerFactory _recurringElementPlayerFactory;
        SoundManager _soundManager;
        GlobalSettingsManager _globalSettingsManager;
        TaskHistoryManager _taskHistoryManager;

        public Profile Profile { get; set; }

        TimelineElementPlayer _currentTimelineElementPlayer;
        public TimelineElementPlayer CurrentTimelineElementPlayer
        {
            get { return _currentTimelineElementPlayer; }
            set { SetAndNotify(ref _currentTimelineElementPlayer, value); }
        }

        /// <summary>
        /// Position of the current element in Timeline.MainElements. TickMainTimeline resyncs it
        /// from the element on every main tick, because edits can shift positions.
        /// </summary>
        public int CurrentTimelineElementIndex { get; set; }

        /// <summary>
        /// Starts true, so Tick does nothing until StartTimeline has set up a timeline.
        /// </summary>
        public bool IsTimelineStopped { get; set; } = true;
        public bool IsTimelinePaused { get; set; }
        /// <summary>
        /// Set by TickRecurringElements and RemoveRecurringElementPlayer. While it is true, Tick
        /// skips the main sequence but still ticks recurring elements.
        /// </summary>
        public bool RecurringElementIsPausingMainTimeline { get; private set; }

        bool _isMainTimelineComplete;
        public bool IsMainTimelineComplete { get { return _isMainTimelineComplete; } set { SetAndNotify(ref _isMainTimelineComplete, value); } }

        bool _isPlaying;
        public bool IsPlaying { get { return _isPlaying; } set { SetAndNotify(ref _isPlaying, value); } }

        Timeline _timeline;
        public Timeline Timeline { get { return _timeline; } set { SetAndNotify(ref _timeline, value); } }
        private BindableCollection<RecurringElementPlayer> _recurringElementPlayers = new BindableCollection<RecurringElementPlayer> ();
        public BindableCollection<RecurringElementPlayer> RecurringElementPlayers { get { return _recurringElementPlayers; } set { SetAndNotify(ref _recurringElementPlayers, value); } }

        /// <summary>
        /// StartTimeline also calls Tick directly, so the first step does not wait for the first
        /// interval. A DispatcherTimer raises Tick on its dispatcher's thread, so all ticking runs
        /// there.
        /// </summary>
        DispatcherTimer TimelineTickTimer { get; set; } = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromSeconds(1) };

        /// <summary>
        /// Every state recorded by AddTaskHolderPlayerToHistory is appended here; nothing in this
        /// class removes entries.
        /// </summary>
        public List<TaskHolderPlayerCompletedState> TaskHolderPlayerHistory = new List<TaskHolderPlayerCompletedState>();

        public TimelinePlayer(IEventAggregator eventAggregator, ITimelineElementPlayerFactory timelineElementPlayerFactory, IRecurringElementPlayerFactory recurringElementPlayerFactory,
            SoundManager soundManager, GlobalSettingsManager globalSettingsManager, TaskHistoryManager taskHistoryManager)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            _timelineElementPlayerFactory = timelineElementPlayerFactory;
            _recurringElementPlayerFactory = recurringElementPlayerFactory;

            _soundManager = soundManager;
            _globalSettingsManager = globalSettingsManager;

            _taskHistoryManager = taskHistoryManager;

            TimelineTickTimer.Tick += OnTimelineTimerTick;
        }

        private void OnTimelineTimerTick(object sender, EventArgs e)
        {
            Tick();
        }

        public void SetProfile(Profile profile)
        {
            this.Profile = profile;
        }

        /// <summary>
        /// Returns true as soon as an enabled main element reports playable task holders, or
        /// failing that an enabled recurring element does. A null timeline, or both lists null or
        /// empty, gives false. For example, one disabled main element and no recurring elements
        /// also gives false, once the loops finish.
        /// </summary>
        public static bool CanPlayTimeline(Timeline timeline)
        {
            if (timeline == null)
            {
                return false;
            }

            if (timeline.MainElements == null || timeline.MainElements.Count == 0)
            {
                if (timeline.RecurringElements == null || timeline.RecurringElements.Count == 0)
                {
                    return false;
                }
            }

            for (int i = 0; i < timeline.MainElements.Count; i++)
            {
                if (timeline.MainElements[i].IsEnabled)
                {
                    if (timeline.MainElements[i].HasPlayableTaskHolders())
                    {
                        return true;
                    }
                }
            }

            for (int i = 0; i < timeline.RecurringElements.Count; i++)
            {
                if (timeline.RecurringElements[i].IsEnabled)
                {
                    if (timeline.RecurringElements[i].HasPlayableTaskHolders())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Acts only while playing; a stopped or already paused player is left as it is. Stopping
        /// the timer halts the ticks, and IsTimelinePaused makes Tick return early if it is called
        /// anyway.
        /// </summary>
        public void PauseTimeline()
        {
            if (this.Timeline == null)
            {
                return;
            }

            if (IsPlaying)
            {
                IsTimelinePaused = true;
                IsPlaying = false;

                StopTimelineTimer();

                _eventAggregator.Publish(new TimelinePlayerPausedChangedEvent(this));
            }
        }

        /// <summary>
        /// Stopping before starting restarts the DispatcherTimer's interval, so the first tick
        /// after resuming comes a full second later. Pause and resume publish the same
        /// paused-changed event; listeners read IsTimelinePaused to tell them apart.
        /// </summary>
        public void ResumeTimeline()
        {
            if (IsTimelinePaused)
            {
                IsPlaying = true;
                IsTimelinePaused = false;

                StopTimelineTimer();
                StartTimelineTimer();

                _eventAggregator.Publish(new TimelinePlayerPausedChangedEvent(this));
            }
        }

        /// <summary>
        /// Starts from the first main element. When there are none it passes null, which leaves
        /// only the recurring elements to play.
        /// </summary>
        public void StartTimeline(Timeline timeline)
        {
            if (timeline != null && timeline.MainElements?.Count > 0)
            {
                StartTimeline(timeline, timeline.MainElements[0]);
            }
            else
            {
                StartTimeline(timeline, null);
            }
        }

        /// <summary>
        /// A paused player asked to start the element it already holds resumes instead of
        /// restarting. With a null element and no current element player, both sides are null, so
        /// that case also resumes.
        /// </summary>
        public void StartTimeline(Timeline timeline, TimelineElement element)
        {
            if (IsTimelinePaused && CurrentTimelineElementPlayer?.timelineElement == element)
            {
                ResumeTimeline();
                return;
            }

            // Runs before the checks below, so even a start that returns early has already stopped
            // the timer, dropped the current element player and replaced Timeline.
            StopTimelineTimer();

            IsTimelinePaused = false;
            CurrentTimelineElementPlayer = null;
            RecurringElementIsPausingMainTimeline = false;
            
            this.Timeline = timeline;

            if (timeline == null)
            {
                return;
            }

            if (element != null)
            {
                if (!this.Timeline.MainElements.Contains(element))
                {
                    return;
                }
            }

            if (!CanPlayTimeline(timeline))
            {
                return;
            }

            if (element != null)
            {
                // This index is only where the search starts. CreateTimelineElementPlayerFromIndex
                // may pick a later playable element, or wrap to an earlier one when the timeline
                // repeats. The immediate Tick below then resyncs the index to the element actually
                // chosen.
                CurrentTimelineElementIndex = this.Timeline.MainElements.IndexOf(element);
                CurrentTimelineElementPlayer = CreateTimelineElementPlayerFromIndex(CurrentTimelineElementIndex);

                IsMainTimelineComplete = false;
            }
            else
            {
                // With no start element, the main sequence is marked complete from the outset and
                // only recurring players run.
                CurrentTimelineElementIndex = 0;
                CurrentTimelineElementPlayer = null;

                IsMainTimelineComplete = true;
            }

            // Recurring players are rebuilt on every start, so players from a previous start are
            // removed along with their instances.
            CreateRecurringElementPlayers();

            IsPlaying = true;
            IsTimelinePaused = false;
            IsTimelineStopped = false;

            StartTimelineTimer();
            Tick();

            _eventAggregator.Publish(new TimelinePlayerStartedEvent(this));
        }

        /// <summary>
        /// The current task is force-completed unless it is already complete or waiting for
        /// confirmation. Timeline and the recurring players are kept; only the current element
        /// player is dropped.
        /// </summary>
        public void StopTimeline()
        {
            StopTimelineTimer();

            TaskHolderPlayer taskPlayer = CurrentTimelineElementPlayer?.CurrentTaskHolderPlayer;

            if (taskPlayer != null)
            {
                if (!taskPlayer.IsComplete && !taskPlayer.IsRequestingConfirmation)
                {
                    taskPlayer.ForceCompleteTask();
                }
            }

            CurrentTimelineElementPlayer = null;
            IsPlaying = false;
            IsTimelinePaused = false;
            IsTimelineStopped = true;
            
            _eventAggregator.Publish(new TimelinePlayerStoppedEvent(this));
        }

        /// <summary>
        /// The constructor subscribes, so this call is what stops the player from receiving
        /// aggregator events.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            _eventAggregator.Unsubscribe(this);
        }

        private void StopTimelineTimer()
        {
            TimelineTickTimer.Stop();
        }

        private void StartTimelineTimer()
        {
            TimelineTickTimer.Start();
        }

        /// <summary>
        /// Assumes both a current element player and a current task holder player exist; nothing
        /// here checks for null.
        /// </summary>
        public void RestartCurrentMainTimelineTask()
        {
            CurrentTimelineElementPlayer.CurrentTaskHolderPlayer.RestartTask();
        }

        /// <summary>
        /// After the skip, GoToNextTask force-completes the same task and moves on to the next task
        /// holder or element.
        /// </summary>
        public void SkipCurrentMainTimelineTask()
        {
            var taskHolderPlayer = GetCurrentMainTimelineTaskHolderPlayer();

            if (taskHolderPlayer != null)
            {
                taskHolderPlayer.SkipTask();
            }

            GoToNextTask();
        }

        public TaskHolderPlayer GetCurrentMainTimelineTaskHolderPlayer()
        {
            return CurrentTimelineElementPlayer?.CurrentTaskHolderPlayer;
        }

        /// <summary>
        /// Clears first, so players from an earlier start or timeline do not remain.
        /// </summary>
        private void CreateRecurringElementPlayers()
        {
            RecurringElementPlayers.Clear();

            foreach (var element in Timeline.RecurringElements)
            {
                CreateRecurringElementPlayer(element);
            }
        }

        /// <summary>
        /// Ignores elements that are not in the current timeline. Nothing checks for an existing
        /// player of the same element, so a second call for it adds a second player.
        /// </summary>
        private void CreateRecurringElementPlayer(RecurringElement recurringElement)
        { 
            if (Timeline == null || recurringElement == null)
            {
                return;
            }

            if (!Timeline.RecurringElements.Contains(recurringElement))
            {
                return;
            }

            RecurringElementPlayer player = _recurringElementPlayerFactory.CreateRecurringElementPlayer();
            player.SetParentTimelinePlayer(this);
            player.SetRecurringElement(recurringElement);

            RecurringElementPlayers.Add(player);
        }

        private void RemoveRecurringElementPlayer(RecurringElement recurringElement)
        {
            if (Timeline == null)
            {
                return;
            }

            var playerToDelete = RecurringElementPlayers.FirstOrDefault(p => p.recurringElement == recurringElement);
            if (playerToDelete != null)
            {
                RecurringElementPlayers.Remove(playerToDelete);
            }

            // Recomputed here because Tick reads the flag before TickRecurringElements refreshes
            // it. Without this, the next tick would still skip the main sequence after the only
            // holding element was deleted.
            RecurringElementIsPausingMainTimeline = CheckIfMainTimelineIsPausedByRecurringElements();
        }

        /// <summary>
        /// Resets the first player bound to the element; an element with no player is ignored.
        /// </summary>
        private void ResetRecurringElementPlayerFromRecurringElement(RecurringElement recurringElement)
        {
            var playerToReset = RecurringElementPlayers.FirstOrDefault(p => p.recurringElement == recurringElement);
            if (playerToReset != null)
            {
                playerToReset.Reset();
            }
        }

        /// <summary>
        /// Takes the first enabled element with playable task holders at or after index. If none is
        /// found and the timeline repeats, it searches again from 0 up to, but not including,
        /// index. For example, with four elements, index 2 and elements 2 and 3 disabled, a
        /// repeating timeline tries 0 and then 1, while a non-repeating one returns null. An index
        /// at or past the end skips the first loop, so a repeating timeline then searches the whole
        /// list.
        /// </summary>
        private TimelineElementPlayer CreateTimelineElementPlayerFromIndex(int index)
        {
            if (Timeline == null)
            {
                return null;
            }

            if (Timeline.MainElements == null)
            {
                return null;
            }

            if (Timeline.MainElements.Count == 0)
            {
                return null;
            }

            TimelineElement element = null;

            for (int i = index; i < Timeline.MainElements.Count; i++)
            {
                if (Timeline.MainElements[i].IsEnabled)
                {
                    if (Timeline.MainElements[i].HasPlayableTaskHolders())
                    {
                        element = Timeline.MainElements[i];
                        break;
                    }
                }
            }

            if (element == null)
            {
                if (Timeline.RepeatTimelineOnComplete)
                {
                    for (int i = 0; i < Math.Min(Timeline.MainElements.Count, index); i++)
                    {
                        if (Timeline.MainElements[i].IsEnabled)
                        {
                            if (Timeline.MainElements[i].HasPlayableTaskHolders())
                            {
                                element = Timeline.MainElements[i];
                                break;
                            }
                        }
                    }
                }
            }

            if (element != null)
            {
                // Each call builds a new player through the factory and binds it to this player
                // and the chosen element.
                TimelineElementPlayer player = _timelineElementPlayerFactory.CreateTimelineElementPlayer();
                player.SetParentTimelinePlayer(this);
                player.SetTimelineElement(element);

                return player;
            }

            return null;
        }

        /// <summary>
        /// Collects every instance of each recurring player that reports active instances. The list
        /// is empty when no timeline is set.
        /// </summary>
        public List<RecurringElementInstancePlayer> GetActiveRecurringElementInstancePlayers()
        {
            List<RecurringElementInstancePlayer> activeInstances = new List<RecurringElementInstancePlayer>();

            if (Timeline != null)
            {
                foreach (var player in RecurringElementPlayers)
                {
                    if (player.HasActiveInstances)
                    {
                        foreach (var instance in player.recurringElementInstances)
                        {
                            activeInstances.Add(instance);
                        }
                    }
                }
            }

            return activeInstances;
        }

        /// <summary>
        /// The main-sequence check reads RecurringElementIsPausingMainTimeline as the previous tick
        /// left it, because TickRecurringElements refreshes it only afterwards. So a recurring
        /// instance that starts on this tick holds the main sequence from the next tick on.
        /// </summary>
        private void Tick()
        {
            if (IsTimelineStopped)
            {
                return;
            }

            if (IsTimelinePaused)
            {
                return;
            }

            if (!RecurringElementIsPausingMainTimeline)
            {
                if (!IsMainTimelineComplete)
                {
                    TickMainTimeline();
                }
            }

            // Recurring elements tick even while the main sequence is complete or held.
            TickRecurringElements();

            _eventAggregator.Publish(new TimelinePlayerTickEvent(this));
        }

        /// <summary>
        /// Walks backwards, so removing a player whose element has left the timeline does not skip
        /// the next one. Disabled elements are neither ticked nor allowed to hold the main
        /// timeline. Any enabled element with active instances and pause-main set holds it.
        /// </summary>
        private void TickRecurringElements()
        {
            RecurringElementIsPausingMainTimeline = false;

            if (RecurringElementPlayers.Count > 0)
            {
                for (int i = RecurringElementPlayers.Count - 1; i >= 0; i--)
                {
                    var playerToTick = RecurringElementPlayers[i];

                    if (!Timeline.RecurringElements.Contains(playerToTick.recurringElement))
                    {
                        RecurringElementPlayers.Remove(playerToTick);
                        continue;
                    }

                    if (playerToTick.recurringElement.IsEnabled)
                    {
                        playerToTick.Tick();

                        if (playerToTick.HasActiveInstances)
                        {
                            if (playerToTick.recurringElement.IsPauseMainTimelineEnabled)
                            {
                                RecurringElementIsPausingMainTimeline = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same hold rule as TickRecurringElements, but without ticking and without
        /// checking whether each element is enabled.
        /// </summary>
        private bool CheckIfMainTimelineIsPausedByRecurringElements()
        {
            foreach (var player in RecurringElementPlayers)
            {
                if (player.HasActiveInstances)
                {
                    if (player.recurringElement.IsPauseMainTimelineEnabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Works in four steps: resync the index, replace a finished or disabled element, tick the
        /// current element, then decide whether the main sequence is done.
        /// </summary>
        private void TickMainTimeline()
        {
            // If the current element is still in the list, only its index is refreshed. Otherwise
            // (no player, or its element was removed), the search restarts at the old index, which
            // now holds whatever shifted into that slot. For example, with A, B and C playing B at
            // index 1, deleting B makes the check below scan from index 1, find C there and play
            // it.
            if (Timeline.MainElements.Contains(CurrentTimelineElementPlayer?.timelineElement))
            {
                CurrentTimelineElementIndex = Timeline.MainElements.IndexOf(CurrentTimelineElementPlayer.timelineElement);
            }
            else
            {
                // Passing index - 1 makes the scan include the old index itself.
                if (MainTimelineHasElementAfterIndex(CurrentTimelineElementIndex - 1))
                {
                    CurrentTimelineElementPlayer = CreateTimelineElementPlayerFromIndex(CurrentTimelineElementIndex);
                    CurrentTimelineElementIndex = Timeline.MainElements.IndexOf(CurrentTimelineElementPlayer.timelineElement);
                }
                else
                {
                    CurrentTimelineElementPlayer = null;
                    IsMainTimelineComplete = true;
                }
            }

            // A finished element, or one disabled while playing, is replaced by the next playable
            // element after it, wrapping around if the timeline repeats.
            if (CurrentTimelineElementPlayer != null)
            {
                if (CurrentTimelineElementPlayer.IsComplete || 
                    !CurrentTimelineElementPlayer.timelineElement.IsEnabled)
                {
                    if (MainTimelineHasElementAfterIndex(CurrentTimelineElementIndex))
                    {
                        CurrentTimelineElementPlayer = CreateTimelineElementPlayerFromIndex(CurrentTimelineElementIndex + 1);
                        CurrentTimelineElementIndex = Timeline.MainElements.IndexOf(CurrentTimelineElementPlayer.timelineElement);
                    }
                    else
                    {
                        CurrentTimelineElementPlayer = null;
                        IsMainTimelineComplete = true;
                    }
                }
            }

            if (!IsMainTimelineComplete)
            {
                if (CurrentTimelineElementPlayer != null)
                {
                    if (!CurrentTimelineElementPlayer.IsComplete)
                    {
                        CurrentTimelineElementPlayer.Tick();
                    }
                }
            }

            // Marks the sequence complete without calling OnMainTimelineComplete, so this path
            // plays no completion sound and publishes no event. Tick then stops ticking the main
            // sequence.
            if (CurrentTimelineElementPlayer == null ||
                CurrentTimelineElementPlayer.IsComplete)
            {
                if (!MainTimelineHasElementAfterIndex(CurrentTimelineElementIndex))
                {
                    IsMainTimelineComplete = true;
                }
            }
        }

        /// <summary>
        /// Force-completes the current task, then advances within the element if it has another
        /// task holder, and otherwise to the next playable element. The second null check covers
        /// the current element player being cleared during completion, as OnMainTimelineComplete
        /// does. If the main sequence is still running, it is ticked at once and a tick event is
        /// published, so listeners see the move without waiting for the timer.
        /// </summary>
        public void GoToNextTask()
        {
            if (CurrentTimelineElementPlayer == null)
            {
                return;
            }

            TaskHolderPlayer taskPlayer = CurrentTimelineElementPlayer.CurrentTaskHolderPlayer;

            if (taskPlayer != null)
            {
                taskPlayer.ForceCompleteTask();

                if (CurrentTimelineElementPlayer == null)
                {
                    return;
                }
            }

            if (CurrentTimelineElementPlayer.HasAnotherTaskHolder())
            {
                IsMainTimelineComplete = false;

                CurrentTimelineElementPlayer.GoToNextTask();
            }
            else if (MainTimelineHasElementAfterIndex(CurrentTimelineElementIndex))
            {
                IsMainTimelineComplete = false;

                CurrentTimelineElementPlayer = CreateTimelineElementPlayerFromIndex(CurrentTimelineElementIndex + 1);
                CurrentTimelineElementIndex = Timeline.MainElements.IndexOf(CurrentTimelineElementPlayer.timelineElement);
            }

            if (!IsMainTimelineComplete)
            {
                TickMainTimeline();

                _eventAggregator.Publish(new TimelinePlayerTickEvent(this));
            }
        }

        /// <summary>
        /// Stops the whole timeline only when no recurring player is enabled and playable;
        /// otherwise recurring elements keep running. The sound and the completed event follow in
        /// both cases, so when the timeline stops, the stopped event is published before the
        /// completed event.
        /// </summary>
        public void OnMainTimelineComplete()
        {
            IsMainTimelineComplete = true;
            CurrentTimelineElementPlayer = null;

            bool hasRecurringElementPlayerToPlay = false;
            foreach (var player in RecurringElementPlayers)
            {
                if (player.IsEnabledAndPlayable())
                {
                    hasRecurringElementPlayerToPlay = true;
                    break;
                }
            }

            if (!hasRecurringElementPlayerToPlay)
            {
                StopTimeline();
            }

            PlaySound(SoundManager.SoundType.TimelineComplete);
            _eventAggregator.Publish(new TimelinePlayerCompletedEvent(this));
        }

        public void OnTaskHolderPlayerComplete(TaskHolderPlayer taskHolderPlayer)
        {
            ITaskHolderContainer parentTaskHolderContainer = taskHolderPlayer.taskHolder.ParentContainer;

            if (parentTaskHolderContainer is TimelineElement)
            {
                // A completion from anything other than the current task holder player of the
                // current element player is ignored entirely, including the history entry and the
                // event below.
                if (CurrentTimelineElementPlayer == null)
                {
                    return;
                }

                if (CurrentTimelineElementPlayer.CurrentTaskHolderPlayer == null)
                {
                    return;
                }

                if (taskHolderPlayer.ParentTimelineElementPlayer != CurrentTimelineElementPlayer)
                {
                    return;
                }

                if (CurrentTimelineElementPlayer.CurrentTaskHolderPlayer != taskHolderPlayer)
                {
                    return;
                }

                bool hasAnotherTaskHolder = CurrentTimelineElementPlayer.HasAnotherTaskHolder();
                bool hasElementAfter = MainTimelineHasElementAfterIndex(CurrentTimelineElementIndex);
                bool taskIsRequestingConfirmation = CurrentTimelineElementPlayer.CurrentTaskHolderPlayer.IsRequestingConfirmation;
                bool taskWasCompletedByForce = CurrentTimelineElementPlayer.CurrentTaskHolderPlayer.WasCompletedByForce;

                // The main sequence ends only on the last task holder of its last playable
                // element, and only if the task is not still waiting for confirmation, unless it
                // was forced. With RepeatTimelineOnComplete, hasElementAfter is true whenever any
                // element is playable, so a repeating timeline never ends here.
                if (!hasAnotherTaskHolder && !hasElementAfter && (!taskIsRequestingConfirmation || taskWasCompletedByForce))
                {
                    OnMainTimelineComplete();
                }

                // Forced completions are silent. Once the main sequence has just ended, only the
                // timeline-complete sound plays.
                if (!taskWasCompletedByForce)
                {
                    if (!IsMainTimelineComplete)
                    {
                        PlaySound(SoundManager.SoundType.TaskComplete);
                    }
                }
            }
            else if (parentTaskHolderContainer is RecurringElement)
            {
                if (!taskHolderPlayer.WasCompletedByForce)
                {
                    PlaySound(SoundManager.SoundType.TaskComplete);
                }
            }

            // Reached for main and recurring completions, and also for task holders under any
            // other container type.
            AddTaskHolderPlayerToHistory(taskHolderPlayer);
            _eventAggregator.Publish(new TaskHolderPlayerCompletedEvent(taskHolderPlayer));
        }

        /// <summary>
        /// One state object goes both to the task history manager and to this player's own list.
        /// </summary>
        void AddTaskHolderPlayerToHistory(TaskHolderPlayer taskHolderPlayer)
        {
            var state = taskHolderPlayer.GetStateForHistory();
            _taskHistoryManager.AddStateToHistory(state);
            TaskHolderPlayerHistory.Add(state);
        }

        public void OnTaskHolderPlayerRequestedConfirmation(TaskHolderPlayer taskHolderPlayer)
        {
            PlaySound(SoundManager.SoundType.TaskRequestingConfirmation);
            _eventAggregator.Publish(new TaskHolderPlayerRequestedConfirmationEvent(taskHolderPlayer));
        }

        public void OnTaskHolderPlayerNagIntervalElapsed(TaskHolderPlayer taskHolderPlayer)
        {
            PlaySound(SoundManager.SoundType.TaskNag);
            _eventAggregator.Publish(new TaskHolderPlayerNagIntervalElapsedEvent(taskHolderPlayer));
        }

        /// <summary>
        /// Every sound is also announced with an event naming this player and the sound type.
        /// </summary>
        private void PlaySound(SoundManager.SoundType soundType)
        {
            _soundManager.PlaySound(soundType);
            _eventAggregator.Publish(new TimelinePlayerPlayedSoundEvent(this, soundType));
        }

        /// <summary>
        /// With RepeatTimelineOnComplete, the index is ignored and any playable element counts, the
        /// current one included. Otherwise only elements after index count; for example, index -1
        /// scans the whole list and the last index scans nothing.
        /// </summary>
        bool MainTimelineHasElementAfterIndex(int index)
        {
            if (Timeline == null)
            {
                return false;
            }

            if (Timeline.MainElements == null)
            {
                return false;
            }

            if (Timeline.MainElements.Count == 0)
            {
                return false;
            }

            if (Timeline.RepeatTimelineOnComplete)
            {
                for (int i = 0; i < Timeline.MainElements.Count; i++)
                {
                    var element = Timeline.MainElements[i];

                    if (element.IsEnabled)
                    {
                        if (element.HasPlayableTaskHolders())
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                for (int i = index + 1; i < Timeline.MainElements.Count; i++)
                {
                    var element = Timeline.MainElements[i];

                    if (element.IsEnabled)
                    {
                        if (element.HasPlayableTaskHolders())
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void OnProfileClosed()
        {
            StopTimeline();
        }

        #region IHandle
        /// <summary>
        /// The event's contents are not read, so any CloseProfileEvent stops this player.
        /// </summary>
        public void Handle(CloseProfileEvent message)
        {
            OnProfileClosed();
        }

        /// <summary>
        /// Events for other timelines are ignored.
        /// </summary>
        public void Handle(NewRecurringElementCreatedEvent message)
        {
            if (Timeline != message.timeline)
            {
                return;
            }

            CreateRecurringElementPlayer(message.recurringElement);
        }

        public void Handle(DeleteRecurringElementEvent message)
        {
            if (Timeline != message.timeline)
            {
                return;
            }

            RemoveRecurringElementPlayer(message.recurringElement);
        }

        /// <summary>
        /// Handles only elements of the current timeline and resets their matching player.
        /// </summary>
        public void Handle(RecurringElementIsEnabledChangedEvent message)
        {
            if (Timeline == null || !Timeline.RecurringElements.Contains(message.recurringElement))
            {
                return;
            }

            ResetRecurringElementPlayerFromRecurringElement(message.recurringElement);
        }

        public void Handle(SystemRequestShutDownEvent message)
        {
            StopTimeline();
        }
        #endregion
    }
}
