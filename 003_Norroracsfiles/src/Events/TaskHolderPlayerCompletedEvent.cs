/*
 * Message object carrying the TaskHolderPlayer that finished, its only data.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TaskHolderPlayerCompletedEvent
    {
        public TaskHolderPlayer taskHolderPlayer;

        public TaskHolderPlayerCompletedEvent(TaskHolderPlayer taskHolderPlayer)
        {
            this.taskHolderPlayer = taskHolderPlayer;
        }
    }
}
