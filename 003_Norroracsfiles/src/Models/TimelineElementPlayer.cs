/*
 * Plays a timeline element's task holders one at a time, picking each at random from the enabled
 * holders that are stopwatches or have a length above zero, within the element's selection
 * settings. SetTimelineElement picks the first player at once, so the element must be set before
 * ticking. The parent timeline player must be set before a task finishes, because task holder
 * players report completion through it. Each Tick moves on from a finished or disabled player,
 * ticks the current one, and sets IsComplete once nothing eligible remains. Players moved past are
 * kept in CompletedTaskHolderPlayers, which limits later picks.
 */
using System.Linq;

namespace NorroRa.Models
{
    public class TimelineElementPlayer : Stylet.PropertyChangedBase, ITimelineElementPlayer
    {
        private Stylet.IEventAggregator eventAggregator;
        private ITaskHolderPlayerFactory taskHolderPlayerFactory;


        /// <summary>
        /// Supplies the task holders and selection settings. Set it through SetTimelineElement so
        /// that the first player is picked.
        /// </summary>
        public TimelineElement timelineElement { get; set; }


        
        private bool _isComplete;
        /// <summary>
        /// Raises a property change through SetAndNotify when the element finishes.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
            set { SetAndNotify(ref _isComplete, value); }
        }


        private TaskHolderPlayer _currentTaskHolderPlayer;
        /// <summary>
        /// Null when no eligible holder was found, which makes the next Tick mark the element
        /// complete.
        /// </summary>
        public TaskHolderPlayer CurrentTaskHolderPlayer
        {
            get { return _currentTaskHolderPlayer; }
            set { SetAndNotify(ref _currentTaskHolderPlayer, value); }
        }


        public TimelinePlayer ParentTimelinePlayer { get; private set; }
        /// <summary>
        /// Holds the players moved past by GoToNextTask. Their holders count as already selected
        /// when eligibility is worked out.
        /// </summary>
        private System.Collections.Generic.List<TaskHolderPlayer> CompletedTaskHolderPlayers = new System.Collections.Generic.List<TaskHolderPlayer>();


        public TimelineElementPlayer(Stylet.IEventAggregator eventAggregator, ITaskHolderPlayerFactory taskHolderPlayerFactory)
        {
            this.eventAggregator = eventAggregator;
            this.taskHolderPlayerFactory = taskHolderPlayerFactory;
        }


        public void SetTimelineElement(TimelineElement timelineElement)
        {
            this.timelineElement = timelineElement;

            // Picks the first player. With no earlier current player, nothing is recorded as
            // completed.
            GoToNextTask();
        }


        public void SetParentTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            ParentTimelinePlayer = timelinePlayer;
        }


        public void Tick()
        {
            if (CurrentTaskHolderPlayer != null)
            {
                // A finished or disabled player is replaced only when another holder is eligible.
                // Otherwise it stays current and unrecorded, so the checks below end the element.
                if (CurrentTaskHolderPlayer.IsComplete
                    || !CurrentTaskHolderPlayer.taskHolder.IsEnabled)
                {
                    if (HasAnotherTaskHolder())
                    {
                        GoToNextTask();
                    }
                }
            }


            // Null here means nothing was eligible. Returning early also keeps the lines below
            // from touching a null player.
            if (CurrentTaskHolderPlayer == null)
            {
                IsComplete = true;
                return;
            }

            // A finished player kept as current is not ticked again.
            if (!CurrentTaskHolderPlayer.IsComplete)
            {
                CurrentTaskHolderPlayer.Tick();
            }


            // Ends the element in the same tick that the last player finishes.
            if (CurrentTaskHolderPlayer.IsComplete
                && !HasAnotherTaskHolder())
            {
                IsComplete = true;
            }
        }


        /// <summary>
        /// Returns a new player for a randomly chosen eligible holder, or null when none is
        /// eligible. Callers must store the result.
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
                taskHolderPlayer.SetParent(this);
                taskHolderPlayer.SetTaskHolder(taskHolder);
            }


            return taskHolderPlayer;
        }


        /// <summary>
        /// True when a fresh eligibility check, with the current holder counted as selected, still
        /// finds a holder to pick.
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
        /// Records the current player as completed without stopping it, then picks the next. When
        /// none is eligible, CurrentTaskHolderPlayer becomes null and the next Tick marks the
        /// element complete.
        /// </summary>
        public void GoToNextTask()
        {
            if (CurrentTaskHolderPlayer != null)
            {
                CompletedTaskHolderPlayers.Add(CurrentTaskHolderPlayer);
            }


            CurrentTaskHolderPlayer = GetNextTaskHolderPlayer();
        }


        /// <summary>
        /// Builds the list of holders that may be picked next; only enabled holders that are
        /// stopwatches or have a length above zero qualify. Already selected means the holders of
        /// completed players, plus the current player's holder if it is not yet recorded.
        /// </summary>
        private System.Collections.Generic.List<TaskHolder> GetEligibleTaskHolders()
        {
            System.Collections.Generic.List<TaskHolder> eligibleTaskHolders = 
                new System.Collections.Generic.List<TaskHolder>();


            System.Collections.Generic.List<TaskHolder> enabledTaskHolders =
                timelineElement.TaskHolders.Where(h => h.IsEnabled).ToList();

            if (enabledTaskHolders.Count == 0)
            {
                return eligibleTaskHolders;
            }


            System.Collections.Generic.List<TaskHolder> selectedTaskHolders = 
                CompletedTaskHolderPlayers.Select(h => h.taskHolder).ToList();

            // Tick leaves the last finished player current without recording it, and this is what
            // still counts it as selected.
            if (CurrentTaskHolderPlayer != null
                && !CompletedTaskHolderPlayers.Contains(CurrentTaskHolderPlayer))
            {
                selectedTaskHolders.Add(CurrentTaskHolderPlayer.taskHolder);
            }


            // Allows picks only while fewer than NumberOfRandomSelections have been made. With 2
            // selections, one completed player plus a current one gives a count of 2, so the list
            // is empty and the current task is the last.
            if (timelineElement.SelectionBehavior == TimelineElement.SelectionOption.SelectRandomly)
            {
                if (selectedTaskHolders.Count
                    < 
                    timelineElement.NumberOfRandomSelections)
                {
                    // With repeats allowed, every qualifying holder is offered, even ones already
                    // played.
                    if (timelineElement.AllowSameTaskToBeSelectedMultipleTimes)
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
                        // Without repeats, selected holders are skipped. So having fewer
                        // qualifying holders than NumberOfRandomSelections ends the element early.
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
            else if (timelineElement.SelectionBehavior == TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete)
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
    }
}
