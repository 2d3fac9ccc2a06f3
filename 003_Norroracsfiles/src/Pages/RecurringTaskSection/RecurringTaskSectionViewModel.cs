/*
 * Keeps a bindable list of recurring-element view models in step with the selected timeline of the
 * profile that was active at construction. Drag-and-drop entry points never edit that list; they
 * publish request, move or creation events through the event aggregator. The list changes in the
 * Handle methods when matching events arrive, including NewTaskHoldersCreatedEvent, which this
 * class both publishes and handles. After a change of order, the 1-based Position strings are
 * renumbered. Subscription starts in the injecting constructor and ends in OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroRa.DragDrop;
using Stylet;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    public class RecurringTaskSectionViewModel : Screen, IHandle<NewTaskHoldersCreatedEvent>, IHandle<NewRecurringElementCreatedEvent>
        , IHandle<RecurringElementMovedEvent>, IHandle<TaskChangedEvent>, IHandle<DeleteRecurringElementEvent>
        , IHandle<DeleteTaskHolderEvent>, IHandle<DeletedTaskFoundInTimelineEvent>,
        IHandle<SelectedTimelineChangedEvent>
    {
        private IEventAggregator eventAggregator;
        ProfileManager profileManager;
        /// <summary>
        /// Cached once in the constructor; most handlers compare against this profile's selected
        /// timeline, while Handle(NewTaskHoldersCreatedEvent) reads profileManager.ActiveProfile
        /// afresh.
        /// </summary>
        Profile profile;
        public BindableCollection<RecurringElementViewModel> RecurringElements
        {
            get { return _recurringElements; }
            set { SetAndNotify(ref _recurringElements, value); }
        }
        private BindableCollection<RecurringElementViewModel> _recurringElements = new BindableCollection<RecurringElementViewModel>();

        IRecurringElementFactory recurringElementFactory;
        ITaskHolderFactory taskHolderFactory;

        /// <summary>
        /// Set only by the injecting constructor, with this view model as its target; the
        /// parameterless constructor leaves it and all dependency fields null.
        /// </summary>
        public RecurringSectionDropHandler DropHandler { get; set; }
        public RecurringSectionDragHandler DragHandler { get; set; } = new RecurringSectionDragHandler();

        public RecurringTaskSectionViewModel()
        {
        }

        public RecurringTaskSectionViewModel(ProfileManager profileManager, IEventAggregator eventAggregator, IRecurringElementFactory recurringElementFactory,
            ITaskHolderFactory taskHolderFactory)
        {
            DropHandler = new RecurringSectionDropHandler(this);
            this.eventAggregator = eventAggregator;
            // Subscribing registers every IHandle interface on this class, so all the Handle
            // methods below start receiving events from here on.
            this.eventAggregator.Subscribe(this);
            this.profileManager = profileManager;
            this.recurringElementFactory = recurringElementFactory;
            this.taskHolderFactory = taskHolderFactory;
            // The profile must be assigned before LoadFromSelectedTimeline, which reads
            // profile.TimelineManager.
            this.profile = this.profileManager.ActiveProfile;
            LoadFromSelectedTimeline();
        }

        /// <summary>
        /// Clears first, so a null selected timeline leaves the list empty rather than showing the
        /// previous timeline's elements.
        /// </summary>
        public void LoadFromSelectedTimeline()
        {
            RecurringElements.Clear();
            var timeline = profile.TimelineManager.SelectedTimeline;
            if (timeline == null) { return; }
            // View models are built in a separate list and added in one AddRange batch, then
            // numbered "1" to "n".
            var elementViewModels = new List<RecurringElementViewModel>();
            foreach(var element in timeline.RecurringElements)
            {
                var elementVM = recurringElementFactory.CreateRecurringElement();
                elementVM.SetRecurringElement(element);
                elementVM.InitiliazeActiveRecurringElement();
                elementViewModels.Add(elementVM);
            }
            RecurringElements.AddRange(elementViewModels);
            AssignRecurringElementPositions();
        }

        #region Add/Create From Drag & Drop
        /// <summary>
        /// An insertIndex of -1 means append; Handle(NewRecurringElementCreatedEvent) adds at the
        /// end in that case.
        /// </summary>
        public void CreateRecurringElementFromTaskLabel(TaskLabelViewModel task, int insertIndex = -1)
        {
            // request create from task
            eventAggregator.Publish(new RequestCreateRecurringElementEvent(new List<Models.Task> { task.Task },
                profile.TimelineManager.SelectedTimeline, profile, insertIndex));
        }

        public void CreateRecurringElementFromCategoryLabel(TaskCategoryLabelViewModel category, int insertIndex = -1)
        {
            // Unlike the add-to-element path, an empty category is not filtered out; the request
            // is published with an empty task list.
            eventAggregator.Publish(new RequestCreateRecurringElementEvent(category.taskCategory.Tasks.ToList(), profile.TimelineManager.SelectedTimeline, profile, insertIndex));
        }

        public void AddTaskHolderToRecurringElementFromTaskLabel(TaskLabelViewModel taskLabel, int elementIndex)
        {
            // An out-of-range index, such as a drop outside any element, is ignored silently.
            if (elementIndex < 0 || elementIndex >= RecurringElements.Count) { return; }
            var element = RecurringElements[elementIndex];
            if (element?.Element == null) { return; }

            // create task holder
            var taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), element.Element.ID, taskLabel.Task.ID, true, taskLabel.Task.DefaultLength, taskLabel.Task.IsStopwatch,
            taskLabel.Task.IsConfirmationRequiredAfterLengthElapsed, taskLabel.Task.IsContinuedAfterLengthElapsed, taskLabel.Task.IsNagDuringConfirmationEnabled, taskLabel.Task.IsCustomNagIntervalEnabled,
            taskLabel.Task.CustomNagInterval, taskLabel.Task.LogTaskHistory);
            taskHolder.SetTask(taskLabel.Task);
            taskHolder.SetParentContainer(element.Element);

            // add task holder to element
            eventAggregator.Publish(new NewTaskHoldersCreatedEvent(new List<TaskHolder> { taskHolder }, element.Element,
                profile.TimelineManager.SelectedTimeline, profile));
        }

        public void AddTaskHoldersToRecurringElementFromCategoryLabel(TaskCategoryLabelViewModel category, int elementIndex)
        {
            if (elementIndex < 0 || elementIndex >= RecurringElements.Count) { return; }
            var element = RecurringElements[elementIndex];
            if (element?.Element == null) { return; }
            // A category with no child tasks publishes nothing.
            if (category.ChildTasks.Count == 0) { return; }

            var newTaskHolders = new List<TaskHolder>();
            foreach(var taskLabel in category.ChildTasks)
            {
                // create task holder
                var taskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), element.Element.ID, taskLabel.Task.ID, true, taskLabel.Task.DefaultLength, taskLabel.Task.IsStopwatch,
                taskLabel.Task.IsConfirmationRequiredAfterLengthElapsed, taskLabel.Task.IsContinuedAfterLengthElapsed, taskLabel.Task.IsNagDuringConfirmationEnabled, taskLabel.Task.IsCustomNagIntervalEnabled,
                taskLabel.Task.CustomNagInterval, taskLabel.Task.LogTaskHistory);
                taskHolder.SetTask(taskLabel.Task);
                taskHolder.SetParentContainer(element.Element);
                newTaskHolders.Add(taskHolder);
            }

            // add task holder to element
            eventAggregator.Publish(new NewTaskHoldersCreatedEvent(newTaskHolders, element.Element,
                profile.TimelineManager.SelectedTimeline, profile));
        }

        /// <summary>
        /// No range check on insertIndex here; it is passed through as given.
        /// </summary>
        public void CreateRecurringElementFromTaskHolder(TaskHolderViewModel taskHolder, int insertIndex)
        {
            // request create from task holders
            eventAggregator.Publish(new RequestCreateRecurringElementFromTaskHoldersEvent(new List<TaskHolder> { taskHolder.TaskHolder },
                profile.TimelineManager.SelectedTimeline, profile, insertIndex));
        }

        public void AddTaskHoldersToRecurringElementFromTaskHolder(TaskHolderViewModel taskHolder, int elementIndex)
        {
            if (elementIndex < 0 || elementIndex >= RecurringElements.Count) { return; }

            // Moves the existing model holder instead of creating a new one; the view models are
            // not touched here.
            eventAggregator.Publish(new MoveTaskHoldersEvent(new List<TaskHolder> { taskHolder.TaskHolder }, RecurringElements[elementIndex].Element,
                profile.TimelineManager.SelectedTimeline, profile));
        }
        #endregion

        #region Move Via Drag & Drop
        /// <summary>
        /// newIndex is a gap position counted before removal, so dropping at an element's own index
        /// or the gap just after it would leave the order unchanged. Example: an element at index 2
        /// dropped at 2 or 3 publishes nothing.
        /// </summary>
        public void MoveRecurringElement(RecurringElementViewModel recurringElement, int newIndex)
        {
            var oldIndex = RecurringElements.IndexOf(recurringElement);
            if (newIndex == oldIndex || newIndex == oldIndex + 1) { return; }
            eventAggregator.Publish(new MoveRecurringElementEvent(recurringElement.Element, profile.TimelineManager.SelectedTimeline, newIndex, profile));
        }
        #endregion

        protected override void OnClose()
        {
            base.OnClose();
            // Unsubscribing stops a closed screen from reacting to events for a timeline it no
            // longer shows.
            eventAggregator.Unsubscribe(this);
        }

        public void AssignRecurringElementPositions()
        {
            for (int i = 0; i < RecurringElements.Count; i++)
            {
                // Positions are 1-based strings, so index 0 shows "1".
                RecurringElements[i].Position = (i+1).ToString();
            }
        }

        #region Handlers
        public void Handle(NewTaskHoldersCreatedEvent message)
        {
            var activeTimeline = profileManager.ActiveProfile.TimelineManager.SelectedTimeline;
            if (activeTimeline == null) { return; }
            // Events for timelines other than the selected one are dropped by ID comparison.
            if (activeTimeline.ID != message.timeline.ID) {
                return;
            }
            // Holders created for other kinds of parent container are ignored; only recurring
            // elements are matched here, by ID.
            if (message.parentContainer is RecurringElement)
            {
                var recurringElement = RecurringElements.FirstOrDefault(x => x.Element.ID == message.parentContainer.ID);
                if (recurringElement != null)
                {
                    foreach(var taskHolder in message.taskHolders)
                    {
                        var taskHolderViewModel = taskHolderFactory.CreateTaskHolder();
                        taskHolderViewModel.SetTaskHolder(taskHolder);
                        recurringElement.AddTaskHolderViewModel(taskHolderViewModel);
                    }
                }
            }
        }

        public void Handle(NewRecurringElementCreatedEvent message)
        {
            // The view model is built before the timeline check, so for another timeline it is
            // created and then discarded.
            var newElement = recurringElementFactory.CreateRecurringElement();
            newElement.SetRecurringElement(message.recurringElement);
            newElement.InitiliazeActiveRecurringElement();
            // Compares timelines by reference, where other handlers compare IDs.
            if (profile.TimelineManager.SelectedTimeline == message.timeline)
            {
                if (message.insertIndex == -1) {
                    RecurringElements.Add(newElement);
                    newElement.Position = RecurringElements.Count.ToString();
                }
                else {
                    // Insert then renumber from the insert point on. Example: inserting at 1 into
                    // three items gives the new one "2" and the two that follow "3" and "4";
                    // earlier positions stay as they are.
                    RecurringElements.Insert(message.insertIndex, newElement);
                    newElement.Position = (message.insertIndex+1).ToString();
                    // reassign positions(its easy enough to just reassign to all the following timelineElements)
                    for(var i = message.insertIndex+1; i < RecurringElements.Count; i++)
                    {
                        RecurringElements[i].Position = (i+1).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Task holders are matched by task ID across every element, so one task shared by several
        /// elements refreshes all of them.
        /// </summary>
        public void Handle(TaskChangedEvent message)
        {
            // task labels will be refreshed from the timeline tool screen, now we must refresh all task holders with the same task
            foreach(var element in RecurringElements)
            {
                foreach(var holder in element.TaskHolders)
                {
                    if (holder.TaskHolder.Task.ID == message.task.ID)
                    {
                        holder.RefreshTask();
                    }
                }
            }
        }

        public void Handle(DeleteRecurringElementEvent message)
        {
            // Matches by reference to the model element, not by ID.
            var element = RecurringElements.FirstOrDefault(e => e.Element == message.recurringElement);
            if (element != null)
            {
                int removeIndex = RecurringElements.IndexOf(element);
                RecurringElements.Remove(element);
                // reassign positions
                if (removeIndex >= 0)
                {
                    // Only elements after the removed one shift. Example: removing index 1 of four
                    // renumbers the two later items to "2" and "3".
                    for(int i = removeIndex; i < RecurringElements.Count; i++)
                    {
                        RecurringElements[i].Position = (i + 1).ToString();
                    }
                }
            }
        }

        public void Handle(DeleteTaskHolderEvent message)
        {
            // Deletions from other container kinds are ignored; the element is matched by
            // reference and the holder by ID.
            if (!(message.parentContainer is RecurringElement)) { return; }
            var element = RecurringElements.FirstOrDefault(e => e.Element == message.parentContainer);
            if (element != null)
            {
                var taskHolder = element.TaskHolders.FirstOrDefault(h => h.TaskHolder.ID == message.taskHolder.ID);
                if (taskHolder != null)
                {
                    element.RemoveTaskHolderViewModel(taskHolder);
                }
            }
        }

        public void Handle(DeletedTaskFoundInTimelineEvent message)
        {
            if (message.timeline != profile.TimelineManager.SelectedTimeline)
            {
                return;
            }
            // Both loops run backwards so removals do not shift the indices still to be visited.
            for (int i = RecurringElements.Count - 1; i >= 0; i--)
            { 
                for (int j = RecurringElements[i].TaskHolders.Count - 1; j >= 0; j--)
                {
                    var taskHolder = RecurringElements[i].TaskHolders[j];
                    if (taskHolder.TaskHolder.Task.ID == message.task.ID)
                    {
                        // An element whose only holder uses the deleted task is removed entirely
                        // rather than left empty. When that happens, j is already 0, so the inner
                        // loop ends.
                        if (RecurringElements[i].TaskHolders.Count == 1) {
                            RecurringElements.Remove(RecurringElements[i]);
                        } else {
                            RecurringElements[i].RemoveTaskHolderViewModel(taskHolder);
                        }
                    }
                }
            }
            // reassign positions
            AssignRecurringElementPositions();
        }

        public void Handle(RecurringElementMovedEvent message)
        {
            if (profile.TimelineManager.SelectedTimeline.ID != message.timeline.ID) { return; }
            var elementVM = RecurringElements.FirstOrDefault(x => x.Element.ID == message.recurringElement.ID);
            if (elementVM == null) { return; }
            // remove and insert element
            var oldIndex = RecurringElements.IndexOf(elementVM);
            RecurringElements.RemoveAt(oldIndex);
            // newIndex counts positions before removal, so after RemoveAt a downward move lands
            // one slot earlier. Example: with five items, oldIndex 1 and newIndex 4 remove the
            // item and insert it at 3.
            var adjustedIndex = message.newIndex;
            if (adjustedIndex > oldIndex)
            {
                adjustedIndex--;
            }
            RecurringElements.Insert(adjustedIndex, elementVM);
            // reassign positions
            AssignRecurringElementPositions();
        }

        public void Handle(SelectedTimelineChangedEvent message)
        {
            // A timeline switch rebuilds every view model rather than patching the list.
            LoadFromSelectedTimeline();
        }
        #endregion
    }
}
