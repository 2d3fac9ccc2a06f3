/*
 * Stores a profile's favorite flag, selected timeline ID and selected task-history range index.
 */
namespace NorroRa.Models
{
    public class ProfileSettings
    {
        public bool IsFavorited { get; set; }

        public string SelectedTimelineID { get; set; }
        public int SelectedTaskHistoryDateTimeRangeSelectionIndex { get; set; }
    }
}
