using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    // event for when task holder's options have changed in a timeline
    // only requires task holders list
    // profile is optional to successfully raise event
    public class TaskHoldersChangedEvent
    {
        public List<TaskHolder> taskHolders;
        public Profile profile;

        /// <summary>
        /// The list is kept by reference. profile is null when omitted.
        /// </summary>
        public TaskHoldersChangedEvent(List<TaskHolder> taskHolders, Profile profile = null)
        {
            this.taskHolders = taskHolders;
            this.profile = profile;
        }
    }
}
