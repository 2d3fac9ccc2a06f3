namespace NorroRa.Models
{
    /// <summary>
    /// Knows the version of the running application ("major.minor.build"),
    /// read from the version of the application's assembly.
    /// </summary>
    public class VersionInfoManager
    {
        public Version CurrentVersion { get; }

        public VersionInfoManager()
        {
            CurrentVersion = new Version(typeof(VersionInfoManager).Assembly.GetName().Version.ToString(3));
        }
    }
}
