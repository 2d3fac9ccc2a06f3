/*
 * Message object carrying a newly created task.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class NewTaskCreatedEvent
    {
        public Task task;

        public NewTaskCreatedEvent(Task task)
        {
            this.task = task;
        }
    }
}
