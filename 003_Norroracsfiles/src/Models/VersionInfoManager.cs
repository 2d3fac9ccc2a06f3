using System;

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
            System.Version assemblyVersion = typeof(VersionInfoManager).Assembly.GetName().Version ?? new System.Version(0, 0, 0);

            CurrentVersion = new Version(
                Math.Max(assemblyVersion.Major, 0).ToString() + "." +
                Math.Max(assemblyVersion.Minor, 0).ToString() + "." +
                Math.Max(assemblyVersion.Build, 0).ToString());
        }
    }
}
