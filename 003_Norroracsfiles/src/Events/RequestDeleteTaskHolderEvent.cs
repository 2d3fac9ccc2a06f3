/*
 * Message object requesting deletion of a task holder, carrying the same four values as
 * DeleteTaskHolderEvent: holder, parent container, timeline and profile.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RequestDeleteTaskHolderEvent
    {
        public TaskHolder taskHolder;
        public ITaskHolderContainer parentContainer;
        public Timeline timeline;
        public Profile profile;

        public RequestDeleteTaskHolderEvent(TaskHolder taskHolder, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile)
        {
            this.taskHolder = taskHolder;
            this.parentContainer = parentContainer;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
