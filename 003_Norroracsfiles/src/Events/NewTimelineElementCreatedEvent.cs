using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when a timelineElement has been created in a timeline
    // requires atleast a timelineElement to be passed in
    // timeline is required in most situations
    // profile is required in some situations
    public class NewTimelineElementCreatedEvent
    {
        public TimelineElement timelineElement;
        public Timeline timeline;
        public Profile profile;
        public int insertIndex;

        /// <summary>
        /// insertIndex defaults to -1, which is no valid list position. It marks that no insert
        /// position was chosen.
        /// </summary>
        public NewTimelineElementCreatedEvent(TimelineElement timelineElement, Timeline timeline = null, Profile profile = null, int insertIndex = -1)
        {
            this.timelineElement = timelineElement;
            this.timeline = timeline;
            this.profile = profile;
            this.insertIndex = insertIndex;
        }
    }
}
