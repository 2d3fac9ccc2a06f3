/*
 * Persists TaskHolder objects as rows of a TaskHolders table in the SQLite database chosen by
 * profileName. Every public write method opens its own connection, starts a transaction, runs one
 * or more statements through a single command, and then commits. This means a list call such as
 * AddTaskHolders stores its whole batch together, or nothing if a statement throws. The INSERT and
 * UPDATE text and their twelve parameter bindings live in two private helpers, which the
 * single-item and list methods share. GetAllTaskHolders reads every row back and rebuilds each
 * TaskHolder through its constructor, looking up each column by name.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    public class TaskHolderRepository
    {
        /// <summary>
        /// Inserts a single holder with a plain INSERT in its own connection and transaction. If
        /// the row breaks a key or constraint of the table, ExecuteNonQuery throws before Commit
        /// and nothing is kept.
        /// </summary>
        public void AddTaskHolder(TaskHolder taskHolder, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    InsertTaskHolderWithCommand(command, taskHolder);
                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// All holders go through one command inside one transaction. If any insert throws, Commit
        /// is never reached and disposing the transaction rolls back the inserts already made. An
        /// empty list opens and commits a transaction that writes nothing.
        /// </summary>
        public void AddTaskHolders(List<TaskHolder> taskHolders, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    foreach (var taskHolder in taskHolders)
                    {
                        InsertTaskHolderWithCommand(command, taskHolder);
                    }
                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// Sets the command text, binds each TaskHolder property to the parameter named after its
        /// column, and executes the statement. The caller owns the connection, the transaction and
        /// the command, and must commit afterwards; this helper never commits or disposes anything
        /// itself.
        /// </summary>
        private void InsertTaskHolderWithCommand(SQLiteCommand command, TaskHolder taskHolder)
        {
            command.CommandText = @"INSERT INTO TaskHolders (
                                    ID, 
                                    ParentContainerID, 
                                    TaskID, 
                                    IsEnabled, 
                                    Length, 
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
                                    @paramParentContainerID, 
                                    @paramTaskID, 
                                    @paramIsEnabled, 
                                    @paramLength, 
                                    @paramIsStopwatch, 
                                    @paramIsConfirmationRequiredAfterLengthElapsed, 
                                    @paramIsContinuedAfterLengthElapsed,
                                    @paramIsNagDuringConfirmationEnabled,
                                    @paramIsCustomNagIntervalEnabled,
                                    @paramCustomNagInterval,
                                    @paramLogTaskHistory
                                    )";
            // Values are bound as parameters rather than pasted into the SQL text, so an ID
            // containing quotes or SQL keywords is stored exactly as given.
            command.Parameters.Add(new SQLiteParameter("@paramID", taskHolder.ID));
            command.Parameters.Add(new SQLiteParameter("@paramParentContainerID", taskHolder.ParentContainerID));
            command.Parameters.Add(new SQLiteParameter("@paramTaskID", taskHolder.TaskID));
            // The flags are handed to the provider as .NET bool values. GetAllTaskHolders reads
            // them back with GetBoolean, so both sides must keep treating these columns as
            // booleans.
            command.Parameters.Add(new SQLiteParameter("@paramIsEnabled", taskHolder.IsEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramLength", taskHolder.Length));
            command.Parameters.Add(new SQLiteParameter("@paramIsStopwatch", taskHolder.IsStopwatch));
            command.Parameters.Add(new SQLiteParameter("@paramIsConfirmationRequiredAfterLengthElapsed", taskHolder.IsConfirmationRequiredAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsContinuedAfterLengthElapsed", taskHolder.IsContinuedAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsNagDuringConfirmationEnabled", taskHolder.IsNagDuringConfirmationEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramIsCustomNagIntervalEnabled", taskHolder.IsCustomNagIntervalEnabled));
            // CustomNagInterval, like Length, is stored as a number. GetAllTaskHolders reads both
            // with GetInt32.
            command.Parameters.Add(new SQLiteParameter("@paramCustomNagInterval", taskHolder.CustomNagInterval));
            command.Parameters.Add(new SQLiteParameter("@paramLogTaskHistory", taskHolder.LogTaskHistory));
            command.ExecuteNonQuery();
        }


        /// <summary>
        /// Deletes by ID only, and every other property of the passed holder is ignored. If no row
        /// has that ID, the DELETE affects zero rows and no error is raised.
        /// </summary>
        public void DeleteTaskHolder(TaskHolder taskHolder, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    // The parentheses around the single column and the single parameter change
                    // nothing: this is an ordinary ID equality match.
                    command.CommandText = "DELETE FROM TaskHolders WHERE (ID) = (@paramID)";
                    command.Parameters.Add(new SQLiteParameter("@paramID", taskHolder.ID));
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// The deletes share one connection, command and transaction. An exception in any of them
        /// skips Commit, so the table is left as it was before the call.
        /// </summary>
        public void DeleteTaskHolders(List<TaskHolder> taskHolders, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    foreach (var taskHolder in taskHolders)
                    {
                        command.CommandText = "DELETE FROM TaskHolders WHERE (ID) = (@paramID)";
                        command.Parameters.Add(new SQLiteParameter("@paramID", taskHolder.ID));
                        command.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
                con.Close();
            }
        }


        /// <summary>
        /// Returns every row in the table with no filter or ORDER BY, so the list order is whatever
        /// SQLite returns. An empty table gives an empty list, never null. No transaction is opened
        /// because this method only reads.
        /// </summary>
        public List<TaskHolder> GetAllTaskHolders(string profileName)
        {
            List<TaskHolder> allTaskHolders = new List<TaskHolder>();
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "SELECT * FROM TaskHolders";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are found by name through GetOrdinal, so the physical column
                            // order of the table does not matter. A renamed or missing column
                            // makes GetOrdinal throw for the first row. The constructor arguments
                            // are positional, so they must stay in the same order as the
                            // TaskHolder constructor's parameters; the trailing comments name each
                            // slot.
                            var taskHolder = new TaskHolder(reader.GetStringOrDefault(reader.GetOrdinal("ID")), //ID
                                                reader.GetStringOrDefault(reader.GetOrdinal("ParentContainerID")),//ParentContainerID
                                                reader.GetStringOrDefault(reader.GetOrdinal("TaskID")),//TaskID
                                                reader.GetBoolean(reader.GetOrdinal("IsEnabled")),//IsEnabled
                                                reader.GetInt32(reader.GetOrdinal("Length")),//Length
                                                reader.GetBoolean(reader.GetOrdinal("IsStopwatch")),//IsStopwatch
                                                reader.GetBoolean(reader.GetOrdinal("IsConfirmationRequiredAfterLengthElapsed")),//IsConfirmationRequiredAfterLengthElapsed
                                                reader.GetBoolean(reader.GetOrdinal("IsContinuedAfterLengthElapsed")), //IsContinuedAfterLengthElapsed
                                                reader.GetBoolean(reader.GetOrdinal("IsNagDuringConfirmationEnabled")), //IsNagEnabled
                                                reader.GetBoolean(reader.GetOrdinal("IsCustomNagIntervalEnabled")), //IsCustomNagIntervalEnabled
                                                reader.GetInt32(reader.GetOrdinal("CustomNagInterval")), //CustomNagInterval
                                                reader.GetBoolean(reader.GetOrdinal("LogTaskHistory")) //LogTaskhistory
                                                );
                            allTaskHolders.Add(taskHolder);
                        }
                    }
                }

                con.Close();
            }
            // The connection is closed and disposed before the list is returned, so the objects
            // hold no live link to the database.
            return allTaskHolders;
        }

        /// <summary>
        /// Rewrites every column except ID on the row whose ID matches. If no row matches, the
        /// UPDATE changes nothing and no error is raised, so a holder that was never added is not
        /// created here.
        /// </summary>
        public void UpdateTaskHolder(TaskHolder taskHolder, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    UpdateTaskHolderWithCommand(command, taskHolder);
                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// Updates each listed holder inside one shared transaction. As in AddTaskHolders, an
        /// exception part-way through skips Commit and rolls back the earlier updates.
        /// </summary>
        public void UpdateTaskHolders(List<TaskHolder> taskHolders, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    foreach (var taskHolder in taskHolders)
                    {
                        UpdateTaskHolderWithCommand(command, taskHolder);
                    }

                    transaction.Commit();
                }
                con.Close();
            }
        }

        /// <summary>
        /// ID is used only in the WHERE clause and is never assigned, so this path cannot change a
        /// holder's ID. The SET list and the insert column list have to be kept in step when a
        /// column is added.
        /// </summary>
        private void UpdateTaskHolderWithCommand(SQLiteCommand command, TaskHolder taskHolder)
        {
            command.CommandText = @"UPDATE TaskHolders 
                                    SET [ParentContainerID] = @paramParentContainerID, 
                                    [TaskID] = @paramTaskID, 
                                    [IsEnabled] = @paramIsEnabled, 
                                    [Length] = @paramLength, 
                                    [IsStopwatch] = @paramIsStopwatch, 
                                    [IsConfirmationRequiredAfterLengthElapsed] = @paramIsConfirmationRequiredAfterLengthElapsed, 
                                    [IsContinuedAfterLengthElapsed] = @paramIsContinuedAfterLengthElapsed,
                                    [IsNagDuringConfirmationEnabled] = @paramIsNagDuringConfirmationEnabled,
                                    [IsCustomNagIntervalEnabled] = @paramIsCustomNagIntervalEnabled,
                                    [CustomNagInterval] = @paramCustomNagInterval,
                                    [LogTaskHistory] = @paramLogTaskHistory
                                    WHERE ID=@paramID";
            command.Parameters.Add(new SQLiteParameter("@paramID", taskHolder.ID));
            command.Parameters.Add(new SQLiteParameter("@paramParentContainerID", taskHolder.ParentContainerID));
            command.Parameters.Add(new SQLiteParameter("@paramTaskID", taskHolder.TaskID));
            command.Parameters.Add(new SQLiteParameter("@paramIsEnabled", taskHolder.IsEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramLength", taskHolder.Length));
            command.Parameters.Add(new SQLiteParameter("@paramIsStopwatch", taskHolder.IsStopwatch));
            command.Parameters.Add(new SQLiteParameter("@paramIsConfirmationRequiredAfterLengthElapsed", taskHolder.IsConfirmationRequiredAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsContinuedAfterLengthElapsed", taskHolder.IsContinuedAfterLengthElapsed));
            command.Parameters.Add(new SQLiteParameter("@paramIsNagDuringConfirmationEnabled", taskHolder.IsNagDuringConfirmationEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramIsCustomNagIntervalEnabled", taskHolder.IsCustomNagIntervalEnabled));
            command.Parameters.Add(new SQLiteParameter("@paramCustomNagInterval", taskHolder.CustomNagInterval));
            command.Parameters.Add(new SQLiteParameter("@paramLogTaskHistory", taskHolder.LogTaskHistory));
            command.ExecuteNonQuery();
        }
    }
}
