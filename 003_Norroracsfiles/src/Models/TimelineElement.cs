/*
 * Holds one element of a timeline: its ID, its timeline's ID, the IDs of the elements before and
 * after it, and whether it is enabled. It also holds its task holders and the settings
 * TimelineElementPlayer reads to choose among them.
 */
namespace NorroRa.Models
{
    public class TimelineElement : ITaskHolderContainer
    {
        public System.Collections.Generic.List<TaskHolder> TaskHolders { get; private set; } = new System.Collections.Generic.List<TaskHolder>();

        public bool IsEnabled { get; set; } = true;

        public string ID { get; set; }
        public string TimelineID { get; set; }
        public string PreviousElementID { get; set; }
        public string NextElementID { get; set; }
        public int NumberOfRandomSelections { get; set; } = 1;
        public SelectionOption SelectionBehavior { get; set; }
        public bool AllowSameTaskToBeSelectedMultipleTimes { get; set; }


        public TimelineElement(string ID, string TimelineID, string PreviousElementID, string NextElementID, bool isEnabled, SelectionOption SelectionBehavior, int NumberOfRandomSelections, bool AllowSameTaskToBeSelectedMultipleTimes)
        {
            this.ID = ID;
            this.TimelineID = TimelineID;
            this.PreviousElementID = PreviousElementID;
            this.NextElementID = NextElementID;
            IsEnabled = isEnabled;
            this.SelectionBehavior = SelectionBehavior;
            this.NumberOfRandomSelections = NumberOfRandomSelections;
            this.AllowSameTaskToBeSelectedMultipleTimes = AllowSameTaskToBeSelectedMultipleTimes;
        }


        /// <summary>
        /// Null holders are ignored. Each added holder is told that this element is its container.
        /// </summary>
        public void AddTaskHolder(TaskHolder taskHolder)
        {
            if (taskHolder == null)
            {
                return;
            }

            TaskHolders.Add(taskHolder);
            taskHolder.SetParentContainer(this);
        }


        /// <summary>
        /// True when any enabled holder is a stopwatch or has a length above zero, the same test
        /// the players use for eligibility. An empty list gives false.
        /// </summary>
        public bool HasPlayableTaskHolders()
        {
            for (int i = 0; i < TaskHolders.Count; i += 1)
            {
                if (TaskHolders[i].IsEnabled)
                {
                    if (
                        TaskHolders[i].IsStopwatch
                        || TaskHolders[i].Length > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// SelectRandomly makes up to NumberOfRandomSelections picks;
        /// SelectRandomlyUntilAllComplete plays each playable holder once.
        /// </summary>
        public enum SelectionOption
        {
            SelectRandomly,
            SelectRandomlyUntilAllComplete
        }
    }
}
