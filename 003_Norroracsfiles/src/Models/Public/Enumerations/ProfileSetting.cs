namespace NorroRa.Models
{
    /// <summary>
    /// Stores miscelaneous setting info in <see cref="Profile.settingsMap"/>
    /// </summary>
    public enum ProfileSetting
    {
        IsFavorited,
        SelectedTimelineID,
        SelectedTaskHistoryDateTimeRangeSelectionIndex,
    }
}
