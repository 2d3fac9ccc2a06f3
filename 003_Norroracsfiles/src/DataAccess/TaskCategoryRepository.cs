/*
 * Stores task categories in a SQLite table, with one database per profile whose connection string
 * comes from ConnectionStringBuilder for the given profile name. The class holds no state. Every
 * method opens its own connection, runs its statements and closes it, so calls need no particular
 * order and instances are interchangeable. Inserts, updates and deletes, single or batch, run
 * inside a transaction that is committed only after the statements finish. The read builds a list
 * that starts with an in-memory root category not taken from the table.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    public class TaskCategoryRepository
    {
        public TaskCategoryRepository()
        {

        }

        /// <summary>
        /// Inserts one row keyed by the category's own ID, so the key comes from the caller's
        /// object rather than being generated by the database.
        /// </summary>
        public void AddCategory(TaskCategory category, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        command.CommandText = "INSERT INTO TaskCategories (ID, ParentID, Name, IsExpanded)" +
                            " VALUES (@paramID, @paramParentID, @paramName, @paramIsExpanded)";
                        command.Parameters.Add(new SQLiteParameter("@paramID", category.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramParentID", category.ParentID));
                        command.Parameters.Add(new SQLiteParameter("@paramName", category.Name));
                        command.Parameters.Add(new SQLiteParameter("@paramIsExpanded", category.IsExpanded));
                        command.ExecuteNonQuery();
                    }
                    // If ExecuteNonQuery throws, Commit is skipped and disposing the uncommitted
                    // transaction rolls the insert back.
                    transaction.Commit();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Returns the root category first, followed by every stored row sorted by name. The root
        /// is built here rather than read, so callers receive it even when the table is empty.
        /// </summary>
        public List<TaskCategory> GetAllTaskCategories(string profileName)
        {
            List<TaskCategory> taskCategories = new List<TaskCategory>();

            // Always add the root task category -- if it's even visible at all -- which has no parent and is called 'Uncategorized'.
            TaskCategory rootTaskCategory = new TaskCategory(null, null, "Uncategorized");
            taskCategories.Add(rootTaskCategory);

            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // COLLATE NOCASE makes the sort ignore case for ASCII letters, so "apple",
                    // "Banana" and "cherry" come back in that order instead of "Banana" first.
                    command.CommandText = "SELECT * FROM TaskCategories ORDER BY [Name] COLLATE NOCASE ASC";

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // IsExpanded falls back to true whenever the column value is not a
                            // boxed bool, for example a NULL read as DBNull, because the "as
                            // bool?" cast yields null and the ?? supplies true.
                            TaskCategory category = new TaskCategory(reader["ID"].ToString(), reader["ParentID"].ToString(), reader["Name"].ToString())
                            {
                                IsExpanded = reader["IsExpanded"] as bool? ?? true
                            };
                            taskCategories.Add(category);
                        }
                    }
                }

                conn.Close();
            }

            return taskCategories;
        }
        /// <summary>
        /// Applies all updates inside one transaction, so either every statement runs and is
        /// committed or an exception leaves the table as it was. A category whose ID matches no row
        /// updates nothing and raises no error.
        /// </summary>
        public void UpdateCategories(List<TaskCategory> categories, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        foreach (TaskCategory category in categories)
                        {
                            // ParentID, Name and IsExpanded are all overwritten from the object,
                            // while ID serves only as the match key.
                            command.CommandText = "UPDATE TaskCategories SET [ParentID] = @paramParentID, [Name] = @paramName, [IsExpanded] = @paramIsExpanded WHERE ID=@paramID";
                            command.Parameters.Add(new SQLiteParameter("@paramID", category.ID));
                            command.Parameters.Add(new SQLiteParameter("@paramParentID", category.ParentID));
                            command.Parameters.Add(new SQLiteParameter("@paramName", category.Name));
                            command.Parameters.Add(new SQLiteParameter("@paramIsExpanded", category.IsExpanded));
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Runs the same statement as the batch update for a single category. All three columns
        /// take the object's current values, so any property left unset on the object replaces the
        /// stored value.
        /// </summary>
        public void UpdateCategory(TaskCategory category, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        command.CommandText = "UPDATE TaskCategories SET [ParentID] = @paramParentID, [Name] = @paramName, [IsExpanded] = @paramIsExpanded WHERE ID=@paramID";
                        command.Parameters.Add(new SQLiteParameter("@paramID", category.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramParentID", category.ParentID));
                        command.Parameters.Add(new SQLiteParameter("@paramName", category.Name));
                        command.Parameters.Add(new SQLiteParameter("@paramIsExpanded", category.IsExpanded));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Removes only the row whose ID equals the category's ID. This statement leaves untouched
        /// any rows that name that ID as their ParentID.
        /// </summary>
        public void DeleteCategory(TaskCategory category, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        command.CommandText = "DELETE FROM TaskCategories WHERE (ID) = (@paramID)";
                        command.Parameters.Add(new SQLiteParameter("@paramID", category.ID));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Deletes the given categories within one transaction, so an exception part way through
        /// also undoes the earlier deletes. An empty list opens and commits a transaction that
        /// changes nothing.
        /// </summary>
        public void DeleteCategories(List<TaskCategory> categories, string profileName)
        {
            using (SQLiteConnection conn = new SQLiteConnection(
                ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                conn.Open();

                using (SQLiteTransaction transaction = conn.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand(conn))
                    {
                        foreach (TaskCategory category in categories)
                        {
                            command.CommandText = "DELETE FROM TaskCategories WHERE (ID) = (@paramID)";
                            command.Parameters.Add(new SQLiteParameter("@paramID", category.ID));
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }

                conn.Close();
            }
        }
    }
}
