/*
 * Adds, updates, deletes and lists task history entries in the TaskHistory table of a profile's
 * SQLite database. Each public method opens its own connection for the named profile, and each
 * write runs in one transaction, so a batch update or delete is committed as a whole or not at
 * all. Insert and update share AddHistoryEntryParameters, which stores elapsed time as whole
 * seconds and both timestamps as Unix seconds; GetAllHistoryEntries reads those integers back in
 * the same units, ordered by start time.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models.History;
using NorroRa.Utilities;

namespace NorroRa.DataAccess
{
    public class TaskHistoryEntryRepository
    {
        /// <summary>
        /// Inserts one row under the entry's own ID; no ID is generated here.
        /// </summary>
        public void AddHistoryEntry(TaskHistoryEntry historyEntry, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = @"INSERT INTO [TaskHistory] (
                                            ID,
                                            TaskID,
                                            TaskName,
                                            TimelineID,
                                            TimelineName,
                                            TimeElapsed,
                                            StartedTimestamp,
                                            EndedTimestamp
                                            )
                                            VALUES (
                                            @paramID,
                                            @paramTaskID,
                                            @paramTaskName,
                                            @paramTimelineID,
                                            @paramTimelineName,
                                            @paramTimeElapsed,
                                            @paramStartedTimestamp,
                                            @paramEndedTimestamp
                                            )";
                    AddHistoryEntryParameters(command, historyEntry);
                    command.ExecuteNonQuery();
                    // Without the commit, disposing the transaction undoes the insert.
                    transaction.Commit();
                }
                con.Close();
            }
        }

        public void UpdateHistoryEntry(TaskHistoryEntry historyEntry, string profileName)
        {
            // Wraps the single entry in a list so it takes the same batch path.
            UpdateHistoryEntries(new List<TaskHistoryEntry> { historyEntry }, profileName);
        }

        /// <summary>
        /// Rows are matched by ID; an entry whose ID has no row changes nothing and raises no
        /// error, since the affected-row count is not checked. An empty list opens a connection and
        /// commits an empty transaction.
        /// </summary>
        public void UpdateHistoryEntries(List<TaskHistoryEntry> historyEntries, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = @"UPDATE [TaskHistory]
                                            SET [TaskID] = @paramTaskID,
                                            [TaskName] = @paramTaskName,
                                            [TimelineID] = @paramTimelineID,
                                            [TimelineName] = @paramTimelineName,
                                            [TimeElapsed] = @paramTimeElapsed,
                                            [StartedTimestamp] = @paramStartedTimestamp,
                                            [EndedTimestamp] = @paramEndedTimestamp
                                            WHERE [ID] = @paramID";

                    foreach (TaskHistoryEntry historyEntry in historyEntries)
                    {
                        // The one command is reused for every entry; the helper clears the
                        // previous entry's parameters first, so no value carries over.
                        AddHistoryEntryParameters(command, historyEntry);
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                con.Close();
            }
        }

        public void DeleteHistoryEntry(TaskHistoryEntry historyEntry, string profileName)
        {
            // Wraps the single entry in a list so it takes the same batch path.
            DeleteHistoryEntries(new List<TaskHistoryEntry> { historyEntry }, profileName);
        }

        /// <summary>
        /// Each entry is deleted by ID alone; other fields are ignored, and an ID with no row is
        /// passed over without error.
        /// </summary>
        public void DeleteHistoryEntries(List<TaskHistoryEntry> historyEntries, string profileName)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "DELETE FROM [TaskHistory] WHERE [ID] = @paramID";

                    foreach (TaskHistoryEntry historyEntry in historyEntries)
                    {
                        // Cleared each round so only the current entry's ID is bound.
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@paramID", historyEntry.ID));
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
                con.Close();
            }
        }

        public List<TaskHistoryEntry> GetAllHistoryEntries(string profileName)
        {
            List<TaskHistoryEntry> historyEntries = new List<TaskHistoryEntry>();

            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var command = new SQLiteCommand(con))
                {
                    // Entries come back oldest start first, compared as Unix seconds; entries
                    // starting in the same second have no set order among them.
                    command.CommandText = "SELECT * FROM [TaskHistory] ORDER BY [StartedTimestamp]";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Text columns go through GetStringOrDefault, so a NULL becomes null;
                            // elapsed seconds are read as 64-bit and narrowed to int, and both
                            // timestamps are passed on as the Unix seconds stored.
                            var historyEntry = new TaskHistoryEntry(
                                reader.GetStringOrDefault(reader.GetOrdinal("ID")),
                                reader.GetStringOrDefault(reader.GetOrdinal("TaskID")),
                                reader.GetStringOrDefault(reader.GetOrdinal("TaskName")),
                                reader.GetStringOrDefault(reader.GetOrdinal("TimelineID")),
                                reader.GetStringOrDefault(reader.GetOrdinal("TimelineName")),
                                (int)reader.GetInt64(reader.GetOrdinal("TimeElapsed")),
                                reader.GetInt64(reader.GetOrdinal("StartedTimestamp")),
                                reader.GetInt64(reader.GetOrdinal("EndedTimestamp")));
                            historyEntries.Add(historyEntry);
                        }
                    }
                }

                con.Close();
            }

            return historyEntries;
        }

        /// <summary>
        /// Clears the parameters first so the same command can be reused across entries.
        /// </summary>
        private void AddHistoryEntryParameters(SQLiteCommand command, TaskHistoryEntry historyEntry)
        {
            command.Parameters.Clear();
            command.Parameters.Add(new SQLiteParameter("@paramID", historyEntry.ID));
            command.Parameters.Add(new SQLiteParameter("@paramTaskID", historyEntry.TaskID));
            command.Parameters.Add(new SQLiteParameter("@paramTaskName", historyEntry.TaskName));
            command.Parameters.Add(new SQLiteParameter("@paramTimelineID", historyEntry.TimelineID));
            command.Parameters.Add(new SQLiteParameter("@paramTimelineName", historyEntry.TimelineName));
            // The cast drops any fraction of a second: an elapsed time of 90.7 seconds is stored
            // as 90.
            command.Parameters.Add(new SQLiteParameter("@paramTimeElapsed", (long)historyEntry.TimeElapsed.TotalSeconds));
            // Both timestamps are taken from the entry's UTC properties and stored as integers.
            command.Parameters.Add(new SQLiteParameter("@paramStartedTimestamp", Timestamp.GetUnixTimestampSecondsFromDateTime(historyEntry.StartedTimestampUtc)));
            command.Parameters.Add(new SQLiteParameter("@paramEndedTimestamp", Timestamp.GetUnixTimestampSecondsFromDateTime(historyEntry.EndedTimestampUtc)));
        }
    }
}
