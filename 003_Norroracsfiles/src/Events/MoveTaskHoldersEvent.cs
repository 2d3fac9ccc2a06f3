/*
 * Message object for moving several task holders, carrying them as a list with the parent
 * container, timeline and profile.
 */
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    public class MoveTaskHoldersEvent
    {
        /// <summary>
        /// The list reference is stored as given, so later changes to that list show through the
        /// event.
        /// </summary>
        public List<TaskHolder> taskHolders;
        public ITaskHolderContainer parentContainer;
        public Timeline timeline;
        public Profile profile;

        public MoveTaskHoldersEvent(List<TaskHolder> taskHolders, ITaskHolderContainer parentContainer, Timeline timeline, Profile profile)
        {
            this.taskHolders = taskHolders;
            this.parentContainer = parentContainer;
            this.timeline = timeline;
            this.profile = profile;
        }
    }
}
