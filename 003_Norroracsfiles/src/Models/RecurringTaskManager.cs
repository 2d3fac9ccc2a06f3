/*
 * Keeps a private list of task holders; the constructor sets nothing.
 */
using System.Collections.Generic;

namespace NorroRa.Models
{
    public class RecurringTaskManager
    {
        List<TaskHolder> recurringTasks;

        public RecurringTaskManager()
        {


        }
    }
}
