/*
 * Factory contract whose single method returns a
 * TimelineRecurringElementInstanceVisualizerViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITimelineElementInstanceVisualizerFactory
    {
        TimelineRecurringElementInstanceVisualizerViewModel CreateTimelineElementInstanceVisualizer();
    }
}
