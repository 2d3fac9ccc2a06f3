/*
 * Message object carrying a task whose data changed.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TaskChangedEvent
    {
        public Task task;

        public TaskChangedEvent(Task task)
        {
            this.task = task;
        }
    }
}
