/*
 * Message object asking for a different selected timeline; timeline and profile are both optional
 * and default to null.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RequestSelectedTimelineChangeEvent
    {
        public Profile profile;
        public Timeline timeline;

        public RequestSelectedTimelineChangeEvent(Timeline timeline = null, Profile profile = null)
        {
            this.profile = profile;
            this.timeline = timeline;
        }
    }
}
