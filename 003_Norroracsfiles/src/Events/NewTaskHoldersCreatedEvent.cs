using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when new task holders have been created for a timeline
    // requires all of its parameters
    public class NewTaskHoldersCreatedEvent
    {
        public List<TaskHolder> taskHolders;
        /// <summary>
        /// parentContainer is where the holders were created, which may be a container other than
        /// the timeline itself.
        /// </summary>
        public ITaskHolderContainer parentContainer;
        public Timeline timeline;
        public Profile profile;

        /// <summary>
        /// profile defaults to null. The list is kept by reference, not copied.
        /// </summary>
        public NewTaskHoldersCreatedEvent(List<TaskHolder> taskHolders, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile = null)
        {
            this.taskHolders = taskHolders;
            this.parentContainer = parentContainer;
            this.timeline = timeline;
            this.profile = profile;
        }

    }
}
