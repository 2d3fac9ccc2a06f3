/*
 * Builds backup folders under the user's application-data directory and copies profile files into
 * them without overwriting existing files. Each folder getter creates its directory when it is
 * missing and then returns the path. CreateProfileVersionBackup copies the file named in a
 * ProfileUpdateState into ProfileUpdateBackup and writes the outcome back onto that state.
 * CreateProfileAutoBackup copies a profile, found by name, into AutoBackup with a UTC time in the
 * file name. Both methods pick a free name by adding a numbered suffix while the candidate path
 * already exists.
 */
using System;
using System.IO;

namespace NorroRa.DataAccess.ProfileMaintenance
{
    public class ProfileBackupCreator
    {

        // Profiles folder: /norrora/Profiles
        public static String GetProfilesFolderPath()
        {

            String profilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norrora", "Profiles");
            // Directory.CreateDirectory also creates any missing parent folders, so each getter
            // works on first run without the other getters being called.
            if (!Directory.Exists(profilesDir))
            {
                Directory.CreateDirectory(profilesDir);
            }

            return profilesDir;
        }

        // Profile Backup folder: /norrora/Profiles/Backup
        public static String GetBackupFolderPath()
        {

            String backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norrora", "Profiles", "Backup");
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            return backupDir;
        }

        private static String GetProfileUpdaterBackupFolderPath()
        {
            String backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norrora", "Profiles", "Backup", "ProfileUpdateBackup");
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            return backupDir;
        }

        private static String GetProfileAutoBackupFolderPath()
        {
            String backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "norrora", "Profiles", "Backup", "AutoBackup");
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            return backupDir;
        }

        public static bool CreateProfileVersionBackup(ProfileUpdateState profile)
        {
            String backupDir = ProfileBackupCreator.GetProfileUpdaterBackupFolderPath();

            String profilePathToBackup = profile.profilePath;

            if (!File.Exists(profilePathToBackup))
            {
                return false;
            }

            // Check if profile backup file already exists
            String profileNameToBackupWithVersion = profile.profileName + "_v" + profile.originalProfileVersion.ToString("00");
            String profileFileExtension = ProfileRepository.ProfileFileExtension;

            String profileNameBackupWithVersionWithPath = Path.Combine(backupDir, profileNameToBackupWithVersion);
            
            String profileBackupWithVersionAndPath = profileNameBackupWithVersionWithPath + profileFileExtension;
            int extensionInt = 0;
            // The first clash gives the suffix _00, the next _01, and so on. If Work_v03 and
            // Work_v03_00 already exist, the copy becomes Work_v03_01.
            while (File.Exists(profileBackupWithVersionAndPath))
            {
                profileBackupWithVersionAndPath = profileNameBackupWithVersionWithPath + "_" + extensionInt.ToString("00") + profileFileExtension;
                extensionInt++;
            }

            // If profile backup file doesn't already exist, copy profile to backup folder.
            if (!File.Exists(profileBackupWithVersionAndPath))
            {
                // Overwrite is false, and any exception from the copy is not caught here, so it
                // propagates out of this method.
                File.Copy(profilePathToBackup, profileBackupWithVersionAndPath, false);
            }

            // The result is recorded on the shared state because UpdateProfile reads backupCreated
            // rather than this method's return value.
            if (File.Exists(profileBackupWithVersionAndPath))
            {
                profile.backupProfileName = Path.GetFileNameWithoutExtension(profileBackupWithVersionAndPath);
                profile.backupProfilePath = profileBackupWithVersionAndPath;
                profile.backupCreated = true;
                return true;
            }
            else
            {
                profile.backupCreated = false;
            }

            return false;
        }

        public static bool CreateProfileAutoBackup(String profileName)
        {
            // Define backup directory
            String backupDir = ProfileBackupCreator.GetProfileAutoBackupFolderPath();

            // Define profile path
            String profilePathToBackup = Path.Combine(ProfileRepository.ProfilesDirectoryPath, profileName + ProfileRepository.ProfileFileExtension);

            if (!File.Exists(profilePathToBackup))
            {
                return false;
            }

            // Check if profile backup file already exists
            String profileFileExtension = ProfileRepository.ProfileFileExtension;

            String referenceDateTime = "0";
            DateTime dt = DateTime.Now;
            dt = dt.ToUniversalTime();
            // The sortable "s" format plus Z gives yyyy-MM-ddTHH:mm:ssZ in UTC. Colons are
            // replaced with dots because Windows does not allow them in file names, which gives
            // yyyy-MM-ddTHH.mm.ssZ.
            referenceDateTime = (dt.ToString("s") + "Z");
            referenceDateTime = referenceDateTime.Replace(":", ".");

            String profileNameBackupWithVersionWithPath = Path.Combine(backupDir, profileName + "_" + referenceDateTime);

            String profileBackupAndPath = profileNameBackupWithVersionWithPath + profileFileExtension;
            int extensionInt = 0;
            // The name has one-second resolution, so a second backup of the same profile within
            // the same second gets the _00 suffix.
            while (File.Exists(profileBackupAndPath))
            {
                profileBackupAndPath = profileNameBackupWithVersionWithPath + "_" + extensionInt.ToString("00") + profileFileExtension;
                extensionInt++;
            }

            // If profile backup file doesn't already exist, copy profile to backup folder.
            if (!File.Exists(profileBackupAndPath))
            {
                File.Copy(profilePathToBackup, profileBackupAndPath, false);
            }


            if (File.Exists(profileBackupAndPath))
            {
                return true;
            }


            return false;
        }

    }
}
