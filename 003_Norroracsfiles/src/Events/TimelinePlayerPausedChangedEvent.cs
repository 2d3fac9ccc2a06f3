/*
 * Message object carrying the TimelinePlayer whose paused state changed; the new state itself is
 * not stored here.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerPausedChangedEvent
    {
        public TimelinePlayer timelinePlayer;

        public TimelinePlayerPausedChangedEvent(TimelinePlayer timelinePlayer)
        {
            this.timelinePlayer = timelinePlayer;
        }
    }
}
