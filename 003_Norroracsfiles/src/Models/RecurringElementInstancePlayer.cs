/*
 * Plays one run of a recurring element's task holders, one at a time, picking each at random from
 * the enabled holders that are stopwatches or have a length above zero.
 * SetParentRecurringElementPlayer must come before Tick, GoToNextTask or RestartCurrentTask,
 * because it supplies the recurring element and picks the first player. Each Tick moves past a
 * finished or disabled player, ticks the current one, and sets IsComplete once nothing eligible
 * remains. GoToNextTask skips ahead on demand and publishes change or completion events through
 * the event aggregator. In one setting it also hands control back to the recurring element player.
 * Players already run are kept in CompletedTaskHolderPlayers, and that list is what limits later
 * picks.
 */
using System.Linq;
using Stylet;

namespace NorroRa.Models
{
    public class RecurringElementInstancePlayer : Stylet.PropertyChangedBase,
        ITimelineElementPlayer
    {
        /// <summary>
        /// Used only by GoToNextTask, to publish the player-changed and instance-complete events.
        /// </summary>
        private Stylet.IEventAggregator eventAggregator;
        /// <summary>
        /// Makes a new TaskHolderPlayer for every pick in GetNextTaskHolderPlayer.
        /// </summary>
        private ITaskHolderPlayerFactory taskHolderPlayerFactory;


        /// <summary>
        /// Set by SetParentRecurringElementPlayer. Its recurringElement supplies the task holders
        /// and every selection setting read below, so it must be set before anything reaches
        /// GetEligibleTaskHolders.
        /// </summary>
        public RecurringElementPlayer recurringElementPlayer { get; private set; }
        
        private int TimeElapsed { get; set; }


        private bool _isComplete;
        /// <summary>
        /// Raises a property change through SetAndNotify, so bound views see the instance finish.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set { SetAndNotify(ref _isComplete, value); }
        }


        private TaskHolderPlayer _currentTaskHolderPlayer;
        /// <summary>
        /// Null when no holder was eligible at the last pick. After the last task completes, it
        /// keeps pointing at that finished player.
        /// </summary>
        public TaskHolderPlayer CurrentTaskHolderPlayer
        {
            get { return _currentTaskHolderPlayer; }
            set { SetAndNotify(ref _currentTaskHolderPlayer, value); }
        }


        /// <summary>
        /// Task holder players reach the timeline player through this when they complete or request
        /// confirmation.
        /// </summary>
        public TimelinePlayer ParentTimelinePlayer { get; private set; }
        /// <summary>
        /// Holds every player moved past, whether it finished or was forced. Their holders count as
        /// already selected in GetEligibleTaskHolders, which caps SelectRandomly and removes
        /// repeats.
        /// </summary>
        private System.Collections.Generic.List<TaskHolderPlayer> CompletedTaskHolderPlayers = new System.Collections.Generic.List<TaskHolderPlayer>();


        public RecurringElementInstancePlayer(Stylet.IEventAggregator eventAggregator, ITaskHolderPlayerFactory taskHolderPlayerFactory)
        {
            this.eventAggregator = eventAggregator;
            this.taskHolderPlayerFactory = taskHolderPlayerFactory;
        }


        public void SetParentTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            ParentTimelinePlayer = timelinePlayer;
        }


        public void SetParentRecurringElementPlayer(RecurringElementPlayer recurringElementPlayer)
        {
            this.recurringElementPlayer = recurringElementPlayer;
            // Picks the first player at once. If none is eligible, it stays null and the first
            // Tick marks the instance complete.
            CurrentTaskHolderPlayer = GetNextTaskHolderPlayer();
        }


        public void Tick()
        {
            if (CurrentTaskHolderPlayer != null)
            {
                // A finished player, or one whose holder was disabled while it ran, is recorded as
                // done. It is replaced only if another holder is eligible. Otherwise it stays
                // current so the check below can end the instance.
                if (CurrentTaskHolderPlayer.IsComplete
                    || !CurrentTaskHolderPlayer.taskHolder.IsEnabled)
                {
                    CompletedTaskHolderPlayers.Add(CurrentTaskHolderPlayer);

                    if (HasAnotherTaskHolder())
                    {
                        CurrentTaskHolderPlayer = GetNextTaskHolderPlayer();
                    }
                }
            }

            if (CurrentTaskHolderPlayer != null)
            {
                // A finished player kept as current is not ticked again.
                if (!CurrentTaskHolderPlayer.IsComplete)
                {
                    CurrentTaskHolderPlayer.Tick();
                }
            }
            else
            {
                // Null here means nothing was eligible at the last pick.
                IsComplete = true;
            }


            // Ends the instance in the same tick that the last player finishes, rather than
            // waiting one more tick.
            if (CurrentTaskHolderPlayer != null
                && CurrentTaskHolderPlayer.IsComplete
                && !HasAnotherTaskHolder())
            {
                IsComplete = true;
            }
        }


        /// <summary>
        /// Returns a new, unstarted player for a randomly chosen eligible holder, or null when none
        /// is eligible. It does not change CurrentTaskHolderPlayer, so callers must store the
        /// result.
        /// </summary>
        public TaskHolderPlayer GetNextTaskHolderPlayer()
        {
            TaskHolderPlayer taskHolderPlayer = null;


            System.Collections.Generic.List<TaskHolder> taskHolders = GetEligibleTaskHolders();


            TaskHolder taskHolder = null;
            if (taskHolders.Count > 0)
            {
                taskHolder = taskHolders[GlobalRandom.Random.Next(0, taskHolders.Count)];
            }


            if (taskHolder != null)
            {
                taskHolderPlayer = taskHolderPlayerFactory.CreateTaskHolderPlayer();
                // The player is given its parent so it can report completion and confirmation
                // requests up to the timeline player.
                taskHolderPlayer.SetParent(this);
                taskHolderPlayer.SetTaskHolder(taskHolder);
            }


            return taskHolderPlayer;
        }


        /// <summary>
        /// Answers from a fresh eligibility check in which the current holder already counts as
        /// selected. So true means another pick is still possible, which may be a repeat allowed by
        /// SelectRandomly.
        /// </summary>
        public bool HasAnotherTaskHolder()
        {
            System.Collections.Generic.List<TaskHolder> taskHolders = GetEligibleTaskHolders();
            if (taskHolders.Count == 0)
            {
                return false;
            }


            return true;
        }
        

        /// <summary>
        /// Skips ahead on demand. The current player is recorded and force-completed, which reports
        /// its completion to the timeline player, before the next one is chosen.
        /// </summary>
        public void GoToNextTask()
        {
            if (CurrentTaskHolderPlayer != null)
            {
                CompletedTaskHolderPlayers.Add(CurrentTaskHolderPlayer);
                CurrentTaskHolderPlayer.ForceCompleteTask();
            }


            if (HasAnotherTaskHolder())
            {
                CurrentTaskHolderPlayer = GetNextTaskHolderPlayer();
                // Ticks the new player once right away; its first tick also stamps its start time.
                Tick();


                eventAggregator.Publish(new Events.TimelinePlayerRecurringElementInstanceTaskPlayerChangedEvent(this));
            }
            else
            {
                // With nothing left, the force-completed player stays current and the instance
                // ends.
                IsComplete = true;
                eventAggregator.Publish(new Events.TimelinePlayerRecurringElementInstanceCompleteEvent(this));

                // Control is passed back at once only when the element waits for its tasks to
                // finish without pausing the main timeline.
                if (recurringElementPlayer.recurringElement.IsWaitForTaskFinishEnabled
                    && !recurringElementPlayer.recurringElement.IsPauseMainTimelineEnabled)
                {
                    // Let the RecurringElementPlayer handle going to next task.
                    recurringElementPlayer.Tick();
                }
            }
        }


        /// <summary>
        /// Builds the list of holders that may be picked next. Already selected means the holders
        /// of completed players, plus the current player's holder if it is not yet recorded.
        /// </summary>
        private System.Collections.Generic.List<TaskHolder> GetEligibleTaskHolders()
        {
            System.Collections.Generic.List<TaskHolder> eligibleTaskHolders = 
                new System.Collections.Generic.List<TaskHolder>();


            System.Collections.Generic.List<TaskHolder> enabledTaskHolders =
                recurringElementPlayer.recurringElement.TaskHolders.Where(h => h.IsEnabled).ToList();

            // With no enabled holders there is nothing to pick, whatever the selection mode.
            if (enabledTaskHolders.Count == 0)
            {
                return eligibleTaskHolders;
            }


            System.Collections.Generic.List<TaskHolder> selectedTaskHolders = 
                CompletedTaskHolderPlayers.Select(h => h.taskHolder).ToList();

            // The check against the completed list keeps a recorded current player from being
            // counted twice.
            if (CurrentTaskHolderPlayer != null
                && !CompletedTaskHolderPlayers.Contains(CurrentTaskHolderPlayer))
            {
                selectedTaskHolders.Add(CurrentTaskHolderPlayer.taskHolder);
            }


            // Caps the number of picks. With NumberOfRandomSelections 3, one completed player plus
            // a current one gives a count of 2, so one more pick is allowed. Once three have been
            // selected, the list stays empty and the instance ends.
            if (recurringElementPlayer.recurringElement.SelectionBehavior
                == RecurringElement.SelectionOption.SelectRandomly)
            {
                if (selectedTaskHolders.Count
                    < 
                    recurringElementPlayer.recurringElement.NumberOfRandomSelections)
                {
                    // With repeats allowed, every qualifying enabled holder is offered again,
                    // whatever has already been selected.
                    if (recurringElementPlayer.recurringElement.AllowSameTaskToBeSelectedMultipleTimes)
                    {
                        foreach (TaskHolder enabledTaskHolder in enabledTaskHolders)
                        {
                            if ((enabledTaskHolder.IsStopwatch)
                                ||
                                (!enabledTaskHolder.IsStopwatch && enabledTaskHolder.Length > 0))
                            {
                                eligibleTaskHolders.Add(enabledTaskHolder);
                            }
                        }
                    }
                    else
                    {
                        // Without repeats, selected holders are left out. So with two qualifying
                        // holders and 3 selections, only two tasks run.
                        foreach (TaskHolder enabledTaskHolder in enabledTaskHolders)
                        {
                            if (selectedTaskHolders.Contains(enabledTaskHolder))
                            {
                                continue;
                            }

                            if (enabledTaskHolder.IsStopwatch)
                            {
                                eligibleTaskHolders.Add(enabledTaskHolder);
                            }
                            else
                            {
                                if (enabledTaskHolder.Length <= 0)
                                {
                                    continue;
                                }

                                eligibleTaskHolders.Add(enabledTaskHolder);
                            }
                        }
                    }
                }
            }
            else if (recurringElementPlayer.recurringElement.SelectionBehavior
                == RecurringElement.SelectionOption.SelectRandomlyUntilAllComplete)
            {
                // Offers each qualifying holder once, ignoring NumberOfRandomSelections, until all
                // have been selected.
                foreach (TaskHolder enabledTaskHolder in enabledTaskHolders)
                {
                    if (selectedTaskHolders.Contains(enabledTaskHolder))
                    {
                        continue;
                    }

                    if (enabledTaskHolder.IsStopwatch)
                    {
                        eligibleTaskHolders.Add(enabledTaskHolder);
                    }
                    else
                    {
                        if (enabledTaskHolder.Length <= 0)
                        {
                            continue;
                        }


                        eligibleTaskHolders.Add(enabledTaskHolder);
                    }
                }
            }


            return eligibleTaskHolders;
        }


        /// <summary>
        /// Resets the current player's elapsed time to zero. It needs a current player, which is
        /// null when nothing was eligible.
        /// </summary>
        public void RestartCurrentTask()
        {
            CurrentTaskHolderPlayer.RestartTask();
        }
    }
}
