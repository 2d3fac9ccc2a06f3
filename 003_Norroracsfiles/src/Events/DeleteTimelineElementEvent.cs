using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when a timelineElement should be deleted from a parent timeline
    // requires all of its parameters
    public class DeleteTimelineElementEvent
    {
        public TimelineElement timelineElement;
        public Timeline timeline;
        public Profile profile;

        // event constructor
        public DeleteTimelineElementEvent(TimelineElement timelineElement, Timeline timeline, Profile profile)
        {
            // The constructor checks nothing, so the requires-all rule above rests on the sender.
            this.timelineElement = timelineElement;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
