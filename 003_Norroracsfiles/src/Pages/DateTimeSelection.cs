/*
 * Holds a date plus 12-hour clock fields (hour, minute, second, AM/PM) for binding, and converts
 * between those fields and a single DateTime. SetDateTime splits a value into the fields and
 * GetFullDateTime rebuilds a value from them, so the two form a round trip. Each property raises
 * change notices for the view.
 */
using System;
using NorroRa.Models;

namespace NorroRa.Pages
{
	public class DateTimeSelection : Stylet.PropertyChangedBase
	{
		/// <summary>
		/// With TwentyFourHour, GetFullDateTime uses Hour as given; SetDateTime never picks it and
		/// only sets AM or PM.
		/// </summary>
		public enum AMPM
		{
			AM, PM, TwentyFourHour
		}

		public DateTime Date
		{
			get => _date;
			set => SetAndNotify(ref _date, value);

		}

		public IntBackedString Hour
		{
			get => _hour;
			set => SetAndNotify(ref _hour, value);
		}

		public IntBackedString Minute
		{
			get => _minute;
			set => SetAndNotify(ref _minute, value);
		}

		public IntBackedString Second
		{
			get => _second;
			set => SetAndNotify(ref _second, value);
		}

		public AMPM AMPMSelection
		{
			get => _ampmSelection;
			// Unlike the other setters, this raises the notice on every assignment, even when the
			// value is unchanged.
			set
			{
				_ampmSelection = value;
				NotifyOfPropertyChange(nameof(AMPMSelection));
			}
		}

		public DateTime GetFullDateTime()
		{
			var dt = Date.Date; // Get just the date (year/month/day)

			var hoursToAdd = Hour.Value;
			// Example: 12 PM gives 0 here and then 12 below; 12 AM stays 0; 7 PM gives 19.
			hoursToAdd = hoursToAdd == 12 && AMPMSelection != AMPM.TwentyFourHour
					   ? 0 // 12 AM/PM is just 0 hours (or 12 after we apply the PM below)
					   : hoursToAdd;
			hoursToAdd = AMPMSelection == AMPM.PM
					   ? hoursToAdd + 12
					   : hoursToAdd;

			dt = dt.AddHours(hoursToAdd); // Apply the hours
			dt = dt.AddMinutes(Minute.Value); // Apply the minutes
			dt = dt.AddSeconds(Second.Value); // Apply the seconds

			return dt;
		}

		public void SetToNow()
		{
			SetDateTime(DateTime.Now.ToLocalTime());
		}

		public void SetDateTime(DateTime dateTime)
		{
			Date = dateTime;

			// Example: 00:05:09 gives hour 12, minute "05", second "09" and AM; 13:07:00 gives
			// hour 1 and PM.
			var hourValue = Date.Hour % 12; // % 12 to get 12 hour time
			hourValue = hourValue == 0 ? 12 : hourValue; // 12 AM/PM should be 12, not 0
			Hour.ValueString = hourValue.ToString();
			Minute.ValueString = Date.Minute.ToString().PadLeft(2, '0');
			Second.ValueString = Date.Second.ToString().PadLeft(2, '0');

			AMPMSelection = Date.Hour < 12 ? AMPM.AM : AMPM.PM;
		}

		private DateTime _date = DateTime.Now;
		private IntBackedString _hour = new IntBackedString(1, 1, 12);
		private IntBackedString _minute = new IntBackedString(0, 0, 59);
		private IntBackedString _second = new IntBackedString(0, 0, 59);
		private AMPM _ampmSelection = AMPM.PM;
	}

}
