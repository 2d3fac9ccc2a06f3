/*
 * Saves and loads a profile's settings as text key/value rows in the ProfileSettings table of that
 * profile's SQLite database, which is chosen through the connection string that
 * ConnectionStringBuilder builds from the profile name. UpdateProfileSettings upserts three known
 * keys in one transaction. GetProfileSettings reads every row into a dictionary, then parses only
 * those same three keys back onto a new ProfileSettings. Any key that is absent or fails to parse
 * keeps the default value of the new object.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    public class ProfileSettingsRepository
    {
        public void UpdateProfileSettings(Profile profile)
        {
            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profile.Name)))
            {
                con.Open();
                using (var transaction = con.BeginTransaction())
                using (var command = new SQLiteCommand(con))
                {
                    // SQLite's ON CONFLICT(Setting) clause needs Setting to be a primary key or
                    // unique column. That same uniqueness is what lets GetProfileSettings key its
                    // dictionary by Setting.
                    command.CommandText = @"INSERT INTO [ProfileSettings](Setting,Value)
                                                VALUES(@paramSetting, @paramValue)
                                                ON CONFLICT(Setting) DO UPDATE SET
                                                [Setting] = @paramSetting,
                                                [Value] = @paramValue;";

                    //Is Favorited
                    command.Parameters.Add(new SQLiteParameter("@paramSetting", "IsFavorited"));
                    // The flag is stored as bool.ToString() text, "True" or "False". bool.TryParse
                    // in GetProfileSettings reads that text back.
                    command.Parameters.Add(new SQLiteParameter("@paramValue", profile.Settings.IsFavorited.ToString()));
                    command.ExecuteNonQuery();

                    //Selected Timeline ID
                    command.Parameters.Add(new SQLiteParameter("@paramSetting", "SelectedTimelineID"));
                    command.Parameters.Add(new SQLiteParameter("@paramValue", profile.Settings.SelectedTimelineID));
                    command.ExecuteNonQuery();

                    //Selected History Timeline Index
                    command.Parameters.Add(new SQLiteParameter("@paramSetting", "SelectedTaskHistoryDateTimeRangeSelectionIndex"));
                    // The index is stored as text: for example 2 is written as "2", and
                    // int.TryParse turns it back into 2 on load.
                    command.Parameters.Add(new SQLiteParameter("@paramValue", profile.Settings.SelectedTaskHistoryDateTimeRangeSelectionIndex.ToString()));
                    command.ExecuteNonQuery();


                    // Commit comes once, after all three writes. If a write throws, Commit is
                    // skipped and disposing the uncommitted transaction rolls back whatever was
                    // written before it.
                    transaction.Commit();
                }
                con.Close();
            }
        }

        public ProfileSettings GetProfileSettings(string profileName)
        {
            // Every property starts at the default of a new ProfileSettings, so a key with no row
            // in the table leaves that property untouched.
            var newSettings = new ProfileSettings();

            var settings = new Dictionary<string, string>();

            using (var con = new SQLiteConnection(ConnectionStringBuilder.GetDefaultConnectionString(profileName)))
            {
                con.Open();
                using (var command = new SQLiteCommand(con))
                {
                    command.CommandText = "SELECT * FROM [ProfileSettings]";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Dictionary.Add throws on a repeated key, so this loop relies on
                            // Setting being unique in the table.
                            settings.Add(reader["Setting"].ToString(), reader["Value"].ToString());
                        }
                    }
                }

                con.Close();
            }

            // A stored value that bool.TryParse rejects, such as "yes", is ignored rather than
            // raising an error.
            if (settings.TryGetValue("IsFavorited", out var isProfileFavorited))
            {
                if (bool.TryParse(isProfileFavorited, out var result))
                {
                    newSettings.IsFavorited = result;
                }
            }
            
            // The timeline ID is copied as the raw string, with no parsing or check.
            if (settings.TryGetValue("SelectedTimelineID", out var selectedTimelineID))
                newSettings.SelectedTimelineID = selectedTimelineID;

            if (settings.TryGetValue("SelectedTaskHistoryDateTimeRangeSelectionIndex", out var selectedTaskHistoryDateTimeRangeSelectionIndex))
            {
                if (int.TryParse(selectedTaskHistoryDateTimeRangeSelectionIndex, out var result))
                    newSettings.SelectedTaskHistoryDateTimeRangeSelectionIndex = result;
            }

            return newSettings;
        }
    }
}
