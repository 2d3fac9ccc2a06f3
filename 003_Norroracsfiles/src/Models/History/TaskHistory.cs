/*
 * Holds a list of task history entries, created empty by the constructor.
 */
using System.Collections.Generic;

namespace NorroRa.Models.History
{
    public class TaskHistory
    {
        public List<TaskHistoryEntry> historyEntries;

        public TaskHistory()
        {
            historyEntries = new List<TaskHistoryEntry>();
        }
    }
}
