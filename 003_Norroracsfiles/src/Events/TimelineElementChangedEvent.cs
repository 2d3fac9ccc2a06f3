using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when timelineElement's options have changed in a timeline
    // requires all params to be passed in, timeline being optional
    public class TimelineElementChangedEvent
    {
        public TimelineElement timelineElement;
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// timeline has no default despite being optional, so callers pass null explicitly to omit
        /// it.
        /// </summary>
        public TimelineElementChangedEvent(TimelineElement timelineElement, Timeline timeline, Profile profile)
        {
            this.timelineElement = timelineElement;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
