/*
 * Message object recording a task move between categories: the task, its previous parent category
 * and its new one.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TaskMoveEvent
    {
        public Task task;
        public TaskCategory previousParent;
        public TaskCategory newParent;

        public TaskMoveEvent(Task task, TaskCategory previousParent, TaskCategory newParent)
        {
            this.task = task;
            this.previousParent = previousParent;
            this.newParent = newParent;
        }
    }
}
