/*
 * Factory contract whose single method returns a TimelineElementPlayer instance.
 */
namespace NorroRa.Models
{
    public interface ITimelineElementPlayerFactory
    {
        TimelineElementPlayer CreateTimelineElementPlayer();
    }
}
