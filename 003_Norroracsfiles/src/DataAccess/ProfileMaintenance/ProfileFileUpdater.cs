/*
 * Upgrades profile database files to the version given by ProfileInfo.NorroraProfileVersion, one
 * version step at a time. UpdateAllProfiles lists the profile files, and GetProfileUpdateState
 * opens each one as SQLite and reads ProfileVersion from its ProfileInfo table to classify it.
 * Only files classed CanBeUpdated go on to UpdateProfile. UpdateProfile first makes a versioned
 * backup, then runs the registered step updaters in a loop, and finally records UpdateSucceeded or
 * UpdateFailed. All progress passes between these methods on a single ProfileUpdateState object.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.IO;
using NorroRa.Models;

namespace NorroRa.DataAccess.ProfileMaintenance
{
    public class ProfileFileUpdater
    {
        /// <summary>
        /// Keyed by the version a step updater starts from. UpdateProfile looks up the current
        /// version here, and a version with no entry ends the upgrade.
        /// </summary>
        Dictionary<int, ProfileVersionUpdater.IProfileVersionUpdater> _profileUpdaters;

        public ProfileFileUpdater()
        {
            _profileUpdaters = new Dictionary<int, ProfileVersionUpdater.IProfileVersionUpdater>();
        }

        /// <summary>
        /// Runs through all valid profiles and updates them if they need to be updated.
        /// </summary>
        public void UpdateAllProfiles()
        {
            List<ProfileUpdateState> validFilesToUpdate = GetValidProfileUpdateStates();
            foreach (ProfileUpdateState profile in validFilesToUpdate)
            {
                UpdateProfile(profile);
            }
        }

        /// <summary>
        /// Attempts to update a profile if it needs to be updated.
        /// </summary>
        public void UpdateProfile(ProfileUpdateState profileUpdateState)
        {
            // Verify that the update state makes sense for what we're trying to do
            if (profileUpdateState.updateProgressState != ProfileUpdateProgressState.CanBeUpdated)
            {
                return;
            }
            // Verify that the current profile version falls in an updatable range.
            if (profileUpdateState.currentProfileVersion <= 0
                || profileUpdateState.currentProfileVersion > ProfileInfo.NorroraProfileVersion)
            {
                return;
            }

            // Create a backup
            ProfileBackupCreator.CreateProfileVersionBackup(profileUpdateState);
            // The backup must exist before any step runs. If it was not made, no step is attempted
            // and the state becomes FailedToCreateBackup.
            if (!profileUpdateState.backupCreated)
            {
                profileUpdateState.updateProgressState = ProfileUpdateProgressState.FailedToCreateBackup;
                return;
            }

            // Try to update to the newest version, one version at a time
            while (profileUpdateState.currentProfileVersion < ProfileInfo.NorroraProfileVersion)
            {
                ProfileVersionUpdater.IProfileVersionUpdater profileUpdater;
                _profileUpdaters.TryGetValue(profileUpdateState.currentProfileVersion, out profileUpdater);
                if (profileUpdater == null)
                {
                    break;
                }

                bool updateSucceeded = profileUpdater.Update(profileUpdateState);
                if (!updateSucceeded)
                {
                    break;
                }
            }

            // Check if the profile has been updated successfully
            if (profileUpdateState.currentProfileVersion == ProfileInfo.NorroraProfileVersion)
            {
                profileUpdateState.updateProgressState = ProfileUpdateProgressState.UpdateSucceeded;
            }
            else
            {
                profileUpdateState.updateProgressState = ProfileUpdateProgressState.UpdateFailed;
            }
        }

        private ProfileUpdateState GetProfileUpdateState(String profileName)
        {
            String profilePath = Path.Combine(ProfileRepository.ProfilesDirectoryPath, profileName + ProfileRepository.ProfileFileExtension);
            // A missing file gives null rather than a state, and GetValidProfileUpdateStates skips
            // it.
            if (!File.Exists(profilePath)) { return null; }

            ProfileUpdateState updateState = new ProfileUpdateState();
            updateState.updateProgressState = ProfileUpdateProgressState.NotChecked;
            updateState.profilePath = profilePath;
            updateState.profileName = Path.GetFileNameWithoutExtension(profilePath);
            updateState.backupCreated = false;

            using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = profilePath }.ConnectionString))
            {
                bool hasProfileInfo = false;
                connection.Open();
                // A file that is not a database throws SQLiteException inside this block. The
                // exception is swallowed, hasProfileInfo stays false and the file is marked
                // FileInvalid.
                try
                {
                    using (var command = new SQLiteCommand(connection))
                    {
                        command.CommandText = "SELECT name FROM sqlite_master WHERE type='table'";
                        using (var reader = command.ExecuteReader())
                        {
                            List<String> existingTableNames = new List<String>();
                            while (reader.Read())
                            {
                                existingTableNames.Add(reader.GetString(0));
                            }

                            if (existingTableNames.Contains("ProfileInfo"))
                            {
                                hasProfileInfo = true;
                            }
                        }
                    }
                }
                catch (SQLiteException)
                {
                    // The file is not a database
                }

                // If no ProfileInfo exists, there is nothing we can do to update it.
                if (!hasProfileInfo)
                {
                    updateState.updateProgressState = ProfileUpdateProgressState.FileInvalid;
                    connection.Close();
                    return updateState;
                }

                Dictionary<String, String> profileInfoDictionary = new Dictionary<string, string>();
                using (var command = new SQLiteCommand(connection))
                {
                    command.CommandText = "SELECT * FROM [ProfileInfo]";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is an ID/Value pair. IDs must be distinct because
                            // Dictionary.Add throws on a repeated key.
                            profileInfoDictionary.Add(reader["ID"].ToString(), reader["Value"].ToString());
                        }
                    }

                    // Verify that profileVersionStr is in the list of key/values
                    bool parsedProfileVersion = false;
                    String profileVersionStr;
                    int profileVersionInt;
                    if (profileInfoDictionary.TryGetValue("ProfileVersion", out profileVersionStr))
                    {
                        if (int.TryParse(profileVersionStr, out profileVersionInt))
                        {
                            updateState.currentProfileVersion = profileVersionInt;
                            updateState.originalProfileVersion = profileVersionInt;
                            parsedProfileVersion = true;
                        }
                    }
                    // A missing ProfileVersion row, or a value that is not an integer, marks the
                    // file FileInvalid.
                    if (!parsedProfileVersion)
                    {
                        updateState.updateProgressState = ProfileUpdateProgressState.FileInvalid;
                        connection.Close();
                        return updateState;
                    }

                    // Verify that the file contains a current version that can (or cannot) be updated by Norrora
                    if (updateState.currentProfileVersion == ProfileInfo.NorroraProfileVersion)
                    {
                        updateState.updateProgressState = ProfileUpdateProgressState.UpToDate;
                    }
                    else if (updateState.currentProfileVersion > 0
                        && updateState.currentProfileVersion < ProfileInfo.NorroraProfileVersion)
                    {
                        updateState.updateProgressState = ProfileUpdateProgressState.CanBeUpdated;
                    }

                }
                connection.Close();
            }

            return updateState;
        }

        private List<ProfileUpdateState> GetValidProfileUpdateStates()
        {
            List<ProfileUpdateState> states = new List<ProfileUpdateState>();
            // The search pattern comes from the profile extension. Only the name without its
            // extension is passed on, because GetProfileUpdateState rebuilds the full path from
            // it.
            String[] profileList = Directory.GetFiles(ProfileRepository.ProfilesDirectoryPath, "*" + ProfileRepository.ProfileFileExtension);
            foreach (String profilePath in profileList)
            {
                ProfileUpdateState state = GetProfileUpdateState(Path.GetFileNameWithoutExtension(profilePath));
                if (state != null && state.updateProgressState == ProfileUpdateProgressState.CanBeUpdated)
                {
                    states.Add(state);
                }
            }
            return states;
        }

    }

    public class ProfileUpdateState
    {
        public ProfileUpdateProgressState updateProgressState;
        public bool backupCreated = false;
        /// <summary>
        /// -1 marks a version that has not yet been read from the file.
        /// </summary>
        public int originalProfileVersion = -1;
        public int currentProfileVersion = -1;

        public String profileName = "";
        public String profilePath = "";
        public String backupProfileName = "";
        public String backupProfilePath = "";
    }

}
