using System;

namespace NorroRa.DataAccess.ProfileMaintenance
{
    /// <summary>
    /// Object that will eventually be returned to the user after update efforts complete
    /// Tells the user what happened during the update
    /// </summary>
    public enum ProfileUpdateProgressState
    {
        /// <summary>
        /// nothing checked at the time
        /// </summary>
        NotChecked,

        /// <summary>
        /// something's wrong with the file at the time and must be replaced
        /// </summary>
        FileInvalid,

        /// <summary>
        /// file is already up to date
        /// </summary>
        UpToDate,

        /// <summary>
        /// file is too new for the program to update, program must be updated manually
        /// </summary>
        VersionTooNew,

        /// <summary>
        /// file can be updated by the program
        /// </summary>
        CanBeUpdated,

        /// <summary>
        /// program could not create new file
        /// </summary>
        FailedToCreateBackup,

        /// <summary>
        /// updating process was successful
        /// </summary>
        UpdateSucceeded,

        /// <summary>
        /// updating process failed
        /// </summary>
        UpdateFailed,
    }
}
