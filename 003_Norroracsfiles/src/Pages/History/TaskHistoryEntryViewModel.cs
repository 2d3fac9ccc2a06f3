/*
 * Wraps a stored task history entry as a bindable row. SetHistoryEntry copies the entry's name and
 * elapsed time into notifying properties, and converts its UTC start and end times to local time.
 * The view raises DoubleClicked through OnDoubleClick. The companion sort strategy supplies a
 * string key and a direction for the comparer; by default the key is the entry's end time in Unix
 * seconds.
 */
using Stylet;
using System;
using NorroRa.Models.History;
using NorroRa.Utilities;

namespace NorroRa.Pages.History
{
    public class TaskHistoryEntryViewModelSortStrategy
    {
        /// <summary>
        /// Reads HistoryEntry, which is null after the parameterless constructor, so every sorted
        /// row needs SetHistoryEntry to have run.
        /// </summary>
        public Func<TaskHistoryEntryViewModel, string> TargetPropertyFunc { get; set; } = (entry) => Timestamp.GetUnixTimestampSecondsFromDateTime(entry.HistoryEntry.EndedTimestampUtc).ToString();
        public TaskHistoryEntryViewModelComparer.SortDirection SortDirection { get; set; } = TaskHistoryEntryViewModelComparer.SortDirection.Descending;
    }

    public class TaskHistoryEntryViewModel : PropertyChangedBase
    {
        public event Action<TaskHistoryEntryViewModel> DoubleClicked;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetAndNotify(ref _isSelected, value); }
        }

        public TaskHistoryEntry HistoryEntry { get; private set; }

        private string _taskName;
        public string TaskName
        {
            get { return _taskName; }
            set { SetAndNotify(ref _taskName, value); }
        }

        private TimeSpan _timeElapsed;
        public TimeSpan TimeElapsed
        {
            get { return _timeElapsed; }
            set 
            { 
                // SetAndNotify returns true only on an actual change, so the formatted text is
                // re-announced only then.
                if(SetAndNotify(ref _timeElapsed, value))
                    NotifyOfPropertyChange(nameof(TimeElapsedFormatted));
            }
        }

        /// <summary>
        /// Hours come from TotalHours, so days roll into them: 1 day 2 h 3 min 4 s gives 26:03:04.
        /// PadLeft only widens, so 100 or more hours show three digits.
        /// </summary>
        public string TimeElapsedFormatted => ((int)TimeElapsed.TotalHours).ToString().PadLeft(2,'0') + ":" + TimeElapsed.Minutes.ToString().PadLeft(2,'0') + ":" + TimeElapsed.Seconds.ToString().PadLeft(2,'0');

        private DateTime _startedTimestamp;
        public DateTime StartedTimestamp
        {
            get { return _startedTimestamp; }
            set { SetAndNotify(ref _startedTimestamp, value); }
        }

        private DateTime _endedTimestamp;
        public DateTime EndedTimestamp
        {
            get { return _endedTimestamp; }
            set { SetAndNotify(ref _endedTimestamp, value); }
        }

        /// <summary>
        /// Leaves HistoryEntry null until SetHistoryEntry is called.
        /// </summary>
        public TaskHistoryEntryViewModel() { }

        public TaskHistoryEntryViewModel(TaskHistoryEntry historyEntry)
        {
            SetHistoryEntry(historyEntry);
        }

        public void SetHistoryEntry(TaskHistoryEntry historyEntry)
        {
            HistoryEntry = historyEntry;
            TaskName = historyEntry.TaskName;
            TimeElapsed = historyEntry.TimeElapsed;
            StartedTimestamp = historyEntry.StartedTimestampUtc.ToLocalTime();
            EndedTimestamp = historyEntry.EndedTimestampUtc.ToLocalTime();
        }

        public void OnDoubleClick()
        {
            DoubleClicked?.Invoke(this);
        }
    }
}
