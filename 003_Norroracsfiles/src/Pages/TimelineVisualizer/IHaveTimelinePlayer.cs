using NorroRa.Models;
namespace NorroRa.Pages.TimelineVisualizer
{
    /// <summary>
    /// Meant to inform that this object has a reference to a <see cref="TimelinePlayer"/>.
    /// Useful for generic searching and retrieval of following relation of objects
    /// </summary>
    public interface IHaveTimelinePlayer
    {
        /// <summary>
        /// Read-only through the interface. Implementers decide how and when the player is
        /// assigned.
        /// </summary>
        TimelinePlayer TimelinePlayer { get; }
    }
}
