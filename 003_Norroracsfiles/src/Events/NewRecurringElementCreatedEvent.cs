using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when a recurring element has been created in a timeline
    // requires atleast a recurring element to be passed in
    // timeline is required in most situations
    // profile is required in some situations
    public class NewRecurringElementCreatedEvent
    {
        public RecurringElement recurringElement;
        public Timeline timeline;
        public Profile profile;
        public int insertIndex;

        /// <summary>
        /// insertIndex defaults to -1, which is never a valid list index. It therefore marks that
        /// no insert position was chosen.
        /// </summary>
        public NewRecurringElementCreatedEvent(RecurringElement recurringElement, Timeline timeline = null, Profile profile = null, int insertIndex = -1)
        {
            this.recurringElement = recurringElement;
            this.timeline = timeline;
            this.profile = profile;
            this.insertIndex = insertIndex;
        }
    }
}
