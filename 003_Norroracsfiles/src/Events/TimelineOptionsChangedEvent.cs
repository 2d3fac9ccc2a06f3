using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when timeline's options have changed in a timeline
    // only requires timeline
    // profile is required if the profile needs to be saved
    public class TimelineOptionsChangedEvent
    {
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// Kept separate from TimelineNameChangedEvent, which has identical fields, so receivers
        /// can tell an options change apart.
        /// </summary>
        public TimelineOptionsChangedEvent(Timeline timeline, Profile profile = null)
        {
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
