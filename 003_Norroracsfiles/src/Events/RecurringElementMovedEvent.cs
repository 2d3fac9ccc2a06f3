/*
 * Message object reporting a recurring element that was moved, carrying its timeline, new index
 * and profile.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RecurringElementMovedEvent
    {
        public RecurringElement recurringElement;
        public Timeline timeline;
        /// <summary>
        /// Position after the move, stored exactly as passed.
        /// </summary>
        public int newIndex;
        public Profile profile;

        public RecurringElementMovedEvent(RecurringElement recurringElement, Timeline timeline, int newIndex, Profile profile)
        {
            this.recurringElement = recurringElement;
            this.timeline = timeline;
            this.newIndex = newIndex;
            this.profile = profile;
        }
    }
}
