/*
 * Message object carrying the TimelinePlayer that started, with no other data.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerStartedEvent
    {
        public TimelinePlayer timelinePlayer;

        public TimelinePlayerStartedEvent(TimelinePlayer timelinePlayer)
        {
            this.timelinePlayer = timelinePlayer;
        }
    }
}
