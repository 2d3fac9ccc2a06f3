/*
 * Message object carrying the TimelinePlayer that completed, its only data.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerCompletedEvent
    {
        public TimelinePlayer timelinePlayer;

        public TimelinePlayerCompletedEvent(TimelinePlayer timelinePlayer)
        {
            this.timelinePlayer = timelinePlayer;
        }
    }
}
