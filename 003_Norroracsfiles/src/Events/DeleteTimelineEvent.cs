/*
 * Message object for deleting a timeline.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeleteTimelineEvent
    {
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// Profile is optional and stays null when omitted.
        /// </summary>
        public DeleteTimelineEvent(Timeline timeline, Profile profile = null)
        {
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
