using GongSolutions.Wpf.DragDrop;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.Pages
{
  /// <summary>
  /// View model for one TaskHolder. Once SetTaskHolder has run, option setters copy changes back
  /// into the TaskHolder and publish TaskHoldersChangedEvent. Length edits are written at once but
  /// published after a delay.
  /// </summary>
  public class TaskHolderViewModel : Stylet.Screen
  {
    // services

    private Stylet.IWindowManager windowManager;
    private Stylet.IEventAggregator eventAggregator;
    private ProfileManager profileManager;

    // fields

    private bool isTaskHolderSet = false;
    /// <summary>
    /// Debounces length-change events. OnLengthChanged replaces it on every edit, so only the last
    /// edit's timer can tick.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer lengthUpdateEventDelayTimer;

    // model

    public TaskHolder TaskHolder { get; private set; }

    /// <summary>
    /// Holder object for the task length state property
    /// </summary>
    private TimeLengthHolder _taskLengthHolder = new();
    /// <summary>
    /// Task's time length
    /// </summary>
    public TimeLengthHolder TaskLengthHolder
    {
      get { return _taskLengthHolder; }
      // Swapping the holder only refreshes the bound fields. It does not write TaskHolder.Length
      // or publish anything, which is why SetTaskHolder and RefreshTask use it to load values.
      set 
      { 
        _taskLengthHolder = value;
        NotifyOfPropertyChange(nameof(Hours));
        NotifyOfPropertyChange(nameof(Minutes));
        NotifyOfPropertyChange(nameof(Seconds));
        NotifyOfPropertyChange(nameof(IsTaskHolderValid));
      }
    }

    // This is used by the UI sl
    private bool _isSelected;
    public bool IsSelected
    {
      get { return _isSelected; }
      set { SetAndNotify(ref _isSelected, value); }
    }

    private bool _isEnabled = true;
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set 
      {
        if(SetAndNotify(ref _isEnabled, value))
        {
          // While SetTaskHolder is loading values, isTaskHolderSet is false, so those assignments
          // are not written back or published.
          if(isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }


    private bool _logTaskHistory = true;
    /// <summary>
    /// Whether testing how long the user completes tasks should be logged
    /// </summary>
    public bool LogTaskHistory
    {
      get { return _logTaskHistory; }
      set
      {
        if(SetAndNotify(ref _logTaskHistory, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }

    private bool _isSameLengthAsTask;

    public bool IsSameLengthAsTask
    {
      get { return _isSameLengthAsTask; }
      set { SetAndNotify(ref _isSameLengthAsTask, value); }
    }

    /// <summary>
    /// Whether this TaskHolders properties are valid
    /// this should be checked after LengthChanged and StopwatchChanged events
    /// and before closing the window this view model belongs too
    /// </summary>
    public bool IsTaskHolderValid
    {
      // A countdown of 0:00:00 is invalid, but a stopwatch is valid at any length because it does
      // not count down.
      get { return TaskLengthHolder.GetLengthInSeconds() > 0 || IsStopwatch; }
    }

    /// <summary>
    /// The nag interval must total at least one second.
    /// </summary>
    public bool IsNagIntervalValid
    {
      get { return NagIntervalLengthHolder.GetLengthInSeconds() > 0; }
    }


    // Task options


    private bool _isStopwatch;

    /// <summary>
    /// Whether this task uses a stopwatch instead of countdown
    /// </summary>
    public bool IsStopwatch
    {
      get { return _isStopwatch; }
      set
      {
        if(SetAndNotify(ref _isStopwatch, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
          // Validity depends on IsStopwatch, so it is refreshed even while loading.
          NotifyOfPropertyChange(nameof(IsTaskHolderValid));
        }
      }
    }

    private bool _isConfirmationRequiredAfterLengthElapsed;

    /// <summary>
    /// Whether the user must interact with the app to confirm that the user has completed a task after the specified time length has elapsed
    /// </summary>
    public bool IsConfirmationRequiredAfterLengthElapsed
    {
      get { return _isConfirmationRequiredAfterLengthElapsed; }
      set 
      {
        if(SetAndNotify(ref _isConfirmationRequiredAfterLengthElapsed, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }

    private bool _isContinuedAfterLengthElapsed = false;

    public bool IsContinuedAfterLengthElapsed
    {
      get { return _isContinuedAfterLengthElapsed; }
      set 
      {
        if(SetAndNotify(ref _isContinuedAfterLengthElapsed, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }


    private bool _isNagDuringConfirmationEnabled;

    public bool IsNagDuringConfirmationEnabled
    {
      get { return _isNagDuringConfirmationEnabled; }
      set 
      {
        if(SetAndNotify(ref _isNagDuringConfirmationEnabled, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }

    private bool _isCustomNagIntervalEnabled;

    public bool IsCustomNagIntervalEnabled
    {
      get { return _isCustomNagIntervalEnabled; }
      set 
      {
        if(SetAndNotify(ref _isCustomNagIntervalEnabled, value))
        {
          if (isTaskHolderSet) OnTaskHolderOptionChanged();
        }
      }
    }


    private TimeLengthHolder _nagIntervalLengthHolder = new();
    /// <summary>
    /// Task's custom interval setting
    /// </summary>
    public TimeLengthHolder NagIntervalLengthHolder
    {
      get { return _nagIntervalLengthHolder; }
      set 
      { 
        _nagIntervalLengthHolder = value;
        NotifyOfPropertyChange(nameof(NagIntervalHours));
        NotifyOfPropertyChange(nameof(NagIntervalMinutes));
        NotifyOfPropertyChange(nameof(NagIntervalSeconds));
        NotifyOfPropertyChange(nameof(IsNagIntervalValid));
      }
    }

    private string _id = "ID";

    public string ID
    {
      get { return _id; }
      set { SetAndNotify(ref _id, value); }
    }

    private string _taskName = "Name";

    public string TaskName
    {
      get { return _taskName; }
      set { SetAndNotify(ref _taskName, value); }
    }

    // Task length fields

    public string Hours
    {
      get { return TaskLengthHolder.Hours; }
      set
      {
        // The comparison keeps re-entering the same digit from restarting the debounce timer.
        if (TaskLengthHolder.Hours != value)
        {
          TaskLengthHolder.Hours = value;
          NotifyOfPropertyChange(nameof(Hours));
          // Requires TaskHolder and profileManager to be set, because OnLengthChanged reads both.
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsTaskHolderValid));
        }
      }
    }

    public string Minutes
    {
      get { return TaskLengthHolder.Minutes; }
      set
      {
        if (TaskLengthHolder.Minutes != value)
        {
          TaskLengthHolder.Minutes = value;
          NotifyOfPropertyChange(nameof(Minutes));
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsTaskHolderValid));
        }
      }
    }

    public string Seconds
    {
      get { return TaskLengthHolder.Seconds; }
      set
      {
        if (TaskLengthHolder.Seconds != value)
        {
          TaskLengthHolder.Seconds = value;
          NotifyOfPropertyChange(nameof(Seconds));
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsTaskHolderValid));
        }
      }
    }

    // Nag interval fields

    public string NagIntervalHours
    {
      get { return NagIntervalLengthHolder.Hours; }
      set
      {
        if (NagIntervalLengthHolder.Hours != value)
        {
          NagIntervalLengthHolder.Hours = value;
          NotifyOfPropertyChange(nameof(NagIntervalHours));
          // Nag edits share OnLengthChanged, which writes both the task length and the nag
          // interval to the model.
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsNagIntervalValid));
        }
      }
    }

    public string NagIntervalMinutes
    {
      get { return NagIntervalLengthHolder.Minutes; }
      set
      {
        if (NagIntervalLengthHolder.Minutes != value)
        {
          NagIntervalLengthHolder.Minutes = value;
          NotifyOfPropertyChange(nameof(NagIntervalMinutes));
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsNagIntervalValid));
        }
      }
    }

    public string NagIntervalSeconds
    {
      get { return NagIntervalLengthHolder.Seconds; }
      set
      {
        if (NagIntervalLengthHolder.Seconds != value)
        {
          NagIntervalLengthHolder.Seconds = value;
          NotifyOfPropertyChange(nameof(NagIntervalSeconds));
          OnLengthChanged();
          NotifyOfPropertyChange(nameof(IsNagIntervalValid));
        }
      }
    }

    /// <summary>
    /// Only option defaults are set here and no services are assigned. No TaskHolder is set, so the
    /// setters write nothing back.
    /// </summary>
    public TaskHolderViewModel()
    {
      IsStopwatch = true;
      IsCustomNagIntervalEnabled = true;
      IsNagDuringConfirmationEnabled = true;
      IsConfirmationRequiredAfterLengthElapsed = true;
    }

    public TaskHolderViewModel(Stylet.IWindowManager windowManager, Stylet.IEventAggregator eventAggregator, ProfileManager profileManager)
    {
      this.windowManager = windowManager;
      this.eventAggregator = eventAggregator;
      this.profileManager = profileManager;
    }

    /// <summary>
    /// ViewModel holds the state of its TaskHolder and its properties are bound with UI controls
    /// whenever one of its properties is set a TaskHolder changed event is published
    /// </summary>
    /// <param name="taskHolder"></param>
    public void SetTaskHolder(TaskHolder taskHolder)
    {
      // Cleared first so that the property assignments below do not echo the loaded values back
      // into the holder or publish change events.
      isTaskHolderSet = false;

      TaskHolder = taskHolder;

      IsEnabled = taskHolder.IsEnabled;
      ID = taskHolder.ID;
      // The taskHolder task may be null because it was removed from the active profile tasks
      TaskName = taskHolder.Task?.Name;

      // Loads the length through the holder setter, so no length event is published during load.
      TaskLengthHolder = new TimeLengthHolder(taskHolder.Length);

      IsStopwatch = taskHolder.IsStopwatch;
      IsConfirmationRequiredAfterLengthElapsed = taskHolder.IsConfirmationRequiredAfterLengthElapsed;
      IsContinuedAfterLengthElapsed = taskHolder.IsContinuedAfterLengthElapsed;
      IsNagDuringConfirmationEnabled = taskHolder.IsNagDuringConfirmationEnabled;
      IsCustomNagIntervalEnabled = taskHolder.IsCustomNagIntervalEnabled;
      NagIntervalLengthHolder = new TimeLengthHolder(taskHolder.CustomNagInterval);
      LogTaskHistory = taskHolder.LogTaskHistory;

      // From here on, user changes flow back into TaskHolder.
      isTaskHolderSet = true;
    }

    /// <summary>
    /// Copies each option that differs from the model. A single event is published only if at least
    /// one option changed, and none if all already matched. Lengths are handled by OnLengthChanged.
    /// </summary>
    private void OnTaskHolderOptionChanged()
    {
      if (TaskHolder == null) return;
      bool taskHolderChanged = false;

      if(IsEnabled != TaskHolder.IsEnabled)
      {
        TaskHolder.IsEnabled = IsEnabled;
        taskHolderChanged = true;
      }

      if (IsStopwatch != TaskHolder.IsStopwatch)
      {
        TaskHolder.IsStopwatch = IsStopwatch;
        taskHolderChanged = true;
      }

      if (IsConfirmationRequiredAfterLengthElapsed != TaskHolder.IsConfirmationRequiredAfterLengthElapsed)
      {
        TaskHolder.IsConfirmationRequiredAfterLengthElapsed = IsConfirmationRequiredAfterLengthElapsed;
        taskHolderChanged = true;
      }

      if (IsContinuedAfterLengthElapsed != TaskHolder.IsContinuedAfterLengthElapsed)
      {
        TaskHolder.IsContinuedAfterLengthElapsed = IsContinuedAfterLengthElapsed;
        taskHolderChanged = true;
      }

      if (IsNagDuringConfirmationEnabled != TaskHolder.IsNagDuringConfirmationEnabled)
      {
        TaskHolder.IsNagDuringConfirmationEnabled = IsNagDuringConfirmationEnabled;
        taskHolderChanged = true;
      }

      if (IsCustomNagIntervalEnabled != TaskHolder.IsCustomNagIntervalEnabled)
      {
        TaskHolder.IsCustomNagIntervalEnabled = IsCustomNagIntervalEnabled;
        taskHolderChanged = true;
      }

      if (LogTaskHistory != TaskHolder.LogTaskHistory)
      {
        TaskHolder.LogTaskHistory = LogTaskHistory;
        taskHolderChanged=true;
      }

      if (taskHolderChanged) eventAggregator.Publish(new TaskHoldersChangedEvent(new List<TaskHolder>() { TaskHolder }));
    }

    public void ToggleLogTaskHistory()
    {
      LogTaskHistory = !LogTaskHistory;
    }

    public void ToggleIsEnabled()
    {
      IsEnabled = !IsEnabled;
    }

    public void ToggleIsStopwatch()
    {
      IsStopwatch = !IsStopwatch;
    }

    public void ToggleIsContinuedAfterLengthElapsed()
    {
      IsContinuedAfterLengthElapsed = !IsContinuedAfterLengthElapsed;
    }

    public void ToggleIsConfirmationRequiredAfterLengthElapsed()
    {
      IsConfirmationRequiredAfterLengthElapsed = !IsConfirmationRequiredAfterLengthElapsed;
    }

    public void ToggleIsNagDuringConfirmationEnabled()
    {
      IsNagDuringConfirmationEnabled = !IsNagDuringConfirmationEnabled;
    }

    public void ToggleIsCustomNagIntervalEnabled()
    {
      IsCustomNagIntervalEnabled = !IsCustomNagIntervalEnabled;
    }

    /// <summary>
    /// Invoke whenever the time length fields have been changed
    /// </summary>
    private void OnLengthChanged()
    {
      // Stopping the previous timer means a burst of edits publishes once. For example, digits
      // changed 0.2 s apart publish once, 0.5 s after the last change.
      lengthUpdateEventDelayTimer?.Stop();

      // This is here to prevent the possibility that Windows 10 will lock up 
      // while the user is in the process of sliding the time window, I found that this problem did not appear on Windows 11 though

      // The problem is that whenever the users moves the time too quickly from
      // the final digit to a digit in another column, there is a delay in page update (which is probably triggering an update on each digit)
      // Because each page update causes a TaskHolderChanged event, the time window might try to repeatedly update the timer while the user is in the process of moving the wheel
      lengthUpdateEventDelayTimer = new System.Windows.Threading.DispatcherTimer();
      lengthUpdateEventDelayTimer.Interval = TimeSpan.FromSeconds(0.5);

      // The profile is captured now, so the delayed event names the profile that was active when
      // the edit was made.
      var profile = profileManager.ActiveProfile;
      // The model is updated immediately; only the event is delayed.
      TaskHolder.Length = TaskLengthHolder.GetLengthInSeconds();
      TaskHolder.CustomNagInterval = NagIntervalLengthHolder.GetLengthInSeconds();
      lengthUpdateEventDelayTimer.Tick += (s, e) =>
      {
        // Stopped inside the tick so each timer publishes once.
        lengthUpdateEventDelayTimer.Stop();
        eventAggregator.Publish(new TaskHoldersChangedEvent(new List<TaskHolder>() { TaskHolder }, profile));
      };
      lengthUpdateEventDelayTimer.Start();
    }

    /// <summary>
    /// Goes through the property setters, so option changes publish immediately and length changes
    /// are debounced. Requires TaskHolder.Task to be non-null. IsEnabled is left as it is.
    /// </summary>
    public void ResetToTaskDefaults()
    {
      // Task length
      TimeLengthHolder taskLengthHolder = new TimeLengthHolder(TaskHolder.Task.DefaultLength);
      // Each of these three assignments restarts the debounce timer, so they produce one length
      // event together.
      Hours = taskLengthHolder.Hours;
      Minutes = taskLengthHolder.Minutes;
      Seconds = taskLengthHolder.Seconds;

      // Task options
      IsStopwatch = TaskHolder.Task.IsStopwatch;
      IsConfirmationRequiredAfterLengthElapsed = TaskHolder.Task.IsConfirmationRequiredAfterLengthElapsed;
      IsContinuedAfterLengthElapsed = TaskHolder.Task.IsContinuedAfterLengthElapsed;
      IsNagDuringConfirmationEnabled = TaskHolder.Task.IsNagDuringConfirmationEnabled;
      IsCustomNagIntervalEnabled = TaskHolder.Task.IsCustomNagIntervalEnabled;

      // Nag length
      TimeLengthHolder nagIntervalLengthHolder = new TimeLengthHolder(TaskHolder.Task.CustomNagInterval);
      NagIntervalHours = nagIntervalLengthHolder.Hours;
      NagIntervalMinutes = nagIntervalLengthHolder.Minutes;
      NagIntervalSeconds = nagIntervalLengthHolder.Seconds;

      LogTaskHistory = TaskHolder.Task.LogTaskHistory;
    }

    /// <summary>
    /// This is here to refresh a task that is updated from somewhere else
    /// </summary>
    public void RefreshTask()
    {
      // Requires TaskHolder.Task to be non-null.
      TaskName = TaskHolder.Task.Name;

      // If this task holder is linked to a task replace the default length etc
      if (TaskHolder.IsLinkedToDefaultTaskValues)
      {
        // The length is loaded without publishing, while the three options below go through their
        // setters and publish if they differ. Nag settings and LogTaskHistory are not refreshed.
        TaskLengthHolder = new TimeLengthHolder(TaskHolder.Task.DefaultLength);

        IsStopwatch = TaskHolder.Task.IsStopwatch;
        IsConfirmationRequiredAfterLengthElapsed = TaskHolder.Task.IsConfirmationRequiredAfterLengthElapsed;
        IsContinuedAfterLengthElapsed = TaskHolder.Task.IsContinuedAfterLengthElapsed;
      }
    }

    /// <summary>
    /// Request deletion of this TaskHolder from its parent by publishing RequestDeleteTaskHolderEvent
    /// </summary>
    public void DeleteTaskHolder()
    {
      // Only requests deletion; the receiver removes the holder. Requires an active profile with a
      // selected timeline.
      eventAggregator.Publish(new RequestDeleteTaskHolderEvent(TaskHolder, TaskHolder.ParentContainer, profileManager.ActiveProfile.TimelineManager.SelectedTimeline, profileManager.ActiveProfile));
    }
  }
}
