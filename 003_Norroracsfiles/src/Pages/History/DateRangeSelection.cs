using System;
using Stylet;

namespace NorroRa.Pages
{
    /// <summary>
    /// A named date range that can be picked in the task history (Today, Last 7 Days, ..., Custom Range...).
    /// The custom range has IsCustom set; its dates follow the dates the user picks.
    /// </summary>
    public class DateRangeSelection : PropertyChangedBase
    {
        public string Name { get; }

        public bool IsCustom { get; }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get { return _startDate; }
            set { SetAndNotify(ref _startDate, value); }
        }

        private DateTime _endDate;
        public DateTime EndDate
        {
            get { return _endDate; }
            set { SetAndNotify(ref _endDate, value); }
        }

        public DateRangeSelection(string name, DateTime startDate, DateTime endDate, bool isCustom)
        {
            Name = name;
            StartDate = startDate;
            EndDate = endDate;
            IsCustom = isCustom;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
