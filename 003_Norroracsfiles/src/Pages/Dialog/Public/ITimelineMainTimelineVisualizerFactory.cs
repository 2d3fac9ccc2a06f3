/*
 * Factory contract whose single method returns a TimelineMainTimelineVisualizerViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITimelineMainTimelineVisualizerFactory
    {
        TimelineMainTimelineVisualizerViewModel CreateTimelineMainTimelineVisualizer();
    }
}
