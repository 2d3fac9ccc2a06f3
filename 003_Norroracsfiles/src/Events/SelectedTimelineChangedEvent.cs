/*
 * Message object reporting the selected timeline and profile; either may be null since both
 * parameters are optional.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class SelectedTimelineChangedEvent
    {
        public Profile profile;
        public Timeline timeline;

        public SelectedTimelineChangedEvent(Timeline timeline = null, Profile profile = null)
        {
            this.profile = profile;
            this.timeline = timeline;
        }
    }
}
