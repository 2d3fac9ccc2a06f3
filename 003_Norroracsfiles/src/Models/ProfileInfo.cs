/*
 * Profile metadata: the format version and lowest compatible version stored with a profile, static
 * counterparts fixed at 1, and the timestamp of the latest backup.
 */
namespace NorroRa.Models {
    public class ProfileInfo {
        public static int NorroraProfileVersion { get { return 1; } }
        public static int NorroraLowestCompatibleProfileVersion { get { return 1; } }

        /// <summary>
        /// Stays -1 when built through the parameterless constructor and never set.
        /// </summary>
        public int ProfileVersion { get; set; } = -1;
        public int LowestCompatibleProfileVersion { get; set; } = -1;

        public long LatestBackupTimestamp { get; set; }

        public ProfileInfo() {

        }

        public ProfileInfo(int profileVersion, int lowestCompatibleVersion) {
            ProfileVersion = profileVersion;
            LowestCompatibleProfileVersion = lowestCompatibleVersion;
        }
    }
}
