/*
 * Keeps the profile's tasks and task categories in two flat lists. When adding or removing one at
 * a time, it also updates the tree links inside TaskCategory. A parent is found by searching the
 * flat category list for its ID, so the parent must already be present for a child to be linked;
 * otherwise the child is still stored but left unattached. The Initialize methods only append to
 * the flat lists and set up no links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorroRa.Models
{
    public class TaskManager
    {
        public List<Task> Tasks { get; set; }
        public List<TaskCategory> TaskCategories { get; set; }

        public TaskManager()
        {
            Tasks = new List<Task>();
            TaskCategories = new List<TaskCategory>();
        }

        public void AddCategory(TaskCategory category)
        {
            if (category.ParentID != null)
            {
                TaskCategory parentCategory = this.TaskCategories.FirstOrDefault(x => x.ID == category.ParentID);

                if (parentCategory != null)
                {
                    parentCategory.AddCategory(category);
                }
            }

            // The category is added to the flat list even when it is already present or unlinked,
            // so calling this twice stores a duplicate.
            TaskCategories.Add(category);
        }

        public void RemoveCategory(TaskCategory category)
        {
            if(category.ParentID != null)
            {
                TaskCategory parentCategory = this.TaskCategories.FirstOrDefault(x => x.ID == category.ParentID);

                if(parentCategory != null)
                {
                    parentCategory.RemoveCategory(category);
                }
            }

            TaskCategories.Remove(category);
        }

        public void AddTask(Task task)
        {
            Tasks.Add(task);


            // Tasks.Add above has no duplicate check, while the category's own AddTask skips a
            // task it already holds.
            TaskCategory parentCategory = this.TaskCategories.FirstOrDefault(x => x.ID == task.CategoryID);

            // This may change if we have just initialized categories
            if(parentCategory != null)
            {
                parentCategory.AddTask(task);
            }
        }

        public void RemoveTask(Task task)
        {

            if(Tasks.Contains(task))
                Tasks.Remove(task);

            //
            // Remove from category
            //
            TaskCategory parentCategory = this.TaskCategories.FirstOrDefault(x => x.ID == task.CategoryID);

            if (parentCategory != null)
            {
                parentCategory.RemoveTask(task);
            }
        }

        public void InitializeTasks(List<Task> tasks)
        {
            if (tasks.Count > 0)
            {
                Tasks.AddRange(tasks);
            }
        }

        public void InitializeCategories(List<TaskCategory> categories)
        {
            if (categories.Count > 0)
            {
                TaskCategories.AddRange(categories);
            }
        }

        public Task GetTask(string taskName)
        {
            if (taskName == null || Tasks == null)
                return null;

            // Matching ignores case and surrounding spaces, so "  Read " finds a task named
            // "read"; the first match wins.
            taskName = taskName.Trim().ToLowerInvariant();

            return Tasks.FirstOrDefault(t => (t.Name.Trim().ToLowerInvariant() == taskName));
        }
    }
}
