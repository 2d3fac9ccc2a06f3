using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when a new timeline has been created
    // requires atleast a timeline to be passed
    // profile is required sometimes
    public class NewTimelineCreatedEvent
    {
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// Only timeline is positional. profile is null when omitted.
        /// </summary>
        public NewTimelineCreatedEvent(Timeline timeline, Profile profile = null)
        {
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
