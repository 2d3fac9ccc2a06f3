/*
 * Message object for moving a timeline element within a timeline to a new index, with the profile
 * attached.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class MoveTimelineElementEvent
    {
        public TimelineElement timelineElement;
        public Timeline timeline;
        /// <summary>
        /// Target position in the timeline; the constructor stores it without any range check.
        /// </summary>
        public int newIndex;
        public Profile profile;

        public MoveTimelineElementEvent(TimelineElement timelineElement, Timeline timeline, int newIndex, Profile profile)
        {
            this.timelineElement = timelineElement;
            this.timeline = timeline;
            this.newIndex = newIndex;
            this.profile = profile;
        }
    }
}
