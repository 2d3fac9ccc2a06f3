/*
 * Factory contract whose single method returns a TimelineVisualizerViewModel instance.
 */
namespace NorroRa.Pages
{
    public interface ITimelineVisualizerFactory
    {
        TimelineVisualizerViewModel CreateTimelineVisualizer();
    }
}
