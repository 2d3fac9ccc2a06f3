namespace NorroRa.DataAccess.ProfileMaintenance.ProfileVersionUpdater
{
    /// <summary>
    /// Generic interface
    /// Taking advantage of interfaces to maintain compatibility across
    /// potential future changes to the way updaters are called
    /// </summary>
    public interface IProfileVersionUpdater
    {
        /// <summary>
        /// Will be used to access the version values with less explicitness in the future
        /// </summary>
        int ResultingProfileVersion { get; }

        /// <summary>
        /// Will be used to access the version values with less explicitness in the future
        /// </summary>
        int ResultingLowestCompatipleProfileVersion { get; }

        /// <summary>
        /// This function will become not necessary, but we'll keep it until relevant
        /// </summary>
        bool Update(ProfileUpdateState profileUpdateState);
    }
}
