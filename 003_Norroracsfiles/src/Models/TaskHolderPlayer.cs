namespace NorroRa.Models
{
    /// <summary>
    /// Counts one unit per Tick for a single task holder. It reports completion, confirmation
    /// requests and nags to the parent's timeline player.
    /// </summary>
    public class TaskHolderPlayer : Stylet.PropertyChangedBase
    {
        private Stylet.IEventAggregator eventAggregator;


        public TaskHolder taskHolder { get; private set; }


        public ITimelineElementPlayer ParentTimelineElementPlayer { get; set; }
        public System.DateTime Started { get; private set; }
        public System.DateTime Ended { get; private set; }


        // Different from remaining time, because we need to know how much time
        // has been counted.
        private int TimeElapsed { get; set; }


        private int NagTimeElapsed { get; set; }
        public bool IsComplete { get; private set; }
        public bool WasCompletedByForce { get; private set; }
        public bool WasSkipped { get; private set; }


        // For history, we need to know if a confirmation was requested by the timeline player.
        // How else do we tell the difference between the player requesting confirmation and 
        // naturally having reached the end time without requesting confirmation but being
        // marked as complete?
        // This is an after the fact flag that gets set in Tick() before confirmation is
        // terminated.
        public bool WasRequestingConfirmation { get; private set; }


        public bool IsRequestingConfirmation { get; private set; }


        private bool _firstTick = true;

        public TaskHolderPlayer(Stylet.IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }


        public void SetTaskHolder(TaskHolder taskHolder)
        {
            this.taskHolder = taskHolder;
        }


        public void Tick()
        {
            // Started is stamped on the first Tick, not at construction, so it records when play
            // actually began.
            if (_firstTick)
            {
                Started = System.DateTime.UtcNow;
                _firstTick = false;
            }

            // A holder disabled during play completes on its next Tick without counting any more
            // time.
            if (!taskHolder.IsEnabled)
            {
                CompleteTask();
                return;
            }

            // Stopwatches count up without limit and never complete on their own. Only
            // ForceCompleteTask or disabling ends them.
            if (taskHolder.IsStopwatch)
            {
                TimeElapsed += 1;

                return;
            }
            

            // There is this problem where if we want to have a timeline task say for
            // 5 minutes, that any single second might be the last unless we call 
            // CompleteTask().  If we call CompleteTask() after 1 second has elapsed
            // in the length of a timeline task, it has already been marked complete,
            // so we do not want to continue running this when we want to, for example,
            // continue a timeline task until it is confirmed by the user or by some time.
            if (!IsComplete || (taskHolder.IsConfirmationRequiredAfterLengthElapsed && taskHolder.IsContinuedAfterLengthElapsed))
            {
                TimeElapsed += 1;
            }
            // This runs before the confirmation state below is updated, so nag counting begins on
            // the tick after confirmation is first requested. Example: with Length 10 and a nag
            // interval of 3, confirmation starts at tick 10 and the first nag fires at tick 13.
            UpdateNagInterval();


            if (taskHolder.Length - TimeElapsed <= 0)
            {
                // No confirmation required
                if (! taskHolder.IsConfirmationRequiredAfterLengthElapsed)
                {
                    CompleteTask();
                    return;
                }
                
                // Confirmation required
                WasRequestingConfirmation = IsRequestingConfirmation;
                IsRequestingConfirmation = true;

                // The parent is notified only on the tick where the request starts, not on every
                // tick while it lasts.
                if (!WasRequestingConfirmation)
                {
                    ParentTimelineElementPlayer.ParentTimelinePlayer.OnTaskHolderPlayerRequestedConfirmation(this);
                }
            }
            else
            {
                // Reached again after RestartTask drops TimeElapsed below Length, which clears any
                // pending confirmation.
                WasRequestingConfirmation = false;
                IsRequestingConfirmation = false;
            }
        }


        // Determines the correct nag interval depending on what the user
        // has set.  Uses the timeline default if it's not overridden
        // on the task holder level.
        private int GetNagInterval()
        {
            // Falls back to 0 when any parent link is missing. An interval of 0 or less never
            // nags.
            int nagInterval = this.ParentTimelineElementPlayer?.ParentTimelinePlayer?.Timeline?.DefaultNagInterval ?? 0;


            // A custom interval replaces the default even when it is 0 or less, which turns
            // nagging off.
            if (! taskHolder.IsCustomNagIntervalEnabled)
            {
                return nagInterval;
            }

            return taskHolder.CustomNagInterval;
        }


        // Determines the elapsed time for the nag, and if it's time to invoke
        // a nag, invokes it.  We have to determine the elapsed time specifically
        // for the nag instead of checking the general time elapsed for the task
        // holder because the timer continue after length elapsed, but this nag
        // is only intended to be used during the confirmation period.
        private void UpdateNagInterval()
        {
            if (!IsRequestingConfirmation
                || !taskHolder.IsConfirmationRequiredAfterLengthElapsed
                || !taskHolder.IsNagDuringConfirmationEnabled)
            {
                NagTimeElapsed = 0;
                return;
            }

            NagTimeElapsed += 1;

            int nagInterval = GetNagInterval();
            if (nagInterval > 0
                && (NagTimeElapsed % nagInterval) == 0)
            {
                ParentTimelineElementPlayer.ParentTimelinePlayer.OnTaskHolderPlayerNagIntervalElapsed(this);
            }
        }


        // Used for the timeline player's DataTable.
        public int GetTimeElapsed()
        {
            // Time is capped at Length unless counting continues past it. Example: with Length
            // 300, confirmation required but not continued, and confirmation given at 305 counted
            // units, this reports 300.
            if (taskHolder.IsStopwatch
                || (taskHolder.IsConfirmationRequiredAfterLengthElapsed
                && taskHolder.IsContinuedAfterLengthElapsed))
            {
                return TimeElapsed;
            }

            if (taskHolder.Length - TimeElapsed > 0)
            {
                return TimeElapsed;
            }

            return taskHolder.Length;
        }


        private void CompleteTask()
        {
            // Ended and IsComplete are set before the parent is notified, so the callback sees the
            // finished state. A parent must be set.
            Ended = System.DateTime.UtcNow;
            IsComplete = true;

            ParentTimelineElementPlayer.ParentTimelinePlayer.OnTaskHolderPlayerComplete(this);
        }


        public void ForceCompleteTask()
        {
            WasCompletedByForce = true;
            CompleteTask();
        }


        /// <summary>
        /// Only flags the skip for history. It neither completes nor stops the task.
        /// </summary>
        public void SkipTask()
        {
            WasSkipped = true;
        }


        public void SetParent(ITimelineElementPlayer parent)
        {
            ParentTimelineElementPlayer = parent;
        }


        /// <summary>
        /// Resets only the counted time. Started and IsComplete are kept.
        /// </summary>
        public void RestartTask()
        {
            TimeElapsed = 0;
        }


        public Models.History.TaskHolderPlayerCompletedState GetStateForHistory()
        {
            return new
                Models.History.TaskHolderPlayerCompletedState()
            {
                Profile = this.ParentTimelineElementPlayer.ParentTimelinePlayer.Profile,
                TaskHolder = this.taskHolder,
                Timeline = this.ParentTimelineElementPlayer.ParentTimelinePlayer.Timeline,
                Started = this.Started,
                Ended = this.Ended,
                TimeElapsed = this.GetTimeElapsed(),
                Skipped = this.WasSkipped
            };
        }
    }
}
