/*
 * Message object carrying a newly created task category.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class NewTaskCategoryCreatedEvent
    {
        public TaskCategory category;

        public NewTaskCategoryCreatedEvent(TaskCategory category)
        {
            this.category = category;
        }
    }
}
