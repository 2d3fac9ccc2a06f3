/*
 * Describes a recurring block on a timeline. It holds its links to neighbouring elements by ID,
 * the task holders it picks from, how many to select and whether repeats are allowed, and its
 * timing in seconds for the first run and later repeats. Task holders are added through a method
 * that also points each one back at this element as its parent container. RecurringElementPlayer
 * reads IsEnabled, RepeatInterval, InitialDelay and HasPlayableTaskHolders on every tick to decide
 * when to start and drop instances.
 */
using System.Collections.Generic;

namespace NorroRa.Models  
{
    public class RecurringElement : ITaskHolderContainer
    {
        public string ID { get; set; }
        public string TimelineID { get; set; }
        public string PreviousElementID { get; set; }
        public string NextElementID { get; set; }
        public List<TaskHolder> TaskHolders { get; private set; } = new List<TaskHolder>();
        public bool IsEnabled { get; set; } = true;

        public enum SelectionOption
        {
            SelectRandomly,
            SelectRandomlyUntilAllComplete,
        }
        public SelectionOption SelectionBehavior { get; set; }
        public int NumberOfRandomSelections { get; set; } = 1;
        public bool AllowSameTaskToBeSelectedMultipleTimes { get; set; }
        /// <summary>
        /// InitialDelay is used only for the first run, and only when
        /// IsInitialDelayDifferentThanRepeatInterval is true. The player never ticks an element
        /// whose RepeatInterval is 0.
        /// </summary>
        public int InitialDelay { get; set; }   //in seconds
        public int RepeatInterval {  get; set; }//in seconds
        /// <summary>
        /// When this is false, the player waits a full RepeatInterval before the first run as well,
        /// and InitialDelay is ignored.
        /// </summary>
        public bool IsInitialDelayDifferentThanRepeatInterval { get; set; }
        public bool IsPauseMainTimelineEnabled { get; set; }
        public bool IsWaitForTaskFinishEnabled { get; set; }        

        /// <summary>
        /// Callers using the parameterless constructor get these placeholder IDs and timings rather
        /// than the property defaults. AllowSameTaskToBeSelectedMultipleTimes stays false.
        /// </summary>
        public RecurringElement()//for testing
        {
            ID = "Test ID";
            TimelineID = "Test Timeline ID";
            PreviousElementID = "TestPrev";
            NextElementID = "TextNext";
            IsEnabled = true;
            SelectionBehavior = SelectionOption.SelectRandomly;
            NumberOfRandomSelections = 2;
            RepeatInterval = 4567;
            InitialDelay = 8765;
            IsInitialDelayDifferentThanRepeatInterval = true;
            IsPauseMainTimelineEnabled = false;
            IsWaitForTaskFinishEnabled = false;
        }
        public RecurringElement(string ID, string TimelineID, string PreviousElementID, string NextElementID, bool isEnabled, SelectionOption SelectionBehavior, int NumberOfRandomSelections, bool AllowSameTaskToBeSelectedMultipleTimes, int InitialDelay, int RepeatInterval, bool isInitialDelayDifferentThanRepeatInterval, bool isPauseMainTimelineEnabled, bool isWaitForTaskFinishEnabled)
        {
            this.ID = ID;
            this.TimelineID = TimelineID;
            this.PreviousElementID= PreviousElementID;
            this.NextElementID= NextElementID;
            this.IsEnabled = isEnabled;
            this.SelectionBehavior = SelectionBehavior;
            this.NumberOfRandomSelections = NumberOfRandomSelections;
            this.AllowSameTaskToBeSelectedMultipleTimes = AllowSameTaskToBeSelectedMultipleTimes;
            this.InitialDelay = InitialDelay;
            this.RepeatInterval = RepeatInterval;
            IsInitialDelayDifferentThanRepeatInterval = isInitialDelayDifferentThanRepeatInterval;
            this.IsPauseMainTimelineEnabled = isPauseMainTimelineEnabled;
            this.IsWaitForTaskFinishEnabled = isWaitForTaskFinishEnabled;
        }
        /// <summary>
        /// A null holder is ignored. Nothing checks for duplicates, so the same holder added twice
        /// appears twice in the list.
        /// </summary>
        public void AddTaskHolder(TaskHolder taskHolder)
        {
            if (taskHolder != null)
            {
                TaskHolders.Add(taskHolder);
                taskHolder.SetParentContainer(this);
            }
        }
        /// <summary>
        /// Returns true at the first enabled holder that is a stopwatch or has a positive Length.
        /// An empty list, or one where every holder is disabled or zero-length, gives false, and
        /// the player then removes its running instances.
        /// </summary>
        public bool HasPlayableTaskHolders()
        {
            for(int i = 0; i < TaskHolders.Count; i++)
            {
                if (TaskHolders[i].IsEnabled)
                {
                    //I added the isStopwatch thing because the stopwatch does have (0) length, but it should still be a playable taskholder
                    if(TaskHolders[i].IsStopwatch || TaskHolders[i].Length > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
