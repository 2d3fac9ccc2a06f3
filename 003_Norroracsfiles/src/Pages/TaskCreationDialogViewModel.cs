using Stylet;
using System;
using System.Linq;
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Pages
{
	/// <summary>
	/// The viewmodel for the dialog that is shown when the user creates, or
	/// edits an existing task.
	/// </summary>
	public class TaskCreationDialogViewModel : Screen
	{
		/// <summary>
		/// The window manager used to show dialogs from this viewmodel
		/// </summary>
		private IWindowManager windowManager;

		/// <summary>
		/// The profile manager that manages profiles and tasks.
		/// </summary>
		private ProfileManager profileManager;

		/// <summary>
		/// Holds the task length values from 0 to 99 hours 99 minutes 99 seconds
		/// Also has functionality for incrementing and decrementing the time length
		/// by a value.
		/// </summary>
		private TimeLengthHolder taskLengthHolder;

		/// <summary>
		/// Holds the nag interval length values from 0 to 99 hours 99 minutes 99 seconds
		/// Also has functionality for incrementing and decrementing the time length
		/// by a value.
		/// </summary>
		private TimeLengthHolder nagIntervalLengthHolder;

		/// <summary>
		/// The task that we are editing if there is a task that is open for editing,
		/// If we are creating a task, then this value is null.
		/// </summary>
		private Task task;

		/// <summary>
		/// Value indicating whether the dialog window is opne for editing an existing task
		/// </summary>
		private bool _isEditingExistingTask;

		/// <summary>
		/// Gets or sets whether the dialog window is open for editing an existing task
		/// </summary>
		public bool IsEditingExistingTask
		{
			get 
			{
				return _isEditingExistingTask;
			}
			private set
			{
				// The setter is private, so only this viewmodel switches between create mode and
				// edit mode.
				SetAndNotify(ref _isEditingExistingTask, value);
			}
		}

		/// <summary>
		/// List of task categories on the current profile set in the profile manager
		/// This is used as the source for the category selection combo box
		/// </summary>
		public BindableCollection<TaskCategory> Categories { get; set; }

		/// <summary>
		/// Gets or sets the category that is assigned to the current task
		/// </summary>
		public TaskCategory CurrentCategory { get; set; }
		
		/// <summary>
		/// Backing property for the selected category in the combo box
		/// </summary>
		private TaskCategory _selectedCategory;

		/// <summary>
		/// Gets or sets the selected category from the combo box
		/// </summary>
		public TaskCategory SelectedCategory
		{
			get 
			{ 
				return _selectedCategory;
			}
			set
			{
				SetAndNotify(ref _selectedCategory, value);
				// Stylet uses CanConfirmCreateTask as the guard for ConfirmCreateTask. Any input
				// that the guard compares must re-raise it, or the confirm button keeps a stale
				// enabled state.
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing field for the task name textbox
		/// </summary>
		private string _name;

		/// <summary>
		/// Gets or sets the task name
		/// </summary>
		public string Name
		{ 
			get 
			{
				return _name;
			}
			set
			{
				SetAndNotify(ref _name, value);

				this.NotifyOfPropertyChange("CanConfirmCreateTask");
				// A name change can also show or hide the invalid-name warning, so it is re-raised
				// along with the guard.
				this.NotifyOfPropertyChange("ShowInvalidTaskNameMessage");
			}
		}

		/// <summary>
		/// Gets or sets the hours textbox
		/// </summary>
		public string Hours
		{
			get
			{
				return taskLengthHolder.Hours;
			}
			set
			{
				// The holder owns the stored value. Hours is raised after the assignment so the
				// view re-reads whatever the holder kept.
				taskLengthHolder.Hours = value;
				this.NotifyOfPropertyChange("Hours");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets or sets the minutes textbox
		/// </summary>
		public string Minutes
		{
			get
			{
				return taskLengthHolder.Minutes;
			}
			set
			{
				taskLengthHolder.Minutes = value;
				this.NotifyOfPropertyChange("Minutes");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets or sets the seconds textbox
		/// </summary>
		public string Seconds
		{
			get
			{
				return taskLengthHolder.Seconds;
			}
			set
			{
				taskLengthHolder.Seconds = value;
				this.NotifyOfPropertyChange("Seconds");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets a value that shows the invalid task name message when 
		/// the entered name is a duplicate or too long.
		/// </summary>
		public bool ShowInvalidTaskNameMessage
		{
			get 
			{
				 // This early return is needed because IsDuplicateTaskName reports true for the
				 // edited task's own unchanged name. Without it, the warning would show as soon as
				 // an existing task is opened.
				 if(IsEditingExistingTask)
				 {
					 // task can be null in edit mode, for example after EditTask(null) or after
					 // the parameterless constructor.
					 if(Name == task?.Name)
					 {
						return false;
					 }
				 }
				// The IsNullOrEmpty test must come first. IsNameValid reads Name.Length and would
				// throw on a null name. An empty name never shows the warning.
				return (!(String.IsNullOrEmpty(Name)) && (IsDuplicateTaskName() || !IsNameValid())); 
			}
		}

		/// <summary>
		/// Backing property for the check box that determines whether
		/// the task is a countdown timer, or a stopwatch.
		/// </summary>
		private bool _isStopwatch;

		/// <summary>
		/// This determines whether the created task is a countdown timer, or
		/// a stopwatch.
		/// </summary>
		public bool IsStopwatch
		{
			get
			{
				return _isStopwatch;
			}
			set
			{
				SetAndNotify(ref _isStopwatch, value);

				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing property for the property that determines whether
		/// confirmation is required after the length of the task is elapased
		/// </summary>
		private bool _isConfirmationRequiredAfterLengthElapsed;

		/// <summary>
		/// True if when the duration of the task has elapased, that the
		/// application will prompt the user for confirmation that they 
		/// have completed the task. False if when the duration of the task
		/// has elapsed, that the task immediately completes.
		/// </summary>
		public bool IsConfirmationRequiredAfterLengthElapsed
		{
			get { return _isConfirmationRequiredAfterLengthElapsed; }
			set 
			{
				SetAndNotify(ref _isConfirmationRequiredAfterLengthElapsed, value);
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing property for the property that determines whether
		/// the task is continued after the length is elapsed.
		/// </summary>
		private bool _isContinuedAfterLengthElapsed = true;

		/// <summary>
		/// True if when the duration of the task has elapsed, that the
		/// task will continue beyond the point of confirmation, and start
		/// counting upwards, showing the amount of time that the user has
		/// spent after the length of the task has elapsed.
		/// False if when the duration of the task has elapsed, that the
		/// task will end at the point of confirmation.
		/// </summary>
		public bool IsContinuedAfterLengthElapsed
		{
			get { return _isContinuedAfterLengthElapsed; }
			set 
			{ 
				SetAndNotify(ref _isContinuedAfterLengthElapsed, value);

				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing property for the property that determines whether
		/// the task nags the user when the confirmation dialog window
		/// is present
		/// </summary>
		private bool _isNagDuringConfirmationEnabled;

		/// <summary>
		/// Gets or sets a value indicating whether the application after the task has been completed,
		/// the application will start showing flashing notification periodically so that
		/// the application is forcefully in the users attention until they acknowledge that they
		/// have completed the task.
		/// </summary>
		public bool IsNagDuringConfirmationEnabled 
		{ 
			get 
			{
				return _isNagDuringConfirmationEnabled;
			}
			set
			{
				SetAndNotify(ref _isNagDuringConfirmationEnabled, value);
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing property for a property that determines whether
		/// the task nags the user at a custom interval
		/// </summary>
		private bool _isCustomNagIntervalEnabled;

		/// <summary>
		/// Gets or sets a value indicating whether application after a custom interval
		/// has elapsed, the application will start showing flashing notification periodically so that
		/// the application is forcefully in the users attention until they acknowledge that they
		/// have completed the task.
		/// </summary>
		public bool IsCustomNagIntervalEnabled
		{ 
			get 
			{
				return _isCustomNagIntervalEnabled;
			}
			set
			{
				SetAndNotify(ref _isCustomNagIntervalEnabled, value);

				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Backing property for a property that determines whether the
		/// event is logged to the history list
		/// </summary>
		private bool _logTaskHistory = true;

		/// <summary>
		/// Gets or sets a value indicating whether the task is history logged,
		/// and if so, when the task has end, it will log that event to the history list.
		/// </summary>
		public bool LogTaskHistory
		{
			get
			{
				return _logTaskHistory;
			}
			set
			{
				SetAndNotify(ref _logTaskHistory, value);

				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets or sets the interval hours textbox
		/// </summary>
		public string NagIntervalHours
		{
			get
			{
				return nagIntervalLengthHolder.Hours;
			}
			set
			{
				nagIntervalLengthHolder.Hours = value;
				this.NotifyOfPropertyChange("NagIntervalHours");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets or sets the interval minutes textbox
		/// </summary>
		public string NagIntervalMinutes
		{
			get
			{
				return nagIntervalLengthHolder.Minutes;
			}
			set
			{
				nagIntervalLengthHolder.Minutes = value;
				this.NotifyOfPropertyChange("NagIntervalMinutes");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// Gets or sets the interval seconds textbox
		/// </summary>
		public string NagIntervalSeconds
		{
			get
			{
				return nagIntervalLengthHolder.Seconds;
			}
			set
			{
				nagIntervalLengthHolder.Seconds = value;
				this.NotifyOfPropertyChange("NagIntervalSeconds");
				this.NotifyOfPropertyChange("CanConfirmCreateTask");
			}
		}

		/// <summary>
		/// The viewmodel for the dialog that is shown when creating, or editing
		/// a task in the program.
		/// </summary>
        public TaskCreationDialogViewModel()
		{
            // These are fixed sample values. profileManager, windowManager and Categories stay
            // null after this constructor.
            Name = "Test Name";
            taskLengthHolder = new TimeLengthHolder(1000);
            nagIntervalLengthHolder = new TimeLengthHolder(1000);
            IsEditingExistingTask = true;
            IsStopwatch = false;
            IsConfirmationRequiredAfterLengthElapsed = true;
            IsContinuedAfterLengthElapsed = true;
        }

        /// <summary>
        /// The viewmodel for the dialog that is shown when creating, or editing
        /// a task in the program.
        /// </summary>
        /// <param name="windowManager">The window manager</param>
        /// <param name="profileManager">The profile manager</param>
        public TaskCreationDialogViewModel(IWindowManager windowManager, ProfileManager profileManager)
		{
			this.windowManager = windowManager;
			this.profileManager = profileManager;
			Categories = new BindableCollection<TaskCategory>();
			InitializedCategories();
            // The category with a null ID is the default selection. InitializedCategories places
            // it first in the list.
            SelectedCategory = Categories.FirstOrDefault(x => x.ID == null);
			taskLengthHolder = new TimeLengthHolder();
			nagIntervalLengthHolder = new TimeLengthHolder();
        }

        /// <summary>
        /// Pulls in the task categories from the item manager into the view model
        /// 
        /// Clears the existing task categories if there are any categories already
        /// present
        /// </summary>
        private void InitializedCategories()
		{
			// ToList copies the profile's categories, so the Remove and Insert below leave the
			// profile's collection untouched.
			var objectList = profileManager.ActiveProfile.TaskManager.TaskCategories.ToList();
			// The null-ID category is taken out before sorting and reinserted at index 0. This
			// keeps it at the top regardless of its name.
			var removing = objectList.FirstOrDefault(x => x.ID == null);
			objectList.Remove(removing);
			objectList = objectList
						.OrderBy(x => x.Name, new NaturalComparer())
						.ToList();
			objectList.Insert(0, removing);
			Categories.Clear();
			Categories.AddRange(objectList);
        }

        /// <summary>
        /// Disables the state of a stop watch
        /// </summary>
        public void DisableStopwatch()
        {
            // The value is already false, so SetAndNotify would raise nothing. The explicit
            // notification makes bound controls re-read the unchanged value.
            if (!IsStopwatch)
            {
                this.NotifyOfPropertyChange("IsStopwatch");
                return;
            }
            IsStopwatch = false;
        }

        /// <summary>
        /// Enables the stopwatch
        /// </summary>
        public void EnableStopwatch()
        {
            // Same re-sync as DisableStopwatch: the notification is re-raised when the value is
            // already true.
            if (IsStopwatch)
            {
                this.NotifyOfPropertyChange("IsStopwatch");
            }
            else
            {
                IsStopwatch = true;
            }
            // A negative length is reset to 0:0:0 when switching to stopwatch mode. Each setter
            // raises its own field and the guard.
            if (GetTaskLength() < 0)
            {
                Hours = "0";
                Minutes = "0";
                Seconds = "0";
            }
        }

        /// <summary>
        /// Gets the task length in seconds
        /// </summary>
        /// <returns>The length of the task in seconds</returns>
        public int GetTaskLength()
		{
			return taskLengthHolder.GetLengthInSeconds();
		}

		/// <summary>
		/// Sets the length of the task using the length in seconds
		/// </summary>
		/// <param name="lengthInSeconds">The amount of time in seconds</param>
		public void SetTaskLength(int lengthInSeconds)
		{
			// SetLength bypasses the Hours, Minutes and Seconds setters, so their notifications
			// are raised here by hand.
			taskLengthHolder.SetLength(lengthInSeconds);
			this.NotifyOfPropertyChange("Hours");
			this.NotifyOfPropertyChange("Minutes");
			this.NotifyOfPropertyChange("Seconds");
		}

		/// <summary>
		/// Gets the interval length in seconds
		/// </summary>
		/// <returns>The length of the interval in seconds</returns>
		public int GetNagIntervalLength()
		{
			return nagIntervalLengthHolder.GetLengthInSeconds();
		}

		/// <summary>
		/// Sets the length of the custom nag interval using the length in seconds
		/// </summary>
		/// <param name="lengthInSeconds">The amount of time in seconds</param>
		public void SetNagIntervalLength(int lengthInSeconds)
		{
			// SetLength bypasses the interval setters, so each interval field is raised here by
			// hand.
			nagIntervalLengthHolder.SetLength(lengthInSeconds);
			this.NotifyOfPropertyChange("NagIntervalHours");
			this.NotifyOfPropertyChange("NagIntervalMinutes");
			this.NotifyOfPropertyChange("NagIntervalSeconds");
		}

		/// <summary>
		/// Updates the view model to use the properties of an existing task, used when
		/// a task already exists, e.g. editing an existing task.
		/// </summary>
		/// <param name="task">The task being edited</param>
		public void EditTask(Task task)
		{
			// The flag is set before the null check. EditTask(null) therefore leaves edit mode on
			// with no task, and CanConfirmCreateTask stays false.
			this.IsEditingExistingTask = true;

            // If no task is given, just return.
            if (task == null)
			{
				return;
			}

			// Keep track of the task being edited
			// until the changes are confirmed in the dialog window.
			this.task = task;

			// Both holders are replaced rather than updated. Nothing announces the new values
			// until the notifications at the end of this method.
			taskLengthHolder = new TimeLengthHolder(task.DefaultLength);
			nagIntervalLengthHolder = new TimeLengthHolder(task.CustomNagInterval);

			// The textboxes are pre-filled with the task's
			// current name and length, and the selected category
			// will be the category of the current task
			// we are editing.
			Name = task.Name;
			IsStopwatch = task.IsStopwatch;
			IsConfirmationRequiredAfterLengthElapsed = task.IsConfirmationRequiredAfterLengthElapsed;
			IsContinuedAfterLengthElapsed = task.IsContinuedAfterLengthElapsed;
			IsNagDuringConfirmationEnabled = task.IsNagDuringConfirmationEnabled;
			IsCustomNagIntervalEnabled = task.IsCustomNagIntervalEnabled;
			LogTaskHistory = task.LogTaskHistory;

			// Categories are matched by ID. If none matches, the selection stays at the
			// constructor's null-ID default.
			TaskCategory cat = Categories
								.FirstOrDefault(x => x.ID == (task.CategoryID));

			// If an existing category is found, select it
			// in the combobox.
			if (cat != null)
			{
				CurrentCategory = cat;
				SelectedCategory = cat;
			}
						
			// The holders were swapped directly, so all six time fields must be re-announced for
			// the textboxes to refresh.
			this.NotifyOfPropertyChange("Hours");
			this.NotifyOfPropertyChange("Minutes");
			this.NotifyOfPropertyChange("Seconds");
			this.NotifyOfPropertyChange("NagIntervalHours");
			this.NotifyOfPropertyChange("NagIntervalMinutes");
			this.NotifyOfPropertyChange("NagIntervalSeconds");
		}

		/// <summary>
		/// Gets a value determining whether the user can create a new task given
		/// the current values within the view model.
		/// </summary>
		public bool CanConfirmCreateTask
		{
			get 
			{
				// If the name is not valid, return false
				if(String.IsNullOrEmpty(Name) || !IsNameValid())
				{
					return false;
				}

				if(IsEditingExistingTask)
				{
					// Edit mode without a task can never confirm.
					if(task == null)
					{
						return false;
					}
					// If any setting differs from the original task,
					// the changes can be confirmed unless a changed name is a duplicate.
					if(this.task.IsStopwatch != this.IsStopwatch || 
						this.task.IsConfirmationRequiredAfterLengthElapsed != this.IsConfirmationRequiredAfterLengthElapsed ||
						this.task.IsContinuedAfterLengthElapsed != this.IsContinuedAfterLengthElapsed || 
						this.task.CategoryID != this.SelectedCategory.ID || 
						this.task.DefaultLength != this.GetTaskLength() ||
						this.task.IsNagDuringConfirmationEnabled != this.IsNagDuringConfirmationEnabled ||
						this.task.IsCustomNagIntervalEnabled != this.IsCustomNagIntervalEnabled ||
						this.task.CustomNagInterval != this.GetNagIntervalLength() ||
						this.task.LogTaskHistory != this.LogTaskHistory)
					{
						// An unchanged name is accepted here. IsDuplicateTaskName would report the
						// task's own name as a duplicate.
						return this.Name == this.task.Name || !IsDuplicateTaskName();
					}
					else
					{
						// Otherwise the changes can only be confirmed if the
						// name has changed and is not a duplicate.
						return (this.Name != this.task.Name && 
								!IsDuplicateTaskName());
					}
				}
				// In create mode, only the name is checked. The category and lengths do not affect
				// the guard.
				return (!(IsDuplicateTaskName()));
			}
		}

        /// <summary>
        /// Confirms the dialog
        /// </summary>
		public void ConfirmCreateTask()
		{
			// Stylet passes true as the dialog result. The caller reads the entered values from
			// this viewmodel afterwards.
			this.RequestClose(true);
		}


		/// <summary>
		/// Gets a value determining whether the name for the task is
		/// a valid name.
		/// </summary>
		/// <returns>Whether the name is valid</returns>
		private bool IsNameValid()
		{
			// For example, a 199-character name is accepted and a 200-character name is rejected.
			return Name.Length < 200;
		}

		/// <summary>
		/// Gets a value determining whether the name for the task is
		/// a duplicate name.
		/// </summary>
		/// <returns>Whether the name is a duplicate</returns>
		private bool IsDuplicateTaskName()
		{
			// Creates a list of all task names so we can detect if
			// there is a duplicate name.
			List<string> taskNames = new List<string>();

			// Loops through all the tasks in the task manager
			// and stores their name property in a list.
			foreach (Task item in profileManager.ActiveProfile.TaskManager.Tasks)
			{
				// Names come from every task in the active profile, across all categories.
				taskNames.Add(item.Name);
			}
			
			// If editing an existing task, remove the current task
			// so we can see if the new name is the same name as the task.
			if (IsEditingExistingTask && task != null)
			{
				// An unchanged name in edit mode counts as a duplicate. The callers test the
				// unchanged case before relying on this result.
				if (Name == task.Name)
				{
					return true;
				}
				// List.Remove drops only the first exact match. Another task with the same name
				// therefore still counts as a duplicate.
				taskNames.Remove(task.Name);
			}
			
			// Checks if the list contains any elements that are the same as the Name's value,
			// if it contains at least one, then it returns true because we do not want
			// a duplicate task name created.
			return taskNames.Contains(Name, new StringToLowerComparer());	
		}

        // Gets or sets whether the alert border should flash
        public bool FlashAlertBorder
        {
            get
            {
                return _flashAlertBorder;
            }
            set
            {
                _flashAlertBorder = value;
                // This always notifies, even when the value is unchanged, so each
                // TriggerFlashAlertBorder call raises the change again.
                this.NotifyOfPropertyChange("FlashAlertBorder");
            }
        }
        private bool _flashAlertBorder;
        public void TriggerFlashAlertBorder()
        {
            this.FlashAlertBorder = true;
        }
    }
}
