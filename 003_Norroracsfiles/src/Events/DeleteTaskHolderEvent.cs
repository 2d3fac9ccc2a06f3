/*
 * Message object for deleting a task holder, carrying the holder, the ITaskHolderContainer passed
 * as its parent, the timeline and the profile, all four stored unchanged.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeleteTaskHolderEvent
    {
        public TaskHolder taskHolder;
        public ITaskHolderContainer parentContainer;
        public Timeline timeline;
        public Profile profile;

        public DeleteTaskHolderEvent(TaskHolder taskHolder, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile)
        {
            this.taskHolder = taskHolder;
            this.parentContainer = parentContainer;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
