/*
 * Places a task on a timeline element or recurring element, with its own length and per-use copies
 * of the task's behaviour flags. The constructor sets the IDs and flags only. The resolved Task
 * object is attached later with SetTask, as TimelineManager.InitializeTimelines does by matching
 * TaskID, and ParentContainer is attached through SetParentContainer.
 */
using System.Threading.Tasks;

namespace NorroRa.Models
{
    public class TaskHolder
    {
        public Task Task { get; private set; }
        public string ID { get; set; }
        /// <summary>
        /// Items as either main timeline element or recurring
        /// </summary>
        public string ParentContainerID { get; set; }
        public string TaskID { get; set; }
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// The only constructor assigns every flag here except this one, so this is the only
        /// initializer that takes effect, and it stays false.
        /// </summary>
        public bool IsLinkedToDefaultTaskValues { get; set; } = false;
        public bool IsStopwatch { get; set; }
        public bool IsConfirmationRequiredAfterLengthElapsed { get; set; }
        public bool IsContinuedAfterLengthElapsed { get; set; } = true;
        public bool IsNagDuringConfirmationEnabled { get; set; } = true;
        public bool IsCustomNagIntervalEnabled { get; set; } = true;
        public int Length { get; set; }
        public int CustomNagInterval { get; set; }
        public bool LogTaskHistory { get; set; } = true;
        public ITaskHolderContainer ParentContainer { get; private set; }

        public TaskHolder(string id, string parentContainerID, string taskID, bool isEnabled, int length, bool isStopwatch, bool isConfirmationRequiredAfterLengthElapsed, bool isContinuedAfterLengthElapsed, bool isNagDuringConfirmationEnabled, bool isCustomNagIntervalEnabled, int customNagInterval, bool logTaskHistory)
        {
            ID = id;
            ParentContainerID = parentContainerID;
            TaskID = taskID;
            IsEnabled = isEnabled;
            Length = length;
            IsStopwatch = isStopwatch;
            IsConfirmationRequiredAfterLengthElapsed = isConfirmationRequiredAfterLengthElapsed;
            IsContinuedAfterLengthElapsed = isContinuedAfterLengthElapsed;
            IsNagDuringConfirmationEnabled = isNagDuringConfirmationEnabled;
            IsCustomNagIntervalEnabled = isCustomNagIntervalEnabled;
            CustomNagInterval = customNagInterval;
            LogTaskHistory = logTaskHistory;
        }

        /// <summary>
        /// Only the object reference changes; TaskID is not updated to match.
        /// </summary>
        public void SetTask(Task task)
        {
            Task = task;
        }

        /// <summary>
        /// Replaces ParentContainer directly and leaves ParentContainerID unchanged.
        /// </summary>
        public void SetParentContainer(ITaskHolderContainer parent)
        {
            ParentContainer = parent;
        }
    }
}
