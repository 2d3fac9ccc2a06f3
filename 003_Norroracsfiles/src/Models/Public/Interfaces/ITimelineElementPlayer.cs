namespace NorroRa.Models
{
    /// <summary>
    /// Serves as a convenient organization tool to see what objects are meant to be
    /// contained generally instead of containing a specific object.
    /// We can provide objects that we know will always contain this object with
    /// just this interface instead of needing to know its implementation type
    /// </summary>
    public interface ITimelineElementPlayer
    {
        /// <summary>
        /// Read-only through the interface. SetParentTimelinePlayer is the only way this interface
        /// offers to change the parent.
        /// </summary>
        TimelinePlayer ParentTimelinePlayer { get; }
        void SetParentTimelinePlayer(TimelinePlayer timelinePlayer);
    }
}
