/*
 * Factory contract whose single method returns a TimelinePlayer instance.
 */
namespace NorroRa.Models
{
    public interface ITimelinePlayerFactory
    {
        TimelinePlayer CreateTimelinePlayer();
    }
}
