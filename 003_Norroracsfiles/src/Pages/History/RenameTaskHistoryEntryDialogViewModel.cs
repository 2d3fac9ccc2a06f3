/*
 * View model for a dialog that renames a task history entry. It is seeded from a task duration
 * entry, checks the typed name against the previous name and a length limit, and closes with a
 * true result once confirmed. The Name setter re-raises both derived properties, so the confirm
 * button and the error message follow each change of Name.
 */
using Stylet;
using System;
using NorroRa.Models;

namespace NorroRa.Pages
{
	public class RenameTaskHistoryEntryDialogViewModel : Screen
	{
		/// <summary>
		/// Fills in a placeholder name and count; windowManager stays unset here.
		/// </summary>
		public RenameTaskHistoryEntryDialogViewModel()
		{
			Name = "Test Name";
			EntriesCount = 99;
		}
		public RenameTaskHistoryEntryDialogViewModel(IWindowManager windowManager)
		{
			this.windowManager = windowManager;
		}

		public string PreviousName { get; set; }
		public string Name { 
			get => _name; 
			set 
			{ 
				SetAndNotify(ref _name, value);
				NotifyOfPropertyChange(nameof(CanConfirmRenameEntry));
				NotifyOfPropertyChange(nameof(ShowInvalidNameMessage));
			} 
		}

		public int EntriesCount
		{
			get => _entryCount;
			set => SetAndNotify(ref _entryCount, value);
		}

		public bool ShowInvalidNameMessage
		{
			// True only when the name is non-empty and differs from the previous one ignoring
			// trailing whitespace, yet still fails IsNameValid, that is, it is 240 characters or
			// longer.
			get => !CanConfirmRenameEntry && !string.IsNullOrEmpty(Name) && PreviousName.TrimEnd() != Name.TrimEnd();
		}

		public void ConfirmRenameEntry()
		{
			// Trailing whitespace is dropped before closing, so the caller reads the trimmed name.
			Name = Name.TrimEnd();
			RequestClose(true);
		}

		public bool CanConfirmRenameEntry
		{
			get
			{
				if (string.IsNullOrEmpty(Name))
				{
					return false;
				}
				if (Name.TrimEnd() == PreviousName.TrimEnd())
				{
					return false;
				}
				return IsNameValid();
			}
		}

		private bool IsNameValid()
		{
			// Counts the untrimmed length, so trailing spaces count toward the limit.
			return Name.Length < 240;
		}

		public void SetTaskDurationEntryToRename(TaskDurationEntryViewModel taskDurationEntry)
		{
			Name = taskDurationEntry.TaskName;
			PreviousName = taskDurationEntry.TaskName;
			EntriesCount = taskDurationEntry.EntriesCount;
		}

		public bool FlashAlertBorder
		{
			get => _flashAlertBorder;
			set
			{
				_flashAlertBorder = value;
				NotifyOfPropertyChange(nameof(FlashAlertBorder));
			}
		}

		/// <summary>
		/// Only ever sets true; because the setter notifies on every assignment, calling this again
		/// raises the notice again.
		/// </summary>
		public void TriggerFlashAlertBorder()
		{
			FlashAlertBorder = true;
		}

		IWindowManager windowManager;
		Profile profile;
		private string _name;
		private int _entryCount;
		private bool _flashAlertBorder;
	}

}
