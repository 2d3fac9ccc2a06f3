/*
 * Message object carrying the TaskHolderPlayer whose nag interval elapsed; it holds nothing else.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TaskHolderPlayerNagIntervalElapsedEvent
    {
        public TaskHolderPlayer taskHolderPlayer;

        public TaskHolderPlayerNagIntervalElapsedEvent(TaskHolderPlayer taskHolderPlayer)
        {
            this.taskHolderPlayer = taskHolderPlayer;
        }
    }
}
