/*
 * Screen that holds one task duration section for a details view; SetSelectedItemSource assigns
 * it, and the setter notifies the view only when the section changes.
 */
using Stylet;

namespace NorroRa.Pages
{
	public class TaskDurationEntryDetailsViewModel : Screen
	{
		public TaskDurationEntryDetailsViewModel()
		{
		}

		public void SetSelectedItemSource(TaskDurationSectionViewModel selectedItemSource)
		{
			SelectedItemSource = selectedItemSource;
		}

		public TaskDurationSectionViewModel SelectedItemSource
		{
			get => _selectedItemSource;
			set => SetAndNotify(ref _selectedItemSource, value);
		}

		private TaskDurationSectionViewModel _selectedItemSource;
	}
}
