using System;
using System.Linq;
using Stylet;
using NorroRa.Models;
using NorroRa.Models.History;

namespace NorroRa.Pages
{
    /// <summary>
    /// The dialog that is shown when the user creates a task history entry or edits an existing one.
    /// The caller reads TaskName, Started, Ended and TimeActiveLengthHolder back when it closes with a true result.
    /// </summary>
    public class TaskHistoryEntryCreationDialogViewModel : Screen
    {
        private IWindowManager windowManager;
        private ProfileManager profileManager;

        private bool _isEditingExistingEntry;
        public bool IsEditingExistingEntry
        {
            get { return _isEditingExistingEntry; }
            private set
            {
                SetAndNotify(ref _isEditingExistingEntry, value);
                NotifyOfPropertyChange(() => Title);
            }
        }

        public string Title
        {
            get { return IsEditingExistingEntry ? "Edit History Entry" : "Create History Entry"; }
        }

        /// <summary>
        /// The names of the tasks of the active profile, to pick a task name from
        /// </summary>
        public BindableCollection<string> TaskNames { get; } = new BindableCollection<string>();

        private string _taskName = "";
        public string TaskName
        {
            get { return _taskName; }
            set { SetAndNotify(ref _taskName, value); }
        }

        private DateTimeSelection _started = new DateTimeSelection();
        public DateTimeSelection Started
        {
            get { return _started; }
            set { SetAndNotify(ref _started, value); }
        }

        private DateTimeSelection _ended = new DateTimeSelection();
        public DateTimeSelection Ended
        {
            get { return _ended; }
            set { SetAndNotify(ref _ended, value); }
        }

        private TimeLengthHolder _timeActiveLengthHolder = new TimeLengthHolder(0);
        public TimeLengthHolder TimeActiveLengthHolder
        {
            get { return _timeActiveLengthHolder; }
            set { SetAndNotify(ref _timeActiveLengthHolder, value); }
        }

        private string _validationMessage = "";
        public string ValidationMessage
        {
            get { return _validationMessage; }
            private set { SetAndNotify(ref _validationMessage, value); }
        }

        public TaskHistoryEntryCreationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
        {
            this.windowManager = windowManager;
            this.profileManager = profileManager;

            InitializeTaskNames();
            Started.SetToNow();
            Ended.SetToNow();
        }

        private void InitializeTaskNames()
        {
            var tasks = profileManager?.ActiveProfile?.TaskManager?.Tasks;
            if (tasks == null)
                return;

            TaskNames.AddRange(tasks.Select(t => t.Name).Distinct().OrderBy(n => n, new NaturalComparer()).ToList());
        }

        /// <summary>
        /// Prefills the dialog with the values of an existing entry
        /// </summary>
        public void EditTaskHistoryEntry(TaskHistoryEntry historyEntry)
        {
            if (historyEntry == null)
                return;

            IsEditingExistingEntry = true;
            TaskName = historyEntry.TaskName;
            SetDateTimeSelection(Started, historyEntry.StartedTimestampUtc.ToLocalTime());
            SetDateTimeSelection(Ended, historyEntry.EndedTimestampUtc.ToLocalTime());
            TimeActiveLengthHolder = new TimeLengthHolder((int)historyEntry.TimeElapsed.TotalSeconds);
        }

        /// <summary>
        /// Sets the time active to the time between start and end
        /// </summary>
        public void SetTimeActiveFromStartedAndEnded()
        {
            TimeSpan span = Ended.GetFullDateTime() - Started.GetFullDateTime();
            TimeActiveLengthHolder.SetLength(span > TimeSpan.Zero ? (int)span.TotalSeconds : 0);
        }

        public void ConfirmCreateTaskHistoryEntry()
        {
            ValidationMessage = GetValidationError();
            if (!String.IsNullOrEmpty(ValidationMessage))
                return;

            TaskName = TaskName.Trim();
            RequestClose(true);
        }

        public void Cancel()
        {
            RequestClose(false);
        }

        private string GetValidationError()
        {
            if (String.IsNullOrWhiteSpace(TaskName))
                return "Enter a task name.";

            if (TaskName.Trim().Length >= 240)
                return "The task name is too long.";

            if (Ended.GetFullDateTime() < Started.GetFullDateTime())
                return "The end must not be before the start.";

            return "";
        }

        private static void SetDateTimeSelection(DateTimeSelection selection, DateTime localDateTime)
        {
            selection.Date = localDateTime.Date;

            int hour = localDateTime.Hour % 12;
            selection.Hour.ValueString = (hour == 0 ? 12 : hour).ToString();
            selection.Minute.ValueString = localDateTime.Minute.ToString().PadLeft(2, '0');
            selection.Second.ValueString = localDateTime.Second.ToString().PadLeft(2, '0');
            selection.AMPMSelection = localDateTime.Hour < 12 ? DateTimeSelection.AMPM.AM : DateTimeSelection.AMPM.PM;
        }
    }
}
