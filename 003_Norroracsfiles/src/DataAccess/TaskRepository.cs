/*
 * Reads and writes rows of the Tasks table in a profile's SQLite database, mapping each row to one
 * Models.Task. Each public method opens its own connection, using the connection string that
 * ConnectionStringBuilder returns for the profile name, so callers hold no connection between
 * calls. The write methods run inside a transaction that is committed only after every statement
 * has run. If a statement throws, the transaction is disposed uncommitted and its changes are
 * rolled back. UpdateTask and UpdateTasks share UpdateTaskWithCommand, so both write the same
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;
using NorroRa.Events;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    /// <summary>
    /// The class has no fields, so one instance can serve any number of profiles by name.
    /// </summary>
    public class TaskRepository
    {
        public TaskRepository()
        {
        }



        /// <summary>
        /// The row's ID comes from task.ID rather than from the database, so the caller supplies
        /// the key. When a column is added, the eleven columns here, the UPDATE in
        /// UpdateTaskWithCommand and the positional reader mapping in GetAllTasks must all change
        /// together.
        /// </summary>
        public void AddTask(Models.Task task, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = @"INSERT INTO Tasks (
                                                ID, 
                                                CategoryID, 
                                                Name, 
                                                DefaultLength, 
                                                IsStopwatch, 
                                                IsConfirmationRequiredAfterLengthElapsed, 
                                                IsContinuedAfterLengthElapsed,
                                                IsNagDuringConfirmationEnabled,
                                                IsCustomNagIntervalEnabled,
                                                CustomNagInterval,
                                                LogTaskHistory
                                                ) 
                                                VALUES (
                                                @paramID, 
                                                @paramCategoryID, 
                                                @paramName, 
                                                @paramDefaultLength, 
                                                @paramIsStopwatch,
                                                @paramIsConfirmationRequiredAfterLengthElapsed, 
                                                @paramIsContinuedAfterLengthElapsed,
                                                @paramIsNagDuringConfirmationEnabled,
                                                @paramIsCustomNagIntervalEnabled,
                                                @paramCustomNagInterval,
                                                @paramLogTaskHistory
                                                )";

                        // Boolean fields are bound as .NET bool values, and GetAllTasks reads them
                        // back with GetBoolean.
                        command.Parameters.Add(new SQLiteParameter("@paramID", task.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramCategoryID", task.CategoryID));
                        command.Parameters.Add(new SQLiteParameter("@paramName", task.Name));
                        command.Parameters.Add(new SQLiteParameter("@paramDefaultLength", task.DefaultLength));
                        command.Parameters.Add(new SQLiteParameter("@paramIsStopwatch", task.IsStopwatch));
                        command.Parameters.Add(new SQLiteParameter("@paramIsConfirmationRequiredAfterLengthElapsed", task.IsConfirmationRequiredAfterLengthElapsed));
                        command.Parameters.Add(new SQLiteParameter("@paramIsContinuedAfterLengthElapsed", task.IsContinuedAfterLengthElapsed));
                        command.Parameters.Add(new SQLiteParameter("@paramIsNagDuringConfirmationEnabled", task.IsNagDuringConfirmationEnabled));
                        command.Parameters.Add(new SQLiteParameter("@paramIsCustomNagIntervalEnabled", task.IsCustomNagIntervalEnabled));
                        command.Parameters.Add(new SQLiteParameter("@paramCustomNagInterval", task.CustomNagInterval));
                        command.Parameters.Add(new SQLiteParameter("@paramLogTaskHistory", task.LogTaskHistory));

                        // The affected-row count is not checked, so a failed insert shows up only
                        // as a thrown exception.
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Matches by ID alone. A task whose ID has no row deletes nothing and raises no error.
        /// </summary>
        public void DeleteTask(Models.Task task, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = "DELETE FROM Tasks WHERE (ID) = (@paramID)";

                        command.Parameters.Add(new SQLiteParameter("@paramID", task.ID));

                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }

                connection.Close();
            }
        }

        public List<Models.Task> GetAllTasks(String profileName)
        {
            // Returns an empty list, not null, when the table has no rows.
            List<Models.Task> tasks = new List<Models.Task>();

            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                // Unlike the write methods, this read uses no explicit transaction.
                using (var command = new SQLiteCommand(connection))
                {
                    // COLLATE NOCASE sorts names without regard to letter case, so "apple" comes
                    // before "Banana". SQLite's NOCASE folds only ASCII letters.
                    command.CommandText = "SELECT * FROM Tasks ORDER BY [Name] COLLATE NOCASE ASC";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Arguments are positional, so their order must follow the Models.Task
                            // constructor's parameter order. Columns are found by name with
                            // GetOrdinal, so the column order in the table does not matter.
                            Models.Task task = new Models.Task(
                               reader.GetStringOrDefault(reader.GetOrdinal("ID")),
                               reader.GetStringOrDefault(reader.GetOrdinal("CategoryID")),
                               reader.GetStringOrDefault(reader.GetOrdinal("Name")),
                               reader.GetInt32(reader.GetOrdinal("DefaultLength")),
                               reader.GetBoolean(reader.GetOrdinal("IsStopwatch")),
                               reader.GetBoolean(reader.GetOrdinal("IsConfirmationRequiredAfterLengthElapsed")),
                               reader.GetBoolean(reader.GetOrdinal("IsContinuedAfterLengthElapsed")),
                               reader.GetBoolean(reader.GetOrdinal("IsNagDuringConfirmationEnabled")),
                               reader.GetBoolean(reader.GetOrdinal("IsCustomNagIntervalEnabled")),
                               reader.GetInt32(reader.GetOrdinal("CustomNagInterval")),
                               reader.GetBoolean(reader.GetOrdinal("LogTaskHistory"))
                                
                               );
                            tasks.Add(task);
                        }
                    }
                }
                connection.Close();
            }

            return tasks;
        }

        /// <summary>
        /// Overwrites every column except ID in the row whose ID equals task.ID. If no row matches,
        /// nothing changes and no error is raised.
        /// </summary>
        public void UpdateTask(Models.Task task, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        UpdateTaskWithCommand(command, task);
                    }
                    transaction.Commit();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// All tasks are updated on one connection and one command inside a single transaction. An
        /// empty list commits a transaction with no changes.
        /// </summary>
        public void UpdateTasks(List<Models.Task> tasks, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        // Each task is written by its own UPDATE statement, in list order.
                        foreach (Models.Task task in tasks)
                        {
                            UpdateTaskWithCommand(command, task);
                        }
                    }

                    // Commit comes after the loop, so if the third of five updates throws, the
                    // first two are not saved either.
                    transaction.Commit();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Works on the caller's command, so the connection and transaction belong to the caller.
        /// This method only sets the SQL, adds the parameters and executes.
        /// </summary>
        private void UpdateTaskWithCommand(SQLiteCommand command, Models.Task task)
        {
            command.CommandText = @"UPDATE Tasks SET 
                                    [CategoryID] = @paramCategoryID, 
                                    [Name] = @paramName, 
                                    [DefaultLength] = @paramDefaultLength, 
                                    [IsStopwatch] = @paramIsStopwatch, 
                                    [IsConfirmationRequiredAfterLengthElapsed] = @paramIsConfirmationRequiredAfterLengthElapsed, 
                                    [IsContinuedAfterLengthElapsed] = @paramIsContinuedAfterLengthElapsed,
                                    [IsNagDuringConfirmationEnabled] = @paramIsNagDuringConfirmationEnabled, 
                                    [IsCustomNagIntervalEnabled] = @paramIsCustomNagIntervalEnabled, 
                                    [CustomNagInterval] = @paramCustomNagInterval,
                                    [LogTaskHistory] = @paramLogTaskHistory
                                    WHERE ID=@paramID";

            // ID is used only in the WHERE clause, so an update never changes a task's ID.
            command.Parameters.Add(new SQLiteParameter("@paramID", task.ID));
            command.Parameters.Add(new SQLiteParameter("@paramCategoryID", task.CategoryID));
            command.Parameters.Add(new SQLiteParameter("@paramName", task.Name));
            command.Parameters.Add(new SQLiteParameter("@paramDefaultLength", task.DefaultLength));
            command.Parameters.Add(new SQLiteParameter("@paramIsStopwatch", task.IsStopwatch));
            command.Parameters.Add(new SQLiteParameter("@paramIsConfirmationRequiredAfterLengthElapsed", task.IsConfirmationRequiredAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsContinuedAfterLengthElapsed", task.IsContinuedAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsNagDuringConfirmationEnabled", task.IsNagDuringConfirmationEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramIsCustomNagIntervalEnabled", task.IsCustomNagIntervalEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramCustomNagInterval", task.CustomNagInterval));
            command.Parameters.Add(new SQLiteParameter("@paramLogTaskHistory", task.LogTaskHistory));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes by ID on one connection inside a single transaction. IDs with no row are passed
        /// over without error.
        /// </summary>
        public void DeleteTasks(List<Models.Task> tasks, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        foreach (Models.Task task in tasks)
                        {
                            command.CommandText = "DELETE FROM Tasks WHERE (ID) = (@paramID)";

                            command.Parameters.Add(new SQLiteParameter("@paramID", task.ID));

                            command.ExecuteNonQuery();
                        }
                    }

                    // As in UpdateTasks, if any deletion throws, the earlier deletions in the same
                    // batch are not committed either.
                    transaction.Commit();
                }

                connection.Close();
            }
        }
    }
}
