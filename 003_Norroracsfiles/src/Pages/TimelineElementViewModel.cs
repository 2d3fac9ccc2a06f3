using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NorroRa.Events;
using NorroRa.Models;
using static NorroRa.Pages.TimelineElementViewModel;

namespace NorroRa.Pages
{
  /// <summary>
  /// View model for one timeline element. Each option change is copied to Element and announced
  /// with TimelineElementChangedEvent.
  /// </summary>
  public class TimelineElementViewModel : Screen
  {
    // Select task option

    public struct SelectionOption
    {
      public TimelineElement.SelectionOption selectionOption;

      public string ID { get; set; }
      /// <summary>
      /// Enum values other than the two listed keep an empty ID.
      /// </summary>
      public SelectionOption(TimelineElement.SelectionOption selectionOption)
      {
        this.selectionOption = selectionOption;

        ID = "";

        switch(selectionOption)
        {
          case TimelineElement.SelectionOption.SelectRandomly:
            ID = "SelectRandomly";
            break;
          case TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete:
            ID = "SelectRandomlyUntilAllComplete";
            break;
        }
      }

      /// <summary>
      /// Values without a case fall back to SelectRandomly.
      /// </summary>
      public static SelectionOption GetSelectionOption(TimelineElement.SelectionOption option)
      {
        switch(option)
        {
          case TimelineElement.SelectionOption.SelectRandomly:
            return SelectRandomly;

          case TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete:
            return SelectRandomlyUntilAllComplete;
          default:
            return SelectRandomly;
        }
      }

      public override string ToString()
      {
        string text = "";
        switch (selectionOption)
        {
          case TimelineElement.SelectionOption.SelectRandomly:
            text = "Select task randomly";
            break;
          case TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete:
            text = "Select randomly until all complete";
            break;
        }

        return text;
      }

      public static SelectionOption SelectRandomly = new SelectionOption(TimelineElement.SelectionOption.SelectRandomly);
      public static SelectionOption SelectRandomlyUntilAllComplete = new SelectionOption(TimelineElement.SelectionOption.SelectRandomlyUntilAllComplete);

      /// <summary>
      /// Shared by every view model, since SelectionOptions points at this same list instance.
      /// </summary>
      public static List<SelectionOption> SelectOptions = new List<SelectionOption>() { SelectRandomly, SelectRandomlyUntilAllComplete }; 
    }

    /// <summary>
    /// The TimelineElement this view element represents
    /// </summary>
    public TimelineElement Element { get; set; }

    public bool IsInitialized { get; private set; } = false;

    /// <summary>
    /// A list of TaskHolder view elements, these are all initialized while TimelineElement is active on the time section
    /// Task holders are also intialized if the timeline selection option is select until all complete
    /// </summary>
    public BindableCollection<TaskHolderViewModel> TaskHolders { get; set; } = new BindableCollection<TaskHolderViewModel> ();

    /// <summary>
    /// Timeline element options from the client
    /// These are delayed to prevent unncessary events
    /// </summary>
    private IntBackedString _numberOfRandomSelections = new IntBackedString(0, Int32.MinValue, Int32.MaxValue);
    public IntBackedString NumberOfRandomSelections
    {
      get 
      {
        return _numberOfRandomSelections; 
      }
      set 
      { 
        SetAndNotify(ref _numberOfRandomSelections, value);
      }
    }

    private bool _allowSameTaskToBeSelectedMultipleTimes = true;

    public bool AllowSameTaskToBeSelectedMultipleTimes
    {
      get { return _allowSameTaskToBeSelectedMultipleTimes; }
      set 
      { 
        if(SetAndNotify(ref _allowSameTaskToBeSelectedMultipleTimes, value))
        {
          OnAllowSameTaskToBeSelectedMultipleTimesChanged();
        }
      }
    }


    public List<SelectionOption> SelectionOptions { get; set; } = SelectionOption.SelectOptions;

    private SelectionOption _selectedSelectionOption = SelectionOption.SelectRandomly;
    public SelectionOption SelectedSelectionOption
    {
      get { return _selectedSelectionOption; }
      set 
      { 
        if(SetAndNotify(ref _selectedSelectionOption, value))
        {
          OnSelectedSelectionOptionChanged();
        }
      }
    }

    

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
          OnIsEnabledChanged();
        }
      }
    }

    private string? _id;

    public string ID
    {
      get { return _id; }
      set { SetAndNotify(ref _id, value); }
    }

    private string _position = "0";

    public string Position
    {
      get { return _position; }
      set
      {
        int position;
        // Accepts only an empty string or an int; any other text is dropped and the previous value
        // stays.
        if (value == "" || int.TryParse(value, out position))
        {
          SetAndNotify(ref _position, value);
        }
      }
    }

    private string _positionTextBox;

    public string PositionTextBox
    {
      get { return _positionTextBox; }
      set 
      {
        int position;
        if (value == "" || int.TryParse(value, out position))
        {
          SetAndNotify(ref _positionTextBox, value);
        }
      }
    }

    private bool _isPositionTextBoxVisible;

    public bool IsPositionTextBoxVisible
    {
      get { return _isPositionTextBoxVisible; }
      set { SetAndNotify(ref _isPositionTextBoxVisible, value); }
    }


    // services

    private Stylet.IWindowManager windowManager;
    private Stylet.IEventAggregator eventAggregator;
    private ITaskHolderFactory taskHolderFactory;
    private ProfileManager profileManager;

    public TimelineElementViewModel()
    {
      Position = "-999";
    }

    public TimelineElementViewModel(Stylet.IWindowManager windowManager, Stylet.IEventAggregator eventAggregator, ProfileManager profileManager, ITaskHolderFactory taskHolderFactory)
    {
      this.windowManager = windowManager;
      this.eventAggregator = eventAggregator;
      this.profileManager = profileManager;
      this.taskHolderFactory = taskHolderFactory;
    }

    public void SetTimelineElement(TimelineElement element)
    {
      // A different element clears IsInitialized so the next InitiliazeActiveTimelineElement
      // rebuilds the task holders.
      if(Element != element)
      {
        IsInitialized = false;
      }

      Element = element;

      // Element is assigned first, so these setters find the model already equal and their change
      // handlers publish nothing.
      IsEnabled = element.IsEnabled;
      ID = element.ID;
      AllowSameTaskToBeSelectedMultipleTimes = element.AllowSameTaskToBeSelectedMultipleTimes;
      SelectedSelectionOption = SelectionOption.GetSelectionOption(element.SelectionBehavior);
      // A new instance is made on every call, with a minimum of 1; the handler is attached to that
      // new instance only.
      NumberOfRandomSelections = new IntBackedString(element.NumberOfRandomSelections, 1, Int32.MaxValue);
      NumberOfRandomSelections.ValueChangedDelayed += (s, e) =>
      {
        OnNumberOfRandomSelectionsChanged();
      };
    }

    private void OnNumberOfRandomSelectionsChanged()
    {
      // Runs from the delayed event, so a burst of edits ends in one model write and one published
      // event.
      Element.NumberOfRandomSelections = NumberOfRandomSelections.Value;

      eventAggregator.Publish(new TimelineElementChangedEvent(Element, null, null));
    }

    public void OnNumberOfRandomSelectionsInputComplete()
    {
      // Rewrites the text as the accepted value, e.g. a value outside the 1..Int32.MaxValue range
      // is shown as the stored Value.
      NumberOfRandomSelections.ValueString = NumberOfRandomSelections.Value.ToString();
    }

    /// <summary>
    /// Initialize task holders, this is no longer done only the timeline element is active
    /// </summary>
    public void InitiliazeActiveTimelineElement()
    {
      // A null Element never returns here, so the list is cleared and IsInitialized stays
      // unchanged.
      if (IsInitialized && Element != null) return;

      // Remove previously initialized view items
      TaskHolders.Clear();

      if (Element == null) return;

      var viewItems = new List<TaskHolderViewModel>();
      foreach (var taskHolder in Element.TaskHolders)
      {
        var taskHolderViewItem = taskHolderFactory.CreateTaskHolder();
        taskHolderViewItem.SetTaskHolder(taskHolder);
        viewItems.Add(taskHolderViewItem);
      }
      TaskHolders.AddRange(viewItems);

      // Task holders need to be sorted after they are initialized
      SortTaskHolders();

      IsInitialized = true;
    }

    public void SortTaskHolders()
    {
      var items = TaskHolders.ToList();
      TaskHolders.Clear();

      // Natural order by task name; a holder without a task sorts as an empty name.
      TaskHolders.AddRange(items.OrderBy(h => h.TaskHolder.Task?.Name ?? string.Empty, new NaturalComparer()));
    }

    // MARK: Commands

    private void OnIsEnabledChanged() 
    { 
      // Publishes only when the value differs from the model, so writes that come from the model
      // itself send no event.
      if(IsEnabled != Element?.IsEnabled)
      {
        Element.IsEnabled = IsEnabled;
        eventAggregator.Publish(new TimelineElementChangedEvent(Element, null, null));
      }
    }

    private void OnAllowSameTaskToBeSelectedMultipleTimesChanged()
    {
      if (AllowSameTaskToBeSelectedMultipleTimes != Element?.AllowSameTaskToBeSelectedMultipleTimes)
      {
        Element.AllowSameTaskToBeSelectedMultipleTimes = AllowSameTaskToBeSelectedMultipleTimes;
        eventAggregator.Publish(new TimelineElementChangedEvent(Element, null, null));
      }
    }

    private void OnSelectedSelectionOptionChanged()
    {
      if (SelectedSelectionOption.selectionOption != Element?.SelectionBehavior)
      {
        Element.SelectionBehavior = SelectedSelectionOption.selectionOption;
        eventAggregator.Publish(new TimelineElementChangedEvent(Element, null, null));
      }
    }


    /// <summary>
    /// Try to set position value on submit if the validation succeeds
    /// </summary>
    public void OnSubmitPosition()
    {
      var timeline = profileManager.ActiveProfile.TimelineManager.SelectedTimeline;

      // Check that the element is present on the timeline
      var currentPosition = timeline.MainElements.IndexOf(Element);
      
      // Ignored when the element is not on the selected timeline.
      if (currentPosition == -1)
      {
        return;
      }

      // If the value can be parsed as an int
      int newPosition;
      // Input that is not an int does nothing.
      if (int.TryParse(PositionTextBox, out newPosition))
      {
        // Shift the index if the current position is not lower than new position

        // The expected behaviour is that:
        // 1: create a new position based on the position selection
        // 2: Remove the taskholder from its previous location
        // 3: Add the the element to the new position and publish event
        // So the element needs to be shifted one space up from the new position if the selected position was lower than current position

        if (currentPosition > newPosition - 1)
        {
          newPosition--;
        }



        // Clamp the value between 0 and main elements count
        if (newPosition < 0)
        {
          newPosition = 0;
        }
        else if(newPosition > timeline.MainElements.Count - 1)
        {
          newPosition = timeline.MainElements.Count;
        }

        // If the new position equals to current position or one column after it the main element shouldn't be moved
        if (newPosition != currentPosition && newPosition != currentPosition + 1)
        {
          eventAggregator.Publish(new MoveTimelineElementEvent(Element, timeline, newPosition, profileManager.ActiveProfile));
        }
      }
    }

    /// <summary>
    /// Request to start the timer from this point
    /// </summary>
    public void StartTimelineFromHere()
    {
      // Disabled elements cannot start the timeline.
      if (!Element.IsEnabled) return;

      eventAggregator.Publish(new RequestStartTimelineFromTimelineElementEvent(Element));
    }

    public void DeleteTimelineElement()
    {
      eventAggregator.Publish(new DeleteTimelineElementEvent(Element, profileManager.ActiveProfile.TimelineManager.SelectedTimeline, profileManager.ActiveProfile));
    }


    // Task holder

    // These should only be used for task bank elements
    public void AddTaskHolderViewModel(TaskHolderViewModel taskHolder)
    {
      if (taskHolder == null) return;

      // Each add sorts the whole list again.
      TaskHolders.Add(taskHolder);
      SortTaskHolders();
    }

    public void RemoveTaskHolderViewModel(TaskHolderViewModel taskHolder)
    {
      if(taskHolder != null) TaskHolders.Remove(taskHolder);

      // With one holder or none left, the controls return to the model's values.
      if (TaskHolders.Count <= 1) ResetTimelineElementOptions();
    }

    public void ResetTimelineElementOptions()
    {
      // Backing fields are written directly so the change handlers do not run and no
      // TimelineElementChangedEvent is published.
      _allowSameTaskToBeSelectedMultipleTimes = Element.AllowSameTaskToBeSelectedMultipleTimes;
      NotifyOfPropertyChange(nameof(AllowSameTaskToBeSelectedMultipleTimes));

      _selectedSelectionOption = SelectionOptions.FirstOrDefault(o => o.selectionOption == Element.SelectionBehavior);
      NotifyOfPropertyChange(nameof(SelectedSelectionOption));

      // When setting the value programmatically, the delayed value changed events should not be used,
      // since then the property changed event gets mixed up with delayed value changed event
      NumberOfRandomSelections.ResetWithValue(Element.NumberOfRandomSelections, 1, Int32.MaxValue);
    }

    public void ShowPositionTextBox()
    {
      // The box opens showing the current Position.
      PositionTextBox = Position;
      IsPositionTextBoxVisible = true;
    }

    public void HidePositionTextBox()
    {
      IsPositionTextBoxVisible = false;
    }
  }
}
