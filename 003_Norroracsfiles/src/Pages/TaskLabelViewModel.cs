/*
 * Tree-leaf view model wrapping one Task, shown among a category label's children. Initialize sets
 * the owning section and the task, and SetTask then refreshes every binding. Edit, delete and
 * quick-start actions are raised as C# events for the owner. Timeline and recurring requests are
 * published on the event aggregator as single-task lists. Keyboard handlers map onto the same
 * actions.
 */
using Stylet;
using NorroRa.Events;
using NorroRa.Models;
using System.Collections.Generic;
using System;

namespace NorroRa.Pages
{
    // Task label for display in the task tree
    public class TaskLabelViewModel : Screen, IListableLabel<TaskCategoryLabelViewModel>
    {
        private IEventAggregator eventAggregator;

        private Models.Task _task;
        private bool _isInitialized = false;
        private bool _isFocused = false;
        private bool _isSelected = false;

        public TaskSectionViewModel ParentContainer { get; private set; }

        public Models.Task Task
        {
            get => _task;
            set => SetAndNotify(ref _task, value);
        }

        public bool IsInitialized
        {
            get => _isInitialized;
            set => SetAndNotify(ref _isInitialized, value);
        }

        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                if (SetAndNotify(ref _isFocused, value))
                {
                    OnFocusChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetAndNotify(ref _isSelected, value);
        }

        /// <summary>
        /// Set and cleared by TaskCategoryLabelViewModel when it adds or removes this label.
        /// </summary>
        public TaskCategoryLabelViewModel ParentCategoryLabel { get; set; }

        public bool IsExpanded { get; set; } = true;

        public string Name
        {
            get
            {
                if (Task != null)
                {
                    return Task.Name;
                }
                return null;
            }
        }

        public string DefaultTaskLength
        {
            get
            {
                if (Task == null) { return ""; }

                // DefaultLength is in seconds and is split into hours, minutes and seconds, each
                // padded to at least two digits. For example, 3725 gives 3725/3600 = 1, 3725/60%60
                // = 2 and 3725%60 = 5, which formats as 01:02:05. Hours do not wrap, so 360000
                // gives 100:00:00.
                return (Task.DefaultLength / 60 / 60).ToString("00") + ":" + (Task.DefaultLength / 60 % 60).ToString("00") + ":" + (Task.DefaultLength % 60).ToString("00");
            }
        }

        public event Action<IListableLabel<TaskCategoryLabelViewModel>> GotFocus;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> MouseDown;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedEdit;
        public event Action<IListableLabel<TaskCategoryLabelViewModel>> RequestedDelete;
        public event Action<Models.Task> RequestedQuickStartStopwatch;
        public event Action<Models.Task, int> RequestedQuickStartTimer;

        /// <summary>
        /// Sets a fixed sample task and leaves eventAggregator unset.
        /// </summary>
        public TaskLabelViewModel()
        {
            Task = new Models.Task("asdf", "asdf", "Test Task", 1000, false, false, false, false, false, 0, false);
        }

        public TaskLabelViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        public void Initialize(TaskSectionViewModel parentContainer, Models.Task task)
        {
            IsInitialized = false;

            SetParentContainer(parentContainer);

            SetTask(task);

            IsInitialized = true;
        }

        private void SetParentContainer(TaskSectionViewModel parent)
        {
            ParentContainer = parent;
        }

        public void SetTask(Models.Task task)
        {
            Task = task;
            // A null property name signals that all properties changed, so the values derived from
            // Task, Name and DefaultTaskLength, refresh as well.
            NotifyOfPropertyChange(null);
        }

        public void AddToTimeline()
        {
            eventAggregator.Publish(new RequestCreateTimelineElementEvent(new List<Models.Task> { Task }));
        }

        public void AddToRecurringElements()
        {
            eventAggregator.Publish(new RequestCreateRecurringElementEvent(new List<Models.Task> { Task }));
        }

        public void DeleteTask()
        {
            RequestedDelete?.Invoke(this);
        }

        public void EditTask()
        {
            RequestedEdit?.Invoke(this);
            // Raised after the handlers return, so a rename made synchronously by a handler
            // appears immediately.
            NotifyOfPropertyChange(nameof(Name));
        }

        public void QuickStartStopwatch()
        {
            RequestedQuickStartStopwatch?.Invoke(Task);
        }

        private void QuickStartTimer(int seconds)
        {
            RequestedQuickStartTimer?.Invoke(Task, seconds);
        }

        public void QuickStartTimerDefault()
        {
            int seconds = Task.DefaultLength;

            // A default length of zero or less starts no timer.
            if (seconds > 0)
            {
                QuickStartTimer(seconds);
            }
        }

        public void QuickStartTimerCustom(string minutesArgument)
        {
            // The argument arrives as text. Non-numeric text makes int.Parse throw
            // FormatException. Valid minutes are converted to seconds, for example 25 becomes
            // 1500, and zero or negative values start nothing.
            int minutes = int.Parse(minutesArgument);

            if (minutes > 0)
            {
                QuickStartTimer(minutes * 60);
            }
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
            // Enter opens editing for a task, whereas on a category label it toggles expansion.
            EditTask();
        }

        public void OnDelete()
        {
            DeleteTask();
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
