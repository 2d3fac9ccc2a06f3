/*
 * Models a node in a tree of task categories: each category keeps bindable collections of its own
 * tasks and child categories and records its parent by ID. The add methods keep the back-reference
 * in step by setting the task's CategoryID or the child's ParentID when the item is newly added.
 * The remove methods leave those IDs as they were. The static helpers walk the tree to collect
 * every descendant category or task, returned in natural name order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stylet;

namespace NorroRa.Models
{
    public class TaskCategory : IListable
    {
        public string ID { get; set; }
        public string ParentID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// BindableCollection is Stylet's observable collection, so changes here notify any bound
        /// view.
        /// </summary>
        public BindableCollection<Task> Tasks;
        public BindableCollection<TaskCategory> ChildCategories;
        public bool IsExpanded { get; set; } = true;

        public TaskCategory(string id, string parentID, string name)
        {
            ID = id;
            ParentID = parentID;
            Name = name;
            
            Tasks = new BindableCollection<Task>();
            ChildCategories = new BindableCollection<TaskCategory>();
        }

        /// <summary>
        /// Adds the task if it isn't already present
        /// </summary>
        /// <param name="task"></param>
        public void AddTask(Task task)
        {
            // Contains uses the task's equality, which for this class is reference equality, so
            // two distinct objects with the same ID can both be added.
            if(!Tasks.Contains(task))
            {
                Tasks.Add(task);
                task.CategoryID = ID;
            }
        }

        /// <summary>
        /// Removes the task if it is present
        /// </summary>
        /// <param name="task"></param>
        public void RemoveTask(Task task)
        {
            // The task's CategoryID is not cleared here, so it still names this category after
            // removal.
            if(Tasks.Contains(task))
            {
                Tasks.Remove(task);
            }
        }

        /// <summary>
        /// Adds the child category if it isn't already present
        /// </summary>
        /// <param name="category"></param>
        public void AddCategory(TaskCategory category)
        {
            if(!ChildCategories.Contains(category))
            {
                ChildCategories.Add(category);
                category.ParentID = ID;
            }
        }

        /// <summary>
        /// Removes the child category if it is present
        /// </summary>
        /// <param name="category"></param>
        public void RemoveCategory(TaskCategory category)
        {
            if(ChildCategories.Contains(category))
            {
                ChildCategories.Remove(category);
            }
        }

        public void Sort()
        {
        }

        private void SortTasks()
        {
        }

        private void SortCategories()
        {
        }

        /// <summary>
        /// Breadth-first walk that treats processingList as a queue; the starting category itself
        /// is not included. The tree must not loop back on itself, or the walk never ends. Example:
        /// a root with children B then A, where A has child C, is visited as B, A, C and returned
        /// as [A, B, C] after the sort.
        /// </summary>
        public static List<TaskCategory> GetDescendantCategories(TaskCategory category)
        {
            
            List<TaskCategory> descendants = new List<TaskCategory>();
            List<TaskCategory> processingList = new List<TaskCategory>();

            processingList.Add(category);

            while(processingList.Count > 0)
            {
                TaskCategory curCategory = processingList[0];

                foreach(var childCategory in curCategory.ChildCategories)
                {
                    descendants.Add(childCategory);
                    processingList.Add(childCategory);
                }

                processingList.RemoveAt(0);
            }

            // Sorting by name discards the tree order, so parents and children end up interleaved.
            return descendants.OrderBy(x => x.Name, new NaturalComparer()).ToList();
        }

        public static List<NorroRa.Models.Task> GetDescendantTasks(TaskCategory category)
        {

            // Get descendant categories and include self
            List<NorroRa.Models.TaskCategory> taskCategories = GetDescendantCategories(category);

            // The category itself is appended after the descendant lookup so that its own tasks
            // are included.
            taskCategories.Add(category);


            List<NorroRa.Models.Task> tasks = new List<NorroRa.Models.Task>();

            //
            //  Get all tasks inside these categories
            //
            foreach(var taskCategory in taskCategories)
            {
                foreach(var task in taskCategory.Tasks)
                {
                    tasks.Add(task);
                }
            }

            // A task listed in more than one of these categories appears once per category.
            return tasks.OrderBy(x => x.Name, new NaturalComparer()).ToList();
        }
    }
}
