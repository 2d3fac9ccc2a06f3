/*
 * Shows a profile's task history entries in a filtered, sorted WPF list and lets the user add,
 * edit, rename, delete and export them. The constructor loads the active profile's entries from
 * TaskHistoryEntryRepository into HistoryEntries, which backs the CollectionViewSource the view
 * binds to. A date-range filter and a comparer built from a shared sort strategy are then applied
 * to that view. The date range can be set from either end or from a dropdown of preset ranges, and
 * these three paths keep each other in step and re-run the filter. Edits and renames change the
 * TaskHistoryEntry objects in place, write them through the repository and then re-filter and
 * re-sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;
using Stylet;
using NorroRa.DataAccess;
using NorroRa.DragDrop;
using NorroRa.Events;
using NorroRa.Models;
using NorroRa.Models.History;
using NorroRa.Pages.History;
using NorroRa.Utilities;

namespace NorroRa.Pages
{
    /// <summary>
    /// Stylet screen for the history window; it subscribes to the event aggregator so that a closed
    /// profile or a shutdown request closes it.
    /// </summary>
    public class TaskHistoryViewModel : Screen, IHandle<CloseProfileEvent>, IHandle<SystemRequestShutDownEvent>
    {
        private IWindowManager _windowManager;
        private IConfirmationDialogFactory _confirmationDialogFactory;
        private IEventAggregator _eventAggregator;
        private ProfileManager _profileManager;
        private TaskHistoryEntryRepository _taskHistoryEntryRepository;
        private ITaskHistoryEntryCreationDialogFactory _taskHistoryEntryCreationDialogFactory;
        /// <summary>
        /// Captured once from ProfileManager.ActiveProfile during construction; the methods here
        /// read Profile.Name to choose whose entries the repository reads and writes.
        /// </summary>
        private Profile Profile { get; set; }
        /// <summary>
        /// Shared between the sort methods and ApplySortStrategy, so the last chosen key and
        /// direction are applied again after every add or edit.
        /// </summary>
        private TaskHistoryEntryViewModelSortStrategy _sortStrategy { get; set; }

        private TaskHistoryEntryViewModel _selectedItem;
        /// <summary>
        /// Field initialisers bypass the setters. Until a preset or the user sets the range, it
        /// runs from one year ago to today's midnight rather than to 23:59:59, and
        /// OnDateRangeChanged has not run for it.
        /// </summary>
        private DateTime _selectedDateRangeMin = DateTime.Now.AddYears(-1).Date;
        private DateTime _selectedDateRangeMax = DateTime.Now.Date;
        private DateTime _selectableDateStart = new DateTime(2000, 1, 1);
        /// <summary>
        /// Fixed at construction time, like the presets built in InitializeDateRange.
        /// </summary>
        private DateTime _selectableDateEnd = DateTime.Now.ToLocalTime();
        private string _windowTitle = "Task History";
        private bool _isTopmost;
        /// <summary>
        /// Starts true and is switched off only by the check box in the delete confirmation dialog;
        /// nothing here saves it to the profile.
        /// </summary>
        private bool _showConfirmDialogBeforeDeleting = true;
        private BindableCollection<DateRangeSelection> _dateRangeSelections = new BindableCollection<DateRangeSelection>();
        private DateRangeSelection _selectedDateRangeSelection;

        public TaskHistoryDragHandler HistoryDragHandler { get; set; }
        public TaskHistoryDropHandler HistoryDropHandler { get; set; }
        public TaskDurationListViewModel TaskDurationListViewModel { get; set; }
        public TaskDurationSectionViewModel TaskDurationSectionViewModel { get; set; }
        public TaskDurationEntryDetailsViewModel SelectedTaskDurationEntryDetailsViewModel { get; set; }

        // This has to be HistoryEntryViewModel because a binding occurs
        public TaskHistoryEntryViewModel SelectedItem 
        { 
            get => _selectedItem; 
            set => SetAndNotify(ref _selectedItem, value);
        }

        public DateTime SelectedDateRangeMin
        {
            get => _selectedDateRangeMin;
            set 
            { 
                // If the entered value is beyond the max, then force it to be the max date
                if (value > SelectedDateRangeMax)
                {
                    // Clamping to the max's date gives midnight of the last day: with a max of 10
                    // March 23:59:59, entering 12 March makes the min 10 March 00:00.
                    value = SelectedDateRangeMax.Date;
                }
                
                // SetAndNotify reports whether the value changed, so assigning the same date again
                // neither notifies nor re-filters.
                if (SetAndNotify(ref _selectedDateRangeMin, value))
                {
                    OnDateRangeChanged();
                }
            }
        }

        public DateTime SelectedDateRangeMax
        {
            get => _selectedDateRangeMax;
            set
            {
                // If the entered value is preceeding the min, then force it to be the min date
                if (value < SelectedDateRangeMin)
                {
                    value = SelectedDateRangeMin.Date;
                }

                // We add 86399 which is the HH:mm:ss representation for 23:59:59 to 
                // the end time which helps it be more inclusive in range. Better 
                // user experience this way when filtering by date range in lists.
                value = value.Date.AddSeconds(86399);
                
                // The end is always stored as the last second of its day, so choosing 5 March
                // stores 5 March 23:59:59. That is the form the preset EndDate values hold, which
                // lets OnDateRangeChanged match them by plain equality.
                if (SetAndNotify(ref _selectedDateRangeMax, value))
                {
                    OnDateRangeChanged();
                }
            }
        }

        public DateTime SelectableDateStart
        {
            get => _selectableDateStart;
            set => SetAndNotify(ref _selectableDateStart, value);
        }

        public DateTime SelectableDateEnd
        {
            get => _selectableDateEnd;
            set => SetAndNotify(ref _selectableDateEnd, value);
        }

        public BindableCollection<TaskHistoryEntryViewModel> HistoryEntries { get; set; }
        public CollectionViewSource ViewableHistoryEntries { get; set; }

        public string WindowTitle
        {
            get => _windowTitle;
            set => SetAndNotify(ref _windowTitle, value);
        }

        public bool IsTopmost 
        { 
            get => _isTopmost; 
            set => SetAndNotify(ref _isTopmost, value); 
        }
        
        public bool ShowConfirmDialogBeforeDeletingHistoryEntry 
        { 
            get => _showConfirmDialogBeforeDeleting; 
            set => SetAndNotify(ref _showConfirmDialogBeforeDeleting, value); 
        }

        public BindableCollection<DateRangeSelection> DateRangeSelections 
        {
            get => _dateRangeSelections;
            set => SetAndNotify(ref _dateRangeSelections, value);
        }

        public DateRangeSelection SelectedDateRangeSelection
        {
            get => _selectedDateRangeSelection; 
            set
            {
                // Only a real change starts the update. OnDateRangeChanged assigns this property
                // back, and this equality check is what stops that from looping.
                if (SetAndNotify(ref _selectedDateRangeSelection, value))
                {
                    OnSelectedDateRangeSelectionChanged();
                }
            }
        }
        
        /// <summary>
        /// Leaves every dependency and collection unset; members that use them need the full
        /// constructor.
        /// </summary>
        public TaskHistoryViewModel()
        {
        }

        public TaskHistoryViewModel(IWindowManager windowManager, IEventAggregator eventAggregator,
            IConfirmationDialogFactory confirmationDialogFactory, ProfileManager profileManager, 
            TaskHistoryEntryRepository historyEntryRepository, TaskDurationSectionViewModel taskDurationViewModel, 
            TaskDurationListViewModel taskDurationListViewModel, 
            TaskDurationEntryDetailsViewModel selectedTaskDurationEntryDetailsViewModel,
            ITaskHistoryEntryCreationDialogFactory taskHistoryEntryCreationDialogFactory)
        {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            // Subscribing here is what routes CloseProfileEvent and SystemRequestShutDownEvent to
            // the Handle methods below.
            _eventAggregator.Subscribe(this);
            _confirmationDialogFactory = confirmationDialogFactory;
            _profileManager = profileManager;
            _taskHistoryEntryRepository = historyEntryRepository;
            TaskDurationSectionViewModel = taskDurationViewModel;
            // ConductWith ties each child screen's activation, deactivation and closing to this
            // screen's lifecycle in Stylet.
            TaskDurationSectionViewModel.ConductWith(this);
            TaskDurationListViewModel = taskDurationListViewModel;
            TaskDurationListViewModel.ConductWith(this);
            SelectedTaskDurationEntryDetailsViewModel = selectedTaskDurationEntryDetailsViewModel;
            SelectedTaskDurationEntryDetailsViewModel.ConductWith(this);
            _taskHistoryEntryCreationDialogFactory = taskHistoryEntryCreationDialogFactory;

            HistoryDragHandler = new TaskHistoryDragHandler();
            // The drop handler gets a reference back to this view model; the drag handler gets
            // none.
            HistoryDropHandler = new TaskHistoryDropHandler(this);
            
            // Runs last, so every dependency field is set before entries are loaded and filtered.
            Initialize();
        }

        /// <summary>
        /// The order matters. Profile must be set before entries are loaded, and the presets must
        /// exist before LoadProfileSettings indexes into them. The child view models are wired only
        /// after the view holds filtered, sorted data.
        /// </summary>
        private void Initialize()
        {
            // Initialize containers for holding the history entries
            HistoryEntries = new BindableCollection<TaskHistoryEntryViewModel>();
            ViewableHistoryEntries = new CollectionViewSource();
            // Setting Source makes WPF create View. For a list source such as BindableCollection
            // that view is a ListCollectionView, which ApplySortStrategy needs for CustomSort.
            ViewableHistoryEntries.Source = HistoryEntries;
            _sortStrategy = new TaskHistoryEntryViewModelSortStrategy();

            SetProfile();
            LoadGlobalSettings();
            InitializeHistoryEntries();
            
            InitializeDateRange();
            FilterAndSortCollection();
            
            // Selecting a preset here runs OnSelectedDateRangeSelectionChanged, which sets both
            // range ends and applies the filter again.
            LoadProfileSettings();
            // Makes the first visible entry, after filtering and sorting, the view's current item.
            ViewableHistoryEntries.View.MoveCurrentToFirst();

            // Wires a chain: the section view model reads this view model's visible history, the
            // list reads from the section, and the details view reads its selected item from the
            // section.
            TaskDurationSectionViewModel.SetViewableTaskHistorySource(this);
            TaskDurationListViewModel.SetViewableTaskDurationsSource(TaskDurationSectionViewModel);
            SelectedTaskDurationEntryDetailsViewModel.SetSelectedItemSource(TaskDurationSectionViewModel);
        }

        private void SetProfile()
        {
            Profile = _profileManager.ActiveProfile;
        }

        /// <summary>
        /// With no profile or no settings, no preset is selected and the range keeps its initial
        /// field values.
        /// </summary>
        private void LoadProfileSettings()
        {
            // Try setting the saved historic date range, default to first item otherwise
            if (Profile == null || Profile.Settings == null)
            {
                return;
            }
            
            int selectionIndex = Profile.Settings.SelectedTaskHistoryDateTimeRangeSelectionIndex;
            // A saved index outside the list, such as -1 or 8 with the eight presets, falls back
            // to the first preset, Today.
            if (selectionIndex >= 0 && DateRangeSelections.Count > selectionIndex)
            {
                SelectedDateRangeSelection = DateRangeSelections[selectionIndex];
            }
            else
            {
                // Needs InitializeDateRange to have filled the list first; an empty list would
                // fail on this index.
                SelectedDateRangeSelection = DateRangeSelections[0];
            }
        }

        private void FilterAndSortCollection()
        {
            ApplyCollectionFilter();
            ApplySortStrategy();
        }

        private void LoadGlobalSettings()
        {
            // Nothing currently..
        }
        
        private void InitializeHistoryEntries()
        {
            // Without a profile name there is nothing to load, and HistoryEntries stays empty.
            if (Profile?.Name == null)
            {
                return;
            }

            // Loads every stored entry of the profile. The date range only hides entries through
            // the view filter and never limits what is read here.
            List<TaskHistoryEntry> historyEntries = _taskHistoryEntryRepository.GetAllHistoryEntries(Profile.Name);
            InitializeHistoryEntryViewModels(historyEntries);
        }

        /// <summary>
        /// Builds the dropdown presets once, from the day the view model is constructed. Every
        /// preset ends at today 23:59:59 and starts at midnight of its first day, counting today as
        /// one of its days.
        /// </summary>
        private void InitializeDateRange()
        {
            // Computed once, so every preset shares exactly the same end value.
            DateTime now = DateTime.Now.Date.AddSeconds(86399);
            
            // Add different date ranges that will be selectable in a dropdown
            DateRangeSelections.Clear();
            DateRangeSelections.Add(new DateRangeSelection(
                "Today", now.Date, now, false));
            DateRangeSelections.Add(new DateRangeSelection(
                "Last 2 Days", 
                now.Date - TimeSpan.FromDays(1), // 2 days inclusive of todays date
                now, false));
            DateRangeSelections.Add(new DateRangeSelection(
                "Last 7 Days", 
                now.Date - TimeSpan.FromDays(6), // 7 days inclusive of todays date
                now, false));
            DateRangeSelections.Add(new DateRangeSelection(
                "Last 30 Days", 
                now.Date - TimeSpan.FromDays(29), // 30 days inclusive of todays date
                now, false));
            DateRangeSelections.Add(new DateRangeSelection(
                "Last 90 Days", 
                now.Date - TimeSpan.FromDays(89), // 90 days inclusive of todays date
                now, false));
            DateRangeSelections.Add(new DateRangeSelection(
                "Last 365 Days", 
                now.Date - TimeSpan.FromDays(364), // 365 days inclusive of todays date
                now, false));
            // On the 15th, now.Day - 1 is 14 and the start is the 1st. On the 1st nothing is
            // subtracted, so This Month has the same dates as Today.
            DateRangeSelections.Add(new DateRangeSelection(
                "This Month", 
                now.Date - TimeSpan.FromDays(now.Day-1), // from the first day of the month
                now, false));
            // The only entry with IsCustom set. OnDateRangeChanged overwrites its dates with any
            // range that matches no other preset, so its three-day default lasts only until then.
            DateRangeSelections.Add(new DateRangeSelection(
                "Custom Range...",
                now.Date - TimeSpan.FromDays(3), // regular default
                now, true));
        }
         
        /// <summary>
        /// Sets both range ends from the chosen preset and saves that preset's index in the profile
        /// settings.
        /// </summary>
        private void OnSelectedDateRangeSelectionChanged()
        {
            // Setting one end can select another entry (the custom one), so both dates are read first,
            // and the end is moved first when the new range starts after the current one ends.
            DateTime startDate = SelectedDateRangeSelection.StartDate;
            DateTime endDate = SelectedDateRangeSelection.EndDate;
            // Example: with the range 1–3 March and a preset of 10–12 March, setting the min first
            // would clamp it to 3 March, so the max is moved to 12 March first. Nested calls can
            // pass through the custom entry before the second setter leaves the matching preset
            // selected.
            if (startDate > SelectedDateRangeMax)
            {
                SelectedDateRangeMax = endDate;
            }
            SelectedDateRangeMin = startDate;
            SelectedDateRangeMax = endDate;

            // IndexOf is taken after the setters, which may have switched
            // SelectedDateRangeSelection to another entry, so the saved index is the one that
            // ended up selected.
            int index = DateRangeSelections.IndexOf(SelectedDateRangeSelection);
            // The event is published only when the stored index changes, and it names the one
            // setting that changed.
            if (Profile != null && Profile.Settings != null && Profile.Settings.SelectedTaskHistoryDateTimeRangeSelectionIndex != index)
            {
                Profile.Settings.SelectedTaskHistoryDateTimeRangeSelectionIndex = index;
                _eventAggregator.Publish(new ProfileSettingsChangedEvent(Profile, ProfileSetting.SelectedTaskHistoryDateTimeRangeSelectionIndex));
            }
        }
        
        /// <summary>
        /// Clears first, so calling this again replaces the list instead of appending to it.
        /// </summary>
        private void InitializeHistoryEntryViewModels(List<TaskHistoryEntry> historyEntries)
        {
            HistoryEntries.Clear();
            
            // From database
            for (int index = 0; index < historyEntries.Count; index++)
            {
                TaskHistoryEntry historyEntry = historyEntries[index];
                CreateHistoryEntryViewModel(historyEntry);
            }
        }

        private void CreateHistoryEntryViewModel(TaskHistoryEntry entry)
        {
            TaskHistoryEntryViewModel entryViewModel = new TaskHistoryEntryViewModel(entry);
            HistoryEntries.Add(entryViewModel);
        }

        /// <summary>
        /// The new view model is appended to HistoryEntries. Filtering and sorting again places it
        /// in the view, or hides it if it lies outside the date range.
        /// </summary>
        private void AddHistoryEntryToCollectionsAndRefresh(TaskHistoryEntry entry)
        {
            CreateHistoryEntryViewModel(entry);
            FilterAndSortCollection();
        }

        /// <summary>
        /// Called by both range setters after a real change. The dropdown shows the preset whose
        /// StartDate and EndDate equal the range exactly; if there is none, it shows the custom
        /// entry holding the range.
        /// </summary>
        private void OnDateRangeChanged()
        {
            // Check if current date range matches a defined time range selection, in that case show it in the dropdown
            DateRangeSelection selection = DateRangeSelections.FirstOrDefault(x => x.StartDate == SelectedDateRangeMin 
                                                                       && x.EndDate == SelectedDateRangeMax);
            // The first match in list order wins. On the first of a month, This Month and Today
            // have the same dates, so Today is selected.
            if (selection != null)
            {
                SelectedDateRangeSelection = selection;
            }
            else
            {
                // Since it is custom, the custom range in the dropdown need updating
                selection = DateRangeSelections.FirstOrDefault(x => x.IsCustom);
                // Assigning the custom entry, or a preset, starts
                // OnSelectedDateRangeSelectionChanged, which sets the same dates again. Those
                // setters see no change and stop.
                if (selection != null)
                {
                    selection.StartDate = SelectedDateRangeMin;
                    selection.EndDate = SelectedDateRangeMax;
                    SelectedDateRangeSelection = selection;
                }
            }

            // Common for both Today, Last Week, and Custom
            ApplyCollectionFilter();
        }
        
        private void FillWithDummyData()
        {
            // Filter string
            bool StartsWithOne(object obj)
            {
                var x = obj as TaskHistoryEntryViewModel;
                char c = x?.HistoryEntry.StartedTimestampUtc.ToString()?[0] ?? '0';
                return c == '1';
            }
            
            _sortStrategy = new TaskHistoryEntryViewModelSortStrategy();
            var historyEntries = new List<TaskHistoryEntry>();
            var generator = new Random();
            int generatorNumber = 100000;
            
            for (int x = 0; x < 5000; x++)
            {
                DateTime rndDateTime = DateTime.UtcNow;
                rndDateTime = rndDateTime.AddSeconds(-generator.Next(2000000000));
                
                TaskHistoryEntry t = new TaskHistoryEntry(generator.Next(generatorNumber).ToString(), 
                    generator.Next(generatorNumber).ToString(), 
                    generator.Next(generatorNumber).ToString(), 
                    generator.Next(generatorNumber).ToString(), 
                    generator.Next(generatorNumber).ToString(),
                    generator.Next(generatorNumber),
                    Timestamp.GetUnixTimestampSecondsFromDateTime(rndDateTime),
                    Timestamp.GetUnixTimestampSecondsFromDateTime(rndDateTime.ToLocalTime()));
                historyEntries.Add(t);
            }

            var tasks = new List<TaskHistoryEntryViewModel>();
            foreach (var t in historyEntries)
            {
                var entry = new TaskHistoryEntryViewModel();
                entry.SetHistoryEntry(t);
                tasks.Add(entry);
            }
            
            Predicate<object> filter = StartsWithOne;

            HistoryEntries.AddRange(tasks);
            ViewableHistoryEntries.View.Filter = filter;

            var lcv = ViewableHistoryEntries.View as ListCollectionView;
            lcv.CustomSort = 
                new TaskHistoryEntryViewModelComparer(
                    x => x.TaskName, 
                    TaskHistoryEntryViewModelComparer.SortDirection.Ascending);
            
            // Simulate ticking times on the first item in the list
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += ((s,e) =>{
                string dummystring = generator.Next(generatorNumber).ToString("X2");
                if (HistoryEntries.Count > 0)
                {
                    HistoryEntries[0].TaskName = dummystring;
                }
            });
            timer.Start();
        }

        private void ApplySortStrategy()
        {
            // Assigning CustomSort makes the view re-sort at once with a comparer built from the
            // current key function and direction.
            var lcv = ViewableHistoryEntries.View as ListCollectionView;
            lcv.CustomSort = 
                new TaskHistoryEntryViewModelComparer(
                    _sortStrategy.TargetPropertyFunc, 
                    _sortStrategy.SortDirection);
        }
        
        /// <summary>
        /// Assigning Filter makes the view evaluate every item again, even when the predicate is
        /// equivalent. The predicate reads the range properties at the moment each item is checked.
        /// </summary>
        private void ApplyCollectionFilter()
        {            
            // Filter out items that lie between the selected dates
            Predicate<object> filterPredicate = (obj =>
            {
                bool shouldFilter = false;
                
                var item = obj as TaskHistoryEntryViewModel;
                // Both ends must lie inside the range. With the range 5–6 March, an entry started
                // 4 March 23:30 and ended 5 March 00:30 is hidden. An item that is null or not a
                // TaskHistoryEntryViewModel is hidden too.
                if (item != null &&
                    item.StartedTimestamp >= SelectedDateRangeMin && 
                    item.EndedTimestamp <= SelectedDateRangeMax)
                {
                        shouldFilter = true;
                }

                return shouldFilter;
            });

            ViewableHistoryEntries.View.Filter = filterPredicate;
        }
        
        private ListCollectionView GetHistoryEntriesListCollectionView()
        {
            return ViewableHistoryEntries.View as ListCollectionView;
        }
        
        /// <summary>
        /// Each sort method sets both the key and the direction on the shared strategy, then
        /// re-sorts. The strategy keeps them for later refreshes.
        /// </summary>
        public void SortByTaskNameAscending()
        {
            _sortStrategy.TargetPropertyFunc = x => x.TaskName;
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }

        public void SortByTaskNameDescending()
        {
            _sortStrategy.TargetPropertyFunc = x => x.TaskName;
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Descending;
            ApplySortStrategy();
        }

        public void SortByTimeElapsedAscending()
        {
            // The key is the elapsed seconds as a string; how those strings are ordered is up to
            // TaskHistoryEntryViewModelComparer.
            _sortStrategy.TargetPropertyFunc = x => x.HistoryEntry.TimeElapsed.TotalSeconds.ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }

        public void SortByTimeElapsedDescending()
        {
            _sortStrategy.TargetPropertyFunc = x => x.HistoryEntry.TimeElapsed.TotalSeconds.ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Descending;
            ApplySortStrategy();
        }
        
        public void SortByStartedTimestampAscending()
        {
            // The start time is turned into Unix seconds and then into a string key, so it goes
            // through the same string-keyed comparer as the task name.
            _sortStrategy.TargetPropertyFunc = x => Timestamp
                .GetUnixTimestampSecondsFromDateTime(x.HistoryEntry.StartedTimestampUtc).ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }

        public void SortByStartedTimestampDescending()
        {
            _sortStrategy.TargetPropertyFunc = x => Timestamp
                .GetUnixTimestampSecondsFromDateTime(x.HistoryEntry.StartedTimestampUtc).ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Descending;
            ApplySortStrategy();
        }
        
        public void SortByEndedTimestampAscending()
        {
            _sortStrategy.TargetPropertyFunc = x => Timestamp
                .GetUnixTimestampSecondsFromDateTime(x.HistoryEntry.EndedTimestampUtc).ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }

        public void SortByEndedTimestampDescending()
        {
            _sortStrategy.TargetPropertyFunc = x => Timestamp
                .GetUnixTimestampSecondsFromDateTime(x.HistoryEntry.EndedTimestampUtc).ToString();
            _sortStrategy.SortDirection = TaskHistoryEntryViewModelComparer.SortDirection.Descending;
            ApplySortStrategy();
        }

        /// <summary>
        /// Opens the creation dialog in edit mode for one entry. Only when the dialog returns true
        /// does it write the dialog's values into that same TaskHistoryEntry object. With no entry
        /// or no profile name, nothing happens.
        /// </summary>
        private void EditTaskHistoryEntryFromViewModel(TaskHistoryEntryViewModel entryViewModel)
        {
            // Initialize all fields of dialog
            // user OK -> Get all values from dialog model to localvar and pass to entryViewModel SetHistoryEntry() function
            if (entryViewModel == null || Profile?.Name == null)
            {
                return;
            }

            TaskHistoryEntryCreationDialogViewModel dialog = 
                _taskHistoryEntryCreationDialogFactory.CreateTaskHistoryEntryCreationDialog();
            TaskHistoryEntry historyEntry = entryViewModel.HistoryEntry;
            
            dialog.EditTaskHistoryEntry(historyEntry);
            // ShowDialog returns a nullable bool; a cancelled or closed dialog gives false or
            // null, and both skip the update.
            bool? result = _windowManager.ShowDialog(dialog);
            if (result == true)
            {
                // Task info
                NorroRa.Models.Task task = Profile.TaskManager.GetTask(dialog.TaskName);
                // The name typed in the dialog is matched to a task of the profile; a match
                // supplies both the ID and that task's stored name.
                if (task != null)
                {
                    historyEntry.TaskID = task.ID;
                    historyEntry.TaskName = task.Name;
                }
                else
                {
                    // With no matching task, the entry keeps the typed name under the "unassigned"
                    // ID. RenameTaskHistoryEntries and CreateTaskHistoryEntry follow the same
                    // rule.
                    historyEntry.TaskID = "unassigned";
                    historyEntry.TaskName = dialog.TaskName;
                }
                
                // Start timestamp info
                historyEntry.StartedTimestampUtc = 
                    dialog.Started.GetFullDateTime().ToUniversalTime();
                
                // End timestamp info
                historyEntry.EndedTimestampUtc = 
                    dialog.Ended.GetFullDateTime().ToUniversalTime();
                
                // Time Elapsed info
                historyEntry.TimeElapsed = dialog.TimeActiveLengthHolder.GetTimeSpan();
                
                // Write changes to VM and Database
                entryViewModel.SetHistoryEntry(historyEntry);
                // Stored timestamps are UTC, because the dialog's local times went through
                // ToUniversalTime above.
                _taskHistoryEntryRepository.UpdateHistoryEntry(historyEntry, Profile.Name);
                // The edited entry may move under the current sort, or leave the view if its new
                // times fall outside the range.
                FilterAndSortCollection();
            }
        }
        
        /// <summary>
        /// Gives every entry in the list the same new name in memory, then writes all of them in
        /// one repository call. The task lookup is repeated for each entry but always uses the same
        /// name.
        /// </summary>
        public void RenameTaskHistoryEntries(List<TaskHistoryEntryViewModel> historyEntryViewModels, string newName)
        {
            // Select a TaskHistoryEntryViewModel and go to "Task Name", it will select 
            // all inside the textbox, write a name, press enter or unfocus and you are 
            // effectively renaming the task.
            for (int index = 0; index < historyEntryViewModels.Count; index++)
            {
                TaskHistoryEntryViewModel entryViewModel = historyEntryViewModels[index];
                TaskHistoryEntry historyEntry = entryViewModel.HistoryEntry;
                NorroRa.Models.Task task = Profile.TaskManager.GetTask(newName);

                if (task != null)
                {
                    historyEntry.TaskID = task.ID;
                    historyEntry.TaskName = task.Name;
                }
                else
                {
                    historyEntry.TaskID = "unassigned";
                    historyEntry.TaskName = newName;
                }

                entryViewModel.SetHistoryEntry(historyEntry);
            }

            List<TaskHistoryEntry> historyEntries = historyEntryViewModels.Select(x => x.HistoryEntry).ToList();
            // One batched update after the loop; an empty list still reaches this call.
            _taskHistoryEntryRepository.UpdateHistoryEntries(historyEntries, Profile.Name);
            FilterAndSortCollection();
        }

        /// <summary>
        /// Removes the given entries from the list and the repository together, with no
        /// confirmation and no change to SelectedItem. A null or empty list does nothing.
        /// </summary>
        public void DeleteTaskHistoryEntires(List<TaskHistoryEntryViewModel> historyEntryViewModels)
        {
            if (historyEntryViewModels == null || historyEntryViewModels.Count == 0)
            {
                return;
            }
            
            // RemoveRange drops them from HistoryEntries, and the view built on that collection
            // updates from it.
            HistoryEntries.RemoveRange(historyEntryViewModels);
            List<TaskHistoryEntry> historyEntries = historyEntryViewModels.Select(x => x.HistoryEntry).ToList();
            _taskHistoryEntryRepository.DeleteHistoryEntries(historyEntries, Profile.Name);
        }
        
        /// <summary>
        /// Deletes one entry, asking first unless the user has turned the prompt off, and moves the
        /// selection to a neighbouring visible entry.
        /// </summary>
        private void DeleteTaskHistoryEntryFromViewModel(TaskHistoryEntryViewModel entryViewModel)
        {
            // Event handler will raise command
            if (entryViewModel == null)
            {
                return;
            }

            bool shouldDelete = false;
            
            // Show dialog "are you sure you want to delete"? If yes go on to delete, else don't and return
            if (!ShowConfirmDialogBeforeDeletingHistoryEntry)
            {
                shouldDelete = true;
            }
            else
            {
                if (ShowDeleteConfirmationDialog(entryViewModel))
                {
                    shouldDelete = true;
                }
            }

            if (shouldDelete)
            {
                // Get indexes before manipulating the collection
                List<TaskHistoryEntryViewModel> list = ViewableHistoryEntries.View.Cast<TaskHistoryEntryViewModel>().ToList();
                
                // The stored entry is deleted before the in-memory one, while the snapshot above
                // still holds the view's filtered, sorted order.
                _taskHistoryEntryRepository.DeleteHistoryEntry(entryViewModel.HistoryEntry, Profile.Name);

                // Shows the next time entry if there is one (the ones above this index), show the previous if not
                int indexOfDeletedEntry = list.IndexOf(entryViewModel);
                // Example: with visible [A, B, C], deleting B at index 1 selects C, and deleting C
                // at index 2, the last, selects B instead. An entry not in the view gives -1, and
                // a single-entry list skips the block; in both cases SelectedItem is left as it
                // is.
                int indexOfEntryToBeSelectedAfter = indexOfDeletedEntry + 1;

                if (list.Count > 1 && indexOfDeletedEntry >= 0)
                {
                    if (indexOfDeletedEntry == list.Count - 1)
                    {
                        indexOfEntryToBeSelectedAfter = indexOfDeletedEntry - 1;
                    }
                    // The selection moves before the removal below, so the neighbour is already
                    // selected when the deleted entry leaves the list.
                    SelectedItem = list[indexOfEntryToBeSelectedAfter];
                }

                // Removing it from HistoryEntries also removes it from the view built on that
                // collection.
                HistoryEntries.Remove(entryViewModel);
            }
        }

        /// <summary>
        /// Returns true only when the user confirms. The check box takes effect only together with
        /// a confirmation, so cancelling with it ticked keeps the prompt on.
        /// </summary>
        private bool ShowDeleteConfirmationDialog(TaskHistoryEntryViewModel entryViewModel)
        {
            ConfirmationDialogViewModel dialog = _confirmationDialogFactory.CreateConfirmationDialog();
            dialog.Title = "Delete History Entry";
            dialog.ShowCancelButton = true;
            dialog.MessageHeader = "Are you sure you want to delete this entry?";
            // Shows the entry's name, active time and both timestamps, so the user can tell which
            // entry is about to be deleted.
            dialog.Message = $"Task Name: {entryViewModel.TaskName}\nTime Active: {entryViewModel.TimeElapsedFormatted}\n" +
                             $"Start: {entryViewModel.StartedTimestamp}\nEnd: {entryViewModel.EndedTimestamp}";
            dialog.MessageCheckBox = "Do not show this warning again";
            dialog.ShowMessageCheckBox = true;
            dialog.ConfirmButtonText = "Delete Entry";

            bool? result = _windowManager.ShowDialog(dialog);
            if (result == true)
            {
                if (dialog.IsMessageCheckBoxChecked)
                {
                    ShowConfirmDialogBeforeDeletingHistoryEntry = false;
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Opens an empty creation dialog and, when the user confirms, stores a new entry built
        /// from its values and adds it to the list. Without a profile name, no dialog is shown.
        /// </summary>
        public void CreateTaskHistoryEntry()
        {
            if (Profile?.Name == null)
            {
                return;
            }
  
            // Leave values empty to create an empty history entry that can be filled out
            TaskHistoryEntryCreationDialogViewModel dialog = 
                _taskHistoryEntryCreationDialogFactory.CreateTaskHistoryEntryCreationDialog();
            bool? result = _windowManager.ShowDialog(dialog);
            // Only a confirmed dialog creates anything. The repository write comes before the
            // in-memory add, and the new entry is visible only if it falls inside the current date
            // range.
            if (result == true)
            {
                // Create a default valued history entry that will hold our user inputs and
                // then pass it to the repository to create one
                TaskHistoryEntry historyEntry = new TaskHistoryEntry(Guid.NewGuid().ToString("N"), 
                    "unassigned", "unassigned", 
                    "unassigned",
                    "unassigned",0, 0, 0);

                // Assign owner and task
                historyEntry.TaskName = dialog.TaskName;
                // The ID is a new GUID in its 32-digit "N" form without hyphens. Of the other
                // constructor defaults, only the name, task ID, both timestamps and elapsed time
                // are filled in from the dialog.
                NorroRa.Models.Task task = Profile.TaskManager.GetTask(dialog.TaskName);
                // When no task matches, TaskID keeps its "unassigned" default and the typed name
                // stays.
                if (task != null)
                {
                    historyEntry.TaskID = task.ID;
                    historyEntry.TaskName = task.Name;
                }
                
                // Start timestamp info
                historyEntry.StartedTimestampUtc = dialog.Started.GetFullDateTime().ToUniversalTime();
                
                // End timestamp info
                historyEntry.EndedTimestampUtc = dialog.Ended.GetFullDateTime().ToUniversalTime();
                
                // Time Elapsed info
                historyEntry.TimeElapsed = dialog.TimeActiveLengthHolder.GetTimeSpan();

                // Create the taskHistoryEntry in the database
                _taskHistoryEntryRepository.AddHistoryEntry(historyEntry, Profile.Name);
                
                // Add the newly created history item to the collections
                AddHistoryEntryToCollectionsAndRefresh(historyEntry);
            }
        }

        /// <summary>
        /// Double-click and activation both edit whatever SelectedItem holds; with nothing
        /// selected, the edit method returns at once.
        /// </summary>
        public void OnSelectedHistoryEntryDoubleClicked()
        {
            EditSelectedHistoryEntry();
        }
        
        public void OnSelectedHistoryEntryActivated()
        {
            EditSelectedHistoryEntry();
        }

        public void EditSelectedHistoryEntry()
        {
            EditTaskHistoryEntryFromViewModel(SelectedItem);
        }
        
        public void DeleteSelectedHistoryEntry()
        {
            DeleteTaskHistoryEntryFromViewModel(SelectedItem);
        }

        /// <summary>
        /// Exports exactly what the user sees: the entries that pass the date filter, in the
        /// current sort order.
        /// </summary>
        public void ExportAsCSV()
        {
            if (Profile == null)
            {
                return;
            }

            // Gather the viewable collection history entries
            List<TaskHistoryEntryViewModel> historyEntryViewModels = ViewableHistoryEntries.View.Cast<TaskHistoryEntryViewModel>().ToList();
            List<TaskHistoryEntry> historyEntries = historyEntryViewModels.Select(x => x.HistoryEntry).ToList();
            
            // Write to a csv file 
            TaskHistoryCSVWriter csvWriter = new TaskHistoryCSVWriter();
            // The selected range is passed along with the entries. The writer returns the created
            // file's path, which is then shown in Explorer.
            string createdFile = csvWriter.WriteToCSVFile(Profile, SelectedDateRangeMin, SelectedDateRangeMax, historyEntries);
            csvWriter.ShowCSVFileInExplorer(createdFile);
        }
        
        #region Task Entry Flash Animation
        private bool _flashAlertBorder;
        /// <summary>
        /// Unlike the SetAndNotify properties, this setter raises the change notification on every
        /// assignment, even when the value is already true.
        /// </summary>
        public bool FlashAlertBorder
        {
            get => _flashAlertBorder;
            set
            {
                _flashAlertBorder = value;
                NotifyOfPropertyChange("FlashAlertBorder");
            }
        }
        
        /// <summary>
        /// Only sets the flag to true; nothing here resets it to false.
        /// </summary>
        public void TriggerFlashAlertBorder()
        {
            FlashAlertBorder = true;
        }
        #endregion
        
        #region Event Handlers
        /// <summary>
        /// Both events close the screen through Stylet's RequestClose, which asks the parent
        /// conductor to close it.
        /// </summary>
        public void Handle(CloseProfileEvent message)
        {
            RequestClose();
        }
        
        public void Handle(SystemRequestShutDownEvent message)
        {
            RequestClose();
        }
        #endregion
        
    }
}
