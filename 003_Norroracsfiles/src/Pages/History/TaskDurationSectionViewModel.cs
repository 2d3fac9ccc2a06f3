/*
 * Groups the visible task history entries by task name into per-task duration totals, and lays
 * those totals out as a row of bars whose widths follow each task's share of the total time. A
 * history view model is attached through SetViewableTaskHistorySource, and every change to its
 * filtered view rebuilds the totals, daily streaks, ratios, filter, sort order, margins and
 * widths, in that order. Rename and delete requests raised by an entry are confirmed through
 * dialogs and then carried out on the history source, not on the entry itself. Sort commands
 * change a shared sort strategy, which is reapplied after each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using Stylet;
using NorroRa.DragDrop;
using NorroRa.Models;
using NorroRa.Pages.History;

namespace NorroRa.Pages {
    public class TaskDurationSectionViewModel : Screen {
        /// <summary>
        /// Holds the key selector and direction used by ApplySortStrategy; it is created in
        /// LoadGlobalSettings and kept across rebuilds, so a chosen sort order survives source
        /// changes.
        /// </summary>
        private TaskDurationSortStrategy _sortStrategy { get; set; }
        public TaskHistoryDragHandler HistoryDragHandler { get; set; }
        public TaskHistoryDropHandler HistoryDropHandler { get; set; }
        /// <summary>
        /// History view model that performs rename and delete; set by SetViewableTaskHistorySource.
        /// </summary>
        private TaskHistoryViewModel _taskHistorySource { get; set; }

        private IWindowManager _windowManager;
        private IConfirmationDialogFactory _confirmationDialogFactory;
        private IRenameTaskHistoryEntryDialogFactory _renameTaskHistoryEntryDialogFactory;
        private IEventAggregator _eventAggregator;
        private ProfileManager _profileManager;
        /// <summary>
        /// Filtered view of the history entries currently being summarized; its CollectionChanged
        /// event is what drives every rebuild.
        /// </summary>
        private CollectionViewSource _sourceCollection;

        private TaskDurationEntryViewModel _selectedItem;

        private float _durationVisualizationSectionWidth;
        public TaskDurationEntryViewModel SelectedItem {
            get => _selectedItem;
            set => SetAndNotify(ref _selectedItem, value);
        }

        public float DurationVisualizationSectionWidth {
            get => _durationVisualizationSectionWidth;
            set {
                // SetAndNotify returns true only when the value differs, so bar widths are
                // recomputed only on a real resize.
                if(SetAndNotify(ref _durationVisualizationSectionWidth, value)) {
                    OnDurationVisualizationSectionWidthChanged();
                }
            }
        }

        public BindableCollection<TaskDurationEntryViewModel> TaskDurations { get; set; }
        public CollectionViewSource ViewableTaskDurations { get; set; }

        private TimeSpan _totalDuration;
        public TimeSpan TotalDuration {
            get => _totalDuration;
            set {
                if(SetAndNotify(ref _totalDuration, value)) {
                    NotifyOfPropertyChange(nameof(TotalDurationFormatted));
                }
            }
        }

        /// <summary>
        /// Hours come from TotalHours rather than Hours, so a span of 1 day 3 h 5 min 9 s shows as
        /// "27:05:09" instead of wrapping to "03:05:09"; PadLeft only pads, so three-digit hours
        /// are kept whole.
        /// </summary>
        public string TotalDurationFormatted => ((int) TotalDuration.TotalHours).ToString().PadLeft(2, '0') + ":" +
                  TotalDuration.Minutes.ToString().PadLeft(2, '0') + ":" +
                  TotalDuration.Seconds.ToString().PadLeft(2, '0');

        /// <summary>
        /// One entry per distinct task name (default ordinal, case-sensitive keys); it is cleared
        /// and refilled on every rebuild.
        /// </summary>
        public Dictionary<string, TaskDurationEntryViewModel> CumulativeTaskDurations { get; private set; } = new Dictionary<string, TaskDurationEntryViewModel>();

        /// <summary>
        /// This constructor does not call Initialize, so TaskDurations and ViewableTaskDurations
        /// stay null when it is used.
        /// </summary>
        public TaskDurationSectionViewModel(){}

        public TaskDurationSectionViewModel(IWindowManager windowManager, IEventAggregator eventAggregator, 
                                            IConfirmationDialogFactory confirmationDialogFactory, IRenameTaskHistoryEntryDialogFactory renameTaskHistoryEntryDialogFactory,
                                            ProfileManager profileManager) {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            _confirmationDialogFactory = confirmationDialogFactory;
            _renameTaskHistoryEntryDialogFactory = renameTaskHistoryEntryDialogFactory;
            _profileManager = profileManager;

            HistoryDragHandler = new TaskHistoryDragHandler();
            // The drop handler receives this instance, so drops can act on this section.
            HistoryDropHandler = new TaskHistoryDropHandler(this);

            // Must run before any source is attached, because VisualizeSourceCollection clears
            // TaskDurations and uses its view.
            Initialize();
        }

        public void SetViewableTaskHistorySource(TaskHistoryViewModel taskHistorySource) {
            _taskHistorySource = taskHistorySource;

            CollectionViewSource newSourceCollection = taskHistorySource.ViewableHistoryEntries;
            // Unsubscribes from the previous view before switching, so changes in an old source no
            // longer trigger rebuilds here.
            if (_sourceCollection != null) {
                _sourceCollection.View.CollectionChanged -= OnSourceCollectionChanged;
            }

            _sourceCollection = newSourceCollection;

            if (_sourceCollection != null) {
                _sourceCollection.View.CollectionChanged += OnSourceCollectionChanged;
            }

            // Builds the summary at once instead of waiting for the first change in the new view.
            VisualizeSourceCollection();
        }

        /// <summary>
        /// Any change to the history view rebuilds the whole summary from scratch rather than
        /// patching it.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            VisualizeSourceCollection();
        }

        private TaskDurationEntryViewModel CreateTaskDurationEntryViewModel(string name, TimeSpan timeSpan) {
            TaskDurationEntryViewModel newTaskDurationEntry = new TaskDurationEntryViewModel(name, timeSpan);
            // These subscriptions route each entry's context actions back to this section, which
            // owns the dialogs and the history source.
            newTaskDurationEntry.RequestedRenameEntries += OnTaskDurationEntryRequestedRenameEntries;
            newTaskDurationEntry.RequestedDeleteEntries += OnTaskDurationEntryRequestedDeleteEntries;

            return newTaskDurationEntry;
        }

        private void OnTaskDurationEntryRequestedRenameEntries(TaskDurationEntryViewModel durationEntry) {
            RenameTaskHistoryEntryDialogViewModel renameDialog = _renameTaskHistoryEntryDialogFactory.CreateRenameTaskHistoryEntryDialog();
            renameDialog.SetTaskDurationEntryToRename(durationEntry);

            bool? resultForRename = _windowManager.ShowDialog(renameDialog);

            // Requires both a confirmed dialog and an actually changed name; cancelling or keeping
            // the same name leaves the history untouched.
            if (resultForRename == true && renameDialog.Name != renameDialog.PreviousName) {
                _taskHistorySource.RenameTaskHistoryEntries(durationEntry.HistoryEntries, renameDialog.Name);
            }
        }

        private void OnTaskDurationEntryRequestedDeleteEntries(TaskDurationEntryViewModel durationEntry) {
            ConfirmationDialogViewModel confirmDialog = _confirmationDialogFactory.CreateConfirmationDialog();
            confirmDialog.Title = "Delete Entries";
            confirmDialog.MessageHeader = "Are you sure you want to delete these entries?";

            string traversedEntryMessage = "";

            // Builds one "yyyy/MM/dd: task: elapsed" line per entry, with a newline between
            // entries and none after the last.
            for (int i = 0; i < durationEntry.HistoryEntries.Count; i++) {
                var entry = durationEntry.HistoryEntries[i];
                traversedEntryMessage += entry.StartedTimestamp.ToString("yyyy/MM/dd") + ": " + entry.TaskName + ": " + entry.TimeElapsedFormatted;
                if (i < durationEntry.HistoryEntries.Count - 1) {
                    traversedEntryMessage += "\n";
                }
            }

            confirmDialog.Message = traversedEntryMessage;
            confirmDialog.MessageFooter = string.Format("Entries to be permanently deleted: {0}", durationEntry.EntriesCount);
            confirmDialog.MessageFooter += "\n\nThis cannot be undone.";
            confirmDialog.ConfirmButtonText = "Delete Entries";
            confirmDialog.ShowCancelButton = true;

            if (_windowManager.ShowDialog(confirmDialog) == true) {
                _taskHistorySource.DeleteTaskHistoryEntires(durationEntry.HistoryEntries);
            }
        }

        /// <summary>
        /// Rebuilds the summary from scratch: it resets all state first, so a null source leaves an
        /// empty summary with a zero total.
        /// </summary>
        private void VisualizeSourceCollection() {
            TaskDurations.Clear();
            CumulativeTaskDurations.Clear();
            TotalDuration = TimeSpan.Zero;

            if (_sourceCollection == null) {
                return;
            }

            // Snapshots the view into a list, so only entries that pass the history view's current
            // filter are counted.
            List<TaskHistoryEntryViewModel> readOnlyHistoryEntires = _sourceCollection.View.Cast<TaskHistoryEntryViewModel>().ToList();
            foreach (TaskHistoryEntryViewModel entry in readOnlyHistoryEntires) {
                TaskDurationEntryViewModel entryModelToIncrement;
                // The first entry with a given name creates its bucket at zero; later entries with
                // the same name are added to that bucket.
                if (!CumulativeTaskDurations.TryGetValue(entry.TaskName, out entryModelToIncrement)) {
                    entryModelToIncrement = CreateTaskDurationEntryViewModel(entry.TaskName, TimeSpan.Zero);
                    CumulativeTaskDurations.Add(entry.TaskName, entryModelToIncrement);
                }

                entryModelToIncrement.HistoryEntries.Add(entry);
                entryModelToIncrement.Duration += entry.TimeElapsed;
                entryModelToIncrement.EntriesCount++;

                TotalDuration += entry.TimeElapsed;
            }

            // Because the ObservableCollection is Bindable in the UI, we need it in the UI thread.
            // This is a small enough dictionary that I don't need to do threaded work.
            List<TaskDurationEntryViewModel> cumulativeTaskDurationEntries = CumulativeTaskDurations.Values.ToList();
            foreach (TaskDurationEntryViewModel task in cumulativeTaskDurationEntries) {
                // Entries are sorted by start time first, because the streak scan below expects
                // dates in order.
                task.HistoryEntries = task.HistoryEntries.OrderBy(x => x.StartedTimestamp).ToList();

                task.DailyStreakCounter = 1;
                task.LongestDailyStreak = 1;

                // Counts runs of consecutive calendar days; several entries on one day neither
                // extend nor break a run. For dates 1, 2, 2, 3, 5, the counter goes 2, 2, 3, then
                // resets to 1 at day 5, leaving a longest streak of 3.
                for (int i = 0; i < task.HistoryEntries.Count; i++) {
                    var entry = task.HistoryEntries[i];
                    if (task.LatestEntryDate == entry.StartedTimestamp.Date - TimeSpan.FromDays(1)) {
                        task.DailyStreakCounter++;
                        if (task.DailyStreakCounter > task.LongestDailyStreak) {
                            task.LongestDailyStreak = task.DailyStreakCounter;
                        }
                    }
                    else if (task.LatestEntryDate != entry.StartedTimestamp.Date) {
                        task.DailyStreakCounter = 1;
                    }

                    task.LatestEntryDate = entry.StartedTimestamp.Date;
                }
            }

            // The later steps depend on this order: ratios need the totals, and the widths are
            // computed over the filtered and sorted view.
            TaskDurations.AddRange(cumulativeTaskDurationEntries);
            SetTaskDurationRatios();
            ApplyCollectionFilter();
            ApplySortStrategy();
            SetTaskDurationWidths();
        }

        private void SetTaskDurationWidths() {
            // The usable width is computed before the margins are reset, but neither step depends
            // on the other.
            double usableSectionWidth = CalculateUsableSectionWidth();
            RemoveLeftAndRightMarginFromFirstAndLastTaskDuration();

            foreach (TaskDurationEntryViewModel duration in ViewableTaskDurations.View) {
                // Each bar gets its share of the usable width plus MinWidth; for example, a ratio
                // of 0.25 with a usable width of 890 and a MinWidth of 20 gives 242.5.
                double calculatedDurationWidth = duration.RatioOfTotalTime * usableSectionWidth;

                // Use MinWidth from the duration-width ratio calculations, as well as the minimum width of the TaskDurationEntryViewModel
                calculatedDurationWidth = Math.Max(calculatedDurationWidth + TaskDurationEntryViewModel.MinWidth, TaskDurationEntryViewModel.MinWidth);
                duration.Width = calculatedDurationWidth;
            }
        }

        private double CalculateUsableSectionWidth() {
            // Subtracts a minimum width and both margins for every task, then adds one pair of
            // margins back for the outer edges; with a width of 1000, 4 tasks, a MinWidth of 20
            // and margins of 5 + 5, this gives 1000 − 120 + 10 = 890.
            double usableSectionWidth = DurationVisualizationSectionWidth - TaskDurations.Count * (TaskDurationEntryViewModel.MinWidth + TaskDurationEntryViewModel.DefaultMargin.Left + TaskDurationEntryViewModel.DefaultMargin.Right)
                                                                             + (TaskDurationEntryViewModel.DefaultMargin.Left + TaskDurationEntryViewModel.DefaultMargin.Right);

            // Never less than 600, so a narrow or not-yet-measured section (width 0) still gets
            // usable bar sizes.
            usableSectionWidth = Math.Max(usableSectionWidth, 600);

            return usableSectionWidth;
        }

        private void RemoveLeftAndRightMarginFromFirstAndLastTaskDuration() {
            // Every margin is reset first, because after a re-sort a different entry becomes first
            // or last.
            List<TaskDurationEntryViewModel> viewableDurations = ViewableTaskDurations.View.Cast<TaskDurationEntryViewModel>().ToList();
            foreach (TaskDurationEntryViewModel duration in viewableDurations) {
                duration.Margin = TaskDurationEntryViewModel.DefaultMargin;
            }
            if (viewableDurations.Count > 0) {
                TaskDurationEntryViewModel firstEntry = viewableDurations[0];
                TaskDurationEntryViewModel lastEntry = viewableDurations[viewableDurations.Count - 1];
                // With a single entry, first and last are the same object, so it loses both its
                // left and its right margin.
                firstEntry.Margin = new Thickness(0, firstEntry.Margin.Top, firstEntry.Margin.Right, firstEntry.Margin.Bottom);
                lastEntry.Margin = new Thickness(lastEntry.Margin.Left, lastEntry.Margin.Top, 0, lastEntry.Margin.Bottom);
            }
        }

        private void OnDurationVisualizationSectionWidthChanged() {
            SetTaskDurationWidths();
        }

        private void SetTaskDurationRatios() {
            double sumTotalTaskTime = 0;
            // Sums the seconds of every task, including any that the view filter later hides.
            foreach (var duration in TaskDurations) {
                    sumTotalTaskTime += duration.Duration.TotalSeconds;
            }

            foreach (var duration in TaskDurations) {
                // Note: Implictly cast to float from double is okay because it is being truncated anyway.
                duration.RatioOfTotalTime = (float)(duration.Duration.TotalSeconds / sumTotalTaskTime);
            }
        }

        // For testing the display
        private void FillWithDummyData() {
            List<TaskDurationEntryViewModel> dummies = new List<TaskDurationEntryViewModel>();

            Random rng = new Random();
            for(int i = 0; i < 12; i++) {
                dummies.Add(new TaskDurationEntryViewModel("hello", new TimeSpan(0, 0, rng.Next(5,200))));
			}

            TaskDurations.AddRange(dummies);

		}

        private void Initialize() {
            TaskDurations = new BindableCollection<TaskDurationEntryViewModel>();
            ViewableTaskDurations = new CollectionViewSource();
            ViewableTaskDurations.Source = TaskDurations;
            ViewableTaskDurations.View.CollectionChanged += OnTaskDurationsViewChanged;
            LoadGlobalSettings();
        }

        private void OnTaskDurationsViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
        }

        private void LoadGlobalSettings() {
            _sortStrategy = new TaskDurationSortStrategy();
        }

        private void ApplySortStrategy() {
            // CustomSort is read from a ListCollectionView, which WPF creates for list sources
            // such as this collection. Assigning a new comparer re-sorts the view, so the edge
            // margins are reapplied afterwards.
            GetTaskDurationsListCollectionView().CustomSort = new TaskDurationComparer(_sortStrategy.TargetPropertyFunc, _sortStrategy.SortDirection);
            RemoveLeftAndRightMarginFromFirstAndLastTaskDuration();
        }

        private void ApplyCollectionFilter() {
            // Keeps any non-null duration entry whose total seconds are zero or more.
            bool DurationFilter(object obj) {
                bool keep = false;
                TaskDurationEntryViewModel entry = obj as TaskDurationEntryViewModel;
                if (entry != null) {
                    if (entry.Duration.TotalSeconds >= 0) {
                        if (entry.Duration.TotalSeconds <= double.MaxValue) {
                            keep = true;
                        }
                    }
                }

                return keep;
            }

            ViewableTaskDurations.View.Filter = new Predicate<object>(DurationFilter);
        }

        private ListCollectionView GetTaskDurationsListCollectionView() {
            return ViewableTaskDurations.View as ListCollectionView;
        }

        public void SortByTaskNameAscending() {
            // Sort methods only change the shared strategy and reapply it, so the chosen order
            // also persists through later rebuilds.
            _sortStrategy.TargetPropertyFunc = x => x.TaskName;
            _sortStrategy.SortDirection = TaskDurationComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }
        public void SortByTaskNameDescending() {
            _sortStrategy.TargetPropertyFunc = x => x.TaskName;
            _sortStrategy.SortDirection = TaskDurationComparer.SortDirection.Descending;
            ApplySortStrategy();
        }

        public void SortByTimeElapsedAscending() {
            // The sort key here is the text form of the total seconds, produced by ToString.
            _sortStrategy.TargetPropertyFunc = x => x.Duration.TotalSeconds.ToString();
            _sortStrategy.SortDirection = TaskDurationComparer.SortDirection.Ascending;
            ApplySortStrategy();
        }

        public void SortByTimeElapsedDescending() {
            _sortStrategy.TargetPropertyFunc = x => x.Duration.TotalSeconds.ToString();
            _sortStrategy.SortDirection = TaskDurationComparer.SortDirection.Descending;
            ApplySortStrategy();
        }

        private void OnHistoryEntryActivated(TaskDurationEntryViewModel entry) {
            ConfirmationDialogViewModel dynamicConfirmation = _confirmationDialogFactory.CreateConfirmationDialog();
            dynamicConfirmation.Title = "A History Confirmation Dialog";
            dynamicConfirmation.Message = "This is a confirmation dialog!";
            // The task name appears on the confirm button, and fallback text is used when nothing
            // is selected.
            dynamicConfirmation.ConfirmButtonText = entry?.TaskName ?? "No History Entry Found";
            dynamicConfirmation.ShowCancelButton = false;

            _windowManager.ShowDialog(dynamicConfirmation);
        }

        /// <summary>
        /// Both double-click and activation show the same dialog for the current selection.
        /// </summary>
        public void OnSelectedTaskDurationDoubleClicked() => OnHistoryEntryActivated(SelectedItem);

        public void OnSelectedTaskDurationActivated() => OnHistoryEntryActivated(SelectedItem);
    }
}
