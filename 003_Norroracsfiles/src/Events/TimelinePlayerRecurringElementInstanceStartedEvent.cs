/*
 * Message object carrying the RecurringElementInstancePlayer whose instance started, with no
 * reference to any TimelinePlayer.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerRecurringElementInstanceStartedEvent
    {
        public RecurringElementInstancePlayer recurringElementInstancePlayer;

        public TimelinePlayerRecurringElementInstanceStartedEvent(RecurringElementInstancePlayer recurringElementInstancePlayer)
        {
            this.recurringElementInstancePlayer = recurringElementInstancePlayer;
        }
    }
}
