/*
 * Describes a reusable task definition: its category, name and default length, plus default flags
 * for stopwatch mode, confirmation, continuing and nagging after the length elapses, and history
 * logging. Inside the NorroRa.Models namespace the name Task binds to this class, so code there
 * that needs the threading type must write System.Threading.Tasks.Task in full. TaskHolder carries
 * its own same-named copies of these flags for each use.
 */
using System.Threading.Tasks;

namespace NorroRa.Models
{
    public class Task : IListable
    {
        public string ID { get; set; }
        public string CategoryID { get; set; }
        public string Name { get; set; }
        public int DefaultLength { get; set; }
        public bool IsStopwatch { get; set; }
        public bool IsConfirmationRequiredAfterLengthElapsed { get; set; }
        public bool IsContinuedAfterLengthElapsed { get; set; }
        public bool IsNagDuringConfirmationEnabled { get; set; }
        public bool IsCustomNagIntervalEnabled { get; set; }
        public int CustomNagInterval { get; set; }
        public bool LogTaskHistory { get; set; }


        /// <summary>
        /// Copies every argument straight into its property with no checks.
        /// </summary>
        public Task(string id, string categoryID, string taskName, int defaultLength, bool isStopwatch, bool isConfirmationRequiredAfterLengthElapsed, bool isContinuedAfterLengthElapsed, bool isNagDuringConfirmationEnabled, bool isCustomNagIntervalEnabled, int customNagInterval, bool logTaskHistory)
        {
            ID = id;
            CategoryID = categoryID;
            Name = taskName;
            DefaultLength = defaultLength;
            IsStopwatch = isStopwatch;
            IsConfirmationRequiredAfterLengthElapsed = isConfirmationRequiredAfterLengthElapsed;
            IsContinuedAfterLengthElapsed = isContinuedAfterLengthElapsed;
            IsNagDuringConfirmationEnabled = isNagDuringConfirmationEnabled;
            IsCustomNagIntervalEnabled = isCustomNagIntervalEnabled;
            CustomNagInterval = customNagInterval;
            LogTaskHistory = logTaskHistory;
        }
    }
}
