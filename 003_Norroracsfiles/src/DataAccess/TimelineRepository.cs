/*
 * Reads and writes rows of the Timelines table in a profile's SQLite database. Each public method
 * opens a fresh connection for the named profile, and the write methods commit a transaction only
 * after their statement has run. A Timeline maps to four columns: ID, Name, RepeatOnComplete and
 * DefaultNagInterval. When a column is added, the INSERT, the UPDATE and the reader mapping must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;
using System.Collections.Generic;

namespace NorroRa.DataAccess
{
    public class TimelineRepository
    {

        /// <summary>
        /// The ID comes from timeline.ID, so the caller supplies the key.
        /// </summary>
        public void AddTimeline(Timeline timeline, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = @"INSERT INTO Timelines (
                                                ID, 
                                                Name, 
                                                RepeatOnComplete,
                                                DefaultNagInterval
                                                ) VALUES (
                                                @paramID, 
                                                @paramName, 
                                                @paramRepeatOnComplete,
                                                @paramDefaultNagInterval
                                                )";

                        command.Parameters.Add(new SQLiteParameter("@paramID", timeline.ID));
                        command.Parameters.Add(new SQLiteParameter("@paramName", timeline.Name));
                        // The RepeatOnComplete column holds the RepeatTimelineOnComplete property.
                        // The two names differ, so search for both when renaming.
                        command.Parameters.Add(new SQLiteParameter("@paramRepeatOnComplete", timeline.RepeatTimelineOnComplete));
                        command.Parameters.Add(new SQLiteParameter("@paramDefaultNagInterval", timeline.DefaultNagInterval));

                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }

                connection.Close();
            }
        }

        /// <summary>
        /// Matches by ID alone. An ID with no row deletes nothing and raises no error.
        /// </summary>
        public void DeleteTimeline(Timeline timeline, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = "DELETE FROM Timelines WHERE (ID) = (@paramID)";

                        command.Parameters.Add(new SQLiteParameter("@paramID", timeline.ID));

                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }

                connection.Close();
            }
        }

        public List<Timeline> GetAllTimelines(String profileName)
        {
            // Returns an empty list, not null, when no rows exist.
            List<Timeline> timelines = new List<Timeline>();

            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                // Unlike the task read, this read runs inside a transaction, which is committed
                // once all rows have been read. It changes no data.
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        // NOCASE ordering ignores ASCII letter case, so "alpha" sorts before
                        // "Beta".
                        command.CommandText = "SELECT * FROM Timelines ORDER BY [Name] COLLATE NOCASE ASC";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Constructor arguments are positional and must follow the
                                // Timeline constructor's parameter order. Columns are found by
                                // name, so the column order in the table does not matter.
                                Timeline timeline = new Timeline(
                                   reader.GetStringOrDefault(reader.GetOrdinal("ID")),
                                   reader.GetStringOrDefault(reader.GetOrdinal("Name")),
                                   reader.GetBoolean(reader.GetOrdinal("RepeatOnComplete")),
                                   reader.GetInt32(reader.GetOrdinal("DefaultNagInterval")));
                                timelines.Add(timeline);
                            }
                        }
                    }

                    transaction.Commit();
                }

                connection.Close();
            }

            return timelines;
        }

        /// <summary>
        /// Works on the caller's command and transaction. ID is used only in the WHERE clause, so
        /// every other column is overwritten and the ID never changes.
        /// </summary>
        private void UpdateTimelineWithCommand(SQLiteCommand command, Timeline timeline)
        {
            command.CommandText = @"UPDATE Timelines SET 
                                    [Name] = @paramName, 
                                    [RepeatOnComplete] = @paramRepeatOnComplete,
                                    [DefaultNagInterval] = @paramDefaultNagInterval
                                    WHERE ID=@paramID";

            command.Parameters.Add(new SQLiteParameter("@paramID", timeline.ID));
            command.Parameters.Add(new SQLiteParameter("@paramName", timeline.Name));
            command.Parameters.Add(new SQLiteParameter("@paramRepeatOnComplete", timeline.RepeatTimelineOnComplete));
            command.Parameters.Add(new SQLiteParameter("@paramDefaultNagInterval", timeline.DefaultNagInterval));

            command.ExecuteNonQuery();
        }

        /// <summary>
        /// If no row has timeline.ID, the update changes nothing and raises no error.
        /// </summary>
        public void UpdateTimeline(Timeline timeline, String profileName)
        {
            using (var connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        UpdateTimelineWithCommand(command, timeline);
                    }
                    transaction.Commit();
                }
                connection.Close();
            }
        }
    }
}
