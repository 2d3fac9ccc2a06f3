/*
 * Message object carrying the TimelinePlayer that stopped, with no other data.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerStoppedEvent
    {
        public TimelinePlayer timelinePlayer;

        public TimelinePlayerStoppedEvent(TimelinePlayer timelinePlayer)
        {
            this.timelinePlayer = timelinePlayer;
        }
    }
}
