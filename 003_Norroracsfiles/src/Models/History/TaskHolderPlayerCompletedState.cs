/*
 * Snapshot of one finished task-holder run, handed to TaskHistoryManager. It carries the profile,
 * timeline, holder, start and end times, elapsed count and skip flag.
 */
using System;

namespace NorroRa.Models.History
{
    public class TaskHolderPlayerCompletedState
    {
        public string ID { get; set; }
        public Profile Profile { get; set; }
        public Timeline Timeline { get; set; }
        public TaskHolder TaskHolder { get; set; }
        public DateTime Started { get; set; }
        public DateTime Ended { get; set; }
        public int TimeElapsed { get; set; }
        public bool Skipped { get; set; }

        /// <summary>
        /// Creates a new state with a unique id
        /// </summary>
        public TaskHolderPlayerCompletedState()
        {
            // The "N" format gives 32 hex digits with no hyphens.
            ID = Guid.NewGuid().ToString("N");
        }

    }
}
