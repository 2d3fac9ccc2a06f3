/*
 * Migrates a profile's SQLite database from version 1 to version 2. Update first checks the shared
 * ProfileUpdateState: the current version must be 1 and a backup must already be marked as
 * created. It then adds a LogTaskHistory boolean column to the Tasks and TaskHolders tables, and
 * finally writes the new version numbers into ProfileInfo. Every helper opens its own connection
 * from the profile name and closes it before returning, so the steps are not grouped into one
 * transaction. On success, SetProfileVersion also sets the state's currentProfileVersion to 2, so
 * later checks see the migrated version.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace NorroRa.DataAccess.ProfileMaintenance.ProfileVersionUpdater
{
    /// <summary>
    /// This is an example of how template for updaters are intended to be made.
    /// Should be modified when updaters become more strictly defined functions
    /// </summary>
    public class ProfileVersionEXAMPLEUpdater : IProfileVersionUpdater
    {
        // Make initial values the actual representation of the version you're changing from
        public int ResultingProfileVersion
        {
            // Written to ProfileInfo under the key ProfileVersion and copied into the state's
            // currentProfileVersion after a successful write.
            get { return 2; }
        }
        /// <summary>
        /// Written to ProfileInfo under the key LowestCompatibleProfileVersion.
        /// </summary>
        public int ResultingLowestCompatipleProfileVersion
        {
            get { return 1; }
        }

        public bool Update(ProfileUpdateState profileUpdateState)
        {
            // Only a version 1 profile is accepted. Any other value returns false without opening
            // the database, so a second call on the same state returns false because the first
            // call set its version to 2.
            if (profileUpdateState.currentProfileVersion != 1)
            {
                return false;
            }

            // The updater does not make the backup itself; the caller must create it and set
            // backupCreated before calling Update.
            if (profileUpdateState.backupCreated == false)
            {
                return false;
            }

            // Each call is idempotent: if LogTaskHistory already exists in the table, it is left
            // as it is.
            AddTestBooleanColumn(profileUpdateState, "Tasks", "LogTaskHistory");
            AddTestBooleanColumn(profileUpdateState, "TaskHolders", "LogTaskHistory");

            // The result of Update comes from this call, which returns true only if ProfileInfo
            // exists and both version rows were written.
            return SetProfileVersion(profileUpdateState);
        }

        /// <summary>
        /// Creates TestTable if it is absent, checks sqlite_master for it, then upserts one row
        /// with a random ID and value. The return value reports only whether the table exists; the
        /// insert runs either way.
        /// </summary>
        private bool AddTestTable(ProfileUpdateState profileUpdateState)
        {
            string tableName = "TestTable";
            bool resultingTableExists = false;
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileUpdateState.profileName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // NOTE: NEVER use @tableName, doesn't saninitize the input
                    command.CommandText = string.Format("CREATE TABLE IF NOT EXISTS [{0}]" +
                            @"
                            (
                            [ID] TEXT PRIMARY KEY,
                            [Value] INTEGER NOT NULL DEFAULT 0
                            ) WITHOUT ROWID",
                            tableName
                            );
                    command.ExecuteNonQuery();

                    // The query yields zero rows or one row, so the flag is set only when the
                    // table is listed.
                    command.CommandText = string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}'",
                        tableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.GetString(0) == tableName)
                            {
                                resultingTableExists = true;
                            }
                        }
                    }

                    // This is an upsert keyed on the primary key ID. With a freshly generated ID,
                    // the insert path is the one normally taken.
                    command.CommandText = string.Format("INSERT INTO [{0}](ID,Value)" + 
                            @"
                            VALUES(@paramID, @paramValue)
                            ON CONFLICT(ID) DO UPDATE SET
                            [ID] = @paramID,
                            [Value] = @paramValue",
                            tableName
                            );
                    // The "N" format gives 32 hex digits with no hyphens.
                    command.Parameters.Add(new SQLiteParameter("@paramID", System.Guid.NewGuid().ToString("N")));
                    // The upper bound of Random.Next is exclusive, so the stored value lies
                    // between 0 and 2147483646.
                    command.Parameters.Add(new SQLiteParameter("@paramValue", new System.Random().Next(0, int.MaxValue)));

                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
            return resultingTableExists;
        }

        /// <summary>
        /// Performs the same table lookup as AddTestTable but never creates the table. It inserts a
        /// random row only if TestTable already exists, and returns true only when that insert ran.
        /// </summary>
        private bool AddTestEntryToTable(ProfileUpdateState profileUpdateState)
        {
            string tableName = "TestTable";
            bool resultingTableExists = false;
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileUpdateState.profileName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    bool tableExists = false;

                    command.CommandText = string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}'",
                        tableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.GetString(0) == tableName)
                            {
                                tableExists = true;
                            }
                        }
                    }

                    // Add test entry
                    if (tableExists)
                    {
                        command.CommandText = string.Format("INSERT INTO [{0}](ID,Value)" +
                                @"
                                VALUES(@paramID, @paramValue)
                                ON CONFLICT(ID) DO UPDATE SET
                                [ID] = @paramID,
                                [Value] = @paramValue",
                                tableName
                                );
                        command.Parameters.Add(new SQLiteParameter("@paramID", System.Guid.NewGuid().ToString("N")));
                        command.Parameters.Add(new SQLiteParameter("@paramValue", new System.Random().Next(0, int.MaxValue)));

                        command.ExecuteNonQuery();
                        resultingTableExists = true;
                    }
                }
                connection.Close();
            }
            return resultingTableExists;
        }

        /// <summary>
        /// Drops TestTable, then confirms it is gone. success starts true and becomes false only if
        /// sqlite_master still lists the table, so dropping a table that was already absent also
        /// returns true.
        /// </summary>
        private bool RemoveTestTable(ProfileUpdateState profileUpdateState)
        {
            string tableName = "TestTable";
            bool success = true;
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileUpdateState.profileName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    command.CommandText = string.Format("DROP TABLE IF EXISTS {0};",
                        tableName
                        );
                    command.ExecuteNonQuery();

                    command.CommandText = string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}'",
                        tableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.GetString(0) == tableName)
                            {
                                success = false;
                            }
                        }
                    }
                }
                connection.Close();
            }
            return success;
        }

        /// <summary>
        /// Reads the table's column names, adds the column if it is missing, then reads them again.
        /// It returns true whenever the column is present afterwards, whether it was just added or
        /// already existed.
        /// </summary>
        private bool AddTestBooleanColumn(ProfileUpdateState profileUpdateState, string tableName, string columnName)
        {
            string targetColumnName = columnName;
            string targetTableName = tableName;
            List<string> tableColumnNames = new List<string>();
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileUpdateState.profileName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    // Check that the resulting column exists
                    tableColumnNames = new List<string>();
                    command.CommandText = string.Format("PRAGMA table_info({0});",
                        targetTableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // "name" is the column-name field of each table_info row.
                            tableColumnNames.Add(reader["name"].ToString());
                        }
                    }
                    if (!tableColumnNames.Contains(targetColumnName))
                    {
                        // SQLite refuses to add a NOT NULL column without a non-null default, so
                        // DEFAULT 1 is required. It also fills every existing row with 1.
                        command.CommandText = string.Format("ALTER TABLE {0} ADD COLUMN {1} BOOLEAN NOT NULL DEFAULT 1",
                            targetTableName,
                            targetColumnName
                            );
                        command.ExecuteNonQuery();
                    }

                    // Check if column was created
                    tableColumnNames = new List<string>();
                    // The list is rebuilt from scratch, so the result reflects only this second
                    // read and not the first.
                    command.CommandText = string.Format("PRAGMA table_info({0});",
                        targetTableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tableColumnNames.Add(reader["name"].ToString());
                        }
                    }
                    
                }
                connection.Close();
            }
            return tableColumnNames.Contains(targetColumnName);
        }

        /// <summary>
        /// Requires the ProfileInfo key/value table to exist. It upserts two rows, ProfileVersion =
        /// 2 and LowestCompatibleProfileVersion = 1. If the table is missing, nothing is written
        /// and the method returns false.
        /// </summary>
        private bool SetProfileVersion(ProfileUpdateState profileUpdateState)
        {
            string tableName = "ProfileInfo";
            bool success = false;
            using (SQLiteConnection connection = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileUpdateState.profileName)))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    bool tableExists = false;

                    command.CommandText = string.Format("SELECT name FROM sqlite_master WHERE type='table' AND name='{0}'",
                        tableName
                        );
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader.GetString(0) == tableName)
                            {
                                tableExists = true;
                            }
                        }
                    }

                    if (tableExists)
                    {
                        // The upsert lets the same statement overwrite an existing ProfileVersion
                        // row or create it if it is missing.
                        command.CommandText = string.Format("INSERT INTO [{0}](ID,Value)" +
                                @"
                                VALUES(@paramID, @paramValue)
                                ON CONFLICT(ID) DO UPDATE SET
                                [ID] = @paramID,
                                [Value] = @paramValue",
                                tableName
                                );
                        command.Parameters.Add(new SQLiteParameter("@paramID", @"ProfileVersion"));
                        command.Parameters.Add(new SQLiteParameter("@paramValue", ResultingProfileVersion));
                        command.ExecuteNonQuery();

                        // The command object is reused, so the first pair of parameters must be
                        // removed before the same names are bound again for the second row.
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@paramID", @"LowestCompatibleProfileVersion"));
                        command.Parameters.Add(new SQLiteParameter("@paramValue", ResultingLowestCompatipleProfileVersion));
                        command.ExecuteNonQuery();

                        success = true;

                        // Keeps the in-memory state in step with the database, so code that reads
                        // the state afterwards sees version 2.
                        profileUpdateState.currentProfileVersion = ResultingProfileVersion;
                    }
                }
                connection.Close();
            }
            return success;
        }
    }
}
