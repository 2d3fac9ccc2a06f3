/*
 * Message object recording a category move: the category itself plus its parent before and after,
 * passed to the constructor in that order.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class CategoryMoveEvent
    {
        public TaskCategory category;
        public TaskCategory previousParent;
        public TaskCategory newParent;

        public CategoryMoveEvent(TaskCategory category, TaskCategory previousParent, TaskCategory newParent)
        {
            this.category = category;
            this.previousParent = previousParent;
            this.newParent = newParent;
        }
    }
}
