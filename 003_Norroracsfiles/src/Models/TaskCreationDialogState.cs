/*
 * Remembers the options from the last task creation dialog so the next one opens with them.
 * StoreDialogAsCurrentState copies the length, stopwatch, confirmation, continuation and nag
 * settings out of a dialog. ApplyCurrentStateToDialog writes the same values into another dialog.
 * Name, category and the history logging flag are not kept. Before any store, every value is zero
 * or false, and applying writes those values into the dialog.
 */
using NorroRa.Pages;

namespace NorroRa.Models {
    public class TaskCreationDialogState {
        private int _taskLength;
        private bool _isStopwatch;
        private bool _isConfirmationRequiredAfterLengthElapsed;
        private bool _IsContinuedAfterLengthElapsed;
        private bool _IsNagDuringConfirmationEnabled;
        private bool _IsCustomNagIntervalEnabled;
        private int _customNagIntervalLength;

        public void StoreDialogAsCurrentState(TaskCreationDialogViewModel taskDialog) {
            _taskLength = taskDialog.GetTaskLength();
            _isStopwatch = taskDialog.IsStopwatch;
            _isConfirmationRequiredAfterLengthElapsed = taskDialog.IsConfirmationRequiredAfterLengthElapsed;
            _IsContinuedAfterLengthElapsed = taskDialog.IsContinuedAfterLengthElapsed;
            _IsNagDuringConfirmationEnabled = taskDialog.IsNagDuringConfirmationEnabled;
            _IsCustomNagIntervalEnabled = taskDialog.IsCustomNagIntervalEnabled;
            _customNagIntervalLength = taskDialog.GetNagIntervalLength();
        }

        public void ApplyCurrentStateToDialog(TaskCreationDialogViewModel taskDialog) {
            taskDialog.SetTaskLength(_taskLength);
            taskDialog.IsStopwatch = _isStopwatch;
            taskDialog.IsConfirmationRequiredAfterLengthElapsed = _isConfirmationRequiredAfterLengthElapsed;
            taskDialog.IsContinuedAfterLengthElapsed = _IsContinuedAfterLengthElapsed;
            taskDialog.IsNagDuringConfirmationEnabled = _IsNagDuringConfirmationEnabled;
            taskDialog.IsCustomNagIntervalEnabled = _IsCustomNagIntervalEnabled;
            taskDialog.SetNagIntervalLength(_customNagIntervalLength);
        }
    }
}
