/*
 * Message object requesting timeline elements built from a list of task holders, with timeline and
 * profile defaulting to null.
 */
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RequestCreateTimelineElementFromTaskHoldersEvent
    {
        public List<TaskHolder> taskHolders;
        public Timeline timeline;
        public Profile profile;
        /// <summary>
        /// Defaults to -1 when no insert position is given.
        /// </summary>
        public int insertIndex;

        public RequestCreateTimelineElementFromTaskHoldersEvent(List<TaskHolder> taskHolders, Timeline timeline = null, Profile profile = null, int insertIndex = -1)
        {
            this.taskHolders = taskHolders;
            this.timeline = timeline;
            this.profile = profile;
            this.insertIndex = insertIndex;
        }

    }
}
