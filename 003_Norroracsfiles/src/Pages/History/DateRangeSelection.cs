using System;

namespace NorroRa.Pages
{
    /// <summary>
    /// A named date range that can be picked in the task history (Today, Last 7 Days, ..., Custom Range...).
    /// The custom range has IsCustom set; its dates follow the dates the user picks.
    /// </summary>
    public class DateRangeSelection
    {
        public string Name { get; }

        public bool IsCustom { get; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public DateRangeSelection(string name, DateTime startDate, DateTime endDate, bool isCustom)
        {
            Name = name;
            StartDate = startDate;
            EndDate = endDate;
            IsCustom = isCustom;
        }
    }
}
