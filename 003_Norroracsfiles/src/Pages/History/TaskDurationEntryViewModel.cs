/*
 * View model for one task's aggregated history in a list: name, total duration, share of total
 * time, entry count, streaks, and its layout width and margin. Rename and delete requests are not
 * handled here; they go to whatever callbacks the owner assigns, with this entry as the argument.
 * Changing Duration also refreshes the formatted text.
 */
using Stylet;
using System;
using System.Collections.Generic;
using System.Windows;
using NorroRa.Models;
using NorroRa.Pages.History;

namespace NorroRa.Pages
{
	public class TaskDurationEntryViewModel : PropertyChangedBase
	{
		/// <summary>
		/// Placeholder values; the other constructor keeps the 200 width from the field
		/// initializer.
		/// </summary>
		public TaskDurationEntryViewModel() {
			Width = 200;
			TaskName = "This";
			EntriesCount = 100;
		}
		public TaskDurationEntryViewModel(string taskName, TimeSpan duration)
		{
			TaskName = taskName;
			Duration = duration;
		}

		/// <summary>
		/// Assigned by the owner; the invoke does nothing when no callback is set.
		/// </summary>
		public Action<TaskDurationEntryViewModel> RequestedRenameEntries;
		public void RequestRenameEntries()
		{
			RequestedRenameEntries?.Invoke(this);
		}

		public Action<TaskDurationEntryViewModel> RequestedDeleteEntries;
		public void RequestDeleteEntries()
		{
			RequestedDeleteEntries?.Invoke(this);
		}

		public List<TaskHistoryEntryViewModel> HistoryEntries { get; set; } = new List<TaskHistoryEntryViewModel>();
		public bool IsSelected { get => _isSelected; set => SetAndNotify(ref _isSelected, value); }
		// Width in pixel
		public double Width
		{
			get => _width;

			set => SetAndNotify(ref _width, value);
		}

		public Thickness Margin { 
			get => _margin; 
			set => SetAndNotify(ref _margin, value); 
		}

		/// <summary>
		/// Static, so one value is shared by every entry.
		/// </summary>
		public static double MinWidth { get; set; } = 28;

		public string TaskName
		{
			get => _taskName;
			set => SetAndNotify(ref _taskName, value);
		}

		public TimeSpan Duration
		{
			get => _duration;
			set
			{
				// DurationFormatted is re-raised only when the duration actually changed.
				if (SetAndNotify(ref _duration, value))
				{
					NotifyOfPropertyChange(nameof(DurationFormatted));
				}
			}
		}

		/// <summary>
		/// Thickness is a struct, so each entry gets its own copy of this margin when created;
		/// later changes to this field affect only entries created afterwards.
		/// </summary>
		public static Thickness DefaultMargin = new Thickness(3, 0, 3, 0);
		
		public string DurationFormatted
		{
			get
			{
				// Hours come from truncated TotalHours, so they do not wrap at a day: 1 day 2 h 3
				// min 4 s gives "26:03:04".
				return ((int)Duration.TotalHours).ToString().PadLeft(2, '0')
					 + ":"
					 + Duration.Minutes.ToString().PadLeft(2, '0')
					 + ":"
					 + Duration.Seconds.ToString().PadLeft(2, '0');
			}
		}

		public float RatioOfTotalTime
		{
			get => _ratioOfTotalTime;
			set => SetAndNotify(ref _ratioOfTotalTime, value);
		}

		public int EntriesCount
		{
			get => _entriesCount;
			set => SetAndNotify(ref _entriesCount, value);
		}

		/// <summary>
		/// Plain auto-property with no change notice, unlike LongestDailyStreak.
		/// </summary>
		public int DailyStreakCounter { get; set; }

		public int LongestDailyStreak
		{
			get => _longestDailyStreak;
			set => SetAndNotify(ref _longestDailyStreak, value);
		}

		public DateTime LatestEntryDate { get; set; }

		private bool _isSelected;
		private double _width = 200;
		private Thickness _margin = DefaultMargin;
		private string _taskName;
		private TimeSpan _duration;
		private float _ratioOfTotalTime;
		private int _entriesCount;
		private int _longestDailyStreak;
	}
}
