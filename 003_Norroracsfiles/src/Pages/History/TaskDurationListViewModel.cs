/*
 * Screen behind the task duration list. It shows the collection view of a task duration section,
 * keeps the selected entry, and wires drag and drop handlers for history items. The section is
 * supplied from outside through SetViewableTaskDurationsSource; activating or double-clicking the
 * selection opens a modal confirmation dialog that names that entry.
 */
using LL.Common;
using Stylet;
using System.Windows.Data;
using NorroRa.DragDrop;
using NorroRa.Models;

namespace NorroRa.Pages
{
	public class TaskDurationListViewModel : Screen
	{
		public TaskHistoryDragHandler HistoryDragHandler { get; set; }
		public TaskHistoryDropHandler HistoryDropHandler { get; set; }

		public TaskDurationListViewModel() {

		}
		public TaskDurationListViewModel(
			IWindowManager windowManager,
			IEventAggregator eventAggregator,
			IConfirmationDialogFactory confirmationDialogFactory,
			ProfileManager profileManager
			)
		{
			_windowManager = windowManager;
			_eventAggregator = eventAggregator;
			_confirmationDialogFactory = confirmationDialogFactory;
			_profileManager = profileManager;

			HistoryDragHandler = new TaskHistoryDragHandler();
			// The drop handler is given this view model as its owner; the drag handler takes no
			// arguments.
			HistoryDropHandler = new TaskHistoryDropHandler(this);

			// Runs after the services and handlers are set.
			Initialize();
		}

		public TaskDurationEntryViewModel SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				SetAndNotify(ref _selectedItem, value);
			}
		}

		public CollectionViewSource ViewableTaskDurations
		{
			get
			{
				return _viewableTaskDurations;
			}
			set
			{
				SetAndNotify(ref _viewableTaskDurations, value);
			}
		}

		public TaskDurationSectionViewModel TaskDurationsSource
		{
			get => _taskDurationsSource;
			set => SetAndNotify(ref _taskDurationsSource, value);
		}

		public void SetViewableTaskDurationsSource(TaskDurationSectionViewModel itemsSource)
		{
			TaskDurationsSource = itemsSource;
			// Both properties are set so the view can bind to the section and to its view. The
			// CollectionViewSource object is the section's own, so any sorting or filtering done
			// there also shows in this list.
			ViewableTaskDurations = itemsSource.ViewableTaskDurations;
		}

		private void Initialize()
		{
			LoadGlobalSettings();
		}

		private void LoadGlobalSettings()
		{
		}

		public void OnSelectedTaskDurationDoubleClicked()
		{
			// Double-click and activation share one handler, so both act on whatever SelectedItem
			// is at that moment.
			OnTaskDurationActivated(SelectedItem);
		}

		public void OnSelectedTaskDurationActivated()
		{
			OnTaskDurationActivated(SelectedItem);
		}

		private void OnTaskDurationActivated(TaskDurationEntryViewModel entry)
		{
			var confirmDialog = _confirmationDialogFactory.CreateConfirmationDialog();
			confirmDialog.Title = "A History Confirmation Dialog";
			confirmDialog.Message = "This is a confirmation dialog!";
			// With no selection the entry is null, and the button shows the fallback text instead.
			confirmDialog.ConfirmButtonText = entry?.TaskName ?? "No History Entry Found";
			confirmDialog.ShowCancelButton = false;
			// ShowDialog is modal and returns only after the dialog closes; its result is not
			// used.
			_windowManager.ShowDialog(confirmDialog);
		}

		private IWindowManager _windowManager;
		private IConfirmationDialogFactory _confirmationDialogFactory;
		private IEventAggregator _eventAggregator;
		private ProfileManager _profileManager;
		private TaskDurationEntryViewModel _selectedItem;
		private CollectionViewSource _viewableTaskDurations;
		private TaskDurationSectionViewModel _taskDurationsSource;
	}

}
