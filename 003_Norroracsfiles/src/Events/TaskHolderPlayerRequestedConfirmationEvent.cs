/*
 * Message object carrying the TaskHolderPlayer that asked for confirmation; no other data travels
 * with it.
 */
using NorroRa.Models;

namespace NorroRa.Events
{
    public class TaskHolderPlayerRequestedConfirmationEvent
    {
        public TaskHolderPlayer taskHolderPlayer;

        public TaskHolderPlayerRequestedConfirmationEvent(TaskHolderPlayer taskHolderPlayer)
        {
            this.taskHolderPlayer = taskHolderPlayer;
        }
    }
}
