using System.Collections.Generic;
using Stylet;
using NorroRa.Events;
using NorroRa.Audio;

namespace NorroRa.Models  {
    /// <summary>
    /// Drives one RecurringElement. Each completed interval starts a new instance player, and
    /// earlier instances may still be running.
    /// </summary>
    public class RecurringElementPlayer : PropertyChangedBase, ITimelineElementPlayer
    {
        private IEventAggregator eventAggregator;
        private IRecurringElementInstancePlayerFactory recurringElementInstancePlayerFactory;
        private SoundManager soundManager;
        public TimelinePlayer ParentTimelinePlayer { get; private set; }

        public RecurringElement recurringElement { get; private set; }
        //Time has elapsed in one iteration
        private int IterationTimeElapsed { get; set; }
        //Total time that has elapsed
        private int TotalTimeElapsed { get; set; }
        //Number of iterations that have passed
        private int Iterations { get; set; }
        //True if currently active instances of the recurring element are currently playing
        public bool HasActiveInstances { get; private set; }        
        public List<RecurringElementInstancePlayer> recurringElementInstances = new List<RecurringElementInstancePlayer>();//needs to be able to hold multiple recurringtask instances for an overlapping effect
        public RecurringElementPlayer(IEventAggregator eventAggregator, IRecurringElementInstancePlayerFactory recurringElementInstancePlayerFactory, SoundManager soundManager)
        {
            this.eventAggregator = eventAggregator;
            this.recurringElementInstancePlayerFactory = recurringElementInstancePlayerFactory;
            this.soundManager = soundManager;
        }
        public void SetParentTimelinePlayer(TimelinePlayer timelinePlayer)
        {
            ParentTimelinePlayer = timelinePlayer;
        }
        public void Reset()
        {
            recurringElementInstances.Clear();
            IterationTimeElapsed = 0;
            TotalTimeElapsed = 0;
            Iterations = 0;
            HasActiveInstances = false;
        }
        public void SetRecurringElement(RecurringElement recurringElement)
        {
            this.recurringElement = recurringElement;
            //Ensures that the first iteration causes a new element player, regardless of initial delay
            IterationTimeElapsed = -1;
            TotalTimeElapsed = -1;
        }
        private void OnIterationComplete()
        {
            //Increment the number of iterations there has been. Causes processes relative to having gone through == 0 iterations to change behavior
            Iterations++;
            // Incremented before the sound check, so Iterations > 1 means this is not the first
            // instance.
            IterationTimeElapsed = 0;
            //Create an instance of the recurring element's scheduling behavior
            var instance = recurringElementInstancePlayerFactory.CreateRecurringElementInstancePlayer();
            // Parents are set before the instance is listed or published, so handlers see it fully
            // wired.
            instance.SetParentTimelinePlayer(ParentTimelinePlayer);
            instance.SetParentRecurringElementPlayer(this);
            recurringElementInstances.Add(instance);
            //Play some sound
            //such as an occasional water drop / alert
            if (Iterations > 1 || !recurringElement.IsInitialDelayDifferentThanRepeatInterval || recurringElement.InitialDelay > 0)
            {
                //Check the current theme for a sound to play for when a recurring element starts
                soundManager.PlaySound(SoundManager.SoundType.RecurringElementStarted);
            }
            //Notify the player's owner (a timeline player in this case) that a recurring element instance is starting
            eventAggregator.Publish(new TimelinePlayerRecurringElementInstanceStartedEvent(instance));
        }
        /// <summary>
        /// One Tick counts one unit of InitialDelay and RepeatInterval, which the element keeps in
        /// seconds.
        /// </summary>
        public void Tick()
        {
            // A RepeatInterval of 0 would satisfy the interval check on every Tick and start an
            // instance each time.
            if(recurringElement == null || !recurringElement.IsEnabled || recurringElement.RepeatInterval == 0)
            {
                //Shouldn't hit this, because the timeline player shouldn't call this when the element is disabled, but just argh
                return;
            }

            // With wait-for-finish enabled, the interval clock stays frozen while any instance is
            // alive, so the next interval begins only once all instances have finished.
            // TotalTimeElapsed keeps counting.
            if (!recurringElement.IsWaitForTaskFinishEnabled || recurringElementInstances.Count == 0)
            {
                IterationTimeElapsed++;
            }
            TotalTimeElapsed++;
            // With InitialDelay 0 and a separate initial delay, the first Tick starts an instance
            // at once.
            if (Iterations == 0 && recurringElement.IsInitialDelayDifferentThanRepeatInterval)
            {
                //something here to exit out if the remaining delay is <= 0 (in otherwords, were done with the delay)
                if (recurringElement.InitialDelay - IterationTimeElapsed <= 0)
                {
                    OnIterationComplete();
                }
            }
            else if (recurringElement.RepeatInterval - IterationTimeElapsed <= 0)
            {
                OnIterationComplete();
            }
            // Walks backwards so that Remove does not shift entries not yet visited.
            for (int i = recurringElementInstances.Count - 1; i >= 0; i--)
            {
                var instancePlayer = recurringElementInstances[i];
                //Either initialized as a stopwatch ('infinite' length taskholder) or a count or unlimited tasks that could be played in the element, because if there are no tasks, the elementinstanceplayer would just stand still
                if (instancePlayer.IsComplete || !recurringElement.HasPlayableTaskHolders())
                {
                    recurringElementInstances.Remove(instancePlayer);
                    eventAggregator.Publish(new TimelinePlayerRecurringElementInstanceCompleteEvent(instancePlayer));
                }
            }
            // Updated after removal, so completed instances do not count as active.
            HasActiveInstances = recurringElementInstances.Count > 0;
            if (HasActiveInstances)
            {
                //Allows multiple iterations of instances to run concurrently
                foreach (RecurringElementInstancePlayer instance in recurringElementInstances)
                {
                    instance.Tick();
                }
            }
        }
        /// <summary>
        /// Requires SetRecurringElement to have been called, because recurringElement is
        /// dereferenced without a null check.
        /// </summary>
        public bool IsEnabledAndPlayable()
        {
            //Apparently this is actually already checked by the element that uses this element player (which is a timeline player). Original tests
            //needed double checks throughout the element player, but the timeline player class will not allow the tick method to be called, nor
            //does the element player allow itself to be reset
            return recurringElement.IsEnabled && recurringElement.HasPlayableTaskHolders() && recurringElement.RepeatInterval > 0;
        }
    }
}
