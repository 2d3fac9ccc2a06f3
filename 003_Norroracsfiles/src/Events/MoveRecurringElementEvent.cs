/*
 * Message object for moving a recurring element within a timeline to a new index, with the profile
 * attached.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class MoveRecurringElementEvent
    {
        public RecurringElement recurringElement;
        public Timeline timeline;
        /// <summary>
        /// Target position in the timeline; the constructor stores it without any range check.
        /// </summary>
        public int newIndex;
        public Profile profile;

        public MoveRecurringElementEvent(RecurringElement recurringElement, Timeline timeline, int newIndex, Profile profile)
        {
            this.recurringElement = recurringElement;
            this.timeline = timeline;
            this.newIndex = newIndex;
            this.profile = profile;
        }
    }
}
