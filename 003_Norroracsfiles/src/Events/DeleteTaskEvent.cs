/*
 * Message object holding the task that is to be deleted.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeleteTaskEvent
    {
        public Task task;

        public DeleteTaskEvent(Task task)
        {
            this.task = task;
        }
    }
}
