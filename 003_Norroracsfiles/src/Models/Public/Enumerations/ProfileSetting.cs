namespace NorroRa.Models
{
    /// <summary>
    /// Stores miscelaneous setting info in <see cref="Profile.Settings"/>
    /// </summary>
    public enum ProfileSetting
    {
        /// <summary>
        /// Each member names one entry in the settings store. The type of value stored under it is
        /// not fixed here.
        /// </summary>
        IsFavorited,
        SelectedTimelineID,
        SelectedTaskHistoryDateTimeRangeSelectionIndex,
    }
}
