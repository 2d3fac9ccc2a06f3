/*
 * Message object carrying a changed task category and a flag saying whether to sort.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class CategoryChangedEvent
    {
        public TaskCategory category;
        public bool shouldSort;

        public CategoryChangedEvent(TaskCategory category)
        {
            this.category = category;
            // Sorting is requested by default, and the field stays public, so it can be cleared
            // afterward.
            shouldSort = true;
        }
    }
}
