/*
 * Edits one RecurringElement of the active profile's selected timeline. SetRecurringElement copies
 * the element into bindable properties. Each property's change handler writes back to Element and
 * publishes RecurringElementChangedEvent only when the value differs from the element, so loading
 * values publishes nothing. Time-length edits go to Element at once, but their event is debounced
 * by a half-second DispatcherTimer, and the random-selection count reports through
 * IntBackedString's ValueChangedDelayed. Task holder view models are built lazily, then kept
 * sorted by task name. Moves and deletes are published as events rather than done here.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Linq;
using NorroRa.Events;
using NorroRa.Models;
using System.Windows;
using System.Windows.Threading;

namespace NorroRa.Pages
{
	public class RecurringElementViewModel : Screen
	{
		/// <summary>
		/// Bounds given to the random-selection count once an element is bound. The field
		/// initialiser and the parameterless constructor use the full int range instead.
		/// </summary>
		private const int minimumAmountOfRandomSelections = 1; 
		private const int maximumAmountOfRandomSelections = int.MaxValue;


		/// <summary>
		/// Pairs a selection enum value with a fixed ID string and display text for the option
		/// list. Two instances with the same enum value compare equal, because the struct's default
		/// equality compares its fields.
		/// </summary>
		public struct SelectionOption
		{
			public static SelectionOption SelectRandomly = new SelectionOption(RecurringElement.SelectionOption.SelectRandomly);
			public static SelectionOption SelectRandomlyUntilAllComplete = new SelectionOption(RecurringElement.SelectionOption.SelectRandomlyUntilAllComplete);

			/// <summary>
			/// One static list shared by every view model through SelectionOptions.
			/// </summary>
			public static List<SelectionOption> SelectOptions = new List<SelectionOption>() {SelectRandomly, SelectRandomlyUntilAllComplete};

			public RecurringElement.SelectionOption selectionOption;

			public string ID { get; set; }


			public SelectionOption(RecurringElement.SelectionOption selectionOption) {
				this.selectionOption = selectionOption;
				ID = "";

				switch (selectionOption) {
					case RecurringElement.SelectionOption.SelectRandomly:
						ID = "SelectRandomly";
						break;
					case RecurringElement.SelectionOption.SelectRandomlyUntilAllComplete:
						ID = "SelectRandomlyUntilAllComplete";
						break;
				}
			}

			public static SelectionOption GetSelectionOption(RecurringElement.SelectionOption option) {
				switch (option) {
					case RecurringElement.SelectionOption.SelectRandomly:
						return SelectRandomly;
					case RecurringElement.SelectionOption.SelectRandomlyUntilAllComplete:
						return SelectRandomlyUntilAllComplete;
				}

				// An enum value with no matching case falls back to SelectRandomly.
				return SelectRandomly;
			}


			public override string ToString() {
				string text = "";

				switch(selectionOption) {
					case RecurringElement.SelectionOption.SelectRandomly:
						text = "Select task randomly";
						break;
					case RecurringElement.SelectionOption.SelectRandomlyUntilAllComplete:
						text = "Select randomly until all complete";
						break;
				}

				return text;
			}
		}

		public RecurringElement Element { get; set; }
		public bool IsInitialized { get; private set; }


		public BindableCollection<TaskHolderViewModel> TaskHolders { get; set; } = new BindableCollection<TaskHolderViewModel>();
		public List<SelectionOption> SelectionOptions { get; set; } = SelectionOption.SelectOptions;
		/// <summary>
		/// A zero initial delay is valid, but the repeat interval must be strictly positive.
		/// </summary>
		public bool IsInitialDelayValid { get { return InitialDelayLengthHolder.GetLengthInSeconds() >= 0; } }
		public bool IsRepeatIntervalValid { get { return RepeatIntervalLengthHolder.GetLengthInSeconds() > 0; } }

		private IntBackedString _numberOfRandomSelections = new IntBackedString(0, int.MinValue, int.MaxValue);
		public IntBackedString NumberOfRandomSelections {
			get {
				return _numberOfRandomSelections;
			}
			set {
				SetAndNotify(ref _numberOfRandomSelections, value);
			}
		}

		private bool _allowSameTaskToBeSelectedMultipleTimes = true;
		public bool AllowSameTaskToBeSelectedMultipleTimes {
			get {
				return _allowSameTaskToBeSelectedMultipleTimes;
			}
			set {
				if (SetAndNotify(ref _allowSameTaskToBeSelectedMultipleTimes, value)) {
					OnAllowSameTaskToBeSelectedMultipleTimesChanged();
				}
			}
		}


		private SelectionOption _selectedSelectionOption = SelectionOption.SelectRandomly;
		public SelectionOption SelectedSelectionOption {
			get {
				return _selectedSelectionOption;
			}
			set {
				if (SetAndNotify(ref _selectedSelectionOption, value)) {
					OnSelectedSelectionOptionChanged();
				}
			}
		}


		private IWindowManager windowManager;
		private IEventAggregator eventAggregator;
		private ITaskHolderFactory taskHolderFactory;
		private ProfileManager profileManager;

		private bool _isSelected = false;
		public bool IsSelected {
			get {
				return _isSelected;
			}
			set {
				SetAndNotify(ref _isSelected, value);
			}
		}


		private bool _isEnabled = true;
		public bool IsEnabled {
			get {
				return _isEnabled;
			}
			set {
				if (SetAndNotify(ref _isEnabled, value)) {
					OnIsEnabledChanged();
				}
			}
		}

		private string _id = null;
		public string ID {
			get {
				return _id;
			}
			set {
				SetAndNotify(ref _id, value);
			}
		}


		private string _position = "0";
		public string Position {
			get {
				return _position;
			}
			set {
				int position;
				// Accepts only "" or integer text. Anything else is ignored and the previous value
				// stays.
				if (value == "" || int.TryParse(value, out position)) {
					SetAndNotify(ref _position, value);
				}
			}
		}

		private string _positionTextBox;
		public string PositionTextBox {
			get {
				return _positionTextBox;
			}
			set {
				int position;
				if (value == "" || int.TryParse(value, out position)) {
					SetAndNotify(ref _positionTextBox, value);
				}
			}
		}

		private bool _isPositionTextBoxVisible;
		public bool IsPositionTextBoxVisible {
			get {
				return _isPositionTextBoxVisible;
			}
			set {
				SetAndNotify(ref _isPositionTextBoxVisible, value);
			}
		}


		private TimeLengthHolder _initialDelayLengthHolder = new TimeLengthHolder(0);
		public TimeLengthHolder InitialDelayLengthHolder {
			get {
				return _initialDelayLengthHolder;
			}
			set {
				// Replacing the holder raises only the validity notification. Subscriptions to
				// LengthChanged are added by SetRecurringElement.
				_initialDelayLengthHolder = value;
				NotifyOfPropertyChange("IsInitialDelayValid");
			}
		}

		private TimeLengthHolder _repeatIntervalLengthHolder = new TimeLengthHolder(0);
		public TimeLengthHolder RepeatIntervalLengthHolder {
			get {
				return _repeatIntervalLengthHolder;
			}
			set {
				_repeatIntervalLengthHolder = value;
				NotifyOfPropertyChange("IsRepeatIntervalValid");
			}
		}


		private bool _isInitialDelayDifferentThanRepeatInterval;
		public bool IsInitialDelayDifferentThanRepeatInterval {
			get {
				return _isInitialDelayDifferentThanRepeatInterval;
			}
			set {
				if (SetAndNotify(ref _isInitialDelayDifferentThanRepeatInterval, value)) {
					OnIsInitialDelayDifferentThanRepeatIntervalChanged();
				}
			}
		}

		private bool _isPauseMainTimelineEnabled;
		public bool IsPauseMainTimelineEnabled {
			get {
				return _isPauseMainTimelineEnabled;
			}
			set {
				if (SetAndNotify(ref _isPauseMainTimelineEnabled, value)) {
					OnIsPauseMainTimelineEnabledChanged();
				}
			}
		}

		private bool _isWaitForTaskFinishEnabled;
		public bool IsWaitForTaskFinishEnabled {
			get {
				return _isWaitForTaskFinishEnabled;
			}
			set {
				if (SetAndNotify(ref _isWaitForTaskFinishEnabled, value)) {
					OnIsWaitForTaskFinishEnabledChanged();
				}
			}
		}


		public RecurringElementViewModel() {
			Position = "-999";
			NumberOfRandomSelections = new IntBackedString(2, int.MinValue, int.MaxValue);
			// These backing fields are written directly so their change handlers, which write to
			// Element, do not run while Element is still null.
			_isInitialDelayDifferentThanRepeatInterval = true;
			_isPauseMainTimelineEnabled = true;
			_isWaitForTaskFinishEnabled = true;
			// This equals the field's initial value, so SetAndNotify reports no change and no
			// handler runs.
			SelectedSelectionOption = SelectionOption.SelectRandomly;
		}

		public RecurringElementViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, ProfileManager profileManager, ITaskHolderFactory taskHolderFactory) {
			this.windowManager = windowManager;
			this.eventAggregator = eventAggregator;
			this.profileManager = profileManager;
			this.taskHolderFactory = taskHolderFactory;
		}


		public void SetRecurringElement(RecurringElement element) {
			// Task holders are rebuilt only when a different element is bound. Rebinding the same
			// element keeps them.
			if (Element != element) {
				IsInitialized = false;
			}

			// Element must be set before the setters below: each handler compares against Element,
			// finds the values equal and publishes nothing.
			Element = element;

			IsEnabled = element.IsEnabled;
			ID = element.ID;
			AllowSameTaskToBeSelectedMultipleTimes = element.AllowSameTaskToBeSelectedMultipleTimes;
			SelectedSelectionOption = SelectionOption.GetSelectionOption(element.SelectionBehavior);
			NumberOfRandomSelections = new IntBackedString(element.NumberOfRandomSelections, minimumAmountOfRandomSelections, maximumAmountOfRandomSelections);
			// Each call creates a new IntBackedString, so the handler is attached to the instance
			// that is now bound.
			NumberOfRandomSelections.ValueChangedDelayed += (s, e) => OnNumberOfRandomSelectionsChanged();
			IsInitialDelayDifferentThanRepeatInterval = element.IsInitialDelayDifferentThanRepeatInterval;
			IsPauseMainTimelineEnabled = element.IsPauseMainTimelineEnabled;
			IsWaitForTaskFinishEnabled = element.IsWaitForTaskFinishEnabled;

			InitialDelayLengthHolder = new TimeLengthHolder(element.InitialDelay);
			RepeatIntervalLengthHolder = new TimeLengthHolder(element.RepeatInterval);

			InitialDelayLengthHolder.LengthChanged += OnLengthHolderChanged;
			RepeatIntervalLengthHolder.LengthChanged += OnLengthHolderChanged;

			// A new timer is made on each bind. Each length change restarts it, so edits at 0 s,
			// 0.3 s and 0.6 s give one publish at about 1.1 s.
			lengthChangedUpdateDelayTimer = new DispatcherTimer();
			lengthChangedUpdateDelayTimer.Interval = TimeSpan.FromSeconds(0.5);

			// capture profile and timeline to prevent them from changing before the update happens
			Profile p = profileManager.ActiveProfile;
			Timeline t = profileManager.ActiveProfile.TimelineManager.SelectedTimeline;
			lengthChangedUpdateDelayTimer.Tick += (s, e) => {
				((DispatcherTimer)s).Stop();
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, t, p));
			};
		}

		private DispatcherTimer lengthChangedUpdateDelayTimer { get; set; }
		private void OnLengthHolderChanged() {
			// The element gets the new seconds immediately. Only the event is delayed by the
			// timer.
			Element.InitialDelay = InitialDelayLengthHolder.GetLengthInSeconds();
			Element.RepeatInterval = RepeatIntervalLengthHolder.GetLengthInSeconds();

			lengthChangedUpdateDelayTimer.Stop();
			lengthChangedUpdateDelayTimer.Start();

			NotifyOfPropertyChange("IsInitialDelayValid");
			NotifyOfPropertyChange("IsRepeatIntervalValid");
		}

		private void OnNumberOfRandomSelectionsChanged() {
			Element.NumberOfRandomSelections = NumberOfRandomSelections.Value;
			// Unlike the debounced length event, this publishes with null timeline and profile.
			eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
		}

		public void OnNumberOfRandomSelectionsInputComplete() {
			// Rewrites the text from the stored integer, so the field shows Value rather than the
			// raw typed text.
			NumberOfRandomSelections.ValueString = NumberOfRandomSelections.Value.ToString();
		}

		public void InitiliazeActiveRecurringElement() {
			// Returns early only when holders are already built for a bound element. Otherwise the
			// list is cleared, including when Element is null.
			if (IsInitialized && Element != null) {
				return;
			}

			TaskHolders.Clear();

			if (Element == null) {
				return;
			}

			List<TaskHolderViewModel> holders = new List<TaskHolderViewModel>();

			foreach (TaskHolder holder in Element.TaskHolders) {
				TaskHolderViewModel vm = taskHolderFactory.CreateTaskHolder();
				vm.SetTaskHolder(holder);
				holders.Add(vm);
			}

			// Added in one AddRange, then sorted once.
			TaskHolders.AddRange(holders);
			SortTaskHolders();
			IsInitialized = true;
		}

		public void SortTaskHolders() {
			List<TaskHolderViewModel> holders = TaskHolders.ToList();
			TaskHolders.Clear();
			// A holder without a task sorts under an empty name. The list is cleared and refilled
			// because it is sorted in place of the bound collection.
			TaskHolders.AddRange(holders.OrderBy(h => h.TaskHolder.Task?.Name ?? string.Empty, new NaturalComparer()));
		}


		private void OnIsEnabledChanged() {
			// Publishes only on a real difference. This handler also publishes a separate
			// enabled-changed event.
			if (IsEnabled != Element?.IsEnabled) {
				Element.IsEnabled = IsEnabled;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
				eventAggregator.Publish(new RecurringElementIsEnabledChangedEvent(Element));
			}
		}

		private void OnAllowSameTaskToBeSelectedMultipleTimesChanged() {
			if (AllowSameTaskToBeSelectedMultipleTimes != Element?.AllowSameTaskToBeSelectedMultipleTimes) {
				Element.AllowSameTaskToBeSelectedMultipleTimes = AllowSameTaskToBeSelectedMultipleTimes;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
			}
		}

		private void OnSelectedSelectionOptionChanged() {
			if (SelectedSelectionOption.selectionOption != Element?.SelectionBehavior) {
				Element.SelectionBehavior = SelectedSelectionOption.selectionOption;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
			}
		}


		private void OnIsInitialDelayDifferentThanRepeatIntervalChanged() {
			if (IsInitialDelayDifferentThanRepeatInterval != Element?.IsInitialDelayDifferentThanRepeatInterval) {
				Element.IsInitialDelayDifferentThanRepeatInterval = IsInitialDelayDifferentThanRepeatInterval;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
			}
		}

		private void OnIsPauseMainTimelineEnabledChanged() {
			if (IsPauseMainTimelineEnabled != Element?.IsPauseMainTimelineEnabled) {
				Element.IsPauseMainTimelineEnabled = IsPauseMainTimelineEnabled;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
			}
		}

		private void OnIsWaitForTaskFinishEnabledChanged() {
			if (IsWaitForTaskFinishEnabled != Element?.IsWaitForTaskFinishEnabled) {
				Element.IsWaitForTaskFinishEnabled = IsWaitForTaskFinishEnabled;
				eventAggregator.Publish(new RecurringElementChangedEvent(Element, null, null));
			}
		}

		/// <summary>
		/// Parses the typed position as an insertion slot in the current list and publishes a move.
		/// Non-numeric text does nothing.
		/// </summary>
		public void OnSubmitPosition() {
			Timeline timeline = profileManager.ActiveProfile.TimelineManager.SelectedTimeline;
			int originalIndex = timeline.RecurringElements.IndexOf(Element);

			if (originalIndex == -1) {
				return;
			}

			if (int.TryParse(PositionTextBox, out int newIndex)) {
				// Targets at or before the current index shift down by one. Element at index 3
				// with "1" typed gives slot 0. Element at index 1 with "4" typed keeps 4.
				if (originalIndex > newIndex - 1) {
					newIndex--;
				}

				// Values past the end become Count, which means the end of the list.
				if (newIndex < 0) {
					newIndex = 0;
				} else if (newIndex > timeline.RecurringElements.Count - 1) {
					newIndex = timeline.RecurringElements.Count;
				}

				// Slots originalIndex and originalIndex + 1 leave the order unchanged, so no event
				// is sent. Element at index 2 with "3" typed gives 3 and is skipped.
				if (newIndex != originalIndex && newIndex != originalIndex && newIndex != originalIndex + 1) {
					eventAggregator.Publish(new MoveRecurringElementEvent(Element, timeline, newIndex, null));
				}
			}
		}

		public void DeleteRecurringElement() {
			eventAggregator.Publish(new DeleteRecurringElementEvent(Element, profileManager.ActiveProfile.TimelineManager.SelectedTimeline, profileManager.ActiveProfile));
		}

		public void AddTaskHolderViewModel(TaskHolderViewModel taskHolder) {
			if (taskHolder == null) {
				return;
			}

			TaskHolders.Add(taskHolder);
			SortTaskHolders();
		}

		public void RemoveTaskHolderViewModel(TaskHolderViewModel taskHolder) {
			if (taskHolder != null) {
				TaskHolders.Remove(taskHolder);
			}

			// Runs even for a null argument. With one or no holders left, the options are reloaded
			// from Element.
			if (TaskHolders.Count <= 1) {
				ResetRecurringElementOptions();
			}
		}

		public void ResetRecurringElementOptions() {
			// Backing fields are set directly with manual notifications, so the change handlers do
			// not run and nothing is published.
			_allowSameTaskToBeSelectedMultipleTimes = Element.AllowSameTaskToBeSelectedMultipleTimes;
			NotifyOfPropertyChange("AllowSameTaskToBeSelectedMultipleTimes");

			_selectedSelectionOption = SelectionOptions.FirstOrDefault(o => o.selectionOption == Element.SelectionBehavior);
			NotifyOfPropertyChange("SelectedSelectionOption");

			// Keeps the same IntBackedString instance, so the ValueChangedDelayed handler from
			// SetRecurringElement stays attached.
			NumberOfRandomSelections.ResetWithValue(Element.NumberOfRandomSelections, minimumAmountOfRandomSelections, maximumAmountOfRandomSelections);
		}

		public void ShowPositionTextBox() {
			// Seeds the edit box with the current position before it is shown.
			PositionTextBox = Position;
			IsPositionTextBoxVisible = true;
		}

		public void HidePositionTextBox() {
			IsPositionTextBoxVisible = false;
		}
	}
}
