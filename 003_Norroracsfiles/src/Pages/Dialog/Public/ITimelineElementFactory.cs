/*
 * Factory contract whose single method returns a TimelineElementViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITimelineElementFactory
    {
        TimelineElementViewModel CreateTimelineElement();
    }
}
