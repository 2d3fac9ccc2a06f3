/*
 * Holds the sort key and direction for duration entries, defaulting to total seconds as text, in
 * descending order.
 */
using System;

namespace NorroRa.Pages.History
{
    public class TaskDurationSortStrategy
    {
        public Func<TaskDurationEntryViewModel, string> TargetPropertyFunc { get; set; } = (entry) => entry.Duration.TotalSeconds.ToString();
        public TaskDurationComparer.SortDirection SortDirection { get; set; } = TaskDurationComparer.SortDirection.Descending;
    }
}
