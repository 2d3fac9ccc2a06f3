/*
 * Message object reporting that a deleted task was met in a timeline, carrying that task, the
 * timeline and the profile.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeletedTaskFoundInTimelineEvent
    {
        public Task task;
        public Timeline timeline;
        public Profile profile;

        public DeletedTaskFoundInTimelineEvent(Task task, Timeline timeline, Profile profile)
        {
            this.task = task;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
