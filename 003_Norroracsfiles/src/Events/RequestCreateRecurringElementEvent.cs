/*
 * Message object requesting recurring elements built from a list of tasks, with timeline and
 * profile defaulting to null.
 */
using System.Collections.Generic;
using NorroRa.Models;

namespace NorroRa.Events
{
    public class RequestCreateRecurringElementEvent
    {
        public List<Task> tasks;
        public Timeline timeline;
        public Profile profile;
        /// <summary>
        /// Defaults to -1 when no insert position is given.
        /// </summary>
        public int insertIndex;

        public RequestCreateRecurringElementEvent(List<Task> tasks, Timeline timeline = null, Profile profile = null, int insertIndex = -1)
        {
            this.tasks = tasks;
            this.timeline = timeline;
            this.profile = profile;
            this.insertIndex = insertIndex;
        }

    }
}
