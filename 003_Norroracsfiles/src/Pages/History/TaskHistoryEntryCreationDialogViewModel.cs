using System;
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
        public string Title { get; private set; } = "Create History Entry";

        private string _taskName = "";
        public string TaskName
        {
            get { return _taskName; }
            set { SetAndNotify(ref _taskName, value); }
        }

        public DateTimeSelection Started { get; } = new DateTimeSelection();

        public DateTimeSelection Ended { get; } = new DateTimeSelection();

        public TimeLengthHolder TimeActiveLengthHolder { get; } = new TimeLengthHolder(0);

        private string _validationMessage = "";
        public string ValidationMessage
        {
            get { return _validationMessage; }
            private set { SetAndNotify(ref _validationMessage, value); }
        }

        public TaskHistoryEntryCreationDialogViewModel()
        {
            Started.SetToNow();
            Ended.SetToNow();
        }

        /// <summary>
        /// Prefills the dialog with the values of an existing entry
        /// </summary>
        public void EditTaskHistoryEntry(TaskHistoryEntry historyEntry)
        {
            Title = "Edit History Entry";
            TaskName = historyEntry.TaskName;
            Started.SetDateTime(historyEntry.StartedTimestampUtc.ToLocalTime());
            Ended.SetDateTime(historyEntry.EndedTimestampUtc.ToLocalTime());
            TimeActiveLengthHolder.SetLength((int)historyEntry.TimeElapsed.TotalSeconds);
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
    }
}
