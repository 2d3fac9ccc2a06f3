/*
 * Stores a profile's two version numbers and its latest backup timestamp as text rows of ID and
 * Value in the ProfileInfo table of the profile's database, and reads them back. Writing upserts
 * all three keys in one transaction, so either all are saved or none. Reading loads every row into
 * a dictionary and parses only the three known keys with the invariant culture; a missing or
 * unparsable key leaves the ProfileInfo default in place, and other keys are ignored.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    public class ProfileInfoRepository
    {
        public void UpdateProfileInfo(Profile profile)
        {
            // Numbers are written with the invariant culture so that the text matches the
            // invariant parsing in GetProfileInfo under any system culture.
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { "ProfileVersion", profile.Info.ProfileVersion.ToString(CultureInfo.InvariantCulture) },
                { "LowestCompatibleProfileVersion", profile.Info.LowestCompatibleProfileVersion.ToString(CultureInfo.InvariantCulture) },
                { "LatestBackupTimestamp", profile.Info.LatestBackupTimestamp.ToString(CultureInfo.InvariantCulture) }
            };

            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profile.Name)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    // A new ID is inserted and an existing one has its Value replaced; SQLite
                    // accepts this ON CONFLICT target only when ID has a primary key or unique
                    // constraint.
                    command.CommandText = @"INSERT INTO [ProfileInfo](ID,Value)
                                                VALUES(@paramID, @paramValue)
                                                ON CONFLICT(ID) DO UPDATE SET
                                                [Value] = @paramValue;";

                    foreach (KeyValuePair<string, string> value in values)
                    {
                        // The command is reused for each key, so the previous key's parameters are
                        // cleared before adding the current ones.
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter("@paramID", value.Key));
                        command.Parameters.Add(new SQLiteParameter("@paramValue", value.Value));
                        command.ExecuteNonQuery();
                    }

                    // Without this commit, disposing the transaction rolls it back and none of the
                    // keys is saved.
                    transaction.Commit();
                }
                con.Close();
            }
        }

        public ProfileInfo GetProfileInfo(string profileName)
        {
            var info = new ProfileInfo();

            var values = new Dictionary<string, string>();

            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "SELECT * FROM [ProfileInfo]";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row repeating an ID overwrites the earlier one, and a NULL Value
                            // reads as an empty string, which fails to parse below and keeps the
                            // default.
                            values[reader["ID"].ToString()] = reader["Value"].ToString();
                        }
                    }
                }

                con.Close();
            }

            if (values.TryGetValue("ProfileVersion", out var profileVersion))
            {
                if (int.TryParse(profileVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    info.ProfileVersion = result;
            }

            if (values.TryGetValue("LowestCompatibleProfileVersion", out var lowestCompatibleProfileVersion))
            {
                if (int.TryParse(lowestCompatibleProfileVersion, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    info.LowestCompatibleProfileVersion = result;
            }

            if (values.TryGetValue("LatestBackupTimestamp", out var latestBackupTimestamp))
            {
                if (long.TryParse(latestBackupTimestamp, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                    info.LatestBackupTimestamp = result;
            }

            return info;
        }
    }
}
