/*
 * Shows the active profile's task categories and tasks as a tree of label view models and keeps
 * that tree in step with model changes. At construction it builds the top-level category labels.
 * Every label made through the factories is recorded in AllCategoryLabels or AllTaskLabels and
 * wired to this class's mouse, focus, edit, delete, create and quick-start handlers. Focus and
 * mouse-down events update the shared selection state, which the keybind and add-to-timeline
 * methods then read. Event-aggregator messages for created, moved, changed and deleted items find
 * the affected labels in the flat lists and re-parent, sort or remove them, and quick-start
 * requests build a one-element Timeline and start it through the player and visualizer managers.
 */
using GongSolutions.Wpf.DragDrop;
using Stylet;
using StyletIoC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using NorroRa.DragDrop;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Pages;

namespace NorroRa.Pages
{
    /// <summary>
    /// Handles eight event-aggregator message types. Each Handle method finds labels by model
    /// reference or ID in AllCategoryLabels or AllTaskLabels, so a label missing from those lists
    /// cannot be updated by any message.
    /// </summary>
    public class TaskSectionViewModel : Screen, IHandle<NewTaskCreatedEvent>, IHandle<NewTaskCategoryCreatedEvent>, IHandle<DeleteTaskEvent>, IHandle<CategoryMoveEvent>, IHandle<TaskMoveEvent>, IHandle<TaskChangedEvent>, IHandle<CategoryChangedEvent>, IHandle<DeleteCategoryEvent>
    {
        private IEventAggregator eventAggregator;
        private ITaskCreationDialogFactory taskCreationDialogFactory;
        private ITaskCategoryCreationDialogFactory taskCategoryCreationDialogFactory;
        private ITaskCategoryLabelFactory taskCategoryLabelFactory;
        private ITaskLabelFactory taskLabelFactory;

        private Models.ProfileManager profileManager;
        private Models.TaskSectionDialogManager taskSectionDialogManager;

        private Models.TimelinePlayerManager _timelinePlayerManager;
        private Models.TimelineVisualizerManager _timelineVisualizerManager;
        /// <summary>
        /// Read on every access, so the quick-start handlers run against whichever profile is
        /// active at that moment, not the one active at construction.
        /// </summary>
        private Profile _profile => profileManager.ActiveProfile;

        public TreeDragHandler DragHandler { get; set; } = new TreeDragHandler();
        public TreeDropHandler DropHandler { get; set; } = new TreeDropHandler();

        /// <summary>
        /// Flat lists of every label this class has created, at any depth; the message handlers
        /// search these rather than walking the tree.
        /// </summary>
        public List<TaskLabelViewModel> AllTaskLabels { get; set; } = new List<TaskLabelViewModel>();
        public List<TaskCategoryLabelViewModel> AllCategoryLabels { get; set; } = new List<TaskCategoryLabelViewModel>();
        /// <summary>
        /// Only the top-level category labels; nested labels are held by their parent category
        /// labels, not here.
        /// </summary>
        public BindableCollection<TaskCategoryLabelViewModel> RootCategoryLabels { get; set; } = new BindableCollection<TaskCategoryLabelViewModel>();

        /// <summary>
        /// Selected items can accumulate here through mouse-down, while SelectedLabel holds only
        /// the most recently selected one.
        /// </summary>
        public List<TaskLabelViewModel> SelectedTasks { get; private set; } = new List<TaskLabelViewModel>();
        public List<TaskCategoryLabelViewModel> SelectedTaskCategories { get; private set; } = new List<TaskCategoryLabelViewModel>();
        /// <summary>
        /// Parent used when CreateTask or CreateCategory opens a dialog: for a selected task it is
        /// the task's parent category label, for a selected category it is that category, and null
        /// after DeselectAllLabels.
        /// </summary>
        public TaskCategoryLabelViewModel CurrentTaskCategory { get; private set; }

        private IListableLabel<TaskCategoryLabelViewModel> _selectedLabel;
        private bool _isInitialized;
        private bool _isCtrlPressed;

        /// <summary>
        /// Fires when the SelectedLabel gets updated to a new value. Passes on the value to the listeners. 
        /// </summary>
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> SelectedItemChanged;

        /// <summary>
        /// Fires whenever an item is moved up/down/within the tree.
        /// </summary>
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> SelectedItemMoved;

        /// <summary>
        /// SetAndNotify returns true only when the value actually changes, so SelectedItemChanged
        /// fires once per real change, including a change to null, and not on repeated assignment
        /// of the same label.
        /// </summary>
        public IListableLabel<TaskCategoryLabelViewModel> SelectedLabel
        {
            get
            {
                return _selectedLabel;
            }
            set
            {
                if (SetAndNotify(ref _selectedLabel, value))
                {
                    SelectedItemChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Kept false while the initial tree is built so AddRootCategoryLabel skips its per-label
        /// sort and focus; CreateRootLabels then sorts once at the end.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                SetAndNotify(ref _isInitialized, value);
            }
        }

        /// <summary>
        /// Set from outside this class; it only affects mouse-down on an already selected label,
        /// which then deselects it instead of doing nothing.
        /// </summary>
        public bool IsCtrlPressed
        {
            get
            {
                return _isCtrlPressed;
            }
            set
            {
                SetAndNotify(ref _isCtrlPressed, value);
            }
        }

        public TaskSectionViewModel(IEventAggregator eventAggregator, ITaskCreationDialogFactory taskCreationDialogFactory, ITaskCategoryCreationDialogFactory taskCategoryCreationDialogFactory, ITaskCategoryLabelFactory taskCategoryLabelFactory, ITaskLabelFactory taskLabelFactory, Models.TaskSectionDialogManager taskSectionDialogManager, Models.ProfileManager profileManager, Models.TimelinePlayerManager timelinePlayerManager, Models.TimelineVisualizerManager timelineVisualizerManager)
        {
            this.eventAggregator = eventAggregator;
            // Subscribing registers every Handle method below; OnClose undoes it.
            this.eventAggregator.Subscribe(this);

            this.taskCreationDialogFactory = taskCreationDialogFactory;
            this.taskCategoryCreationDialogFactory = taskCategoryCreationDialogFactory;
            this.taskCategoryLabelFactory = taskCategoryLabelFactory;
            this.taskLabelFactory = taskLabelFactory;
            this.taskSectionDialogManager = taskSectionDialogManager;
            this.profileManager = profileManager;
            this._timelinePlayerManager = timelinePlayerManager;
            this._timelineVisualizerManager = timelineVisualizerManager;

            // Runs last because CreateRootLabels reads profileManager and the label factories
            // assigned above.
            Initialize();
        }

        private void Initialize()
        {
            IsInitialized = false;
            CreateRootLabels();
            IsInitialized = true;
        }

        /// <summary>
        /// Clears the root collection and rebuilds a label for each category whose ParentID is
        /// null; AllCategoryLabels is not cleared here.
        /// </summary>
        public void CreateRootLabels()
        {
            RootCategoryLabels.Clear();
            List<TaskCategory> rootCategories = profileManager.ActiveProfile.TaskManager.TaskCategories.ToList()?.Where((x) => x.ParentID == null).ToList();
            if (rootCategories == null)
            {
                return;
            }
            foreach (TaskCategory category in rootCategories)
            {
                // A null parent sends the label through AddRootCategoryLabel, which also records
                // it in AllCategoryLabels.
                CreateTaskCategoryLabelWithParent(category, null);
            }
            // One sort after all roots are added, since AddRootCategoryLabel does not sort while
            // IsInitialized is false.
            SortRootCategoryLabels();
        }

        /// <summary>
        /// Removes the label only from the top level; it stays in AllCategoryLabels so the
        /// CategoryMove handler can still find it and attach it elsewhere.
        /// </summary>
        public void RemoveRootCategoryLabel(TaskCategoryLabelViewModel taskCategory)
        {
            if (taskCategory == null)
            {
                return;
            }

            if (RootCategoryLabels.Contains(taskCategory))
            {
                RootCategoryLabels.Remove(taskCategory);
            }
        }

        /// <summary>
        /// Unlike RemoveRootCategoryLabel, this also drops the label from AllCategoryLabels, so
        /// later messages can no longer find it. Labels of its child tasks and categories are not
        /// touched by this method.
        /// </summary>
        public void DeleteCategoryLabel(TaskCategoryLabelViewModel taskCategory)
        {
            if (taskCategory == null)
            {
                return;
            }

            if (RootCategoryLabels.Contains(taskCategory))
            {
                RootCategoryLabels.Remove(taskCategory);
            }
            AllCategoryLabels.Remove(taskCategory);
        }

        /// <summary>
        /// Searches only the top level, comparing model objects with ==; a nested category leaves
        /// the tree unchanged here.
        /// </summary>
        public void RemoveCategory(TaskCategory category)
        {
            TaskCategoryLabelViewModel categoryLabel = RootCategoryLabels.FirstOrDefault((x) => x.taskCategory == category);
            if (categoryLabel != null)
            {
                DeleteCategoryLabel(categoryLabel);
            }
        }

        /// <summary>
        /// Orders the top-level labels by Name with NaturalComparer, then moves the label whose
        /// category ID is null to index 0 whatever its name. For example, roots "Work", "Home" and
        /// a null-ID label named "Uncategorized" end up as Uncategorized, then Home and Work in the
        /// comparer's order.
        /// </summary>
        public void SortRootCategoryLabels()
        {
            List<TaskCategoryLabelViewModel> sorted = RootCategoryLabels.ToList().OrderBy((x) => x.Name, new NaturalComparer()).ToList();
            TaskCategoryLabelViewModel uncategorizedCategory = sorted.FirstOrDefault((x) => x.taskCategory.ID == null);
            sorted.Remove(uncategorizedCategory);
            sorted.Insert(0, uncategorizedCategory);
            // The bindable collection is cleared and refilled rather than rearranged in place, so
            // the view sees the new order.
            RootCategoryLabels.Clear();
            RootCategoryLabels.AddRange(sorted);
        }

        public void CreateTask()
        {
            // Passes null when nothing is selected; what the dialog does with a null parent is up
            // to the dialog manager.
            taskSectionDialogManager.ShowTaskCreationDialog(this, CurrentTaskCategory?.taskCategory);
        }

        public void CreateCategory()
        {
            taskSectionDialogManager.ShowTaskCategoryCreationDialog(this, CurrentTaskCategory?.taskCategory);
        }

        /// <summary>
        /// Adding is skipped if the label is already present in either list, so repeated calls do
        /// not duplicate it. Sorting and focusing happen only once initialization has finished.
        /// </summary>
        public void AddRootCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            if (!RootCategoryLabels.Contains(categoryLabel))
            {
                RootCategoryLabels.Add(categoryLabel);
                if (IsInitialized)
                {
                    SortRootCategoryLabels();
                    categoryLabel.IsFocused = true;
                }
            }
            if(!AllCategoryLabels.Contains(categoryLabel))
            {
                AllCategoryLabels.Add(categoryLabel);
            }

            // Runs even when the label was already a root, so a label moved to the top level
            // always loses its old parent reference.
            categoryLabel.SetParentCategoryLabel(null);
        }

        protected override void OnClose()
        {
            base.OnClose();
            // Runs after the base close so a closed screen receives no further tree messages.
            eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// Registers the new label in AllTaskLabels and attaches all handlers before Initialize
        /// gives it its task; placing it in the tree is left to the callers.
        /// </summary>
        private TaskLabelViewModel CreateTaskLabel(Models.Task task)
        {
            TaskLabelViewModel taskLabel = taskLabelFactory.CreateTaskLabel();
            AllTaskLabels.Add(taskLabel);
            taskLabel.MouseDown += OnListableMouseDown;
            taskLabel.GotFocus += OnListableGotFocus;
            taskLabel.RequestedEdit += OnListableRequestedEdit;
            taskLabel.RequestedDelete += OnListableRequestedDelete;
            taskLabel.RequestedQuickStartStopwatch += OnRequestedQuickStartStopwatch;
            taskLabel.RequestedQuickStartTimer += OnRequestedQuickStartTimer;
            taskLabel.Initialize(this, task);
            return taskLabel;
        }

        /// <summary>
        /// Builds a throwaway timeline named "Quick Start " plus the task name, holding one element
        /// with one TaskHolder of lengthInSeconds. For a task "Read" and 600 seconds this gives
        /// timeline "Quick Start Read" with one holder of length 600, which is started for the
        /// active profile and then shown.
        /// </summary>
        private void OnRequestedQuickStartTimer(Models.Task task, int lengthInSeconds)
        {
            Timeline timeline = new Timeline(Guid.NewGuid().ToString(), "Quick Start " + task.Name);
            TimelineElement timelineElement = new TimelineElement(Guid.NewGuid().ToString(), timeline.ID, null, null, true, TimelineElement.SelectionOption.SelectRandomly, 1, true);
            // The "N" format gives 32 hex digits with no hyphens, unlike the hyphenated default
            // used for the timeline and element IDs.
            TaskHolder taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), timelineElement.ID, task.ID, true, lengthInSeconds, false, true, true, true, false, 0, true);
            taskHolder.SetTask(task);
            timelineElement.AddTaskHolder(taskHolder);
            timeline.AddTimelineElements(new List<TimelineElement>() { timelineElement });
            TimelinePlayer player = _timelinePlayerManager.StartTimeline(_profile, timeline);
            _timelineVisualizerManager.ShowTimelinePlayer(player);
        }

        /// <summary>
        /// Same one-element timeline as the timer path, but the holder gets length 0, a different
        /// set of flag arguments and a hyphenated GUID ID.
        /// </summary>
        private void OnRequestedQuickStartStopwatch(Models.Task task)
        {
            Timeline timeline = new Timeline(Guid.NewGuid().ToString(), "Quick Start " + task.Name);
            TimelineElement timelineElement = new TimelineElement(Guid.NewGuid().ToString(), timeline.ID, null, null, true, TimelineElement.SelectionOption.SelectRandomly, 1, true);
            TaskHolder taskHolder = new TaskHolder(Guid.NewGuid().ToString(), timelineElement.ID, task.ID, true, 0, true, false, false, true, false, 0, true);
            taskHolder.SetTask(task);
            timelineElement.AddTaskHolder(taskHolder);
            timeline.AddTimelineElements(new List<TimelineElement>() { timelineElement });
            TimelinePlayer player = _timelinePlayerManager.StartTimeline(_profile, timeline);
            _timelineVisualizerManager.ShowTimelinePlayer(player);
        }

        /// <summary>
        /// Places the new label under the category label whose ID equals task.CategoryID; a task
        /// with a null CategoryID matches the label whose category ID is null. If no label matches,
        /// a NullReferenceException with the task's name and ID is thrown, so the label stays
        /// registered but unattached.
        /// </summary>
        public TaskLabelViewModel CreateTaskLabelAndFindParent(Models.Task task)
        {
            TaskLabelViewModel taskLabel = CreateTaskLabel(task);
            taskLabel.Initialize(this, task);
            TaskCategoryLabelViewModel taskCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x.taskCategory.ID == task.CategoryID);
            if (taskCategoryLabel != null)
            {
                taskCategoryLabel.AddChildTaskLabel(taskLabel);
            }
            else
            {
                throw new NullReferenceException("Couldn't find category for task. (Name: " + task.Name + " ID: " + task.ID + ")");
            }
            return taskLabel;
        }

        /// <summary>
        /// The parent is dereferenced without a null check, so callers must pass an existing
        /// category label.
        /// </summary>
        public TaskLabelViewModel CreateTaskLabelWithParent(Models.Task task, TaskCategoryLabelViewModel parent)
        {
            TaskLabelViewModel taskLabel = CreateTaskLabel(task);
            taskLabel.Initialize(this, task);
            parent.AddChildTaskLabel(taskLabel);

            return taskLabel;
        }

        /// <summary>
        /// Registers the category label in AllCategoryLabels and wires its handlers, including the
        /// three category-only create and quick-start requests; callers decide where it sits in the
        /// tree.
        /// </summary>
        private TaskCategoryLabelViewModel CreateTaskCategoryLabel(Models.TaskCategory category)
        {
            TaskCategoryLabelViewModel categoryLabel = taskCategoryLabelFactory.CreateTaskCategoryLabel();
            AllCategoryLabels.Add(categoryLabel);
            categoryLabel.MouseDown += OnListableMouseDown;
            categoryLabel.GotFocus += OnListableGotFocus;
            categoryLabel.RequestedEdit += OnListableRequestedEdit;
            categoryLabel.RequestedDelete += OnListableRequestedDelete;
            categoryLabel.RequestedCreateTaskCategory += OnCategoryRequestedCreateTaskCategory;
            categoryLabel.RequestedCreateTask += OnCategoryRequestedCreateTask;
            categoryLabel.RequestedQuickStartWithTasks += OnCategoryRequestedQuickStartWithTasks;
            categoryLabel.Initialize(this, category);
            return categoryLabel;
        }

        /// <summary>
        /// Builds one timeline for a category with a single element using
        /// SelectRandomlyUntilAllComplete and one holder per task. Each holder copies that task's
        /// own length, stopwatch, confirmation, nag and history settings. An empty task list still
        /// starts a timeline whose element has no holders.
        /// </summary>
        private void OnCategoryRequestedQuickStartWithTasks(TaskCategory category, List<Models.Task> tasks)
        {
            Timeline timeline = new Timeline(Guid.NewGuid().ToString(), "Quick Start " + category.Name, true, 300);
            TimelineElement timelineElement = new TimelineElement(Guid.NewGuid().ToString(), timeline.ID, null, null, true, TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete, 1, false);

            foreach (Models.Task task in tasks)
            {
                TaskHolder taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), timelineElement.ID, task.ID, true, task.DefaultLength, task.IsStopwatch, task.IsConfirmationRequiredAfterLengthElapsed, task.IsContinuedAfterLengthElapsed, task.IsNagDuringConfirmationEnabled, task.IsCustomNagIntervalEnabled, task.CustomNagInterval, task.LogTaskHistory);
                taskHolder.SetTask(task);
                timelineElement.AddTaskHolder(taskHolder);
            }

            timeline.AddTimelineElements(new List<TimelineElement>() { timelineElement });
            var player = _timelinePlayerManager.StartTimeline(_profile, timeline);
            _timelineVisualizerManager.ShowTimelinePlayer(player);
        }


        /// <summary>
        /// Looks up the parent label by ParentID. If there is no match, or the match is the null-ID
        /// label, the new label becomes a root. For example, ParentID null matches the null-ID
        /// label, whose ID is null, so the category goes to the top level.
        /// </summary>
        public TaskCategoryLabelViewModel CreateTaskCategoryLabelAndFindParent(TaskCategory category)
        {
            TaskCategoryLabelViewModel creatingCategoryLabel = CreateTaskCategoryLabel(category);
            TaskCategoryLabelViewModel taskCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x.taskCategory.ID == category.ParentID);

            if (taskCategoryLabel != null && taskCategoryLabel.taskCategory.ID != null)
            {
                taskCategoryLabel.AddChildTaskCategoryLabel(creatingCategoryLabel);
            }
            else
            {
                AddRootCategoryLabel(creatingCategoryLabel);
            }
            return creatingCategoryLabel;
        }

        /// <summary>
        /// A null parent makes the label a root through AddRootCategoryLabel, which also handles
        /// its registration checks and sorting.
        /// </summary>
        public TaskCategoryLabelViewModel CreateTaskCategoryLabelWithParent(TaskCategory category, TaskCategoryLabelViewModel parent)
        {
            TaskCategoryLabelViewModel creatingCategoryLabel = CreateTaskCategoryLabel(category);

            if (parent != null)
            {
                parent.AddChildTaskCategoryLabel(creatingCategoryLabel);
            }
            else
            {
                AddRootCategoryLabel(creatingCategoryLabel);
            }

            return creatingCategoryLabel;
        }

        public void FocusPreviousLabel()
        {
        }

        /// <summary>
        /// Clears IsSelected on every listed label before emptying the lists, then resets
        /// SelectedLabel, firing SelectedItemChanged if it held a label, and CurrentTaskCategory.
        /// </summary>
        private void DeselectAllLabels()
        {
            for(int i = 0; i < SelectedTasks.Count; i++)
            {
                TaskLabelViewModel current = SelectedTasks[i];
                current.IsSelected = false;
            }
            SelectedTasks.Clear();

            for(int i = 0; i < SelectedTaskCategories.Count; i++)
            {
                TaskCategoryLabelViewModel current = SelectedTaskCategories[i];
                current.IsSelected = false;
            }
            SelectedTaskCategories.Clear();

            SelectedLabel = null;
            CurrentTaskCategory = null;
        }

        /// <summary>
        /// CurrentTaskCategory is left as it was, even when the deselected task's parent set it.
        /// </summary>
        private void DeselectTaskLabel(TaskLabelViewModel taskLabel)
        {
            taskLabel.IsSelected = false;
            if (SelectedLabel == taskLabel)
            {
                SelectedLabel = null;
            }
            SelectedTasks.Remove(taskLabel);
        }

        private void DeselectTaskCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            categoryLabel.IsSelected = false;
            if(SelectedLabel == categoryLabel)
            {
                SelectedLabel = null;
            }
            SelectedTaskCategories.Remove(categoryLabel);
        }

        /// <summary>
        /// Adds to the selection without clearing it; together with mouse-down this allows several
        /// labels to be selected at once.
        /// </summary>
        private void SelectTaskLabel(TaskLabelViewModel taskLabel)
        {
            taskLabel.IsSelected = true;
            SelectedLabel = taskLabel; 
            if (!SelectedTasks.Contains(taskLabel))
            {
                SelectedTasks.Add(taskLabel);
            }
            SetCurrentTaskCategoryLabel(taskLabel.ParentCategoryLabel);
        }

        /// <summary>
        /// A selected category becomes the current category itself, so new items created from the
        /// toolbar go inside it.
        /// </summary>
        private void SelectTaskCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            categoryLabel.IsSelected = true;
            SelectedLabel = categoryLabel;
            if (!SelectedTaskCategories.Contains(categoryLabel))
            {
                SelectedTaskCategories.Add(categoryLabel);
            }
            SetCurrentTaskCategoryLabel(categoryLabel);
        }

        private void SetCurrentTaskCategoryLabel(TaskCategoryLabelViewModel categoryLabel)
        {
            this.CurrentTaskCategory = categoryLabel;
        }

        /// <summary>
        /// Reads only SelectedLabel, not the multi-selection lists. A category contributes its
        /// taskCategory.Tasks collection, and nothing is published when no tasks result, for
        /// example for an empty category or no selection.
        /// </summary>
        public void AddSelectedToTimeline()
        {
            List<Models.Task> tasks = new List<Models.Task>();
            if(SelectedLabel is TaskCategoryLabelViewModel category)
            {
                tasks.AddRange(category.taskCategory.Tasks);
            }else if(SelectedLabel is TaskLabelViewModel task)
            {
                tasks.Add(task.Task);
            }
            if(tasks.Count > 0)
                eventAggregator.Publish(new RequestCreateTimelineElementEvent(tasks));
        }

        /// <summary>
        /// Same collection rules as AddSelectedToTimeline but publishes a recurring-element
        /// request.
        /// </summary>
        public void AddSelectedToRecurringElements()
        {
            List<Models.Task> tasks = new List<Models.Task>();
            if (SelectedLabel is TaskCategoryLabelViewModel category)
            {
                tasks.AddRange(category.taskCategory.Tasks);
            }
            else if (SelectedLabel is TaskLabelViewModel task)
            {
                tasks.Add(task.Task);
            }
            if (tasks.Count > 0)
                eventAggregator.Publish(new RequestCreateRecurringElementEvent(tasks));
        }

        /// <summary>
        /// Focus always resets the selection to just the focused label, replacing any earlier
        /// multi-selection.
        /// </summary>
        private void OnListableGotFocus(IListableLabel<TaskCategoryLabelViewModel> sender)
        {
            DeselectAllLabels();
            if (sender is TaskCategoryLabelViewModel categoryLabel)
            {
                SelectTaskCategoryLabel(categoryLabel);
            }
            else if (sender is TaskLabelViewModel taskLabel)
            {
                SelectTaskLabel(taskLabel);
            }
        }

        /// <summary>
        /// Ignored unless the sender is focused. An unselected label is added to the selection; an
        /// already selected label is removed only while IsCtrlPressed is true, otherwise nothing
        /// changes.
        /// </summary>
        private void OnListableMouseDown(IListableLabel<TaskCategoryLabelViewModel> sender)
        {
            if (!sender.IsFocused)
                return;
            if (sender is TaskCategoryLabelViewModel categoryLabel)
            {
                OnTaskCategoryLabelMouseDown(categoryLabel);
            }
            else if (sender is TaskLabelViewModel taskLabel)
            {
                OnTaskLabelMouseDown(taskLabel);
            }
        }

        private void OnTaskCategoryLabelMouseDown(TaskCategoryLabelViewModel categoryLabel)
        {
            if (!categoryLabel.IsSelected)
            {
                SelectTaskCategoryLabel(categoryLabel);
            }else if (IsCtrlPressed)
            {
                DeselectTaskCategoryLabel(categoryLabel);
            }
        }

        private void OnTaskLabelMouseDown(TaskLabelViewModel taskLabel)
        {

            if (!taskLabel.IsSelected)
            {
                SelectTaskLabel(taskLabel);
            }else if (IsCtrlPressed)
            {
                DeselectTaskLabel(taskLabel);
            }
        }

        /// <summary>
        /// The category with a null ID cannot be deleted and is silently skipped; every other
        /// category and every task opens a confirmation dialog instead of being deleted directly.
        /// </summary>
        private void OnListableRequestedDelete(IListableLabel<TaskCategoryLabelViewModel> sender)
        {
            if (sender is TaskCategoryLabelViewModel categoryLabel)
            {
                if(categoryLabel.taskCategory.ID == null)
                {
                    return;
                }

                taskSectionDialogManager.ShowDeleteTaskCategoryDialog(this, categoryLabel.taskCategory);
            }
            else if (sender is TaskLabelViewModel taskLabel)
            {
                taskSectionDialogManager.ShowDeleteTaskDialog(this, taskLabel.Task);
            }
        }

        /// <summary>
        /// No null-ID guard here, so the null-ID category can still be opened for editing.
        /// </summary>
        private void OnListableRequestedEdit(IListableLabel<TaskCategoryLabelViewModel> sender)
        {
            if (sender is TaskCategoryLabelViewModel categoryLabel)
            {
                taskSectionDialogManager.ShowEditTaskCategoryDialog(this, categoryLabel.taskCategory);
            }
            else if (sender is TaskLabelViewModel taskLabel)
            {
                taskSectionDialogManager.ShowEditTaskDialog(this, taskLabel.Task);
            }
        }

        /// <summary>
        /// Context requests from a category label use that label's category as parent, not
        /// CurrentTaskCategory.
        /// </summary>
        private void OnCategoryRequestedCreateTaskCategory(TaskCategoryLabelViewModel sender)
        {
            taskSectionDialogManager.ShowTaskCategoryCreationDialog(this, sender.taskCategory);
        }

        private void OnCategoryRequestedCreateTask(TaskCategoryLabelViewModel sender)
        {
            taskSectionDialogManager.ShowTaskCreationDialog(this, sender.taskCategory);
        }

        /// <summary>
        /// Enter toggles expansion for a category and opens the edit dialog for a task; with
        /// nothing selected it does nothing.
        /// </summary>
        public void OnKeybindEnter()
        {
            if (SelectedLabel is TaskCategoryLabelViewModel categoryLabel)
            {
                categoryLabel.IsExpanded = !categoryLabel.IsExpanded;
            }
            else if(SelectedLabel is TaskLabelViewModel taskLabel)
            {
                this.OnListableRequestedEdit(taskLabel);
            }
        }

        public void OnKeybindDelete()
        {
            if (SelectedLabel != null)
            {
                // Routed through the same handler as the label's own delete request, so the
                // null-ID category guard applies here too.
                this.OnListableRequestedDelete(SelectedLabel);
            }
        }

        public void OnKeybindT()
        {
            AddSelectedToTimeline();
        }

        public void OnKeybindR()
        {
            AddSelectedToRecurringElements();
        }

        /// <summary>
        /// Creates and attaches the label, then focuses it; this throws if the task's category has
        /// no label.
        /// </summary>
        public void Handle(NewTaskCreatedEvent message)
        {
            Models.Task createdTask = message.task;
            TaskLabelViewModel taskLabel = CreateTaskLabelAndFindParent(createdTask);
            taskLabel.IsFocused = true;
        }

        /// <summary>
        /// Focuses the new category label once it has been placed under its parent or at the top
        /// level.
        /// </summary>
        public void Handle(NewTaskCategoryCreatedEvent message)
        {
            TaskCategory creationEventTaskCategory = message.category;
            TaskCategoryLabelViewModel taskCategoryLabel = CreateTaskCategoryLabelAndFindParent(creationEventTaskCategory);
            taskCategoryLabel.IsFocused = true;
        }

        /// <summary>
        /// Removal is delegated to the owning category label; the task label stays in AllTaskLabels
        /// here, and a missing category label makes this a no-op.
        /// </summary>
        public void Handle(DeleteTaskEvent message)
        {
            Models.Task deleteEventTask = message.task;
            TaskCategoryLabelViewModel taskCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x.taskCategory.ID == deleteEventTask.CategoryID);
            if (taskCategoryLabel != null)
            {
                taskCategoryLabel.RemoveTask(deleteEventTask);
            }
        }

        /// <summary>
        /// Finds labels by model reference; a parent with no matching label means the top level.
        /// For example, moving root A under B: previousParent matches nothing, so A leaves
        /// RootCategoryLabels; newParent matches B's label, so A becomes B's child.
        /// SelectedItemMoved then reports the moved label.
        /// </summary>
        public void Handle(CategoryMoveEvent message)
        {
            TaskCategoryLabelViewModel categoryLabelToBeMoved = AllCategoryLabels.FirstOrDefault((x) => x.taskCategory == message.category);
            TaskCategoryLabelViewModel previousCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory == message.previousParent);
            TaskCategoryLabelViewModel newCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory == message.newParent);

            if(previousCategoryLabel != null)
            {
                previousCategoryLabel.RemoveChildTaskCategoryLabel(categoryLabelToBeMoved);
            }
            else
            {
                RemoveRootCategoryLabel(categoryLabelToBeMoved);
            }

            if(newCategoryLabel != null)
            {
                newCategoryLabel.AddChildTaskCategoryLabel(categoryLabelToBeMoved);
            }
            else
            {
                AddRootCategoryLabel(categoryLabelToBeMoved);
            }

            this.SelectedItemMoved?.Invoke(categoryLabelToBeMoved);
        }

        /// <summary>
        /// Does nothing unless shouldSort is set; it then re-sorts the changed category's siblings,
        /// meaning the parent label's children, or the root list when the parent is missing or is
        /// the null-ID label.
        /// </summary>
        public void Handle(CategoryChangedEvent message)
        {
            TaskCategoryLabelViewModel categoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory.ID == message.category.ParentID);
            if (message.shouldSort)
            {
                if(categoryLabel != null && categoryLabel.taskCategory.ID != null)
                {
                    categoryLabel.SortChildren();
                }
                else
                {
                    SortRootCategoryLabels();
                }
            }
        }

        /// <summary>
        /// Unlike category moves there is no top-level fallback: each step runs only when its
        /// parent label is found, so a task is never placed in RootCategoryLabels.
        /// </summary>
        public void Handle(TaskMoveEvent message)
        {
            TaskLabelViewModel taskLabelToBeMoved = AllTaskLabels.FirstOrDefault((x) => x.Task == message.task);
            TaskCategoryLabelViewModel previousCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory == message.previousParent);
            TaskCategoryLabelViewModel newCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory == message.newParent);

            if (previousCategoryLabel != null)
            {
                previousCategoryLabel.RemoveChildTaskLabel(taskLabelToBeMoved);
            }

            if (newCategoryLabel != null)
            {
                newCategoryLabel.AddChildTaskLabel(taskLabelToBeMoved);
            }

            this.SelectedItemMoved?.Invoke(taskLabelToBeMoved);
        }

        /// <summary>
        /// Re-sorts the task's category, since a change such as a rename can alter its position,
        /// then refreshes its label; a label for the task is expected to exist in AllTaskLabels.
        /// </summary>
        public void Handle(TaskChangedEvent message)
        {
            TaskCategoryLabelViewModel taskCategoryLabel = AllCategoryLabels.FirstOrDefault((x) => x?.taskCategory.ID == message.task.CategoryID);
            if(taskCategoryLabel != null)
                taskCategoryLabel.SortChildren();
            TaskLabelViewModel taskLabel = AllTaskLabels.FirstOrDefault((l) => l.Task == message.task);
            taskLabel.Refresh();
        }

        /// <summary>
        /// A top-level category is removed through RemoveCategory, which also drops it from
        /// AllCategoryLabels; a nested one is handed to its parent label. The root check comes
        /// first, so a top-level category is handled there even if its ParentID matches the null-ID
        /// label.
        /// </summary>
        public void Handle(DeleteCategoryEvent message)
        {
            TaskCategory category = message.category;
            TaskCategoryLabelViewModel parent = AllCategoryLabels.FirstOrDefault((x) => x.taskCategory.ID == category.ParentID);
            if (RootCategoryLabels.FirstOrDefault((x) => x.taskCategory.ID == category.ID) != null)
            {
                RemoveCategory(category);
            } else if(parent != null)
            {
                parent.RemoveCategory(category);
            }
        }
    }
}
