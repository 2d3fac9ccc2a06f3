/*
 * Shows the active profile's timelines in a sorted list and loads the selected timeline's main
 * elements into view models numbered from 1. Most user commands only publish request events on the
 * event aggregator, and the Handle methods update the lists when the resulting events arrive. This
 * instance subscribes to itself, so it also handles the events it publishes. SelectedTimeline
 * drives the loading, and IsInitialized stops option edits from being published while a timeline
 * loads. The pause/resume button state is recomputed from the timeline player manager whenever
 * players start, stop, pause or settings change.
 */
using GongSolutions.Wpf.DragDrop;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using NorroRa.DragDrop;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
    /// <summary>
    /// Every IHandle interface listed here is served by one Handle overload in the Events region,
    /// active once the full constructor has subscribed this instance.
    /// </summary>
    public class TimelineSectionViewModel : Screen, IHandle<NewTimelineCreatedEvent>, IHandle<TimelineNameChangedEvent>, IHandle<DeleteTimelineEvent>,
                                                                                        IHandle<NewTimelineElementCreatedEvent>, IHandle<TaskChangedEvent>,
                                                                                        IHandle<DeleteTimelineElementEvent>, IHandle<DeleteTaskHolderEvent>,
                                                                                        IHandle<DeletedTaskFoundInTimelineEvent>, IHandle<NewTaskHoldersCreatedEvent>,
                                                                                        IHandle<TimelineElementMovedEvent>, IHandle<RequestStartTimelineFromTimelineElementEvent>,
                                                                                        IHandle<GlobalSettingsChangedEvent>, IHandle<TimelinePlayerPausedChangedEvent>,
                                                                                        IHandle<TimelinePlayerStartedEvent>, IHandle<TimelinePlayerStoppedEvent>
    {
        #region Properties
        /// <summary>
        /// The constructor hooks DelayedLengthChanged on this holder, so changes reach
        /// OnDefaultNagIntervalChanged, which writes the length in seconds into the selected
        /// timeline.
        /// </summary>
        private TimeLengthHolderDelayed _defaultNagInterval = new TimeLengthHolderDelayed(0, 0.2f);
        public TimeLengthHolderDelayed DefaultNagIntervalLengthHolder
        {
            get { return _defaultNagInterval; }
            set
            {
                SetAndNotify(ref _defaultNagInterval, value);
            }
        }

        private bool _repeatTimelineOnComplete;
        public bool RepeatTimelineOnComplete
        {
            get { return _repeatTimelineOnComplete; }
            set
            {
                SetAndNotify(ref _repeatTimelineOnComplete, value);

                // Runs on every assignment, even an unchanged one; OnRepeatTimelineChanged
                // compares with the model before writing anything, so repeated sets publish
                // nothing.
                OnRepeatTimelineChanged();
            }
        }

        private bool _showPauseResumeButton;
        public bool ShowPauseResumeButton
        {
            get { return _showPauseResumeButton; }
            set
            {
                SetAndNotify(ref _showPauseResumeButton, value);
            }
        }

        private bool _isTimelinePaused;
        public bool IsTimelinePaused
        {
            get { return _isTimelinePaused; }
            set
            {
                SetAndNotify(ref _isTimelinePaused, value);
            }
        }

        /// <summary>
        /// Reads the manager's active profile each time it is used, unlike the public profile
        /// property, which is captured once in the constructor; only StartTimeline and
        /// StartTimelineFromElement use this one.
        /// </summary>
        private Profile _profile => profileManager.ActiveProfile;

        /// <summary>
        /// A separate list filled from the profile's TimelineManager at startup and kept in step
        /// only by the create, rename and delete handlers below.
        /// </summary>
        public BindableCollection<Timeline> Timelines { get; set; } = new BindableCollection<Timeline>();
        private BindableCollection<TimelineElementViewModel> _timelineElements = new BindableCollection<TimelineElementViewModel>();
        public BindableCollection<TimelineElementViewModel> TimelineElements
        {
            get { return _timelineElements; }
            set
            {
                SetAndNotify(ref _timelineElements, value);
            }
        }

        /// <summary>
        /// Created in InitializeTimelineSection with TimelineElements as its Source, giving the
        /// view a collection view over the element view models.
        /// </summary>
        public CollectionViewSource ViewableTimelineElements { get; set; }

        private Timeline _selectedTimeline;
        public Timeline SelectedTimeline
        {
            get { return _selectedTimeline; }
            set 
            {
                // Stylet's SetAndNotify returns true only when the value actually changes, so
                // assigning the already selected timeline does not reload its elements.
                if (SetAndNotify(ref _selectedTimeline, value))
                {
                    OnSelectedTimelineChanged();
                }
            }
        }

        /// <summary>
        /// Set to false while LoadSelectedTimeline copies the model's options into the bound
        /// properties, so those writes do not publish TimelineOptionsChangedEvent; true again once
        /// loading ends.
        /// </summary>
        public bool IsInitialized { get; set; }
        public TimelineDragHandler DragHandler { get; set; } = new TimelineDragHandler();
        public TimelineDropHandler DropHandler { get; set; }

        /// <summary>
        /// Captured from ProfileManager.ActiveProfile in the constructor and used for most
        /// published events and the stop/pause/resume-all commands.
        /// </summary>
        public Profile profile { get; set; }
        #endregion

        private IWindowManager windowManager;
        private IEventAggregator eventAggregator;
        private ProfileManager profileManager;
        private TimelinePlayerManager timelinePlayerManager;
        private TimelineVisualizerManager timelineVisualizerManager;
        private GlobalSettingsManager globalSettingsManager;

        private IConfirmationDialogFactory confirmationDialogFactory;
        private ITimelineCreationDialogFactory timelineCreationDialogFactory;
        private ITimelineElementFactory timelineElementFactory;
        private ITaskHolderFactory taskHolderFactory;

        /// <summary>
        /// Leaves every dependency null and builds no lists; only the full constructor initializes
        /// the section.
        /// </summary>
        public TimelineSectionViewModel()
        {
        }

        public TimelineSectionViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, ProfileManager profileManager, TimelinePlayerManager timelinePlayerManager,
                                            TimelineVisualizerManager timelineVisualizerManager, GlobalSettingsManager globalSettingsManager, 
                                            ITimelineCreationDialogFactory timelineCreationDialogFactory, ITimelineElementFactory timelineElementFactory, 
                                            IConfirmationDialogFactory confirmationDialogFactory, ITaskHolderFactory taskHolderFactory)
        {
            // The drop handler receives this view model at construction; the drag handler needs no
            // reference and is created inline.
            DropHandler = new TimelineDropHandler(this);

            this.windowManager = windowManager;
            this.eventAggregator = eventAggregator;
            // Subscribing happens before InitializeTimelineSection so the handlers are live once
            // this instance starts publishing its own events.
            this.eventAggregator.Subscribe(this);
            this.profileManager = profileManager;
            this.timelinePlayerManager = timelinePlayerManager;
            this.timelineVisualizerManager = timelineVisualizerManager;
            this.globalSettingsManager = globalSettingsManager;

            this.confirmationDialogFactory = confirmationDialogFactory;
            this.timelineCreationDialogFactory = timelineCreationDialogFactory;
            this.timelineElementFactory = timelineElementFactory;
            this.taskHolderFactory = taskHolderFactory;

            this.profile = profileManager.ActiveProfile;
            // Hooked before InitializeTimelineSection, whose timeline load calls SetLength on this
            // holder.
            DefaultNagIntervalLengthHolder.DelayedLengthChanged += OnDefaultNagIntervalChanged;

            // Must run last: it reads profile, the player and settings managers and the element
            // factory, all assigned above.
            InitializeTimelineSection();
        }

        private void InitializeTimelineSection()
        {
            // The view source is created before the timelines are loaded, so the element view
            // models added later appear through it.
            ViewableTimelineElements = new CollectionViewSource();
            ViewableTimelineElements.Source = TimelineElements;

            this.Timelines.AddRange(profile.TimelineManager.Timelines);
            SortTimelines();

            // Restores the selection saved in the profile settings; if that ID matches no
            // timeline, the first one after natural sorting is chosen, and with no timelines the
            // selection stays null and the element list stays empty.
            var selectedTimeline = this.Timelines.FirstOrDefault(x => x.ID == this.profile.Settings.SelectedTimelineID);

            if (selectedTimeline != null)
            {
                this.SelectedTimeline = selectedTimeline;
            }
            else if (Timelines.Count > 0)
                this.SelectedTimeline = this.Timelines[0];

            RefreshPlayButtonState();

            // Published only after the selection and button state are set up, so receivers see a
            // fully loaded section.
            eventAggregator.Publish(new TimelineSectionInitializedEvent(this));
        }

        /// <summary>
        /// The pause/resume button appears only if multiple timelines may not run at once and the
        /// selected timeline's player exists and is not stopped; with
        /// AllowStartingMultipleTimelines true it is always hidden. When no player exists
        /// IsTimelinePaused keeps its previous value.
        /// </summary>
        private void RefreshPlayButtonState()
        {
            if (this.timelinePlayerManager.TryGetTimelinePlayer(SelectedTimeline, out TimelinePlayer timelinePlayer))
            {
                this.ShowPauseResumeButton = !this.globalSettingsManager.Settings.AllowStartingMultipleTimelines &&
                                                !timelinePlayer.IsTimelineStopped;
                this.IsTimelinePaused = timelinePlayer.IsTimelinePaused;
            }
            else
                this.ShowPauseResumeButton = false;
        }

        /// <summary>
        /// Flips the selected timeline's player between paused and running; with no player for the
        /// selection nothing happens. Button state is not refreshed here but in the
        /// TimelinePlayerPausedChangedEvent handler.
        /// </summary>
        public void TogglePause()
        {
            if (this.timelinePlayerManager.TryGetTimelinePlayer(SelectedTimeline, out TimelinePlayer timelinePlayer))
            {
                if (timelinePlayer.IsTimelinePaused)
                    this.timelinePlayerManager.ResumeTimeline(this.SelectedTimeline);
                else
                    this.timelinePlayerManager.PauseTimeline(this.SelectedTimeline);
            }
        }

        protected override void OnClose()
        {
            // Both subscriptions made in the constructor are removed, so a closed section no
            // longer reacts to nag interval changes or aggregator events.
            DefaultNagIntervalLengthHolder.DelayedLengthChanged -= OnDefaultNagIntervalChanged;
            eventAggregator.Unsubscribe(this);
            base.OnClose();
        }

        private void OnLoaded()
        {

        }

        /// <summary>
        /// Copies the bound checkbox value into the selected timeline only when it differs, so
        /// loading a timeline, which sets the property from the model, leaves the model untouched
        /// and publishes nothing.
        /// </summary>
        public void OnRepeatTimelineChanged()
        {
            if (SelectedTimeline == null)
                return;

            if (SelectedTimeline.RepeatTimelineOnComplete != RepeatTimelineOnComplete)
            {
                SelectedTimeline.RepeatTimelineOnComplete = RepeatTimelineOnComplete;

                OnSelectedTimelineOptionsChanged();
            }
        }

        /// <summary>
        /// Converts the holder's length to whole seconds and writes it to the model only when it
        /// differs from the stored DefaultNagInterval.
        /// </summary>
        public void OnDefaultNagIntervalChanged()
        {
            if (SelectedTimeline == null)
                return;

            int nagInterval = DefaultNagIntervalLengthHolder.GetLengthInSeconds();

            if (SelectedTimeline.DefaultNagInterval != nagInterval)
            {
                SelectedTimeline.DefaultNagInterval = nagInterval;
                OnSelectedTimelineOptionsChanged();
            }
        }

        private void OnSelectedTimelineOptionsChanged()
        {
            // Suppresses publishing while LoadSelectedTimeline is syncing option properties from
            // the model.
            if (!IsInitialized)
                return;

            // Sends the changed timeline together with the captured profile.
            eventAggregator.Publish(new TimelineOptionsChangedEvent(SelectedTimeline, profile));
        }

        public void LoadSelectedTimeline()
        {
            // Cleared before the null check, so deselecting every timeline leaves an empty element
            // list.
            TimelineElements.Clear();

            if (SelectedTimeline == null)
                return;

            IsInitialized = false;

            // Element view models are collected first and added in one AddRange, so the bound
            // collection is updated as a batch instead of once per element.
            List<TimelineElementViewModel> elements = new List<TimelineElementViewModel>();

            foreach (TimelineElement element in SelectedTimeline?.MainElements)
            {
                // Each view model comes from the factory, is bound to its model element and is
                // then initialized, in that order.
                TimelineElementViewModel timelineElement = timelineElementFactory.CreateTimelineElement();
                timelineElement.SetTimelineElement(element);
                timelineElement.InitiliazeActiveTimelineElement();
                elements.Add(timelineElement);
            }

            TimelineElements.AddRange(elements);
            AssignTimelineElementPositions();

            // These two writes run while IsInitialized is false, so copying the model's options
            // into the controls does not publish an options-changed event.
            RepeatTimelineOnComplete = SelectedTimeline.RepeatTimelineOnComplete;
            DefaultNagIntervalLengthHolder.SetLength(SelectedTimeline.DefaultNagInterval);

            IsInitialized = true;
        }

        /// <summary>
        /// Positions are 1-based strings taken from list order: the element at index 0 shows "1",
        /// the one at index 4 shows "5".
        /// </summary>
        public void AssignTimelineElementPositions()
        {
            for (int i = 0; i < TimelineElements.Count; i++)
            {
                TimelineElements[i].Position = (i + 1).ToString();
            }
        }

        #region Commands
        public void CreateNewTimeline()
        {
            TimelineCreationDialogViewModel newTimeline = timelineCreationDialogFactory.CreateTimelineCreationDialogViewModel();
            // The opened event and the closed event below bracket the modal dialog; the closed
            // event is published whether the dialog was confirmed or cancelled.
            eventAggregator.Publish(new ModalWindowOpenedEvent(newTimeline, this));

            bool? result = this.windowManager.ShowDialog(newTimeline);

            if (result == true)
            {
                // The ID is a new GUID in "N" format, 32 hex digits without hyphens. The timeline
                // is not added here: Handle(NewTimelineCreatedEvent) on this same instance adds,
                // sorts and selects it.
                Timeline newTimelineModel = new Timeline(Guid.NewGuid().ToString("N"), newTimeline.Name);

                this.eventAggregator.Publish(new NewTimelineCreatedEvent(newTimelineModel));
            }
            eventAggregator.Publish(new ModalWindowClosedEvent(newTimeline, this));
        }

        public void EditSelectedTimeline()
        {
            if (SelectedTimeline == null)
                return;

            TimelineCreationDialogViewModel timelineCreationDialogViewModel = timelineCreationDialogFactory.CreateTimelineCreationDialogViewModel();
            // The dialog is prefilled from the selected timeline before it is shown.
            timelineCreationDialogViewModel.EditTimeline(SelectedTimeline);
            eventAggregator.Publish(new ModalWindowOpenedEvent(timelineCreationDialogViewModel, this));

            bool? result = this.windowManager.ShowDialog(timelineCreationDialogViewModel);

            if (result == true)
            {
                Timeline modifiedTimeline = SelectedTimeline;

                // The model is renamed in place; the TimelineNameChangedEvent that follows makes
                // this view model re-sort its list.
                modifiedTimeline.Name = timelineCreationDialogViewModel.Name;

                this.eventAggregator.Publish(new TimelineNameChangedEvent(modifiedTimeline));
            }
            eventAggregator.Publish(new ModalWindowClosedEvent(timelineCreationDialogViewModel, this));
        }

        public void DeleteSelectedTimeline()
        {
            if (SelectedTimeline == null)
                return;

            ConfirmationDialogViewModel newDialog = confirmationDialogFactory.CreateConfirmationDialog();
            newDialog.Title = "Delete Timeline";
            newDialog.MessageHeader = "Are you sure you want to delete this timeline?";
            newDialog.Message = SelectedTimeline.Name;
            newDialog.ConfirmButtonText = "Delete Timeline";
            eventAggregator.Publish(new ModalWindowOpenedEvent(newDialog, this));

            bool? result = this.windowManager.ShowDialog(newDialog);

            if (result == true)
            {
                // Removal happens in Handle(DeleteTimelineEvent), which also chooses the next
                // selection.
                this.eventAggregator.Publish(new DeleteTimelineEvent(SelectedTimeline));
            }
            eventAggregator.Publish(new ModalWindowClosedEvent(newDialog, this));
        }

        public void SortTimelines()
        {
            // Rebuilds the collection rather than sorting in place: the current items are copied,
            // the list is cleared and refilled ordered by name through NaturalComparer.
            var oldTimelines = Timelines.ToList();
            Timelines.Clear();

            Timelines.AddRange(oldTimelines.OrderBy(x => x.Name, new NaturalComparer()).ToList());
        }

        private void OnSelectedTimelineChanged()
        {
            LoadSelectedTimeline();

            // The request to store the selection is published only when the ID differs from the
            // saved one, so restoring the saved timeline at startup publishes nothing.
            if (SelectedTimeline != null && profile.Settings.SelectedTimelineID != SelectedTimeline.ID)
                eventAggregator.Publish(new RequestSelectedTimelineChangeEvent(SelectedTimeline, this.profile));

            RefreshPlayButtonState();
        }

        public void StartTimeline()
        {
            // Nothing starts unless TimelinePlayer.CanPlayTimeline accepts the selected timeline;
            // a started player is handed straight to the visualizer manager.
            if (TimelinePlayer.CanPlayTimeline(this.SelectedTimeline))
            {
                var newPlayer = timelinePlayerManager.StartTimeline(this._profile, SelectedTimeline);
                this.timelineVisualizerManager.ShowTimelinePlayer(newPlayer);
            }
        }

        /// <summary>
        /// Same as StartTimeline, but the player is started from the given element.
        /// </summary>
        public void StartTimelineFromElement(TimelineElement element)
        {
            if (TimelinePlayer.CanPlayTimeline(this.SelectedTimeline))
            {
                var newTimelinePlayer = this.timelinePlayerManager.StartTimeline(this._profile, this.SelectedTimeline, element);
                this.timelineVisualizerManager.ShowTimelinePlayer(newTimelinePlayer);
            }
        }

        /// <summary>
        /// An insertIndex of -1 asks for the new element to be appended;
        /// Handle(NewTimelineElementCreatedEvent) treats -1 as append.
        /// </summary>
        public void CreateTimelineElementFromTaskLabel(TaskLabelViewModel task, int insertIndex = -1)
        {
            eventAggregator.Publish(new RequestCreateTimelineElementEvent(new List<Task>() { task.Task }, this.SelectedTimeline, this.profile, insertIndex));
        }

        public void CreateTimelineElementFromCategoryLabel(TaskCategoryLabelViewModel category, int insertIndex = -1)
        {
            // Every task in the category goes into one request, taken from the model's Tasks list;
            // an empty category is still published.
            eventAggregator.Publish(new RequestCreateTimelineElementEvent(category.taskCategory.Tasks.ToList(), this.SelectedTimeline, this.profile, insertIndex));
        }

        public void AddTaskHolderToTimelineElementFromTaskLabel(TaskLabelViewModel taskLabel, int timelineElementIndex)
        {
            // An out-of-range element index is ignored silently.
            if (timelineElementIndex < 0 || timelineElementIndex >= TimelineElements.Count)
                return;

            TimelineElementViewModel timelineElementViewModel = this.TimelineElements[timelineElementIndex];

            if (timelineElementViewModel?.Element == null)
                return;

            // The new holder copies the task's default length, stopwatch, confirmation, nag and
            // history settings, so later changes to the task's defaults do not alter it. It is
            // attached to the element only through the published event, handled by
            // Handle(NewTaskHoldersCreatedEvent).
            TaskHolder newTaskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), timelineElementViewModel.Element.ID, taskLabel.Task.ID, true,
                                                taskLabel.Task.DefaultLength, taskLabel.Task.IsStopwatch, taskLabel.Task.IsConfirmationRequiredAfterLengthElapsed,
                                                taskLabel.Task.IsContinuedAfterLengthElapsed, taskLabel.Task.IsNagDuringConfirmationEnabled,
                                                taskLabel.Task.IsCustomNagIntervalEnabled, taskLabel.Task.CustomNagInterval, taskLabel.Task.LogTaskHistory);
            newTaskHolder.SetTask(taskLabel.Task);
            newTaskHolder.SetParentContainer(timelineElementViewModel.Element);

            this.eventAggregator.Publish(new NewTaskHoldersCreatedEvent(new List<TaskHolder>() { newTaskHolder }, timelineElementViewModel.Element, SelectedTimeline, this.profile));
        }

        /// <summary>
        /// Unlike CreateTimelineElementFromCategoryLabel, this reads the category's ChildTasks
        /// labels and returns without publishing when there are none.
        /// </summary>
        public void AddTaskHoldersToTimelineElementFromCategoryLabel(TaskCategoryLabelViewModel category, int timelineElementIndex)
        {
            if (timelineElementIndex < 0 || timelineElementIndex >= TimelineElements.Count)
                return;

            TimelineElementViewModel timelineElementViewModel = this.TimelineElements[timelineElementIndex];

            if (timelineElementViewModel?.Element == null)
                return;

            if (category.ChildTasks.Count == 0)
                return;

            List<TaskHolder> taskHolders = new List<TaskHolder>();

            foreach (TaskLabelViewModel taskLabelViewModel in category.ChildTasks)
            {
                TaskHolder newTaskHolder = new TaskHolder(Guid.NewGuid().ToString("N"), timelineElementViewModel.Element.ID, taskLabelViewModel.Task.ID, true,
                                                    taskLabelViewModel.Task.DefaultLength, taskLabelViewModel.Task.IsStopwatch,
                                                    taskLabelViewModel.Task.IsConfirmationRequiredAfterLengthElapsed, taskLabelViewModel.Task.IsContinuedAfterLengthElapsed,
                                                    taskLabelViewModel.Task.IsNagDuringConfirmationEnabled, taskLabelViewModel.Task.IsCustomNagIntervalEnabled,
                                                    taskLabelViewModel.Task.CustomNagInterval, taskLabelViewModel.Task.LogTaskHistory);
                newTaskHolder.SetTask(taskLabelViewModel.Task);
                newTaskHolder.SetParentContainer(timelineElementViewModel.Element);

                taskHolders.Add(newTaskHolder);
            }

            // All holders of the category go out in one event for the target element.
            this.eventAggregator.Publish(new NewTaskHoldersCreatedEvent(taskHolders, timelineElementViewModel.Element, SelectedTimeline, this.profile));
        }

        public void CreateTimelineElementFromTaskHolder(TaskHolderViewModel taskHolder, int insertIndex)
        {
            eventAggregator.Publish(new RequestCreateTimelineElementFromTaskHoldersEvent(new List<TaskHolder>() { taskHolder.TaskHolder }, this.SelectedTimeline, this.profile, insertIndex));
        }

        /// <summary>
        /// Publishes a move of the existing holder into the element at the given index rather than
        /// creating a copy.
        /// </summary>
        public void AddTaskHoldersToTimelineElementFromTaskHolder(TaskHolderViewModel taskHolder, int timelineElementIndex)
        {
            if (timelineElementIndex < 0 || timelineElementIndex >= TimelineElements.Count)
                return;

            TimelineElementViewModel timelineElementViewModel = this.TimelineElements[timelineElementIndex];

            eventAggregator.Publish(new MoveTaskHoldersEvent(new List<TaskHolder>() { taskHolder.TaskHolder }, timelineElementViewModel.Element, 
                                                                                            this.SelectedTimeline, this.profile));
        }

        /// <summary>
        /// newIndex is an insertion slot in front of the element at that index; slots oldIndex and
        /// oldIndex + 1 sit on either side of the element itself, so no move is published. For an
        /// element at index 2, dropping at 2 or 3 changes nothing.
        /// </summary>
        public void MoveTimelineElement(TimelineElementViewModel timelineElement, int newIndex)
        {
            int oldIndex = TimelineElements.IndexOf(timelineElement);

            if (newIndex == oldIndex || newIndex == oldIndex + 1)
                return;

            eventAggregator.Publish(new MoveTimelineElementEvent(timelineElement.Element, SelectedTimeline, newIndex, this.profile));
        }

        public void StopTimelines()
        {
            // Acts on every player of the captured profile, not only the selected timeline, then
            // recomputes the button state.
            this.timelinePlayerManager.StopAllTimelines(this.profile);
            RefreshPlayButtonState();
        }

        public void ResumeTimelines()
        {
            this.timelinePlayerManager.ResumeAllTimelines(this.profile);
            RefreshPlayButtonState();
        }

        public void PauseTimelines()
        {
            this.timelinePlayerManager.PauseAllTimelines(this.profile);
            RefreshPlayButtonState();
        }

        #endregion
        #region Events

        public void Handle(NewTimelineCreatedEvent message)
        {
            // Adding, re-sorting and then selecting the new timeline triggers its load and a
            // request to store the new selection.
            this.Timelines.Add(message.timeline);
            SortTimelines();
            SelectedTimeline = message.timeline;
        }

        public void Handle(TimelineNameChangedEvent message)
        {
            // Only timelines present in this list are handled.
            if (!Timelines.Contains(message.timeline))
                return;

            // The rename may change the sort order; reassigning the same instance afterwards does
            // not reload its elements because SetAndNotify sees no change.
            SortTimelines();
            SelectedTimeline = message.timeline;
        }

        public void Handle(DeleteTimelineEvent message)
        {
            if (!Timelines.Contains(message.timeline))
                return;

            // The index is taken before removal so the neighbour can be chosen: the timeline that
            // moved into that slot, or the previous one if the last was removed. With three
            // timelines, deleting index 2 leaves a count of 2, so index 1 is selected.
            int index = Timelines.IndexOf(message.timeline);
            Timelines.Remove(message.timeline);

            if (Timelines.Count > 0)
            {
                if (index < Timelines.Count)
                    SelectedTimeline = Timelines[index];
                else
                    SelectedTimeline = Timelines[index - 1];
            }
            else
                SelectedTimeline = null;
        }

        public void Handle(NewTimelineElementCreatedEvent message)
        {
            // The view model is built before the timeline check and simply dropped when the
            // element belongs to another timeline.
            TimelineElementViewModel newTimelineElement = timelineElementFactory.CreateTimelineElement();
            newTimelineElement.SetTimelineElement(message.timelineElement);
            newTimelineElement.InitiliazeActiveTimelineElement();

            if (message.timeline == SelectedTimeline)
            {
                if (message.insertIndex == -1)
                {
                    TimelineElements.Add(newTimelineElement);
                    newTimelineElement.Position = TimelineElements.Count.ToString();
                }
                else
                {
                    // Insertion shifts the later elements down by one, so they are renumbered from
                    // insertIndex + 1; with three elements and insertIndex 1, the new one shows
                    // "2" and the two after it "3" and "4".
                    TimelineElements.Insert(message.insertIndex, newTimelineElement);
                    newTimelineElement.Position = (message.insertIndex + 1).ToString();
                    for (int i = message.insertIndex + 1; i < TimelineElements.Count; ++i)
                        TimelineElements[i].Position = (i + 1).ToString();
                }
            }
        }

        public void Handle(TaskChangedEvent message)
        {
            // Every task holder showing the changed task, matched by ID, refreshes its task data;
            // only the loaded timeline's elements are searched.
            foreach (TimelineElementViewModel timelineElement in TimelineElements)
            {
                foreach(TaskHolderViewModel taskHolderViewModel in timelineElement.TaskHolders)
                {
                    if (taskHolderViewModel.TaskHolder.Task.ID == message.task.ID)
                        taskHolderViewModel.RefreshTask();
                }
            }
        }

        public void Handle(DeleteTimelineElementEvent message)
        {
            // Matched by model reference; an element not shown here is ignored.
            TimelineElementViewModel vm = TimelineElements.FirstOrDefault(e => e.Element == message.timelineElement);

            if (vm != null)
            {
                int index = TimelineElements.IndexOf(vm);
                TimelineElements.Remove(vm);

                if (index >= 0) // Reset positions of subsequent TimelineElements if one is deleted
                { 
                    for (var i = index; i < TimelineElements.Count; ++i)
                        TimelineElements[i].Position = (i+1).ToString();
                }
            }
        }

        public void Handle(DeleteTaskHolderEvent message)
        {
            // Only holders whose parent is a timeline element are handled here.
            if (!(message.parentContainer is TimelineElement))
                return;

            TimelineElementViewModel teVm = TimelineElements.FirstOrDefault(e => e.Element == message.parentContainer);

            if (teVm != null)
            {
                // The holder is matched by ID within its parent element's view model.
                TaskHolderViewModel thVm = teVm.TaskHolders.FirstOrDefault(h => h.TaskHolder.ID == message.taskHolder.ID);

                if (thVm != null)
                    teVm.RemoveTaskHolderViewModel(thVm);
            }
        }

        public void Handle(DeletedTaskFoundInTimelineEvent message)
        {
            // Only the loaded timeline is cleaned; events for other timelines are ignored.
            if (message.timeline != SelectedTimeline)
                return;

            // Both loops run backwards so removing an element or holder does not shift the indices
            // still to be visited.
            for (var z = TimelineElements.Count - 1; z >= 0; --z)
            {
                for (var i = TimelineElements[z].TaskHolders.Count - 1; i >= 0; --i)
                {
                    TaskHolderViewModel taskHolderVm = TimelineElements[z].TaskHolders[i];
                    if (taskHolderVm.TaskHolder.Task.ID == message.task.ID)
                    {
                        // An element whose only holder uses the deleted task is removed entirely
                        // rather than left empty.
                        if (TimelineElements[z].TaskHolders.Count == 1)
                            TimelineElements.Remove(TimelineElements[z]);
                        else
                            TimelineElements[z].RemoveTaskHolderViewModel(taskHolderVm);
                    }
                }
            }

            // Removed elements leave gaps in numbering, so every position is recomputed.
            AssignTimelineElementPositions();
        }

        public void Handle(NewTaskHoldersCreatedEvent message)
        {
            // Holders for other timelines are ignored; timelines and elements are matched by ID,
            // not by reference.
            if (SelectedTimeline.ID != message.timeline.ID)
                return;

            if (message.parentContainer is TimelineElement)
            {
                var teVm = TimelineElements.FirstOrDefault(x => x.Element.ID == message.parentContainer.ID);

                if (teVm != null)
                {
                    foreach (var newTH in message.taskHolders)
                    {
                        // Each new model holder gets its own view model from the factory and is
                        // appended to the element's holders.
                        TaskHolderViewModel newTaskHolderViewModel = taskHolderFactory.CreateTaskHolder();
                        newTaskHolderViewModel.SetTaskHolder(newTH);
                        teVm.AddTaskHolderViewModel(newTaskHolderViewModel);
                    }
                }
            }
        }

        public void Handle(TimelineElementMovedEvent message)
        {
            if (SelectedTimeline.ID != message.timeline.ID)
                return;

            var timelineElementViewModel = TimelineElements.FirstOrDefault(x => x.Element.ID == message.timelineElement.ID);

            if (timelineElementViewModel == null)
                return;

            int oldIndex = TimelineElements.IndexOf(timelineElementViewModel);
            TimelineElements.RemoveAt(oldIndex);

            // newIndex is a slot counted before removal; once the element is taken out, later
            // slots move up by one. Moving index 1 to slot 4 in [A,B,C,D,E] gives [A,C,D,E],
            // newIndex 3, and then [A,C,D,B,E], with B in front of E.
            int newIndex = message.newIndex;
            if (newIndex > oldIndex)
                newIndex--;

            TimelineElements.Insert(newIndex, timelineElementViewModel);

            AssignTimelineElementPositions();
        }

        public void Handle(RequestStartTimelineFromTimelineElementEvent message)
        {
            // The request is ignored unless the element exists, is enabled and belongs to the
            // selected timeline's main elements.
            var timelineElement = message.timelineElement;

            if (timelineElement == null)
                return;

            if (!timelineElement.IsEnabled)
                return;

            if (SelectedTimeline == null || SelectedTimeline.MainElements == null)
                return;

            if (!SelectedTimeline.MainElements.Contains(timelineElement))
                return;

            StartTimelineFromElement(timelineElement);
        }

        public void Handle(GlobalSettingsChangedEvent message)
        {
            // A change to AllowStartingMultipleTimelines can show or hide the pause/resume button.
            this.RefreshPlayButtonState();
        }

        public void Handle(TimelinePlayerPausedChangedEvent message)
        {
            // Pause changes of other timelines' players do not affect the button, which tracks the
            // selected timeline only.
            if (message.timelinePlayer.Timeline == SelectedTimeline)
                RefreshPlayButtonState();
        }

        public void Handle(TimelinePlayerStartedEvent message)
        {
            // Start and stop of any player trigger a refresh, since RefreshPlayButtonState looks
            // up the selected timeline's player itself.
            RefreshPlayButtonState();
        }

        public void Handle(TimelinePlayerStoppedEvent message)
        {
            RefreshPlayButtonState();
        }

        #endregion
    }
}
