/*
 * Message object naming a task category to delete, holding only that reference.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class DeleteCategoryEvent
    {
        public TaskCategory category;

        public DeleteCategoryEvent(TaskCategory category)
        {
            this.category = category;
        }
    }
}
