/*
 * Message object carrying the RecurringElementInstancePlayer whose task player changed; neither
 * the previous nor the new task player is included.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerRecurringElementInstanceTaskPlayerChangedEvent
    {
        public RecurringElementInstancePlayer recurringElementInstancePlayer;

        public TimelinePlayerRecurringElementInstanceTaskPlayerChangedEvent(RecurringElementInstancePlayer recurringElementInstancePlayer)
        {
            this.recurringElementInstancePlayer = recurringElementInstancePlayer;
        }
    }
}
