/*
 * Runs the modal dialogs for creating, editing and deleting tasks and task categories, and reports
 * confirmed results as events instead of changing collections itself. Each method builds a dialog
 * view model through a factory, publishes ModalWindowOpenedEvent and shows the dialog with the
 * window manager. On a true result it publishes the matching change event and then
 * ModalWindowClosedEvent; a cancel publishes only ModalWindowClosedEvent. Every method returns
 * whether the dialog was confirmed. One TaskCreationDialogState lives as long as this manager, so
 * each new-task dialog opens with the options of the last task created through it.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Pages;

namespace NorroRa.Models {
    public class TaskSectionDialogManager {
        private IWindowManager _windowManager;
        private IEventAggregator _eventAggregator;
        private IConfirmationDialogFactory _confirmationDialogFactory;
        private ITaskCreationDialogFactory _taskCreationDialogFactory;
        private ITaskCategoryCreationDialogFactory _taskCategoryCreationDialogFactory;

        /// <summary>
        /// Shared by all calls to ShowTaskCreationDialog; the edit dialogs neither read nor update
        /// it.
        /// </summary>
        private TaskCreationDialogState _taskCreationDialogState;

        public TaskSectionDialogManager(IWindowManager windowManager, IEventAggregator eventAggregator, IConfirmationDialogFactory confirmationDialogFactory, ITaskCreationDialogFactory taskCreationDialogFactory, ITaskCategoryCreationDialogFactory taskCategoryCreationDialogFactory) {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            _confirmationDialogFactory = confirmationDialogFactory;
            _taskCreationDialogFactory = taskCreationDialogFactory;
            _taskCategoryCreationDialogFactory = taskCategoryCreationDialogFactory;

            _taskCreationDialogState = new TaskCreationDialogState();
        }
        public bool ShowTaskCreationDialog(Screen parent, TaskCategory parentCategory) {
            var taskCreationDialog = _taskCreationDialogFactory.CreateTaskCreationDialog();

            // Restores the options of the last created task; before any creation this applies zero
            // length and all flags false.
            _taskCreationDialogState.ApplyCurrentStateToDialog(taskCreationDialog);

            // When no category is passed, SelectedCategory is left as the dialog set it.
            if (parentCategory != null) {
                taskCreationDialog.SelectedCategory = parentCategory;
            }

            _eventAggregator.Publish(new ModalWindowOpenedEvent(taskCreationDialog, parent));
            // Blocks until the dialog closes; GetValueOrDefault turns a null result into not
            // confirmed.
            bool? createTaskWasRun = _windowManager.ShowDialog(taskCreationDialog);
            if (createTaskWasRun.GetValueOrDefault()) {

                // The ID is a new GUID in "N" format, 32 hex digits without hyphens.
                // SelectedCategory must be non-null here, or reading its ID throws.
                Task newTask = new Task(Guid.NewGuid().ToString("N"), taskCreationDialog.SelectedCategory.ID, taskCreationDialog.Name, taskCreationDialog.GetTaskLength(), taskCreationDialog.IsStopwatch, 
                    taskCreationDialog.IsConfirmationRequiredAfterLengthElapsed, taskCreationDialog.IsContinuedAfterLengthElapsed, taskCreationDialog.IsNagDuringConfirmationEnabled, taskCreationDialog.IsCustomNagIntervalEnabled, taskCreationDialog.GetNagIntervalLength(),
                    taskCreationDialog.LogTaskHistory);
                // Stored only after confirmation, so a cancelled dialog leaves the next dialog's
                // starting options unchanged.
                _taskCreationDialogState.StoreDialogAsCurrentState(taskCreationDialog);

                // The new task is announced before the window-closed event.
                _eventAggregator.Publish(new NewTaskCreatedEvent(newTask));
                _eventAggregator.Publish(new ModalWindowClosedEvent(taskCreationDialog, parent));
                return true;
            } else {
                _eventAggregator.Publish(new ModalWindowClosedEvent(taskCreationDialog, parent));
                return false;
            }
        }
        public bool ShowTaskCategoryCreationDialog(Screen parent, TaskCategory parentCategory) {
            var taskCategoryCreationDialog = _taskCategoryCreationDialogFactory.CreateTaskCategoryCreationDialogViewModel();

            // Unlike task creation, a category whose ID is null is not preselected.
            if (parentCategory != null && parentCategory.ID != null) {
                taskCategoryCreationDialog.SelectedCategory = parentCategory;
            }

            _eventAggregator.Publish(new ModalWindowOpenedEvent(taskCategoryCreationDialog, parent));
            bool? createTaskCategoryWasRun = _windowManager.ShowDialog(taskCategoryCreationDialog);
            if (createTaskCategoryWasRun.GetValueOrDefault()) {
                // The parent ID is taken from the selected category, so selecting a category with
                // a null ID gives a new category with a null parent ID.
                TaskCategory newCategory = new TaskCategory(Guid.NewGuid().ToString("N"), taskCategoryCreationDialog.SelectedCategory.ID, taskCategoryCreationDialog.Name);
                _eventAggregator.Publish(new NewTaskCategoryCreatedEvent(newCategory));
                _eventAggregator.Publish(new ModalWindowClosedEvent(taskCategoryCreationDialog, parent));
                return true;
            } else {
                _eventAggregator.Publish(new ModalWindowClosedEvent(taskCategoryCreationDialog, parent));
                return false;
            }
        }

        public bool ShowEditTaskDialog(Screen parent, Task taskToEdit) { 
            TaskCreationDialogViewModel editTaskDialog = _taskCreationDialogFactory.CreateTaskCreationDialog();
            // EditTask fills the dialog from the task; the task object itself changes only after
            // confirmation.
            editTaskDialog.EditTask(taskToEdit);
            _eventAggregator.Publish(new ModalWindowOpenedEvent(editTaskDialog, parent));
            bool? editTaskWasRun = _windowManager.ShowDialog(editTaskDialog);
            if (editTaskWasRun.GetValueOrDefault()) {
                // The fields are written into the existing task in place before any event is
                // published, so handlers already see the new values.
                taskToEdit.Name = editTaskDialog.Name;
                taskToEdit.DefaultLength = editTaskDialog.GetTaskLength();
                taskToEdit.IsStopwatch = editTaskDialog.IsStopwatch;
                taskToEdit.IsConfirmationRequiredAfterLengthElapsed = editTaskDialog.IsConfirmationRequiredAfterLengthElapsed;
                taskToEdit.IsContinuedAfterLengthElapsed = editTaskDialog.IsContinuedAfterLengthElapsed;
                taskToEdit.IsNagDuringConfirmationEnabled = editTaskDialog.IsNagDuringConfirmationEnabled;
                taskToEdit.IsCustomNagIntervalEnabled = editTaskDialog.IsCustomNagIntervalEnabled;
                taskToEdit.CustomNagInterval = editTaskDialog.GetNagIntervalLength();
                taskToEdit.LogTaskHistory = editTaskDialog.LogTaskHistory;

                // taskToEdit.CategoryID is not changed here. When it differs, only TaskMoveEvent
                // is published, with the dialog's CurrentCategory as source and SelectedCategory
                // as target. Otherwise only TaskChangedEvent is published.
                if (taskToEdit.CategoryID != editTaskDialog.SelectedCategory.ID) {
                    _eventAggregator.Publish(new TaskMoveEvent(taskToEdit, editTaskDialog.CurrentCategory, editTaskDialog.SelectedCategory));
                }
                else {
                    _eventAggregator.Publish(new TaskChangedEvent(taskToEdit));
                }
                _eventAggregator.Publish(new ModalWindowClosedEvent(editTaskDialog, parent));
                return true;
            } else {
                _eventAggregator.Publish(new ModalWindowClosedEvent(editTaskDialog, parent));
                return false;
            }
        }

        public bool ShowEditTaskCategoryDialog(Screen parent, TaskCategory categoryToEdit) {
            var editCategoryDialog = _taskCategoryCreationDialogFactory.CreateTaskCategoryCreationDialogViewModel();
            editCategoryDialog.EditCategory(categoryToEdit);
            _eventAggregator.Publish(new ModalWindowOpenedEvent(editCategoryDialog, parent));
            bool? editTaskCategoryWasRun = _windowManager.ShowDialog(editCategoryDialog);
            if (editTaskCategoryWasRun.GetValueOrDefault()) {
                // Only the name is written in place; ParentID is left unchanged and the move is
                // reported through CategoryMoveEvent.
                categoryToEdit.Name = editCategoryDialog.Name;
                if (categoryToEdit.ParentID != editCategoryDialog.SelectedCategory.ID) {
                    // A previous or selected parent whose ID is null is passed as null in the
                    // event, so handlers get null for that side of the move.
                    TaskCategory oldParent = editCategoryDialog.PreviousParent.ID == null ? null : editCategoryDialog.PreviousParent;
                    TaskCategory newParent = editCategoryDialog.SelectedCategory.ID == null ? null : editCategoryDialog.SelectedCategory;
                    _eventAggregator.Publish(new CategoryMoveEvent(categoryToEdit, oldParent, newParent));
                }
                else {
                    _eventAggregator.Publish(new CategoryChangedEvent(categoryToEdit));
                }
                _eventAggregator.Publish(new ModalWindowClosedEvent(editCategoryDialog, parent));
                return true;
            }
            else {
                _eventAggregator.Publish(new ModalWindowClosedEvent(editCategoryDialog, parent));
                return false;
            }
        }

        public bool ShowDeleteTaskDialog(Screen parent, Task taskToDelete) { 
            var deleteTaskConfirmationDialog = _confirmationDialogFactory.CreateConfirmationDialog();
            // The title and texts are fixed, and the task's name is shown as the message.
            deleteTaskConfirmationDialog.Title = "Confirm Delete Task";
            deleteTaskConfirmationDialog.MessageHeader = "Are you sure you want to delete this task?";
            deleteTaskConfirmationDialog.Message = taskToDelete.Name;
            deleteTaskConfirmationDialog.ConfirmButtonText = "Delete Task";

            bool wasDeleted = false;
            _eventAggregator.Publish(new ModalWindowOpenedEvent(deleteTaskConfirmationDialog, parent));
            // Removal is left to whoever handles DeleteTaskEvent, and ModalWindowClosedEvent
            // follows whether or not the user confirmed.
            if (_windowManager.ShowDialog(deleteTaskConfirmationDialog).GetValueOrDefault()) {
                _eventAggregator.Publish(new DeleteTaskEvent(taskToDelete));
                wasDeleted = true;
            }
            _eventAggregator.Publish(new ModalWindowClosedEvent(deleteTaskConfirmationDialog, parent));
            return wasDeleted;
        }

        public bool ShowDeleteTaskCategoryDialog(Screen parent, TaskCategory categoryToDelete) {
            string confirmationDialogMessageHeader = "";
            string confirmationDialogMessage = "";
            string confirmationDialogMessageFooter = "";

            // The descendants are collected only to build the warning text; confirming publishes
            // just the category itself in DeleteCategoryEvent.
            List<Task> descendantTasks = TaskCategory.GetDescendantTasks(categoryToDelete);
            List<TaskCategory> descendantCategories = TaskCategory.GetDescendantCategories(categoryToDelete);

            // Example: a category Home holding task Dishes and subcategory Garden gives the
            // "Selected Category" line with Home, then "Tasks to be DELETED" with Dishes and
            // "Categories to be DELETED" with Garden, each item on its own bullet line.
            if (descendantTasks.Count > 0 || descendantCategories.Count > 0) {
                confirmationDialogMessageHeader = "Are you sure you want to delete this category?";
                confirmationDialogMessageHeader += "\n\nWARNING\nThis will also DELETE ALL tasks and categories within the selected category:";

                confirmationDialogMessage += "Selected Category:\n";
                confirmationDialogMessage += " •  " + categoryToDelete.Name + "\n";
                if (descendantTasks.Count > 0) {
                    confirmationDialogMessage += "\nTasks to be DELETED:\n";
                    foreach (Task task in descendantTasks) {
                        confirmationDialogMessage += " •  " + task.Name + "\n";
                    }
                }
                if (descendantCategories.Count > 0) {
                    confirmationDialogMessage += "\nCategories to be DELETED:\n";
                    foreach (TaskCategory category in descendantCategories) {
                        confirmationDialogMessage += " •  " + category.Name + "\n";
                    }
                }
                // Drops the trailing newline left by the last bullet. Every bullet ends in a
                // newline, so this check is always true in this branch.
                if (confirmationDialogMessage.EndsWith("\n")) {
                    confirmationDialogMessage = confirmationDialogMessage.Substring(0, confirmationDialogMessage.Length - 1);
                }
                confirmationDialogMessageFooter += "This cannot be undone.";
            } else {
                // With no descendants the message is just the category name and the footer stays
                // empty.
                confirmationDialogMessageHeader = "Are you sure you want to delete this category?";
                confirmationDialogMessage = categoryToDelete.Name;
            }

            var deleteCategoryConfirmationDialog = _confirmationDialogFactory.CreateConfirmationDialog();
            deleteCategoryConfirmationDialog.Title = "Confirm Delete Category";
            deleteCategoryConfirmationDialog.MessageHeader = confirmationDialogMessageHeader;
            deleteCategoryConfirmationDialog.Message = confirmationDialogMessage;
            deleteCategoryConfirmationDialog.MessageFooter = confirmationDialogMessageFooter;
            deleteCategoryConfirmationDialog.ConfirmButtonText = "Delete Category";

            bool wasDeleted = false;
            _eventAggregator.Publish(new ModalWindowOpenedEvent(deleteCategoryConfirmationDialog, parent));
            if (_windowManager.ShowDialog(deleteCategoryConfirmationDialog).GetValueOrDefault()) {
                _eventAggregator.Publish(new DeleteCategoryEvent(categoryToDelete));
                wasDeleted = true;
            }
            _eventAggregator.Publish(new ModalWindowClosedEvent(deleteCategoryConfirmationDialog, parent));
            return wasDeleted;
        }
    }
}
