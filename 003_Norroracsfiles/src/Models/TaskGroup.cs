/*
 * Named, ID-keyed group of tasks. AddTask adds a task only if that same object is not already
 * present, and returns whether it was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorroRa.Models
{
    public class TaskGroup
    {
        public List<Task> tasks = new List<Task>();
        public string ID { get; set; }
        public string Name { get; set; }

        public TaskGroup()
        {

        }

        public bool AddTask(Task task)
        {
            if (!tasks.Contains(task))
            {
                tasks.Add(task);
                return true;
            }

            return false;
        }
    }
}
