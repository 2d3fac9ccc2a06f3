/*
 * Message object carrying the TimelinePlayer that ticked, adding no timing data of its own.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TimelinePlayerTickEvent
    {
        public TimelinePlayer timelinePlayer;

        public TimelinePlayerTickEvent(TimelinePlayer timelinePlayer)
        {
            this.timelinePlayer = timelinePlayer;
        }
    }
}
