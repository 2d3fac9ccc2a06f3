/*
 * Tree-node view model for a task category. It holds the category model, separate lists of child
 * category labels and child task labels, and a merged AllChildren list ordered by SortChildren.
 * Initialize sets ParentContainer first, then asks that container to create a label for each child
 * category and task with this as parent. IsInitialized stays false during that work, so per-child
 * sorting and the write-back of the expanded state are skipped until loading ends. User actions
 * are either raised as C# events for the owning section (edit, delete, create, quick start) or
 * published on the event aggregator (timeline, recurring, moves, expansion).
 */
using System;
using Stylet;
using NorroRa.Events;
using NorroRa.Models;
using System.Collections.Generic;
using System.Linq;

namespace NorroRa.Pages
{
    // Category label for display in the task tree
    public class TaskCategoryLabelViewModel : Screen, IListableLabel<TaskCategoryLabelViewModel>
    {
        private IEventAggregator eventAggregator { get; set; }

        public TaskSectionViewModel ParentContainer { get; private set; }

        private bool _isInitialized = false;
        public bool IsInitialized
        {
            get => _isInitialized;
            set => SetAndNotify(ref _isInitialized, value);
        }

        /// <summary>
        /// The model this label shows. It may be null after Initialize, in which case Name returns
        /// null and no children are built.
        /// </summary>
        public TaskCategory taskCategory;

        private bool _isFocused = false;
        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                // SetAndNotify returns true only on a real change, so assigning the current value
                // does not raise GotFocus again.
                if (SetAndNotify(ref _isFocused, value))
                {
                    OnFocusChanged();
                }
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetAndNotify(ref _isSelected, value);
        }

        public bool CanEdit
        {
            get
            {
                // A category without an ID cannot be edited.
                if (taskCategory.ID != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// These events are raised for whoever subscribes; this class performs no edit, delete or
        /// creation itself.
        /// </summary>
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> GotFocus;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> MouseDown;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedEdit;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedDelete;
        public event Action<TaskCategoryLabelViewModel> RequestedCreateTaskCategory;
        public event Action<TaskCategoryLabelViewModel> RequestedCreateTask;
        public event Action<TaskCategory, List<Models.Task>> RequestedQuickStartWithTasks;

        /// <summary>
        /// Defaults to expanded; InitializeCategory overwrites it from the model.
        /// </summary>
        private bool _isExpanded = true;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                SetAndNotify(ref _isExpanded, value);
                // While Initialize copies the model's value in, IsInitialized is false, so nothing
                // is written back or published. After initialization, every assignment publishes a
                // CategoryChangedEvent, even when the value is unchanged.
                if (IsInitialized)
                {
                    OnExpandedChanged();
                }
            }
        }

        public TaskSectionViewModel TaskSection { get; set; }

        public BindableCollection<TaskCategoryLabelViewModel> ChildCategories { get; set; } = new BindableCollection<TaskCategoryLabelViewModel>();
        public BindableCollection<TaskLabelViewModel> ChildTasks { get; set; } = new BindableCollection<TaskLabelViewModel>();
        /// <summary>
        /// Rebuilt by SortChildren from ChildTasks and ChildCategories, so it always lists all
        /// tasks first.
        /// </summary>
        public BindableCollection<IListableLabel<TaskCategoryLabelViewModel>> AllChildren { get; set; } = new BindableCollection<IListableLabel<TaskCategoryLabelViewModel>>();

        public TaskCategoryLabelViewModel ParentCategoryLabel { get; private set; }

        public string Name
        {
            get
            {
                if (taskCategory != null)
                {
                    return taskCategory.Name;
                }
                return null;
            }
        }

        public TaskCategoryLabelViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public void SetParentCategoryLabel(TaskCategoryLabelViewModel parent)
        {
            ParentCategoryLabel = parent;
        }

        public void Initialize(TaskSectionViewModel parentContainer, TaskCategory taskCategory)
        {
            // Cleared first so that re-initializing an existing label also suppresses sorting and
            // expansion write-back until the end.
            IsInitialized = false;

            SetParentContainer(parentContainer);

            InitializeCategory(taskCategory);

            IsInitialized = true;
        }

        private void SetParentContainer(TaskSectionViewModel parent)
        {
            ParentContainer = parent;
        }

        private void InitializeCategory(TaskCategory taskCategory)
        {
            this.taskCategory = taskCategory;

            if (taskCategory == null)
            {
                return;
            }

            // Runs while IsInitialized is false, so OnExpandedChanged is not triggered.
            IsExpanded = taskCategory.IsExpanded;

            InitializeChildren();
        }

        public void AddChildTaskLabel(TaskLabelViewModel taskLabel)
        {
            if (taskLabel == null) { return; }

            // The back link is set before the label is inserted. Sorting is skipped during
            // initialization because InitializeChildren sorts once at the end.
            taskLabel.ParentCategoryLabel = this;
            ChildTasks.Add(taskLabel);
            AllChildren.Add(taskLabel);

            if (IsInitialized)
            {
                SortChildren();
            }
        }

        public void RemoveChildTaskLabel(TaskLabelViewModel taskLabel)
        {
            // Labels that are not children are ignored; removal also clears the label's back link
            // to this category.
            if (taskLabel == null || !ChildTasks.Contains(taskLabel)) { return; }

            ChildTasks.Remove(taskLabel);
            AllChildren.Remove(taskLabel);

            taskLabel.ParentCategoryLabel = null;
        }

        public void AddChildTaskCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            // A label that is already a child is ignored, so it cannot appear twice.
            if (categoryLabel == null || ChildCategories.Contains(categoryLabel)) { return; }

            ChildCategories.Add(categoryLabel);
            AllChildren.Add(categoryLabel);

            categoryLabel.SetParentCategoryLabel(this);

            if (IsInitialized)
            {
                SortChildren();
            }
        }

        public void RemoveChildTaskCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            if (categoryLabel == null || !ChildCategories.Contains(categoryLabel)) { return; }

            ChildCategories.Remove(categoryLabel);
            AllChildren.Remove(categoryLabel);

            categoryLabel.ParentCategoryLabel = null;
        }

        private void InitializeChildren()
        {
            foreach (var childSubcategory in taskCategory.ChildCategories)
            {
                // ParentContainer must already be set, which Initialize ensures by calling
                // SetParentContainer before InitializeCategory.
                ParentContainer.CreateTaskCategoryLabelWithParent(childSubcategory, this);
            }

            foreach (var task in taskCategory.Tasks)
            {
                ParentContainer.CreateTaskLabelWithParent(task, this);
            }

            SortChildren();
        }

        public void SortChildren()
        {
            // The list is cleared and rebuilt rather than reordered in place. Tasks are ordered
            // among themselves with NaturalComparer, then categories are ordered the same way. For
            // example, tasks B and A with category C give A, B, C, and even a category named 0
            // comes after every task.
            AllChildren.Clear();

            AllChildren.AddRange(ChildTasks.ToList().OrderBy(x => x.Name, new NaturalComparer()));
            AllChildren.AddRange(ChildCategories.ToList().OrderBy(x => x.Name, new NaturalComparer()));
        }

        public void EditCategory()
        {
            RequestedEdit?.Invoke(this);
            // The name notification is raised after the handlers return, so a rename made
            // synchronously by a handler shows in the label.
            NotifyOfPropertyChange(nameof(Name));
        }

        public void QuickStartIncludeDescendants()
        {
            // Uses the tasks of the whole subtree, whereas QuickStartExcludeDescendants uses only
            // this category's direct tasks.
            QuickStartWithTasks(TaskCategory.GetDescendantTasks(taskCategory));
        }

        public void QuickStartExcludeDescendants()
        {
            QuickStartWithTasks(taskCategory.Tasks.ToList());
        }

        private void QuickStartWithTasks(List<NorroRa.Models.Task> tasks)
        {
            RequestedQuickStartWithTasks?.Invoke(taskCategory, tasks);
        }

        public void DeleteCategory()
        {
            RequestedDelete?.Invoke(this);
        }

        public void RemoveTask(Models.Task task)
        {
            // Looks the label up by model reference. Unlike RemoveChildTaskLabel, this leaves the
            // removed label's ParentCategoryLabel unchanged; RemoveCategory behaves the same way.
            var taskLabel = ChildTasks.FirstOrDefault(x => x.Task == task);
            if (taskLabel != null)
            {
                ChildTasks.Remove(taskLabel);
                AllChildren.Remove(taskLabel);
            }
        }

        public void RemoveCategory(TaskCategory category)
        {
            var taskCategoryLabel = ChildCategories.FirstOrDefault(x => x.taskCategory == category);
            if (taskCategoryLabel != null)
            {
                ChildCategories.Remove(taskCategoryLabel);
                AllChildren.Remove(taskCategoryLabel);
            }
        }

        public void CreateCategory()
        {
            RequestedCreateTaskCategory?.Invoke(this);
        }

        public void CreateTask()
        {
            RequestedCreateTask?.Invoke(this);
        }

        public void AddToTimeline()
        {
            // Only direct tasks are sent; an empty category publishes nothing.
            // AddToRecurringElements follows the same rule.
            if (taskCategory.Tasks.Count > 0)
            {
                eventAggregator.Publish(new RequestCreateTimelineElementEvent(taskCategory.Tasks.ToList()));
            }
        }

        public void AddToRecurringElements()
        {
            if (taskCategory.Tasks.Count > 0)
            {
                eventAggregator.Publish(new RequestCreateRecurringElementEvent(taskCategory.Tasks.ToList()));
            }
        }

        public void ReceiveCategoryLabel(TaskCategoryLabelViewModel categoryLabel, bool parentToThis = true)
        {
            if (parentToThis)
            {
                // The event carries the category's current parent, or null when it has none, along
                // with the new parent. With parentToThis false, the destination is null instead of
                // this category.
                eventAggregator.Publish(new CategoryMoveEvent(categoryLabel.taskCategory, categoryLabel.ParentCategoryLabel?.taskCategory, taskCategory));
            }
            else
            {
                eventAggregator.Publish(new CategoryMoveEvent(categoryLabel.taskCategory, categoryLabel.ParentCategoryLabel?.taskCategory, null));
            }
        }

        public void ReceiveTaskLabel(TaskLabelViewModel taskLabel)
        {
            // Requires the task label to have a ParentCategoryLabel, because its category is
            // dereferenced for the event's source.
            eventAggregator.Publish(new TaskMoveEvent(taskLabel.Task, taskLabel.ParentCategoryLabel.taskCategory, taskCategory));
        }

        private void OnExpandedChanged()
        {
            taskCategory.IsExpanded = IsExpanded;
            // shouldSort is false because only the expanded flag changed, not anything that
            // affects ordering.
            eventAggregator.Publish(new CategoryChangedEvent(taskCategory) { shouldSort = false });
        }

        public void ToggleIsExpanded()
        {
            IsExpanded = !IsExpanded;
        }

        public void OnFocusChanged()
        {
            if (IsFocused)
            {
                GotFocus?.Invoke(this);
            }
        }

        public void OnMouseDown()
        {
            MouseDown?.Invoke(this);
        }

        public void OnEnter()
        {
            // Enter toggles expansion on a category, whereas on a task label it opens editing.
            ToggleIsExpanded();
        }

        public void OnDelete()
        {
            DeleteCategory();
        }

        public void OnKeybindT()
        {
            AddToTimeline();
        }

        public void OnKeybindR()
        {
            AddToRecurringElements();
        }
    }
}
