/*
 * Message object for deleting a recurring element, carrying the element with the timeline and
 * profile passed alongside it, all set by the constructor.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeleteRecurringElementEvent
    {
        public RecurringElement recurringElement;
        public Timeline timeline;
        public Profile profile;

        public DeleteRecurringElementEvent(RecurringElement recurringElement, Timeline timeline, Profile profile)
        {
            this.recurringElement = recurringElement;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
