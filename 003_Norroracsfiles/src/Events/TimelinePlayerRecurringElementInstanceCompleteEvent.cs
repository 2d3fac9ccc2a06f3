/*
 * Message object carrying the RecurringElementInstancePlayer whose instance completed, with no
 * reference to any TimelinePlayer.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerRecurringElementInstanceCompleteEvent
    {
        public RecurringElementInstancePlayer recurringElementInstancePlayer;

        public TimelinePlayerRecurringElementInstanceCompleteEvent(RecurringElementInstancePlayer recurringElementInstancePlayer)
        {
            this.recurringElementInstancePlayer = recurringElementInstancePlayer;
        }
    }
}
