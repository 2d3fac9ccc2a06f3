using LL.Common;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using NorroRa.Models;

namespace NorroRa.DataAccess
{
    /// <summary>
    /// Each profile is its own SQLite file in ProfilesDirectoryPath, named after the profile plus
    /// ProfileFileExtension. A profile's name is its file name, so this class never stores the name
    /// inside the file.
    /// </summary>
    public class ProfileRepository
    {
        /// <summary>
        /// Public and writable. Changing it at runtime hides profiles saved under the old extension
        /// from every lookup in this class.
        /// </summary>
        public static string ProfileFileExtension = ".tspd";

        private static string _profilesDirectoryPath;

        /// <summary>
        /// Reading this getter also creates the folder, and sets the default path when none is set.
        /// Every path built from it therefore points into an existing directory. Setting it to null
        /// makes the next read fall back to the default.
        /// </summary>
        public static string ProfilesDirectoryPath
        {
            get
            {
                AssureProfilesFolderExists();

                return ProfileRepository._profilesDirectoryPath;
            }
            set
            {
                ProfileRepository._profilesDirectoryPath = value;
            }
        }

        public ProfileRepository()
        {

        }

        public bool AddProfile(Profile profile)
        {
            // The name is used as the file name. For example, "Work" becomes "Work.tspd" inside
            // the profiles folder.
            string filePath = Path.Combine(ProfilesDirectoryPath, profile.Name + ProfileFileExtension);

            // An existing file with this name is never replaced, whether or not it is a valid
            // profile. The caller gets false instead.
            if (File.Exists(filePath))
            {
                return false;
            }

            // Every table uses WITHOUT ROWID, so the TEXT primary key is the only row identity. IF
            // NOT EXISTS keeps these statements harmless if they run against a file that already
            // has the table.
            string profileInfoTableCommand = @"CREATE TABLE IF NOT EXISTS [ProfileInfo]
                                                    (
                                                    [ID] TEXT PRIMARY KEY,
                                                    [Value] TEXT NULL
                                                    ) WITHOUT ROWID";
            string profileSettingsTableCommand = @"CREATE TABLE IF NOT EXISTS [ProfileSettings]
                                                    (
                                                    [Setting] TEXT PRIMARY KEY,
                                                    [Value] TEXT NULL
                                                    ) WITHOUT ROWID";
            string taskCategoriesTableCommand = @"CREATE TABLE IF NOT EXISTS [TaskCategories]
                                                    (
                                                    [ID] TEXT PRIMARY KEY,
                                                    [ParentID] TEXT NULL,
                                                    [Name] TEXT NOT NULL,
                                                    [IsExpanded] BOOLEAN NOT NULL DEFAULT 1
                                                    ) WITHOUT ROWID";
            string taskTableCommand = @"CREATE TABLE IF NOT EXISTS [Tasks]
                                            (
                                            [ID] TEXT PRIMARY KEY,
                                            [CategoryID] TEXT NULL,
                                            [Name] TEXT NOT NULL,
                                            [DefaultLength] INTEGER NOT NULL DEFAULT 0,
                                            [IsStopwatch] BOOLEAN NOT NULL DEFAULT 0,
                                            [IsConfirmationRequiredAfterLengthElapsed] BOOLEAN NOT NULL DEFAULT 0,
                                            [IsContinuedAfterLengthElapsed] BOOLEAN NOT NULL DEFAULT 1,
                                            [IsNagDuringConfirmationEnabled] BOOLEAN NOT NULL DEFAULT 0,
                                            [IsCustomNagIntervalEnabled] BOOLEAN NOT NULL DEFAULT 0,
                                            [CustomNagInterval] INTEGER NOT NULL DEFAULT 0,
                                            [LogTaskHistory] BOOLEAN NOT NULL DEFAULT 1
                                            ) WITHOUT ROWID";
            string timelinesTableCommand = @"CREATE TABLE IF NOT EXISTS [Timelines]
                                                (
                                                [ID] TEXT PRIMARY KEY,
                                                [Name] TEXT NOT NULL,
                                                [RepeatOnComplete] BOOLEAN NOT NULL DEFAULT 0,
                                                [DefaultNagInterval] INTEGER NOT NULL DEFAULT 0
                                                ) WITHOUT ROWID";
            string timelineElementsTableCommand = @"CREATE TABLE IF NOT EXISTS [TimelineElements]
                                                       (
                                                       [ID] TEXT PRIMARY KEY,
                                                       [TimelineID] TEXT NOT NULL,
                                                       [PreviousElementID] TEXT NULL,
                                                       [NextElementID] TEXT NULL,
                                                       [IsEnabled] BOOLEAN NOT NULL DEFAULT 1,
                                                       [SelectionBehavior] INTEGER NOT NULL DEFAULT 0,
                                                       [NumberOfRandomSelections] INTEGER NOT NULL DEFAULT 1,
                                                       [AllowSameTaskToBeSelectedMultipleTimes] BOOLEAN NOT NULL DEFAULT 0
                                                       ) WITHOUT ROWID";
            string recurringElementsTableCommand = @"CREATE TABLE IF NOT EXISTS [RecurringElements]
                                                       (
                                                       [ID] TEXT PRIMARY KEY,
                                                       [TimelineID] TEXT NOT NULL,
                                                       [PreviousElementID] TEXT NULL,
                                                       [NextElementID] TEXT NULL,
                                                       [IsEnabled] BOOLEAN NOT NULL DEFAULT 1,
                                                       [SelectionBehavior] INTEGER NOT NULL DEFAULT 0,
                                                       [NumberOfRandomSelections] INTEGER NOT NULL DEFAULT 1,
                                                       [AllowSameTaskToBeSelectedMultipleTimes] BOOLEAN NOT NULL DEFAULT 0,
                                                       [InitialDelay] INTEGER NOT NULL DEFAULT 0,
                                                       [RepeatInterval] INTEGER NOT NULL DEFAULT 0,
                                                       [IsInitialDelayDifferentThanRepeatInterval] BOOLEAN NOT NULL DEFAULT 0,
                                                       [IsPauseMainTimelineEnabled] BOOLEAN NOT NULL DEFAULT 0,
                                                       [IsWaitForTaskFinishEnabled] BOOLEAN NOT NULL DEFAULT 0
                                                       ) WITHOUT ROWID";
            string taskHoldersTableCommand = @"CREATE TABLE IF NOT EXISTS [TaskHolders]
                                                  (
                                                  [ID] TEXT PRIMARY KEY,
                                                  [ParentContainerID] TEXT NOT NULL,
                                                  [TaskID] TEXT NOT NULL,
                                                  [IsEnabled] BOOLEAN NOT NULL DEFAULT 1,
                                                  [Length] INTEGER NOT NULL,
                                                  [IsStopwatch] BOOLEAN NOT NULL DEFAULT 0,
                                                  [IsConfirmationRequiredAfterLengthElapsed] BOOLEAN NOT NULL DEFAULT 0,
                                                  [IsContinuedAfterLengthElapsed] BOOLEAN NOT NULL DEFAULT 1,
                                                  [IsNagDuringConfirmationEnabled] BOOLEAN NOT NULL DEFAULT 0,
                                                  [IsCustomNagIntervalEnabled] BOOLEAN NOT NULL DEFAULT 0,
                                                  [CustomNagInterval] INTEGER NOT NULL DEFAULT 0,
                                                  [LogTaskHistory] BOOLEAN NOT NULL DEFAULT 1
                                                  ) WITHOUT ROWID";
            string taskHistoryTableCommand = @"CREATE TABLE IF NOT EXISTS [TaskHistory]
                                            (
                                            [ID] TEXT PRIMARY KEY,
                                            [TaskID] TEXT NULL,
                                            [TaskName] TEXT NOT NULL DEFAULT 'UnnamedTask',
                                            [TimelineID] TEXT NULL,
                                            [TimelineName] TEXT NULL,
                                            [TimeElapsed] INTEGER NOT NULL,
                                            [StartedTimestamp] INTEGER NOT NULL DEFAULT 0,
                                            [EndedTimestamp] INTEGER NOT NULL DEFAULT 0
                                            ) WITHOUT ROWID";

            // The existence check above keeps this from touching an existing file. If a later
            // CREATE TABLE throws, the new file stays on disk with only some of its tables.
            SQLiteConnection.CreateFile(filePath);
            // The path is wrapped in double quotes so characters such as ';' or spaces stay part
            // of the data source value.
            using (SQLiteConnection conn = new SQLiteConnection(@"data source=""" + filePath + @""""))
            {
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    conn.Open();
                    // ProfileInfo is created first, and its presence is the only table check
                    // GetValidProfileNames makes. No LowestCompatibleProfileVersion row is written
                    // here. A file made only by this method stays unlisted until a row with a
                    // positive version up to ProfileInfo.NorroraLowestCompatibleProfileVersion
                    // exists.
                    command.CommandText = profileInfoTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = profileSettingsTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = taskCategoriesTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = taskTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = timelinesTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = timelineElementsTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = recurringElementsTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = taskHoldersTableCommand;
                    command.ExecuteNonQuery();
                    command.CommandText = taskHistoryTableCommand;
                    command.ExecuteNonQuery();
                    conn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// The file goes to the Recycle Bin rather than being erased, and only error dialogs are
        /// shown. A name with no file is ignored silently.
        /// </summary>
        public void DeleteProfile(Profile profile)
        {
            string filePath = Path.Combine(ProfilesDirectoryPath, profile.Name + ProfileFileExtension);

            if (File.Exists(filePath))
            {
                FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
        }

        /// <summary>
        /// The default is the "norrora\Profiles" folder under the user's application data folder.
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static void AssureProfilesFolderExists()
        {
            if (_profilesDirectoryPath == null)
            {
                _profilesDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "norrora", "Profiles");
            }
            if (!Directory.Exists(_profilesDirectoryPath))
            {
                Directory.CreateDirectory(_profilesDirectoryPath);
            }
        }

        /// <summary>
        /// Builds the path the same way AddProfile, DeleteProfile and RenameProfile do. It checks
        /// neither that the file exists nor that it is a valid profile.
        /// </summary>
        public static string GetProfilePath(string profileName)
        {
            return Path.Combine(ProfilesDirectoryPath, profileName + ProfileFileExtension);
        }

        /// <summary>
        ///     Gets a list containing the names of valid profiles.
        /// </summary>
        private List<string> GetValidProfileNames()
        {
            List<string> goodProfiles = new List<string>();
            string[] filePaths = Directory.GetFiles(ProfileRepository.ProfilesDirectoryPath,
                "*" + ProfileFileExtension);

            foreach (string filePath in filePaths)
            {
                // Opening does not validate the file. A file that is not a database only fails at
                // the first query, and the catch below treats that as not a profile.
                using (SQLiteConnection conn = new SQLiteConnection(@"data source=""" + filePath + @""""))
                {
                    bool isProperProfile = false;

                    conn.Open();

                    try
                    {
                        using (SQLiteCommand command = new SQLiteCommand(
                            "SELECT name FROM sqlite_master WHERE type='table';", conn))
                        {
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                List<string> tableNames = new List<string>();
                                // Add names of all the tables in the profile, then see if the proper tables are contained in it
                                while (reader.Read())
                                {
                                    tableNames.Add(reader.GetString(0));
                                }

                                // Only ProfileInfo is required here, so a file lacking the other
                                // tables can still be listed.
                                if (tableNames.Contains("ProfileInfo"))
                                {
                                    isProperProfile = true;
                                }
                            }
                        }
                    }
                    catch (SQLiteException)
                    {
                        // The file is not a database
                    }

                    if (!isProperProfile)
                    {
                        conn.Close();
                        continue; // Skip this file because it's not a valid profile
                    }

                    // ID is the primary key, so at most one row matches. The loop keeps the last
                    // value read.
                    using (SQLiteCommand command =
                        new SQLiteCommand(
                            "SELECT * FROM ProfileInfo WHERE [ID] = 'LowestCompatibleProfileVersion';",
                            conn))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // Starting from an empty string means a missing row fails TryParse,
                            // and the file is skipped.
                            string lowestCompatibleProfileVersionString = "";

                            while (reader.Read())
                            {
                                lowestCompatibleProfileVersionString = reader["Value"].ToString();
                            }

                            int lowestCompatibleProfileVersion;

                            // Accepts stored versions from 1 up to
                            // ProfileInfo.NorroraLowestCompatibleProfileVersion. For example, if
                            // that constant is 3, the values 1, 2 and 3 are listed, while 0, 4 or
                            // non-numeric text are skipped.
                            if (int.TryParse(lowestCompatibleProfileVersionString,
                                out lowestCompatibleProfileVersion)
                                && lowestCompatibleProfileVersion > 0
                                && lowestCompatibleProfileVersion <= ProfileInfo.NorroraLowestCompatibleProfileVersion
                                ) // Values less than or equal to 0 are invalid
                            {
                                // The listed name comes from the file name, not from anything
                                // stored in the file.
                                string profileName = Path.GetFileNameWithoutExtension(filePath);
                                goodProfiles.Add(profileName);
                            }
                        }
                    }
                    conn.Close();
                }
            }

            return goodProfiles;
        }

        /// <summary>
        /// Opens and queries every profile file on each call. An empty folder, or one with no valid
        /// profiles, yields an empty list.
        /// </summary>
        public List<Profile> GetAllProfiles()
        {
            List<Profile> profiles = new List<Profile>();

            foreach (string profileName in GetValidProfileNames())
            {
                Profile profile = new Profile(profileName);
                profiles.Add(profile);
            }

            return profiles;
        }

        /// <summary>
        /// Returns false when the source file is missing, or when another profile's name equals the
        /// new name ignoring case.
        /// </summary>
        public bool RenameProfile(string profileName, string newProfileName)
        {
            string profilePath = Path.Combine(ProfilesDirectoryPath, profileName + ProfileFileExtension);
            string newProfilePath = Path.Combine(ProfilesDirectoryPath, newProfileName + ProfileFileExtension);

            List<string> existingProfilePaths = Directory.GetFiles(ProfilesDirectoryPath,
                                                    "*" + ProfileFileExtension).ToList();

            // This Contains is an exact, case-sensitive string match against the paths
            // Directory.GetFiles returns. If the file is "Work.tspd", passing "work" makes the
            // rename return false.
            if (!existingProfilePaths.Contains(profilePath))
            {
                // Can't do the rename if the original file path doesn't exist
                return false;
            }

            // Removing the source path first lets a case-only rename such as "work" to "Work" pass
            // the conflict check below.
            existingProfilePaths.Remove(profilePath); // Will check for conflicts with other names, so remove this one

            if (existingProfilePaths.Contains(newProfilePath, new StringToLowerComparer()))
            {
                // If there any profiles with the same name (case insensitive), don't allow the user to rename this one
                return false;
            }
            // Conflicts among profile files were ruled out above, but I/O failures here throw
            // rather than returning false.
            File.Move(profilePath, newProfilePath);
            return true;
        }
    }
}
